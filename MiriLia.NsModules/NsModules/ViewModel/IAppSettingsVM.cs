using MiriLia.NsEnvironment.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.ViewModel;

using System;
using System.Collections.Generic;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// Methods to Overrided into the application.
    /// </summary>
    public interface IAppSettingsVM
    {
        /// <summary>
        /// Shared base settings state that every application-specific implementation exposes.
        /// </summary>
        AppSettingsBaseVM Internal { get; set; }

        /// <summary>
        /// Allows setting of specific CUD-update functions used for each type of preference.
        /// </summary>
        /// <param name="aggiungiElementFunc">Function for adding an item.</param>
        /// <param name="modificaElementFunc">Function for modifying an item.</param>
        /// <param name="eliminaElementFunc">Function for removing an item.</param>
        /// <param name="duplicaElementFunc">Function for duplicating an item.</param>
        void SetCrudFunc<T>(
            Func<List<T>, bool, T> aggiungiElementFunc,
            Func<List<T>, bool, T, T> modificaElementFunc,
            object eliminaElementFunc,
            object duplicaElementFunc);

        /// <summary>
        /// PUBLIC Property for Managing Internal MainVM.
        /// </summary>
        MainVMBase MainVM { get; set; }
    }
}
