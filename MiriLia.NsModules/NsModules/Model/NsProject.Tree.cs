using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MiriLia.NsModules.Model
{
    public partial class NsProject
    {
        /// <summary>
        /// The project's nodes in the tree: its documents, then a node pointing to each audio source of the
        /// project (its SorgenteInfo), whose recordings the tree plays on a double click.
        /// </summary>
        [JsonIgnore]
        public List<TreeViewElementBase> ElementiAlbero => NsDocs.Cast<TreeViewElementBase>()
            .Concat(Sorgenti.Where(s => s.Sorgente.AudioSignal != null).Select(s => new Misura { Id = s.Id, Name = s.Name, Parent = this, SorgenteInfo = s }))
            .ToList();
    }
}
