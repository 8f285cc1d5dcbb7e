/*
 * A WPF user control that shows a data grid above a collapsible SciChart chart and reports times
 * measured with draggable vertical cursors on that chart. When a DataTableViewModel becomes the
 * DataContext, the control subscribes to its PropertyChanged, gives it a delegate that exports the
 * chart as a bitmap, and points the grid's row-data delegate at it; grid selections are forwarded
 * to the same view model. Changes to IsChartVisible resize the grid rows and, at Loaded dispatcher
 * priority, attach a teal cursor that shows elapsed time since the view model's FileStartTime,
 * plus a blue/red cursor pair when enabled. Both cursor kinds write to CursorDeltaBlock, and each
 * attach method first calls its detach method so repeated attaches don't stack modifiers or
 * handlers.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using DataAnalysis.ViewModels;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.RenderableSeries;

namespace DataAnalysis.Views.Controls
{
    public partial class DataTableView : UserControl
    {
        /// <summary>
        /// Height given to the chart row when it is shown before any user-sized height has been
        /// captured.
        /// </summary>
        private const double DefaultChartHeight = 360.0;

        // ------------------------------------------------------------------ #
        // DT chart cursor state
        // ------------------------------------------------------------------ #
        private bool                              _selectionChartCursorsEnabled = false;
        /// <summary>
        /// The A/B cursor pair and the slice modifiers that host them; these stay non-null only
        /// while the pair is attached.
        /// </summary>
        private VerticalLineAnnotation?           _dtCursorA;
        private VerticalLineAnnotation?           _dtCursorB;
        private VerticalSliceModifier?            _dtCursorAModifier;
        private VerticalSliceModifier?            _dtCursorBModifier;
        /// <summary>
        /// Stored so the same delegate instance can later be removed from
        /// RenderableSeries.CollectionChanged.
        /// </summary>
        private NotifyCollectionChangedEventHandler? _seriesChangedHandler;

        // ------------------------------------------------------------------ #
        // ΔT from Start: movable view cursor on the data chart
        // ------------------------------------------------------------------ #
        private VerticalLineAnnotation?           _dtViewCursor;
        /// <summary>
        /// The single elapsed-time cursor and its modifier; DetachSelectionChartCursors checks
        /// _dtViewCursor to decide whether to restore this cursor's text.
        /// </summary>
        private VerticalSliceModifier?            _dtViewCursorModifier;
        /// <summary>
        /// Kept for unsubscription, the same way as _seriesChangedHandler.
        /// </summary>
        private NotifyCollectionChangedEventHandler? _viewCursorSeriesChangedHandler;

        /// <summary>
        /// Updated only when the chart is hidden and its row had a nonzero ActualHeight, so a
        /// collapsed row never overwrites the last real height.
        /// </summary>
        private double _savedChartHeight = DefaultChartHeight;

        public DataTableView()
        {
            // The grid's SelectionChanged carries start row, end row and column indices, and
            // OnGridSelectionChanged forwards them to the view model.
            InitializeComponent();

            // Wire grid selection to the VM
            DataGrid.SelectionChanged += OnGridSelectionChanged;

            // ViewModel wiring happens in OnDataContextChanged so it works regardless
            // of whether XAML attaches the VM after construction.
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old view model to the new one, so only
        /// one view model drives chart visibility at a time.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribe from old VM
            if (e.OldValue is DataTableViewModel oldVm)
                oldVm.PropertyChanged -= OnViewModelPropertyChanged;

            // A DataContext that is not a DataTableViewModel leaves the control unwired after the
            // old subscription is dropped.
            if (e.NewValue is not DataTableViewModel vm) return;

            vm.PropertyChanged += OnViewModelPropertyChanged;
            // Lets the view model capture the chart image without referencing the view; the cast
            // exposes ExportToBitmapSource.
            vm.CaptureSelectionChartSource = () =>
                ((SciChartSurfaceBase)SelectionChart).ExportToBitmapSource();

            // Wire grid row-data delegate to the VM
            DataGrid.GetRowData = vm.GetRowData;
            // Refresh makes the grid re-read its rows through the newly assigned delegate.
            DataGrid.Refresh();

            // Apply initial visibility state
            ApplyChartVisibility(vm.IsChartVisible);
        }

        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only IsChartVisible affects this view; other property changes are ignored.
            if (e.PropertyName != nameof(DataTableViewModel.IsChartVisible)) return;
            if (sender is not DataTableViewModel vm) return;
            ApplyChartVisibility(vm.IsChartVisible);
        }

        /// <summary>
        /// Row 2 of RootGrid holds the splitter and row 3 the chart; showing sets them to 8 px and
        /// the saved height, hiding sets both to 0.
        /// </summary>
        private void ApplyChartVisibility(bool visible)
        {
            var splitterRow = RootGrid.RowDefinitions[2];
            var chartRow    = RootGrid.RowDefinitions[3];

            if (visible)
            {
                splitterRow.Height = new GridLength(8);
                chartRow.Height    = new GridLength(_savedChartHeight);
                // Loaded priority runs after pending layout and render work, so the resized chart
                // has laid out before the cursors read the X axis VisibleRange.
                Dispatcher.BeginInvoke(new Action(AttachViewCursor),     DispatcherPriority.Loaded);
                if (_selectionChartCursorsEnabled)
                    Dispatcher.BeginInvoke(new Action(AttachSelectionChartCursors), DispatcherPriority.Loaded);
            }
            else
            {
                // Persist the user's chosen height before hiding so it can be restored.
                if (chartRow.ActualHeight > 0)
                    _savedChartHeight = chartRow.ActualHeight;

                // Cursors are removed before the rows collapse, and ApplyChartVisibility(true)
                // recreates them when the chart is shown again.
                DetachViewCursor();
                DetachSelectionChartCursors();
                splitterRow.Height = new GridLength(0);
                chartRow.Height    = new GridLength(0);
            }
        }

        // ------------------------------------------------------------------ #
        // Grid selection → view model
        // ------------------------------------------------------------------ #

        private void OnGridSelectionChanged(int startRow, int endRow, int[] columnIndices)
        {
            // Selections made while no DataTableViewModel is attached are dropped.
            if (DataContext is DataTableViewModel vm)
                vm.OnSelectionChanged(startRow, endRow, columnIndices);
        }

        // ------------------------------------------------------------------ #
        // ΔT from Start movable view cursor
        // ------------------------------------------------------------------ #

        private void AttachViewCursor()
        {
            // Starting from a clean state keeps a second call from adding another modifier,
            // CollectionChanged handler or DragDelta subscription.
            DetachViewCursor();

            if (DataContext is not DataTableViewModel vm) return;
            if (!vm.IsChartVisible) return;
            if (SelectionChart?.ChartModifier == null) return;

            // DateTime.MinValue acts as a "no usable range" marker. For a visible range of
            // 10:00:00 to 10:00:10, the span is 100,000,000 ticks, half of it is 50,000,000 ticks,
            // and the cursor is placed at 10:00:05.
            DateTime midTime = DateTime.MinValue;
            try
            {
                var minVal = SelectionChart.XAxis?.VisibleRange?.Min;
                var maxVal = SelectionChart.XAxis?.VisibleRange?.Max;
                if (minVal is DateTime minDt && maxVal is DateTime maxDt && maxDt > minDt)
                {
                    var span = maxDt - minDt;
                    midTime  = minDt + TimeSpan.FromTicks(span.Ticks / 2L);
                }
            }
            catch { }

            // No cursor is created when the axis is not a DateTime axis, the range is empty or
            // inverted, or reading the range threw.
            if (midTime == DateTime.MinValue)
                return;

            // IsEditable lets the user drag the line; the built-in label is off because the
            // readout goes to CursorDeltaBlock instead.
            _dtViewCursor = new VerticalLineAnnotation
            {
                X1                 = midTime,
                Stroke             = new SolidColorBrush(Color.FromArgb(255,  72, 169, 153)), // teal
                StrokeThickness    = 1.5,
                IsEditable         = true,
                ShowLabel          = false,
            };

            // Each drag step recomputes the elapsed-time text, so it tracks the line live.
            _dtViewCursor.DragDelta += OnViewCursorDragDelta;

            // The modifier shows interpolated series values with a mouse-over tooltip and axis
            // labels at the line's X position.
            _dtViewCursorModifier = new VerticalSliceModifier
            {
                ShowTooltipOn        = ShowTooltipOptions.MouseOver,
                ShowAxisLabels       = true,
                UseInterpolation     = true,
                IsEnabled            = true,
            };
            _dtViewCursorModifier.VerticalLines.Add(_dtViewCursor);

            // The modifier is added only when ChartModifier is a ModifierGroup; with any other
            // modifier type the fields are set but nothing appears on the chart.
            if (SelectionChart.ChartModifier is ModifierGroup viewGroup)
                viewGroup.ChildModifiers.Add(_dtViewCursorModifier);

            var viewTooltipTemplate  = BuildSelectionChartTooltipTemplate();
            var viewContainerStyle   = FindResource("CursorTooltipContainerStyle") as Style;

            // Series added after attach get the same tooltip template and container style; each
            // new item is cast to DependencyObject so the attached properties can be set on it.
            _viewCursorSeriesChangedHandler = (s2, e2) =>
            {
                if (e2.NewItems == null) return;
                foreach (DependencyObject dep in e2.NewItems)
                {
                    VerticalSliceModifier.SetTooltipTemplate(dep, viewTooltipTemplate);
                    VerticalSliceModifier.SetTooltipContainerStyle(dep, viewContainerStyle);
                }
            };

            // Stamp the chart's existing series
            foreach (var series in SelectionChart.RenderableSeries)
            {
                if (series is DependencyObject dep)
                {
                    VerticalSliceModifier.SetTooltipTemplate(dep, viewTooltipTemplate);
                    VerticalSliceModifier.SetTooltipContainerStyle(dep, viewContainerStyle);
                }
            }
            // Existing series are stamped first and the subscription covers later additions, so
            // every series carries the tooltip settings.
            SelectionChart.RenderableSeries.CollectionChanged += _viewCursorSeriesChangedHandler;

            // Shows the readout for the initial midpoint position without waiting for a drag.
            UpdateViewCursorDelta();
        }

        private void DetachViewCursor()
        {
            // The handler reference is cleared only after a successful unsubscribe; if
            // RenderableSeries is unavailable, the reference is kept for a later detach.
            if (_viewCursorSeriesChangedHandler != null)
            {
                if (SelectionChart?.RenderableSeries != null)
                {
                    SelectionChart.RenderableSeries.CollectionChanged -= _viewCursorSeriesChangedHandler;
                    _viewCursorSeriesChangedHandler = null;
                }
            }

            if (SelectionChart?.ChartModifier is ModifierGroup viewGroup
                && _dtViewCursorModifier != null)
                viewGroup.ChildModifiers.Remove(_dtViewCursorModifier);

            if (_dtViewCursor != null)
                _dtViewCursor.DragDelta -= OnViewCursorDragDelta;

            // Nulling the fields is what marks the view cursor as detached for
            // UpdateViewCursorDelta and DetachSelectionChartCursors.
            _dtViewCursorModifier = null;
            _dtViewCursor         = null;

            if (CursorDeltaBlock != null)
                CursorDeltaBlock.Text = string.Empty;
        }

        private void OnViewCursorDragDelta(object? sender, EventArgs e)
        {
            UpdateViewCursorDelta();
        }

        private void UpdateViewCursorDelta()
        {
            // Does nothing when the cursor is detached or the text block has not been created.
            if (_dtViewCursor == null || CursorDeltaBlock == null) return;
            if (DataContext is not DataTableViewModel vm) return;

            try
            {
                // The cast throws if X1 is not a DateTime; the empty catch then leaves the
                // previous text in place.
                var cursorTime = (DateTime)_dtViewCursor.X1!;
                var fileStart  = vm.FileStartTime;
                // A MinValue start time means the view model has no start; the text is left
                // unchanged.
                if (fileStart == DateTime.MinValue) return;

                // A cursor placed before the start is clamped to zero, so the readout is never
                // negative.
                var elapsed = cursorTime > fileStart
                    ? cursorTime - fileStart
                    : TimeSpan.Zero;

                CursorDeltaBlock.Text = $"  ΔT from start: {FormatTimeSpan(elapsed)}";
            }
            catch { }
        }

        /// <summary>
        /// The hours field appears only from one hour up and counts days as hours. For example, 1 h
        /// 2 min 3.004 s gives "01:02:03.004", 59.005 s gives "00:59.005", and 26 h gives
        /// "26:00:00.000".
        /// </summary>
        private static string FormatTimeSpan(TimeSpan ts) =>
            ts.TotalHours >= 1
                ? $"{(int)ts.TotalHours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}.{ts.Milliseconds:D3}"
                : $"{ts.Minutes:D2}:{ts.Seconds:D2}.{ts.Milliseconds:D3}";

        // ------------------------------------------------------------------ #
        // DT chart cursors
        // ------------------------------------------------------------------ #

        /// <summary>Shows or hides the two selection chart cursors.</summary>
        public void SetCursorsEnabled(bool enable)
        {
            // The flag persists so that ApplyChartVisibility re-attaches the pair whenever the
            // chart is shown again.
            _selectionChartCursorsEnabled = enable;
            // When the chart is hidden, enabling only records the flag; attachment waits until the
            // chart becomes visible.
            if (enable
                && DataContext is DataTableViewModel vm
                && vm.IsChartVisible)
                Dispatcher.BeginInvoke(new Action(AttachSelectionChartCursors), DispatcherPriority.Loaded);
            else
                DetachSelectionChartCursors();
        }

        private void AttachSelectionChartCursors()
        {
            // Clears any earlier pair first, so repeated enables never duplicate cursors.
            DetachSelectionChartCursors();

            if (DataContext is not DataTableViewModel vm) return;
            if (!vm.IsChartVisible) return;

            if (SelectionChart?.ChartModifier == null) return;

            // Compute initial positions at 33% and 67% of the current visible x-range
            DateTime rangeMin = DateTime.MinValue, rangeMax = DateTime.MinValue;
            try
            {
                var minVal = SelectionChart.XAxis?.VisibleRange?.Min;
                var maxVal = SelectionChart.XAxis?.VisibleRange?.Max;
                if (minVal is DateTime minDt && maxVal is DateTime maxDt && maxDt > minDt)
                {
                    rangeMin = minDt;
                    rangeMax = maxDt;
                }
            }
            catch { }

            // As with the view cursor, MinValue means the range was unusable, and no cursors are
            // created.
            if (rangeMin == DateTime.MinValue) return;

            // For a range of 0 s to 9 s, the span is 90,000,000 ticks, so A sits at 30,000,000
            // ticks (3 s) and B at 60,000,000 ticks (6 s). Multiplying before dividing keeps B at
            // exactly two thirds of the span.
            var span = rangeMax - rangeMin;
            var posA = rangeMin + TimeSpan.FromTicks(span.Ticks / 3L);
            var posB = rangeMin + TimeSpan.FromTicks(span.Ticks * 2L / 3L);

            _dtCursorA = new VerticalLineAnnotation
            {
                X1                 = posA,
                Stroke             = new SolidColorBrush(Color.FromArgb(255,   0, 120, 215)), // blue
                StrokeThickness    = 1.5,
                IsEditable         = true,
                ShowLabel          = false,
            };

            _dtCursorB = new VerticalLineAnnotation
            {
                X1                 = posB,
                Stroke             = new SolidColorBrush(Color.FromArgb(255, 220,  50,  47)), // red
                StrokeThickness    = 1.5,
                IsEditable         = true,
                ShowLabel          = false,
            };

            // Both cursors share one handler, because the readout depends on both positions.
            _dtCursorA.DragDelta += OnDtCursorDragDelta;
            _dtCursorB.DragDelta += OnDtCursorDragDelta;

            _dtCursorAModifier = new VerticalSliceModifier
            {
                ShowTooltipOn    = ShowTooltipOptions.MouseOver,
                ShowAxisLabels   = true,
                UseInterpolation = true,
                IsEnabled        = true,
            };
            _dtCursorAModifier.VerticalLines.Add(_dtCursorA);

            _dtCursorBModifier = new VerticalSliceModifier
            {
                ShowTooltipOn    = ShowTooltipOptions.MouseOver,
                ShowAxisLabels   = true,
                UseInterpolation = true,
                IsEnabled        = true,
            };
            _dtCursorBModifier.VerticalLines.Add(_dtCursorB);

            // As with the view cursor, the pair is visible only when the chart's modifier is a
            // ModifierGroup.
            if (SelectionChart.ChartModifier is ModifierGroup group)
            {
                group.ChildModifiers.Add(_dtCursorAModifier);
                group.ChildModifiers.Add(_dtCursorBModifier);
            }

            // Capture resources once; reused across all series-change events
            var tooltipTemplate   = BuildSelectionChartTooltipTemplate();
            // FindResource searches up the element tree and application resources; the "as" cast
            // gives null if the resource is not a Style.
            var containerStyle    = FindResource("CursorTooltipContainerStyle") as Style;

            // The lambda captures the template and style built above, so later series get the same
            // instances as existing ones.
            _seriesChangedHandler = (s2, e2) =>
            {
                if (e2.NewItems == null) return;
                foreach (DependencyObject dep in e2.NewItems)
                {
                    VerticalSliceModifier.SetTooltipTemplate(dep, tooltipTemplate);
                    VerticalSliceModifier.SetTooltipContainerStyle(dep, containerStyle);
                }
            };

            // Apply to any series already in the collection
            foreach (var series in SelectionChart.RenderableSeries)
            {
                if (series is DependencyObject dep)
                {
                    VerticalSliceModifier.SetTooltipTemplate(dep, tooltipTemplate);
                    VerticalSliceModifier.SetTooltipContainerStyle(dep, containerStyle);
                }
            }
            SelectionChart.RenderableSeries.CollectionChanged += _seriesChangedHandler;

            // Shows the starting A–B difference, one third of the visible span, straight away.
            UpdateDeltaDisplay();
        }

        private void DetachSelectionChartCursors()
        {
            // Mirrors DetachViewCursor: the handler is forgotten only after it has actually been
            // removed.
            if (_seriesChangedHandler != null)
            {
                if (SelectionChart?.RenderableSeries != null)
                {
                    SelectionChart.RenderableSeries.CollectionChanged -= _seriesChangedHandler;
                    _seriesChangedHandler = null;
                }
            }

            if (SelectionChart?.ChartModifier is ModifierGroup group)
            {
                if (_dtCursorAModifier != null) group.ChildModifiers.Remove(_dtCursorAModifier);
                if (_dtCursorBModifier != null) group.ChildModifiers.Remove(_dtCursorBModifier);
            }

            if (_dtCursorA != null) _dtCursorA.DragDelta -= OnDtCursorDragDelta;
            if (_dtCursorB != null) _dtCursorB.DragDelta -= OnDtCursorDragDelta;

            // Nulled fields make UpdateDeltaDisplay a no-op until the pair is attached again.
            _dtCursorAModifier = _dtCursorBModifier = null;
            _dtCursorA         = _dtCursorB         = null;

            // Restore ΔT from Start display if the view cursor is still active
            if (_dtViewCursor != null)
                UpdateViewCursorDelta();
            else if (CursorDeltaBlock != null)
                CursorDeltaBlock.Text = string.Empty;
        }

        /// <summary>
        /// Dragging either cursor recomputes the difference between A and B.
        /// </summary>
        private void OnDtCursorDragDelta(object? sender, EventArgs e)
        {
            UpdateDeltaDisplay();
        }

        private void UpdateDeltaDisplay()
        {
            // The readout needs both cursors; if either is missing, CursorDeltaBlock keeps its
            // current text.
            if (_dtCursorA == null || _dtCursorB == null || CursorDeltaBlock == null) return;

            try
            {
                var tA    = (DateTime)_dtCursorA.X1!;
                var tB    = (DateTime)_dtCursorB.X1!;
                // The absolute difference keeps the value positive when B is dragged to the left
                // of A.
                var delta = tB > tA ? tB - tA : tA - tB;
                // Hours are counted in full, so days are kept; e.g. 25 h 0 min 1.25 s shows
                // "25:00:01.250".
                CursorDeltaBlock.Text = $"ΔT = {(int)delta.TotalHours:D2}:{delta:mm\\:ss\\.fff}";
            }
            catch { }
        }

        // Returns a 2-row template: series name (line color) on row 0, Y value on row 1,
        // so long series names don't widen the tooltip box.
        private DataTemplate BuildSelectionChartTooltipTemplate()
        {
            // A single converter instance serves every tooltip built from this template.
            var colorConverter = new SeriesStrokeToBrushConverter();

            // The template is built in code with FrameworkElementFactory; the 3 px bottom margin
            // separates stacked per-series entries.
            var stack = new FrameworkElementFactory(typeof(StackPanel));
            stack.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 0, 3));

            var nameText = new FrameworkElementFactory(typeof(TextBlock));
            // SeriesName and RenderableSeries.Stroke are resolved against each tooltip entry's
            // data context.
            nameText.SetBinding(TextBlock.TextProperty,
                new Binding("SeriesName"));
            // The converter turns the series stroke into a brush, so the name is drawn in the
            // line's own color.
            nameText.SetBinding(TextBlock.ForegroundProperty,
                new Binding("RenderableSeries.Stroke") { Converter = colorConverter });
            nameText.SetValue(TextBlock.FontSizeProperty, 10.0);
            stack.AppendChild(nameText);

            var valueText = new FrameworkElementFactory(typeof(TextBlock));
            valueText.SetBinding(TextBlock.TextProperty, new Binding("FormattedYValue"));
            // The value uses a fixed white, bold style regardless of series color.
            valueText.SetValue(TextBlock.ForegroundProperty, Brushes.White);
            valueText.SetValue(TextBlock.FontSizeProperty, 10.0);
            valueText.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            stack.AppendChild(valueText);

            // Setting only VisualTree gives a template with no DataType, so it applies to whatever
            // object the tooltip binds.
            return new DataTemplate { VisualTree = stack };
        }

        /// <summary>
        /// Maps a Color to a new SolidColorBrush and passes a SolidColorBrush through unchanged;
        /// any other value, including null, falls back to light gray.
        /// </summary>
        private sealed class SeriesStrokeToBrushConverter : IValueConverter
        {
            public object Convert(object? value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
                if (value is Color c)
                    return new SolidColorBrush(c);
                if (value is SolidColorBrush scb)
                    return scb;
                return Brushes.LightGray;
            }

            /// <summary>
            /// The binding only reads stroke to brush, so ConvertBack throws NotSupportedException.
            /// </summary>
            public object ConvertBack(object? value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture) =>
                throw new NotSupportedException();
        }
    }
}
