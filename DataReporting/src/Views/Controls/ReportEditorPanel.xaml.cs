/*
 * Shows the report's blocks, selects a block when it is clicked and reorders blocks when a drag
 * handle is dragged. On each DataContext change to a ReportEditorViewModel it gives that view
 * model a delegate that scrolls a block into view. A drag keeps two fields: the block being
 * dragged and an insertion slot from 0 to Blocks.Count. Pressing a handle starts the drag and
 * captures the mouse, each move hit-tests the slot and redraws the drop line, and releasing the
 * button applies the move through MoveBlockToIndex.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DataReporting.ViewModels;
using DataReporting.ViewModels.Blocks;

namespace DataReporting.Views.Controls
{
    public partial class ReportEditorPanel : UserControl
    {
        private BlockViewModel _draggedBlock;
        /// <summary>
        /// -1 means no slot has been hit yet; a release while it is still -1 moves nothing.
        /// </summary>
        private int _dropIndex = -1;

        public ReportEditorPanel()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is ReportEditorViewModel vm)
            {
                // A DataContext that is not a ReportEditorViewModel leaves any delegate set on an
                // earlier view model in place.
                vm.ScrollToBlockDelegate = ScrollToBlock;
            }
        }

        private void ScrollToBlock(BlockViewModel block)
        {
            // When no container exists for the block, nothing is scrolled.
            var container = BlocksItemsControl.ItemContainerGenerator.ContainerFromItem(block) as FrameworkElement;
            if (container != null)
            {
                container.BringIntoView();
            }
        }

        private void BlockItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var fe = sender as FrameworkElement;
            if (fe == null) return;

            var block = fe.DataContext as BlockViewModel;
            if (block == null) return;

            var vm = DataContext as ReportEditorViewModel;
            if (vm == null) return;

            vm.SelectedBlock = block;
        }

        private void DragHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var fe = sender as FrameworkElement;
            if (fe == null) return;

            // Walks up from the handle to the first element whose DataContext is a BlockViewModel,
            // since the handle can sit inside nested elements.
            var block = FindAncestorBlockViewModel(fe);
            if (block == null) return;

            _draggedBlock = block;
            _dropIndex = -1;
            // Capture keeps move and release events coming to the handle after the pointer leaves
            // it; Handled stops the press from bubbling further.
            fe.CaptureMouse();
            e.Handled = true;
        }

        private void DragHandle_MouseMove(object sender, MouseEventArgs e)
        {
            // A move with no drag under way or with the button already up ends the drag, covering
            // a release that the handle never received.
            if (_draggedBlock == null || e.LeftButton != MouseButtonState.Pressed)
            {
                CancelDrag(sender as FrameworkElement);
                return;
            }

            var vm = DataContext as ReportEditorViewModel;
            if (vm == null) return;

            Point p = e.GetPosition(BlocksItemsControl);

            int newIndex = HitTestDropIndex(p, vm);
            // The indicator is redrawn only when the slot changes, not on every move.
            if (newIndex != _dropIndex)
            {
                _dropIndex = newIndex;
                UpdateDropIndicator(newIndex, vm);
            }

            e.Handled = true;
        }

        private void DragHandle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_draggedBlock == null) return;

            var fe = sender as FrameworkElement;
            if (fe != null && fe.IsMouseCaptured)
            {
                fe.ReleaseMouseCapture();
            }

            var vm = DataContext as ReportEditorViewModel;
            if (vm != null && _dropIndex >= 0)
            {
                int fromIndex = vm.Blocks.IndexOf(_draggedBlock);
                int toIndex = _dropIndex;

                // Slots count positions before the block is removed: a block at 1 dropped in slot
                // 3 lands at 2, while slots 1 and 2 both give 1 and move nothing.
                if (toIndex > fromIndex) toIndex--;

                if (toIndex != fromIndex)
                {
                    vm.MoveBlockToIndex(_draggedBlock, toIndex);
                }
            }

            HideDropIndicator();
            _draggedBlock = null;
            _dropIndex = -1;
            e.Handled = true;
        }

        private int HitTestDropIndex(Point mouseRelativeToItemsControl, ReportEditorViewModel vm)
        {
            int count = vm.Blocks.Count;
            if (count == 0) return 0;

            // Returns the first item whose vertical midpoint is below the pointer. With items 100
            // high starting at 0, the midpoints are 50 and 150, so a pointer at y 120 gives slot
            // 1. A pointer below every midpoint gives count, meaning append. Items without a
            // container are skipped.
            for (int i = 0; i < count; i++)
            {
                var item = BlocksItemsControl.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                if (item == null) continue;

                var itemOrigin = item.TranslatePoint(new Point(0, 0), BlocksItemsControl);
                double midY = itemOrigin.Y + item.ActualHeight / 2.0;

                if (mouseRelativeToItemsControl.Y < midY)
                    return i;
            }

            return count;
        }

        private void UpdateDropIndicator(int insertIndex, ReportEditorViewModel vm)
        {
            int count = vm.Blocks.Count;
            if (count == 0)
            {
                HideDropIndicator();
                return;
            }

            // Slot 0 uses the first item's top edge, a slot past the end uses the last item's
            // bottom edge, and any other slot uses the middle of the gap between the previous
            // item's bottom and the next item's top, all measured against BlocksPanel.
            double indicatorY = 0;

            if (insertIndex <= 0)
            {
                var first = BlocksItemsControl.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement;
                if (first != null)
                {
                    var origin = first.TranslatePoint(new Point(0, 0), BlocksPanel);
                    indicatorY = origin.Y;
                }
            }
            else if (insertIndex >= count)
            {
                var last = BlocksItemsControl.ItemContainerGenerator.ContainerFromIndex(count - 1) as FrameworkElement;
                if (last != null)
                {
                    var origin = last.TranslatePoint(new Point(0, last.ActualHeight), BlocksPanel);
                    indicatorY = origin.Y;
                }
            }
            else
            {
                var beforeItem = BlocksItemsControl.ItemContainerGenerator.ContainerFromIndex(insertIndex - 1) as FrameworkElement;
                var afterItem = BlocksItemsControl.ItemContainerGenerator.ContainerFromIndex(insertIndex) as FrameworkElement;

                double y1 = 0, y2 = 0;
                if (beforeItem != null)
                {
                    var origin = beforeItem.TranslatePoint(new Point(0, beforeItem.ActualHeight), BlocksPanel);
                    y1 = origin.Y;
                }
                if (afterItem != null)
                {
                    var origin = afterItem.TranslatePoint(new Point(0, 0), BlocksPanel);
                    y2 = origin.Y;
                }
                indicatorY = (y1 + y2) / 2.0;
            }

            // The top margin places the indicator one unit above the computed y.
            DropIndicator.Margin = new Thickness(44, indicatorY - 1, 4, 0);
            DropIndicator.Visibility = Visibility.Visible;
        }

        private void HideDropIndicator()
        {
            DropIndicator.Visibility = Visibility.Collapsed;
        }

        private static BlockViewModel FindAncestorBlockViewModel(FrameworkElement element)
        {
            DependencyObject current = element;
            while (current != null)
            {
                var fe = current as FrameworkElement;
                if (fe != null)
                {
                    var block = fe.DataContext as BlockViewModel;
                    if (block != null) return block;
                }
                // GetParent returns null past the root, which ends the loop and yields null.
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        private void CancelDrag(FrameworkElement captureSource)
        {
            // Without an active drag this does nothing, so moves made after a drag ends cost
            // nothing.
            if (_draggedBlock == null) return;

            if (captureSource != null && captureSource.IsMouseCaptured)
            {
                captureSource.ReleaseMouseCapture();
            }

            HideDropIndicator();
            _draggedBlock = null;
            _dropIndex = -1;
        }
    }
}
