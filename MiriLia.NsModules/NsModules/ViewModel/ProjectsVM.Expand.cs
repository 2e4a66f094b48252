namespace MiriLia.NsModules.ViewModel
{
    public partial class ProjectsVM
    {
        /// <summary>Expands ("E") or collapses ("C") the whole project tree (set by the tree).</summary>
        public Action<string> ExpandOrCollapseAll { get; set; }
    }
}
