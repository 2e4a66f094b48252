using System.Collections.Generic;
using System.Linq;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Model
{
    /// <summary>A section of a document: its measurements of one kind, chosen together.</summary>
    public class NamedSection : TreeViewElementBase
    {
        private bool _isSelected;

        public NamedSection(TreeViewItemType tipo)
        {
            Tipo = tipo;
            // By the kind's own name: ToString may give an alias of the same value (Misura, MISURASINGOLA, MACROMISURAPADRE).
            Name = tipo switch { TreeViewItemType.Octave => nameof(TreeViewItemType.Octave), TreeViewItemType.ThirdOctave => nameof(TreeViewItemType.ThirdOctave), TreeViewItemType.Measure => nameof(TreeViewItemType.Measure), _ => tipo.ToString() };
        }

        /// <summary>The kind of the section's measurements.</summary>
        public TreeViewItemType Tipo { get; }

        public List<Misura> Misure { get; } = new List<Misura>();

        public bool IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); } }

        public override TreeViewElementBase FindElementById(string id) =>
            Id == id ? this : FindElementById(id, Misure.Cast<TreeViewElementBase>().ToList());

        public override void SetUnmodified()
        {
            foreach (var misura in Misure)
                misura.SetUnmodified();
            Status = ModifyStatus.None;
        }
    }
}
