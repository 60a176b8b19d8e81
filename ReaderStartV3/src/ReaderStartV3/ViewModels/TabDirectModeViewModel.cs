/*
 * Drives an RFID reader in direct mode from a single tab: one-shot commands set the frequency,
 * antenna and carrier, and measure noise, power, VSWR, isolation and temperature, and several
 * reading modes fill bound tag lists. Every reader call goes through the static ReaderFunctions
 * tasks and is judged in three steps: reader error code, then timeout, then result flag. Each mode
 * keeps a busy flag and a cancel flag; the Can guards read these flags and the carrier state so
 * that only one mode uses the reader at a time, and each loop polls its cancel field between
 * passes. The continuous OBU mode splits into a reader task that fills a concurrent queue and an
 * analyze task that drains it into the list. Activation switches the reader to direct mode and
 * loads its ports, standard and profile; deactivation flags running loops to stop, switches the
 * carrier off and returns the reader to basic mode.
 */
using Caliburn.Micro;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using RRU4DotNet;
using static Glow.State;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using static ReaderFunctionsClass.ReaderFunctions;
using static RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
	/// <summary>
	/// MEF exports the class under its base type, so the shell finds it together with the other tab
	/// view models and this contract must stay TabViewModelClass for it to be picked up.
	/// </summary>
	[Export(typeof(TabViewModelClass))]
	class TabDirectModeViewModel : TabViewModelClass,
		IHandle<CaliburnMessageClass>
	{
		#region Constructors
		/// <summary>
		/// MEF calls this constructor with the shared aggregator, settings and reader, so the same
		/// instances reach every tab that imports them.
		/// </summary>
		[ImportingConstructor]
		public TabDirectModeViewModel(IEventAggregator eventAggregator, ApplicationSettings applicationSettings, IGlobalReader globalReader)
		{
			_eventAggregator = eventAggregator;
			// Subscribing on the UI thread makes HandleAsync run there, so the disconnect and
			// password handlers can set bound properties directly.
			_eventAggregator.SubscribeOnUIThread(this);
			_applicationSettings = applicationSettings;
			GlobalReader = globalReader;
			// The source flattens the frequencies of every communication standard into one
			// sequence; the group description below splits that sequence by GroupAsString in the
			// bound view.
			_frequenciesCollectionViewSource = new CollectionViewSource { Source = CommunicationStandardClass.CommunicationStandardsWithFrequencies.SelectMany(c => c.Frequencies) };
			_frequenciesCollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription("GroupAsString"));
			// Each tag collection gets its own view source, and the three views exposed below wrap
			// these sources, so adding to or clearing a collection shows in the matching list
			// without rebinding.
			_readTagsCollectionViewSource = new CollectionViewSource { Source = _readTags };
			_readTagsAutoCollectionViewSource = new CollectionViewSource { Source = _readTagsAuto };
			_authenticateOBUAutoCollectionViewSource = new CollectionViewSource { Source = _authenticateOBUAuto };
			// With no antenna chosen, CanSetAntenna is false until OnActivateAsync loads the ports
			// and selects the first one.
			_antennaPort = null;
			// Visibility is decided once here from the development flag; the password message can
			// switch the tab on later through the same method.
			UpdateShowTab();
		}

		/// <summary>
		/// Read for IsConnected before any reader work on activation and deactivation, and for the
		/// list of communication standards.
		/// </summary>
		public IGlobalReader GlobalReader { get; }
		#endregion

		#region Properties
		public override string DisplayName => Properties.Resources.DirectMode;
		public override string Abbreviation => Properties.Resources.AbbreviationDirectMode;

		/// <summary>
		/// The one-shot commands set this around their awaited task; the reading loops use their
		/// own busy flags instead.
		/// </summary>
		public override bool IsBusy
		{
			get => _isBusy;
			set => Set(ref _isBusy, value);
		}

		public override bool ShowTab
		{
			get => _showTab;
			set => Set(ref _showTab, value);
		}

		public double FrequencySlider
		{
			get => _frequencySlider;
			set
			{
				// The double from the slider is cut to an int before it is stored, so 12.7 is
				// stored as 12 and only whole steps count as a change.
				if (Set(ref _frequencySlider, (int)value))
				{
					// The lookup may find no frequency with this value, and then Frequency becomes
					// null. The Frequency setter ignores null, so the two setters do not call each
					// other back and forth.
					Frequency = CommunicationStandardClass.CommunicationStandardsWithFrequencies.SelectMany(c => c.Frequencies).FirstOrDefault(c => c.DMValue == _frequencySlider);
					// FrequencyTextBlock has no field of its own and is computed from
					// _frequencySlider, so it must be announced by hand whenever the slider value
					// changes.
					NotifyOfPropertyChange("FrequencyTextBlock");
				}
			}
		}

		/// <summary>
		/// Slider values above 3000 are in the second band: 3001 maps to 902000 and 3050 to 951000
		/// (3050 - 3001 + 902000). Values up to 3000 are offset from 865000, so 700 maps to 865700.
		/// SetFrequencyTask uses the same mapping and must be kept in step with it.
		/// </summary>
		public int FrequencyTextBlock => _frequencySlider > 3000 ? _frequencySlider - 3001 + 902000 : _frequencySlider + 865000;

		public System.ComponentModel.ICollectionView FrequenciesView => _frequenciesCollectionViewSource.View;

		public FrequencyClass Frequency
		{
			get => _frequency;
			set
			{
				// The slider is written only for a non-null frequency. Once the values match, Set
				// on the slider reports no change, which ends the round trip between the two
				// properties.
				if (Set(ref _frequency, value) && _frequency != null)
					FrequencySlider = _frequency.DMValue;
			}
		}

		/// <summary>
		/// Filled on activation from the reader's antenna port mask; it stays empty when the reader
		/// is not connected or the port query fails.
		/// </summary>
		public List<AntennaPortClass> AntennaPorts
		{
			get => _antennaPorts;
			set => Set(ref _antennaPorts, value);
		}

		public AntennaPortClass AntennaPort
		{
			get => _antennaPort;
			set
			{
				if (Set(ref _antennaPort, value))
				{
					// CanSetAntenna reads _antennaPort, so choosing or clearing a port must
					// refresh the guard or the button keeps its old enabled state.
					NotifyOfPropertyChange("CanSetAntenna");
				}
			}
		}

		/// <summary>
		/// Set true only after the reader confirms carrier-on, and false after a confirmed
		/// carrier-off, a successful return to basic mode, or a disconnect message.
		/// </summary>
		public bool CarrierOn
		{
			get => _carrierOn;
			set
			{
				// The carrier state decides which commands are enabled. Frequency, antenna and
				// manual reading need it in one state, the auto modes in the other, so every guard
				// that depends on it is refreshed here.
				if (Set(ref _carrierOn, value))
				{
					NotifyOfPropertyChange("CanSetFrequency");
					NotifyOfPropertyChange("CanSetAntenna");
					NotifyOfPropertyChange("CanSetCarrierOn");
					NotifyOfPropertyChange("CanSetCarrierOff");
					NotifyOfPropertyChange("CanStartTagReading");
					NotifyOfPropertyChange("CanStartBulkTagReading");
					NotifyOfPropertyChange("CanStartTagReadingAuto");
					NotifyOfPropertyChange("CanStartAuthenticateOBUAuto");
				}
			}
		}

		/// <summary>
		/// Manual and bulk reading share this flag and its cancel flag, so the Stop command ends
		/// either one; while it is true every other start command is disabled.
		/// </summary>
		public bool TagReadingIsBusy
		{
			get => _tagReadingIsBusy;
			set
			{
				// Every start guard reads this flag, so all of them are refreshed; without this
				// the buttons would not lock when a manual run starts or unlock when it ends.
				if (Set(ref _tagReadingIsBusy, value))
				{
					NotifyOfPropertyChange("CanStartTagReading");
					NotifyOfPropertyChange("CanStopTagReading");
					NotifyOfPropertyChange("CanStartBulkTagReading");
					NotifyOfPropertyChange("CanStartTagReadingAuto");
					NotifyOfPropertyChange("CanStartAuthenticateOBUAuto");
				}
			}
		}

		/// <summary>
		/// The reading loops also write the field directly on reader errors, which skips this
		/// setter and its notification.
		/// </summary>
		public bool TagReadingIsCancelled
		{
			get => _tagReadingIsCancelled;
			set
			{
				if (Set(ref _tagReadingIsCancelled, value))
				{
					NotifyOfPropertyChange("CanStopTagReading");
				}
			}
		}

		/// <summary>
		/// The continuous and single auto commands both set this flag, so each blocks the other and
		/// the manual modes while a pass runs.
		/// </summary>
		public bool TagReadingAutoIsBusy
		{
			get => _tagReadingAutoIsBusy;
			set
			{
				if (Set(ref _tagReadingAutoIsBusy, value))
				{
					NotifyOfPropertyChange("CanStartTagReading");
					NotifyOfPropertyChange("CanStartBulkTagReading");
					NotifyOfPropertyChange("CanStartTagReadingAuto");
					NotifyOfPropertyChange("CanSingleTagReadingAuto");
					NotifyOfPropertyChange("CanStopTagReadingAuto");
				}
			}
		}

		public bool TagReadingAutoIsCancelled
		{
			get => _tagReadingAutoIsCancelled;
			set
			{
				if (Set(ref _tagReadingAutoIsCancelled, value))
				{
					NotifyOfPropertyChange("CanStopTagReadingAuto");
				}
			}
		}

		/// <summary>
		/// Set by both the continuous and the single OBU command; when it changes, the start guards
		/// of the other modes are refreshed too.
		/// </summary>
		public bool AuthenticateOBUAutoIsBusy
		{
			get => _authenticateOBUAutoIsBusy;
			set
			{
				if (Set(ref _authenticateOBUAutoIsBusy, value))
				{
					NotifyOfPropertyChange("CanStartTagReading");
					NotifyOfPropertyChange("CanStartBulkTagReading");
					NotifyOfPropertyChange("CanStartTagReadingAuto");
					NotifyOfPropertyChange("CanStartAuthenticateOBUAuto");
					NotifyOfPropertyChange("CanSingleAuthenticateOBUAuto");
					NotifyOfPropertyChange("CanStopAuthenticateOBUAuto");
				}
			}
		}

		/// <summary>
		/// The OBU loops poll the field behind this property between reader calls, so a stop takes
		/// effect only after the call in progress returns.
		/// </summary>
		public bool AuthenticateOBUAutoIsCancelled
		{
			get => _authenticateOBUAutoIsCancelled;
			set 
			{
				if (Set(ref _authenticateOBUAutoIsCancelled, value))
				{
					NotifyOfPropertyChange("CanStopAuthenticateOBUAuto");
				}
			}
		}

		/// <summary>
		/// All measurement commands write their result here, so the field shows only the most
		/// recent measurement; each new value sets its glow state to SingleHint.
		/// </summary>
		public string MeasurementValue
		{
			get => _measurementValue;
			set
			{
				if (Set(ref _measurementValue, value))
				{
					MeasurementValueGlowState = GlowState.SingleHint;
				}
			}
		}

		/// <summary>
		/// This flag is both the busy state and the stop signal of the noise loop: clearing it
		/// while the loop runs ends the loop after its current measurement.
		/// </summary>
		public bool MeasureNoiseValueLoopIsBusy
		{
			get => _measureNoiseValueLoopIsBusy;
			set => Set(ref _measureNoiseValueLoopIsBusy, value);
		}

		public CommunicationStandardClass CommunicationStandard
		{
			get => _communicationStandard;
			set => Set(ref _communicationStandard, value);
		}

		public string CommunicationProfile
		{
			get => _communicationProfile;
			set => Set(ref _communicationProfile, value);
		}

		/// <summary>
		/// Holds the TX power read after carrier-on, or the placeholder text while the carrier is
		/// off; each change sets its glow state to SingleHint.
		/// </summary>
		public string PowerAntennaPort
		{
			get => _powerAntennaPort;
			set
			{
				if (Set(ref _powerAntennaPort, value))
				{
					PowerAntennaPortGlowState = GlowState.SingleHint;
				}
			}
		}
		/// <summary>
		/// The placeholder is restored after a confirmed carrier-off, after a successful switch to
		/// basic mode and on a disconnect message.
		/// </summary>
		private string _powerAntennaPort = Properties.Resources.AvailableAfterCarrierOn;

		/// <summary>
		/// Manual and bulk reading both update this list, so rows from one mode stay and keep
		/// counting cycles when the other mode runs.
		/// </summary>
		public System.ComponentModel.ICollectionView ReadTagsView => _readTagsCollectionViewSource.View;
		private readonly BindableCollection<TagClass> _readTags = new BindableCollection<TagClass>();

		/// <summary>
		/// Filled only by CarrierOnReadCarrierOffTask, which both auto commands use.
		/// </summary>
		public System.ComponentModel.ICollectionView ReadTagsAutoView => _readTagsAutoCollectionViewSource.View;
		private readonly BindableCollection<TagClass> _readTagsAuto = new BindableCollection<TagClass>();

		/// <summary>
		/// Filled by the analyze task in continuous mode and by AuthenticateOBUTask in single mode;
		/// these are the only two lists that also record a tag's frequency.
		/// </summary>
		public System.ComponentModel.ICollectionView AuthenticateOBUAutoView => _authenticateOBUAutoCollectionViewSource.View;
		private readonly BindableCollection<TagClass> _authenticateOBUAuto = new BindableCollection<TagClass>();

		/// <summary>
		/// Read again on every bulk cycle, so a change while bulk reading runs takes effect on the
		/// next call to the reader.
		/// </summary>
		public ushort? BulkReadingFor
		{
			get => _bulkReadingFor;
			// A null entry from the text box is stored as 0, not null.
			set => Set(ref _bulkReadingFor, value.GetValueOrDefault());
		}

		/// <summary>
		/// Each command sets its own glow state to OK or Error after it runs, and the start
		/// commands of the reading modes set OK as soon as they start.
		/// </summary>
		public GlowState SetFrequencyGlowState
		{
			get => _setFrequencyGlowState;
			set => Set(ref _setFrequencyGlowState, value);
		}

		public GlowState SetAntennaGlowState
		{
			get => _setAntennaGlowState;
			set => Set(ref _setAntennaGlowState, value);
		}

		public GlowState CarrierOnGlowState
		{
			get => _carrierOnGlowState;
			set => Set(ref _carrierOnGlowState, value);
		}

		public GlowState CarrierOffGlowState
		{
			get => _carrierOffGlowState;
			set => Set(ref _carrierOffGlowState, value);
		}

		public GlowState MeasureRxPowerGlowState
		{
			get => _measureRxPowerGlowState;
			set => Set(ref _measureRxPowerGlowState, value);
		}

		public GlowState MeasureTxPowerGlowState
		{
			get => _measureTxPowerGlowState;
			set => Set(ref _measureTxPowerGlowState, value);
		}

		public GlowState MeasureTemperatureGlowState
		{
			get => _measureTemperatureGlowState;
			set => Set(ref _measureTemperatureGlowState, value);
		}

		public GlowState MeasureNoiseValueGlowState
		{
			get => _measureNoiseValueGlowState;
			set => Set(ref _measureNoiseValueGlowState, value);
		}

		public GlowState MeasureNoiseValueLoopGlowState
		{
			get => _measureNoiseValueLoopGlowState;
			set => Set(ref _measureNoiseValueLoopGlowState, value);
		}

		public GlowState MeasureVSWRGlowState
		{
			get => _measureVSWRGlowState;
			set => Set(ref _measureVSWRGlowState, value);
		}

		public GlowState MeasureIsolationGlowState
		{
			get => _measureIsolationGlowState;
			set => Set(ref _measureIsolationGlowState, value);
		}

		public GlowState MeasureIsolation2GlowState
		{
			get => _measureIsolation2GlowState;
			set => Set(ref _measureIsolation2GlowState, value);
		}

		public GlowState PowerAntennaPortGlowState
		{
			get => _powerAntennaPortGlowState;
			set => Set(ref _powerAntennaPortGlowState, value);
		}

		public GlowState MeasurementValueGlowState
		{
			get => _measurementValueGlowState;
			set => Set(ref _measurementValueGlowState, value);
		}

		public GlowState StartTagReadingGlowState
		{
			get => _startTagReadingGlowState;
			set => Set(ref _startTagReadingGlowState, value);
		}

		public GlowState StopTagReadingGlowState
		{
			get => _stopTagReadingGlowState;
			set => Set(ref _stopTagReadingGlowState, value);
		}

		public GlowState ClearTagReadingGlowState
		{
			get => _clearTagReadingGlowState;
			set => Set(ref _clearTagReadingGlowState, value);
		}

		public GlowState StartBulkTagReadingGlowState
		{
			get => _startBulkTagReadingGlowState;
			set => Set(ref _startBulkTagReadingGlowState, value);
		}

		public GlowState StartTagReadingAutoGlowState
		{
			get => _startTagReadingAutoGlowState;
			set => Set(ref _startTagReadingAutoGlowState, value);
		}

		public GlowState SingleTagReadingAutoGlowState
		{
			get => _singleTagReadingAutoGlowState;
			set => Set(ref _singleTagReadingAutoGlowState, value);
		}

		public GlowState StopTagReadingAutoGlowState
		{
			get => _stopTagReadingAutoGlowState;
			set => Set(ref _stopTagReadingAutoGlowState, value);
		}

		public GlowState ClearTagReadingAutoGlowState
		{
			get => _clearTagReadingAutoGlowState;
			set => Set(ref _clearTagReadingAutoGlowState, value);
		}

		public GlowState StartAuthenticateOBUAutoGlowState
		{
			get => _startAuthenticateOBUAutoGlowState;
			set => Set(ref _startAuthenticateOBUAutoGlowState, value);
		}

		public GlowState SingleAuthenticateOBUAutoGlowState
		{
			get => _singleAuthenticateOBUAutoGlowState;
			set => Set(ref _singleAuthenticateOBUAutoGlowState, value);
		}

		public GlowState StopAuthenticateOBUAutoGlowState
		{
			get => _stopAuthenticateOBUAutoGlowState;
			set => Set(ref _stopAuthenticateOBUAutoGlowState, value);
		}

		public GlowState ClearAuthenticateOBUAutoGlowState
		{
			get => _clearAuthenticateOBUAutoGlowState;
			set => Set(ref _clearAuthenticateOBUAutoGlowState, value);
		}
		#endregion

		#region Buttons

		/// <summary>
		/// Caliburn.Micro pairs each action method with the Can property of the same name as its
		/// guard. Frequency and antenna may only be changed while the carrier is off.
		/// </summary>
		public bool CanSetFrequency => !_carrierOn;
		/// <summary>
		/// IsBusy stays true for the whole reader call and is cleared once the task has returned,
		/// whatever its result.
		/// </summary>
		public async void SetFrequency()
		{
			IsBusy = true;
			await SetFrequencyTask();
			IsBusy = false;
		}

		/// <summary>
		/// Both a chosen port and a switched-off carrier are needed; CarrierOn and AntennaPort each
		/// refresh this guard.
		/// </summary>
		public bool CanSetAntenna => _antennaPort != null && !_carrierOn;
		public async void SetAntenna()
		{
			// The null check repeats the guard, so the action does nothing if it is invoked while
			// no port is selected.
			if (_antennaPort != null)
			{
				IsBusy = true;
				// The port number of the chosen entry is cast to a byte for the reader call.
				await SetAntennaTask((byte)_antennaPort.Port);
				IsBusy = false;
			}
		}

		/// <summary>
		/// Carrier-on and carrier-off have opposite guards, so exactly one of the two buttons is
		/// enabled at any time.
		/// </summary>
		public bool CanSetCarrierOn => !_carrierOn;
		public async void SetCarrierOn()
		{
			IsBusy = true;
			await SetCarrierOnTask();
			IsBusy = false;
		}

		public bool CanSetCarrierOff => _carrierOn;
		public async void SetCarrierOff()
		{
			IsBusy = true;
			await SetCarrierOffTask();
			IsBusy = false;
		}

		/// <summary>
		/// Passing false makes MeasureNoiseValueTask set the glow state of the single-measurement
		/// button rather than that of the loop.
		/// </summary>
		public async void MeasureNoiseValue()
		{
			IsBusy = true;
			await MeasureNoiseValueTask(false);
			IsBusy = false;
		}

		/// <summary>
		/// This command toggles the loop on and off. It sets no IsBusy and has no Can guard of its
		/// own, so the other commands stay usable while it runs.
		/// </summary>
		public async void MeasureNoiseValueLoop()
		{
			// Pressing the command again while the loop runs only clears the flag. The running
			// loop sees the flag after its current measurement and then stops.
			if (MeasureNoiseValueLoopIsBusy)
			{
				MeasureNoiseValueLoopIsBusy = false;
			}
			else
			{
				MeasureNoiseValueLoopIsBusy = true;
				bool ok;
				// A do-while loop always runs at least one measurement. The loop ends when the
				// flag is cleared or a measurement fails; for example, a timeout on the third pass
				// returns false and ends it there.
				do
				{
					ok = await MeasureNoiseValueTask(true);
				} while (MeasureNoiseValueLoopIsBusy && ok);
				// Clearing the flag here also covers the failure exit, so the next press starts a
				// new loop instead of only clearing the flag.
				MeasureNoiseValueLoopIsBusy = false;
			}
		}

		/// <summary>
		/// Besides showing the result, the TX measurement also updates the antenna-port power
		/// field.
		/// </summary>
		public async void MeasureTxPower()
		{
			IsBusy = true;
			await MeasureTxPowerTask();
			IsBusy = false;
		}

		public async void MeasureRxPower()
		{
			IsBusy = true;
			await MeasureRxPowerTask();
			IsBusy = false;
		}

		public async void MeasureVSWR()
		{
			IsBusy = true;
			await MeasureVSWRTask();
			IsBusy = false;
		}

		/// <summary>
		/// Isolation is worked out from two separate reader measurements made one after the other,
		/// TX first.
		/// </summary>
		public async void MeasureIsolation()
		{
			IsBusy = true;
			await MeasureIsolationTask();
			IsBusy = false;
		}

		/// <summary>
		/// Like MeasureIsolation, but the second value comes from a custom reader command instead
		/// of an RX power measurement.
		/// </summary>
		public async void MeasureIsolation2()
		{
			IsBusy = true;
			await MeasureIsolation2Task();
			IsBusy = false;
		}

		public async void MeasureTemperature()
		{
			IsBusy = true;
			await MeasureTemperatureTask();
			IsBusy = false;
		}

		/// <summary>
		/// Manual readings need the carrier on and no other reading mode running, because all modes
		/// share one reader.
		/// </summary>
		public bool CanStartTagReading => _carrierOn && !_tagReadingIsBusy && !_tagReadingAutoIsBusy && !_authenticateOBUAutoIsBusy;
		/// <summary>
		/// The busy flag is set before the cancel flag is cleared. Together the two changes enable
		/// Stop, because CanStopTagReading needs both a running mode and no pending cancel.
		/// </summary>
		public async void StartTagReading()
		{
			TagReadingIsBusy = true;
			TagReadingIsCancelled = false;
			// The task returns only once the cancel field is set, either by the Stop command or by
			// a reader error inside the loop.
			await SyncGetEPCsTask();
			TagReadingIsBusy = false;
		}

		public bool CanStopTagReading => _tagReadingIsBusy && !_tagReadingIsCancelled;
		/// <summary>
		/// Only the flag is set here. The inventory round in progress finishes and updates the list
		/// before the loop sees the flag.
		/// </summary>
		public void StopTagReading()
		{
			TagReadingIsCancelled = true;
			StopTagReadingGlowState = GlowState.OK;
		}

		/// <summary>
		/// Clearing is allowed while a run continues; tags read in later cycles are then added as
		/// new rows with fresh counts.
		/// </summary>
		public void ClearTagReading()
		{
			_readTags.Clear();
			ClearTagReadingGlowState = GlowState.OK;
		}

		/// <summary>
		/// The guard matches the manual start guard, because both modes share the same busy flag
		/// and tag list.
		/// </summary>
		public bool CanStartBulkTagReading => _carrierOn && !_tagReadingIsBusy && !_tagReadingAutoIsBusy && !_authenticateOBUAutoIsBusy;
		public async void StartBulkTagReading()
		{
			TagReadingIsBusy = true;
			TagReadingIsCancelled = false;
			await SyncBulkGetEPCsTask();
			TagReadingIsBusy = false;
		}

		/// <summary>
		/// Auto reading and OBU authentication switch the carrier themselves, so they may only
		/// start while it is off.
		/// </summary>
		public bool CanStartTagReadingAuto => !_carrierOn && !_tagReadingIsBusy && !_tagReadingAutoIsBusy && !_authenticateOBUAutoIsBusy;
		/// <summary>
		/// Saves the reader's extended result flag, sets the EPC/identifier/port flag if it is
		/// missing, runs carrier-on/read/carrier-off passes until cancelled, and then restores the
		/// saved flag.
		/// </summary>
		public async void StartTagReadingAuto()
		{
			TagReadingAutoIsBusy = true;
			TagReadingAutoIsCancelled = false;
			(bool ok, RRU4DotNet.tExtendedResultFlagMask? extendedResultFlag, string s) = await GetExtendedResultFlag();
			// The read result is always published, as Info on success and as Error otherwise.
			await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
			if (ok)
			{
				// If the EPC/identifier/port flag is already set, the stored value is dropped to
				// null. That way nothing is written back at the end and the reader keeps its
				// setting.
				if (((tExtendedResultFlagMask)extendedResultFlag).HasFlag(tExtendedResultFlagMask.ERF_SELECT_EPC_IDENTIFIER_PORT))
				{
					extendedResultFlag = null;
				}
				else
				{
					(ok, s) = await SetExtendedResultFlag(tExtendedResultFlagMask.ERF_SELECT_EPC_IDENTIFIER_PORT);
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
				}
				// ok holds the read result when the flag was already set, or the write result
				// otherwise, so the loop runs only when the reader is known to have the needed
				// flag.
				if (ok)
				{
					StartTagReadingAutoGlowState = GlowState.OK;
					// Each pass switches the carrier on, reads and switches it off. A failure
					// inside the pass sets the cancel field, so this loop also ends on reader
					// errors.
					while (!_tagReadingAutoIsCancelled)
					{
						// There is no pause between passes, so the carrier is switched on and off
						// again as soon as each round ends.
						await CarrierOnReadCarrierOffTask();
					}
					// The reader's extended result flag is put back only when this method changed
					// it.
					if (extendedResultFlag != null)
					{
						(ok, s) = await SetExtendedResultFlag((tExtendedResultFlagMask)extendedResultFlag);
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
					}
				}
			}
			// Cleared on every exit path, including a failed flag read or write, so the guards
			// unlock even when no pass ran.
			TagReadingAutoIsBusy = false;
		}

		/// <summary>
		/// This guard does not check the OBU authentication mode, unlike the guard for the start
		/// command.
		/// </summary>
		public bool CanSingleTagReadingAuto => !_carrierOn && !_tagReadingIsBusy && !_tagReadingAutoIsBusy;

		/// <summary>
		/// Runs the same setup and restore as StartTagReadingAuto, but only one
		/// carrier-on/read/carrier-off pass.
		/// </summary>
		public async void SingleTagReadingAuto()
		{
			TagReadingAutoIsBusy = true;
			// The cancel flag is cleared so that the Stop guard is enabled during the pass, but a
			// single pass does not read it; a failure inside the pass sets it, and the next start
			// clears it again.
			TagReadingAutoIsCancelled = false;
			(bool ok, RRU4DotNet.tExtendedResultFlagMask? extendedResultFlag, string s) = await GetExtendedResultFlag();
			await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
			if (ok)
			{
				if (((tExtendedResultFlagMask)extendedResultFlag).HasFlag(tExtendedResultFlagMask.ERF_SELECT_EPC_IDENTIFIER_PORT))
				{
					extendedResultFlag = null;
				}
				else
				{
					(ok, s) = await SetExtendedResultFlag(tExtendedResultFlagMask.ERF_SELECT_EPC_IDENTIFIER_PORT);
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
				}
				if (ok)
				{
					SingleTagReadingAutoGlowState = GlowState.OK;
					// Any reader error inside the pass is published by the pass itself; the saved
					// flag is restored afterwards in either case.
					await CarrierOnReadCarrierOffTask();
					if (extendedResultFlag != null)
					{
						(ok, s) = await SetExtendedResultFlag((tExtendedResultFlagMask)extendedResultFlag);
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
					}
				}
			}
			TagReadingAutoIsBusy = false;
		}

		/// <summary>
		/// Enabled for the continuous and the single auto command alike, since both set the same
		/// busy flag.
		/// </summary>
		public bool CanStopTagReadingAuto => _tagReadingAutoIsBusy && !_tagReadingAutoIsCancelled;

		/// <summary>
		/// Only the flag is set; the current pass still switches the carrier off before the loop
		/// ends.
		/// </summary>
		public void StopTagReadingAuto()
		{
			TagReadingAutoIsCancelled = true;
			StopTagReadingAutoGlowState = GlowState.OK;
		}

		/// <summary>
		/// Clearing while the auto loop runs is allowed; the next pass adds the tags it reads as
		/// new rows.
		/// </summary>
		public void ClearTagReadingAuto()
		{
			_readTagsAuto.Clear();
			ClearTagReadingAutoGlowState = GlowState.OK;
		}

		/// <summary>
		/// OBU authentication switches the carrier itself, so like auto reading it may only start
		/// while the carrier is off and no other mode runs.
		/// </summary>
		public bool CanStartAuthenticateOBUAuto => !_carrierOn && !_tagReadingIsBusy && !_tagReadingAutoIsBusy && !_authenticateOBUAutoIsBusy;

		/// <summary>
		/// Starts the queue producer and consumer together. Both share only the queue and the
		/// cancel field, and the busy flag stays set until both have returned.
		/// </summary>
		public async void StartAuthenticateOBUAuto()
		{
			AuthenticateOBUAutoIsBusy = true;
			AuthenticateOBUAutoIsCancelled = false;
			// The reader task fills the queue and the analyze task drains it; both end when the
			// cancel flag is set. Tag arrays still queued at that point are thrown away, so the
			// next run starts empty.
			await Task.WhenAll(new Task[] { AuthenticateOBUAutoReadTask(), AuthenticateOBUAutoAnalyzeTask() });
			// ConcurrentQueue has no Clear method here, so the leftover arrays are dequeued one by
			// one and dropped.
			while (!_tagsAuthenticateOBUAuto.IsEmpty)
				_tagsAuthenticateOBUAuto.TryDequeue(out var _);
			AuthenticateOBUAutoIsBusy = false;
		}

		/// <summary>
		/// Producer for the OBU queue. It saves and sets the extended result flags, repeats
		/// frequency selection and carrier-on, queues the EPC list of every successful
		/// authentication reply, and on cancel switches the carrier off, reports the elapsed time
		/// and restores the flags.
		/// </summary>
		private async Task AuthenticateOBUAutoReadTask()
		{
			(bool ok, RRU4DotNet.tExtendedResultFlagMask? extendedResultFlag, string s) = await GetExtendedResultFlag();
			await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
			// When the flag read or write fails, this task returns without touching the carrier.
			if (ok)
			{
				// HasFlag with a combined mask is true only when both the SL-command flag and the
				// EPC/identifier/port flag are already set. If either is missing, both are
				// written.
				if (((tExtendedResultFlagMask)extendedResultFlag).HasFlag(tExtendedResultFlagMask.ERF_IPJ_USE_SL_COMMAND | tExtendedResultFlagMask.ERF_SELECT_EPC_IDENTIFIER_PORT))
				{
					extendedResultFlag = null;
				}
				else
				{
					(ok, s) = await SetExtendedResultFlag(tExtendedResultFlagMask.ERF_IPJ_USE_SL_COMMAND | tExtendedResultFlagMask.ERF_SELECT_EPC_IDENTIFIER_PORT);
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
				}
				if (ok)
				{
					// Each authentication uses fresh random bytes from a cryptographic generator;
					// the 12-byte buffer is reused for every call.
					var random = RandomNumberGenerator.Create();
					byte[] u8RxUidComplete = new byte[12];
					StartAuthenticateOBUAutoGlowState = GlowState.OK;
					// The start time is taken after the flag setup, so the reported total covers
					// the read loop and the final carrier-off.
					long startTime = Stopwatch.GetTimestamp();
					do
					{
						#region SelectFrequencyAndSwitchCarrierOn
						// Each outer pass first selects a frequency and switches the carrier on;
						// its reply is checked for reader error, timeout and result flag in that
						// order.
						ResultClass<StructSelectFrequencyAndSwitchCarrierOn> taskResultSelectFrequencyAndSwitchCarrierOn = await SelectFrequencyAndSwitchCarrierOnTask();
						if (taskResultSelectFrequencyAndSwitchCarrierOn.ReaderErrorCode == tReaderErrorCode.RRE_OK)
						{
							if (!taskResultSelectFrequencyAndSwitchCarrierOn.Timeout)
							{
								if (taskResultSelectFrequencyAndSwitchCarrierOn.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
								{
									// The carrier is switched on again in every outer pass. The
									// field is set directly from the result, without the status
									// message that SetAntennaFrequencyCarrierOnTask publishes.
									CarrierOn = true;
									// resultFlag is assigned only when the inner loop has not
									// broken out, so the while condition below reads a value from
									// the current reply.
									tResultFlag resultFlag;
									do
									{
										random.GetBytes(u8RxUidComplete);
										ResultClass<StructOpenNoninventoriedTagAndSJ5511AuthenticateOBU> taskResultOpenNoninventoriedTagAndSJ5511AuthenticateOBU = await OpenNoninventoriedTagAndSJ5511AuthenticateOBUTask(1, false, 0, u8RxUidComplete);
										if (taskResultOpenNoninventoriedTagAndSJ5511AuthenticateOBU.ReaderErrorCode == tReaderErrorCode.RRE_OK)
										{
											if (!taskResultOpenNoninventoriedTagAndSJ5511AuthenticateOBU.Timeout)
											{
												if (taskResultOpenNoninventoriedTagAndSJ5511AuthenticateOBU.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
												{
													// Only the EPC array is queued; matching and
													// counting tags in the list is left to the analyze
													// task.
													_tagsAuthenticateOBUAuto.Enqueue(taskResultOpenNoninventoriedTagAndSJ5511AuthenticateOBU.ResultData.EPCList);
												}
												else
												{
													// A non-success result flag is published as Info,
													// not as Error, and the flag checks below then
													// decide whether the inner loop goes on.
													await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("OpenNoninventoriedTagAndSJ5511AuthenticateOBU: {0}", taskResultOpenNoninventoriedTagAndSJ5511AuthenticateOBU.ResultData.ResultFlag), EnumMessageType.Info));
												}
											}
											else
											{
												await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("OpenNoninventoriedTagAndSJ5511AuthenticateOBU: " + Properties.Resources.Timeout, EnumMessageType.Info));
											}
										}
										else
										{
											// Reader errors in the authentication call are also
											// published as Info; the break below then starts a new
											// outer pass.
											await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("OpenNoninventoriedTagAndSJ5511AuthenticateOBU: {0}", taskResultOpenNoninventoriedTagAndSJ5511AuthenticateOBU.ReaderErrorCode), EnumMessageType.Info));
										}
										// The inner loop stops on cancel, a reader error or a
										// timeout. After that the flag sequence is cut short and
										// the outer loop starts again with a new frequency and
										// carrier-on.
										if (_authenticateOBUAutoIsCancelled || taskResultOpenNoninventoriedTagAndSJ5511AuthenticateOBU == null ||
											taskResultOpenNoninventoriedTagAndSJ5511AuthenticateOBU.ReaderErrorCode != tReaderErrorCode.RRE_OK ||
											taskResultOpenNoninventoriedTagAndSJ5511AuthenticateOBU.Timeout)
											break;
										resultFlag = taskResultOpenNoninventoriedTagAndSJ5511AuthenticateOBU.ResultData.ResultFlag;
										// The stop flag ends the inner loop early. Otherwise it
										// keeps running until the reader returns the last-tag
										// flag.
										if (resultFlag == StopResultFlag)
											break;
									} while (resultFlag != LastTagResultFlag);
								}
								else
								{
									// A failed carrier-on step is only reported. The outer loop
									// tries again straight away with no pause, and only the cancel
									// flag ends it.
									await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("SelectFrequencyAndSwitchCarrierOn({0}): {1}",
										tOnOffFlag.OOF_ON, Helper.TranslateResultFlag.Translate(taskResultSelectFrequencyAndSwitchCarrierOn.ResultData.ResultFlag)), EnumMessageType.Error));
								}
							}
							else
							{
								await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("SelectFrequencyAndSwitchCarrierOn({0}): {1}",
									tOnOffFlag.OOF_ON, Properties.Resources.Timeout), EnumMessageType.Error));
							}
						}
						else
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("SelectFrequencyAndSwitchCarrierOn({0}): {1}",
								tOnOffFlag.OOF_ON, Helper.TranslateReaderErrorCode.Translate(taskResultSelectFrequencyAndSwitchCarrierOn.ReaderErrorCode)), EnumMessageType.Error));
						}
						#endregion
					} while (!_authenticateOBUAutoIsCancelled);
					// Switch Carrier Off
					await SetCarrierOffTask();
					// The end time is taken after carrier-off, so the time that call takes is
					// included in the total.
					long currentTime = Stopwatch.GetTimestamp();
					// The analyze task turns off notifications while it edits the list. It may
					// have stopped between those two steps, so notifications are turned back on
					// here and the view is refreshed.
					_authenticateOBUAuto.IsNotifying = true;
					_authenticateOBUAuto.Refresh();
					// Stopwatch ticks are given to TimeSpan as if they were 100 ns ticks. The time
					// shown is correct only when Stopwatch.Frequency is 10 MHz.
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("TotalTime: {0}", new TimeSpan(currentTime - startTime)), EnumMessageType.Debug));
					// The saved flags are written back only if this task changed them; when both
					// flags were already set, extendedResultFlag was dropped to null and nothing
					// is written.
					if (extendedResultFlag != null)
					{
						(ok, s) = await SetExtendedResultFlag((tExtendedResultFlagMask)extendedResultFlag);
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
					}
				}
			}
		}

		/// <summary>
		/// Consumer side of the OBU queue. It waits 500 ms while the queue is empty and ends only
		/// through the cancel flag, so it must not be started without the reader task that sets
		/// that flag.
		/// </summary>
		private async Task AuthenticateOBUAutoAnalyzeTask()
		{
			while (!_authenticateOBUAutoIsCancelled)
			{
				// TryDequeue takes the oldest array, so the tag arrays are applied in the order
				// the reader task queued them.
				if (_tagsAuthenticateOBUAuto.TryDequeue(out var tagListEntrys))
				{
					// Notifications are turned off during the batch update, so the bound view is
					// redrawn only once per tag array.
					_authenticateOBUAuto.IsNotifying = false;
					// Apply runs the action on every row of the list, including rows that are not
					// in this array.
					_authenticateOBUAuto.Apply(c =>
					{
						// Every known tag first counts a new cycle and is marked unread. Tags
						// found in this array are then marked again, and the rest fade through
						// DecrementColorValue.
						c.ReadThisCycle = false;
						c.IncrementCycles();
					});
					foreach (var tag in tagListEntrys)
					{
						// A tag is matched by EPC and port together. The same EPC seen on port 1
						// and on port 2 gives two rows, each with its own counts.
						var tagListEntryClass = _authenticateOBUAuto.FirstOrDefault(c => c.EPC.Compare(tag.pEPC) && c.PortAndProperty == tag.ubPort);
						if (tagListEntryClass == null)
						{
							// A new row starts with the EPC and port of the reply; the count and
							// read state are set in the steps that follow.
							tagListEntryClass = new TagClass(tag.pEPC, tag.ubPort);
							// A new tag also counts the current cycle, so its cycle count starts
							// in step with the tags that were already in the list.
							tagListEntryClass.IncrementCycles();
							_authenticateOBUAuto.Add(tagListEntryClass);
						}
						// A tag that appears twice in one array counts as one read per cycle.
						if (!tagListEntryClass.ReadThisCycle)
						{
							tagListEntryClass.ReadThisCycle = true;
							tagListEntryClass.ColorValue = TagClass.MaxColorValue;
							tagListEntryClass.RSSI = tag.ubRSSI;
							// The frequency reported by the reader is divided by 1000 for display;
							// for example 866500 becomes 866.5.
							tagListEntryClass.Frequency = tag.udwFrequency / 1000.0;
							tagListEntryClass.IncrementReads();
						}
					}
					// Rows not found in this array lose some colour, so a tag that stops answering
					// fades over the following cycles. For example, a tag read in cycle 1 and
					// missed in cycles 2 and 3 is decremented twice.
					_authenticateOBUAuto.Where(c => !c.ReadThisCycle).Apply(c => c.DecrementColorValue());
					_authenticateOBUAuto.IsNotifying = true;
					_authenticateOBUAuto.Refresh();
				}
				else
				{
					// While the queue is empty the task waits half a second before it checks the
					// queue again, so a new array may wait up to 500 ms before it reaches the
					// list.
					await Task.Delay(500);
				}
			}
		}

		/// <summary>
		/// The guard is the same as for the continuous OBU command, since both use the same busy
		/// flag and list.
		/// </summary>
		public bool CanSingleAuthenticateOBUAuto => !_carrierOn && !_tagReadingIsBusy && !_tagReadingAutoIsBusy && !_authenticateOBUAutoIsBusy;

		/// <summary>
		/// Runs one inventory-based authentication round through AuthenticateOBUTask, not through
		/// the queue, after the same save-and-set of the two extended result flags as the
		/// continuous mode.
		/// </summary>
		public async void SingleAuthenticateOBUAuto()
		{
			AuthenticateOBUAutoIsBusy = true;
			AuthenticateOBUAutoIsCancelled = false;
			(bool ok, RRU4DotNet.tExtendedResultFlagMask? extendedResultFlag, string s) = await GetExtendedResultFlag();
			await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
			if (ok)
			{
				if (((tExtendedResultFlagMask)extendedResultFlag).HasFlag(tExtendedResultFlagMask.ERF_IPJ_USE_SL_COMMAND | tExtendedResultFlagMask.ERF_SELECT_EPC_IDENTIFIER_PORT))
				{
					extendedResultFlag = null;
				}
				else
				{
					(ok, s) = await SetExtendedResultFlag(tExtendedResultFlagMask.ERF_IPJ_USE_SL_COMMAND | tExtendedResultFlagMask.ERF_SELECT_EPC_IDENTIFIER_PORT);
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
				}
				if (ok)
				{
					SingleAuthenticateOBUAutoGlowState = GlowState.OK;
					// The result of carrier-on is not checked; authentication and carrier-off
					// always follow it.
					await SetAntennaFrequencyCarrierOnTask();
					// The boolean result is not used; any error has already been published by
					// AuthenticateOBUTask.
					await AuthenticateOBUTask();
					// Carrier-off always follows, even when carrier-on or the authentication
					// failed.
					await SetCarrierOffTask();
					if (extendedResultFlag != null)
					{
						(ok, s) = await SetExtendedResultFlag((tExtendedResultFlagMask)extendedResultFlag);
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
					}
				}
			}
			AuthenticateOBUAutoIsBusy = false;
		}

		/// <summary>
		/// Enabled for both the continuous and the single OBU command, since both set the same busy
		/// flag.
		/// </summary>
		public bool CanStopAuthenticateOBUAuto => _authenticateOBUAutoIsBusy && !_authenticateOBUAutoIsCancelled;
		/// <summary>
		/// Only the flag is set. The reader task finishes its current call, then its carrier-off,
		/// and the analyze task stops at its next check.
		/// </summary>
		public void StopAuthenticateOBUAuto()
		{
			AuthenticateOBUAutoIsCancelled = true;
			StopAuthenticateOBUAutoGlowState = GlowState.OK;
		}

		/// <summary>
		/// Both OBU modes write to this list, so clearing it resets the rows and counts of either
		/// mode.
		/// </summary>
		public void ClearAuthenticateOBUAuto()
		{
			_authenticateOBUAuto.Clear();
			ClearAuthenticateOBUAutoGlowState = GlowState.OK;
		}
		#endregion

		#region UI Updater
		private void UpdateShowTab()
		{
			// The tab is shown in development builds, or after the direct-mode password message
			// has arrived.
			ShowTab = GlobalDevelopment.DevelopmentTrue || _directModePasswordEntered;
		}
		#endregion

		#region Sync functions
		/// <summary>
		/// Returns true only when the reader gives a value with RF_SUCCESS. The loop argument
		/// chooses which button's glow state is set, so single and looped measurements report on
		/// their own buttons.
		/// </summary>
		private async Task<bool> MeasureNoiseValueTask(bool loop)
		{
			bool ok = false;
			// Every reply here is checked in the same order as the other reader calls: reader
			// error code, then timeout, then result flag.
			var taskResult = await GetNoiseValueTask();
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResult.Timeout)
				{
					if (taskResult.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
					{
						// The reader gives the noise level in hundredths; for example 1234 is
						// shown as "12.34".
						MeasurementValue = string.Format("{0:F2}", taskResult.ResultData.NoiseLevel / 100.0);
						// The status message repeats the value just stored in the measurement
						// field.
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetNoiseValue: " + _measurementValue, EnumMessageType.Info));
						if (loop)
						{
							MeasureNoiseValueLoopGlowState = GlowState.OK;
						}
						else
						{
							MeasureNoiseValueGlowState = GlowState.OK;
						}
						ok = true;
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetNoiseValue: " + Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
						if (loop)
						{
							MeasureNoiseValueLoopGlowState = GlowState.Error;
						}
						else
						{
							MeasureNoiseValueGlowState = GlowState.Error;
						}
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetNoiseValue: " + Properties.Resources.Timeout, EnumMessageType.Error));
					if (loop)
					{
						MeasureNoiseValueLoopGlowState = GlowState.Error;
					}
					else
					{
						MeasureNoiseValueGlowState = GlowState.Error;
					}
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetNoiseValue: " + Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
				if (loop)
				{
					MeasureNoiseValueLoopGlowState = GlowState.Error;
				}
				else
				{
					MeasureNoiseValueGlowState = GlowState.Error;
				}
			}
			return ok;
		}

		/// <summary>
		/// The reader call is qualified with its class because it has the same name as this method;
		/// without that qualification the call would resolve to this method itself.
		/// </summary>
		private async Task MeasureTxPowerTask()
		{
			var taskResult = await ReaderFunctionsClass.ReaderFunctions.MeasureTxPowerTask();
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				// Unlike the noise measurement, the result flag is not checked here; any reply
				// without error or timeout is shown as a value.
				if (!taskResult.Timeout)
				{
					// The custom format rounds to two decimals, so a value of 27.456 is shown as
					// "27.46 dBm".
					MeasurementValue = string.Format("{0:0.00} dBm", taskResult.ResultData.Value);
					// Copying the value into the antenna-port field also sets that field's glow
					// state.
					PowerAntennaPort = MeasurementValue;
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureTxPower: " + _measurementValue, EnumMessageType.Info));
					MeasureTxPowerGlowState = GlowState.OK;
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureTxPower: " + Properties.Resources.Timeout, EnumMessageType.Error));
					MeasureTxPowerGlowState = GlowState.Error;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureTxPower: " + Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
				MeasureTxPowerGlowState = GlowState.Error;
			}
		}

		private async Task MeasureRxPowerTask()
		{
			var taskResult = await ReaderFunctionsClass.ReaderFunctions.MeasureRxPowerTask();
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResult.Timeout)
				{
					// The same two-decimal format as the TX measurement is used, for example -12.3
					// becomes "-12.30 dBm".
					MeasurementValue = string.Format("{0:0.00} dBm", taskResult.ResultData.Value);
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureRxPower: " + _measurementValue, EnumMessageType.Info));
					MeasureRxPowerGlowState = GlowState.OK;
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureRxPower: " + Properties.Resources.Timeout, EnumMessageType.Error));
					MeasureRxPowerGlowState = GlowState.Error;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureRxPower: " + Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
				MeasureRxPowerGlowState = GlowState.Error;
			}
		}

		private async Task MeasureVSWRTask()
		{
			var taskResult = await ReaderFunctionsClass.ReaderFunctions.MeasureVSWRTask();
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResult.Timeout)
				{
					// The VSWR value is shown in its default string form, without a fixed number
					// of decimals.
					MeasurementValue = $"{taskResult.ResultData.Value}";
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureVSWR: " + _measurementValue, EnumMessageType.Info));
					MeasureVSWRGlowState = GlowState.OK;
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureVSWR: " + Properties.Resources.Timeout, EnumMessageType.Error));
					MeasureVSWRGlowState = GlowState.Error;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureVSWR: " + Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
				MeasureVSWRGlowState = GlowState.Error;
			}
		}

		private async Task MeasureIsolationTask()
		{
			// The RX power is measured only after a TX measurement without error or timeout; each
			// failure message names the step that failed.
			var taskResultTx = await ReaderFunctionsClass.ReaderFunctions.MeasureTxPowerTask();
			if (taskResultTx.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResultTx.Timeout)
				{
					var taskResultRx = await ReaderFunctionsClass.ReaderFunctions.MeasureRxPowerTask();
					if (taskResultRx.ReaderErrorCode == tReaderErrorCode.RRE_OK)
					{
						if (!taskResultRx.Timeout)
						{
							// Isolation is the TX power minus the RX power, in the units the
							// reader gives; for example 27.5 - (-12.0) = 39.5.
							MeasurementValue = string.Format("{0}", taskResultTx.ResultData.Value - taskResultRx.ResultData.Value);
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureIsolation: " + _measurementValue, EnumMessageType.Info));
							MeasureIsolationGlowState = GlowState.OK;
						}
						else
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureIsolation: MeasureRxPower: " + Properties.Resources.Timeout, EnumMessageType.Error));
							MeasureIsolationGlowState = GlowState.Error;
						}
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureIsolation: MeasureRxPower: " + Helper.TranslateReaderErrorCode.Translate(taskResultRx.ReaderErrorCode), EnumMessageType.Error));
						MeasureIsolationGlowState = GlowState.Error;
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureIsolation: MeasureTxPower: " + Properties.Resources.Timeout, EnumMessageType.Error));
					MeasureIsolationGlowState = GlowState.Error;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureIsolation: MeasureTxPower: " + Helper.TranslateReaderErrorCode.Translate(taskResultTx.ReaderErrorCode), EnumMessageType.Error));
				MeasureIsolationGlowState = GlowState.Error;
			}
		}

		private async Task MeasureIsolation2Task()
		{
			// The TX power is measured first; the custom command is sent only if that measurement
			// had no error and no timeout.
			var taskResultMeasureTxPower = await ReaderFunctionsClass.ReaderFunctions.MeasureTxPowerTask();
			if (taskResultMeasureTxPower.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResultMeasureTxPower.Timeout)
				{
					// The second value comes from a custom reader command, not from
					// MeasureRxPowerTask; its reply data is read as a 4-byte float below.
					var taskResultReaderCustomCommand = await ReaderCustomCommandTask(0x3F24);
					if (taskResultReaderCustomCommand.ReaderErrorCode == tReaderErrorCode.RRE_OK)
					{
						if (!taskResultReaderCustomCommand.Timeout)
						{
							// ToSingle needs at least 4 bytes. A shorter reply leaves the old
							// value in place and publishes no status message.
							if (taskResultReaderCustomCommand.ResultData.Data.Length > 3)
							{
								float result;
								// On a little-endian host the first 4 bytes are read as they are.
								// Otherwise those 4 bytes are reversed first, so the reply is
								// always read as little-endian.
								if (BitConverter.IsLittleEndian)
								{
									result = BitConverter.ToSingle(taskResultReaderCustomCommand.ResultData.Data, 0);
								}
								else
								{
									result = BitConverter.ToSingle(taskResultReaderCustomCommand.ResultData.Data.Take(4).Reverse().ToArray(), 0);
								}
								// The float is subtracted from the TX power; for example 27.5 -
								// 10.25 gives "17.25".
								MeasurementValue = $"{taskResultMeasureTxPower.ResultData.Value - result}";
								await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureIsolation2: " + _measurementValue, EnumMessageType.Info));
								MeasureIsolation2GlowState = GlowState.OK;
							}
						}
						else
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureIsolation2: MeasureRxPower: " + Properties.Resources.Timeout, EnumMessageType.Error));
							MeasureIsolation2GlowState = GlowState.Error;
						}
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureIsolation2: MeasureRxPower: " + Helper.TranslateReaderErrorCode.Translate(taskResultReaderCustomCommand.ReaderErrorCode), EnumMessageType.Error));
						MeasureIsolation2GlowState = GlowState.Error;
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureIsolation2: MeasureTxPower: " + Properties.Resources.Timeout, EnumMessageType.Error));
					MeasureIsolation2GlowState = GlowState.Error;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("MeasureIsolation2: MeasureTxPower: " + Helper.TranslateReaderErrorCode.Translate(taskResultMeasureTxPower.ReaderErrorCode), EnumMessageType.Error));
				MeasureIsolation2GlowState = GlowState.Error;
			}
		}

		/// <summary>
		/// The result flag is not checked here; any reply without error or timeout is shown.
		/// </summary>
		private async Task MeasureTemperatureTask()
		{
			var taskResult = await GetTemperatureTask();
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResult.Timeout)
				{
					// The reader gives hundredths of a degree; for example 2350 is shown as "23.5
					// °C".
					MeasurementValue = $"{taskResult.ResultData.Temperature / 100.0} °C";
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetTemperature: " + _measurementValue, EnumMessageType.Info));
					MeasureTemperatureGlowState = GlowState.OK;
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetTemperature: " + Properties.Resources.Timeout, EnumMessageType.Error));
					MeasureTemperatureGlowState = GlowState.Error;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetTemperature: " + Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
				MeasureTemperatureGlowState = GlowState.Error;
			}
		}

		/// <summary>
		/// Computes the frequency from the slider, sends it to the reader and reports the value
		/// sent in every status message.
		/// </summary>
		private async Task SetFrequencyTask()
		{
			uint frequency;
			// This must use the same mapping as FrequencyTextBlock, so the frequency sent matches
			// the one displayed.
			if (_frequencySlider > 3000)
			{
				// Values above 3000 use the second band: a slider value of 3020 sends 902019.
				frequency = (uint)(_frequencySlider - 3001 + 902000);
			}
			else
			{
				// A slider value of 0 sends 865000 and 700 sends 865700.
				frequency = (uint)(_frequencySlider + 865000);
			}
			var taskResult = await ReaderFunctionsClass.ReaderFunctions.SetFrequencyTask(frequency);
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResult.Timeout)
				{
					if (taskResult.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetFrequency({frequency}): {Properties.Resources.Successful}", EnumMessageType.Info));
						SetFrequencyGlowState = GlowState.OK;
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetFrequency({frequency}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
						SetFrequencyGlowState = GlowState.Error;
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetFrequency({frequency}): {Properties.Resources.Timeout}", EnumMessageType.Error));
					SetFrequencyGlowState = GlowState.Error;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetFrequency({frequency}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
				SetFrequencyGlowState = GlowState.Error;
			}
		}

		/// <summary>
		/// Sends the port number; success or failure is reported with that number, for example
		/// "SetAntenna(2)".
		/// </summary>
		private async Task SetAntennaTask(byte antennaPort)
		{
			var taskResult = await ReaderFunctionsClass.ReaderFunctions.SetAntennaTask(antennaPort);
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResult.Timeout)
				{
					if (taskResult.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetAntenna({antennaPort}): {Properties.Resources.Successful}", EnumMessageType.Info));
						SetAntennaGlowState = GlowState.OK;
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetAntenna({antennaPort}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
						SetAntennaGlowState = GlowState.Error;
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetAntenna({antennaPort}): {Properties.Resources.Timeout}", EnumMessageType.Error));
					SetAntennaGlowState = GlowState.Error;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetAntenna({antennaPort}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
				SetAntennaGlowState = GlowState.Error;
			}
		}

		/// <summary>
		/// Only a confirmed RF_SUCCESS switches the carrier state, which refreshes every guard that
		/// depends on it.
		/// </summary>
		private async Task SetCarrierOnTask()
		{
			var taskResult = await CarrierOnOffTask(tOnOffFlag.OOF_ON);
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResult.Timeout)
				{
					if (taskResult.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
					{
						CarrierOn = true;
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"CarrierOnOff({tOnOffFlag.OOF_ON}): {Properties.Resources.Successful}", EnumMessageType.Info));
						CarrierOnGlowState = GlowState.OK;
						// After a successful carrier-on, the TX power is read once more for the
						// antenna-port field. If that read fails, the field keeps its placeholder
						// text.
						var taskResultMeasureTxPower = await ReaderFunctionsClass.ReaderFunctions.MeasureTxPowerTask();
						if (taskResultMeasureTxPower != null && taskResultMeasureTxPower.ReaderErrorCode == tReaderErrorCode.RRE_OK && !taskResultMeasureTxPower.Timeout)
						{
							PowerAntennaPort = $"{taskResultMeasureTxPower.ResultData.Value:0.00} dBm";
						}
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"CarrierOnOff({tOnOffFlag.OOF_ON}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
						CarrierOnGlowState = GlowState.Error;
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"CarrierOnOff({tOnOffFlag.OOF_ON}): {Properties.Resources.Timeout}", EnumMessageType.Error));
					CarrierOnGlowState = GlowState.Error;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"CarrierOnOff({tOnOffFlag.OOF_ON}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
				CarrierOnGlowState = GlowState.Error;
			}
		}

		/// <summary>
		/// On any failure CarrierOn keeps its old value, so the guards still treat the carrier as
		/// on.
		/// </summary>
		private async Task SetCarrierOffTask()
		{
			var taskResult = await CarrierOnOffTask(tOnOffFlag.OOF_OFF);
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResult.Timeout)
				{
					if (taskResult.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
					{
						// The field goes back to its placeholder only after the carrier-off is
						// confirmed.
						PowerAntennaPort = Properties.Resources.AvailableAfterCarrierOn;
						CarrierOn = false;
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"CarrierOnOff({tOnOffFlag.OOF_OFF}): {Properties.Resources.Successful}", EnumMessageType.Info));
						CarrierOffGlowState = GlowState.OK;
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"CarrierOnOff({tOnOffFlag.OOF_OFF}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
						CarrierOffGlowState = GlowState.Error;
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"CarrierOnOff({tOnOffFlag.OOF_OFF}): {Properties.Resources.Timeout}", EnumMessageType.Error));
					CarrierOffGlowState = GlowState.Error;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"CarrierOnOff({tOnOffFlag.OOF_OFF}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
				CarrierOffGlowState = GlowState.Error;
			}
		}

		/// <summary>
		/// Selects a frequency and switches the carrier on in one reader call, then returns ok and
		/// the channel time of the reply. Both stay false and 0 on failure;
		/// SingleAuthenticateOBUAuto does not use the tuple.
		/// </summary>
		private async Task<(bool ok, ushort channelTime)> SetAntennaFrequencyCarrierOnTask()
		{
			var ok = false;
			ushort channelTime = 0;
			var taskResult = await SelectFrequencyAndSwitchCarrierOnTask();
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResult.Timeout)
				{
					if (taskResult.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
					{
						ok = true;
						channelTime = taskResult.ResultData.ChannelTime;
						// CarrierOn is set here, so the guards for frequency, antenna and manual
						// reading change while the single OBU run is under way.
						CarrierOn = true;
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SelectFrequencyAndSwitchCarrierOn({tOnOffFlag.OOF_ON}): {Properties.Resources.Successful}", EnumMessageType.Info));
						CarrierOnGlowState = GlowState.OK;
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SelectFrequencyAndSwitchCarrierOn({tOnOffFlag.OOF_ON}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
						CarrierOnGlowState = GlowState.Error;
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SelectFrequencyAndSwitchCarrierOn({tOnOffFlag.OOF_ON}): {Properties.Resources.Timeout}", EnumMessageType.Error));
					CarrierOnGlowState = GlowState.Error;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SelectFrequencyAndSwitchCarrierOn({tOnOffFlag.OOF_ON}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
				CarrierOnGlowState = GlowState.Error;
			}
			return (ok, channelTime);
		}

		/// <summary>
		/// The manual reading loop. Each cycle starts an inventory, then collects tag entries until
		/// the reader stops returning success, then updates the shared list.
		/// </summary>
		private async Task SyncGetEPCsTask()
		{
			// The glow state is set to OK before any reader call, so it turns OK even if the setup
			// below fails.
			StartTagReadingGlowState = GlowState.OK;
			(bool ok, RRU4DotNet.tExtendedResultFlagMask? extendedResultFlag, string s) = await GetExtendedResultFlag();
			await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
			if (ok)
			{
				if (((tExtendedResultFlagMask)extendedResultFlag).HasFlag(tExtendedResultFlagMask.ERF_SELECT_EPC_IDENTIFIER_PORT))
				{
					extendedResultFlag = null;
				}
				else
				{
					(ok, s) = await SetExtendedResultFlag(tExtendedResultFlagMask.ERF_SELECT_EPC_IDENTIFIER_PORT);
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
				}
			}
			// This loop runs even if reading or setting the extended flag failed. On a failed read
			// the stored value is null, so nothing is written back at the end.
			while (!_tagReadingIsCancelled)
			{
				// Each pass of this loop is one inventory round; a failed start of the inventory
				// sets the cancel field and ends the loop.
				var taskResult = await StartInventoryTask();
				if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
				{
					if (!taskResult.Timeout)
					{
						if (taskResult.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
						{
							// One list gathers the entries of every reply in the round, so the
							// list update below sees the whole round at once.
							var tagList = new List<tEPCListEntry>();
							ResultClass<StructOpenNoninventoriedTag> taskResultOpenNoninventoriedTag;
							// Tag entries are collected until the reader stops returning success,
							// which ends the round. The result is read before the null check in
							// the loop condition.
							do
							{
								taskResultOpenNoninventoriedTag = await OpenNoninventoriedTagTask(0);
								tagList.AddRange(taskResultOpenNoninventoriedTag.ResultData.EPCList);
							} while (taskResultOpenNoninventoriedTag != null &&
								taskResultOpenNoninventoriedTag.ReaderErrorCode == tReaderErrorCode.RRE_OK &&
								!taskResultOpenNoninventoriedTag.Timeout &&
								taskResultOpenNoninventoriedTag.ResultData.ResultFlag == tResultFlag.RF_SUCCESS);
							// The reset must come before the marking below. For example, with rows
							// A and B and a round that reads A twice and a new tag C: A and B both
							// count a cycle, A gets one read, C is added with one cycle and one
							// read, and only B fades.
							_readTags.Apply(c =>
							{
								c.ReadThisCycle = false;
								c.IncrementCycles();
							});
							foreach (var tag in tagList)
							{
								var tagListEntryClass = _readTags.FirstOrDefault(c => c.EPC.Compare(tag.pEPC) && c.PortAndProperty == tag.ubPort);
								if (tagListEntryClass == null)
								{
									tagListEntryClass = new TagClass(tag.pEPC, tag.ubPort);
									tagListEntryClass.IncrementCycles();
									_readTags.Add(tagListEntryClass);
								}
								// The ReadThisCycle check counts a tag read several times in one
								// round as one read, and keeps the RSSI of its first entry in the
								// round.
								if (!tagListEntryClass.ReadThisCycle)
								{
									tagListEntryClass.ReadThisCycle = true;
									tagListEntryClass.ColorValue = TagClass.MaxColorValue;
									tagListEntryClass.RSSI = tag.ubRSSI;
									tagListEntryClass.IncrementReads();
								}
							}
							_readTags.Where(c => !c.ReadThisCycle).Apply(c => c.DecrementColorValue());
						}
						else
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("StartInventory: " + Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
							// The field is written directly, without the setter, so the Stop
							// command's enabled state is not refreshed; the loop simply ends at
							// the next check.
							_tagReadingIsCancelled = true;
						}
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("StartInventory: " + Properties.Resources.Timeout, EnumMessageType.Error));
						_tagReadingIsCancelled = true;
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("StartInventory: " + Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
					_tagReadingIsCancelled = true;
				}
			}
			// The saved flag is restored only after the loop has ended, whether it ended by Stop
			// or by an error.
			if (extendedResultFlag != null)
			{
				(ok, s) = await SetExtendedResultFlag((tExtendedResultFlagMask)extendedResultFlag);
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
			}
		}

		/// <summary>
		/// The bulk reading loop. Each cycle is one DirectBulkGetEPCs call that returns the full
		/// EPC list, and the list update is the same as in manual reading.
		/// </summary>
		private async Task SyncBulkGetEPCsTask()
		{
			StartBulkTagReadingGlowState = GlowState.OK;
			(bool ok, RRU4DotNet.tExtendedResultFlagMask? extendedResultFlag, string s) = await GetExtendedResultFlag();
			await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
			if (ok)
			{
				if (((tExtendedResultFlagMask)extendedResultFlag).HasFlag(tExtendedResultFlagMask.ERF_SELECT_EPC_IDENTIFIER_PORT))
				{
					extendedResultFlag = null;
				}
				else
				{
					(ok, s) = await SetExtendedResultFlag(tExtendedResultFlagMask.ERF_SELECT_EPC_IDENTIFIER_PORT);
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
				}
			}
			while (!_tagReadingIsCancelled)
			{
				// The current _bulkReadingFor value is passed on every cycle and also appears in
				// the status messages.
				var taskResult = await DirectBulkGetEPCsTask(_bulkReadingFor);
				if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
				{
					if (!taskResult.Timeout)
					{
						switch (taskResult.ResultData.ResultFlag)
						{
							// Both "no tag found" and success count as a finished cycle, so tags
							// that are missing fade instead of stopping the bulk reading.
							case tResultFlag.RF_SUCCESS:
							case tResultFlag.RF_NO_TAG_FOUND:
								_readTags.Apply(c =>
								{
									c.ReadThisCycle = false;
									c.IncrementCycles();
								});
								foreach (var tag in taskResult.ResultData.EPCList)
								{
									var tagListEntryClass = _readTags.FirstOrDefault(c => c.EPC.Compare(tag.pEPC) && c.PortAndProperty == tag.ubPort);
									if (tagListEntryClass == null)
									{
										tagListEntryClass = new TagClass(tag.pEPC, tag.ubPort);
										tagListEntryClass.IncrementCycles();
										_readTags.Add(tagListEntryClass);
									}
									if (!tagListEntryClass.ReadThisCycle)
									{
										tagListEntryClass.ReadThisCycle = true;
										tagListEntryClass.ColorValue = TagClass.MaxColorValue;
										tagListEntryClass.RSSI = tag.ubRSSI;
										tagListEntryClass.IncrementReads();
									}
								}
								_readTags.Where(c => !c.ReadThisCycle).Apply(c => c.DecrementColorValue());
								break;
							// Any other result flag is reported and ends the loop, together with
							// timeouts and reader errors.
							default:
								await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("DirectBulkGetEPCs({0}): {1}",
									_bulkReadingFor, Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)), EnumMessageType.Error));
								_tagReadingIsCancelled = true;
								break;
						}
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("DirectBulkGetEPCs({0}): {1}",
							_bulkReadingFor, Properties.Resources.Timeout), EnumMessageType.Error));
						_tagReadingIsCancelled = true;
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("DirectBulkGetEPCs({0}): {1}",
							_bulkReadingFor, Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)), EnumMessageType.Error));
					_tagReadingIsCancelled = true;
				}
			}
			if (extendedResultFlag != null)
			{
				(ok, s) = await SetExtendedResultFlag((tExtendedResultFlagMask)extendedResultFlag);
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(s, ok ? EnumMessageType.Info : EnumMessageType.Error));
			}
		}

		/// <summary>
		/// One automatic pass: carrier on, read one inventory round, carrier off. The carrier is
		/// switched off after any inventory failure once it was on, and any failure cancels the
		/// auto loop.
		/// </summary>
		private async Task CarrierOnReadCarrierOffTask()
		{
			// The carrier is switched by direct calls here, not through SetCarrierOnTask, so
			// CarrierOn and the power field are not changed during auto passes.
			var taskResult = await CarrierOnOffTask(tOnOffFlag.OOF_ON);
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResult.Timeout)
				{
					if (taskResult.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
					{
						// The inventory runs only once the reader has confirmed carrier-on with
						// RF_SUCCESS.
						var taskResultStartInventory = await StartInventoryTask();
						if (taskResultStartInventory.ReaderErrorCode == tReaderErrorCode.RRE_OK)
						{
							if (!taskResultStartInventory.Timeout)
							{
								if (taskResultStartInventory.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
								{
									var tagList = new List<tEPCListEntry>();
									ResultClass<StructOpenNoninventoriedTag> taskResultOpenNoninventoriedTag;
									do
									{
										taskResultOpenNoninventoriedTag = await OpenNoninventoriedTagTask(0);
										tagList.AddRange(taskResultOpenNoninventoriedTag.ResultData.EPCList);
									} while (taskResultOpenNoninventoriedTag != null &&
										taskResultOpenNoninventoriedTag.ReaderErrorCode == tReaderErrorCode.RRE_OK &&
										!taskResultOpenNoninventoriedTag.Timeout &&
										taskResultOpenNoninventoriedTag.ResultData.ResultFlag == tResultFlag.RF_SUCCESS);
									// The cycle update matches manual reading, but it works on the
									// auto list.
									_readTagsAuto.Apply(c =>
									{
										c.ReadThisCycle = false;
										c.IncrementCycles();
									});
									foreach (var tag in tagList)
									{
										var tagListEntryClass = _readTagsAuto.FirstOrDefault(c => c.EPC.Compare(tag.pEPC) && c.PortAndProperty == tag.ubPort);
										if (tagListEntryClass == null)
										{
											tagListEntryClass = new TagClass(tag.pEPC, tag.ubPort);
											tagListEntryClass.IncrementCycles();
											_readTagsAuto.Add(tagListEntryClass);
										}
										if (!tagListEntryClass.ReadThisCycle)
										{
											tagListEntryClass.ReadThisCycle = true;
											tagListEntryClass.ColorValue = TagClass.MaxColorValue;
											tagListEntryClass.RSSI = tag.ubRSSI;
											tagListEntryClass.IncrementReads();
										}
									}
									_readTagsAuto.Where(c => !c.ReadThisCycle).Apply(c => c.DecrementColorValue());
								}
								else
								{
									await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("StartInventory: " + Helper.TranslateResultFlag.Translate(taskResultStartInventory.ResultData.ResultFlag), EnumMessageType.Error));
									_tagReadingAutoIsCancelled = true;
								}
							}
							else
							{
								await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("StartInventory: " + Properties.Resources.Timeout, EnumMessageType.Error));
								_tagReadingAutoIsCancelled = true;
							}
						}
						else
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("StartInventory: " + Helper.TranslateReaderErrorCode.Translate(taskResultStartInventory.ReaderErrorCode), EnumMessageType.Error));
							_tagReadingAutoIsCancelled = true;
						}
						// The carrier-on reply variable is reused for the carrier-off reply, so
						// the checks and messages below refer to carrier-off.
						taskResult = await CarrierOnOffTask(tOnOffFlag.OOF_OFF);
						if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
						{
							if (!taskResult.Timeout)
							{
								// A successful carrier-off publishes nothing, which keeps the
								// status bar free of messages on every pass.
								if (taskResult.ResultData.ResultFlag != tResultFlag.RF_SUCCESS)
								{
									await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("CarrierOnOff({0}): {1}",
										tOnOffFlag.OOF_OFF, Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)), EnumMessageType.Error));
									_tagReadingAutoIsCancelled = true;
								}
							}
							else
							{
								await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("CarrierOnOff({0}): {1}",
									tOnOffFlag.OOF_OFF, Properties.Resources.Timeout), EnumMessageType.Error));
								_tagReadingAutoIsCancelled = true;
							}
						}
						else
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("CarrierOnOff({0}): {1}",
								tOnOffFlag.OOF_OFF, Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)), EnumMessageType.Error));
							_tagReadingAutoIsCancelled = true;
						}
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("CarrierOnOff({0}): {1}",
							tOnOffFlag.OOF_ON, Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)), EnumMessageType.Error));
						_tagReadingAutoIsCancelled = true;
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("CarrierOnOff({0}): {1}",
						tOnOffFlag.OOF_ON, Properties.Resources.Timeout), EnumMessageType.Error));
					_tagReadingAutoIsCancelled = true;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(string.Format("CarrierOnOff({0}): {1}",
					tOnOffFlag.OOF_ON, Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)), EnumMessageType.Error));
				_tagReadingAutoIsCancelled = true;
			}
		}

		/// <summary>
		/// Starts an inventory, then asks the reader for tag replies until it stops returning
		/// success, sending an authentication call for every tag of each reply before the next
		/// reply is requested. It then updates the OBU list like the other modes and returns
		/// whether the run counts as successful.
		/// </summary>
		private async Task<bool> AuthenticateOBUTask()
		{
			bool ok = false;
			var taskResultStartInventory = await StartInventoryTask();
			if (taskResultStartInventory.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResultStartInventory.Timeout)
				{
					if (taskResultStartInventory.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
					{
						// A new random generator and buffer are created on every call; the buffer
						// gets fresh bytes before each tag's authentication.
						var random = RandomNumberGenerator.Create();
						byte[] u8RxUidComplete = new byte[12];
						var tagList = new List<tEPCListEntry>();
						ResultClass<StructOpenNoninventoriedTag> taskResultOpenNoninventoriedTag;
						do
						{
							taskResultOpenNoninventoriedTag = await OpenNoninventoriedTagTask(0);
							if (taskResultOpenNoninventoriedTag.ReaderErrorCode == tReaderErrorCode.RRE_OK)
							{
								if (!taskResultOpenNoninventoriedTag.Timeout)
								{
									if (taskResultOpenNoninventoriedTag.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
									{
										// ok becomes true as soon as one reply succeeds; a later
										// failure in the same round can still set it to false.
										ok = true;
										foreach (var tag in taskResultOpenNoninventoriedTag.ResultData.EPCList)
										{
											random.GetBytes(u8RxUidComplete);
											// The reader's read count of each tag is passed as the
											// first argument of the authentication call.
											await TxSJ5511AuthenticateOBUTask(tag.uwReadCount, false, 0, u8RxUidComplete);
										}
										// Tags are added to the round list after their
										// authentication calls, so the list update below covers
										// every tag that was sent.
										tagList.AddRange(taskResultOpenNoninventoriedTag.ResultData.EPCList);
									}
									else
									{
										// A non-success flag ends the loop. It counts as a failure
										// only if it is the stop flag; other flags, such as the
										// end of the tag list, keep the result true.
										ok = taskResultOpenNoninventoriedTag.ResultData.ResultFlag != StopResultFlag;
										await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"OpenNoninventoriedTag: {taskResultOpenNoninventoriedTag.ResultData.ResultFlag}", EnumMessageType.Info));
									}
								}
								else
								{
									ok = false;
									await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("OpenNoninventoriedTag: " + Properties.Resources.Timeout, EnumMessageType.Info));
								}
							}
							else
							{
								ok = false;
								await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"OpenNoninventoriedTag: {taskResultOpenNoninventoriedTag.ReaderErrorCode}", EnumMessageType.Info));
							}
						} while (taskResultOpenNoninventoriedTag != null &&
							taskResultOpenNoninventoriedTag.ReaderErrorCode == tReaderErrorCode.RRE_OK &&
							!taskResultOpenNoninventoriedTag.Timeout &&
							taskResultOpenNoninventoriedTag.ResultData.ResultFlag == tResultFlag.RF_SUCCESS);
						_authenticateOBUAuto.Apply(c =>
						{
							c.ReadThisCycle = false;
							c.IncrementCycles();
						});
						foreach (var tag in tagList)
						{
							var tagListEntryClass = _authenticateOBUAuto.FirstOrDefault(c => c.EPC.Compare(tag.pEPC) && c.PortAndProperty == tag.ubPort);
							if (tagListEntryClass == null)
							{
								tagListEntryClass = new TagClass(tag.pEPC, tag.ubPort);
								tagListEntryClass.IncrementCycles();
								_authenticateOBUAuto.Add(tagListEntryClass);
							}
							if (!tagListEntryClass.ReadThisCycle)
							{
								tagListEntryClass.ReadThisCycle = true;
								tagListEntryClass.ColorValue = TagClass.MaxColorValue;
								tagListEntryClass.RSSI = tag.ubRSSI;
								// As in the continuous mode, the reported frequency is divided by
								// 1000; for example 902750 becomes 902.75.
								tagListEntryClass.Frequency = tag.udwFrequency / 1000.0;
								tagListEntryClass.IncrementReads();
							}
						}
						_authenticateOBUAuto.Where(c => !c.ReadThisCycle).Apply(c => c.DecrementColorValue());
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("StartInventory: " + Helper.TranslateResultFlag.Translate(taskResultStartInventory.ResultData.ResultFlag), EnumMessageType.Error));
						// The cancel field is written directly here; in the single mode no loop
						// reads it, so it only affects the Stop guard until the next start clears
						// it.
						_authenticateOBUAutoIsCancelled = true;
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("StartInventory: " + Properties.Resources.Timeout, EnumMessageType.Error));
					_authenticateOBUAutoIsCancelled = true;
				}
			}
			else
			{
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("StartInventory: " + Helper.TranslateReaderErrorCode.Translate(taskResultStartInventory.ReaderErrorCode), EnumMessageType.Error));
				_authenticateOBUAutoIsCancelled = true;
			}
			return ok;
		}
		#endregion

		#region Internal functions
		/// <summary>
		/// Switches the reader to direct mode when the tab opens and loads the antenna ports,
		/// communication standard and profile. Each step reports on its own, so a failed step
		/// leaves its value empty and the rest still run.
		/// </summary>
		protected override async Task OnActivateAsync(CancellationToken cancellationToken)
		{
			// The base activation runs first, before any reader call.
			await base.OnActivateAsync(cancellationToken);
			List<AntennaPortClass> antennaPorts = new List<AntennaPortClass>();
			CommunicationStandardClass communicationStandard = null;
			string communicationProfile = null;
			// Nothing is loaded when the reader is not connected, and the ports, standard and
			// profile keep the values of the last activation.
			if (GlobalReader.IsConnected)
			{
				IsBusy = true;
				// A failed switch to direct mode is reported, but the queries below are still
				// sent.
				var taskResultSetModeDirect = await SetModeTask(tCommandFunctionMode.CFM_DIRECT_MODE);
				if (taskResultSetModeDirect.ReaderErrorCode == tReaderErrorCode.RRE_OK)
				{
					if (!taskResultSetModeDirect.Timeout)
					{
						if (taskResultSetModeDirect.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode({tCommandFunctionMode.CFM_DIRECT_MODE}): {Properties.Resources.Successful}", EnumMessageType.Info), cancellationToken);
						}
						else
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode({tCommandFunctionMode.CFM_DIRECT_MODE}): {Helper.TranslateResultFlag.Translate(taskResultSetModeDirect.ResultData.ResultFlag)}", EnumMessageType.Error), cancellationToken);
						}
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode({tCommandFunctionMode.CFM_DIRECT_MODE}): {Properties.Resources.Timeout}", EnumMessageType.Error), cancellationToken);
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode({tCommandFunctionMode.CFM_DIRECT_MODE}): {Helper.TranslateReaderErrorCode.Translate(taskResultSetModeDirect.ReaderErrorCode)}", EnumMessageType.Error), cancellationToken);
				}
				var taskResultGetAntennaPorts = await GetAntennaListTask();
				if (taskResultGetAntennaPorts.ReaderErrorCode == tReaderErrorCode.RRE_OK)
				{
					if (!taskResultGetAntennaPorts.Timeout)
					{
						// Bits 0 to 3 of the port mask stand for antenna ports 1 to 4.
						if ((taskResultGetAntennaPorts.ResultData.AntennaPortMask & 0x01) == 0x01)
						{
							antennaPorts.Add(AntennaPortClass.AntennaPort1);
						}
						if ((taskResultGetAntennaPorts.ResultData.AntennaPortMask & 0x02) == 0x02)
						{
							antennaPorts.Add(AntennaPortClass.AntennaPort2);
						}
						if ((taskResultGetAntennaPorts.ResultData.AntennaPortMask & 0x04) == 0x04)
						{
							antennaPorts.Add(AntennaPortClass.AntennaPort3);
						}
						if ((taskResultGetAntennaPorts.ResultData.AntennaPortMask & 0x08) == 0x08)
						{
							antennaPorts.Add(AntennaPortClass.AntennaPort4);
						}
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetAntennaList: " + Properties.Resources.Successful, EnumMessageType.Info), cancellationToken);
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetAntennaList: " + Properties.Resources.Timeout, EnumMessageType.Error), cancellationToken);
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetAntennaList: " + Helper.TranslateReaderErrorCode.Translate(taskResultGetAntennaPorts.ReaderErrorCode), EnumMessageType.Error), cancellationToken);
				}
				var taskResultGetCommunicationStandard = await GetCommunicationStandardTask();
				if (taskResultGetCommunicationStandard.ReaderErrorCode == tReaderErrorCode.RRE_OK)
				{
					if (!taskResultGetCommunicationStandard.Timeout)
					{
						// The two enum values are compared as bytes, since they belong to
						// different enum types; no match leaves the standard null here.
						communicationStandard = GlobalReader.CommunicationStandards?.FirstOrDefault(c => (byte)c.Value == (byte)taskResultGetCommunicationStandard.ResultData.CommunicationStandard);
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetCommunicationStandard: " + Properties.Resources.Successful, EnumMessageType.Info), cancellationToken);
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetCommunicationStandard: " + Properties.Resources.Timeout, EnumMessageType.Error), cancellationToken);
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetCommunicationStandard: " + Helper.TranslateReaderErrorCode.Translate(taskResultGetCommunicationStandard.ReaderErrorCode), EnumMessageType.Error), cancellationToken);
				}
				var taskResultGetProfile = await GetProfileTask();
				if (taskResultGetProfile.ReaderErrorCode == tReaderErrorCode.RRE_OK)
				{
					if (!taskResultGetProfile.Timeout)
					{
						// The profile list is requested only after the profile number was read,
						// since the number is looked up in that list.
						var taskResultGetProfileList = await GetProfileListTask();
						if (taskResultGetProfileList.ReaderErrorCode == tReaderErrorCode.RRE_OK)
						{
							if (!taskResultGetProfileList.Timeout)
							{
								// If no profile in the list has this number, SingleOrDefault
								// returns null and reading its description throws; two entries
								// with the same number also throw.
								communicationProfile = $"{taskResultGetProfile.ResultData.ProfileNumber}: {taskResultGetProfileList.ResultData.ProfileList.SingleOrDefault(c => c.ubProfile == taskResultGetProfile.ResultData.ProfileNumber).sDescription}";
								await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetProfile: " + Properties.Resources.Successful, EnumMessageType.Info), cancellationToken);
							}
							else
							{
								await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetProfileList: " + Properties.Resources.Timeout, EnumMessageType.Error), cancellationToken);
							}
						}
						else
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetProfileList: " + Helper.TranslateReaderErrorCode.Translate(taskResultGetProfileList.ReaderErrorCode), EnumMessageType.Error), cancellationToken);
						}
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetProfile: " + Properties.Resources.Timeout, EnumMessageType.Error), cancellationToken);
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetProfile: " + Helper.TranslateReaderErrorCode.Translate(taskResultGetProfile.ReaderErrorCode), EnumMessageType.Error), cancellationToken);
				}
				// AntennaPort becomes the first loaded port, or null when no port bit is set,
				// which disables the Set antenna command.
				AntennaPorts = antennaPorts;
				AntennaPort = antennaPorts.FirstOrDefault();
				// If the reader's standard is not in the global list, the first entry of that list
				// is shown.
				CommunicationStandard = communicationStandard ?? GlobalReader.CommunicationStandards?.FirstOrDefault();
				// The profile stays null when any of the two profile queries failed.
				CommunicationProfile = communicationProfile;
				// IsBusy is cleared only inside the connected branch, since it was only set there.
				IsBusy = false;
			}
		}

		/// <summary>
		/// Runs in a fixed order: stop flags for running modes, carrier-off if the carrier is on,
		/// return to basic mode, then the base deactivation.
		/// </summary>
		protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
		{
			// Running loops are only flagged to stop here, not awaited, so carrier-off and the
			// mode switch may reach the reader while the last pass of a loop is still running.
			await Cancel(false).ConfigureAwait(false);
			if (GlobalReader.IsConnected)
			{
				IsBusy = true;
				// The carrier is switched off before going back to basic mode. The carrier state
				// and placeholder text are reset only when the mode switch succeeds.
				if (_carrierOn)
				{
					await SetCarrierOffTask().ConfigureAwait(false);
				}
				// The switch to basic mode is sent even when the carrier-off before it failed.
				var taskResult = await SetModeTask(tCommandFunctionMode.CFM_BASIC_MODE);
				if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
				{
					if (!taskResult.Timeout)
					{
						if (taskResult.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
						{
							// Turn off Carrier if no error occured
							CarrierOn = false;
							PowerAntennaPort = Properties.Resources.AvailableAfterCarrierOn;
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode({tCommandFunctionMode.CFM_BASIC_MODE}): {Properties.Resources.Successful}", EnumMessageType.Info), cancellationToken);
						}
						else
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode({tCommandFunctionMode.CFM_BASIC_MODE}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error), cancellationToken);
						}
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode({tCommandFunctionMode.CFM_BASIC_MODE}): {Properties.Resources.Timeout}", EnumMessageType.Error), cancellationToken);
					}
				}
				else
				{
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode({tCommandFunctionMode.CFM_BASIC_MODE}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error), cancellationToken);
				}
				IsBusy = false;
			}
			// The base deactivation runs last, after all reader work.
			await base.OnDeactivateAsync(close, cancellationToken);
		}

		/// <summary>
		/// Sets the cancel flags of every running mode. With waitForEnd it also polls every 100 ms
		/// until each mode reports that it is no longer busy. The flags are set directly, bypassing
		/// the setters that refresh the Stop commands.
		/// </summary>
		private async Task Cancel(bool waitForEnd)
		{
			if (_measureNoiseValueLoopIsBusy)
			{
				// The noise loop uses its busy flag as its stop flag, so clearing it through the
				// setter is all that is needed.
				MeasureNoiseValueLoopIsBusy = false;
			}
			if (_tagReadingIsBusy)
			{
				_tagReadingIsCancelled = true;
				// With waitForEnd the method checks the busy field every 100 ms; the mode's own
				// method clears that flag when its loop returns.
				while (waitForEnd && _tagReadingIsBusy)
					await Task.Delay(100);
			}
			if (_tagReadingAutoIsBusy)
			{
				_tagReadingAutoIsCancelled = true;
				while (waitForEnd && _tagReadingAutoIsBusy)
					await Task.Delay(100);
			}
			if (_authenticateOBUAutoIsBusy)
			{
				_authenticateOBUAutoIsCancelled = true;
				while (waitForEnd && _authenticateOBUAutoIsBusy)
					await Task.Delay(100);
			}
		}

		/// <summary>
		/// Reads the reader's extended result flag. ok is true only when the flag is present; a
		/// timeout or error returns null and an error message for the status bar.
		/// </summary>
		private static async Task<(bool ok, RRU4DotNet.tExtendedResultFlagMask? extendedResultFlag, string s)> GetExtendedResultFlag()
		{
			bool ok;
			tExtendedResultFlagMask? extendedResultFlag;
			string s;
			var taskResult = await GetExtendedResultFlagTask();
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResult.Timeout)
				{
					ok = true;
					extendedResultFlag = taskResult.ResultData.ExtendedResultFlag;
					s = "GetExtendedResultFlag: " + Properties.Resources.Successful;
				}
				else
				{
					ok = false;
					extendedResultFlag = null;
					s = "GetExtendedResultFlag: " + Properties.Resources.Timeout;
				}
			}
			else
			{
				ok = false;
				extendedResultFlag = null;
				s = "GetExtendedResultFlag: " + Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode);
			}
			return (ok, extendedResultFlag, s);
		}

		/// <summary>
		/// Writes the extended result flag and returns ok together with a status text. Only an
		/// RF_SUCCESS result counts as ok.
		/// </summary>
		private static async Task<(bool ok, string s)> SetExtendedResultFlag(tExtendedResultFlagMask extendedResultFlag)
		{
			bool ok;
			string s;
			var taskResult = await SetExtendedResultFlagTask(extendedResultFlag);
			if (taskResult.ReaderErrorCode == tReaderErrorCode.RRE_OK)
			{
				if (!taskResult.Timeout)
				{
					if (taskResult.ResultData.ResultFlag == tResultFlag.RF_SUCCESS)
					{
						ok = true;
						// The success text also passes through the result flag translation, so
						// both branches produce the same form of message.
						s = $"SetExtendedResultFlag({extendedResultFlag}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}";
					}
					else
					{
						ok = false;
						s = $"SetExtendedResultFlag({extendedResultFlag}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}";
					}
				}
				else
				{
					ok = false;
					s = $"SetExtendedResultFlag({extendedResultFlag}): {Properties.Resources.Timeout}";
				}
			}
			else
			{
				ok = false;
				s = $"SetExtendedResultFlag({extendedResultFlag}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}";
			}
			return (ok, s);
		}
		#endregion

		#region Message handler
		/// <summary>
		/// Only two message types change anything; all others fall through to the default branch.
		/// </summary>
		public async Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
		{
			switch (caliburnMessage.MessageType)
			{
				// The carrier state is cleared without sending anything to the reader, because it
				// is gone. Running modes are flagged to stop but not awaited.
				case Caliburn.EnumMessageType.ReaderDisconnected:
					// The placeholder is shown again before the carrier state is cleared, so the
					// field is right as soon as the guards refresh.
					PowerAntennaPort = Properties.Resources.AvailableAfterCarrierOn;
					CarrierOn = false;
					// Cancel is called without waiting, so this handler returns while loops may
					// still be finishing their current reader call.
					await Cancel(false);
					break;

				case Caliburn.EnumMessageType.DirectModePasswordEntered:
					// The field is never reset in this class, so the tab stays visible once the
					// message has arrived.
					_directModePasswordEntered = true;
					UpdateShowTab();
					break;

				default:
					break;
			}
		}
		#endregion

		#region Variables
		/// <summary>
		/// The reader reports this result flag when tag access is to stop; the authentication loops
		/// end on it and AuthenticateOBUTask treats it as a failed run.
		/// </summary>
		private const tResultFlag StopResultFlag = (tResultFlag)18;
		/// <summary>
		/// The reader reports this result flag with the last tag of a round; the OBU authentication
		/// inner loop ends when it sees it.
		/// </summary>
		private const tResultFlag LastTagResultFlag = (tResultFlag)8;
		private readonly IEventAggregator _eventAggregator;
		private readonly ApplicationSettings _applicationSettings;
		/// <summary>
		/// Set only by the password message; together with the development flag it decides ShowTab.
		/// </summary>
		private bool _directModePasswordEntered;
		private bool _isBusy;
		private bool _showTab;
		/// <summary>
		/// Stored as an int, so the slider value is always a whole number.
		/// </summary>
		private int _frequencySlider;
		private FrequencyClass _frequency;
		private List<AntennaPortClass> _antennaPorts;
		private AntennaPortClass _antennaPort;
		private bool _measureNoiseValueLoopIsBusy;
		private string _measurementValue;
		private readonly CollectionViewSource _frequenciesCollectionViewSource;
		private CommunicationStandardClass _communicationStandard;
		private string _communicationProfile;
		private readonly CollectionViewSource _readTagsCollectionViewSource;
		private readonly CollectionViewSource _readTagsAutoCollectionViewSource;
		private readonly CollectionViewSource _authenticateOBUAutoCollectionViewSource;
		/// <summary>
		/// Bulk reading starts with 500 until the user enters another value.
		/// </summary>
		private ushort _bulkReadingFor = 500;
		/// <summary>
		/// Read by most Can guards; it is changed through CarrierOn so that those guards are
		/// refreshed.
		/// </summary>
		private bool _carrierOn;
		/// <summary>
		/// Each mode has a busy and a cancel field. Guards read the busy fields, while loops read
		/// and sometimes write the cancel fields directly.
		/// </summary>
		private bool _tagReadingIsBusy;
		private bool _tagReadingIsCancelled;
		private bool _tagReadingAutoIsBusy;
		private bool _tagReadingAutoIsCancelled;
		private bool _authenticateOBUAutoIsBusy;
		private bool _authenticateOBUAutoIsCancelled;
		/// <summary>
		/// Holds one EPC array per successful authentication reply, from the reader task until the
		/// analyze task applies it.
		/// </summary>
		private readonly ConcurrentQueue<tEPCListEntry[]> _tagsAuthenticateOBUAuto = new ConcurrentQueue<tEPCListEntry[]>();
		private GlowState _setFrequencyGlowState;
		private GlowState _setAntennaGlowState;
		private GlowState _carrierOnGlowState;
		private GlowState _carrierOffGlowState;
		private GlowState _measureRxPowerGlowState;
		private GlowState _measureTxPowerGlowState;
		private GlowState _measureTemperatureGlowState;
		private GlowState _measureNoiseValueGlowState;
		private GlowState _measureNoiseValueLoopGlowState;
		private GlowState _measureVSWRGlowState;
		private GlowState _measureIsolationGlowState;
		private GlowState _measureIsolation2GlowState;
		private GlowState _powerAntennaPortGlowState;
		private GlowState _measurementValueGlowState;
		private GlowState _startTagReadingGlowState;
		private GlowState _stopTagReadingGlowState;
		private GlowState _clearTagReadingGlowState;
		private GlowState _startBulkTagReadingGlowState;
		private GlowState _startTagReadingAutoGlowState;
		private GlowState _singleTagReadingAutoGlowState;
		private GlowState _stopTagReadingAutoGlowState;
		private GlowState _clearTagReadingAutoGlowState;
		private GlowState _startAuthenticateOBUAutoGlowState;
		private GlowState _singleAuthenticateOBUAutoGlowState;
		private GlowState _stopAuthenticateOBUAutoGlowState;
		private GlowState _clearAuthenticateOBUAutoGlowState;
		#endregion
	}
}
