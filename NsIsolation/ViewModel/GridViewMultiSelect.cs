/*
 * Keeps a view model's SelectedMeasurements list in step with the rows selected in a Telerik
 * RadGridView. When the grid's DataContext becomes a LoadedMeasurementsVM, the behavior hands it
 * Select so the view model can push selections into the grid, then rebuilds the list. Every later
 * change to the grid's SelectedItems rebuilds the list again. Selection changes whose first added
 * item is a measurement row are cancelled before they reach SelectedItems if any added row is not
 * selectable.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsUtility;
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class GridViewMultiSelect : Behavior<RadGridView>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.DataContextChanged += OnDataContextChanged;
            AssociatedObject.SelectionChanging += AssociatedObject_SelectionChanging;
            AssociatedObject.SelectedItems.CollectionChanged += OnSelectedItemsChanged;
        }

        /// <summary>
        /// The check runs only when the first added item is an NsMisuraViewWithType, and then the
        /// whole change is cancelled if any added measurement row has IsSelectable false, so one
        /// such row also blocks the selectable rows added with it.
        /// </summary>
        private void AssociatedObject_SelectionChanging(object? sender, SelectionChangingEventArgs e)
        {
            // impedisce la selezione di item non selezionabili
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is NsMisuraViewWithType)
            {
                var gridElems = e.AddedItems.OfType<NsMisuraViewWithType>();
                if (gridElems != null && gridElems.Count() > 0)
                    e.Cancel = gridElems.Any(m => !m.IsSelectable);
            }
        }

        /// <summary>
        /// Each Add raises SelectedItems.CollectionChanged, so every row added here triggers a full
        /// rebuild through OnSelectedItemsChanged.
        /// </summary>
        private void Select(IEnumerable<NsMisuraViewWithType> misure)
        {
            foreach (var m in misure)
                AssociatedObject.SelectedItems.Add(m);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var newDc = AssociatedObject.DataContext as LoadedMeasurementsVM;

            if (newDc is not null)
            {
                // Handing over Select lets the view model add rows to the grid selection without
                // holding the grid; it is reassigned on every DataContext change.
                newDc.SelectAction = Select;
                SetSelectMeasurements();
            }
        }
        /// <summary>
        /// Rebuilds from scratch instead of applying the event's delta: it clears the list and then
        /// walks SelectedItems in grid order. It returns true when at least one entry was added.
        /// </summary>
        private bool SetSelectMeasurements()
        {
            bool newMeasSel = false;
            var dc = AssociatedObject.DataContext as LoadedMeasurementsVM;
            if (dc is not null)
            {
                dc.SelectedMeasurements.Clear();
                foreach (var m in AssociatedObject.SelectedItems)
                {
                    // A measurement row is added only if no collected entry has the same Misura.Id
                    // and the row's IsSelectable is true; otherwise it falls through to the
                    // document check, which it does not match.
                    if (m is NsMisuraViewWithType mwt
                        && dc.SelectedMeasurements.All(m => m.Misura.Id != mwt.Misura.Id))
                    {
                        if (m is NsMisuraViewWithType nsmvwt && nsmvwt.IsSelectable)
                        {
                            newMeasSel = true;
                            dc.SelectedMeasurements.Add(nsmvwt);
                            continue;
                        }
                    }
                    // A selected document adds all its Misure, each wrapped with a callback that
                    // does nothing, but only when no collected entry's Id equals the Id of any of
                    // the document's measurements.
                    if (m is NsDocument doc
                        && dc.SelectedMeasurements.All(m => !doc.Misure.Any(m2 => m.Id == m2.Id)))
                    {
                        dc.SelectedMeasurements.AddRange(doc.Misure.Select(m => new NsMisuraViewWithType(m, new Action<string, bool>((s,b) => { }))));
                        newMeasSel = true;
                    }
                }
                // Raised by name so that bindings to the summary and to the accept state refresh
                // after the rebuild.
                dc.OnPropertyChanged("AssegnamentoSummary");
                dc.OnPropertyChanged("CanAccept");
            }

            return newMeasSel;
        }

        private void OnSelectedItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            SetSelectMeasurements();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.DataContextChanged -= OnDataContextChanged;
            AssociatedObject.SelectedItems.CollectionChanged -= OnSelectedItemsChanged;
        }
    }
}
