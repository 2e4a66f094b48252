namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The members of the environment program's analysis screens (issue 13).</summary>
    public partial class MainWindowViewModel
    {
        private TabReportVM _tabReport;

        /// <summary>The report tab.</summary>
        public TabReportVM TabReport => _tabReport ??= new TabReportVM(this);
    }
}
