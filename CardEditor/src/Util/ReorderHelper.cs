/*
 * Lets the user reorder the items of a WPF ItemsControl by dragging them with the left mouse
 * button. A press on an item container records the item and its index, and a move of at least one
 * unit starts a WPF drag-drop. The drag handlers are attached only for the length of that drag.
 * While the pointer is over the control, the drag-over handlers keep an insert index and show an
 * insertion adorner above or below the hovered container. On drop the item is moved inside the
 * ItemsSource list and ItemReordered is raised; the fields carry this state across the gesture.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CardEditor.Controls;

namespace CardEditor.Util
{
    internal class ReorderHelper
    {
        private readonly ItemsControl _reorderTarget;
        private DragState _dragState;
        private Point _mousePosition;
        private object _draggedData;
        private readonly DataFormat _format;
        private InsertAdorner _insertAdorner;
        private FrameworkElement _dropTarget;
        /// <summary>
        /// Index in Items of the item pressed at mouse-down, or -1 before the first press on a
        /// container.
        /// </summary>
        private int _removeIndex = -1;
        /// <summary>
        /// Insert position counted before the dragged item is removed, from 0 up to Items.Count.
        /// </summary>
        private int _insertIndex = -1;
        private bool _inTopHalf;
        private bool _enabled = true;

        /// <summary>
        /// Raised with the moved item only when a drop actually changes the order.
        /// </summary>
        public EventHandler<ReorderedEventArgs> ItemReordered;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                // Turning the helper off during a drag detaches the drag handlers, so a later drop
                // is not acted on.
                if (!_enabled && _dragState == DragState.Dragging)
                {
                    EndDragging();
                }
            }
        }

        public ReorderHelper(ItemsControl reorderTarget)
        {
            // The format name is built from the target's hash code, so the drag data is tagged for
            // this control instance.
            _format = DataFormats.GetDataFormat(reorderTarget.GetHashCode() + "_DragContents");
            _reorderTarget = reorderTarget;
            reorderTarget.PreviewMouseLeftButtonDown += ReorderTarget_PreviewMouseLeftButtonDownHandler;
            reorderTarget.PreviewMouseMove += ReorderTarget_PreviewMouseMoveHandler;
            reorderTarget.PreviewMouseLeftButtonUp += ReorderTarget_PreviewMouseLeftButtonUpHandler;
        }

        private void ReorderTarget_PreviewMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs args)
        {
            if (!Enabled) return;
            var clickedVisual = args.OriginalSource as Visual;
            var clickedContainer = _reorderTarget.ContainerFromElement(clickedVisual) as FrameworkElement;
            if (clickedContainer != null)
            {
                _dragState = DragState.MouseDown;
                // Press and move positions are both taken relative to the main window, so their
                // difference is comparable.
                _mousePosition = args.GetPosition(Application.Current.MainWindow);
                _draggedData = clickedContainer.DataContext;
                // If the container's DataContext is not in Items, IndexOf gives -1.
                _removeIndex = _reorderTarget.Items.IndexOf(_draggedData);
            }
        }

        private void ReorderTarget_PreviewMouseMoveHandler(object sender, MouseEventArgs args)
        {
            if (!Enabled) return;
            if (_dragState == DragState.NotDragging)
                return;

            if (_dragState != DragState.Dragging)
            {
                var clickedElement = args.OriginalSource as IInputElement;
                // A move that starts on an element holding keyboard focus does not begin a drag,
                // which leaves the pointer to that element.
                if (clickedElement != null && !clickedElement.IsKeyboardFocused)
                {
                    if (MouseHasDragged(_mousePosition, args.GetPosition(Application.Current.MainWindow)))
                    {
                        // The state is set to Dragging before BeginDragging, which starts
                        // DoDragDrop, so the handlers see the drag as running.
                        _dragState = DragState.Dragging;
                        BeginDragging();
                        args.Handled = true;
                    }
                }
            }
        }

        private void ReorderTarget_PreviewMouseLeftButtonUpHandler(object sender, MouseButtonEventArgs args)
        {
            if (_dragState == DragState.NotDragging)
                return;

            if (_dragState == DragState.Dragging)
            {
                EndDragging();
                args.Handled = true;
            }

            // Any release ends the gesture, including a press that never moved far enough to drag.
            _dragState = DragState.NotDragging;
            _draggedData = null;
        }

        private void ReorderTarget_PreviewDragOverHandler(object sender, DragEventArgs args)
        {
            // The target is recomputed on every drag-over, so the insert index and the adorner
            // side follow the pointer.
            GetDropTarget(args);
            UpdateInsertAdorner();

            args.Handled = true;
        }

        private void ReorderTarget_PreviewDropHandler(object sender, DragEventArgs args)
        {
            // The adorner is taken down before the list is changed under it.
            RemoveInsertAdorner();
            MoveData();

            args.Handled = true;
        }

        private void ReorderTarget_PreviewDragEnterHandler(object sender, DragEventArgs args)
        {
            GetDropTarget(args);
            AddInsertAdorner();

            args.Handled = true;
        }

        private void ReorderTarget_PreviewDragLeaveHandler(object sender, DragEventArgs args)
        {
            RemoveInsertAdorner();

            args.Handled = true;
        }

        private void BeginDragging()
        {
            // AllowDrop and the four drag handlers are on only while this helper's own drag runs,
            // and EndDragging reverses each step.
            _reorderTarget.AllowDrop = true;
            _reorderTarget.PreviewDragEnter += ReorderTarget_PreviewDragEnterHandler;
            _reorderTarget.PreviewDragOver += ReorderTarget_PreviewDragOverHandler;
            _reorderTarget.PreviewDragLeave += ReorderTarget_PreviewDragLeaveHandler;
            _reorderTarget.PreviewDrop += ReorderTarget_PreviewDropHandler;

            // The data object carries the item under the per-instance format, but the drop reads
            // the stored _draggedData, not the payload.
            var dragData = new DataObject(_format.Name, _draggedData);
            var dragEffects = DragDropEffects.Move;

            DragDrop.DoDragDrop(_reorderTarget, dragData, dragEffects);
        }

        private void EndDragging()
        {
            _reorderTarget.AllowDrop = false;
            _reorderTarget.PreviewDragEnter -= ReorderTarget_PreviewDragEnterHandler;
            _reorderTarget.PreviewDragOver -= ReorderTarget_PreviewDragOverHandler;
            _reorderTarget.PreviewDragLeave -= ReorderTarget_PreviewDragLeaveHandler;
            _reorderTarget.PreviewDrop -= ReorderTarget_PreviewDropHandler;
        }

        private bool MouseHasDragged(Point initial, Point current)
        {
            // With a tolerance of 1, a move from (10,10) to (10.4,11) counts as a drag because Y
            // changed by exactly 1.
            const double tolerance = 1;

            // A move by the tolerance along either axis starts a drag.
            if ((Math.Abs(initial.X - current.X) >= tolerance) ||
                (Math.Abs(initial.Y - current.Y) >= tolerance))
            {
                return true;
            }

            return false;
        }

        private void GetDropTarget(DragEventArgs args)
        {
            int count = _reorderTarget.Items.Count;

            _dropTarget = _reorderTarget.ContainerFromElement(args.OriginalSource as DependencyObject) as
                FrameworkElement;
            if (_dropTarget != null)
            {
                Point pos = args.GetPosition(_dropTarget);
                // The top half of a container inserts before it and the bottom half after it: on a
                // container 40 high at index 3, Y=25 gives insert index 4.
                _inTopHalf = (pos.Y < _dropTarget.RenderSize.Height/2);

                _insertIndex = _reorderTarget.ItemContainerGenerator.IndexFromContainer(_dropTarget);
                if (!_inTopHalf)
                    _insertIndex++;
            }
            else
            {
                // Over no container, the drop goes after the last item, so the insert index equals
                // Count and the adorner is shown below the last container.
                _dropTarget = _reorderTarget.ItemContainerGenerator.ContainerFromIndex(count - 1) as FrameworkElement;
                _inTopHalf = false;
                _insertIndex = count;
            }
        }

        private void AddInsertAdorner()
        {
            if (_dropTarget != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_dropTarget);
                // The adorner is created on drag enter, updated on drag over, and disposed on
                // leave or drop.
                _insertAdorner = new InsertAdorner(_dropTarget, layer) {InTopHalf = _inTopHalf};
            }
        }

        private void UpdateInsertAdorner()
        {
            if (_insertAdorner != null)
            {
                _insertAdorner.InTopHalf = _inTopHalf;
                _insertAdorner.InvalidateVisual();
            }
        }

        private void RemoveInsertAdorner()
        {
            _insertAdorner?.Dispose();
            _insertAdorner = null;
        }
        
        private void MoveData()
        {
            // Dropping just above or just below the item's own position leaves it where it is.
            if (_removeIndex == _insertIndex || _removeIndex + 1 == _insertIndex)
                return;

            // Indexes were taken before removal, and removing an earlier item shifts later ones up
            // by one. For example, moving index 1 to insert index 4 removes it and then inserts at
            // 3, which places it between the items that were at 3 and 4.
            if (_removeIndex < _insertIndex)
                _insertIndex--;

            // The order is changed on the bound source list, which must be an IList supporting
            // RemoveAt and Insert, not on Items.
            var list = _reorderTarget.ItemsSource as IList;
            list.RemoveAt(_removeIndex);
            list.Insert(_insertIndex, _draggedData);

            ItemReordered?.Invoke(this, new ReorderedEventArgs {Item = _draggedData});
        }

        /// <summary>
        /// Passes the moved item to ItemReordered handlers.
        /// </summary>
        public class ReorderedEventArgs : EventArgs
        {
            public object Item { get; set; }
        }

        private enum DragState
        {
            NotDragging,
            /// <summary>
            /// A press on a container has been recorded, but the pointer has not yet moved far
            /// enough to start a drag.
            /// </summary>
            MouseDown,
            Dragging
        }
    }
}
