using System.Collections.Generic;

namespace MiriLia.NsModules.Model
{
    public partial class NsVista
    {
        /// <summary>The id under which the project keeps the window (its measurements and sources).</summary>
        public string VistaId => Id;

        /// <summary>The ids of the sources the window shows.</summary>
        public List<string> SorgentiAssociate { get; } = new List<string>();

        /// <summary>Redraws the window's plots.</summary>
        public void Refresh()
        {
            foreach (var plot in Plotters)
                plot.Refresh();
        }
    }
}
