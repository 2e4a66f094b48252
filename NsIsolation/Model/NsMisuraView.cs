/*
 * Presents one measurement in a checkable list and reports check changes to its owner through a
 * callback keyed by the measurement's Id. The metadata is held either as a spectral
 * OctaveMeasureDoc or as a plain MeasureDoc, and display name, period and icon are read from
 * whichever one is set.
 */
namespace MiriLia.NsModules.NsIsolation.Model
{
    using MiriLia.NsModules.Model;
    using MiriLia.NsUtility;
    using Newtonsoft.Json;
    using System;
    using System.Drawing;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class NsMisuraView : ViewModelBase
    {

        private bool _isChecked;
        private ImageSource _icon;

        public NsMisuraView()
        {
            this.Misura = new Misura();
        }

        /// <summary>
        /// Chains to the Misura overload first, then picks the icon from OctaveMeasureDoc's Third
        /// flag; a null OctaveMeasureDoc gets the octave icon.
        /// </summary>
        public NsMisuraView(MiriLia.NsModules.Db.OctaveMeasureDoc omd, Action<string, bool> isCheckedAction, bool isChecked = false) : this(new Misura(omd), isCheckedAction, isChecked)
        {
            Icon = OctaveMeasureDoc?.Third == true ? new BitmapImage(ResourceDictionaries.Utility.GetImageUri("Misura Terzi_24x24.png")) : new BitmapImage(ResourceDictionaries.Utility.GetImageUri("Misura ottave_32x32.png"));
        }

        public NsMisuraView(Misura misura, Action<string, bool> isCheckedAction, bool isChecked = false)
        {

            if (misura.Metadata is MiriLia.NsModules.Db.OctaveMeasureDoc omd)
            {
                OctaveMeasureDoc = omd;
            }
            else
            {
                MeasureDoc = misura.Metadata;
            }
            // IsChecked is assigned before CheckedChanged, so the initial value does not invoke
            // the callback.
            IsChecked = isChecked;
            CheckedChanged = isCheckedAction;
            Misura = misura;

        }
        public MiriLia.NsModules.Db.MeasureDoc? MeasureDoc { get; set; }

        public MiriLia.NsModules.Db.OctaveMeasureDoc? OctaveMeasureDoc { get; set; }
        

        /// <summary>
        /// Prefers MeasureDoc's id, then OctaveMeasureDoc's; the Misura-based constructor sets only
        /// one of the two.
        /// </summary>
        public string Id => MeasureDoc?.Id ?? OctaveMeasureDoc?.Id ?? string.Empty;

        public MiriLia.NsModules.Model.Misura Misura { get; set; }


        public new string Name { get { return Misura.Name; } }

        public string NameSerie { get { return MeasureDoc?.name ?? OctaveMeasureDoc?.measureId ?? string.Empty; } }

        public double Periodo { get { return MeasureDoc?.period ?? OctaveMeasureDoc?.period ?? 0; } }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // The callback and the notification fire only on a real change, with the callback
                // first.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    CheckedChanged?.Invoke(Id, _isChecked);
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        public string Display
        {
            get
            {
                // Falls back from the MeasureDoc name to a non-empty spectral name, and then to
                // the spectral measureId.
                return MeasureDoc?.name ?? (!string.IsNullOrEmpty(OctaveMeasureDoc?.name) ? OctaveMeasureDoc.name : (OctaveMeasureDoc?.measureId ?? string.Empty));
            }
        }

        public ImageSource Icon { get { return _icon; } set { _icon = value; OnPropertyChanged(nameof(Icon)); } }

        /// <summary>
        /// White is shown as black. The setter notifies on both this view and the underlying
        /// Misura.
        /// </summary>
        public System.Drawing.Color Color { get { return Misura.Color == System.Drawing.Color.White ? System.Drawing.Color.Black : Misura.Color; } set { Misura.Color = value; OnPropertyChanged(nameof(Color)); Misura.OnPropertyChanged(nameof(Color)); } }
        public bool IsSpectral { get { return OctaveMeasureDoc != null; } }

        [JsonIgnore]
        public Action<string, bool>? CheckedChanged { get; set; }
    }
}
