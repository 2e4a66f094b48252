// Stands in for Telerik UI for WPF: namespaces that the project's files import without using any of their types.
namespace Telerik.Windows.Controls.TreeView { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Controls.DragDrop { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Controls.TreeListView { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Diagnostics { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Documents.Model { internal static class NamespaceMarker { } }
namespace Telerik.Windows.Documents.Spreadsheet.PropertySystem { internal static class NamespaceMarker { } }
