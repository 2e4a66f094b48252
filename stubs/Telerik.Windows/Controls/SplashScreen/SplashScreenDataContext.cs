// Stands in for Telerik UI for WPF: what the splash screen shows (image, text, progress, footer).
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Telerik.Windows.Controls.SplashScreen
{
    public class SplashScreenDataContext : INotifyPropertyChanged
    {
        private object _content;
        private object _footer;
        private string _imagePath;
        private double _imageWidth = double.NaN;
        private double _imageHeight = double.NaN;
        private Stretch _imageStretch = Stretch.Uniform;
        private bool _isIndeterminate = true;
        private bool _isProgressBarVisible = true;
        private double _progressValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public object Content { get => _content; set => Set(ref _content, value); }
        public object Footer { get => _footer; set => Set(ref _footer, value); }
        public string ImagePath { get => _imagePath; set => Set(ref _imagePath, value); }
        public double ImageWidth { get => _imageWidth; set => Set(ref _imageWidth, value); }
        public double ImageHeight { get => _imageHeight; set => Set(ref _imageHeight, value); }
        public Stretch ImageStretch { get => _imageStretch; set => Set(ref _imageStretch, value); }
        public bool IsIndeterminate { get => _isIndeterminate; set => Set(ref _isIndeterminate, value); }
        public bool IsProgressBarVisible { get => _isProgressBarVisible; set => Set(ref _isProgressBarVisible, value); }
        public double ProgressValue { get => _progressValue; set => Set(ref _progressValue, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
