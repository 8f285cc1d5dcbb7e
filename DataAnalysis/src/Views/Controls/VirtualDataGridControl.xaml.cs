/*
 * Shows a grid of RowCount rows and ColumnHeaders columns, but draws only the rows inside the
 * scroll viewport, using a pool of DataRowControl instances on a Canvas that is sized to the full
 * data height. Each drawn row gets its strings on demand from the GetRowData callback. Setting
 * ColumnHeaders rebuilds the header cells and widths and discards the pool. Setting RowCount
 * resizes the canvas, clears the selection and redraws. Scrolling shifts the header by the
 * horizontal offset and redraws the visible slice. Clicks update a row range and a set of column
 * indexes, repaint them and report them through SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DataAnalysis.Views.Controls
{
    /// <summary>
    /// A lightweight WPF DataGrid virtualized control using Canvas-based rendering.
    ///  - Header stays fixed (transforms with horizontal scroll)
    ///  - Only visible rows are materialized into a pooled set of DataRowControl
    ///  - Data fetched on demand via callback
    ///  - Row + column selection with Shift/Ctrl multi-select
    /// </summary>
    public partial class VirtualDataGridControl : System.Windows.Controls.UserControl
    {
        #region Layout constants

        /// <summary>
        /// One fixed height drives the canvas height, the visible-row math and click hit testing,
        /// so rows can be found by division alone.
        /// </summary>
        private const double RowHeight = 22;
        private const int PoolOversize = 5; // extra rows rendered beyond viewport

        #endregion

        /// <summary>
        /// These widths are shared by header layout, newly created pooled rows and HitTestColumn;
        /// until headers arrive there is one default column 120 wide.
        /// </summary>
        private double[] _columnWidths;

        public static readonly DependencyProperty ColumnHeadersProperty =
            DependencyProperty.Register(nameof(ColumnHeaders), typeof(string[]), typeof(VirtualDataGridControl),
                new PropertyMetadata(null, OnColumnHeadersChanged));

        public static readonly DependencyProperty RowCountProperty =
            DependencyProperty.Register(nameof(RowCount), typeof(int), typeof(VirtualDataGridControl),
                new PropertyMetadata(0, OnRowCountChanged));

        public string[] ColumnHeaders
        {
            get => (string[])GetValue(ColumnHeadersProperty);
            set => SetValue(ColumnHeadersProperty, value);
        }

        public int RowCount
        {
            get => (int)GetValue(RowCountProperty);
            set => SetValue(RowCountProperty, value);
        }

        private static void OnColumnHeadersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VirtualDataGridControl)d).RebuildColumns();
        }

        private static void OnRowCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VirtualDataGridControl)d).Refresh();
        }

        /// <summary>
        /// Arguments are the lower row, the upper row and the selected column indexes; index 0 is
        /// never among them, because clicks add only indexes of 1 or more.
        /// </summary>
        public event Action<int, int, int[]> SelectionChanged;
        /// <summary>
        /// Called once for each visible row on every redraw; a null result is replaced by an array
        /// of nulls as long as the column count.
        /// </summary>
        public Func<int, string[]> GetRowData { get; set; }

        private List<DataRowControl> _pool = new List<DataRowControl>();
        private List<TextBlock> _headerCells = new List<TextBlock>();
        /// <summary>
        /// -1 means no selection. _selectedStart is the anchor set by a plain click and
        /// _selectedEnd is the moving end, which may be below the anchor.
        /// </summary>
        private int _selectedStart = -1;
        private int _selectedEnd = -1;
        private List<int> _selectedColumns = new List<int>();

        public VirtualDataGridControl()
        {
            InitializeComponent();
            _columnWidths = new[] { 120.0 };
            this.Focusable = true;
        }

        public void Refresh()
        {
            if (DataCanvas == null) return;
            int rows = this.RowCount;
            // The canvas height sets the scroll extent: 1000 rows give 22000, so the scrollbar
            // behaves as if every row existed.
            DataCanvas.Height = rows > 0 ? rows * RowHeight : 0;
            EmptyState.Visibility = rows == 0 ? Visibility.Visible : Visibility.Collapsed;
            // Any refresh drops the selection, including a RowCount change or a column rebuild.
            _selectedStart = -1;
            _selectedEnd = -1;
            _selectedColumns.Clear();
            UpdateHeaderHighlight();
            RecycleRows();
        }

        public void Clear()
        {
            // If RowCount is already 0, its change callback does not fire, so the explicit Refresh
            // still resets the canvas and the selection.
            this.RowCount = 0;
            Refresh();
        }

        #region Columns

        private void RebuildColumns()
        {
            if (HeaderCanvas == null || DataCanvas == null) return;
            HeaderCanvas.Children.Clear();
            _headerCells.Clear();

            // Pooled rows keep the column widths they were created with, so they must be dropped
            // whenever the columns change, also to none.
            foreach (var row in _pool)
                DataCanvas.Children.Remove(row);
            _pool.Clear();

            var headers = ColumnHeaders;
            if (headers == null || headers.Length == 0)
            {
                // With no headers the widths fall back to one 120-wide column, so hit testing and
                // new rows still have a width.
                _columnWidths = new[] { 120.0 };
                DataCanvas.Width = 120;
                return;
            }

            var colWidths = new double[headers.Length];
            // The first column is 110 wide and the others 90; three headers give 110 + 90 + 90 =
            // 290 for the canvas width.
            for (int i = 0; i < headers.Length; i++)
                colWidths[i] = i == 0 ? 110.0 : 90.0;

            _columnWidths = colWidths;

            double totalWidth = 0;
            foreach (var w in colWidths) totalWidth += w;
            DataCanvas.Width = totalWidth;

            double x = 0;
            for (int c = 0; c < headers.Length; c++)
            {
                var cell = new TextBlock
                {
                    Text = headers[c],
                    Width = colWidths[c],
                    Height = 26,
                    FontSize = 11,
                    FontWeight = FontWeights.SemiBold,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center,
                    Padding = new Thickness(4, 0, 4, 0),
                    Foreground = (Brush)TryFindResource("PrimaryColorBrush") ?? new SolidColorBrush(Color.FromRgb(72, 169, 153)),
                };

                Canvas.SetLeft(cell, x);
                Canvas.SetTop(cell, 0);
                HeaderCanvas.Children.Add(cell);
                _headerCells.Add(cell);

                x += colWidths[c];
            }

            // Refresh clears the selection and refills the empty pool, so the new rows are created
            // with the new widths.
            Refresh();

            // 在佈局完成後重設捲動位置到最左側 (origin)
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
            {
                if (DataScrollViewer != null && DataScrollViewer.HorizontalOffset != 0)
                {
                    DataScrollViewer.ScrollToHorizontalOffset(0);
                }
                // When the offset is already 0, no ScrollChanged event fires, so the header
                // transform is reset directly as well.
                if (HeaderTranslate != null)
                {
                    HeaderTranslate.X = 0;
                }
            }));
        }
        #endregion

        #region Scroll & Virtualization

        private void DataScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Moving the header opposite to the content keeps each header over its column:
            // scrolling 150 right shifts the header to -150.
            if (HeaderTranslate != null)
                HeaderTranslate.X = -e.HorizontalOffset;
            RecycleRows();
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var result = base.ArrangeOverride(arrangeBounds);
            // Re-sync header after layout pass (handles initial load scroll state)
            if (HeaderTranslate != null && DataScrollViewer != null)
                HeaderTranslate.X = -DataScrollViewer.HorizontalOffset;
            return result;
        }

        private void RecycleRows()
        {
            int rows = this.RowCount;
            // With nothing to draw, pooled rows are hidden rather than removed, so they can be
            // reused later.
            if (rows <= 0 || GetRowData == null)
            {
                foreach (var row in _pool)
                    row.Visibility = Visibility.Collapsed;
                return;
            }

            double offset = DataScrollViewer.VerticalOffset;
            double viewportHeight = DataScrollViewer.ViewportHeight;

            // Example: offset 110 and viewport 300 give firstVisible 5, visibleCount 13 + 2 = 15,
            // lastVisible 20 (if rows allow), and needed 16 + 5 = 21.
            int firstVisible = (int)(offset / RowHeight);
            int visibleCount = (int)(viewportHeight / RowHeight) + 2; // +2 so the last partial row is never clipped
            int lastVisible = Math.Min(firstVisible + visibleCount, rows - 1);
            int needed = (lastVisible - firstVisible + 1) + PoolOversize;

            // The pool only grows here and shrinks only in RebuildColumns; each new row takes the
            // current _columnWidths.
            while (_pool.Count < needed)
            {
                var row = new DataRowControl(_columnWidths);
                _pool.Add(row);
                DataCanvas.Children.Add(row);
            }

            // Pool entries are reassigned by position, so _pool[0] always shows firstVisible,
            // whatever row it showed before.
            int idx = 0;
            for (int r = firstVisible; r <= lastVisible; r++)
            {
                bool selected = IsRowSelected(r);
                string[] values = GetRowData(r) ?? new string[_columnWidths.Length];
                var row = _pool[idx];
                Canvas.SetLeft(row, 0);
                row.Update(r, values, selected);
                row.Visibility = Visibility.Visible;
                idx++;
            }

            // Pooled rows beyond the visible slice are hidden, so rows from an earlier scroll
            // position do not linger.
            for (int i = idx; i < _pool.Count; i++)
                _pool[i].Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Selection

        private void DataCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
            double y = e.GetPosition(DataCanvas).Y;
            double x = e.GetPosition(DataCanvas).X;
            // The row comes straight from the y position: y = 50 gives row 2. Clicks below the
            // last row are ignored.
            int rowIndex = (int)(y / RowHeight);
            int totalRows = this.RowCount;

            if (rowIndex < 0 || rowIndex >= totalRows)
                return;

            // Returns -1 for clicks past the last column, and such a click changes no column
            // selection.
            int colIndex = HitTestColumn(x);

            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

            // Shift moves only the end of the range and keeps the columns. Ctrl toggles a column
            // when an anchor exists and the column is not 0. Any other click, or one with no
            // anchor, starts a new single-row selection.
            if (shift && _selectedStart >= 0)
            {
                _selectedEnd = rowIndex;
            }
            else if (ctrl && _selectedStart >= 0 && colIndex >= 1)
            {
                if (_selectedColumns.Contains(colIndex))
                    _selectedColumns.Remove(colIndex);
                else
                    _selectedColumns.Add(colIndex);
                _selectedEnd = rowIndex;
            }
            else
            {
                _selectedStart = rowIndex;
                _selectedEnd = rowIndex;
                _selectedColumns.Clear();
                if (colIndex >= 1)
                    _selectedColumns.Add(colIndex);
            }

            int rangeStart = Math.Min(_selectedStart, _selectedEnd);
            int rangeEnd = Math.Max(_selectedStart, _selectedEnd);

            // Redraws so the pooled rows pick up the new selection state through IsRowSelected.
            RecycleRows();
            RaiseSelectionChanged(rangeStart, rangeEnd, _selectedColumns.ToArray());
        }

        private int HitTestColumn(double x)
        {
            if (_columnWidths == null) return -1;
            double cumulative = 0;
            // Running sum of widths: with 110, 90, 90, x = 150 passes 110 and falls under 200,
            // giving column 1, while x of 290 or more gives -1.
            for (int c = 0; c < _columnWidths.Length; c++)
            {
                cumulative += _columnWidths[c];
                if (x < cumulative)
                    return c;
            }
            return -1;
        }

        private bool IsRowSelected(int rowIndex)
        {
            // The anchor and the end may be in either order, so the range is normalized before the
            // test.
            if (_selectedStart < 0 || _selectedEnd < 0) return false;
            int start = Math.Min(_selectedStart, _selectedEnd);
            int end = Math.Max(_selectedStart, _selectedEnd);
            return rowIndex >= start && rowIndex <= end;
        }

        /// <summary>
        /// Alpha 64 of 255 makes the selected-header tint translucent.
        /// </summary>
        private static readonly Brush HeaderSelectedBrush = new SolidColorBrush(Color.FromArgb(64, 72, 169, 153));

        private void RaiseSelectionChanged(int start, int end, int[] columns)
        {
            // The headers are repainted before subscribers are notified.
            UpdateHeaderHighlight();
            SelectionChanged?.Invoke(start, end, columns);
        }

        private void UpdateHeaderHighlight()
        {
            // Header index c is the column index, so column 0 is never highlighted by clicks.
            for (int c = 0; c < _headerCells.Count; c++)
                _headerCells[c].Background = _selectedColumns.Contains(c)
                    ? HeaderSelectedBrush
                    : Brushes.Transparent;
        }

        #endregion
    }
}
