/*
 * Edits one priority tag in a dialog. Each editable property writes its value straight into the
 * shared PrioTag object. PrioTag's change notifications feed CheckProperty, which sets the two
 * error flags behind CanOk. The constructor copies PrioTag's current values in, validates every
 * PrioTag property once, and labels the dialog by its add/edit/delete mode. Change tracking on
 * PrioTag is attached only while the dialog is active, and Ok and Cancel close it with true or
 * false.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Enums;
using ReaderStartV3.Properties;

namespace ReaderStartV3.ViewModels.Apps.TorvozoEthernet
{
    internal class AppTorvozoEthernetAddEditPriorityViewModel : DialogViewModel<bool>
    {
        #region private field
        private string _addEditDeleteButtonText;
        private string _bitPointerAsString;
        private byte _maskLength;
        private byte _priority;
        private ushort _companyID;

        private readonly IEnumerable<byte> _priorities;

        private bool _priorityHasError = false;
        private bool _maskDataHasError = false;
        #endregion

        #region public propertys
        public string Title { get; }

        public string BitPointerAsString
        {
            get => _bitPointerAsString;
            set
            {
                if (!Set(ref _bitPointerAsString, value)) { return; }

                // The text is parsed as hex without a prefix, so "1F" gives 31. Text that does not
                // parse leaves x at 0, so the stored text becomes "0" and BitPointer is set to 0.
                if (!uint.TryParse(_bitPointerAsString, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out uint x))
                {
                    _bitPointerAsString = x.ToString("X");
                }
                PrioTag.BitPointer = x;
            }
        }
        
        public byte? MaskLength 
        {
            get => _maskLength;
            set 
            {
                // A null from an empty input is stored as 0. PrioTag is written only when the
                // value actually changes.
                if (!Set(ref _maskLength, value ?? 0)) { return; }

                PrioTag.MaskLength = _maskLength;
            }
        }

        public byte? Priority
        {
            get => _priority;
            set
            {
                if (!Set(ref _priority, value ?? 0)) { return; }

                PrioTag.Priority = _priority;
            }
        }

        public ushort? CompanyID
        {
            get => _companyID;
            set
            {
                if (!Set(ref _companyID, value ?? 0)) { return; }

                PrioTag.CompanyID = _companyID;
            }
        }

        public AppTorvozoEthernetViewModel.PrioTagClass PrioTag { get; }

        public bool IsEnabled { get; }

        public string AddEditDeleteButtonText
        {
            get => _addEditDeleteButtonText;
            set
            {
                Set(ref _addEditDeleteButtonText, value);
            }
        }

        public bool MaskDataHasError
        {
            get => _maskDataHasError;
            set
            {
                if (!Set(ref _maskDataHasError, value)) { return; }

                NotifyOfPropertyChange(nameof(CanOk));
            }
        }

        public bool PriorityHasError
        {
            get => _priorityHasError;
            set
            {
                if (!Set(ref _priorityHasError, value)) { return; }

                NotifyOfPropertyChange(nameof(CanOk));
            }
        }

        /// <summary>
        /// Ok stays disabled while either validation flag is set; each flag's setter raises a
        /// change notification for CanOk.
        /// </summary>
        public bool CanOk { get { return !(_maskDataHasError || _priorityHasError); } }

        public void Ok()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
        #endregion

        public AppTorvozoEthernetAddEditPriorityViewModel(AppTorvozoEthernetViewModel.PrioTagClass prioTag, IEnumerable<byte> priorities, EnumAddEditDelete addEditDelete) : base()
        {
            // PrioTag must be assigned first because the property setters below write into it.
            PrioTag = prioTag;
            BitPointerAsString  = PrioTag.BitPointer.ToString("X");
            MaskLength          = PrioTag.MaskLength;
            Priority            = PrioTag.Priority;
            CompanyID           = PrioTag.CompanyID;
            _priorities         = priorities;
            IsEnabled           = addEditDelete != EnumAddEditDelete.Delete;

            // Runs the validation once for every PrioTag property name. Only MaskLength, MaskData
            // and Priority have checks, so the other names fall through. This loop needs
            // _priorities and IsEnabled to be set already.
            foreach (PropertyInfo pi in PrioTag.GetType().GetProperties())
            {
                CheckProperty(pi.Name);
            }

            // The resource string is looked up by the mode's enum name, and the name itself is
            // used when no resource exists.
            Title = Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
            AddEditDeleteButtonText = Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
        }

        #region protected methods
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // This is paired with the removal in OnDeactivateAsync, so PrioTag edits trigger
            // revalidation only while the dialog is active.
            PrioTag.PropertyChanged += PrioTagPropertyChanged;

            return base.OnActivateAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            PrioTag.PropertyChanged -= PrioTagPropertyChanged;

            return base.OnDeactivateAsync(close, cancellationToken);
        }

        private void PrioTagPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CheckProperty(e.PropertyName);
        }

        private void CheckProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(MaskLength):
                case nameof(PrioTag.MaskData):
                    int length      = PrioTag.MaskData?.Length ?? 0;
                    // The expected MaskData length is two per started byte of the mask: MaskLength
                    // 12 gives (12+7)/8 = 2 bytes, so a length of 4. A null MaskData counts as
                    // length 0.
                    int checkLength = ((PrioTag.MaskLength + 7) / 8) * 2;
                    // In Delete mode IsEnabled is false, so the mask never blocks Ok there.
                    MaskDataHasError = IsEnabled && ((length % 2 != 0) || (checkLength != length));
                    break;
                case nameof(PrioTag.Priority):
                    // A priority of 0 is rejected, and so is any value already in the supplied
                    // priorities list.
                    PriorityHasError = (PrioTag.Priority == 0) || _priorities.Contains(PrioTag.Priority);
                    break;
            }
        }
        #endregion
    }
}
