/*
 * Edits a list of trigger entries and shows a log, both held on the reader and moved with
 * ReaderFunctions.JalteviaAppTask using the GetConfig, SetConfig, GetLog and ClearLog commands.
 * The public actions set IsBusy, await the private *Task methods and then clear IsBusy. Saving and
 * clearing each end by reading back, so the view shows what the reader now holds. Add and Delete
 * change only the local list until SetConfig sends it. Config travels as XML: SetConfigTask writes
 * JalteviaAppConfiguration/Triggers/Trigger with five child values, and GetConfigTask parses the
 * same shape into TriggerClass objects. Each reader call publishes its outcome as a
 * StatusDataClass and sets the matching glow state to OK or Error.
 */
using static Glow.State;
using ReaderFunctionsClass;
using RRU4DotNet;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Caliburn.Micro;
using System.ComponentModel.Composition;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Globals;
using ReaderStartV3.Classes;

namespace ReaderStartV3.ViewModels.Apps.JalteviaApp
{
    /// <summary>
    /// With the NonShared creation policy, MEF builds a new instance for each import, so each view
    /// gets its own trigger list, log and glow states.
    /// </summary>
    [Export(typeof(JalteviaAppViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class JalteviaAppViewModel : AppClass
    {
        #region private member variables
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Starts empty so the view binds to a non-null collection before the first load.
        /// GetConfigTask replaces the whole collection rather than editing it in place.
        /// </summary>
        private BindableCollection<TriggerClass> _triggers = new BindableCollection<TriggerClass>();
        /// <summary>
        /// The selected trigger; null means nothing is selected, which is what CanDelete tests.
        /// </summary>
        private TriggerClass _trigger;
        private string _log;

        /// <summary>
        /// One glow field per user action. Each is set to OK or Error by that action's outcome and
        /// stays there until the action runs again.
        /// </summary>
        private GlowState _addGlowState;
        private GlowState _deleteGlowState;
        private GlowState _getConfigGlowState;
        private GlowState _setConfigGlowState;
        private GlowState _getLogGlowState;
        private GlowState _clearLogGlowState;
        #endregion

        #region public properties
        public BindableCollection<TriggerClass> Triggers
        {
            get
            {
                return _triggers;
            }
            set
            {
                // Set raises a change notification only when the reference differs, so the view
                // rebinds when GetConfigTask swaps in a new collection.
                Set(ref _triggers, value);
            }
        }

        public TriggerClass Trigger
        {
            get
            {
                return _trigger;
            }

            set
            {
                // Set returns true only on a real change. CanDelete is then announced again so
                // Caliburn's guard convention can enable or disable Delete.
                if (Set(ref _trigger, value))
                {
                    NotifyOfPropertyChange(nameof(CanDelete));
                }
            }
        }

        public string Log
        {
            get
            {
                return _log;
            }

            set
            {
                Set(ref _log, value);
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Declared async void so it can be bound as a view action; callers cannot await it, and
        /// IsBusy covers the whole reader round trip.
        /// </summary>
        public async void GetConfig()
        {
            IsBusy = true;
            await GetConfigTask();
            IsBusy = false;
        }

        public async void SetConfig()
        {
            IsBusy = true;
            await SetConfigTask();
            // The config is read back after writing, even when SetConfigTask reported an error, so
            // Triggers shows what the reader holds rather than what was sent.
            await GetConfigTask();
            IsBusy = false;
        }

        public void Add()
        {
            // A new trigger sets Input, Antenna and both outputs to 1, the lowest entry in the
            // 1..4 choice lists below, and InventoryTime to 0.
            var trigger = new TriggerClass() { Input = 1, Antenna = 1, InventoryTime = 0, Output1 = 1, Output2 = 1 };
            Triggers.Add(trigger);
            // Selecting the new row also makes CanDelete true through the Trigger setter.
            Trigger = trigger;
            AddGlowState = GlowState.OK;
        }

        /// <summary>
        /// Caliburn guard for Delete, matched by the Can prefix convention. It is evaluated again
        /// whenever the Trigger setter notifies.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                return (_trigger != null);
            }
        }

        public void Delete()
        {
            if (Trigger != null)
            {
                Triggers.Remove(Trigger);
                // Clearing the selection after removal makes CanDelete false again.
                Trigger = null;
                DeleteGlowState = GlowState.OK;
            }
        }

        public async void GetLog()
        {
            IsBusy = true;
            await GetLogTask().ConfigureAwait(false);
            IsBusy = false;
        }
        public async void ClearLog()
        {
            IsBusy = true;
            await ClearLogTask().ConfigureAwait(false);
            // The log is read again after clearing, so Log shows the reader's current log rather
            // than the old text.
            await GetLogTask().ConfigureAwait(false);
            IsBusy = false;
        }

        public GlowState AddGlowState
        {
            get
            {
                return _addGlowState;
            }
            set
            {
                Set(ref _addGlowState, value);
            }
        }

        public GlowState DeleteGlowState
        {
            get
            {
                return _deleteGlowState;
            }
            set
            {
                Set(ref _deleteGlowState, value);
            }
        }

        public GlowState GetConfigGlowState
        {
            get
            {
                return _getConfigGlowState;
            }
            set
            {
                Set(ref _getConfigGlowState, value);
            }
        }

        public GlowState SetConfigGlowState
        {
            get
            {
                return _setConfigGlowState;
            }
            set
            {
                Set(ref _setConfigGlowState, value);
            }
        }

        public GlowState GetLogGlowState
        {
            get
            {
                return _getLogGlowState;
            }
            set
            {
                Set(ref _getLogGlowState, value);
            }
        }

        public GlowState ClearLogGlowState
        {
            get
            {
                return _clearLogGlowState;
            }
            set
            {
                Set(ref _clearLogGlowState, value);
            }
        }
        #endregion

        /// <summary>
        /// The choices 1 to 4 as bytes for the view's pickers. Range and Select are lazy, so each
        /// enumeration rebuilds the sequence.
        /// </summary>
        public System.Collections.Generic.IEnumerable<byte> Inputs { get; } = System.Linq.Enumerable.Range(1, 4).Select(c => (byte)c);
        public System.Collections.Generic.IEnumerable<byte> Antennas { get; } = System.Linq.Enumerable.Range(1, 4).Select(c => (byte)c);
        public System.Collections.Generic.IEnumerable<byte> Outputs { get; } = System.Linq.Enumerable.Range(1, 4).Select(c => (byte)c);

        /// <summary>
        /// MEF calls this constructor and supplies the arguments when it builds the instance.
        /// </summary>
        [ImportingConstructor]
        public JalteviaAppViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager, ApplicationSettings applicationSettings) 
        {
            _eventAggregator = eventAggregator;
        }

        #region private methods
        /// <summary>
        /// Asks the reader for its config, parses it into a local list and, on every path, replaces
        /// Triggers with that list. Checks run in order: reader error code, timeout, result flag,
        /// then missing data. The first check that fails publishes an error and leaves the list
        /// empty. A parse exception keeps the triggers added before it.
        /// </summary>
        private async Task GetConfigTask()
        {
            var triggers = new System.Collections.Generic.List<TriggerClass>();
            // Nothing is sent with GetConfig; the config XML comes back as bytes in ResultData.
            ReaderFunctions.AppResultClass readerFunctionsResult = await ReaderFunctions.JalteviaAppTask(ReaderFunctions.EnumJalteviaApp.GetConfig, null, -1, -1).ConfigureAwait(false);
            if (readerFunctionsResult.ReaderErrorCode == tReaderErrorCode.RREC_Success)
            {
                if (!readerFunctionsResult.Timeout)
                {
                    if (readerFunctionsResult.ResultFlag == tResultFlag.OPERATION_SUCCESSFUL)
                    {
                        if (readerFunctionsResult.ResultData != null)
                        {
                            try
                            {
                                bool wrongParameter = false;

                                using (var memoryStream = new MemoryStream(readerFunctionsResult.ResultData))
                                {
                                    var xmlDocument = new XmlDocument();
                                    xmlDocument.Load(memoryStream);
                                    // Only the first Triggers element under the root is read. If
                                    // it is absent, the list stays empty, and because no bad field
                                    // was seen the load is still reported as successful.
                                    XmlNode triggersNode = xmlDocument.SelectSingleNode("JalteviaAppConfiguration/Triggers");
                                    if (triggersNode != null)
                                    {
                                        // Every child node of Triggers is read as a trigger,
                                        // without checking its name.
                                        foreach (XmlNode triggerNode in triggersNode)
                                        {
                                            var trigger = new TriggerClass();
                                            // A missing element gives null, and TryParse(null)
                                            // returns false; an out-of-range text such as "300"
                                            // for a byte fails the same way. The field then stays
                                            // 0, the flag is set, and the trigger is still added
                                            // below.
                                            if (byte.TryParse(triggerNode.SelectSingleNode("Input")?.InnerText, out byte input))
                                            {
                                                trigger.Input = input;
                                            }
                                            else
                                            {
                                                wrongParameter = true;
                                            }
                                            if (byte.TryParse(triggerNode.SelectSingleNode("Antenna")?.InnerText, out byte antenna))
                                            {
                                                trigger.Antenna = antenna;
                                            }
                                            else
                                            {
                                                wrongParameter = true;
                                            }
                                            // InventoryTime is parsed as a ushort, so it accepts 0
                                            // to 65535, unlike the byte fields.
                                            if (ushort.TryParse(triggerNode.SelectSingleNode("InventoryTime")?.InnerText, out ushort inventoryTime))
                                            {
                                                trigger.InventoryTime = inventoryTime;
                                            }
                                            else
                                            {
                                                wrongParameter = true;
                                            }
                                            if (byte.TryParse(triggerNode.SelectSingleNode("Output1")?.InnerText, out byte output1))
                                            {
                                                trigger.Output1 = output1;
                                            }
                                            else
                                            {
                                                wrongParameter = true;
                                            }
                                            if (byte.TryParse(triggerNode.SelectSingleNode("Output2")?.InnerText, out byte output2))
                                            {
                                                trigger.Output2 = output2;
                                            }
                                            else
                                            {
                                                wrongParameter = true;
                                            }
                                            triggers.Add(trigger);
                                        }
                                    }

                                    // One bad field in any trigger turns the whole load into an
                                    // error, but all the parsed triggers are still shown.
                                    if (wrongParameter)
                                    {
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetConfig: " + Properties.Resources.WrongParameters, EnumMessageType.Error)).ConfigureAwait(false);
                                        GetConfigGlowState = GlowState.Error;
                                    }
                                    else
                                    {
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetConfig: " + Properties.Resources.Successful, EnumMessageType.Info)).ConfigureAwait(false);
                                        GetConfigGlowState = GlowState.OK;
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetConfig: " + ex.Message, EnumMessageType.Error)).ConfigureAwait(false);
                                GetConfigGlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetConfig: " + Properties.Resources.NoData, EnumMessageType.Error)).ConfigureAwait(false);
                            GetConfigGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        // Helper translates the result flag or reader error code into message
                        // text. Each status line is prefixed with Name and the command.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetConfig: " + Helper.TranslateResultFlag.Translate(readerFunctionsResult.ResultFlag), EnumMessageType.Error)).ConfigureAwait(false);
                        GetConfigGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetConfig: " + Properties.Resources.Timeout, EnumMessageType.Error)).ConfigureAwait(false);
                    GetConfigGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetConfig: " + Helper.TranslateReaderErrorCode.Translate(readerFunctionsResult.ReaderErrorCode), EnumMessageType.Error)).ConfigureAwait(false);
                GetConfigGlowState = GlowState.Error;
            }
            // Runs on every path, so any failure before parsing empties the list shown in the
            // view.
            Triggers = new BindableCollection<TriggerClass>(triggers);
        }

        /// <summary>
        /// Serialises the current triggers into the XML shape GetConfigTask reads and sends it with
        /// SetConfig. An empty list sends a Triggers element with no children. The outcome checks
        /// follow the same order as in GetConfigTask.
        /// </summary>
        private async Task SetConfigTask()
        {
            byte[] parameter;
            using (var memoryStream = new MemoryStream())
            {
                // The writer is flushed and disposed before ToArray, so the bytes sent include
                // every closing tag.
                using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, App.XmlWriterSettingsReader))
                {
                    await xmlWriter.WriteStartElementAsync(null, "JalteviaAppConfiguration", null);

                    await xmlWriter.WriteStartElementAsync(null, "Triggers", null);
                    // Reads the backing field, the same collection the Triggers property returns.
                    foreach (var trigger in _triggers)
                    {
                        await xmlWriter.WriteStartElementAsync(null, "Trigger", null);
                        await xmlWriter.WriteElementStringAsync(null, "Input", null, trigger.Input.ToString());
                        await xmlWriter.WriteElementStringAsync(null, "Antenna", null, trigger.Antenna.ToString());
                        await xmlWriter.WriteElementStringAsync(null, "InventoryTime", null, trigger.InventoryTime.ToString());
                        await xmlWriter.WriteElementStringAsync(null, "Output1", null, trigger.Output1.ToString());
                        await xmlWriter.WriteElementStringAsync(null, "Output2", null, trigger.Output2.ToString());
                        await xmlWriter.WriteEndElementAsync();
                    }
                    // The first end call closes Triggers and the second closes the
                    // JalteviaAppConfiguration root. Their order must match the start calls above.
                    await xmlWriter.WriteEndElementAsync();

                    await xmlWriter.WriteEndElementAsync();

                    await xmlWriter.FlushAsync();
                }
                await memoryStream.FlushAsync();
                parameter = memoryStream.ToArray();
            }
            ReaderFunctions.AppResultClass readerFunctionsResult = await ReaderFunctions.JalteviaAppTask(ReaderFunctions.EnumJalteviaApp.SetConfig, parameter, -1, -1);
            if (readerFunctionsResult.ReaderErrorCode == tReaderErrorCode.RREC_Success)
            {
                if (!readerFunctionsResult.Timeout)
                {
                    if (readerFunctionsResult.ResultFlag == tResultFlag.OPERATION_SUCCESSFUL)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": SetConfig: " + Properties.Resources.Successful, EnumMessageType.Info));
                        SetConfigGlowState = GlowState.OK;
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": SetConfig: " + Helper.TranslateResultFlag.Translate(readerFunctionsResult.ResultFlag), EnumMessageType.Error));
                        SetConfigGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": SetConfig: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    SetConfigGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": SetConfig: " + Helper.TranslateReaderErrorCode.Translate(readerFunctionsResult.ReaderErrorCode), EnumMessageType.Error));
                SetConfigGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// Fetches the log text. On success Log is replaced; on any failure Log keeps its previous
        /// text and only the glow state and status message change.
        /// </summary>
        private async Task GetLogTask()
        {
            ReaderFunctions.AppResultClass readerFunctionsResult = await ReaderFunctions.JalteviaAppTask(ReaderFunctions.EnumJalteviaApp.GetLog, null, -1, -1).ConfigureAwait(false);
            if (readerFunctionsResult.ReaderErrorCode == tReaderErrorCode.RREC_Success)
            {
                if (!readerFunctionsResult.Timeout)
                {
                    if (readerFunctionsResult.ResultFlag == tResultFlag.OPERATION_SUCCESSFUL)
                    {
                        if (readerFunctionsResult.ResultData != null)
                        {
                            try
                            {
                                // Encoding.ASCII turns bytes above 0x7F into '?', so non-ASCII log
                                // content appears as question marks.
                                Log = System.Text.Encoding.ASCII.GetString(readerFunctionsResult.ResultData);
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetLog: " + Properties.Resources.Successful, EnumMessageType.Info)).ConfigureAwait(false);
                                GetLogGlowState = GlowState.OK;
                            }
                            catch (System.Exception ex)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetLog: " + ex.Message, EnumMessageType.Error)).ConfigureAwait(false);
                                GetLogGlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetLog: " + Properties.Resources.NoData, EnumMessageType.Error)).ConfigureAwait(false);
                            GetLogGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetLog: " + Helper.TranslateResultFlag.Translate(readerFunctionsResult.ResultFlag), EnumMessageType.Error)).ConfigureAwait(false);
                        GetLogGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetLog: " + Properties.Resources.Timeout, EnumMessageType.Error)).ConfigureAwait(false);
                    GetLogGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": GetLog: " + Helper.TranslateReaderErrorCode.Translate(readerFunctionsResult.ReaderErrorCode), EnumMessageType.Error)).ConfigureAwait(false);
                GetLogGlowState = GlowState.Error;
            }
        }
        /// <summary>
        /// Sends ClearLog with no data. It does not change Log itself; the ClearLog action reads
        /// the log again afterwards.
        /// </summary>
        private async Task ClearLogTask()
        {
            ReaderFunctions.AppResultClass readerFunctionsResult = await ReaderFunctions.JalteviaAppTask(ReaderFunctions.EnumJalteviaApp.ClearLog, null, -1, -1).ConfigureAwait(false);
            if (readerFunctionsResult.ReaderErrorCode == tReaderErrorCode.RREC_Success)
            {
                if (!readerFunctionsResult.Timeout)
                {
                    if (readerFunctionsResult.ResultFlag == tResultFlag.OPERATION_SUCCESSFUL)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": ClearLog: " + Properties.Resources.Successful, EnumMessageType.Info)).ConfigureAwait(false);
                        ClearLogGlowState = GlowState.OK;
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": ClearLog: " + Helper.TranslateResultFlag.Translate(readerFunctionsResult.ResultFlag), EnumMessageType.Error)).ConfigureAwait(false);
                        ClearLogGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": ClearLog: " + Properties.Resources.Timeout, EnumMessageType.Error)).ConfigureAwait(false);
                    ClearLogGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + @": ClearLog: " + Helper.TranslateReaderErrorCode.Translate(readerFunctionsResult.ReaderErrorCode), EnumMessageType.Error)).ConfigureAwait(false);
                ClearLogGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// First load after start: config, then log, with IsBusy set around both reads. The base
        /// start logic runs only after they finish.
        /// </summary>
        public override async Task DoAfterStart()
        {
            IsBusy = true;
            await GetConfigTask();
            await GetLogTask();
            IsBusy = false;
            await base.DoAfterStart();
        }

        public override async Task DoOnActivate()
        {
            // Reloads config and log only when IsAlive is true; otherwise activation does nothing
            // here.
            if (IsAlive == true)
            {
                IsBusy = true;
                await GetConfigTask();
                await GetLogTask();
                IsBusy = false;
            }
        }
        #endregion

        #region internal classes
        /// <summary>
        /// One trigger row whose properties map one-to-one to the Trigger child elements. Nothing
        /// here limits values to the 1..4 choices, and GetConfigTask accepts any byte.
        /// </summary>
        internal class TriggerClass
        {
            public byte Input { get; set; }
            public byte Antenna { get; set; }
            public ushort InventoryTime { get; set; }
            public byte Output1 { get; set; }
            public byte Output2 { get; set; }
        }
        #endregion

        /// <summary>
        /// Element names of the config XML. They match the literals that GetConfigTask reads and
        /// SetConfigTask writes.
        /// </summary>
        internal class Strings
        {
            #region TriggerConfiguration
            public const string JalteviaAppConfiguration = "JalteviaAppConfiguration";
            public const string Triggers = "Triggers";
            public const string Trigger = "Trigger";
            public const string Input = "Input";
            public const string Antenna = "Antenna";
            public const string InventoryTime = "InventoryTime";
            public const string Output1 = "Output1";
            public const string Output2 = "Output2";
            #endregion
        }
    }
}
