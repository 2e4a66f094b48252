/*
 * Wraps a project for tree display, exposing its main fields and a collection of child entries.
 * The constructor builds just one level: each child gets an empty list, so its SubProjects is
 * empty and HasChildren is false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace MiriLia.NsModules.ViewModel
{
    [DebuggerDisplay("{Internal.Name}")]
    public class NsProjectHierarchy
    {
        public ObservableCollection<NsProjectHierarchy> SubProjects { get; private set; } = new ObservableCollection<NsProjectHierarchy>();
        public NsProjectHierarchy(Model.NsProject src, List<Model.NsProject> subProjects)
        {
            Internal = src;
            // This replaces the initializer's empty collection with entries built from the given
            // list, in the same order.
            SubProjects = new ObservableCollection<NsProjectHierarchy>(subProjects.Select(sp => new NsProjectHierarchy(sp, new List<Model.NsProject>())));
        }

        public Model.NsProject Internal { get; private set; }
        public bool HasChildren { get => SubProjects?.Count > 0; }
        public string Name { get => Internal.Name; }
        public string Descrizione { get => Internal.Descrizione; }
        public DateTime DataCreazione { get => Internal.DataCreazione; }
        public DateTime DataUltimaModifica { get => Internal.DataUltimaModifica; }
    }
}
