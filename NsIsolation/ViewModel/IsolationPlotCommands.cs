/*
 * Subclass of PlotCommands whose only override hands every argument unchanged to the base
 * implementation, so it behaves like PlotCommands.
 */
using MiriLia.NsModules.IO;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using log4net;
using System.Windows;
#nullable enable
namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class IsolationPlotCommands : PlotCommands
    {
        public IsolationPlotCommands(MainWindowViewModel mainVm) : base(mainVm)
        {
        }

        /// <summary>
        /// Forwards all arguments, defaults included, to the base method.
        /// </summary>
        public override void SetVCursorPosition(List<GraphicPoint> points, int pointPrecisionX, bool isVertical, int key, bool isModified = true, bool isDate = false, bool isFrequency = false, PlotVM? plot = null, TreeViewItemType vistaType = TreeViewItemType.Generic)
        {
            base.SetVCursorPosition(points, pointPrecisionX, isVertical, key, isModified, isDate, isFrequency, plot, vistaType);
        }
    }
}
