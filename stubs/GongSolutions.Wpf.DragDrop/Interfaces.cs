// Stand-in for gong-wpf-dragdrop (not served by NuGet here): only the members this program calls.
using System;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>What is dragged, filled in by the drag handler's StartDrag.</summary>
    public interface IDragInfo
    {
        /// <summary>The payload handed to the drop target; the drag starts only if it is set.</summary>
        object Data { get; set; }

        /// <summary>The effects the source allows; None does not start the drag.</summary>
        DragDropEffects Effects { get; set; }

        /// <summary>The item (or the element's DataContext) the drag started on.</summary>
        object SourceItem { get; }

        /// <summary>Any object the handler wants to keep with the drag; an IDataObject is also handed to WPF.</summary>
        object DataObject { get; set; }
    }

    /// <summary>Where and what is being dropped, handed to the drop handler.</summary>
    public interface IDropInfo
    {
        /// <summary>The dragged payload: the source's Data for drags started here, else the WPF data object.</summary>
        object Data { get; set; }

        /// <summary>The drag started here, or null for drags from outside.</summary>
        IDragInfo DragInfo { get; }

        /// <summary>The mouse position relative to VisualTarget.</summary>
        Point DropPosition { get; }

        /// <summary>The adorner type to show (DropTargetAdorners.Highlight or .Insert), or null.</summary>
        Type DropTargetAdorner { get; set; }

        /// <summary>The effect the target accepts; None refuses the drop.</summary>
        DragDropEffects Effects { get; set; }

        /// <summary>The index in the target's items where an insert would go.</summary>
        int InsertIndex { get; }

        RelativeInsertPosition InsertPosition { get; }

        DragDropKeyStates KeyStates { get; }

        /// <summary>Set to let the event go on to drop targets further up the tree.</summary>
        bool NotHandled { get; set; }

        /// <summary>The item under the mouse, or null over empty space.</summary>
        object TargetItem { get; }

        /// <summary>The element that is the drop target.</summary>
        UIElement VisualTarget { get; }

        /// <summary>The item container under the mouse, or null.</summary>
        UIElement VisualTargetItem { get; }
    }

    public interface IDragSource
    {
        bool CanStartDrag(IDragInfo dragInfo);

        void StartDrag(IDragInfo dragInfo);

        /// <summary>Called on the source after a target took the drop.</summary>
        void Dropped(IDropInfo dropInfo);

        /// <summary>Called when the drag ended without a drop being taken.</summary>
        void DragCancelled();

        void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);

        /// <summary>Return true when the exception thrown during the drag is dealt with.</summary>
        bool TryCatchOccurredException(Exception exception);
    }

    public interface IDropTarget
    {
        void DragEnter(IDropInfo dropInfo);

        void DragOver(IDropInfo dropInfo);

        void DragLeave(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>Where the mouse is on the target item: its upper or lower half, and its middle band.</summary>
    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4
    }

    public static class DropTargetAdorners
    {
        /// <summary>Outlines the target item (or the whole target).</summary>
        public static Type Highlight => typeof(DropTargetHighlightAdorner);

        /// <summary>Draws a line where the item would be inserted.</summary>
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }
}
