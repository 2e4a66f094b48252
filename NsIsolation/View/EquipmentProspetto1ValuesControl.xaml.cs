/*
 * Hosts the IndexesGrid that EquipmentIndexesTableControl binds, and exposes a bindable ColWidth
 * value.
 */
using MiriLia.NsModules.NsIsolation.ViewModel;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Logica di interazione per EquipmentProspetto1ValuesControl.xaml
    /// </summary>
    public partial class EquipmentProspetto1ValuesControl : UserControl
	{
		public EquipmentProspetto1ValuesControl()
		{
			InitializeComponent();
		}
		public double ColWidth
		{
			get { return (double)GetValue(ColWidthProperty); }
			set { SetValue(ColWidthProperty, value); }
		}

		/// <summary>
		/// Registered as a dependency property so XAML can bind or style it; until a value is set,
		/// it reads 100.0.
		/// </summary>
		public static readonly DependencyProperty ColWidthProperty = DependencyProperty.Register("ColWidth", typeof(double), typeof(EquipmentProspetto1ValuesControl), new PropertyMetadata(100.0d));
    }
}
