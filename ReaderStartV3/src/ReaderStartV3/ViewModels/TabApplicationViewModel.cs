/*
 * Backs an application-settings tab where the user picks an application profile and a tag count,
 * and the view model derives a matching second-stage profile and an initial Q value from them.
 * When the tab is activated, the list of profiles is chosen by reader generation. Changing the
 * profile or the tag count re-selects the first second-stage entry whose tag-count limit covers
 * the count, and that choice drives whether Apply is enabled. Apply then writes a fixed sequence
 * of reader configuration parameters one at a time and saves the active parameter set on the
 * reader. Every failure is published as an error status without stopping the sequence, and one
 * summary status and glow state follow at the end.
 */
using Caliburn.Micro;
using static Glow.State;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// The MEF export under the base tab type lets this tab be collected wherever tab view models
    /// of that base type are imported.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    internal sealed class TabApplicationViewModel : TabViewModelClass
    {
        /// <summary>
        /// The aggregator carries every status message from Apply, both per-parameter errors and
        /// the final summary.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Backing field for IsBusy, which is true only while Apply is awaiting ApplyTask.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Holds the generation-specific profile list assigned in OnActivateAsync; it stays null
        /// until activation finds a Gen3 or Gen4 reader.
        /// </summary>
        private List<ApplicationStage1Class> _applications;
        private ApplicationStage1Class _applicationStage1;
        private ApplicationStage2Class _applicationStage2;
        /// <summary>
        /// Starts at 1 so that TagCommInitialQ begins at 0 and a stage 2 entry with a limit of at
        /// least 1 can be matched before the user edits the count.
        /// </summary>
        private ushort _tagCount = 1;
        /// <summary>
        /// Derived value written to the reader as the initial Q; it is set from the TagCount setter
        /// and is not linked to the stage 2 profile.
        /// </summary>
        private uint _tagCommInitialQ;
        /// <summary>
        /// Result shown after the last Apply: OK when every reader call succeeded, Error when any
        /// one failed.
        /// </summary>
        private GlowState _applyGlowState;

        /// <summary>
        /// Used for its ReaderGeneration, which both chooses the profile list on activation and
        /// decides whether the preamp and bypass settings are written.
        /// </summary>
        public IGlobalReader GlobalReader { get; }

        public override string DisplayName => Resources.Application;

        public override string Abbreviation => Resources.AbbreviationApplication;

        /// <summary>
        /// Overrides the base tab's busy flag and raises change notification through Set, so
        /// bindings can react while settings are being applied.
        /// </summary>
        public override bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        #region public properties

        /// <summary>
        /// Replacing the list raises a change notification; the current ApplicationStage1 selection
        /// is not cleared when the list changes.
        /// </summary>
        public List<ApplicationStage1Class> Applications
        {
            get => _applications;
            set => Set(ref _applications, value);
        }

        /// <summary>
        /// Selecting a profile cascades into ApplicationStage2, which in turn refreshes CanApply.
        /// </summary>
        public ApplicationStage1Class ApplicationStage1
        {
            get => _applicationStage1;
            set
            {
                // Set returns true only when the value actually changed, so re-selecting the same
                // profile does not re-pick stage 2.
                if (Set(ref _applicationStage1, value))
                {
                    // Picks the first stage 2 entry in list order whose TagCountLimit is at least
                    // the tag count; for example, with limits 1, 10, 100 in that order and a count
                    // of 5, the entry with limit 10 is chosen. A null profile, a null Stages2 or
                    // no entry large enough yields null, which disables Apply.
                    ApplicationStage2 = ApplicationStage1?.Stages2?.FirstOrDefault(c => c.TagCountLimit >= _tagCount);
                }
            }
        }

        /// <summary>
        /// Supplies every value that ApplyTask writes except the initial Q, so it has to be
        /// non-null when Apply runs.
        /// </summary>
        public ApplicationStage2Class ApplicationStage2
        {
            get => _applicationStage2;
            set
            {
                if (Set(ref _applicationStage2, value))
                {
                    // CanApply is computed from this property, so its change has to be announced
                    // here for the Apply action's guard to update.
                    NotifyOfPropertyChange(() => CanApply);
                }
            }
        }
        /// <summary>
        /// Exposed as nullable for the binding, while the backing field is a plain ushort; clearing
        /// the input does not store null but resets the count to 1.
        /// </summary>
        public ushort? TagCount
        {
            get => _tagCount;
            set
            {
                // A null value is coerced to 1, so an empty entry behaves like a single tag.
                if (Set(ref _tagCount, value ?? 1))
                {
                    // Computes Q as the base-2 logarithm of the count, rounded up: 1 gives 0, 5
                    // gives ceil(2.32) = 3, 16 gives 4, 17 gives 5. A count of 0 takes the
                    // explicit 0 branch, which keeps the negative infinity of log(0) from reaching
                    // the uint cast.
                    TagCommInitialQ = (uint)(TagCount > 0 ? Math.Ceiling(Math.Log(_tagCount, 2)) : 0);
                    // Re-runs the same first-fit stage 2 selection as the ApplicationStage1
                    // setter, so raising the count past the current entry's limit moves to a
                    // larger entry or to null.
                    ApplicationStage2 = ApplicationStage1?.Stages2?.FirstOrDefault(c => c.TagCountLimit >= _tagCount);
                }
            }
        }

        /// <summary>
        /// Has a public setter, so a binding can override the computed Q; the next tag count change
        /// overwrites it again.
        /// </summary>
        public uint TagCommInitialQ
        {
            get => _tagCommInitialQ;
            set => Set(ref _tagCommInitialQ, value);
        }

        /// <summary>
        /// Assigned once at the end of every ApplyTask run and never reset to a neutral state by
        /// this class.
        /// </summary>
        public GlowState ApplyGlowState
        {
            get => _applyGlowState;
            set => Set(ref _applyGlowState, value);
        }

        /// <summary>
        /// Caliburn.Micro's naming convention makes this the guard for the Apply action, so Apply
        /// cannot be invoked from the view while no stage 2 entry is selected.
        /// </summary>
        public bool CanApply => ApplicationStage2 != null;
        #endregion

        /// <summary>
        /// MEF supplies both dependencies when it composes the exported tab.
        /// </summary>
        [ImportingConstructor]
        public TabApplicationViewModel(IEventAggregator eventAggregator, IGlobalReader globalReader)
        {
            _eventAggregator = eventAggregator;
            // Registers this instance with the aggregator so that handled messages arrive on the
            // UI thread.
            _eventAggregator.SubscribeOnUIThread(this);
            GlobalReader = globalReader;
        }

        /// <summary>
        /// Caliburn.Micro binds this method by name; it returns to the caller at the first await
        /// while IsBusy stays true until the reader sequence finishes.
        /// </summary>
        public async void Apply()
        {
            // Set before the first reader call so a binding on IsBusy can reflect work in progress
            // for the whole sequence.
            IsBusy = true;
            await ApplyTask();
            IsBusy = false;
        }

        /// <summary>
        /// Sends each setting as a separate SetParameterByConfigID call in a fixed order: initial
        /// Q, communication profile, the two SRM profiles, preamp and bypass for Gen4 only, the two
        /// transmit flags, four cutoff times and auto Q, and then SaveActiveParameterSet. Every
        /// call is checked in three tiers: a reader error code other than success, then a timeout,
        /// then a result flag other than no-error. Each tier publishes its own message and sets
        /// anyError, and the sequence carries on to the next setting whichever tier fails.
        /// </summary>
        private async System.Threading.Tasks.Task ApplyTask()
        {
            // Collects failures across all the calls; it is never reset, so one failure anywhere
            // makes the whole run report Error.
            var anyError = false;

            // The first write uses the view model's TagCommInitialQ rather than a stage 2 field,
            // so it reflects the current tag count or a manual override.
            var resultStructByConfigIDQ = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_TAG_COMM_INITIAL_Q, TagCommInitialQ);
            // A successful reader error code only means the call reached the reader; the timeout
            // and result flag still have to be checked before the step counts as done.
            if (resultStructByConfigIDQ.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
            {
                // Timeout is inspected only after a successful error code, so a call that both
                // failed and timed out is reported with the translated error code.
                if (!resultStructByConfigIDQ.Timeout)
                {
                    // The result flag is the reader's own verdict on the parameter and is
                    // consulted only when the call neither failed nor timed out.
                    if (resultStructByConfigIDQ.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInitialQ, {TagCommInitialQ}): {TranslateResultFlag.Translate(resultStructByConfigIDQ.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    // A timeout is reported with the same message prefix but with the timeout text
                    // in place of a translated code.
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInitialQ, {TagCommInitialQ}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                // The error code is translated to readable text, and the parameter name and value
                // sent are kept in the message so the failing setting can be identified.
                anyError = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInitialQ, {TagCommInitialQ}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDQ.ReaderErrorCode)}", EnumMessageType.Error));
            }

            #region TRCP & SRM1 & SRM2

            // From here on every value comes from ApplicationStage2, which the CanApply guard
            // keeps non-null when Apply is invoked from the view.
            var resultStructByConfigIDTrcp = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_TAG_COMM_COMMUNICATION_PROFILE, ApplicationStage2.CommunicationProfile);
            if (resultStructByConfigIDTrcp.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
            {
                if (!resultStructByConfigIDTrcp.Timeout)
                {
                    if (resultStructByConfigIDTrcp.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommCommunicationProfile, {ApplicationStage2.CommunicationProfile}): {TranslateResultFlag.Translate(resultStructByConfigIDTrcp.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommCommunicationProfile, {ApplicationStage2.CommunicationProfile}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                anyError = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommCommunicationProfile, {ApplicationStage2.CommunicationProfile}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDTrcp.ReaderErrorCode)}", EnumMessageType.Error));
            }

            // The first SRM profile is written even if the communication profile write above
            // failed, since no earlier result stops the sequence.
            var resultStructByConfigIDSrm1 = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_TAG_COMM_COMMUNICATION_PROFILE_SRM_1, ApplicationStage2.SRMProfile1);
            if (resultStructByConfigIDSrm1.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
            {
                if (!resultStructByConfigIDSrm1.Timeout)
                {
                    if (resultStructByConfigIDSrm1.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommCommunicationProfileSRM1, {ApplicationStage2.SRMProfile1}): {TranslateResultFlag.Translate(resultStructByConfigIDSrm1.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommCommunicationProfileSRM1, {ApplicationStage2.SRMProfile1}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                anyError = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommCommunicationProfileSRM1, {ApplicationStage2.SRMProfile1}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDSrm1.ReaderErrorCode)}", EnumMessageType.Error));
            }

            // The second SRM profile follows the same three-tier check; its message names it as
            // SRM2 so the two profiles can be told apart in the status log.
            var resultStructByConfigIDSrm2 = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_TAG_COMM_COMMUNICATION_PROFILE_SRM_2, ApplicationStage2.SRMProfile2);
            if (resultStructByConfigIDSrm2.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
            {
                if (!resultStructByConfigIDSrm2.Timeout)
                {
                    if (resultStructByConfigIDSrm2.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommCommunicationProfileSRM2, {ApplicationStage2.SRMProfile2}): {TranslateResultFlag.Translate(resultStructByConfigIDSrm2.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommCommunicationProfileSRM2, {ApplicationStage2.SRMProfile2}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                anyError = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommCommunicationProfileSRM2, {ApplicationStage2.SRMProfile2}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDSrm2.ReaderErrorCode)}", EnumMessageType.Error));
            }

            #endregion

            #region Gen3 & Gen4

            // The preamp and bypass settings are sent only for a Gen4 reader; any other generation
            // skips both without marking an error.
            if (GlobalReader.ReaderGeneration == EnumReaderGeneration.Gen4)
            {
                // Booleans are sent as 1 for true and 0 for false, while the error message prints
                // the boolean itself.
                var resultStructByConfigIDPreamp = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_RF_INTERFACE_RX_PREAMP_ENABLE, ApplicationStage2.Preamp ? 1u : 0u);
                if (resultStructByConfigIDPreamp.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
                {
                    if (!resultStructByConfigIDPreamp.Timeout)
                    {
                        if (resultStructByConfigIDPreamp.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                        {
                            anyError = true;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(RFInterfaceRxPreampEnable, {ApplicationStage2.Preamp}): {TranslateResultFlag.Translate(resultStructByConfigIDPreamp.ResultData.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(RFInterfaceRxPreampEnable, {ApplicationStage2.Preamp}): {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(RFInterfaceRxPreampEnable, {ApplicationStage2.Preamp}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDPreamp.ReaderErrorCode)}", EnumMessageType.Error));
                }

                // Bypass is written after the preamp and is still attempted when the preamp write
                // failed.
                var resultStructByConfigIDByPass = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_RF_INTERFACE_RX_BYPASS_ENABLE, ApplicationStage2.Bypass ? 1u : 0u);
                if (resultStructByConfigIDByPass.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
                {
                    if (!resultStructByConfigIDByPass.Timeout)
                    {
                        if (resultStructByConfigIDByPass.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                        {
                            anyError = true;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(RFInterfaceRxBypassEnable, {ApplicationStage2.Bypass}): {TranslateResultFlag.Translate(resultStructByConfigIDByPass.ResultData.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(RFInterfaceRxBypassEnable, {ApplicationStage2.Bypass}): {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(RFInterfaceRxBypassEnable, {ApplicationStage2.Bypass}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDByPass.ReaderErrorCode)}", EnumMessageType.Error));
                }
            }

            // Written for every reader generation, outside the Gen4-only block, again as 1 or 0.
            var resultStructByConfigIDTransmitSelectIfNoFilterIsOn = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_TAG_COMM_TRANSMIT_SELECT_IF_NO_FILTER_IS_ON, ApplicationStage2.TransmitSelectIfNoFilterIsOn ? 1u : 0u);
            if (resultStructByConfigIDTransmitSelectIfNoFilterIsOn.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
            {
                if (!resultStructByConfigIDTransmitSelectIfNoFilterIsOn.Timeout)
                {
                    if (resultStructByConfigIDTransmitSelectIfNoFilterIsOn.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommTransmitSelectIfNoFilterIsOn, {ApplicationStage2.TransmitSelectIfNoFilterIsOn}): {TranslateResultFlag.Translate(resultStructByConfigIDTransmitSelectIfNoFilterIsOn.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommTransmitSelectIfNoFilterIsOn, {ApplicationStage2.TransmitSelectIfNoFilterIsOn}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                anyError = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommTransmitSelectIfNoFilterIsOn, {ApplicationStage2.TransmitSelectIfNoFilterIsOn}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDTransmitSelectIfNoFilterIsOn.ReaderErrorCode)}", EnumMessageType.Error));
            }

            // Shares the 1 or 0 encoding and the three-tier error reporting of the other boolean
            // settings.
            var resultStructByConfigIDTransmitGetEPCsPreSelect = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_TAG_COMM_TRANSMIT_GET_EPCS_PRE_SELECT, ApplicationStage2.TransmitGetEPCsPreSelect ? 1u : 0u);
            if (resultStructByConfigIDTransmitGetEPCsPreSelect.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
            {
                if (!resultStructByConfigIDTransmitGetEPCsPreSelect.Timeout)
                {
                    if (resultStructByConfigIDTransmitGetEPCsPreSelect.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommTransmitGetEPCsPreSelect, {ApplicationStage2.TransmitGetEPCsPreSelect}): {TranslateResultFlag.Translate(resultStructByConfigIDTransmitGetEPCsPreSelect.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommTransmitGetEPCsPreSelect, {ApplicationStage2.TransmitGetEPCsPreSelect}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                anyError = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommTransmitGetEPCsPreSelect, {ApplicationStage2.TransmitGetEPCsPreSelect}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDTransmitGetEPCsPreSelect.ReaderErrorCode)}", EnumMessageType.Error));
            }

            #endregion

            #region CutOff & AutoQ

            // Four per-port cutoff times are written one port at a time; each message carries the
            // port number so a failure points to a single port.
            var resultStructByConfigIDInventoryCutoffTime1 = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_TAG_COMM_INVENTORY_CUTOFF_TIME_1, ApplicationStage2.CutoffTimePort1);
            if (resultStructByConfigIDInventoryCutoffTime1.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
            {
                if (!resultStructByConfigIDInventoryCutoffTime1.Timeout)
                {
                    if (resultStructByConfigIDInventoryCutoffTime1.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInventoryCutoffTime1, {ApplicationStage2.CutoffTimePort1}): {TranslateResultFlag.Translate(resultStructByConfigIDInventoryCutoffTime1.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInventoryCutoffTime1, {ApplicationStage2.CutoffTimePort1}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                anyError = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInventoryCutoffTime1, {ApplicationStage2.CutoffTimePort1}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDInventoryCutoffTime1.ReaderErrorCode)}", EnumMessageType.Error));
            }

            // The second port's cutoff time; a failure here does not skip ports 3 and 4.
            var resultStructByConfigIDInventoryCutoffTime2 = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_TAG_COMM_INVENTORY_CUTOFF_TIME_2, ApplicationStage2.CutoffTimePort2);
            if (resultStructByConfigIDInventoryCutoffTime2.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
            {
                if (!resultStructByConfigIDInventoryCutoffTime2.Timeout)
                {
                    if (resultStructByConfigIDInventoryCutoffTime2.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInventoryCutoffTime2, {ApplicationStage2.CutoffTimePort2}): {TranslateResultFlag.Translate(resultStructByConfigIDInventoryCutoffTime2.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInventoryCutoffTime2, {ApplicationStage2.CutoffTimePort2}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                anyError = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInventoryCutoffTime2, {ApplicationStage2.CutoffTimePort2}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDInventoryCutoffTime2.ReaderErrorCode)}", EnumMessageType.Error));
            }

            // The third port's cutoff time, sent in order after port 2 whatever port 2's result
            // was.
            var resultStructByConfigIDInventoryCutoffTime3 = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_TAG_COMM_INVENTORY_CUTOFF_TIME_3, ApplicationStage2.CutoffTimePort3);
            if (resultStructByConfigIDInventoryCutoffTime3.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
            {
                if (!resultStructByConfigIDInventoryCutoffTime3.Timeout)
                {
                    if (resultStructByConfigIDInventoryCutoffTime3.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInventoryCutoffTime3, {ApplicationStage2.CutoffTimePort3}): {TranslateResultFlag.Translate(resultStructByConfigIDInventoryCutoffTime3.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInventoryCutoffTime3, {ApplicationStage2.CutoffTimePort3}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                anyError = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInventoryCutoffTime3, {ApplicationStage2.CutoffTimePort3}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDInventoryCutoffTime3.ReaderErrorCode)}", EnumMessageType.Error));
            }

            // The fourth and last cutoff time, after which only the auto Q flag and the save
            // remain.
            var resultStructByConfigIDInventoryCutoffTime4 = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_TAG_COMM_INVENTORY_CUTOFF_TIME_4, ApplicationStage2.CutoffTimePort4);
            if (resultStructByConfigIDInventoryCutoffTime4.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
            {
                if (!resultStructByConfigIDInventoryCutoffTime4.Timeout)
                {
                    if (resultStructByConfigIDInventoryCutoffTime4.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInventoryCutoffTime4, {ApplicationStage2.CutoffTimePort4}): {TranslateResultFlag.Translate(resultStructByConfigIDInventoryCutoffTime4.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInventoryCutoffTime4, {ApplicationStage2.CutoffTimePort4}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                anyError = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommInventoryCutoffTime4, {ApplicationStage2.CutoffTimePort4}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDInventoryCutoffTime4.ReaderErrorCode)}", EnumMessageType.Error));
            }

            // The auto Q flag is sent after the explicit initial Q that was written first, both in
            // this same run.
            var resultStructByConfigIDCommunicationAutoQ = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.CONFIG_ID_TAG_COMM_COMMUNICATION_AUTO_Q, ApplicationStage2.AutoQ ? 1u : 0u);
            if (resultStructByConfigIDCommunicationAutoQ.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
            {
                if (!resultStructByConfigIDCommunicationAutoQ.Timeout)
                {
                    if (resultStructByConfigIDCommunicationAutoQ.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommCommunicationAutoQ, {ApplicationStage2.AutoQ}): {TranslateResultFlag.Translate(resultStructByConfigIDCommunicationAutoQ.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommCommunicationAutoQ, {ApplicationStage2.AutoQ}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                anyError = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID(TagCommCommunicationAutoQ, {ApplicationStage2.AutoQ}): {TranslateReaderErrorCode.Translate(resultStructByConfigIDCommunicationAutoQ.ReaderErrorCode)}", EnumMessageType.Error));
            }

            #endregion

            // The save runs after all parameter writes, even when some of them failed, so whatever
            // the reader accepted is saved and the rejected ones are not.
            var resultStructSave = await ReaderFunctionsClass.ReaderFunctions.SaveActiveParameterSetTask();
            // The save gets the same three-tier check, and its messages omit a parameter value
            // because none is sent.
            if (resultStructSave.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_SUCCESS)
            {
                if (!resultStructSave.Timeout)
                {
                    if (resultStructSave.ResultData.ResultFlag != RRU4DotNet.tResultFlag.RF_NO_ERROR)
                    {
                        anyError = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {TranslateResultFlag.Translate(resultStructSave.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    anyError = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                anyError = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {TranslateReaderErrorCode.Translate(resultStructSave.ReaderErrorCode)}", EnumMessageType.Error));
            }

            // The glow state and the summary below reflect the whole run, not just the save.
            ApplyGlowState = anyError ? GlowState.Error : GlowState.OK;
            // The summary is published as Info on success and as Error otherwise, after any
            // per-step error messages already sent.
            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.ApplySettings + ": " + (anyError ? Resources.Error : Resources.Successful), anyError ? EnumMessageType.Error : EnumMessageType.Info));
        }

        /// <summary>
        /// Runs each time the tab is activated, refreshing the profile list from the current reader
        /// generation before the base activation completes.
        /// </summary>
        protected override System.Threading.Tasks.Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Only Gen3 and Gen4 have cases; any other generation leaves Applications as it was,
            // which is null if no earlier activation set it.
            switch (GlobalReader.ReaderGeneration)
            {
                // Gen3 readers get their own profile list, which in turn limits the stage 2
                // entries that can be chosen.
                case EnumReaderGeneration.Gen3:
                    Applications = ApplicationStage1Class.ApplicationsGen3;
                    break;
                // The Gen4 list is paired with the Gen4-only preamp and bypass writes in
                // ApplyTask.
                case EnumReaderGeneration.Gen4:
                    Applications = ApplicationStage1Class.ApplicationsGen4;
                    break;
            }
            // The base activation is awaited by the caller through the returned task, after
            // Applications has been assigned.
            return base.OnActivateAsync(cancellationToken);
        }
    }
}
