/*
 * Wraps the Telerik splash screen manager to show a splash over a parent window and keep it up for
 * a configured minimum time. The constructor records the opening time, reads the minimum duration
 * and takes the manager's shared data context. ShowSplashScreen fills in the image and footer,
 * disables the parent window and, unless the parent is maximized, centres the splash on it.
 * CloseSplashScreen blocks until the minimum time has passed, then closes the splash, re-enables
 * and activates the parent, and resets the cursor and position. A timer tick and a progress helper
 * drive closing from the progress value.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MiriLia.NsModules.ResourceDictionaries;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.SplashScreen;

namespace MiriLia.NsModules.View
{
    public class SplashScreen
    {
        private Window _parentWindow;
        private DispatcherTimer _timer;
        private DateTime _open;
        private SplashScreenDataContext _splashScreenDataContext;
        private int DURATA_MINIMA_SEC;
        /// <summary>
        /// Converts the minimum duration to milliseconds, so 5 seconds becomes 5000, for the sleep
        /// in CloseSplashScreen.
        /// </summary>
        private int DURATA_MINIMA { get { return DURATA_MINIMA_SEC * 1000; } }
        public SplashScreen(Window parent)
        {
            _open = DateTime.Now;
            // Falls back to 5 seconds when the main settings or graphic settings are missing.
            DURATA_MINIMA_SEC = Configurator.Instance.MainSettings2?.GraphicSettings?.SplashScreenSettings.MinTime ?? 5;
            _parentWindow = parent;
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(200);
            _timer.Tick += this.OnTimerTick;
            _splashScreenDataContext = (SplashScreenDataContext)RadSplashScreenManager
                .SplashScreenDataContext;
        }

        public void ShowSplashScreen()
        {
            // A minimum time of zero or less turns the splash off entirely, leaving the cursor and
            // the parent window untouched.
            if (DURATA_MINIMA_SEC <= 0)
                return;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            // Image
            _splashScreenDataContext.ImagePath = Utility.GetImageUri("Splash_NS_Galdetix.png", false).ToString();
            _splashScreenDataContext.ImageWidth = 600;
            _splashScreenDataContext.ImageHeight = 300;
            _splashScreenDataContext.ImageStretch = Stretch.Fill;
            // Progress
            _splashScreenDataContext.IsIndeterminate = false;
            // Footer
            string version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            string footer = string.Concat(
            $"{Utility.LoadString("AboutVersionExeLabel")}: {version}{Environment.NewLine}",
            $"{Utility.LoadString("AboutVersionAppLabel")}: 2.2.0.0{Environment.NewLine}",
            $"{Utility.LoadString("AboutVersionProduttore")}: Galdetix Italy s.r.l{Environment.NewLine}",
            "Copyright © Galdetix Italy 2024 - 2025"
            );
            _splashScreenDataContext.Footer = footer;
            // Progress Bar
            _splashScreenDataContext.IsProgressBarVisible = false;
            // The parent stays disabled until CloseSplashScreen re-enables it.
            _parentWindow.IsEnabled = false;
            if (_parentWindow.WindowState != WindowState.Maximized)
            {
                // Offsets by half of 520 by 320 from the parent's centre: with Left 100 and
                // ActualWidth 1200, posX = 100 + 600 - 260 = 440.
                double posX = _parentWindow.Left + _parentWindow.ActualWidth / 2 - (520 / 2);
                double posY = _parentWindow.Top + _parentWindow.ActualHeight / 2 - (320 / 2);
                RadSplashScreenManager.StartupPosition = new Point(posX, posY);
            }
            RadSplashScreenManager.Show();
        }


        public void CloseSplashScreen()
        {
            // Sleeps on the calling thread for the remaining time: if the splash opened 2 s ago
            // with a 5 s minimum, it blocks for about 3000 ms.
            if ((DateTime.Now - _open) < TimeSpan.FromSeconds(DURATA_MINIMA_SEC))
            {
                // Aspetto completamento dei secondi di durata
                Thread.Sleep(DURATA_MINIMA-(int)((DateTime.Now - _open).TotalMilliseconds));
            }
            // Resets the shared data context so that the next show starts from zero with no text.
            _splashScreenDataContext.ProgressValue = 0;
            _splashScreenDataContext.Content = string.Empty;
            _timer.Stop();
            RadSplashScreenManager.Close();
            // Cleared so that a later show while the parent is maximized uses the manager's
            // default position instead of this one.
            RadSplashScreenManager.StartupPosition = null;
            _parentWindow.IsEnabled = true;
            Mouse.OverrideCursor = null;
            _parentWindow.Activate();
        }

        private static Random _random = new Random();
        /// <summary>
        /// Closes the splash once the progress has reached 100.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            if (_splashScreenDataContext.ProgressValue >= 100)
            {
                this.CloseSplashScreen();
            }
        }

        /// <summary>
        /// Adds a random step from 5 to 14 (Next excludes its upper bound) and caps the sum at 100.
        /// At exactly 100 it shows "Completed" and pauses for 350 ms.
        /// </summary>
        private void UpdateProgress()
        {
            double progress = _splashScreenDataContext.ProgressValue + _random.Next(5, 15);
            _splashScreenDataContext.ProgressValue = Math.Min(100, progress);
            _splashScreenDataContext.Content = string.Format("Loading... {0}%", _splashScreenDataContext.ProgressValue);
            if (_splashScreenDataContext.ProgressValue == 100)
            {
                _splashScreenDataContext.Content = "Completed";
                Thread.Sleep(350);
            }
        }
    }
}
