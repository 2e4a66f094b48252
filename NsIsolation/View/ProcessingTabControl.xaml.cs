/*
 * Wires this control to the isolation main view model so the view model can open a
 * measurement-selection dialog and react to double-clicks on the measurement list. Whenever the
 * DataContext becomes an IsolationMainVM, DownloadFunction is handed to its ProcessingTab as a
 * callback. When the view model calls it, a NoiseStudioView dialog opens modally over this
 * control's window and, on confirmation, its Misurazioni dictionary comes back to the caller.
 * Double-clicks are resolved to the clicked list item and passed to
 * ProcessingTab.ShowMeasurementCommand.
 */
using MiriLia.NsModules.ViewModel;
using MiriLia.NsModules.View;

namespace MiriLia.NsModules.NsIsolation.View
{
    using Telerik.Windows.Controls;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MiriLia.NsModules.NsIsolation.ViewModel;
    using System;
    using System.Collections.Concurrent;
    using MiriLia.NsModules.NsIsolation.Model;
    using MiriLia.NsUtility;

    public partial class ProcessingTabControl : UserControl
    {
        private readonly BaseLogged _log = new BaseLogged();

        public ProcessingTabControl()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Returns an empty dictionary when the DataContext is not an IsolationMainVM, when the
        /// dialog is cancelled or closed, or when an exception is thrown before the dialog's result
        /// is taken; exceptions are logged and never reach the caller.
        /// </summary>
        private ConcurrentDictionary<string, Dl5> DownloadFunction()
        {
            _log.Log.Debug("Begin");
            var dictDl5 = new ConcurrentDictionary<string, Dl5>();
            try
            {
                if (this.DataContext is IsolationMainVM isolationMainVm)
                {
                    var wndParent = new NoiseStudioView(isolationMainVm, false, null);
                    dictDl5 = new ConcurrentDictionary<string, Dl5>();
                    // The window hosting this control is passed to ShowDialog; a null result is
                    // treated like a cancel by GetValueOrDefault.
                    if (wndParent.ShowDialog(Window.GetWindow(this)).GetValueOrDefault())
                    {
                        var data = wndParent.Misurazioni;
                        // The dialog's dictionary is returned as it is, not a copy built here.
                        dictDl5 = data;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Log.Error(e);
            }

            _log.Log.Debug("End");
            return dictDl5;
        }

        /// <summary>
        /// Delegates to LoadMeasurementView and logs any exception, so a failure there does not
        /// propagate to the caller.
        /// </summary>
        private void ShowMeasurement(NsMisuraView misura, PlotVM vM, bool show)
        {
            _log.Log.Debug("Begin");
            try
            {
                this.LoadMeasurementView(misura, vM);
            }
            catch (Exception e)
            {
                _log.Log.Error(e);
            }
        }

        private void LoadMeasurementView(NsMisuraView m, PlotVM plot)
        {
            _log.Log.Debug("Begin");
            try
            {
                if (this.DataContext is IsolationMainVM vm)
                {
                    var indexPane = new RadPane
                    {
                        Header = plot.Title,
                    };
                }
            }
            catch (Exception e)
            {
                _log.Log.Error(e);
            }

            _log.Log.Debug("End");
        }

        /// <summary>
        /// Re-runs on every DataContext change, so the callback is installed on whichever
        /// IsolationMainVM the control is currently bound to.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is IsolationMainVM mainVm)
            {
                mainVm.ProcessingTab.DownloadFunction = this.DownloadFunction;
            }
        }

        private void ListBoxMisure_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is RadListBox lb)
            {
                // The point is taken relative to the list box so the hit test below works in its
                // coordinate space; if nothing is hit, the double-click is ignored.
                var point = e.GetPosition(lb);
                if (lb.InputHitTest(point) is FrameworkElement cell)
                {
                    if (this.DataContext is IsolationMainVM mainVm)
                    {
                        // The clicked row's item, wherever in the row the click lands (its toggle's
                        // text has the text itself as DataContext). It is passed to the command as
                        // is, which may be the list's own context if the click missed an item.
                        var item = (ItemsControl.ContainerFromElement(lb, cell) as FrameworkElement)?.DataContext ?? cell.DataContext;
                        mainVm.ProcessingTab.ShowMeasurementCommand.Execute(item);
                    }
                }
            }
        }
        private void ShowButton_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
