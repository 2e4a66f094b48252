using MiriLia.NsUtility;

namespace MiriLia.NsModules.Model
{
    /// <summary>
    /// Imposta l'icona di selezione all'interno del TreeView.
    /// </summary>
    public interface ITreeViewItem
    {
        /// <summary>
        /// Type of the tree node, which picks the selection icon shown in the TreeView.
        /// </summary>
        TreeViewItemType ItemType { get; set; }
    }
}
