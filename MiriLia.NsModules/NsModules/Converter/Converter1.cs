/*
 * WPF binding converters for the tree view, the report list and the chart and statistics views.
 * Each one turns a single model or view-model value, or a pair of values, into something a control
 * binds to: a document, an icon, a grid row, a flag, a grid position or a visibility. None of them
 * keeps state. Each Convert checks the incoming type with a pattern or an as-cast, and returns its
 * default (null, false, 0, Collapsed or Visible) when the type doesn't match. Only
 * SelectedItemToDocument, MisuraViewToMisura and NormativaIsofonicaToBool work out a back value
 * from their input; the other ConvertBack methods return a fixed value, echo the input, return
 * null or throw.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using Telerik.Windows.Media.Imaging;

namespace MiriLia.NsModules.Converter
{
	#region TreeView

	/// <summary>
	/// Converte un item del treeview nel Document da cui deriva
	/// </summary>
	[ValueConversion(typeof(TreeViewElementBase), typeof(NsDocument))]
	class SelectedItemToDocument : IValueConverter
	{
		/// <summary>
		/// A project node maps to its first document when it has at least one. Any other tree item,
		/// including a project whose NsDocs is null or empty, maps to its own Document property.
		/// Values that aren't tree items give null.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			NsDocument ret = null;
			var elem = value as TreeViewElementBase;
			if (elem != null)
			{
				var prj = value as NsProject;
				if (prj is NsProject && prj.NsDocs?.Count > 0)
				{
					ret = prj.NsDocs[0];
				}
				else
					ret = elem.Document;
				
			}
			return ret;
		}

		/// <summary>
		/// Returns the document itself as the tree item. Anything that isn't an NsDocument gives
		/// null.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			TreeViewElementBase ret = null;
			var nsDoc = value as NsDocument;
			if (nsDoc != null)
			{
				ret = nsDoc;
			}
			return ret;
		}
	}

	

	/// <summary>
	/// Converte il tipo del documento di report scelto il l'Icona da visualizzare nel treeview
	/// </summary>
	[ValueConversion(typeof(ReportSectionType), typeof(ImageSource))]
	public class ReportTypeToIcon : IValueConverter
	{
		/// <summary>
		/// Each listed ReportSectionType gets a new 24x24 bitmap from Utility.GetImageUri. An
		/// unlisted enum value or a non-enum input leaves the result null.
		/// </summary>
		public object Convert(object value, System.Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			ImageSource ret = null;
			if (value is ReportSectionType)
			{
				switch ((ReportSectionType)value)
				{
					case ReportSectionType.AnalisiAmbientali:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("Analisi ambientali_24x24.png"));
						break;
					case ReportSectionType.Grafici:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("Grafici_24x24.png"));
						break;
					case ReportSectionType.Tabelle:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("Tabelle_24x24.png"));
						break;
					case ReportSectionType.LAeqTR:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("Tabella_eventi_24x24.png"));
						break;
					case ReportSectionType.PeriodoMaggiorRumore:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("Periodo_maggior_disturbo_24x24.png"));
						break;
					case ReportSectionType.Lden:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("Lden_24.png"));
						break;
					case ReportSectionType.Statistiche:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("Analisi Statistica_24x24.png"));
						break;
					case ReportSectionType.LivelliSorgente:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("Livelli sorgenti_24x24.png"));
						break;
				}
			}
			return ret;
		}

		public object ConvertBack(object value, System.Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			return ModifyStatus.Local;
		}
	}



	/// <summary>
	/// Converte il tipo di riporig scelto nel path dell'icona corrispondente
	/// </summary>
	[ValueConversion(typeof(int), typeof(ImageSource))]
	public class TratteggioToIcon : IValueConverter
	{
		/// <summary>
		/// Maps the int line-style code to a preview image: 1 gives LineSolid.png, 2 LineDash.png,
		/// 3 LineDashDot.png, 4 LineDashDotDot.png and 5 LineDot.png. Any other number, or a value
		/// that isn't an int, gives null.
		/// </summary>
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			ImageSource ret = null;
			if (value is int tratt)
			{
				switch ((int)value)
				{
					case 2:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("LineDash.png"));
						break;
					case 1:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("LineSolid.png"));
						break;
					case 3:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("LineDashDot.png"));
						break;
					case 4:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("LineDashDotDot.png"));
						break;
					case 5:
						ret = new System.Windows.Media.Imaging.BitmapImage(Utility.GetImageUri("LineDot.png"));
						break;
				}
			}
			return ret;
		}

		public object ConvertBack(object value, System.Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			return ModifyStatus.Local;
		}
	}

	/// <summary>
	/// Picks the global spectrum row for the band a cursor points at. It needs exactly two
	/// bindings: the cursor position first and the row list second. Each row's Banda is compared as
	/// text with the cursor's ParameterName, so both must format the band the same way, and the
	/// first match wins. Any other input gives null.
	/// </summary>
	class GlobaliHilightToRow : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			SpettriGlobaliView ret = null;
			if (values.Length == 2)
			{
				if (values[0] is CursorPosition cp)
				{
					if (values[1] is IEnumerable<SpettriGlobaliView> spettriGlobali)
					{
						ret = spettriGlobali.FirstOrDefault(g => g.Banda.ToString() == cp.ParameterName);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Sends the selected row back to the first binding and null to the second.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return new object[] { value, null };
		}
	}
	#endregion

	#region Models

	/// <summary>
	/// Unwraps a measurement view into its Misura. ConvertBack builds a new NsMisuraView around the
	/// Misura, with null and false as its other arguments, so the result is a new object and not
	/// the view that was first converted.
	/// </summary>
	[ValueConversion(typeof(NsMisuraView), typeof(Misura))]
	public class MisuraViewToMisura : IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Misura ret = null;
			var misuraView = value as NsMisuraView;
			if (misuraView != null)
			{
				ret = misuraView.Misura;
			}
			return ret;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			NsMisuraView ret = null;
			var misura = value as Misura;
			if (misura != null)
			{
				ret = new NsMisuraView(misura,null,false);
			}
			return ret;
		}
	}
	
	/// <summary>
	/// The ConverterParameter "1987", "2003" or "2023" names one PhonLevelNormative value, and
	/// Convert is true only when the bound value equals it. An unknown parameter gives false.
	/// </summary>
	[ValueConversion(typeof(PhonLevelNormative), typeof(bool))]
	public class NormativaIsofonicaToBool : IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool ret = false;
			if (value is PhonLevelNormative
			    && parameter is string normativa)
			{
				switch (normativa)
				{
					case "1987":
						ret = (PhonLevelNormative)value == PhonLevelNormative.Lkeq_nmedia_1987_655;
						break;
					case "2003":
						ret = (PhonLevelNormative)value == PhonLevelNormative.ISO2003_226;
						break;
					case "2023":
						ret = (PhonLevelNormative)value == PhonLevelNormative.ISO2023_226;
						break;
				}
			}
			return ret;
		}

		/// <summary>
		/// True writes back the standard named by the parameter. False, a non-bool value or an
		/// unknown parameter all write ISO2023_226. For example, parameter "1987" with true gives
		/// Lkeq_nmedia_1987_655, and with false it gives ISO2023_226.
		/// </summary>
		public object ConvertBack(object value, System.Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			var ret = PhonLevelNormative.ISO2023_226;
			if (value is bool)
			{
				if ((bool)value)
				{
					switch (parameter as string)
					{
						case "1987":
							ret = PhonLevelNormative.Lkeq_nmedia_1987_655;
							break;
						case "2003":
							ret = PhonLevelNormative.ISO2003_226;
							break;
						case "2023":
							ret = PhonLevelNormative.ISO2023_226;
							break;
						default:
							ret = PhonLevelNormative.ISO2023_226;
							break;
					}
				}
				else
				{
					ret = PhonLevelNormative.ISO2023_226;
				}

			}
			return ret;
		}
	}


	/// <summary>
	/// Converte booleano in orientamento per Telerik Row del gridview dei parametri statistici
	/// </summary>
	[ValueConversion(typeof(bool), typeof(int))]
	public class OrientationToGridPosition : IValueConverter
	{
		/// <summary>
		/// Turns a bool into a Grid row, column or span number, chosen by the ConverterParameter.
		/// With true the values are row 1, rowspan 2, col 1 and colspan 1; with false they are row
		/// 2, rowspan 1, col 0 and colspan 2. colspanBar always matches colspan. An unknown
		/// parameter or a non-bool value gives 0.
		/// </summary>
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			int ret = 0;
			if (value is bool
			    && parameter is string element)
			{
				switch (element)
				{
					case "row":
						if ((bool)value)
						{
							ret = 1;
						}
						else
						{
							ret = 2;
						}
						break;
					case "rowspan":
						if ((bool)value)
						{
							ret = 2;
						}
						else
						{
							ret = 1;
						}
						break;
					case "col":
						if ((bool)value)
						{
							ret = 1;
						}
						else
						{
							ret = 0;
						}
						break;
					case "colspan":
						if ((bool)value)
						{
							ret = 1;
						}
						else
						{
							ret = 2;
						}
						break;
					case "colspanBar":
						if ((bool)value)
						{
							ret = 1;
						}
						else
						{
							ret = 2;
						}
						break;
				}
			}

			return ret;
		}

		/// <summary>
		/// The conversion only runs one way: ConvertBack throws.
		/// </summary>
		public object ConvertBack(object value, System.Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Visible when the bound sequence has at least one item. Null, an empty sequence or any other
	/// kind of value collapses the element.
	/// </summary>
	[ValueConversion(typeof(List<TipoMisuraVisualizzata>), typeof(Visibility))]
	class TipoMisureDisponibiliToVisibility : IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Visibility ret = Visibility.Collapsed;
			if (value is IEnumerable<TipoMisuraVisualizzata> tmv)
			{
				if (tmv.Count() > 0)
				{
					ret = Visibility.Visible;
				}
			}

			return ret;
		}
		public object ConvertBack(object value, System.Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			return null;
		}

	}

	[ValueConversion(typeof(NsVistaBase), typeof(Visibility))]
	public class VistaAttivaTypeToCursorVisibility : IValueConverter
	{
		/// <summary>
		/// VistaType is tested as bit flags: the cursor is hidden when any of the WaveForm,
		/// PolarPlot or ModalParam bits is set. Values that aren't NsVistaBase, null included,
		/// leave it Visible.
		/// </summary>
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Visibility ret = Visibility.Visible;
			if (value is NsVistaBase v)
			{
				if ( (v.VistaType & VistaType.WaveForm)!= 0 || (v.VistaType & VistaType.PolarPlot) != 0 || (v.VistaType & VistaType.ModalParam) != 0)
				{
					ret = Visibility.Collapsed;
				}
			}

			return ret;
		}
		public object ConvertBack(object value, System.Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			return null;
		}

	}
	#endregion
}
