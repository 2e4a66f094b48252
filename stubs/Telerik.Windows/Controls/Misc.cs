// Stands in for Telerik UI for WPF: keyboard modifiers, the tool-tip service, headered/tab/tile controls, the PDF viewer.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows;

namespace Telerik.Windows.Controls
{
    public static class KeyboardModifiers
    {
        public static bool IsShiftDown => (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
    }

    /// <summary>ToolTipContent set on an element becomes that element's tool tip.</summary>
    public static class RadToolTipService
    {
        /// <summary>
        /// Unlike Telerik's service, which shows the content in its own RadToolTip, this stub
        /// passes it to the plain WPF ToolTipService, so it appears as a standard WPF tool tip.
        /// </summary>
        public static readonly DependencyProperty ToolTipContentProperty = DependencyProperty.RegisterAttached("ToolTipContent",
            typeof(object), typeof(RadToolTipService), new PropertyMetadata(null, (d, e) => ToolTipService.SetToolTip(d, e.NewValue)));
    }

    public class HeaderedContentControl : System.Windows.Controls.HeaderedContentControl { }

    public class RadTabControl : TabControl
    {
        protected override DependencyObject GetContainerForItemOverride() => new RadTabItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is TabItem;
    }

    public class RadTabItem : TabItem { }

    public enum TileViewItemState
    {
        Restored,
        Maximized,
        Minimized
    }

    /// <summary>A tile whose TileState change goes out as the TileStateChanged routed event.</summary>
    public class RadTileViewItem : HeaderedContentControl
    {
        public static readonly DependencyProperty TileStateProperty = DependencyProperty.Register(nameof(TileState),
            typeof(TileViewItemState), typeof(RadTileViewItem), new PropertyMetadata(TileViewItemState.Restored,
                (d, e) => ((RadTileViewItem)d).RaiseEvent(new RadRoutedEventArgs(TileStateChangedEvent, d))));

        public static readonly RoutedEvent TileStateChangedEvent = EventManager.RegisterRoutedEvent(nameof(TileStateChanged),
            RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadTileViewItem));

        public TileViewItemState TileState
        {
            get => (TileViewItemState)GetValue(TileStateProperty);
            set => SetValue(TileStateProperty, value);
        }

        public event RadRoutedEventHandler TileStateChanged
        {
            add => AddHandler(TileStateChangedEvent, value);
            remove => RemoveHandler(TileStateChangedEvent, value);
        }
    }

    /// <summary>A PDF viewer: a renderer, so it keeps its document source and draws nothing.</summary>
    public class RadPdfViewer : Control
    {
        public static readonly DependencyProperty DocumentSourceProperty = DependencyProperty.Register(nameof(DocumentSource),
            typeof(object), typeof(RadPdfViewer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object DocumentSource
        {
            get => GetValue(DocumentSourceProperty);
            set => SetValue(DocumentSourceProperty, value);
        }
    }
}
