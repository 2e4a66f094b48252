/*
 * Builds a tree node for a Misura model, with child nodes created recursively from the model's
 * DettaglioMisure. Checking a node calls ShowMisura, which selects the measurement on the main
 * view model and asks the parent visualizer to show or hide it. IsEnabled is worked out from the
 * item type of the original measurement and from the check state of the matching entry in the
 * parent's MisureAssociabili. The (id, name) constructor creates a node with no Misura: Parameter
 * is empty, IsEnabled is true and checking it does nothing.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Utility = MiriLia.NsModules.ResourceDictionaries.Utility;

namespace MiriLia.NsModules.ViewModel
{
    [DebuggerDisplay("{Name}")]
	public class NsMisuraView : ViewModelBase
	{
		#region Protected Fields

		protected string _simpleName = string.Empty;

		#endregion Protected Fields

		#region Private Fields

		private bool _isChecked = false;

		#endregion Private Fields

		#region Public Properties

		public string Name { get; set; } = string.Empty;

		public ObservableCollection<NsMisuraView> DettaglioMisure { get; set; } = new ObservableCollection<NsMisuraView>();

		public bool IsSelezionabile { get; set; } = true;

		#endregion Public Properties

		#region Public Constructor

		public NsMisuraView(string id, string name)
		{
			Id = id;
			Name = name;
		}

		public NsMisuraView(Misura src, IVisualizerMisura parentVm, bool isChecked = false)
		{
			Misura = src;
			ParentVM = parentVm;
			_isChecked = isChecked;
			Id = src.Id;
			// For example, an original named "A" and a measurement named "B" give the display name
			// "A - B", while _simpleName keeps just "B".
			Name = src.MisuraOriginal != null ? src.MisuraOriginal.Name + " - " + src.Name : src.Name;
			_simpleName = src.Name;

			if (src.DettaglioMisure?.Count > 0)
			{
				// Each child node shares the same parent visualizer and always starts unchecked,
				// whatever isChecked was passed for this node.
				DettaglioMisure = new ObservableCollection<NsMisuraView>(src.DettaglioMisure.Select(d => new NsMisuraView(d, parentVm, false)));
			}
		}

		#endregion Public Constructor

		#region Public Methods

		public override bool Equals(object obj)
		{
			// If base.Equals fails and this node has a Misura, any other node that has a Misura
			// counts as equal when this Misura's Id matches that node's Id.
			var equals = base.Equals(obj);

			if (!equals && Misura != null)
			{
				var misura = obj as NsMisuraView;

				if (misura != null && misura.Misura != null)
				{
					equals = Misura.Id == misura.Id;
				}
			}

			return equals;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion Public Methods

		#region Public Properties

		public Misura Misura { get; set; }

		public IVisualizerMisura ParentVM { get; set; }

		public string Id { get; set; }

		public string SimpleName
		{
			get
			{
				// Nodes built from id and name have an empty _simpleName, so they fall back to the
				// trimmed Name.
				return (!string.IsNullOrEmpty(_simpleName)) ? _simpleName.Trim() : Name.Trim();
			}
		}

		public string Parameter
		{
			get
			{
				return Misura?.Parameter ?? string.Empty;
			}
		}

		public bool IsChecked
		{
			get
			{
				return _isChecked;
			}

			set
			{
				// ShowMisura runs only on a real change, so setting the same value again does not
				// show or hide the measurement a second time.
				if (_isChecked != value)
				{
					_isChecked = value;
					OnPropertyChanged(nameof(IsChecked));
					ShowMisura(value);
				}
			}
		}

		public bool IsEnabled
		{
			get
			{
				// The node is enabled when there is no original measurement, or when the
				// original's ItemType has any of these four flags set.
				bool isEnabled = Misura?.MisuraOriginal == null 
								 || ( Misura.MisuraOriginal.ItemType & (TreeViewItemType.MISURASINGOLA | TreeViewItemType.MACROMISURAPADRE |
																			TreeViewItemType.MACROMISURATEMPORALE | TreeViewItemType.DOSE) ) > 0;

				// Otherwise the node depends on its original: it is enabled only if that original
				// is found in MisureAssociabili and is checked. CURSORI items also need more than
				// one vertical cursor in the active view. If no match is found, the node stays
				// disabled.
				if (!isEnabled && ParentVM != null && Misura != null)
				{
					var misuraOrig = ParentVM.MisureAssociabili.FirstOrDefault(ma => ma.Id == Misura.MisuraOriginal.Id);

					if (misuraOrig != null)
					{
						isEnabled = (misuraOrig.IsChecked) ? (Misura.ItemType == TreeViewItemType.CURSORI ? ParentVM?.MainVM?.VistaAttiva?.Internal?.VerticalCursors?.Count > 1 : true) : false;
					}
				}

				return isEnabled;
			}
		}

        public bool HasDettaglioMisure
        {
            get { return DettaglioMisure?.Count > 0; }
        }

        public bool IsTitolo { get; set; } = false;

		#endregion Public Properties

		#region Protected Methods

		/// <summary>
		/// Sets the main selection first, then passes a third argument that is false when the
		/// measurement's name contains the localized TraCursoriName text and true otherwise.
		/// </summary>
		protected virtual void ShowMisura(bool show)
        {
            if (ParentVM != null && Misura != null)
			{
				if (ParentVM.MainVM != null)
				{
					ParentVM.MainVM.SelectedItem = this.Misura;
				}

				ParentVM.VisualizzaMisura(Misura, show,!Misura.Name.Contains( Utility.LoadString("TraCursoriName")));
			}
        }
		#endregion Protected Methods
	}
}
