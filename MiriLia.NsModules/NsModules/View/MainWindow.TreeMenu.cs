using System.Linq;
using MiriLia.NsEnvironment.View;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.View
{
    public partial class MainWindow
    {
        /// <summary>
        /// The project tree's context menu, filled as it opens for the element clicked: a project imports
        /// measurements from the cloud (the tree's GetMisurazioni), a document and a measurement show their
        /// properties; the tree is redrawn after the project changed (ComandiMisure.RefreshProject). The tabs' menu
        /// closes a window.
        /// </summary>
        private void InitMenuAlbero()
        {
            TreeProjects.RadContextMenu_OpeningEvent += (s, e) =>
            {
                var menu = TreeProjects._projectViewMenu;
                menu.Items.Clear();
                switch (TreeProjects.GetClickedElement()?.Item)
                {
                    case NsProject progetto:
                        VoceMenuAlbero("Import measurements", () => ImportaMisure(progetto));
                        break;
                    case NsDocument documento:
                        VoceMenuAlbero("Properties", () => ProprietàDocumento(documento));
                        break;
                    case Misura misura when misura.SorgenteInfo == null:
                        VoceMenuAlbero("Properties", () => ProprietàMisura(misura));
                        break;
                }
                e.Handled = menu.Items.Count == 0;
            };
            // The window of the tab chosen closes (NsVistaBase.Close: its plot, its tab, the cursors when it was the last).
            var chiudi = new System.Windows.Controls.MenuItem { Header = "Close the window" };
            chiudi.Click += (s, e) => ((TabViste.SelectedItem as System.Windows.Controls.TabItem)?.Tag as NsVistaBase)?.Close(ViewModel);
            TabViste.ContextMenu = new System.Windows.Controls.ContextMenu { Items = { chiudi } };
        }

        private void VoceMenuAlbero(string header, System.Action azione)
        {
            var voce = new RadMenuItem { Header = header };
            voce.Click += (s, e) => azione();
            TreeProjects._projectViewMenu.Items.Add(voce);
        }

        /// <summary>
        /// The sessions downloaded in the cloud dialog become documents of the project, which is stored; those of a .dl5
        /// file it uploads join the project when their download ends (ViewModel.Dl5ToLoad).
        /// </summary>
        private void ImportaMisure(NsProject progetto)
        {
            ViewModel.CurrentProject = progetto;
            var sessioni = ViewModel.GetMisurazioni?.Invoke();
            if (sessioni == null || sessioni.Count == 0)
                return;
            ViewModel.AggiungiSessioni(sessioni);
        }

        /// <summary>OK stores the document's project with the document's new name.</summary>
        private void ProprietàDocumento(NsDocument documento)
        {
            if (new DocumentPropertiesView(documento).ShowDialog(this, ViewModel).GetValueOrDefault() && documento.Project != null)
            {
                ViewModel.CurrentProject = documento.Project;
                ViewModel.SalvaProgetto();
            }
        }

        /// <summary>OK redraws the measurement with its new look where a window shows it; Cancel puts the old look back.</summary>
        private void ProprietàMisura(Misura misura)
        {
            var (colore, spessore) = (misura.Color, misura.LineWeight);
            // The dialog starts from the colour the plot draws (a measurement's own colour is transparent until chosen).
            if (ViewModel.Plots.Values.Select(p => p.ScottPlott).OfType<ScottPlotBase>().Select(p => p.Signals.GetValueOrDefault(misura.Id)).FirstOrDefault(d => d != null) is { } disegnata)
                misura.Color = disegnata.Color;
            if (!new MisuraPropView(new MisuraPropVM(ViewModel, misura)).ShowDialog(this, ViewModel).GetValueOrDefault())
            {
                (misura.Color, misura.LineWeight) = (colore, spessore);
                return;
            }
            foreach (var plot in ViewModel.Plots.Values.Select(p => p.ScottPlott).OfType<ScottPlotBase>())
                if (plot.Signals.TryGetValue(misura.Id, out var serie))
                {
                    serie.Color = misura.Color;
                    serie.LineWidth = misura.LineWeight;
                    plot.Refresh();
                }
        }
    }
}
