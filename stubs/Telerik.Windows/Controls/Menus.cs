// Stands in for Telerik UI for WPF: the menu item and the context menu attached to any element.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows;

namespace Telerik.Windows.Controls
{
    /// <summary>A WPF menu item whose Click also goes out as a Telerik routed event.</summary>
    public class RadMenuItem : MenuItem
    {
        public static new readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("RadClick",
            RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));

        public new event RadRoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
        }

        protected override DependencyObject GetContainerForItemOverride() => new RadMenuItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is MenuItem || item is Separator;
    }

    /// <summary>
    /// A WPF context menu set on an element through the attached ContextMenu property. Before it opens it
    /// raises Opening (handled = not opened) and remembers the element and what was under the mouse.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        public static new readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu",
            typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, OnContextMenuChanged));

        public static readonly RoutedEvent OpeningEvent = EventManager.RegisterRoutedEvent(nameof(Opening),
            RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadContextMenu));

        private DependencyObject _clickedElement;

        public static RadContextMenu GetContextMenu(DependencyObject element) => (RadContextMenu)element.GetValue(ContextMenuProperty);
        public static void SetContextMenu(DependencyObject element, RadContextMenu value) => element.SetValue(ContextMenuProperty, value);

        public event RadRoutedEventHandler Opening
        {
            add => AddHandler(OpeningEvent, value);
            remove => RemoveHandler(OpeningEvent, value);
        }

        /// <summary>The element the menu was opened on.</summary>
        public UIElement UIElement { get; private set; }

        /// <summary>The element of type T under the mouse when the menu opened, or its nearest such ancestor.</summary>
        public T GetClickedElement<T>() where T : DependencyObject
            => _clickedElement as T ?? _clickedElement?.ParentOfType<T>();

        protected override DependencyObject GetContainerForItemOverride() => new RadMenuItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is MenuItem || item is Separator;

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element) return;
            element.ContextMenuOpening -= OnTargetContextMenuOpening;
            element.ContextMenu = e.NewValue as RadContextMenu;
            if (e.NewValue != null)
                element.ContextMenuOpening += OnTargetContextMenuOpening;
        }

        private static void OnTargetContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (sender is not FrameworkElement element || GetContextMenu(element) is not RadContextMenu menu) return;
            menu.UIElement = element;
            menu._clickedElement = element.InputHitTest(Mouse.GetPosition(element)) as DependencyObject
                                   ?? e.OriginalSource as DependencyObject;
            var args = new RadRoutedEventArgs(OpeningEvent, menu);
            menu.RaiseEvent(args);
            if (args.Handled)
                e.Handled = true;
        }
    }
}
