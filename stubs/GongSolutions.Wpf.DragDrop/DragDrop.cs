// Stand-in for gong-wpf-dragdrop (not served by NuGet here): a small attached behaviour that hands WPF drag events to the handlers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Attached properties that make an element a drag source (IsDragSource + DragHandler) or a
    /// drop target (IsDropTarget + DropHandler). Inside an ItemsControl the item under the mouse is
    /// the dragged SourceItem and the drop's TargetItem.
    /// </summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        private const string DataFormat = "GongSolutions.Wpf.DragDrop";
        private static readonly IDragSource DefaultDragHandler = new ItemDragHandler();

        private static DragInfo _pending;           // mouse is down on a source, drag not started yet
        private static Point _pendingStart;
        private static DragInfo _current;           // drag in progress, started here
        private static DropInfo _dropped;           // the drop a target took during _current
        private static DragDropEffects _lastEffects;
        private static DropTargetAdorner _adorner;

        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);
        public static IDragSource GetDragHandler(UIElement element) => (IDragSource)element.GetValue(DragHandlerProperty);
        public static void SetDragHandler(UIElement element, IDragSource value) => element.SetValue(DragHandlerProperty, value);
        public static IDropTarget GetDropHandler(UIElement element) => (IDropTarget)element.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element)) return;
            element.PreviewMouseLeftButtonDown -= OnSourceMouseDown;
            element.PreviewMouseMove -= OnSourceMouseMove;
            element.PreviewMouseLeftButtonUp -= OnSourceMouseUp;
            if (!(bool)e.NewValue) return;
            element.PreviewMouseLeftButtonDown += OnSourceMouseDown;
            element.PreviewMouseMove += OnSourceMouseMove;
            element.PreviewMouseLeftButtonUp += OnSourceMouseUp;
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element)) return;
            element.DragEnter -= OnDragEnter;
            element.DragOver -= OnDragOver;
            element.DragLeave -= OnDragLeave;
            element.Drop -= OnDrop;
            element.AllowDrop = (bool)e.NewValue;
            if (!element.AllowDrop) return;
            element.DragEnter += OnDragEnter;
            element.DragOver += OnDragOver;
            element.DragLeave += OnDragLeave;
            element.Drop += OnDrop;
        }

        private static void OnSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Preview events tunnel, so the innermost source under the mouse sets this last.
            var element = (UIElement)sender;
            var source = e.OriginalSource as DependencyObject;
            _pending = null;
            if (e.ClickCount > 1 || VisualTree.IsOnScrollBar(source, element)) return;
            var container = VisualTree.FindItemContainer(element, source, out var owner);
            object item = container != null ? VisualTree.ItemOf(owner, container)
                : element is ItemsControl ? null : (element as FrameworkElement)?.DataContext;
            if (item == null) return;
            _pending = new DragInfo(item, element);
            _pendingStart = e.GetPosition(element);
        }

        private static void OnSourceMouseUp(object sender, MouseButtonEventArgs e) => _pending = null;

        private static void OnSourceMouseMove(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            if (_pending == null || _pending.VisualSource != element || _current != null) return;
            if (e.LeftButton != MouseButtonState.Pressed) { _pending = null; return; }
            var moved = e.GetPosition(element) - _pendingStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;

            var dragInfo = _pending;
            _pending = null;
            var handler = GetDragHandler(element) ?? DefaultDragHandler;
            try
            {
                if (!handler.CanStartDrag(dragInfo)) return;
                handler.StartDrag(dragInfo);
                if (dragInfo.Data == null || dragInfo.Effects == DragDropEffects.None) return;
                var data = dragInfo.DataObject as IDataObject ?? new DataObject();
                data.SetData(DataFormat, dragInfo.Data);
                _current = dragInfo;
                _dropped = null;
                var result = System.Windows.DragDrop.DoDragDrop(element, data, dragInfo.Effects);
                if (_dropped != null && result != DragDropEffects.None) handler.Dropped(_dropped);
                else handler.DragCancelled();
                handler.DragDropOperationFinished(result, dragInfo);
            }
            catch (Exception ex) when (handler.TryCatchOccurredException(ex))
            {
            }
            finally
            {
                _current = null;
                _dropped = null;
                RemoveAdorner();
            }
        }

        private static void OnDragEnter(object sender, DragEventArgs e) => Dispatch(sender, e, (h, i) => h.DragEnter(i));

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var info = Dispatch(sender, e, (h, i) => h.DragOver(i));
            if (info == null) return;
            _lastEffects = info.Effects;
            if (!info.NotHandled) ShowAdorner(info);
        }

        private static void OnDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            Dispatch(sender, e, (h, i) => h.DragLeave(i));
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var info = Dispatch(sender, e, (h, i) => h.Drop(i), _lastEffects);
            if (info != null && !info.NotHandled && _current != null && info.DragInfo == _current) _dropped = info;
        }

        /// <summary>
        /// Hands the event to the target's handler and applies its answer; without a handler the
        /// event is refused here and left to targets further up.
        /// </summary>
        private static DropInfo Dispatch(object sender, DragEventArgs e, Action<IDropTarget, DropInfo> call,
            DragDropEffects effects = DragDropEffects.None)
        {
            var target = (UIElement)sender;
            var handler = GetDropHandler(target);
            // With no DropHandler set, this stub refuses the drop and leaves the event to targets
            // further up, unlike gong-wpf-dragdrop, which falls back to its default drop handler
            // and moves or copies the dragged item into the target's ItemsSource.
            if (handler == null)
            {
                e.Effects = DragDropEffects.None;
                return null;
            }
            var info = CreateDropInfo(target, e);
            info.Effects = effects;
            call(handler, info);
            e.Effects = info.Effects;
            e.Handled = !info.NotHandled;
            return info;
        }

        private static DropInfo CreateDropInfo(UIElement target, DragEventArgs e)
        {
            bool ours = _current != null && e.Data.GetDataPresent(DataFormat);
            var info = new DropInfo
            {
                Data = ours ? _current.Data : e.Data,
                DragInfo = ours ? _current : null,
                VisualTarget = target,
                DropPosition = e.GetPosition(target),
                KeyStates = e.KeyStates,
            };
            var container = VisualTree.FindItemContainer(target, e.OriginalSource as DependencyObject, out var owner);
            if (container == null)
            {
                info.InsertIndex = (target as ItemsControl)?.Items.Count ?? 0;
                return info;
            }
            info.VisualTargetItem = container;
            info.TargetItem = VisualTree.ItemOf(owner, container);
            // This stub makes the before/after and centre tests on the vertical position only, so
            // items laid out side by side are still split top and bottom, unlike
            // gong-wpf-dragdrop, which uses X or Y according to the orientation of the items
            // panel.
            var y = e.GetPosition(container).Y;
            var height = container.RenderSize.Height;
            var position = y < height / 2 ? RelativeInsertPosition.BeforeTargetItem : RelativeInsertPosition.AfterTargetItem;
            if (y > height / 4 && y < height * 3 / 4) position |= RelativeInsertPosition.TargetItemCenter;
            info.InsertPosition = position;
            var index = owner.ItemContainerGenerator.IndexFromContainer(container);
            info.InsertIndex = position.HasFlag(RelativeInsertPosition.AfterTargetItem) ? index + 1 : index;
            return info;
        }

        private static void ShowAdorner(DropInfo info)
        {
            var type = info.DropTargetAdorner;
            if (type == null || info.Effects == DragDropEffects.None) { RemoveAdorner(); return; }
            if (_adorner == null || _adorner.GetType() != type || _adorner.AdornedElement != info.VisualTarget)
            {
                RemoveAdorner();
                var layer = AdornerLayer.GetAdornerLayer(info.VisualTarget);
                if (layer == null || !typeof(DropTargetAdorner).IsAssignableFrom(type)) return;
                _adorner = (DropTargetAdorner)Activator.CreateInstance(type, info.VisualTarget);
                layer.Add(_adorner);
            }
            _adorner.DropInfo = info;
            _adorner.InvalidateVisual();
        }

        private static void RemoveAdorner()
        {
            if (_adorner == null) return;
            AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
            _adorner = null;
        }

        /// <summary>Used when a source sets no DragHandler: drags the item itself.</summary>
        private sealed class ItemDragHandler : IDragSource
        {
            public bool CanStartDrag(IDragInfo dragInfo) => dragInfo.SourceItem != null;

            /// <summary>
            /// This stub drags only the single item under the mouse, unlike the library's default
            /// drag handler, which drags all selected items as a list when more than one item is
            /// selected.
            /// </summary>
            public void StartDrag(IDragInfo dragInfo)
            {
                dragInfo.Data = dragInfo.SourceItem;
                dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }

            public void Dropped(IDropInfo dropInfo) { }

            public void DragCancelled() { }

            public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo) { }

            public bool TryCatchOccurredException(Exception exception) => false;
        }
    }

    internal sealed class DragInfo : IDragInfo
    {
        internal DragInfo(object sourceItem, UIElement visualSource)
        {
            SourceItem = sourceItem;
            VisualSource = visualSource;
        }

        public object Data { get; set; }
        public DragDropEffects Effects { get; set; }
        public object SourceItem { get; }
        public object DataObject { get; set; }
        internal UIElement VisualSource { get; }
    }

    internal sealed class DropInfo : IDropInfo
    {
        public object Data { get; set; }
        public IDragInfo DragInfo { get; set; }
        public Point DropPosition { get; set; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; }
        public int InsertIndex { get; set; }
        public RelativeInsertPosition InsertPosition { get; set; }
        public DragDropKeyStates KeyStates { get; set; }
        public bool NotHandled { get; set; }
        public object TargetItem { get; set; }
        public UIElement VisualTarget { get; set; }
        public UIElement VisualTargetItem { get; set; }
    }

    internal abstract class DropTargetAdorner : Adorner
    {
        protected static readonly Pen Stroke = Frozen(new Pen(SystemColors.HighlightBrush, 2));

        protected DropTargetAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        internal DropInfo DropInfo { get; set; }

        /// <summary>The target item's bounds in the adorned element, or null without an item.</summary>
        protected Rect? ItemBounds()
        {
            var item = DropInfo?.VisualTargetItem;
            if (item == null || !AdornedElement.IsAncestorOf(item)) return null;
            return item.TransformToAncestor(AdornedElement).TransformBounds(new Rect(item.RenderSize));
        }

        private static T Frozen<T>(T freezable) where T : Freezable
        {
            freezable.Freeze();
            return freezable;
        }
    }

    internal sealed class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement) : base(adornedElement) { }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(null, Stroke, ItemBounds() ?? new Rect(AdornedElement.RenderSize));
        }
    }

    internal sealed class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement) : base(adornedElement) { }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // This stub draws only a plain horizontal line at the item's top or bottom edge,
            // unlike gong-wpf-dragdrop, whose insertion adorner also draws arrow heads at both
            // ends and draws a vertical line for horizontally laid out items.
            var bounds = ItemBounds();
            if (bounds == null) return;
            var r = bounds.Value;
            var y = DropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) ? r.Bottom : r.Top;
            drawingContext.DrawLine(Stroke, new Point(r.Left, y), new Point(r.Right, y));
        }
    }
}
