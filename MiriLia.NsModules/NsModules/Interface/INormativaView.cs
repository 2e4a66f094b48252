using System.Windows;
using System.Windows.Input;
using MiriLia.NsModules.ResourceDictionaries.ViewModel;

namespace MiriLia.NsModules.Interface
{
    /// <summary>
    /// A module's standards editor as shared code sees it: a dialog that edits a standard and gives
    /// back the edited one (Normativa).
    /// </summary>
    public interface INormativaView
    {
        bool? ShowDialog(Window owner, MainVMBase mainVM = null);
        void Show(Window owner);
        void RaiseOkButtonClick();
        ICommand OkCommand { get; set; }
        object Normativa { get; }
    }
}
