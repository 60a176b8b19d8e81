/*
 * Backs the dialog that adds, edits or deletes a tag user group. It validates the group's Name,
 * EPC, TID and UserGroup as they change, and it lets the user fill EPC and TID from a tag read
 * live from the reader. Expanding the tag panel starts a TID read whose results become selectable
 * Tags; applying one copies its EPC and data into the group and collapses the panel. OK is enabled
 * only when all four error flags are false, and it closes the dialog with true.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Properties;
using ReaderStartV3.Utilities;
using ReaderFunctionsClass;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using static Glow.State;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    internal class WindowAccessManagerAddEditTagUserGroupViewModel : DialogViewModel<bool>
    {
        /// <summary>
        /// The four error flags start true so OK is disabled until the constructor's property
        /// checks clear them.
        /// </summary>
        private bool _nameHasError = true;
        private bool _epcAsStringHasError = true;
        private bool _tidAsStringHasError = true;
        private bool _userGroupHasError = true;
        private List<TagWithDataClass> _tags = new List<TagWithDataClass>();
        private TagWithDataClass _tag;
        private GlowState _refreshTagsGlowState;
        private bool _isExpanded;
        private bool _refreshTagsIsBusy;

        public string Title { get; }

        public TagUserGroupClass TagUserGroup { get; }
        public bool IsEnabled { get; }
        public List<TagWithDataClass> Tags
        {
            get => _tags;
            set => Set(ref _tags, value, nameof(Tags));
        }

        public string AddEditDeleteButtonText { get; }

        public bool NameHasError
        {
            get => _nameHasError;
            set { if (Set(ref _nameHasError, value, nameof(NameHasError))) NotifyOfPropertyChange(() => CanOk); }
        }

        public bool EPCAsStringHasError
        {
            get => _epcAsStringHasError;
            set { if (Set(ref _epcAsStringHasError, value, nameof(EPCAsStringHasError))) NotifyOfPropertyChange(() => CanOk); }
        }

        public bool TIDAsStringHasError
        {
            get => _tidAsStringHasError;
            set { if (Set(ref _tidAsStringHasError, value, nameof(TIDAsStringHasError))) NotifyOfPropertyChange(() => CanOk); }
        }

        public IEnumerable<UserGroupClass> UserGroups { get; }

        public bool UserGroupHasError
        {
            get => _userGroupHasError;
            set { if (Set(ref _userGroupHasError, value, nameof(UserGroupHasError))) NotifyOfPropertyChange(() => CanOk); }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Opening the panel refreshes the tag list; closing it starts no read.
                if (Set(ref _isExpanded, value, nameof(IsExpanded)) && _isExpanded) RefreshTags();
            }
        }

        public bool RefreshTagsIsBusy
        {
            get => _refreshTagsIsBusy;
            set { if (Set(ref _refreshTagsIsBusy, value, nameof(RefreshTagsIsBusy))) NotifyOfPropertyChange(() => CanRefreshTags); }
        }

        public TagWithDataClass Tag
        {
            get => _tag;
            set { if (Set(ref _tag, value, nameof(Tag))) NotifyOfPropertyChange(() => CanApplySelectedTag); }
        }

        public bool CanOk => !_nameHasError && !_epcAsStringHasError && !_tidAsStringHasError && !_userGroupHasError;

        public void Ok()
        {
            TryClose(true);
        }

        public void Cancel() => TryClose();
      
        public bool CanRefreshTags => !_refreshTagsIsBusy;

        /// <summary>
        /// Wraps the read in the busy flag, which also disables the refresh command through
        /// CanRefreshTags while a read runs.
        /// </summary>
        public async void RefreshTags()
        {
            RefreshTagsIsBusy = true;
            await RefreshTagsAsync();
            RefreshTagsIsBusy = false;
        }

        public bool CanApplySelectedTag => _tag != null;

        public void ApplySelectedTag()
        {
            if (_tag == null) return;
            TagUserGroup.EPC = _tag.EPCAsString;
            // The TID field takes the tag's data string, built from the words read from the TID
            // bank.
            TagUserGroup.TID = _tag.DataAsString;
            IsExpanded = false;
        }

        public GlowState RefreshTagsGlowState
        {
            get => _refreshTagsGlowState;
            set => Set(ref _refreshTagsGlowState, value, nameof(RefreshTagsGlowState));
        }

        public WindowAccessManagerAddEditTagUserGroupViewModel(TagUserGroupClass tagUserGroup, IEnumerable<UserGroupClass> userGroups, EnumAddEditDelete addEditDelete)
        {
            TagUserGroup = tagUserGroup;
            UserGroups = userGroups;

            IsEnabled = addEditDelete != EnumAddEditDelete.Delete;

            // Checks each public property name once so every error flag matches the group before
            // the dialog is shown.
            foreach (var propertyInfo in TagUserGroup.GetType().GetProperties())
            {
                CheckProperty(propertyInfo.Name);
            }

            Title = Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
            AddEditDeleteButtonText = Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {      
            TagUserGroup.PropertyChanged += TagUserGroupPropertyChanged;
            return base.OnActivateAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {          
            TagUserGroup.PropertyChanged -= TagUserGroupPropertyChanged;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        private void TagUserGroupPropertyChanged(object sender, PropertyChangedEventArgs e) => CheckProperty(e.PropertyName);

        private void CheckProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(TagUserGroupClass.Name):
                    NameHasError = IsEnabled && (string.IsNullOrWhiteSpace(TagUserGroup.Name) || TagUserGroup.Name.Contains(";"));
                    break;
                case nameof(TagUserGroupClass.EPC):
                    EPCAsStringHasError = IsEnabled && string.IsNullOrWhiteSpace(TagUserGroup.EPC);
                    break;
                case nameof(TagUserGroupClass.TID):
                    TIDAsStringHasError = IsEnabled && string.IsNullOrWhiteSpace(TagUserGroup.TID);
                    break;
                case nameof(TagUserGroupClass.UserGroup):
                    // Unlike the other checks, this one does not depend on IsEnabled, so in delete
                    // mode a missing or faulty user group still blocks OK.
                    UserGroupHasError = TagUserGroup.UserGroup == null || TagUserGroup.UserGroup.Faulty;
                    break;
            }
        }

        /// <summary>
        /// Reads the TID bank of the tags in range and rebuilds Tags from the error-free entries,
        /// setting the glow to OK or Error. Tags is replaced even when the read fails, so a failed
        /// read leaves an empty list instead of the earlier results.
        /// </summary>
        private async Task RefreshTagsAsync()
        {
            var tags = new List<TagWithDataClass>();

            var result = await ReaderFunctions.SyncReadDataUntilEndOfBankAnyTask(0, tTagMemoryBank.TagMemoryBankTID, 0, 255);

            // A read counts as successful only with a success code, no timeout, and a result flag
            // of OK or continuous read stopped.
            if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess && result.Timeout == false)
            {              
                if (result.ResultData.ResultFlag is tResultFlag.ContinuousReadStopped or tResultFlag.ResultOk)
                {
                    foreach (var epcListEntry in result.ResultData.EPCList.Where(c => c.enTagErrorCode == tTagErrorCode.TagNoError))
                    {
                        var data = epcListEntry.rguwData;
                        // Joins the first two 16-bit words into one 32-bit value, with the first
                        // word in the high half.
                        var tidHiAsUInt = ((uint)data[0] << 16) | data[1];
                        
                        // When the masked bits match, the low 12 bits choose how many words to
                        // keep. Example: words 0x0000 and 0x3412 give 0x3412; masked, that is
                        // 0x3000, the low bits are 0x412, and the data is cut to 6 words. Values
                        // outside the listed cases keep all their words.
                        if ((tidHiAsUInt & 0x1FF000) == 0x3000)
                        {
                            var tidAsUInt = tidHiAsUInt & 0xFFF;

                            switch (tidAsUInt)
                            {
                                case 0x412:
                                case 0x414:

                                    // Only data longer than 6 words is shortened; shorter data
                                    // stays as read.
                                    if (data.Length > 5) data = data.Take(6).ToArray();

                                    break;
                                case 0x811:
                                case 0x821:

                                    if (data.Length > 7) data = data.Take(8).ToArray();

                                    break;
                            }
                        }

                        var tag = new TagWithDataClass(epcListEntry.pEPC, epcListEntry.ubPort);
                        // Each word, after any shortening above, becomes one TagDataClass entry in
                        // the same order.
                        tag.Data.AddRange(data.Select(c => new TagDataClass(0, c)));
                        tags.Add(tag);
                    }

                    RefreshTagsGlowState = GlowState.OK;
                }
                else
                {
                    RefreshTagsGlowState = GlowState.Error;
                }
            }
            else
            {
                RefreshTagsGlowState = GlowState.Error;
            }

            Tags = tags;
        }
    }
}
