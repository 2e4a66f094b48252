/*
 * Shows reverberation quality indexes in a Telerik grid as rows of green or red cells, one column
 * per key. When the grid loads, its ItemsSource is bound by a path string into the main view
 * model's partition or equipment dictionary. The columns are built from the active analysis's own
 * QualityIndexes list. That list must therefore already hold data when the grid loads, or only the
 * Index column appears.
 */
using MiriLia.NsModules.NsIsolation.Converter;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace MiriLia.NsModules.NsIsolation.View
{
	public partial class ReverbQualityControl : UserControl
	{
		public ReverbQualityControl()
		{
			InitializeComponent();
		}

		private void QualityGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (sender is Telerik.Windows.Controls.RadGridView grid)
			{
				if (DataContext is AnalisiNavigationItem item)
				{
					if (item.MainVM?.AnalisiAttiva != null)
					{
						// The active partition wins over the active equipment. If neither id is
						// found in its dictionary, no binding is set, but the columns are still
						// built.
						if (item.MainVM.PartitionAttiva?.Partition?.Id != null && item.MainVM.Partitions.ContainsKey(item.MainVM.PartitionAttiva.Partition.Id))
						{
							// The id is written into the path as an indexer. The binding resolves
							// against the DataContext, which is the navigation item.
							grid.SetBinding(Telerik.Windows.Controls.DataControl.ItemsSourceProperty, new Binding() { Path = new System.Windows.PropertyPath("MainVM.Partitions[" + item.MainVM.PartitionAttiva.Partition.Id + "].Reverberation.QualityIndexes") });
						}
						else if (item.MainVM.EquipmentAttivo?.Equipment?.Id != null && item.MainVM.Equipments.ContainsKey(item.MainVM.EquipmentAttivo.Equipment.Id))
						{
							grid.SetBinding(Telerik.Windows.Controls.DataControl.ItemsSourceProperty, new Binding() { Path = new System.Windows.PropertyPath("MainVM.Equipments[" + item.MainVM.EquipmentAttivo.Equipment.Id + "].Reverberation.QualityIndexes") });
						}

						// Loaded can fire more than once. With fewer than two columns, only the
						// Index column or nothing exists yet, so the build runs again. Once key
						// columns exist, later loads skip it.
						if (grid.Columns.Count < 2)
						{
							InitColumns(grid, item.MainVM.AnalisiAttiva);
						}
					}
				}
			}
		}

		private void InitColumns(Telerik.Windows.Controls.RadGridView grid, IAnalisiAttiva analisiAttiva)
		{
			// Clears a lone Index column left by an earlier load that had no quality data.
			grid.Columns.Clear();

			grid.Columns.Add(new Telerik.Windows.Controls.GridViewDataColumn
			{
				Header = "Index",
				DataMemberBinding = new Binding("Index"),
				IsFilterable = false,
				IsSortable = false,
				ToolTipShowDuration = 30,
				CellStyle = new Style(typeof(Telerik.Windows.Controls.GridView.GridViewCell))
				{
					Setters = {
						new Setter(FontWeightProperty, FontWeight.FromOpenTypeWeight(700)),
						new Setter(ToolTipProperty, new Binding("Index"){ Converter = new IndexSiglaToIndexName() })
					}
				}
			});

			// On an empty list only the Index column is added. The Count < 2 check then lets a
			// later load try again.
			if (analisiAttiva.Reverberation.QualityIndexes.Count > 0)
			{
				// The first entry's Values keys decide the columns. Every row is read through
				// bindings with these same keys.
				foreach (double item in analisiAttiva.Reverberation.QualityIndexes.First().Values.Keys)
				{
					// A key of 2000 becomes "2.0K" and 500 stays "500". N1 formatting follows the
					// current culture.
					string nomeItem = item >= 1000 ? (item / 1000).ToString("N1") + "K" : $"{item}";

					grid.Columns.Add(new Telerik.Windows.Controls.GridViewDataColumn
					{
						Header = nomeItem,
						DataMemberBinding = new Binding($"Values[{item}].IsValid"),
						CellStyle = new Style(typeof(Telerik.Windows.Controls.GridView.GridViewCell))
						{
							Setters =
							{
								new Setter(PaddingProperty, new Thickness(0)),
								new Setter(MarginProperty, new Thickness(0))
							}
						},
						IsFilterable = false,
						IsSortable = false,
						Width = 24,
						HeaderCellStyle = new Style(typeof(Telerik.Windows.Controls.GridView.GridViewHeaderCell))
						{
							Setters =
							{
								new Setter(HorizontalContentAlignmentProperty,HorizontalAlignment.Center),
								new Setter(VerticalContentAlignmentProperty,VerticalAlignment.Center),
								new Setter(ContentTemplateProperty, CreateHeaderTemplate())
							}
						},
						CellTemplate = CreateCellTemplate(item)
					});
				}
			}
		}

		/// <summary>
		/// The header is rotated 90 degrees so its label fits the 24-pixel column. The path-less
		/// binding shows the header content itself.
		/// </summary>
		DataTemplate CreateHeaderTemplate()
		{
			DataTemplate template = new DataTemplate();
			FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TextBlock));
			factory.SetBinding(TextBlock.TextProperty, new Binding());
			factory.SetValue(LayoutTransformProperty, new RotateTransform(90));
			template.VisualTree = factory;
			return template;
		}

		/// <summary>
		/// The XAML is parsed so the key can be placed in several bindings. Doubled braces escape
		/// the interpolation. A true IsValid fills the rectangle green and a false one fills it
		/// red. DoubleToString must be reachable as a static resource.
		/// </summary>
		DataTemplate CreateCellTemplate(double item)
		{
			return (DataTemplate)XamlReader.Parse($@"
			<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
						  xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>
				<Grid>
					<Rectangle Width='22' Height='14'
						Margin='0'
						HorizontalAlignment='Stretch'
						ToolTip='{{Binding Values[{item}].Value, Converter={{StaticResource DoubleToString}}}}'>
						<Rectangle.Style>
							<Style TargetType='Rectangle'>
								<Style.Triggers>
									<DataTrigger Binding='{{Binding Values[{item}].IsValid}}' Value='True'>
										<Setter Property='Fill' Value='Green'/>
									</DataTrigger>
									<DataTrigger Binding='{{Binding Values[{item}].IsValid}}' Value='False'>
										<Setter Property='Fill' Value='Red'/>
									</DataTrigger>
								</Style.Triggers>
							</Style>
						</Rectangle.Style>
					</Rectangle>
				</Grid>
			</DataTemplate>");
		}
	}
}
