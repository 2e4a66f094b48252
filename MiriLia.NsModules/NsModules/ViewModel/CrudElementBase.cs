/*
 * Generic base class that adds add, delete, edit and duplicate commands over the inherited
 * Elementi collection and ElementoSelected. Add and edit pass a list copy of the current elements
 * and the read-only flag to caller-supplied funcs, and they apply the result only when it is not
 * null. Delete and duplicate change Elementi directly. Each command is created the first time its
 * property is read and then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// ViewModel per la gestione di entità con operazioni CRUD complete.
    /// 
    /// Estende SelectElementBaseVM aggiungendo la funzionalità di creazione (aggiungi),
    /// eliminazione (rimuovi), duplicazione e delega le modifiche tramite Func.
    /// 
    /// - Aggiungi: Delega alla Func AggiungiElementFunc che crea l'elemento
    /// - Rimuovi: Elimina direttamente l'elemento selezionato dalla collezione
    /// - Modifica: Delega alla Func ModificaElementFunc che modifica l'elemento
    /// - Duplica: Crea una copia tramite il costruttore di copia del tipo
    /// 
    /// IsReadOnlyElement usa la proprietà IsReadOnly dell'elemento selezionato, se presente,
    /// altrimenti IsReadOnly del viewmodel.
    /// </summary>
    public abstract class CrudElementBase<T> : SelectElementBaseVM<T>
    {
        public bool DuplicaVisible { get; set; } = false;
        public bool IsReadOnly { get; set; } = false;
        /// <summary>
        /// Uses the view model's IsReadOnly when nothing is selected or when the selected element's
        /// runtime type has no property named IsReadOnly. Otherwise it reads that property by
        /// reflection and casts it to bool, so the property must hold a bool.
        /// </summary>
        protected virtual bool IsReadOnlyElement
        {
            get
            {
                bool isReadOnlyElement = IsReadOnly;
                if (ElementoSelected != null)
                {
                    var propIsReadOnly = ElementoSelected.GetType().GetProperty("IsReadOnly");
                    if (propIsReadOnly != null)
                        isReadOnlyElement = (bool)propIsReadOnly.GetValue(ElementoSelected);
                }
                return isReadOnlyElement;
            }
        }
        #region Commands

        #region Aggiungi
        private RelayCommand _AggiungiElementCommand;
        public RelayCommand AggiungiElementCommand
        {
            get
            {
                if (_AggiungiElementCommand is null)
                    _AggiungiElementCommand = new RelayCommand(AggiungiElementCommand_Execute, AggiungiElementCommand_CanExecute);
                return _AggiungiElementCommand;
            }
        }
        protected virtual void AggiungiElementCommand_Execute(object obj)
        {
            if (AggiungiElementFunc != null)
            {
                // The func receives a list copy of Elementi, so adding to that list does not add
                // to Elementi. A null result cancels the add.
                var el = AggiungiElementFunc(Elementi.ToList(), IsReadOnlyElement);
                if (el != null)
                {
                    var newItems = Elementi.ToList();
                    newItems.Add(el);
                    // The add builds a new RadObservableCollection from the old items plus the new
                    // one and assigns it through the Elementi setter, so the collection instance
                    // changes; delete, edit and duplicate instead change the existing instance.
                    this.Elementi = new RadObservableCollection<T>(newItems);
                }
            }
        }
        protected virtual bool AggiungiElementCommand_CanExecute(object obj)
        {
            // Delete and duplicate also call this method in their CanExecute, so an override that
            // returns false turns those two commands off as well.
            return true;
        }
        #endregion

        #region Elimina
        private RelayCommand _EliminaElementCommand;
        public RelayCommand EliminaElementCommand
        {
            get
            {
                if (_EliminaElementCommand is null)
                    _EliminaElementCommand = new RelayCommand(EliminaElementCommand_Execute, EliminaElementCommand_CanExecute);
                return _EliminaElementCommand;
            }
        }
        protected virtual void EliminaElementCommand_Execute(object obj)
        {
            if (ElementoSelected is not null)
                Elementi.Remove(ElementoSelected);
        }
        protected virtual bool EliminaElementCommand_CanExecute(object obj)
        {
            return ElementoSelected is not null && AggiungiElementCommand_CanExecute(obj);
        }
        #endregion

        #region Modifica
        private RelayCommand _ModificaElementCommand;
        public RelayCommand ModificaElementCommand
        {
            get
            {
                if (_ModificaElementCommand is null)
                    _ModificaElementCommand = new RelayCommand(ModificaElementCommand_Execute, ModificaElementCommand_CanExecute);
                return _ModificaElementCommand;
            }
        }
        protected virtual void ModificaElementCommand_Execute(object obj)
        {
            if (ModificaElementFunc != null && ElementoSelected != null)
            {
                // The func receives the list copy, the read-only flag and the element being
                // edited. It returns the replacement, or null to leave the element unchanged.
                var el = ModificaElementFunc(Elementi.ToList(), IsReadOnlyElement, ElementoSelected);
                if (el != null)
                {
                    // The replacement goes in at the selected element's position in the existing
                    // collection, and Reset is called on the collection afterwards; if IndexOf
                    // cannot find the element, the index is -1 and the indexer throws.
                    var index = Elementi.IndexOf(ElementoSelected);
                    Elementi[index] = el;
                    Elementi.Reset();
                }
            }
        }
        protected virtual bool ModificaElementCommand_CanExecute(object obj)
        {
            return ElementoSelected is not null;
        }
        #endregion

        #region Duplica
        private RelayCommand _DuplicaElementCommand;
        public RelayCommand DuplicaElementCommand
        {
            get
            {
                if (_DuplicaElementCommand is null)
                    _DuplicaElementCommand = new RelayCommand(DuplicaElementCommand_Execute, DuplicaElementCommand_CanExecute);
                return _DuplicaElementCommand;
            }
        }
        protected virtual void DuplicaElementCommand_Execute(object obj)
        {
            if (ElementoSelected is not null)
            {
                // Duplicating needs a constructor of T that takes exactly one T, for example
                // Foo(Foo) when T is Foo. If T has none, nothing is added.
                var constructor = typeof(T).GetConstructor(types: new Type[] { typeof(T) });
                if (constructor is not null)
                {
                    // The array length equals the constructor's parameter count, which is one
                    // here, so the selected element is the only argument; the copy is appended at
                    // the end of Elementi.
                    var parameters = new object[constructor.GetParameters().Length]; parameters[0] = ElementoSelected;
                    Elementi.Add((T)constructor.Invoke(parameters));
                }
            }
        }
        protected virtual bool DuplicaElementCommand_CanExecute(object obj)
        {
            return ElementoSelected is not null && AggiungiElementCommand_CanExecute(obj);
        }
        #endregion

        #endregion

        #region Func
        /// <summary>
        /// Takes a copy of the current elements and the read-only flag, and returns the new element
        /// or null.
        /// </summary>
        public Func<List<T>, bool, T> AggiungiElementFunc { get; set; }
        /// <summary>
        /// Takes the same two arguments plus the selected element, and returns its replacement or
        /// null.
        /// </summary>
        public Func<List<T>, bool, T, T> ModificaElementFunc { get; set; }

        public Func<T, bool> EliminaElementFunc { get; set; }
        public Func<T, bool> DuplicaElementFunc { get; set; }


        #endregion
    }
}
