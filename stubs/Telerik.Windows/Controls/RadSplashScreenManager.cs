// Stands in for Telerik UI for WPF: shows and closes the splash window bound to the shared splash data context.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.SplashScreen;

namespace Telerik.Windows.Controls
{
    public static class RadSplashScreenManager
    {
        private static Window _window;

        /// <summary>The data the splash shows; the same instance for every splash.</summary>
        public static object SplashScreenDataContext { get; } = new SplashScreenDataContext();

        /// <summary>Where the splash opens (top-left corner); null centres it on the screen.</summary>
        public static Point? StartupPosition { get; set; }

        public static void Show()
        {
            if (_window != null) return;
            var panel = new StackPanel { Margin = new Thickness(10) };
            var image = new Image();
            image.SetBinding(Image.SourceProperty, nameof(SplashScreen.SplashScreenDataContext.ImagePath));
            image.SetBinding(FrameworkElement.WidthProperty, nameof(SplashScreen.SplashScreenDataContext.ImageWidth));
            image.SetBinding(FrameworkElement.HeightProperty, nameof(SplashScreen.SplashScreenDataContext.ImageHeight));
            image.SetBinding(Image.StretchProperty, nameof(SplashScreen.SplashScreenDataContext.ImageStretch));
            var content = new ContentPresenter();
            content.SetBinding(ContentPresenter.ContentProperty, nameof(SplashScreen.SplashScreenDataContext.Content));
            var progress = new ProgressBar { Height = 6, Maximum = 100 };
            progress.SetBinding(ProgressBar.ValueProperty, nameof(SplashScreen.SplashScreenDataContext.ProgressValue));
            progress.SetBinding(ProgressBar.IsIndeterminateProperty, nameof(SplashScreen.SplashScreenDataContext.IsIndeterminate));
            progress.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(SplashScreen.SplashScreenDataContext.IsProgressBarVisible))
            {
                Converter = new BooleanToVisibilityConverter()
            });
            var footer = new ContentPresenter();
            footer.SetBinding(ContentPresenter.ContentProperty, nameof(SplashScreen.SplashScreenDataContext.Footer));
            panel.Children.Add(image);
            panel.Children.Add(content);
            panel.Children.Add(progress);
            panel.Children.Add(footer);

            _window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                Topmost = true,
                DataContext = SplashScreenDataContext,
                Content = panel,
                WindowStartupLocation = StartupPosition == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.Manual
            };
            if (StartupPosition is Point position)
            {
                _window.Left = position.X;
                _window.Top = position.Y;
            }
            _window.Show();
        }

        public static void Close()
        {
            _window?.Close();
            _window = null;
        }
    }
}
