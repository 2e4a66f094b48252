// Stands in for Telerik UI for WPF: the drag-and-drop manager, its event arguments and the payload helpers.
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.DragDrop
{
    public delegate void DragInitializeEventHandler(object sender, DragInitializeEventArgs e);

    public class DragInitializeEventArgs : RadRoutedEventArgs
    {
        public DragInitializeEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }

        public DragDropEffects AllowedEffects { get; set; }
        public object Data { get; set; }
    }

    public class DragEventArgs : RadRoutedEventArgs
    {
        public DragEventArgs(RoutedEvent routedEvent, object source, IDataObject data) : base(routedEvent, source) => Data = data;

        public IDataObject Data { get; }
    }

    public class GiveFeedbackEventArgs : RadRoutedEventArgs
    {
        public GiveFeedbackEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }

    /// <summary>Drag data set by key; the drag carries it as a WPF data object.</summary>
    public interface IDragPayload
    {
        void SetData(string format, object data);
    }

    public static class DragDropPayloadManager
    {
        /// <summary>A new payload holding data (when not null) under its type.</summary>
        public static IDragPayload GeneratePayload(object data)
        {
            var payload = new DragPayload();
            if (data != null) payload.DataObject.SetData(data);
            return payload;
        }
    }

    internal sealed class DragPayload : IDragPayload
    {
        internal DataObject DataObject { get; } = new DataObject();

        public void SetData(string format, object data) => DataObject.SetData(format, data);
    }

    /// <summary>
    /// Starts a drag when the mouse moves past the system drag distance with the left button held on an
    /// element that has DragInitialize handlers: DragInitialize is raised and, when a handler set Data,
    /// the WPF drag starts with the allowed effects.
    /// </summary>
    public static class DragDropManager
    {
        public static readonly RoutedEvent DragInitializeEvent = EventManager.RegisterRoutedEvent("DragInitialize",
            RoutingStrategy.Bubble, typeof(DragInitializeEventHandler), typeof(DragDropManager));

        private static readonly DependencyProperty DragStartProperty = DependencyProperty.RegisterAttached("DragStart",
            typeof(Point?), typeof(DragDropManager), new PropertyMetadata(null));

        private static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource",
            typeof(bool), typeof(DragDropManager), new PropertyMetadata(false));

        public static void AddDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler)
        {
            if (element is not UIElement source) return;
            source.AddHandler(DragInitializeEvent, handler);
            if ((bool)source.GetValue(IsDragSourceProperty)) return;
            source.SetValue(IsDragSourceProperty, true);
            source.PreviewMouseLeftButtonDown += (s, e) => source.SetValue(DragStartProperty, e.GetPosition(source));
            source.PreviewMouseLeftButtonUp += (s, e) => source.ClearValue(DragStartProperty);
            source.PreviewMouseMove += OnPreviewMouseMove;
        }

        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var source = (UIElement)sender;
            if (source.GetValue(DragStartProperty) is not Point start || e.LeftButton != MouseButtonState.Pressed) return;
            Vector moved = e.GetPosition(source) - start;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;

            source.ClearValue(DragStartProperty);
            var args = new DragInitializeEventArgs(DragInitializeEvent, source);
            source.RaiseEvent(args);
            if (args.Data != null)
                System.Windows.DragDrop.DoDragDrop(source, args.Data is DragPayload payload ? payload.DataObject : args.Data, args.AllowedEffects);
        }
    }
}
