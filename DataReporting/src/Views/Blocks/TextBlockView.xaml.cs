/*
 * Shows a report text block in a RichTextBox. When the control loads, it fills the box from the
 * view model's RTF string. Each time the box loses focus, it writes the document back as RTF and
 * as plain text. The _isLoadingRtf flag is shared by both paths, so a save never runs while a load
 * is in progress.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DataReporting.ViewModels.Blocks;

namespace DataReporting.Views.Blocks;

public partial class TextBlockView : System.Windows.Controls.UserControl
{
    private TextBlockViewModel? _viewModel;
    private bool _isLoadingRtf;

    public TextBlockView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _viewModel = DataContext as TextBlockViewModel;
        if (_viewModel == null) return;

        LoadRtfContent();

        // Loaded runs again when the control is reloaded, so the handler is removed before it is
        // added and each focus loss saves once.
        RtbContent.LostFocus -= OnRtbLostFocus;
        RtbContent.LostFocus += OnRtbLostFocus;
    }

    private void LoadRtfContent()
    {
        // An empty or null RTF string leaves the box as the XAML built it, and nothing is loaded.
        if (string.IsNullOrEmpty(_viewModel!.RtfContent)) return;

        _isLoadingRtf = true;
        try
        {
            var range = new TextRange(RtbContent.Document.ContentStart, RtbContent.Document.ContentEnd);
            var rtfBytes = Encoding.UTF8.GetBytes(_viewModel.RtfContent);
            using var ms = new MemoryStream(rtfBytes);
            try
            {
                range.Load(ms, System.Windows.DataFormats.Rtf);
            }
            catch
            {
                // If the stored string is not valid RTF, Load throws and the block shows its plain
                // text instead, or stays empty if that is null.
                range.Text = _viewModel.PlainText ?? string.Empty;
            }
        }
        finally
        {
            _isLoadingRtf = false;
        }
    }

    private void OnRtbLostFocus(object sender, RoutedEventArgs e)
    {
        if (_viewModel == null || _isLoadingRtf) return;

        var range = new TextRange(RtbContent.Document.ContentStart, RtbContent.Document.ContentEnd);
        using var ms = new MemoryStream();
        range.Save(ms, System.Windows.DataFormats.Rtf);
        // The RTF is kept as a UTF-8 string, the same encoding LoadRtfContent uses to turn it back
        // into bytes.
        _viewModel.RtfContent = Encoding.UTF8.GetString(ms.ToArray());
        _viewModel.PlainText = range.Text;
    }
}
