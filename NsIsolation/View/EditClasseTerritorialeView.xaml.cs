using System.Collections.Generic;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Dialog over EditClasseTerritorialeVM: a building class of a standard (its id, checked against
    /// the others when new, and its name).
    /// </summary>
    public partial class EditClasseTerritorialeView : OkCancelWindow
    {
        public EditClasseTerritorialeView(IsolationMainVM mainVM, ClasseTerritoriale classe, List<string> classIds, bool isNew)
        {
            InitializeComponent();
            DataContext = new EditClasseTerritorialeVM(mainVM, classe, classIds, isNew);
        }
    }
}
