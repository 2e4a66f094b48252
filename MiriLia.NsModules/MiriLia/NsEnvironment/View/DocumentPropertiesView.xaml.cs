/*
 * Dialog that edits a document's properties through a DocumentPropertiesVM built from that
 * document, and reports afterwards whether the name was changed.
 */
using System.Windows;
using MiriLia.NsEnvironment.ViewModel;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries.View;

namespace MiriLia.NsEnvironment.View
{
	public partial class DocumentPropertiesView : OkCancelWindow
	{
		public DocumentPropertiesVM ViewModel => (DocumentPropertiesVM)DataContext;

		private bool _modifiedOnOk;

		public DocumentPropertiesView(NsDocument document)
		{
			InitializeComponent();
			DataContext = new DocumentPropertiesVM(document);
		}

		protected override void okButton_Click(object sender, RoutedEventArgs e)
		{
			// This is read before Apply because Apply writes the trimmed name into the document,
			// and after that IsModifed reads false.
			_modifiedOnOk = ViewModel.IsModifed;
			ViewModel.Apply();
			base.okButton_Click(sender, e);
		}

		internal bool IsModifiedDoc()
		{
			return _modifiedOnOk || ViewModel.IsModifed;
		}
	}
}
