/*
 * Picks a data template for list items. Building or report partitions get PartitionTemplate,
 * building or report equipment get EquipmentTemplate, and any other item falls back to the base
 * selector.
 */
using System.Windows;
using System.Windows.Controls;

using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;

namespace MiriLia.NsModules.NsIsolation.View
{
    public class PartitionsOrEquipmentsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PartitionTemplate { get; set; }
        public DataTemplate EquipmentTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is BuildingPartition || item is ReportPartition)
                return PartitionTemplate;
            if (item is BuildingEquipment || item is ReportEquipment)
                return EquipmentTemplate;

            // The base DataTemplateSelector returns null, which lets WPF apply its default
            // presentation for the item.
            return base.SelectTemplate(item, container);
        }

        public PartitionsOrEquipmentsTemplateSelector() { }
    }
}
