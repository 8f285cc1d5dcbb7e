using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Data;
using DataReporting.ViewModels.Blocks;

namespace DataReporting.Views.Blocks;

public partial class StatisticsTableBlockView : System.Windows.Controls.UserControl
{
    private StatisticsTableBlockViewModel? _viewModel;

    public StatisticsTableBlockView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _viewModel = DataContext as StatisticsTableBlockViewModel;
        if (_viewModel == null) return;

        // The grid edits the DataTable through its DefaultView, so cell edits write straight into
        // the view model's table.
        StatsGrid.ItemsSource = _viewModel.TableData.DefaultView;

        // Loaded runs again each time the view re-enters the tree, so the handler is removed
        // before it is added and one click removes one row.
        BtnRemoveRow.Click -= OnRemoveRowClick;
        BtnRemoveRow.Click += OnRemoveRowClick;
    }

    private void OnRemoveRowClick(object sender, RoutedEventArgs e)
    {
        if (_viewModel == null) return;
        // Nothing happens unless a row is selected. SelectionMode Single means only one row is
        // removed at a time.
        if (StatsGrid.SelectedItem is not DataRowView rowView) return;
        _viewModel.RemoveRowCommand.Execute(rowView);
    }

    private void StatsGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
    {
        // Non-text columns, such as checkbox columns for boolean data, keep their default styles.
        if (e.Column is not DataGridTextColumn col) return;

        // A column name with "/", "." or "(" would be read as a property path by the default
        // binding. The indexer form makes it bind to the column by its exact name.
        col.Binding = new Binding($"[{e.PropertyName}]");

        col.EditingElementStyle = BuildEditingStyle();
        col.ElementStyle = BuildDisplayStyle();
    }

    private static Style BuildEditingStyle()
    {
        return new Style(typeof(TextBox))
        {
            Setters =
            {
                new Setter(BackgroundProperty, Application.Current.TryFindResource("CardBackgroundBrush") ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(30,30,30))),
                new Setter(ForegroundProperty, Application.Current.TryFindResource("TextPrimaryBrush") ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)),
                new Setter(BorderThicknessProperty, new Thickness(0)),
                new Setter(PaddingProperty, new Thickness(4,2,4,2))
            }
        };
    }

    private static Style BuildDisplayStyle()
    {
        return new Style(typeof(TextBlock))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, Application.Current.TryFindResource("TextPrimaryBrush")  ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)),
                new Setter(TextBlock.PaddingProperty,    new Thickness(4,2,4,2))
            }
        };
    }
}
