/*
 * Events table that first lets the base class set the table up, then replaces its events with a
 * copy of the document's statistics events for the given parameter name. A null or unknown name
 * keeps whatever the base class set.
 */
using System.CodeDom;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsModules.Model;

using Telerik.Windows.Data;

namespace MiriLia.NsEnvironment.ViewModel
{
	public class StatisticsTimeTableVM : EventsTableVM
	{
		public StatisticsTimeTableVM(MainWindowViewModel mainVM, NsDocument document, string parameterName)
				: base(mainVM, document, parameterName)
		{
		}

		public override void SetTable(NsDocument? doc = null, string? parameterName = null)
		{
			base.SetTable(doc, parameterName);
			if(parameterName != null && Document.StatisticsEvents.ContainsKey(parameterName))
			{
				Eventi = [.. Document.StatisticsEvents[parameterName]];
			}
		}
	}
}
