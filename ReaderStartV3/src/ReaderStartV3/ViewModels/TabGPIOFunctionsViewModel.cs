/*
 * Configures and operates the general-purpose inputs and outputs of the connected reader from one
 * tab. It reads and writes the input and output parameters, edits and transfers numbered action
 * lists, switches outputs and the buzzer, links inputs to action lists by edge, and polls input
 * and output levels once or in a loop. Every reader call goes through ReaderFunctions and is
 * judged in the same stages: reader error code, then timeout, then result flag. Each outcome is
 * published as a StatusDataClass message and summed up in a GlowState property for the view. The
 * actions that can be put into a list come from an XML file under GlobalStrings.Paths.Root, which
 * is created from embedded default text when it is absent. Activation loads that file, rebuilds
 * Outputs with the buzzer last and reads the reader when it is connected, while deactivation and
 * disconnect stop polling through a shared cancel flag.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Caliburn.Micro;
using static Glow.State;
using MahApps.Metro.Controls.Dialogs;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using RRU4DotNet;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

#endregion

namespace ReaderStartV3.ViewModels
{
    #region TabGPIOFunctionsViewModelClass

    /// <summary>
    /// Exported to MEF under the TabViewModelClass contract, so it is created with the other tabs
    /// rather than by name. It also implements IHandle&lt;CaliburnMessageClass&gt;, and the
    /// constructor subscribes it, so reader connect, disconnect and factory-reset messages reach
    /// HandleAsync.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    internal class TabGPIOFunctionsViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        #region Fields

        /// <summary>
        /// Used for two things: publishing one status line per reader call, and receiving the
        /// CaliburnMessageClass events that HandleAsync reacts to. All publishing uses
        /// PublishOnCurrentThreadAsync and is awaited, so status lines come out in the same order
        /// as the calls.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Shows the error boxes for file problems and the yes/no question about a malformed action
        /// file. ShowDialogAsync is awaited, so reading the file goes on only after the user has
        /// answered.
        /// </summary>
        private readonly IDialogManager _dialogManager;
        /// <summary>
        /// Built once per process from GlobalStrings.Paths.Root. Creating, opening and reading the
        /// action file all use this one path, so changing it moves all three together.
        /// </summary>
        private static readonly string _actionListActions = Path.Combine(GlobalStrings.Paths.Root, "ActionListActions.xml");

        #endregion

        #region Properties

        /// <summary>
        /// Shared reader model. Its Inputs and Outputs lists are changed in place by the
        /// configuration and polling tasks, and GPIOGetIODataTask maps their list positions onto
        /// bits of the reader's status words.
        /// </summary>
        public IGlobalReader GlobalReader { get; set; }
        /// <summary>
        /// Set by the importing constructor and never read in this class.
        /// </summary>
        public ApplicationSettings ApplicationSettings { get; set; }

        /// <summary>
        /// Both texts come from the localized resources, so the tab title follows the UI culture.
        /// </summary>
        public override string DisplayName => global::ReaderStartV3.Properties.Resources.GPIOFunctions;
        public override string Abbreviation => global::ReaderStartV3.Properties.Resources.AbbreviationGPIOFunctions;

        private bool _isBusy;
        /// <summary>
        /// A single flag, not a counter. When two actions overlap, for example a list read started
        /// by the ActionList setter and a manual GetActionList, whichever finishes first clears it
        /// while the other is still running.
        /// </summary>
        public override bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                Set(ref _isBusy, value);
            }
        }

        /// <summary>
        /// Starts at GPIOActionList0, so the list commands are usable before the user picks
        /// anything. A null value disables the clear, get and set commands through their Can
        /// properties.
        /// </summary>
        private GPIOActionListClass _actionList = GPIOActionListClass.GPIOActionList0;
        public GPIOActionListClass ActionList
        {
            get { return _actionList; }
            set
            {
                // Set returns true only when the stored value actually changes, so picking the
                // list that is already selected sends no new query to the reader.
                if (Set(ref _actionList, value))
                {
                    // The reader is queried for the new list number in a background task, and the
                    // setter does not wait for it. IsBusy is therefore set from a pool thread, and
                    // a quick second change can start a second read that finishes first.
                    Task.Run(async () =>
                    {
                        IsBusy = true;
                        try
                        {
                            await GPIOGetActionListTask(_actionList);
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    });
                    // The three Can properties only test _actionList for null, so they are raised
                    // here on every change, including a change to null.
                    NotifyOfPropertyChange(() => CanClearActionList);
                    NotifyOfPropertyChange(() => CanGetActionList);
                    NotifyOfPropertyChange(() => CanSetActionList);
                }
            }
        }

        /// <summary>
        /// Only the template actions parsed from the XML file. ReadFileActionListActionsXML
        /// replaces the whole list and nothing here changes it in place.
        /// </summary>
        private List<ActionListActionClass> _actionsFromXML;
        public List<ActionListActionClass> ActionsFromXML
        {
            get { return _actionsFromXML; }
            set
            {
                Set(ref _actionsFromXML, value);
            }
        }

        /// <summary>
        /// Local working copy of the chosen action list. Add, remove and clear edit this
        /// collection, while GPIOGetActionListTask swaps in a new collection object. A view must
        /// therefore bind to the property, not keep the old instance.
        /// </summary>
        private BindableCollection<ActionListActionClass> _actionsDetail = new BindableCollection<ActionListActionClass>();
        public BindableCollection<ActionListActionClass> ActionsDetail
        {
            get { return _actionsDetail; }
            set
            {
                Set(ref _actionsDetail, value);
            }
        }

        /// <summary>
        /// Entry selected inside ActionsDetail. RemoveActionListEntry removes exactly this object.
        /// </summary>
        private ActionListActionClass _actionDetail;
        public ActionListActionClass ActionDetail
        {
            get { return _actionDetail; }
            set
            {
                // Only a real change raises CanRemoveActionListEntry, which tests this field for
                // null.
                if (Set(ref _actionDetail, value))
                {
                    NotifyOfPropertyChange(() => CanRemoveActionListEntry);
                }
            }
        }

        /// <summary>
        /// Template selected from ActionsFromXML. AddActionToActionList inserts this very object
        /// into ActionsDetail.
        /// </summary>
        private ActionListActionClass _actionFromXML;
        public ActionListActionClass ActionFromXML
        {
            get { return _actionFromXML; }
            set
            {
                // Raises CanAddActionToActionList, which also depends on the template's
                // CommandData, so an entry without command bytes disables the add command.
                if (Set(ref _actionFromXML, value))
                {
                    NotifyOfPropertyChange(() => CanAddActionToActionList);
                }
            }
        }

        /// <summary>
        /// Duration sent by SetOutputOn to both the buzzer and the real outputs. SetOutputOff
        /// ignores it and sends 0. Its type limits it to 0 to 65535.
        /// </summary>
        private ushort _outputDuration;
        public ushort? OutputDuration
        {
            get { return _outputDuration; }
            set
            {
                // A cleared field is stored as 0, so OutputDuration never reads back as null.
                Set(ref _outputDuration, value ?? 0);
            }
        }

        /// <summary>
        /// Defaults to GPIOActionListNoAction rather than null, so both assign commands are enabled
        /// as soon as an input is selected. Its Value is narrowed to a byte when it is sent.
        /// </summary>
        private GPIOActionListClass _actionListAssign = GPIOActionListClass.GPIOActionListNoAction;
        public GPIOActionListClass ActionListAssign
        {
            get { return _actionListAssign; }
            set
            {
                // Rising and falling assignment both need an input and a list, so both Can
                // properties are raised together.
                if (Set(ref _actionListAssign, value))
                {
                    NotifyOfPropertyChange(() => CanAssignToRisingEdge);
                    NotifyOfPropertyChange(() => CanAssignToFallingEdge);
                }
            }
        }

        /// <summary>
        /// Choices for the output selector: the reader's own output objects followed by the Buzzer
        /// entry. OnActivateAsync clears and refills it on each activation, and the collection
        /// object itself is never replaced.
        /// </summary>
        public BindableCollection<GPIOOutputClass> Outputs { get; } = new BindableCollection<GPIOOutputClass>();

        /// <summary>
        /// True while the loop in GetInputOutputStatesCyclicStart runs. Cancel reads the field
        /// directly to decide whether to set the cancel flag and how long to wait.
        /// </summary>
        private bool _gpioGetIODataCyclicIsBusy;
        public bool GPIOGetIODataCyclicIsBusy
        {
            get { return _gpioGetIODataCyclicIsBusy; }
            set
            {
                // The single poll, cyclic start and cyclic stop commands all depend on this flag,
                // so all three are re-evaluated on each change.
                if (Set(ref _gpioGetIODataCyclicIsBusy, value))
                {
                    NotifyOfPropertyChange(() => CanGetInputOutputStatesOnce);
                    NotifyOfPropertyChange(() => CanGetInputOutputStatesCyclicStart);
                    NotifyOfPropertyChange(() => CanGetInputOutputStatesCyclicStop);
                }
            }
        }

        /// <summary>
        /// Written by Stop, Cancel and the start of the loop, and read by the loop before every
        /// delay. It is a plain field shared between these callers.
        /// </summary>
        private bool _gpioGetIODataCyclicCancel;
        public bool GPIOGetIODataCyclicCancel
        {
            get { return _gpioGetIODataCyclicCancel; }
            set
            {
                if (Set(ref _gpioGetIODataCyclicCancel, value))
                {
                    NotifyOfPropertyChange(() => CanGetInputOutputStatesCyclicStop);
                }
            }
        }

        /// <summary>
        /// Selected input. Its Number is cast to byte and sent as the input index in both assign
        /// commands.
        /// </summary>
        private GPIOInputClass _input;
        public GPIOInputClass Input
        {
            get { return _input; }
            set
            {
                if (Set(ref _input, value))
                {
                    NotifyOfPropertyChange(() => CanAssignToRisingEdge);
                    NotifyOfPropertyChange(() => CanAssignToFallingEdge);
                }
            }
        }

        /// <summary>
        /// Selected entry from Outputs. A Number of int.MaxValue marks the buzzer, and any other
        /// number is cast to byte as the output index.
        /// </summary>
        private GPIOOutputClass _output;
        public GPIOOutputClass Output
        {
            get { return _output; }
            set
            {
                if (Set(ref _output, value))
                {
                    NotifyOfPropertyChange(() => CanSetOutputOn);
                    NotifyOfPropertyChange(() => CanSetOutputOff);
                }
            }
        }

        /// <summary>
        /// Created once in the constructor and appended again to Outputs on each activation, so the
        /// buzzer entry is always the same object.
        /// </summary>
        public GPIOOutputClass Buzzer { get; }

        /// <summary>
        /// Each GlowState property reports the last outcome of the command it is named after and
        /// keeps that value until the command runs again. SetActionListGlowState is also set to
        /// Warning by local list edits.
        /// </summary>
        private GlowState _getIOConfigurationGlowState;
        public GlowState GetIOConfigurationGlowState
        {
            get { return _getIOConfigurationGlowState; }
            set
            {
                Set(ref _getIOConfigurationGlowState, value);
            }
        }

        private GlowState _setIOConfigurationGlowState;
        public GlowState SetIOConfigurationGlowState
        {
            get { return _setIOConfigurationGlowState; }
            set
            {
                Set(ref _setIOConfigurationGlowState, value);
            }
        }

        private GlowState _addActionToActionListGlowState;
        public GlowState AddActionToActionListGlowState
        {
            get { return _addActionToActionListGlowState; }
            set
            {
                Set(ref _addActionToActionListGlowState, value);
            }
        }

        private GlowState _clearActionListGlowState;
        public GlowState ClearActionListGlowState
        {
            get { return _clearActionListGlowState; }
            set
            {
                Set(ref _clearActionListGlowState, value);
            }
        }

        private GlowState _getActionListGlowState;
        public GlowState GetActionListGlowState
        {
            get { return _getActionListGlowState; }
            set
            {
                Set(ref _getActionListGlowState, value);
            }
        }

        private GlowState _setActionListGlowState;
        public GlowState SetActionListGlowState
        {
            get { return _setActionListGlowState; }
            set
            {
                Set(ref _setActionListGlowState, value);
            }
        }

        private GlowState _assignToRisingEdgeGlowState;
        public GlowState AssignToRisingEdgeGlowState
        {
            get { return _assignToRisingEdgeGlowState; }
            set
            {
                Set(ref _assignToRisingEdgeGlowState, value);
            }
        }

        private GlowState _assignToFallingEdgeGlowState;
        public GlowState AssignToFallingEdgeGlowState
        {
            get { return _assignToFallingEdgeGlowState; }
            set
            {
                Set(ref _assignToFallingEdgeGlowState, value);
            }
        }

        private GlowState _setOutputOnGlowState;
        public GlowState SetOutputOnGlowState
        {
            get { return _setOutputOnGlowState; }
            set
            {
                Set(ref _setOutputOnGlowState, value);
            }
        }

        private GlowState _setOutputOffGlowState;
        public GlowState SetOutputOffGlowState
        {
            get { return _setOutputOffGlowState; }
            set
            {
                Set(ref _setOutputOffGlowState, value);
            }
        }

        private GlowState _getInputOutputStatesOnceGlowState;
        public GlowState GetInputOutputStatesOnceGlowState
        {
            get { return _getInputOutputStatesOnceGlowState; }
            set
            {
                Set(ref _getInputOutputStatesOnceGlowState, value);
            }
        }

        private GlowState _getInputOutputStatesCyclicGlowState;
        public GlowState GetInputOutputStatesCyclicGlowState
        {
            get { return _getInputOutputStatesCyclicGlowState; }
            set
            {
                Set(ref _getInputOutputStatesCyclicGlowState, value);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// MEF supplies all four services. The event aggregator is stored before Subscribe is
        /// called, and Buzzer is read-only, so it can only be set here.
        /// </summary>
        [ImportingConstructor]
        public TabGPIOFunctionsViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager, ApplicationSettings applicationSettings, IGlobalReader globalReader)
        {
            _eventAggregator = eventAggregator;
            // Subscribing on the UI thread means HandleAsync, and the property changes it makes,
            // run on the dispatcher thread.
            _eventAggregator.SubscribeOnUIThread(this);
            _dialogManager = dialogManager;
            ApplicationSettings = applicationSettings;
            GlobalReader = globalReader;

            // int.MaxValue serves as the buzzer's output number. SetOutputOn and SetOutputOff test
            // for exactly this value to send the buzzer command instead of GPIOSetOutput, so the
            // two must stay in step.
            Buzzer = new GPIOOutputClass(int.MaxValue)
            {
                Description = global::ReaderStartV3.Properties.Resources.GPIOBuzzer
            };
        }

        #endregion

        #region Methods

        #region BLOCK

        /// <summary>
        /// Reads the reader's current parameters into the shared input and output objects. Inputs
        /// come first, each with debounce time and then inversion. For each output the order is
        /// inversion, first antenna port, function, last antenna port and switch-off time. Each
        /// read is awaited before the next one starts, so the reader gets one request at a time. A
        /// parameter whose config ID is null is skipped without a message and does not affect the
        /// result.
        /// </summary>
        private async Task GetIOConfigurationTask()
        {
            var ok = true;
            var inputs = GlobalReader.Inputs;
            if (inputs != null)
            {
                foreach (var input in inputs)
                {
                    var configIDDebounceTime = input.ConfigIDDebounceTime;
                    if (configIDDebounceTime != null)
                    {
                        // The nullable config ID is cast to tConfigId only after the null test
                        // above, so the cast cannot fail here.
                        var taskResult = await ReaderFunctions.GetParameterByConfigIDTask((tConfigId)configIDDebounceTime);
                        // The checks are nested in a fixed order: reader error code, then timeout,
                        // then result flag. Only when all three pass is the returned value used.
                        // Each branch publishes exactly one status line, Info or Error.
                        if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                        {
                            if (taskResult.Timeout == false)
                            {
                                if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                {
                                    // The reported value is narrowed to ushort for DebounceTime.
                                    // SetIOConfigurationTask writes the same field back, so a read
                                    // followed by a write keeps the value.
                                    input.DebounceTime = (ushort)taskResult.ResultData.Value;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDDebounceTime}): {Properties.Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDDebounceTime}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDDebounceTime}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDDebounceTime}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                    // Inversion is read right after the debounce time of the same input, so each
                    // input's parameters appear next to each other in the status log.
                    var configIDLogicalInputInvert = input.ConfigIDLogicalInputInvert;
                    if (configIDLogicalInputInvert != null)
                    {
                        var taskResult = await ReaderFunctions.GetParameterByConfigIDTask((tConfigId)configIDLogicalInputInvert);
                        if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                        {
                            if (taskResult.Timeout == false)
                            {
                                if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                {
                                    // Any non-zero value read back means inverted, which matches
                                    // the 0xFF written by SetIOConfigurationTask.
                                    input.LogicalInputInvert = taskResult.ResultData.Value != 0;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDLogicalInputInvert}): {Properties.Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDLogicalInputInvert}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDLogicalInputInvert}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDLogicalInputInvert}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                }
            }
            // A null Outputs list skips all output reads, and the glow state then depends only on
            // the inputs.
            var outputs = GlobalReader.Outputs;
            if (outputs != null)
            {
                foreach (var output in outputs)
                {
                    // The option lists are reset to the defaults before the reader is queried. Any
                    // value the defaults do not contain is then added below as an "Unknown (n)"
                    // entry, so the selection can still show it.
                    output.Functions = GPIOOutputClass.Default.Functions;
                    output.FirstAntennaPorts = GPIOOutputClass.Default.FirstAntennaPorts;
                    output.LastAntennaPorts = GPIOOutputClass.Default.LastAntennaPorts;
                    // The defaults are assigned before this read, so when the reader gives no
                    // answer the output still offers the default choices.
                    var configIDLogicalOutputInvert = output.ConfigIDLogicalOutputInvert;
                    if (configIDLogicalOutputInvert != null)
                    {
                        var taskResult = await ReaderFunctions.GetParameterByConfigIDTask((tConfigId)configIDLogicalOutputInvert);
                        if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                        {
                            if (taskResult.Timeout == false)
                            {
                                if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                {
                                    // Any non-zero reply means inverted, which matches the 0xFF
                                    // written for true by SetIOConfigurationTask.
                                    output.LogicalOutputInvert = taskResult.ResultData.Value != 0;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDLogicalOutputInvert}): {Properties.Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDLogicalOutputInvert}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDLogicalOutputInvert}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDLogicalOutputInvert}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                    var configIDFirstAntennaPort = output.ConfigIDFirstAntennaPort;
                    if (configIDFirstAntennaPort != null)
                    {
                        var taskResult = await ReaderFunctions.GetParameterByConfigIDTask((tConfigId)configIDFirstAntennaPort);
                        if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                        {
                            if (taskResult.Timeout == false)
                            {
                                if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                {
                                    // The antenna port is matched by its port number. When there
                                    // is no match, a labelled entry is created from the raw value,
                                    // so the combo box never ends up with a selection that is
                                    // missing from its list.
                                    var entry = output.FirstAntennaPorts.FirstOrDefault(c => c.Port == taskResult.ResultData.Value);
                                    if (entry == null)
                                    {
                                        // The raw number is cast to EnumAntennaPort even if no
                                        // named member matches, which C# permits. The label shows
                                        // the reader's number, so an unlisted port stays visible
                                        // instead of being dropped.
                                        entry = new AntennaPortClass($"{Properties.Resources.Unknown} ({taskResult.ResultData.Value})", (AntennaPortClass.EnumAntennaPort)(int)taskResult.ResultData.Value);
                                        output.FirstAntennaPorts.Add(entry);
                                    }
                                    // The selection is set only after the entry is known to be in
                                    // FirstAntennaPorts, so the combo box and its list agree.
                                    output.FirstAntennaPort = entry;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDFirstAntennaPort}): {Properties.Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDFirstAntennaPort}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDFirstAntennaPort}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDFirstAntennaPort}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                    var configIDFunction = output.ConfigIDFunction;
                    if (configIDFunction != null)
                    {
                        var taskResult = await ReaderFunctions.GetParameterByConfigIDTask((tConfigId)configIDFunction);
                        if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                        {
                            if (taskResult.Timeout == false)
                            {
                                if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                {
                                    // Functions are compared as bytes, so only the low byte of the
                                    // reported value is used for the match.
                                    var entry = output.Functions.FirstOrDefault(c => (byte)c.Value == (byte)taskResult.ResultData.Value);
                                    if (entry == null)
                                    {
                                        // The label keeps the full reported number, but the enum
                                        // holds only its low byte. For example, a reported 0x0105
                                        // with no function 5 in the list gets the label with 261
                                        // and the stored value 5.
                                        entry = new OutputFunctionClass($"{Properties.Resources.Unknown} ({taskResult.ResultData.Value})", (EnumOutputFunction)(byte)taskResult.ResultData.Value);
                                        output.Functions.Add(entry);
                                    }
                                    output.Function = entry;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDFunction}): {Properties.Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDFunction}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDFunction}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDFunction}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                    var configIDLastAntennaPort = output.ConfigIDLastAntennaPort;
                    if (configIDLastAntennaPort != null)
                    {
                        var taskResult = await ReaderFunctions.GetParameterByConfigIDTask((tConfigId)configIDLastAntennaPort);
                        if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                        {
                            if (taskResult.Timeout == false)
                            {
                                if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                {
                                    // Same lookup as for the first antenna port: a match by Port,
                                    // otherwise a new Unknown entry added to this output's
                                    // LastAntennaPorts.
                                    var entry = output.LastAntennaPorts.FirstOrDefault(c => c.Port == taskResult.ResultData.Value);
                                    if (entry == null)
                                    {
                                        entry = new AntennaPortClass($"{Properties.Resources.Unknown} ({taskResult.ResultData.Value})", (AntennaPortClass.EnumAntennaPort)(int)taskResult.ResultData.Value);
                                        output.LastAntennaPorts.Add(entry);
                                    }
                                    output.LastAntennaPort = entry;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDLastAntennaPort}): {Properties.Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDLastAntennaPort}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDLastAntennaPort}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDLastAntennaPort}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                    var configIDTimeToSwitchOff = output.ConfigIDTimeToSwitchOff;
                    if (configIDTimeToSwitchOff != null)
                    {
                        var taskResult = await ReaderFunctions.GetParameterByConfigIDTask((tConfigId)configIDTimeToSwitchOff);
                        if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                        {
                            if (taskResult.Timeout == false)
                            {
                                if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                {
                                    // Narrowed to ushort, the same way as the debounce time of the
                                    // inputs.
                                    output.TimeToSwitchOff = (ushort)taskResult.ResultData.Value;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDTimeToSwitchOff}): {Properties.Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDTimeToSwitchOff}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDTimeToSwitchOff}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDTimeToSwitchOff}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                }
            }
            // Every parameter is still attempted after a failure. A single failed read, timeout or
            // error flag turns the glow to Alert, even if everything else succeeded.
            GetIOConfigurationGlowState = ok ? GlowState.OK : GlowState.Error;
        }

        /// <summary>
        /// Writes the same parameters in the same order that GetIOConfigurationTask reads them,
        /// skipping any whose config ID is null. An output with no selected first port, function or
        /// last port sends nothing for that item. Only after every write does it ask the reader to
        /// save the active parameter set, so a failed write does not stop the save.
        /// </summary>
        private async Task SetIOConfigurationTask()
        {
            var ok = true;
            var inputs = GlobalReader.Inputs;
            if (inputs != null)
            {
                foreach (var input in inputs)
                {
                    var configIDDebounceTime = input.ConfigIDDebounceTime;
                    if (configIDDebounceTime != null)
                    {
                        // A cleared (null) debounce time is written as 0.
                        var value = input.DebounceTime ?? 0;
                        // The status line shows the number actually sent, so a cleared field
                        // appears there as 0.
                        var taskResult = await ReaderFunctions.SetParameterByConfigIDTask((tConfigId)configIDDebounceTime, value);
                        if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                        {
                            if (taskResult.Timeout == false)
                            {
                                if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDDebounceTime}, {value}): {Properties.Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDDebounceTime}, {value}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDDebounceTime}, {value}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDDebounceTime}, {value}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                    var configIDLogicalInputInvert = input.ConfigIDLogicalInputInvert;
                    if (configIDLogicalInputInvert != null)
                    {
                        // The bool is kept for the status line, so the log shows True or False
                        // rather than the byte sent.
                        var value = input.LogicalInputInvert;
                        // A true inversion flag is written as 0xFF and false as 0x00. When
                        // reading, any non-zero value counts as true.
                        var taskResult = await ReaderFunctions.SetParameterByConfigIDTask((tConfigId)configIDLogicalInputInvert, (uint)(value ? 0xFF : 0x00));
                        if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                        {
                            if (taskResult.Timeout == false)
                            {
                                if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDLogicalInputInvert}, {value}): {Properties.Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDLogicalInputInvert}, {value}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDLogicalInputInvert}, {value}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDLogicalInputInvert}, {value}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                }
            }
            var outputs = GlobalReader.Outputs;
            if (outputs != null)
            {
                foreach (var output in outputs)
                {
                    var configIDLogicalOutputInvert = output.ConfigIDLogicalOutputInvert;
                    if (configIDLogicalOutputInvert != null)
                    {
                        var value = output.LogicalOutputInvert;
                        // The output inversion flag uses the same 0xFF / 0x00 encoding as the
                        // input flag.
                        var taskResult = await ReaderFunctions.SetParameterByConfigIDTask((tConfigId)configIDLogicalOutputInvert, (uint)(value ? 0xFF : 0x00));
                        if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                        {
                            if (taskResult.Timeout == false)
                            {
                                if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDLogicalOutputInvert}, {value}): {Properties.Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDLogicalOutputInvert}, {value}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDLogicalOutputInvert}, {value}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDLogicalOutputInvert}, {value}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                    if (output != null)
                    {
                        var configIDFirstAntennaPort = output.ConfigIDFirstAntennaPort;
                        if (configIDFirstAntennaPort != null)
                        {
                            var value = output.FirstAntennaPort;
                            // An output with no selected first antenna port is left untouched on
                            // the reader. No error is raised and ok is not changed.
                            if (value != null)
                            {
                                var valueFirstAntennaPort = value.Port;
                                // The first antenna port is sent as the selected entry's Port,
                                // converted to uint.
                                var taskResult = await ReaderFunctions.SetParameterByConfigIDTask((tConfigId) configIDFirstAntennaPort, (uint) valueFirstAntennaPort);
                                if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                                {
                                    if (taskResult.Timeout == false)
                                    {
                                        if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                        {
                                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                                new StatusDataClass(
                                                    $"SetParameterByConfigID({configIDFirstAntennaPort}, {valueFirstAntennaPort}): {Properties.Resources.Successful}",
                                                    EnumMessageType.Info));
                                        }
                                        else
                                        {
                                            ok = false;
                                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                                new StatusDataClass(
                                                    $"SetParameterByConfigID({configIDFirstAntennaPort}, {valueFirstAntennaPort}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}",
                                                    EnumMessageType.Error));
                                        }
                                    }
                                    else
                                    {
                                        ok = false;
                                        await _eventAggregator.PublishOnCurrentThreadAsync(
                                            new StatusDataClass(
                                                $"SetParameterByConfigID({configIDFirstAntennaPort}, {valueFirstAntennaPort}): {Properties.Resources.Timeout}",
                                                EnumMessageType.Error));
                                    }
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(
                                        new StatusDataClass(
                                            $"SetParameterByConfigID({configIDFirstAntennaPort}, {valueFirstAntennaPort}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}",
                                            EnumMessageType.Error));
                                }
                            }
                        }
                    }
                    if (output != null)
                    {
                        var configIDFunction = output.ConfigIDFunction;
                        if (configIDFunction != null)
                        {
                            var value = output.Function;
                            // With no function selected, nothing is written for this output.
                            if (value != null)
                            {
                                var functionValue = value.Value;
                                // The function is sent as one byte, the same width used to match
                                // it when reading.
                                var taskResult = await ReaderFunctions.SetParameterByConfigIDTask((tConfigId) configIDFunction, (byte) functionValue);
                                if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                                {
                                    if (taskResult.Timeout == false)
                                    {
                                        if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                        {
                                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                                new StatusDataClass(
                                                    $"SetParameterByConfigID({configIDFunction}, {functionValue}): {Properties.Resources.Successful}",
                                                    EnumMessageType.Info));
                                        }
                                        else
                                        {
                                            ok = false;
                                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                                new StatusDataClass(
                                                    $"SetParameterByConfigID({configIDFunction}, {functionValue}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}",
                                                    EnumMessageType.Error));
                                        }
                                    }
                                    else
                                    {
                                        ok = false;
                                        await _eventAggregator.PublishOnCurrentThreadAsync(
                                            new StatusDataClass(
                                                $"SetParameterByConfigID({configIDFunction}, {functionValue}): {Properties.Resources.Timeout}",
                                                EnumMessageType.Error));
                                    }
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(
                                        new StatusDataClass(
                                            $"SetParameterByConfigID({configIDFunction}, {functionValue}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}",
                                            EnumMessageType.Error));
                                }
                            }
                        }
                    }
                    if (output != null)
                    {
                        var configIDLastAntennaPort = output.ConfigIDLastAntennaPort;
                        if (configIDLastAntennaPort != null)
                        {
                            var value = output.LastAntennaPort;
                            if (value != null)
                            {
                                // The last antenna port is sent from the selected entry's Value,
                                // converted to uint.
                                var valueLastAntennaPort = value.Value;
                                var taskResult = await ReaderFunctions.SetParameterByConfigIDTask((tConfigId) configIDLastAntennaPort, (uint) valueLastAntennaPort);
                                if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                                {
                                    if (taskResult.Timeout == false)
                                    {
                                        if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                        {
                                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                                new StatusDataClass(
                                                    $"SetParameterByConfigID({configIDLastAntennaPort}, {valueLastAntennaPort}): {Properties.Resources.Successful}",
                                                    EnumMessageType.Info));
                                        }
                                        else
                                        {
                                            ok = false;
                                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                                new StatusDataClass(
                                                    $"SetParameterByConfigID({configIDLastAntennaPort}, {valueLastAntennaPort}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}",
                                                    EnumMessageType.Error));
                                        }
                                    }
                                    else
                                    {
                                        ok = false;
                                        await _eventAggregator.PublishOnCurrentThreadAsync(
                                            new StatusDataClass(
                                                $"SetParameterByConfigID({configIDLastAntennaPort}, {valueLastAntennaPort}): {Properties.Resources.Timeout}",
                                                EnumMessageType.Error));
                                    }
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(
                                        new StatusDataClass(
                                            $"SetParameterByConfigID({configIDLastAntennaPort}, {valueLastAntennaPort}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}",
                                            EnumMessageType.Error));
                                }
                            }
                        }
                    }
                    var configIDTimeToSwitchOff = output.ConfigIDTimeToSwitchOff;
                    if (configIDTimeToSwitchOff != null)
                    {
                        // A cleared switch-off time is written as 0.
                        var value = output.TimeToSwitchOff ?? 0;
                        // The switch-off time uses the same three-stage result check as the other
                        // writes, and a failure here also sets ok to false.
                        var taskResult = await ReaderFunctions.SetParameterByConfigIDTask((tConfigId)configIDTimeToSwitchOff, value);
                        if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                        {
                            if (taskResult.Timeout == false)
                            {
                                if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDTimeToSwitchOff}, {value}): {Properties.Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDTimeToSwitchOff}, {value}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDTimeToSwitchOff}, {value}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configIDTimeToSwitchOff}, {value}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                }
            }
            // The active parameter set is saved once, after all individual writes. Its result is
            // only published as a status message and does not change SetIOConfigurationGlowState.
            var taskResult1 = await ReaderFunctions.SaveActiveParameterSetTask();
            if (taskResult1.ReaderErrorCode == tReaderErrorCode.RC_OK)
            {
                if (taskResult1.Timeout == false)
                {
                    if (taskResult1.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {Properties.Resources.Successful}", EnumMessageType.Info));
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {TranslateResultFlag.Translate(taskResult1.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {Properties.Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {TranslateReaderErrorCode.Translate(taskResult1.ReaderErrorCode)}", EnumMessageType.Error));
            }
            // Reflects only the parameter writes. A failed save appears as an Error status line,
            // but the glow can still be OK.
            SetIOConfigurationGlowState = ok ? GlowState.OK : GlowState.Error;
        }

        /// <summary>
        /// Each step awaits the previous one, so IsBusy stays set until every read has finished.
        /// </summary>
        public async void GetIOConfiguration()
        {
            // async void, so the view's command returns at once. IsBusy is cleared only after the
            // last read and its status message.
            IsBusy = true;
            await GetIOConfigurationTask();
            IsBusy = false;
        }

        /// <summary>
        /// Write, then read back. Because GetIOConfigurationTask runs too,
        /// GetIOConfigurationGlowState is updated as well, and the view shows the reader's values
        /// even where a write failed.
        /// </summary>
        public async void SetIOConfiguration()
        {
            IsBusy = true;
            await SetIOConfigurationTask();
            // The configuration is read back after the writes, so the view shows what the reader
            // actually holds.
            await GetIOConfigurationTask();
            IsBusy = false;
        }

        #endregion

        #region GPIO ACTION LIST

        /// <summary>
        /// Only actions carrying command bytes can be added, since these bytes are what
        /// GPIOSetActionListTask sends.
        /// </summary>
        public bool CanAddActionToActionList => _actionFromXML?.CommandData != null;
        /// <summary>
        /// The template object itself is inserted. Adding the same action twice puts one object
        /// into the list twice, and RemoveActionListEntry then removes only its first occurrence.
        /// </summary>
        public void AddActionToActionList()
        {
            // The method checks only for null. The CommandData check lives in
            // CanAddActionToActionList, which gates the button.
            if (_actionFromXML != null)
            {
                ActionsDetail.Add(_actionFromXML);
                // Warning marks local changes that have not yet been sent with SetActionList.
                SetActionListGlowState = GlowState.Warning;
            }
        }

        public bool CanClearActionList => _actionList != null;
        /// <summary>
        /// CanClearActionList tests the selected list number, not whether ActionsDetail holds any
        /// entries, so clearing an empty list still sets Warning.
        /// </summary>
        public void ClearActionList()
        {
            ActionsDetail.Clear();
            // Clearing only affects the local list. The reader keeps its list until SetActionList
            // is run.
            SetActionListGlowState = GlowState.Warning;
        }

        public bool CanGetActionList => _actionList != null;
        /// <summary>
        /// Replaces ActionsDetail with the reader's list, so any unsent local edits are dropped.
        /// SetActionListGlowState keeps its last value, including Warning.
        /// </summary>
        public async void GetActionList()
        {
            IsBusy = true;
            await GPIOGetActionListTask(_actionList);
            IsBusy = false;
        }

        public bool CanSetActionList => _actionList != null;
        /// <summary>
        /// Sends the current ActionsDetail to the list selected in _actionList. The read-back then
        /// sets GetActionListGlowState too, and a failed read-back leaves ActionsDetail empty.
        /// </summary>
        public async void SetActionList()
        {
            IsBusy = true;
            await GPIOSetActionListTask(_actionList, _actionsDetail);
            // The list is read back after it is written, so ActionsDetail reflects the reader's
            // stored list rather than the local edits.
            await GPIOGetActionListTask(_actionList);
            IsBusy = false;
        }

        public bool CanRemoveActionListEntry => _actionDetail != null;
        /// <summary>
        /// Collection Remove deletes the first element equal to the selection. With the same
        /// template added twice, that is the earlier copy.
        /// </summary>
        public void RemoveActionListEntry()
        {
            if (_actionDetail != null)
            {
                ActionsDetail.Remove(_actionDetail);
                SetActionListGlowState = GlowState.Warning;
            }
        }

        #endregion

        #region GPIO

        public bool CanSetOutputOn => _output != null;
        /// <summary>
        /// The selection is copied to a local before the await, so changing the selection while the
        /// reader answers does not change which output this call reports on.
        /// </summary>
        public async void SetOutputOn()
        {
            var currentOutput = _output;
            if (currentOutput != null)
            {
                var outputNumber = currentOutput.Number;
                IsBusy = true;
                // The buzzer is told apart from the real outputs only by the int.MaxValue number
                // given to it in the constructor. Any output that really had that number would be
                // routed to the buzzer command.
                if (outputNumber == int.MaxValue)
                {
                    await ActivateBuzzerTask(true, _outputDuration);
                }
                else
                {
                    // The I/O card is always 0, and the output number is cast to byte. Only
                    // numbers 0 to 255 reach the reader unchanged.
                    await GPIOSetOutputTask(true, 0, (byte)outputNumber, _outputDuration);
                }
                IsBusy = false;
            }
        }

        public bool CanSetOutputOff => _output != null;
        /// <summary>
        /// Uses the same buzzer test as SetOutputOn, with the I/O card fixed at 0.
        /// </summary>
        public async void SetOutputOff()
        {
            var currentOutput = _output;
            if (currentOutput != null)
            {
                var outputNumber = currentOutput.Number;
                IsBusy = true;
                if (outputNumber == int.MaxValue)
                {
                    // Switching off sends duration 0, both for the buzzer and for the outputs.
                    await ActivateBuzzerTask(false, 0);
                }
                else
                {
                    await GPIOSetOutputTask(false, 0, (byte)outputNumber, 0);
                }
                IsBusy = false;
            }
        }

        public bool CanAssignToRisingEdge => _input != null && _actionListAssign != null;
        /// <summary>
        /// Input and action list are both copied into locals before the awaited call, and IsBusy is
        /// set only when both exist, so a null selection does not leave the tab marked busy.
        /// </summary>
        public async void AssignToRisingEdge()
        {
            var currentInput = _input;
            if (currentInput != null)
            {
                var inputNumber = currentInput.Number;
                var currentActionListAssign = _actionListAssign;
                if (currentActionListAssign != null)
                {
                    var value = currentActionListAssign.Value;
                    IsBusy = true;
                    // The edge byte 255 selects the rising edge. AssignToFallingEdge passes 0, and
                    // GPIOAssignInputToActionListTask picks which glow state to update by testing
                    // edge == 0.
                    await GPIOAssignInputToActionListTask(0, (byte)inputNumber, 255, (byte)value);
                    IsBusy = false;
                }
            }
        }

        public bool CanAssignToFallingEdge => _input != null && _actionListAssign != null;
        /// <summary>
        /// Same steps as AssignToRisingEdge, except that the edge byte is 0.
        /// </summary>
        public async void AssignToFallingEdge()
        {
            var currentInput = _input;
            if (currentInput != null)
            {
                var inputNumber = currentInput.Number;
                var currentActionListAssign = _actionListAssign;
                if (currentActionListAssign != null)
                {
                    var value = currentActionListAssign.Value;
                    IsBusy = true;
                    await GPIOAssignInputToActionListTask(0, (byte)inputNumber, 0, (byte)value);
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Single polls are blocked while cyclic polling runs, so the two never query the reader at
        /// the same time.
        /// </summary>
        public bool CanGetInputOutputStatesOnce => GPIOGetIODataCyclicIsBusy == false;
        /// <summary>
        /// Uses the same GPIOGetIODataTask as the loop but writes its result to a separate glow, so
        /// a single poll and cyclic polling report independently.
        /// </summary>
        public async void GetInputOutputStatesOnce()
        {
            IsBusy = true;
            var result = await GPIOGetIODataTask();
            GetInputOutputStatesOnceGlowState = result ? GlowState.OK : GlowState.Error;
            IsBusy = false;
        }

        public bool CanGetInputOutputStatesCyclicStart => GPIOGetIODataCyclicIsBusy == false;
        /// <summary>
        /// Each loop polls once and then waits 500 ms, so a stop request takes effect within about
        /// one poll plus 500 ms. The busy flag is cleared only when the loop exits.
        /// </summary>
        public async void GetInputOutputStatesCyclicStart()
        {
            // Busy is set before cancel is cleared, so the Stop button is enabled the moment the
            // loop starts.
            GPIOGetIODataCyclicIsBusy = true;
            GPIOGetIODataCyclicCancel = false;
            // The flag is tested before each poll. A Stop pressed during the 500 ms delay
            // therefore ends the loop without a further poll.
            while (GPIOGetIODataCyclicCancel == false)
            {
                var result = await GPIOGetIODataTask();
                // Each poll overwrites the glow, so it shows the latest outcome, not whether any
                // poll failed.
                GetInputOutputStatesCyclicGlowState = result ? GlowState.OK : GlowState.Error;
                // The flag is checked again after each poll, so a stop request made during a poll
                // skips the final 500 ms delay.
                if (GPIOGetIODataCyclicCancel == false)
                {
                    await Task.Delay(500);
                }
            }
            // Clearing the busy flag here is what lets Cancel(true) finish waiting and re-enables
            // the start and single-poll commands. The cancel flag stays true until the next start.
            GPIOGetIODataCyclicIsBusy = false;
        }

        /// <summary>
        /// Stop stays disabled after it is pressed until the running loop notices the flag and
        /// ends.
        /// </summary>
        public bool CanGetInputOutputStatesCyclicStop => GPIOGetIODataCyclicIsBusy && GPIOGetIODataCyclicCancel == false;
        /// <summary>
        /// When no loop is running, setting the flag has no effect, because the next start clears
        /// it again.
        /// </summary>
        public void GetInputOutputStatesCyclicStop()
        {
            // Stop only sets the flag. The loop in GetInputOutputStatesCyclicStart does the actual
            // ending.
            GPIOGetIODataCyclicCancel = true;
        }

        #endregion

        #region ACTIONLIST ACTIONS

        /// <summary>
        /// Reports failure by returning the exception instead of throwing it, so null means the
        /// file was created and filled. It is static because it only touches the static path and
        /// embedded resources.
        /// </summary>
        private static Exception CreateFileActionListActionsXML()
        {
            Exception exception;
            try
            {
                // The text is written only if FileHandling.CreateFile returns no exception.
                // Otherwise the file may exist but stay unfilled, and the exception is returned to
                // the caller.
                exception = FileHandling.CreateFile(_actionListActions, false);
                if (exception == null)
                {
                    // The file is filled with the text of the embedded fileActionListActions
                    // resource. This is also the content used when a corrupted file is recreated.
                    using (var streamWriter = new StreamWriter(_actionListActions))
                    {
                        streamWriter.Write(global::ReaderStartV3.Properties.Resources.fileActionListActions);
                    }
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            return exception;
        }

        /// <summary>
        /// Opens the file through FileHandling.ExecuteFile. It does not reload the list, so edits
        /// made in the file take effect only after LoadFileActionListActionsXML or the next
        /// activation.
        /// </summary>
        public async void OpenFileActionListActionsXML()
        {
            var exception = FileHandling.ExecuteFile(_actionListActions, true, true);
            if (exception != null)
            {
                // The error goes both to the status log and to a modal box, the same pair used by
                // ReadFileActionListActionsXML.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(exception.Message, EnumMessageType.Error));
                var messageBox = new WindowMessageBoxViewModel(exception);
                await _dialogManager.ShowDialogAsync(messageBox);
            }
        }

        /// <summary>
        /// Creates the file if needed, parses it into templates and publishes them through
        /// ActionsFromXML and ActionFromXML. Parse problems in single actions drop just that action
        /// without any message. A malformed document leads to a question, and any other exception
        /// leads to an error message and box.
        /// </summary>
        private async Task ReadFileActionListActionsXML()
        {
            Exception exception = null;
            // A missing file is first created from the built-in default content, so a fresh
            // install still gets a usable list of actions.
            if (File.Exists(_actionListActions) == false)
            {
                // When creating fails, the exception skips the parsing below and falls through to
                // the error report at the end.
                exception = CreateFileActionListActionsXML();
            }
            if (exception == null)
            {
                try
                {
                    var actionListActionsXML = new List<ActionListActionClass>();
                    var xmlDoc = new XmlDocument();
                    // XmlDocument.Load throws XmlException for text that is not well-formed XML,
                    // which the first catch handles. I/O and access errors reach the general
                    // catch.
                    xmlDoc.Load(_actionListActions);
                    var xmlDocElement = xmlDoc.DocumentElement;
                    if (xmlDocElement != null)
                    {
                        // Only direct child elements named "Action" are read. Other nodes under
                        // the root are ignored.
                        foreach (var xmlElementChildNode in xmlDocElement.ChildNodes.Cast<XmlNode>().Where(xmlNode => xmlNode.NodeType == XmlNodeType.Element && xmlNode.Name == "Action"))
                        {
                            // SelectSingleNode with a plain name finds the first direct child
                            // element of that name, so nested or repeated Description elements
                            // after the first are ignored.
                            var xmlNodeDescription = xmlElementChildNode.SelectSingleNode("Description");
                            if (xmlNodeDescription != null)
                            {
                                var description = xmlNodeDescription.InnerText;
                                // An action with an empty description is skipped.
                                if (description != null && description.Length > 0)
                                {
                                    // Both "CommandId" and "CommandID" element names are accepted.
                                    // The first spelling wins if both are present.
                                    xmlNodeDescription = xmlElementChildNode.SelectSingleNode("CommandId") ?? xmlElementChildNode.SelectSingleNode("CommandID");
                                    if (xmlNodeDescription != null)
                                    {
                                        // InnerText joins all text inside the element, so
                                        // surrounding white space counts toward the length test
                                        // below.
                                        var commandID = xmlNodeDescription.InnerText;
                                        // The command ID text must have at least three characters.
                                        // A one- or two-digit ID is skipped without any message.
                                        if (commandID != null && commandID.Length > 2)
                                        {
                                            // The command ID is parsed as hexadecimal into a
                                            // ushort. Text that is not hex, or that exceeds FFFF,
                                            // skips the action without any message.
                                            if (ushort.TryParse(commandID, NumberStyles.HexNumber, null, out var commandIDValue))
                                            {
                                                var ok = true;
                                                // The command ID is stored low byte first. For
                                                // example, "1234" parses as 0x1234 and yields the
                                                // bytes 0x34, 0x12, followed by the parameter bytes
                                                // in document order.
                                                var commandData = new List<byte>
                                                {
                                                    (byte)commandIDValue,
                                                    (byte)(commandIDValue >> 8)
                                                };
                                                // Each Parameter must be exactly one hex byte (00 to
                                                // FF). The first one that fails to parse stops the
                                                // loop, and the whole action is dropped rather than
                                                // added with a partial list.
                                                foreach (var xmlElement in xmlElementChildNode.ChildNodes.OfType<XmlElement>().Where(c => c.Name == "Parameter").TakeWhile(_ => ok))
                                                {
                                                    // HexNumber accepts one or two hex digits here, with
                                                    // optional surrounding white space. "A0" gives 0xA0,
                                                    // while "100" fails as too large and drops the
                                                    // action. With CommandId "1234" and Parameters "01"
                                                    // and "A0", CommandData becomes 34 12 01 A0.
                                                    if (byte.TryParse(xmlElement.InnerText, NumberStyles.HexNumber, null, out var number))
                                                    {
                                                        commandData.Add(number);
                                                    }
                                                    else
                                                    {
                                                        // TakeWhile reads ok again for each element, so
                                                        // setting it to false here ends the loop at the next
                                                        // Parameter.
                                                        ok = false;
                                                    }
                                                }
                                                if (ok)
                                                {
                                                    // Description and the complete byte array, command
                                                    // ID first, form one template. Parameter order in
                                                    // the file is the byte order sent to the reader.
                                                    actionListActionsXML.Add(new ActionListActionClass(description, commandData.ToArray()));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The list is replaced as a whole, and the first entry becomes the selection.
                    // If the file holds no valid actions, the selection is null and
                    // AddActionToActionList is disabled.
                    ActionsFromXML = actionListActionsXML;
                    // Setting ActionFromXML also raises CanAddActionToActionList. With an empty
                    // list this is null and adding is disabled.
                    ActionFromXML = actionListActionsXML.FirstOrDefault();
                }
                catch (XmlException)
                {
                    // A malformed file is not overwritten without asking. On Yes, the default
                    // content is written and the file is read again by recursion. On No, the
                    // previous ActionsFromXML stays in place and no error box is shown.
                    var messageBox = new WindowMessageBoxViewModel(global::ReaderStartV3.Properties.Resources.FileActionListActionsXMLCorrupted, global::ReaderStartV3.Properties.Resources.CreateFileActionListActionsXML, MessageBoxImage.Question, MessageBoxButton.YesNo);
                    // The question is shown while the outer call is still awaiting, so activation
                    // pauses until the user answers.
                    if (await _dialogManager.ShowDialogAsync(messageBox) == MessageBoxResult.Yes)
                    {
                        exception = CreateFileActionListActionsXML();
                        if (exception == null)
                        {
                            // The recursive call shows its own errors, so this call's exception
                            // stays null and nothing is reported twice.
                            await ReadFileActionListActionsXML();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any non-XML failure, such as a locked file, is kept and reported below.
                    // ActionsFromXML keeps its previous value.
                    exception = ex;
                }
            }
            // Shown only for errors of this call. Errors from the recursive read were already
            // shown inside it.
            if (exception != null)
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(exception.Message, EnumMessageType.Error));
                var messageBox = new WindowMessageBoxViewModel(exception);
                await _dialogManager.ShowDialogAsync(messageBox);
            }
        }

        /// <summary>
        /// Public entry for the view. It adds no IsBusy handling, so a reload does not mark the tab
        /// busy.
        /// </summary>
        public async void LoadFileActionListActionsXML()
        {
            await ReadFileActionListActionsXML();
        }

        #endregion

        #region GPIO

        /// <summary>
        /// Fetches the stored actions of one list from the reader and replaces ActionsDetail with
        /// them. A null list does nothing and keeps the current ActionsDetail. The new collection
        /// is filled before it is assigned, so the view sees one property change rather than one
        /// per item.
        /// </summary>
        private async Task GPIOGetActionListTask(GPIOActionListClass actionList)
        {
            if (actionList != null)
            {
                var actions = new BindableCollection<ActionListActionClass>();
                // The list number is narrowed to one byte for the call and for every status line.
                var taskResult = await ReaderFunctions.GPIOGetActionlistTask((byte)actionList.Value);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                {
                    if (taskResult.Timeout == false)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                        {
                            // Each action from the reader is wrapped in a new
                            // ActionListActionClass, so the entries are never the template objects
                            // from the XML file.
                            actions.AddRange(taskResult.ResultData.Actions.Select(c => new ActionListActionClass(c)));
                            GetActionListGlowState = GlowState.OK;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOGetActionList({(byte)actionList.Value}): {Properties.Resources.Successful}", EnumMessageType.Info));
                        }
                        else
                        {
                            GetActionListGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOGetActionList({(byte)actionList.Value}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        GetActionListGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOGetActionList({(byte)actionList.Value}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else
                {
                    GetActionListGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOGetActionList({(byte)actionList.Value}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                }
                // ActionsDetail is replaced even when the read fails, so a failed read shows an
                // empty list.
                ActionsDetail = actions;
            }
        }

        /// <summary>
        /// Sends the given entries as the new content of one list. A null list does nothing and
        /// leaves the glow state as it was.
        /// </summary>
        private async Task GPIOSetActionListTask(GPIOActionListClass actionList, IList<ActionListActionClass> actionListActions)
        {
            if (actionList != null)
            {
                // The array has one slot per action. An action without CommandData leaves its slot
                // null.
                var actionsData = new byte[actionListActions.Count][];
                for (var i = 0; i < actionListActions.Count; i++)
                {
                    var commandData = actionListActions[i].CommandData;
                    if (commandData != null)
                    {
                        actionsData[i] = commandData;
                    }
                }
                // The array is passed in ActionsDetail order, which becomes the order the reader
                // stores.
                var taskResult = await ReaderFunctions.GPIOSetActionlistTask((byte)actionList.Value, actionsData);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
                {
                    if (taskResult.Timeout == false)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                        {
                            // OK here replaces the Warning set by local edits, which marks the
                            // list as sent.
                            SetActionListGlowState = GlowState.OK;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOSetActionList({(byte)actionList.Value}): {Properties.Resources.Successful}", EnumMessageType.Info));
                        }
                        else
                        {
                            SetActionListGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOSetActionList({(byte)actionList.Value}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        SetActionListGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOSetActionList({(byte)actionList.Value}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else
                {
                    SetActionListGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOSetActionList({(byte)actionList.Value}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                }
            }
        }

        #endregion

        #region GPIO ACTIONS

        /// <summary>
        /// The on flag is not sent to the reader. It only chooses whether SetOutputOnGlowState or
        /// SetOutputOffGlowState records the outcome. To the reader, on and off differ only in the
        /// duration, and SetOutputOff always sends 0.
        /// </summary>
        private async Task GPIOSetOutputTask(bool on, byte ioCard, byte output, ushort duration)
        {
            var taskResult = await ReaderFunctions.GPIOSetOutputTask(ioCard, output, duration);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
            {
                if (taskResult.Timeout == false)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOSetOutput({ioCard}, {output}, {duration}): {Properties.Resources.Successful}", EnumMessageType.Info));
                        if (on)
                        {
                            SetOutputOnGlowState = GlowState.OK;
                        }
                        else
                        {
                            SetOutputOffGlowState = GlowState.OK;
                        }
                    }
                    else
                    {
                        // Only this flag adds the hint text. All other flags use the plain
                        // translated message, and all failures set the same Error glow.
                        if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_INVALID_IO_CONFIGURATION)
                        {
                            // A rejected write for an invalid IO configuration gets an extra hint
                            // asking whether the output's function is set to protocol access.
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOSetOutput({ioCard}, {output}, {duration}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)} ({Properties.Resources.IsTheFunctionSetToProtocolAccess})", EnumMessageType.Error));
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOSetOutput({ioCard}, {output}, {duration}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                        }
                        if (on)
                        {
                            SetOutputOnGlowState = GlowState.Error;
                        }
                        else
                        {
                            SetOutputOffGlowState = GlowState.Error;
                        }
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOSetOutput({ioCard}, {output}, {duration}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                    if (on)
                    {
                        SetOutputOnGlowState = GlowState.Error;
                    }
                    else
                    {
                        SetOutputOffGlowState = GlowState.Error;
                    }
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOSetOutput({ioCard}, {output}, {duration}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                if (on)
                {
                    SetOutputOnGlowState = GlowState.Error;
                }
                else
                {
                    SetOutputOffGlowState = GlowState.Error;
                }
            }
        }

        /// <summary>
        /// The reader call takes only a duration. As with outputs, on picks which glow is updated,
        /// and switching off is a call with duration 0.
        /// </summary>
        private async Task ActivateBuzzerTask(bool on, ushort duration)
        {
            var taskResult = await ReaderFunctions.ActivateBuzzerTask(duration);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
            {
                if (taskResult.Timeout == false)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"ActivateBuzzer({duration}): {Properties.Resources.Successful}", EnumMessageType.Info));
                        if (on)
                        {
                            SetOutputOnGlowState = GlowState.OK;
                        }
                        else
                        {
                            SetOutputOffGlowState = GlowState.OK;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"ActivateBuzzer({duration}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                        if (on)
                        {
                            SetOutputOnGlowState = GlowState.Error;
                        }
                        else
                        {
                            SetOutputOffGlowState = GlowState.Error;
                        }
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"ActivateBuzzer({duration}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                    if (on)
                    {
                        SetOutputOnGlowState = GlowState.Error;
                    }
                    else
                    {
                        SetOutputOffGlowState = GlowState.Error;
                    }
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"ActivateBuzzer({duration}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                if (on)
                {
                    SetOutputOnGlowState = GlowState.Error;
                }
                else
                {
                    SetOutputOffGlowState = GlowState.Error;
                }
            }
        }

        /// <summary>
        /// Links one input edge to one action list on the reader. The edge byte is also used here
        /// to pick the glow, so a new caller passing another non-zero edge value would update the
        /// rising glow.
        /// </summary>
        private async Task GPIOAssignInputToActionListTask(byte ioCard, byte input, byte edge, byte actionList)
        {
            var taskResult = await ReaderFunctions.GPIOAssignInputToActionlistTask(ioCard, input, edge, actionList);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
            {
                if (taskResult.Timeout == false)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOAssignInputToActionList({ioCard}, {input}, {edge}, {actionList}): {Properties.Resources.Successful}", EnumMessageType.Info));
                        // Any edge value other than 0 is treated as rising for the status glow.
                        // With the callers shown, only 0 and 255 are ever passed.
                        if (edge == 0) AssignToFallingEdgeGlowState = GlowState.OK;
                        else AssignToRisingEdgeGlowState = GlowState.OK;
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOAssignInputToActionList({ioCard}, {input}, {edge}, {actionList}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                        if (edge == 0) AssignToFallingEdgeGlowState = GlowState.Error;
                        else AssignToRisingEdgeGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOAssignInputToActionList({ioCard}, {input}, {edge}, {actionList}): {Properties.Resources.Timeout}", EnumMessageType.Error));
                    if (edge == 0) AssignToFallingEdgeGlowState = GlowState.Error;
                    else AssignToRisingEdgeGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOAssignInputToActionList({ioCard}, {input}, {edge}, {actionList}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                if (edge == 0) AssignToFallingEdgeGlowState = GlowState.Error;
                else AssignToRisingEdgeGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// Polls I/O card 0 and writes each level into the shared input and output objects. It
        /// returns true only when the error code, timeout and result flag checks all pass, and the
        /// callers turn that into their glow state.
        /// </summary>
        private async Task<bool> GPIOGetIODataTask()
        {
            var result = false;
            var taskResult = await ReaderFunctions.GPIOGetIODataTask(0);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RC_OK)
            {
                if (taskResult.Timeout == false)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.FLAG_OK)
                    {
                        // Inputs is read again on each pass through the loop, so the list the
                        // getter returns during the loop is the one that gets written.
                        if (GlobalReader.Inputs != null)
                        {
                            for (var i = 0; i < GlobalReader.Inputs.Count; i++)
                            {
                                // Bit i of DebouncedInputs belongs to the i-th entry of Inputs, in
                                // list order, not to the input's Number. For example, 0b0101 marks
                                // entries 0 and 2 high and entries 1 and 3 low. Entries at index
                                // 32 and above would reuse low bits, because 1 << i on an int
                                // shifts by i mod 32.
                                GlobalReader.Inputs[i].SignalHigh = (taskResult.ResultData.DebouncedInputs & (1 << i)) == (1 << i);
                            }
                        }
                        if (GlobalReader.Outputs != null)
                        {
                            for (var i = 0; i < GlobalReader.Outputs.Count; i++)
                            {
                                // Outputs are mapped the same way, using the physical output bits,
                                // so the list order of GlobalReader.Outputs must match the
                                // reader's bit order.
                                GlobalReader.Outputs[i].SignalHigh = (taskResult.ResultData.PhysicalOutputs & (1 << i)) == (1 << i);
                            }
                        }
                        // Success is returned only after both lists are updated, so a caller sees
                        // fresh levels once true comes back.
                        result = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOGetIOData(0): {Properties.Resources.Successful}", EnumMessageType.Info));
                    }
                    else
                    {
                        // On any failure, only the inputs are reset to the unknown state (null).
                        // The outputs keep the SignalHigh value from the last successful read.
                        GlobalReader.Inputs?.Apply(c => c.SignalHigh = null);
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOGetIOData(0): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    GlobalReader.Inputs?.Apply(c => c.SignalHigh = null);
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOGetIOData(0): {Properties.Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                GlobalReader.Inputs?.Apply(c => c.SignalHigh = null);
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GPIOGetIOData(0): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
            }
            return result;
        }

        #endregion

        /// <summary>
        /// The base activation runs first, then the action file, then the Outputs list, then the
        /// reader reads. IsBusy covers the whole sequence, including any dialog raised by the file
        /// read.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);

            IsBusy = true;

            // Any dialog about a missing or corrupt file is shown before the reader is queried.
            await ReadFileActionListActionsXML();

            // Outputs is rebuilt on every activation from the reader's current outputs, with the
            // buzzer always added last.
            Outputs.Clear();
            if (GlobalReader.Outputs != null)
            {
                // The reader's own output objects are added, not copies, so settings changed on
                // the selected output are changed on GlobalReader.Outputs too.
                Outputs.AddRange(GlobalReader.Outputs);
            }
            Outputs.Add(Buzzer);

            // Reader values are fetched only when a reader is connected. The action-file list is
            // loaded either way.
            if (GlobalReader.IsConnected)
            {
                // The configuration is read before the action list, and both use the same
                // sequential reader access.
                await GetIOConfigurationTask();

                await GPIOGetActionListTask(_actionList);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Stops polling when leaving the tab so that the loop does not keep querying the reader
        /// for a view that is not shown.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Deactivation does not wait for the polling loop, so a final poll may still finish
            // after the tab is left.
            await Cancel(false);
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// With waitForEnd, this method polls every 100 ms until the cyclic loop has cleared its
        /// busy flag. Without it, the method returns right after the flag is set.
        /// </summary>
        private async Task Cancel(bool waitForEnd)
        {
            // With no loop running, nothing is changed, so the cancel flag keeps its old value.
            if (_gpioGetIODataCyclicIsBusy)
            {
                GPIOGetIODataCyclicCancel = true;
                // The 100 ms wait yields to the dispatcher, so the loop can finish its poll and
                // clear the busy flag while this method waits.
                while (waitForEnd && _gpioGetIODataCyclicIsBusy)
                {
                    await Task.Delay(100);
                }
            }
        }

        /// <summary>
        /// Called on the UI thread because of SubscribeOnUIThread. Message types not listed here
        /// are ignored.
        /// </summary>
        public async Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            switch (caliburnMessage.MessageType)
            {
                // A new connection triggers no reads here. Values are loaded on the next
                // activation or through the tab's commands.
                case global::ReaderStartV3.Caliburn.EnumMessageType.ReaderConnected:
                    break;
                case global::ReaderStartV3.Caliburn.EnumMessageType.ReaderDisconnected:
                    // On disconnect, the method waits until polling has stopped before clearing
                    // the input states. Otherwise a poll still running could write values back.
                    await Cancel(true);
                    // Only inputs are reset to the unknown state. Outputs keep their last polled
                    // level, the same as after a failed poll.
                    GlobalReader.Inputs?.Apply(c =>
                    {
                        c.SignalHigh = null;
                    });
                    break;
                case global::ReaderStartV3.Caliburn.EnumMessageType.LoadFactoryDefaults:
                    // After a factory reset, the values are reloaded only if this tab is showing.
                    // Otherwise the next activation reloads them.
                    if (IsActive)
                    {
                        // Uses the same sequence as activation, but without reloading the XML file
                        // or rebuilding Outputs.
                        IsBusy = true;
                        await GetIOConfigurationTask();
                        await GPIOGetActionListTask(_actionList);
                        IsBusy = false;
                    }
                    break;
            }
        }

        #endregion
    }

    #endregion
}
