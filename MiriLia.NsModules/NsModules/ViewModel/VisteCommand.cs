using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The commands of the results panel on the views of the project.</summary>
    public partial class VisteCommand
    {
        private readonly MainWindowViewModel _mainVM;

        public VisteCommand(MainWindowViewModel mainVM)
        {
            _mainVM = mainVM;
        }

        /// <summary>Asks the user to pick views, starting from the given one (set by TabProjectRisultatiControl).</summary>
        public Func<NsVista, List<NsVista>> SelectVisteFunc { get; set; }

        /// <summary>Undoes the show of a measurement: parameter (project modified, view id, measurement id).</summary>
        public void AddMisuraToVistaUndo(object parametro)
        {
            var (modificato, vistaId, misuraId) = ((bool, string, string))parametro;
            var vista = GetVista(vistaId);
            if (vista == null)
                return;
            vista.MisureAssociate.RemoveAll(m => m.Id == misuraId);
            SetModificato(modificato);
        }

        /// <summary>Undoes the hide of a measurement: parameter (project modified, view id, measurement id).</summary>
        public void RemoveMisuraToVistaUndo(object parametro)
        {
            var (modificato, vistaId, misuraId) = ((bool, string, string))parametro;
            var vista = GetVista(vistaId);
            var misura = Misura.MisureConDettaglio(_mainVM.CurrentProject?.GetAllMisure())?.FirstOrDefault(m => m.Id == misuraId);
            if (vista == null || misura == null || vista.MisureAssociate.Any(m => m.Id == misuraId))
                return;
            vista.MisureAssociate.Add(misura);
            SetModificato(modificato);
        }

        private NsVista GetVista(string vistaId) =>
            _mainVM.TabViste2.OfType<NsVista>().FirstOrDefault(v => v.Id == vistaId)
            ?? (_mainVM.CurrentProject?.CurrentVista?.Id == vistaId ? _mainVM.CurrentProject.CurrentVista : null);

        private void SetModificato(bool modificato)
        {
            if (modificato && _mainVM.CurrentProject != null)
                _mainVM.CurrentProject.Status = ModifyStatus.Modified;
        }
    }
}
