using System.Collections.Generic;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules.Model
{
    public partial class NsProject
    {
        /// <summary>The analysis windows of the project, by id.</summary>
        [JsonIgnore]
        public Dictionary<string, NsVista> Viste { get; } = new Dictionary<string, NsVista>();

        /// <summary>
        /// Keeps vista (named name, in the pane idPane) among the project's windows, under documento when given,
        /// showing misura; it becomes the current window.
        /// </summary>
        public void AddVista(Misura misura, string name, string idPane, NsVista vista, NsDocument documento)
        {
            vista.Name = name;
            vista.PaneId = idPane;
            vista.Parent = documento != null ? documento : this;
            if (!vista.MisureAssociate.Contains(misura))
                vista.MisureAssociate.Add(misura);
            Viste[vista.Id] = vista;
            CurrentVista = vista;
            Status = ModifyStatus.Modified;
        }

        /// <summary>Adds misura to the current window of the project.</summary>
        public void AddMeasureToVista(Misura misura)
        {
            if (CurrentVista != null && !CurrentVista.MisureAssociate.Contains(misura))
                CurrentVista.MisureAssociate.Add(misura);
            Status = ModifyStatus.Modified;
        }

        /// <summary>The measurements the window vistaId shows (none when the project has no such window).</summary>
        public List<Misura> MisureAssociateAVista(string vistaId) =>
            Viste.TryGetValue(vistaId, out var vista) ? vista.MisureAssociate : new List<Misura>();
    }
}
