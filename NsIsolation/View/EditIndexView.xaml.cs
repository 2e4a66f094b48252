using System.Collections.Generic;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Dialog over EditIndexVM: an index of a standard with its limit for each building class.
    /// </summary>
    public partial class EditIndexView : OkCancelWindow
    {
        public EditIndexView(IsolationMainVM mainVM, IndexDescription index, List<string> classIds, List<string> indexCodes, bool isNew)
        {
            InitializeComponent();
            DataContext = new EditIndexVM(mainVM, index, classIds, indexCodes, isNew);
        }
    }
}
