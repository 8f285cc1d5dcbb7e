/*
 * Renders one fixed-height table row as a bordered horizontal strip of trimmed text cells, built
 * for reuse. The constructor creates one TextBlock per column width once, and Update then moves
 * the row on its parent Canvas, refills the text and restyles it. All styling runs through
 * UpdateBackground, which both Update and the IsSelected setter call. The brushes are static and
 * shared by every row.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataAnalysis.Views.Controls
{
    /// <summary>
    /// A single virtualized data row composed of per-column TextBlocks.
    /// </summary>
    public class DataRowControl : Border
    {
        /// <summary>
        /// Update multiplies this by the row index to place the row, so row 5 sits at top 110.
        /// </summary>
        public const double RowHeight = 22;

        private static readonly Brush SelectedBrush = new SolidColorBrush(Color.FromArgb(0x55, 0x48, 0xA9, 0x99));
        private static readonly Brush AlternateBrush = new SolidColorBrush(Color.FromArgb(0x18, 0x00, 0x00, 0x00));
        private static readonly Brush NormalBrush = Brushes.Transparent;
        private static readonly Brush FallbackFgBrush = new SolidColorBrush(Color.FromRgb(0x21, 0x21, 0x21));

        private readonly StackPanel _panel;
        private readonly TextBlock[] _cells;
        /// <summary>
        /// Update writes this field directly rather than through IsSelected, so restyling happens
        /// once, after the text and position are set.
        /// </summary>
        private bool _isSelected;

        public int RowIndex { get; private set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                UpdateBackground();
            }
        }

        public DataRowControl(double[] columnWidths)
        {
            BorderThickness = new Thickness(0, 0, 0, 1);
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x28, 0x80, 0x80, 0x80));
            Height = RowHeight;
            VerticalAlignment = VerticalAlignment.Top;

            // The row width is the sum of the column widths, so widths 80, 120 and 60 give 260.
            double totalWidth = 0;
            foreach (var w in columnWidths)
                totalWidth += w;
            Width = totalWidth;

            _panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0)
            };

            Child = _panel;

            _cells = new TextBlock[columnWidths.Length];
            for (int c = 0; c < columnWidths.Length; c++)
            {
                var tb = new TextBlock
                {
                    Width = columnWidths[c],
                    FontSize = 11,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = FallbackFgBrush,
                    Padding = new Thickness(4, 0, 4, 0)
                };
                _cells[c] = tb;
                _panel.Children.Add(tb);
            }

            // RowIndex is still 0 here, so a fresh row starts unselected and unshaded.
            UpdateBackground();
        }

        public void Update(int rowIndex, string[] cellValues, bool isSelected)
        {
            RowIndex = rowIndex;
            _isSelected = isSelected;

            // This has an effect only when the row's parent is a Canvas.
            Canvas.SetTop(this, rowIndex * RowHeight);

            // A null array counts as empty. Cells past the supplied values are cleared and extra
            // values are ignored, so a reused row never keeps stale text.
            int len = cellValues?.Length ?? 0;
            for (int c = 0; c < _cells.Length; c++)
                _cells[c].Text = c < len ? cellValues[c] : string.Empty;

            UpdateBackground();
        }

        private void UpdateBackground()
        {
            var fgBrush = ResolveForegroundBrush();

            // Selection takes precedence over odd-row shading.
            if (_isSelected)
            {
                Background = SelectedBrush;
                foreach (var cell in _cells)
                {
                    cell.FontWeight = FontWeights.SemiBold;
                    cell.Foreground = fgBrush;
                }
            }
            else if (RowIndex % 2 == 1)
            {
                Background = AlternateBrush;
                foreach (var cell in _cells)
                {
                    cell.FontWeight = FontWeights.Normal;
                    cell.Foreground = fgBrush;
                }
            }
            else
            {
                Background = NormalBrush;
                foreach (var cell in _cells)
                {
                    cell.FontWeight = FontWeights.Normal;
                    cell.Foreground = fgBrush;
                }
            }
        }

        /// <summary>
        /// The brush is looked up on every call, so a changed TextPrimaryBrush shows at the next
        /// restyle. Without an application or that resource, the dark fallback is used.
        /// </summary>
        private static Brush ResolveForegroundBrush()
        {
            var app = System.Windows.Application.Current;
            if (app != null && app.Resources["TextPrimaryBrush"] is Brush brush)
                return brush;

            return FallbackFgBrush;
        }
    }
}
