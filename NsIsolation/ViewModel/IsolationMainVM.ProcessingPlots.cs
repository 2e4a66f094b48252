using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    /// <summary>The axis settings of the processing plots and the spectrum of a measurement opened alone.</summary>
    public partial class IsolationMainVM
    {
        /// <summary>The axis dialog of the processing plots starts from the measurement selected and its histogram.</summary>
        public override MiriLia.NsModules.ViewModel.AxisSettingsVM NewAxisSettingsVM(SetAxisScaleParameter par) => new IsolationAxisSettingsVM(this, par);

        /// <summary>
        /// The spectrum of a spectral measurement as its pane draws it: the levels of its first
        /// record, band by band (as the levels table reads each measurement); null when it has no record.
        /// </summary>
        public SpectreValue SpettroMisura(OctaveMeasureDoc omd)
        {
            var th = new TimeSerieService().GetTimeHistoryByDocId(omd.Id, omd.measureId, omd.period, true);
            return th?.Count > 0 ? new SpectreValue(LevelsPlotEnum.Measurement, omd.bands.ToArray(), th.Values[0], omd.Id, omd) { Header = omd.Label() } : null;
        }
    }
}
