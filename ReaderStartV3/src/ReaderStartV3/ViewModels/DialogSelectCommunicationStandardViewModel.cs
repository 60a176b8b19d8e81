/*
 * Backs a dialog that lets the user pick one CommunicationStandardClass from the
 * CommunicationStandards list and closes with it, or null on cancel. Setting CommunicationStandard
 * notifies CanOk, so Ok is enabled only while a selection exists. CommunicationStandards has no
 * change notification, so it has to be filled in before the view binds to it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;

namespace ReaderStartV3.ViewModels
{
    //=========================================================================
    [Export(typeof(DialogSelectCommunicationStandardViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DialogSelectCommunicationStandardViewModel : DialogViewModel<CommunicationStandardClass>
    {
        /// <summary>
        /// Holds the current selection, which is also the value Ok closes with.
        /// </summary>
        private CommunicationStandardClass _communicationStandard;

        //---------------------------------------------------------------------
        public IEnumerable<CommunicationStandardClass> CommunicationStandards { get; set; }
        //---------------------------------------------------------------------
        public CommunicationStandardClass CommunicationStandard
        {
            get { return _communicationStandard; }
            set
            {
                // A change to null, such as after a cleared selection, disables Ok through this
                // notification.
                if (Set(ref _communicationStandard, value))
                    NotifyOfPropertyChange(() => CanOk);
            }
        }
        //---------------------------------------------------------------------
        private DialogSelectCommunicationStandardViewModel()
        {

        }
        //---------------------------------------------------------------------
        public bool CanOk
        {
            // Reads through the property getter, which returns the same field Ok passes out.
            get { return (CommunicationStandard != null); }
        }
        //---------------------------------------------------------------------
        public void Ok()
        {
            // CanOk guards this call, so the result is non-null when Ok is reached through the
            // enabled button.
            TryClose(_communicationStandard);
        }
        //---------------------------------------------------------------------
        public void Cancel()
        {
            // Callers tell a cancel apart from a selection by the null result.
            TryClose(null);
        }
        //---------------------------------------------------------------------
    }
    //=========================================================================
}
