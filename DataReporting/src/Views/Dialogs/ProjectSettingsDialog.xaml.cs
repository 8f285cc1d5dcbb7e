/*
 * Edits a project's name and its two logo choices, and exposes the results as properties the
 * caller reads after the dialog returns true. The constructor copies the project's values into the
 * controls. The browse and clear handlers update each logo's path and preview, and the hide
 * checkboxes only collapse a panel. On OK, the values are read back and any newly chosen logo file
 * is copied into a per-project folder under AppData, so the returned paths point to the stored
 * copies.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using DataReporting.Models;
using System.IO;

namespace DataReporting.Views.Dialogs;

/// <summary>
/// Dialog for configuring project-level logo settings.
/// Orange = Company that performed the acquisition
/// Blue   = Client / Original Author of the report
/// </summary>
public partial class ProjectSettingsDialog : Window
{
    /// <summary>
    /// Each project's stored logos go in their own folder, named by the project Id, so the logos of
    /// different projects never share a file.
    /// </summary>
    private readonly string _logoDir;

    /// <summary>Initial values passed in from the project; read back after OK.</summary>
    public string ProjectName { get; private set; }
    public string CompanyLogoPath { get; private set; }
    public string ClientLogoPath { get; private set; }
    public bool HideCompanyLogo { get; private set; }
    public bool HideClientLogo { get; private set; }

    public ProjectSettingsDialog(ProjectInfo project)
    {
        InitializeComponent();

        _logoDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "DataReporting", "Logos", project.Id);

        TxtName.Text = project.Name ?? string.Empty;
        ChkHideCompany.IsChecked = project.HideCompanyLogo;
        ChkHideClient.IsChecked = project.HideClientLogo;

        // The setters run before the panels are updated. A saved path whose file no longer exists
        // is kept in the property but gets no preview.
        SetCompanyLogoPath(project.CompanyLogoPath);
        SetClientLogoPath(project.ClientLogoPath);

        UpdateCompanyPanel();
        UpdateClientPanel();
        UpdateOkButton();
    }

    // ------------------------------------------------------------------
    // Chrome
    // ------------------------------------------------------------------
    private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove is only called while the left button is still down.
        if (e.ButtonState == MouseButtonState.Pressed) DragMove();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

    // ------------------------------------------------------------------
    // Project name
    // ------------------------------------------------------------------
    private void TxtName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) =>
        UpdateOkButton();

    private void TxtName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Enter acts as OK only when a non-blank name has enabled the button. Escape closes
        // without setting DialogResult, so the caller sees a cancel and the properties keep their
        // initial values.
        if (e.Key == System.Windows.Input.Key.Return && BtnOk.IsEnabled) BtnOk_Click(null, null!);
        if (e.Key == System.Windows.Input.Key.Escape) Close();
    }

    // ------------------------------------------------------------------
    // Company logo (ORANGE border — company that performed the acquisition)
    // ------------------------------------------------------------------
    private void ChkHideCompany_Changed(object sender, RoutedEventArgs e) => UpdateCompanyPanel();

    private void BrowseCompanyLogo_Click(object sender, RoutedEventArgs e)
    {
        var file = BrowseLogo("Select Company Logo");
        if (file != null) SetCompanyLogoPath(file);
    }

    private void ClearCompanyLogo_Click(object sender, RoutedEventArgs e) =>
        SetCompanyLogoPath(string.Empty);

    /// <summary>
    /// Whatever path is given is stored, but the preview, file name and clear button appear only
    /// when the path is non-empty and the file exists. Clearing passes an empty string, which hides
    /// all three.
    /// </summary>
    private void SetCompanyLogoPath(string path)
    {
        CompanyLogoPath = path ?? string.Empty;
        if (!string.IsNullOrEmpty(CompanyLogoPath) && File.Exists(CompanyLogoPath))
        {
            ImgCompanyLogo.Source = LoadImage(CompanyLogoPath);
            TxtCompanyLogoPath.Text = Path.GetFileName(CompanyLogoPath);
            TxtCompanyLogoPath.Visibility = Visibility.Visible;
            BtnClearCompany.Visibility = Visibility.Visible;
        }
        else
        {
            ImgCompanyLogo.Source = null;
            TxtCompanyLogoPath.Visibility = Visibility.Collapsed;
            BtnClearCompany.Visibility = Visibility.Collapsed;
        }
    }

    // ------------------------------------------------------------------
    // Client logo (BLUE border — Client / Original Author)
    // ------------------------------------------------------------------
    private void ChkHideClient_Changed(object sender, RoutedEventArgs e) => UpdateClientPanel();

    private void BrowseClientLogo_Click(object sender, RoutedEventArgs e)
    {
        var file = BrowseLogo("Select Client Logo");
        if (file != null) SetClientLogoPath(file);
    }

    private void ClearClientLogo_Click(object sender, RoutedEventArgs e) =>
        SetClientLogoPath(string.Empty);

    private void SetClientLogoPath(string path)
    {
        // Mirrors SetCompanyLogoPath for the client logo, using its own image, label and clear
        // button.
        ClientLogoPath = path ?? string.Empty;
        if (!string.IsNullOrEmpty(ClientLogoPath) && File.Exists(ClientLogoPath))
        {
            ImgClientLogo.Source = LoadImage(ClientLogoPath);
            TxtClientLogoPath.Text = Path.GetFileName(ClientLogoPath);
            TxtClientLogoPath.Visibility = Visibility.Visible;
            BtnClearClient.Visibility = Visibility.Visible;
        }
        else
        {
            ImgClientLogo.Source = null;
            TxtClientLogoPath.Visibility = Visibility.Collapsed;
            BtnClearClient.Visibility = Visibility.Collapsed;
        }
    }

    // ------------------------------------------------------------------
    // Panel visibility helpers
    // ------------------------------------------------------------------
    private void UpdateCompanyPanel() =>
        CompanyLogoPanel.Visibility = ChkHideCompany.IsChecked == true
            ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Hiding a logo collapses its panel but keeps its path, so unchecking the box restores the
    /// earlier choice.
    /// </summary>
    private void UpdateClientPanel() =>
        ClientLogoPanel.Visibility = ChkHideClient.IsChecked == true
            ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// A name of only spaces counts as blank, so OK stays disabled until it holds some visible
    /// text.
    /// </summary>
    private void UpdateOkButton() =>
        BtnOk.IsEnabled = !string.IsNullOrWhiteSpace(TxtName.Text);

    // ------------------------------------------------------------------
    // OK
    // ------------------------------------------------------------------
    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        // The name is trimmed here, so "  Site A " is returned as "Site A".
        ProjectName = TxtName.Text.Trim();
        HideCompanyLogo = ChkHideCompany.IsChecked == true;
        HideClientLogo = ChkHideClient.IsChecked == true;

        // Copy logo images to AppData storage
        CompanyLogoPath = CopyLogoToProjectFolder(CompanyLogoPath, "company_logo");
        // An empty path from a cleared logo passes straight through, so the caller receives an
        // empty string.
        ClientLogoPath = CopyLogoToProjectFolder(ClientLogoPath, "client_logo");

        // Setting DialogResult to true also closes the window.
        DialogResult = true;
    }

    // ------------------------------------------------------------------
    // Helpers
    // ------------------------------------------------------------------
    private string? BrowseLogo(string title)
    {
        var dlg = new OpenFileDialog
        {
            Title = title,
            Filter = "Image files|*.png;*.jpg;*.jpeg;*.bmp;*.gif|All files|*.*"
        };
        // A cancelled file dialog returns null, and the browse handlers then leave the current
        // logo unchanged.
        return dlg.ShowDialog() == true ? dlg.FileName : null;
    }

    /// <summary>
    /// Copies a logo to the project's logo folder in AppData.
    /// Returns the new path, or the original path unchanged if it is missing,
    /// already in the target folder, or cannot be copied.
    /// </summary>
    private string CopyLogoToProjectFolder(string sourcePath, string baseName)
    {
        // Missing or empty paths are returned as given, so a cleared logo stays empty and a path
        // to a deleted file is kept as it was.
        if (string.IsNullOrEmpty(sourcePath) || !File.Exists(sourcePath))
            return sourcePath;

        // A logo that was already copied on an earlier OK is found by its folder prefix and not
        // copied onto itself; the comparison ignores case, as Windows paths do.
        if (sourcePath.StartsWith(_logoDir, StringComparison.OrdinalIgnoreCase))
            return sourcePath;

        try
        {
            Directory.CreateDirectory(_logoDir);
            string ext = Path.GetExtension(sourcePath);
            // The file name is fixed per slot: a chosen "acme.png" becomes "company_logo.png". A
            // later PNG replaces it, while a logo with another extension is saved beside it.
            string destPath = Path.Combine(_logoDir, baseName + ext);
            File.Copy(sourcePath, destPath, overwrite: true);
            return destPath;
        }
        catch
        {
            // If creating the folder or copying fails, the original path is returned so the chosen
            // logo is still kept.
            return sourcePath;
        }
    }

    private static BitmapImage? LoadImage(string path)
    {
        try
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(path, UriKind.Absolute);
            // OnLoad reads the whole image during EndInit, so the source file is not held open
            // afterwards.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.EndInit();
            // Freezing makes the bitmap read-only. A file that cannot be decoded yields null, and
            // the preview is then left empty.
            bmp.Freeze();
            return bmp;
        }
        catch { return null; }
    }
}
