// Stands in for GongSolutions.Wpf.DragDrop: attached properties that let the items of an ItemsControl be
// dragged (IsDragSource) and dropped (IsDropTarget) with WPF drag and drop; a drop handler decides what a
// drop does, and the default handler moves or inserts the items in the target's item list.
// Written from the program's callers; not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Imitates the library's drag-and-drop attached properties. A drag carries a single clicked
    /// item. Unlike the library, it draws no drag or insertion adorners and does no auto-scrolling.
    /// The handler interfaces carry only the members shown here.
    /// </summary>
    [Flags]
    public enum DragDropEffects { None = 0, Copy = 1, Move = 2, Link = 4, Scroll = int.MinValue, All = Copy | Move | Scroll }

    public interface IDragInfo
    {
        object SourceItem { get; }
        IEnumerable SourceItems { get; }
        IEnumerable SourceCollection { get; }
        UIElement VisualSource { get; }
        object Data { get; }
    }

    public interface IDropInfo
    {
        object Data { get; }
        IDragInfo DragInfo { get; }
        Point DropPosition { get; }
        object TargetItem { get; }
        IEnumerable TargetCollection { get; }
        int InsertIndex { get; }
        UIElement VisualTarget { get; }
        System.Windows.DragDropEffects Effects { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    internal class DragInfo : IDragInfo
    {
        public object SourceItem { get; set; }
        public IEnumerable SourceItems { get; set; }
        public IEnumerable SourceCollection { get; set; }
        public UIElement VisualSource { get; set; }
        public object Data { get; set; }
    }

    internal class DropInfo : IDropInfo
    {
        public object Data { get; set; }
        public IDragInfo DragInfo { get; set; }
        public Point DropPosition { get; set; }
        public object TargetItem { get; set; }
        public IEnumerable TargetCollection { get; set; }
        public int InsertIndex { get; set; }
        public UIElement VisualTarget { get; set; }
        public System.Windows.DragDropEffects Effects { get; set; }
    }

    /// <summary>Moves the dragged items to the insert position (or copies them in from another list).</summary>
    public class DefaultDropHandler : IDropTarget
    {
        public virtual void DragOver(IDropInfo dropInfo)
        {
            var list = dropInfo.TargetCollection as IList;
            dropInfo.Effects = list != null && !list.IsReadOnly && !list.IsFixedSize && dropInfo.Data != null
                ? System.Windows.DragDropEffects.Move : System.Windows.DragDropEffects.None;
        }

        public virtual void Drop(IDropInfo dropInfo)
        {
            var target = dropInfo.TargetCollection as IList;
            if (target == null || dropInfo.Data == null) return;
            var items = (dropInfo.Data as IEnumerable<object>) ?? new[] { dropInfo.Data };
            int index = dropInfo.InsertIndex;
            var source = dropInfo.DragInfo == null ? null : dropInfo.DragInfo.SourceCollection as IList;
            foreach (var item in items.ToList())
            {
                if (source != null && ReferenceEquals(source, target))
                {
                    int old = target.IndexOf(item);
                    if (old < 0) continue;
                    target.RemoveAt(old);
                    if (old < index) index--;
                }
                else if (source != null)
                {
                    source.Remove(item);
                }
                index = Math.Max(0, Math.Min(index, target.Count));
                target.Insert(index++, item);
            }
        }
    }

    public static class DragDrop
    {
        private const string Format = "GongSolutions.Wpf.DragDrop";
        private static DragInfo current;
        private static Point start;

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static IDropTarget GetDropHandler(UIElement target) { return (IDropTarget)target.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }
        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }
        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= OnMouseDown;
            element.PreviewMouseMove -= OnMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnMouseDown;
                element.PreviewMouseMove += OnMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            // Uses the bubbling DragOver and Drop events, while the library listens to the Preview
            // drag events, so an inner element that handles these events first keeps them from
            // reaching this handler.
            element.DragOver -= OnDragOver;
            element.Drop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.DragOver += OnDragOver;
                element.Drop += OnDrop;
            }
        }

        /// <summary>The items control item (data) under the point, and its index.</summary>
        private static object ItemAt(ItemsControl control, DependencyObject hit, out int index)
        {
            index = -1;
            var container = hit == null ? null : ItemsControl.ContainerFromElement(control, hit);
            if (container == null) return null;
            index = control.ItemContainerGenerator.IndexFromContainer(container);
            return control.ItemContainerGenerator.ItemFromContainer(container);
        }

        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var control = sender as ItemsControl;
            current = null;
            if (control == null) return;
            int index;
            var item = ItemAt(control, e.OriginalSource as DependencyObject, out index);
            if (item == null) return;
            start = e.GetPosition((IInputElement)sender);
            // SourceItems holds only the clicked item, whereas the library drags every selected
            // item of a multi-select list.
            current = new DragInfo { SourceItem = item, SourceItems = new[] { item }, SourceCollection = control.ItemsSource ?? control.Items, VisualSource = control, Data = item };
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (current == null || e.LeftButton != MouseButtonState.Pressed) return;
            var delta = e.GetPosition((IInputElement)sender) - start;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            var info = current;
            current = null;
            System.Windows.DragDrop.DoDragDrop(info.VisualSource, new DataObject(Format, info), System.Windows.DragDropEffects.Copy | System.Windows.DragDropEffects.Move);
        }

        private static DropInfo MakeDropInfo(object sender, DragEventArgs e)
        {
            var control = sender as ItemsControl;
            var drag = e.Data.GetDataPresent(Format) ? (IDragInfo)e.Data.GetData(Format) : null;
            var info = new DropInfo
            {
                DragInfo = drag,
                Data = drag != null ? drag.Data : e.Data,
                DropPosition = e.GetPosition((IInputElement)sender),
                VisualTarget = (UIElement)sender,
            };
            if (control != null)
            {
                int index;
                info.TargetItem = ItemAt(control, e.OriginalSource as DependencyObject, out index);
                info.TargetCollection = control.ItemsSource ?? control.Items;
                // InsertIndex is the hovered item's own index, so a drop always lands before that
                // item. The library instead moves the index past the item when the pointer is over
                // its lower or right half.
                info.InsertIndex = index >= 0 ? index : control.Items.Count;
            }
            return info;
        }

        private static IDropTarget Handler(object sender) { return GetDropHandler((UIElement)sender) ?? new DefaultDropHandler(); }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var info = MakeDropInfo(sender, e);
            Handler(sender).DragOver(info);
            e.Effects = info.Effects;
            e.Handled = true;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var info = MakeDropInfo(sender, e);
            var handler = Handler(sender);
            handler.DragOver(info);
            if (info.Effects != System.Windows.DragDropEffects.None) handler.Drop(info);
            e.Handled = true;
        }
    }
}
