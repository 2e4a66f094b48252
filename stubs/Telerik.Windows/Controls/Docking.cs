// Stands in for Telerik UI for WPF: the docking control, its split containers, pane groups and panes, with the layout saved as XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using System.Xml.Linq;
using Telerik.Windows;
using Telerik.Windows.Controls.Docking;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A dock panel: each split container docks on the side its InitialPosition names and the document
    /// host fills the rest. SaveLayout / LoadLayout write and read the containers, groups and panes as XML.
    /// </summary>
    public class RadDocking : DockPanel
    {
        public static readonly DependencyProperty HasDocumentHostProperty = DependencyProperty.Register(nameof(HasDocumentHost),
            typeof(bool), typeof(RadDocking), new PropertyMetadata(true, (d, e) => ((RadDocking)d).ShowDocumentHost()));

        public static readonly DependencyProperty DocumentHostProperty = DependencyProperty.Register(nameof(DocumentHost),
            typeof(object), typeof(RadDocking), new PropertyMetadata(null, (d, e) => ((RadDocking)d).ShowDocumentHost()));

        public static readonly RoutedEvent PaneStateChangeEvent = EventManager.RegisterRoutedEvent(nameof(PaneStateChange),
            RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadDocking));

        public static readonly RoutedEvent ToolWindowCreatedEvent = EventManager.RegisterRoutedEvent(nameof(ToolWindowCreated),
            RoutingStrategy.Bubble, typeof(EventHandler<ElementCreatedEventArgs>), typeof(RadDocking));

        private readonly ContentPresenter _documentHostPresenter = new ContentPresenter();

        public RadDocking()
        {
            LastChildFill = true;
            Children.Add(_documentHostPresenter);
        }

        public bool HasDocumentHost
        {
            get => (bool)GetValue(HasDocumentHostProperty);
            set => SetValue(HasDocumentHostProperty, value);
        }

        public object DocumentHost
        {
            get => GetValue(DocumentHostProperty);
            set => SetValue(DocumentHostProperty, value);
        }

        /// <summary>Raised when a pane is hidden or shown again.</summary>
        public event RadRoutedEventHandler PaneStateChange
        {
            add => AddHandler(PaneStateChangeEvent, value);
            remove => RemoveHandler(PaneStateChangeEvent, value);
        }

        /// <summary>Raised for a floating tool window; the stand-in docks every pane, so it opens none.</summary>
        public event EventHandler<ElementCreatedEventArgs> ToolWindowCreated
        {
            add => AddHandler(ToolWindowCreatedEvent, value);
            remove => RemoveHandler(ToolWindowCreatedEvent, value);
        }

        protected override UIElementCollection CreateUIElementCollection(FrameworkElement logicalParent)
            => new DockingChildren(this, logicalParent);

        private void ShowDocumentHost()
        {
            _documentHostPresenter.Content = DocumentHost;
            _documentHostPresenter.Visibility = HasDocumentHost ? Visibility.Visible : Visibility.Collapsed;
        }

        private IEnumerable<RadSplitContainer> Containers()
            => Children.OfType<RadSplitContainer>().Concat(new[] { DocumentHost as RadSplitContainer }.Where(c => c != null))
                       .SelectMany(c => c.SelfAndDescendantContainers());

        public void SaveLayout(Stream destination)
        {
            var root = new XElement("RadDocking",
                Children.OfType<RadSplitContainer>().Select(SaveContainer),
                DocumentHost is RadSplitContainer host ? new XElement("DocumentHost", SaveContainer(host)) : null);
            using var writer = XmlWriter.Create(destination, new XmlWriterSettings
            {
                Indent = true, CloseOutput = false, Encoding = new UTF8Encoding(false)
            });
            root.WriteTo(writer);
        }

        /// <summary>
        /// This only updates the split containers and pane groups that already exist, pairing them
        /// with the saved ones by their order, and moves matched panes between groups. Saved or
        /// existing ones beyond the shorter list are left as they are. Telerik's RadDocking instead
        /// rebuilds the layout from the XML, creating containers and groups as they were saved.
        /// </summary>
        public void LoadLayout(Stream source)
        {
            var root = XElement.Load(source);
            var containers = Containers().ToList();
            var groups = containers.SelectMany(c => c.Items.OfType<RadPaneGroup>()).ToList();
            var panes = groups.SelectMany(g => g.Items.OfType<RadPane>()).ToList();

            var savedContainers = root.Descendants("RadSplitContainer").ToList();
            for (int i = 0; i < savedContainers.Count && i < containers.Count; i++)
            {
                var saved = savedContainers[i];
                if (Enum.TryParse((string)saved.Attribute("InitialPosition"), out DockState position))
                    containers[i].InitialPosition = position;
                if (Enum.TryParse((string)saved.Attribute("Orientation"), out Orientation orientation))
                    containers[i].Orientation = orientation;
                containers[i].Width = (double?)saved.Attribute("Width") ?? double.NaN;
                containers[i].Height = (double?)saved.Attribute("Height") ?? double.NaN;
            }

            var savedGroups = root.Descendants("RadPaneGroup").ToList();
            for (int i = 0; i < savedGroups.Count && i < groups.Count; i++)
            {
                var group = groups[i];
                foreach (var savedPane in savedGroups[i].Elements("RadPane"))
                {
                    // Panes are matched on Name, then Uid, then header text. Telerik's RadDocking
                    // matches them on the RadDocking.SerializationTag attached property, which
                    // this stub never reads.
                    var pane = panes.FirstOrDefault(p => RadPane.KeyOf(p) == (string)savedPane.Attribute("Key"));
                    if (pane == null) continue;
                    if (pane.Parent is RadPaneGroup owner && owner != group)
                    {
                        owner.Items.Remove(pane);
                        group.Items.Add(pane);
                    }
                    pane.IsHidden = (bool?)savedPane.Attribute("IsHidden") ?? false;
                }
                int selected = (int?)savedGroups[i].Attribute("SelectedIndex") ?? -1;
                if (selected < group.Items.Count) group.SelectedIndex = selected;
            }
        }

        private static XElement SaveContainer(RadSplitContainer container)
            => new XElement("RadSplitContainer",
                new XAttribute("Name", container.Name),
                new XAttribute("InitialPosition", container.InitialPosition),
                new XAttribute("Orientation", container.Orientation),
                new XAttribute("Width", container.Width),
                new XAttribute("Height", container.Height),
                container.Items.OfType<object>().Select(item => item switch
                {
                    RadSplitContainer inner => SaveContainer(inner),
                    RadPaneGroup group => new XElement("RadPaneGroup",
                        new XAttribute("Name", group.Name),
                        new XAttribute("SelectedIndex", group.SelectedIndex),
                        group.Items.OfType<RadPane>().Select(pane => new XElement("RadPane",
                            new XAttribute("Key", RadPane.KeyOf(pane) ?? string.Empty),
                            new XAttribute("IsHidden", pane.IsHidden)))),
                    _ => null
                }));

        /// <summary>Keeps the document host the last child, the one that fills the space the containers leave.</summary>
        private sealed class DockingChildren : UIElementCollection
        {
            private readonly RadDocking _docking;

            public DockingChildren(RadDocking docking, FrameworkElement logicalParent) : base(docking, logicalParent) => _docking = docking;

            public override int Add(UIElement element)
            {
                int hostIndex = IndexOf(_docking._documentHostPresenter);
                if (hostIndex < 0) return base.Add(element);
                Insert(hostIndex, element);
                return hostIndex;
            }
        }
    }

    /// <summary>Holds pane groups and further split containers side by side (Horizontal) or stacked (Vertical).</summary>
    public class RadSplitContainer : ItemsControl
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation),
            typeof(Orientation), typeof(RadSplitContainer), new PropertyMetadata(Orientation.Horizontal,
                (d, e) => ((RadSplitContainer)d).ItemsPanel = PanelFor((Orientation)e.NewValue)));

        public static readonly DependencyProperty InitialPositionProperty = DependencyProperty.Register(nameof(InitialPosition),
            typeof(DockState), typeof(RadSplitContainer), new PropertyMetadata(DockState.DockedLeft,
                (d, e) => DockPanel.SetDock((UIElement)d, DockOf((DockState)e.NewValue))));

        public RadSplitContainer()
        {
            ItemsPanel = PanelFor(Orientation.Horizontal);
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public DockState InitialPosition
        {
            get => (DockState)GetValue(InitialPositionProperty);
            set => SetValue(InitialPositionProperty, value);
        }

        internal IEnumerable<RadSplitContainer> SelfAndDescendantContainers()
            => new[] { this }.Concat(Items.OfType<RadSplitContainer>().SelectMany(c => c.SelfAndDescendantContainers()));

        private static ItemsPanelTemplate PanelFor(Orientation orientation)
        {
            var grid = new FrameworkElementFactory(typeof(UniformGrid));
            grid.SetValue(orientation == Orientation.Horizontal ? UniformGrid.RowsProperty : UniformGrid.ColumnsProperty, 1);
            return new ItemsPanelTemplate(grid);
        }

        /// <summary>
        /// Every other DockState, DockedLeft and the floating ones alike, docks on the left here.
        /// Telerik shows a container with a floating state in a tool window.
        /// </summary>
        private static Dock DockOf(DockState state) => state switch
        {
            DockState.DockedTop => Dock.Top,
            DockState.DockedRight => Dock.Right,
            DockState.DockedBottom => Dock.Bottom,
            _ => Dock.Left
        };
    }

    /// <summary>A tab control of panes.</summary>
    public class RadPaneGroup : RadTabControl
    {
        /// <summary>Adds the pane to this group (first for Left/Top, last otherwise) and selects it.</summary>
        public void AddItem(RadPane pane, DockPosition dockPosition)
        {
            // Any DockPosition puts the pane in this same group as a tab. In Telerik's
            // RadPaneGroup, only Center does that; the other positions dock the pane beside the
            // group in a new group.
            if (dockPosition == DockPosition.Left || dockPosition == DockPosition.Top)
                Items.Insert(0, pane);
            else
                Items.Add(pane);
            SelectedItem = pane;
        }
    }

    /// <summary>A tab of a pane group; hiding it collapses the tab and raises the docking's PaneStateChange.</summary>
    public class RadPane : RadTabItem
    {
        public static readonly DependencyProperty IsHiddenProperty = DependencyProperty.Register(nameof(IsHidden),
            typeof(bool), typeof(RadPane), new PropertyMetadata(false, OnIsHiddenChanged));

        /// <summary>
        /// The value is only stored here and gives the tab no close button. Telerik's RadPane uses
        /// it to show or hide the pane's close button.
        /// </summary>
        public static readonly DependencyProperty CanUserCloseProperty = DependencyProperty.Register(nameof(CanUserClose),
            typeof(bool), typeof(RadPane), new PropertyMetadata(true));

        public bool IsHidden
        {
            get => (bool)GetValue(IsHiddenProperty);
            set => SetValue(IsHiddenProperty, value);
        }

        public bool CanUserClose
        {
            get => (bool)GetValue(CanUserCloseProperty);
            set => SetValue(CanUserCloseProperty, value);
        }

        /// <summary>The group that holds the pane, null once it is taken out of it.</summary>
        public RadPaneGroup PaneGroup => Parent as RadPaneGroup;

        /// <summary>What identifies a pane in a saved layout: its Name, else its Uid, else its header text.</summary>
        internal static string KeyOf(RadPane pane)
            => !string.IsNullOrEmpty(pane.Name) ? pane.Name : !string.IsNullOrEmpty(pane.Uid) ? pane.Uid : pane.Header?.ToString();

        private static void OnIsHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pane = (RadPane)d;
            pane.Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
            pane.RaiseEvent(new RadRoutedEventArgs(RadDocking.PaneStateChangeEvent, pane));
        }
    }
}
