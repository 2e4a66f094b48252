/*
 * Tree node that pairs an id and a name with an in-view flag, which raises a change notification
 * when set, and a list of nested child nodes; the wrapped source object is left out of JSON.
 */
using MiriLia.NsUtility;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace MiriLia.NsModules.Model
{
    public class ComponentiVista : ViewModelBase
    {
        public string Id
        {
            get; set;
        }
        public string Name
        {
            get;set;
        }
        [JsonIgnore]
        public object OriginalComponent
        {
            get;set;
        }

        private bool _inVista;
        public bool InVista
        {
            get => _inVista;
            set { _inVista = value; OnPropertyChanged(nameof(InVista)); }
        }

        public ObservableCollection<ComponentiVista> Children { get; set; } = new ObservableCollection<ComponentiVista>();
    }
}
