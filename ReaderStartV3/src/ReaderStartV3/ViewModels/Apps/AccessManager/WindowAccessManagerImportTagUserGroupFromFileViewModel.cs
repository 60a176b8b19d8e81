/*
 * Shows the result of importing tag user groups from a file, as valid and invalid lists passed in
 * by the caller and exposed as given; the dialog only confirms or cancels.
 */
using System.Collections.Generic;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Globals;
using ReaderStartV3.Utilities;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    internal class WindowAccessManagerImportTagUserGroupFromFileViewModel: DialogViewModel<bool>
    {
        public WindowAccessManagerImportTagUserGroupFromFileViewModel(List<ImportTagUserGroupClass> validTagUserGroups, List<ImportTagUserGroupClass> invalidTagUserGroups)
        {
            ValidTagUserGroups = validTagUserGroups;
            InvalidTagUserGroups = invalidTagUserGroups;
        }

        public List<ImportTagUserGroupClass> ValidTagUserGroups { get; }

        public List<ImportTagUserGroupClass> InvalidTagUserGroups { get; }
        
        /// <summary>
        /// Closing with true confirms, while Cancel closes with no result, so the caller can tell
        /// the two apart.
        /// </summary>
        public void Ok()
        {
            TryClose(true);
        }

        public void Cancel() => TryClose();
       
    }
}
