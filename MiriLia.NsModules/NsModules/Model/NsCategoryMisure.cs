using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Model
{
    /// <summary>
    /// The measurements of a document, as its tree node shows them: octave spectra, third-octave
    /// spectra and the other measures, each group a section that can be chosen as a whole.
    /// </summary>
    public class NsCategoryMisure : TreeViewElementBase
    {
        public Collection<Misura> OctaveMeasures => new MisureSezione(Section(TreeViewItemType.Octave));
        public Collection<Misura> ThirdOctaveMeasures => new MisureSezione(Section(TreeViewItemType.ThirdOctave));

        /// <summary>The measurements of a section; one added to it gets the section as its parent, as Add gives it.</summary>
        private class MisureSezione(NamedSection section) : Collection<Misura>(section.Misure)
        {
            protected override void InsertItem(int index, Misura item)
            {
                item.Parent = section;
                base.InsertItem(index, item);
            }
        }

        private readonly List<NamedSection> _sections = new List<NamedSection>();

        /// <summary>The sections of the document: one per kind of measure it holds.</summary>
        public IEnumerable<NamedSection> Sections => _sections.Where(s => s.Misure.Count > 0);

        private NamedSection Section(TreeViewItemType tipo)
        {
            var section = _sections.FirstOrDefault(s => s.Tipo == tipo);
            if (section == null)
            {
                // The tree loads the octave and third-octave sections by their Ids "5" and "6" (TreeViewProjectControl).
                section = new NamedSection(tipo) { Parent = this, Id = tipo == TreeViewItemType.Octave ? "5" : tipo == TreeViewItemType.ThirdOctave ? "6" : Id + tipo };
                _sections.Add(section);
            }
            return section;
        }

        /// <summary>Puts the measurement in the section of its kind.</summary>
        public void Add(Misura misura)
        {
            var tipo = misura.Metadata is NsModules.Db.OctaveMeasureDoc omd
                ? (omd.Third ? TreeViewItemType.ThirdOctave : TreeViewItemType.Octave)
                : TreeViewItemType.Measure;
            var section = Section(tipo);
            misura.Parent = section;
            section.Misure.Add(misura);
        }

        public void Remove(NamedSection section) => _sections.Remove(section);

        public override TreeViewElementBase FindElementById(string id) =>
            Id == id ? this : FindElementById(id, Sections.Cast<TreeViewElementBase>().ToList());

        public override void SetUnmodified()
        {
            foreach (var section in Sections)
                section.SetUnmodified();
            Status = ModifyStatus.None;
        }
    }
}
