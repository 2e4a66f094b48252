/*
 * Backs the dialog that edits a ClasseTerritoriale, writing Id and Name straight into the class
 * object. Through IDataErrorInfo, only the Id column is checked, and only for a new class. The Id
 * must not be blank and must not match any id in the supplied list under a case-insensitive
 * comparison in the current culture. For example, with "A1" already in the list, a new Id of "a1"
 * returns the validation message. CanAccept does not consult Error.
 */
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using System.ComponentModel;
#nullable enable
namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class EditClasseTerritorialeVM : ViewModelBase, IDataErrorInfo
    {
        IsolationMainVM _mainVM;
        /// <summary>
        /// Ids already in use, used only by the uniqueness check.
        /// </summary>
        List<string> _classIds;
        bool _isNew;

        public EditClasseTerritorialeVM(IsolationMainVM mainVM, ClasseTerritoriale classe, List<string> classIds, bool isNew = false)
        {
            _mainVM = mainVM;
            this.Classe = classe;
            _classIds = classIds;
            this.IsNew = isNew;
        }

        public bool CanAccept
        {
            get
            {
                return true; 
            }
        }


        public string Error
        {
            get
            {
                string error = string.Empty;

                if (_isNew)
                {
                    // An existing class is never flagged, even if its Id is cleared.
                    if (string.IsNullOrWhiteSpace(this.Id) || _classIds.Any(p => p.Equals(this.Id, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        error = Utility.LoadString("ProjectNameValidationMessage");
                    }
                }
                return error;
            }
        }
        public string this[string columnName]
        {
            get
            {
                if (columnName == "Id")
                {
                    return this.Error;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Read from Classe.Id each time it is evaluated.
        /// </summary>
        public string Header => $"{Utility.LoadString("EditClasseEdificioViewHeader")} - {this.Classe.Id}";

        public bool IsNew
        {
            get => _isNew;
            set
            {
                _isNew = value;
                base.OnPropertyChanged("IsNew");
            }
        }

        public ClasseTerritoriale Classe { get; set; }
        public string Id
        {
            get => this.Classe.Id;
            set
            {
                this.Classe.Id = value;
                base.OnPropertyChanged("Id");
            }
        }

        public string Name
        {
            get => this.Classe.Name;
            set
            {
                this.Classe.Name = value;
                base.OnPropertyChanged("Name");
            }
        }
    }


}
