/*
 * Finds readers on the network for a flyout and hands the chosen address to the rest of the
 * application. CRRU4 searches for readers that have an IP address, and a DHCPProvider reports
 * readers that are still asking for one. When IsOpen turns true, the property-change handler
 * registers the found-reader callback, starts a search and starts the DHCP provider; when IsOpen
 * turns false, it stops all of them. Found readers go into ReadersWithIPAddress under _listLock
 * and are compared with the previous search to flag new ones. Picking an address publishes a
 * SearchForReaderResultClass and closes the flyout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Caliburn.Micro;
using static Glow.State;
using MahApps.Metro.Controls;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using RRU4DotNet;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
	/// <summary>
	/// MEF's NonShared policy gives every import its own instance, so lists, timer and DHCP
	/// provider are not shared between flyouts.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class FlyoutSearchForReaderViewModel : FlyoutBaseViewModel
	{
		public override string Header { get; } = Resources.SearchForReaders;
		public override Position Position => Position.Right;

		private bool _isBusy;
		public bool IsBusy
		{
			get => _isBusy;
			set => Set(ref _isBusy, value);
		}

		/// <summary>
		/// Set by SearchReaderIP to OK or Error depending on whether CRRU4 accepted the start of
		/// the search.
		/// </summary>
		private Glow.State.GlowState _searchGlowState;
		private Glow.State.GlowState _assignIPGlowState;

		/// <summary>
		/// The view filter only ORs into this flag, so once one reader has passed the filter the
		/// section stays expanded.
		/// </summary>
		private bool _readersWithoutIPAddressExpanded;

		private SearchForReaderClass? _searchForReader;
		private bool _ipAddressToAssignAsStringHasError;
		private readonly CollectionViewSource _readersWithoutIPAddressCollectionViewSource;
		private ReaderWithoutIPAddressClass? _readerWithoutIPAddress;

		/// <summary>
		/// The byte form and the string form of the address to give a DHCP reader; the
		/// IPAddressToAssignAsString setter keeps the bytes in step with valid text.
		/// </summary>
		private byte[] _ipAddressToAssign = LinuxConfigurationIPv4Class.Default.IPAddress.GetAddressBytes();
		private string _ipAddressToAssignAsString = LinuxConfigurationIPv4Class.Default.IPAddress.ToString();

		/// <summary>
		/// Readers seen by the DHCP provider; the UI shows them through
		/// ReadersWithoutIPAddressView, not directly.
		/// </summary>
		private readonly BindableCollection<ReaderWithoutIPAddressClass> _readersWithoutIPAddress = new BindableCollection<ReaderWithoutIPAddressClass>();
		private readonly DHCPProvider _dhcpProvider;

		/// <summary>
		/// Ends a search after 10 seconds; SearchReaderIP restarts it so each new search gets the
		/// full interval.
		/// </summary>
		private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer();
		/// <summary>
		/// Guards the reader lists, which are touched from thread-pool tasks, the search callback
		/// and DHCP provider events.
		/// </summary>
		private readonly object _listLock = new object();

		private readonly IDialogManager _dialogManager;
		private readonly IEventAggregator _eventAggregator;
		private readonly ApplicationSettings _applicationSettings;

		[ImportingConstructor]
		public FlyoutSearchForReaderViewModel(IDialogManager dialogManager, IEventAggregator eventAggregator, ApplicationSettings applicationSettings)
		{
			// The view model listens to its own PropertyChanged so that IsOpen changes can start
			// and stop searching.
			PropertyChanged += FlyoutSearchForReaderViewModelPropertyChanged;

			_dialogManager = dialogManager;
			_eventAggregator = eventAggregator;
			_applicationSettings = applicationSettings;

			// The provider gets the factory-defaults routine for readers without an address, so it
			// can invoke it itself.
			_dhcpProvider = new DHCPProvider(LoadFactoryDefaultsOnReaderWithoutIPAddressTask);

			_dispatcherTimer.Interval = TimeSpan.FromSeconds(10);
			_dispatcherTimer.Tick += (_, _) =>
			{
				CRRU4.StopSearchReaderIP();
				IsBusy = false;
			};

			_readersWithoutIPAddressCollectionViewSource = new CollectionViewSource
			{
				Source = _readersWithoutIPAddress
			};

			// Hides readers discovered only once: DiscoverCount 1 is filtered out, 2 or more is
			// shown and also expands the section.
			ReadersWithoutIPAddressView.Filter = c =>
			{
				var readerWithoutIpAddressClass = c as ReaderWithoutIPAddressClass;

				ReadersWithoutIPAddressExpanded |= readerWithoutIpAddressClass != null && readerWithoutIpAddressClass.DiscoverCount > 1;

				return readerWithoutIpAddressClass != null && readerWithoutIpAddressClass.DiscoverCount > 1;
			};

			// With live filtering, a rising DiscoverCount on an existing item re-runs the filter
			// without a manual refresh; views that cannot do this keep a static filter.
			if (ReadersWithoutIPAddressView is ICollectionViewLiveShaping liveView)
			{
				if (liveView.CanChangeLiveFiltering)
				{
					liveView.LiveFilteringProperties.Add(nameof(ReaderWithoutIPAddressClass.DiscoverCount));
					liveView.IsLiveFiltering = true;
				}
			}
		}

		~FlyoutSearchForReaderViewModel()
		{
			PropertyChanged -= FlyoutSearchForReaderViewModelPropertyChanged;
		}

		public BindableCollection<SearchForReaderClass> ReadersWithIPAddress { get; } = new BindableCollection<SearchForReaderClass>();
		/// <summary>
		/// Holds the results of the previous search so ResultHandlerFoundReaderIP can tell which
		/// readers are new.
		/// </summary>
		public BindableCollection<SearchForReaderClass> BackUpReadersWithIPAddress { get; } = new BindableCollection<SearchForReaderClass>();

		public SearchForReaderClass? SearchForReader
		{
			get => _searchForReader;
			set
			{
				// The three CanApply guards depend on the selected reader, so they are
				// re-announced whenever it changes.
				if (Set(ref _searchForReader, value))
				{
					NotifyOfPropertyChange(nameof(CanApplyIPv4Address));
					NotifyOfPropertyChange(nameof(CanApplyIPv6Address1));
					NotifyOfPropertyChange(nameof(CanApplyIPv6Address2));
				}
			}
		}

		public ICollectionView ReadersWithoutIPAddressView => _readersWithoutIPAddressCollectionViewSource.View;
		public ReaderWithoutIPAddressClass? ReaderWithoutIPAddress
		{
			get => _readerWithoutIPAddress;
			set
			{
				if (Set(ref _readerWithoutIPAddress, value))
					NotifyOfPropertyChange(nameof(CanAssignIPToDHCPReader));
			}
		}

		public bool ReadersWithoutIPAddressExpanded
		{
			get => _readersWithoutIPAddressExpanded;
			set => Set(ref _readersWithoutIPAddressExpanded, value);
		}

		public string IPAddressToAssignAsString
		{
			get => _ipAddressToAssignAsString;
			set
			{
				if (Set(ref _ipAddressToAssignAsString, value))
				{
					// Invalid text only sets the error flag; _ipAddressToAssign then keeps the
					// last valid bytes, which CanAssignIPToDHCPReader blocks from use.
					var isValid = IPAddress.TryParse(_ipAddressToAssignAsString, out var address);
					IPAddressToAssignAsStringHasError = !isValid;
					if (!IPAddressToAssignAsStringHasError)
					{
						_ipAddressToAssign = address!.GetAddressBytes();
					}
				}
			}
		}

		public bool IPAddressToAssignAsStringHasError
		{
			get => _ipAddressToAssignAsStringHasError;
			set
			{
				if (Set(ref _ipAddressToAssignAsStringHasError, value))
					NotifyOfPropertyChange(nameof(CanAssignIPToDHCPReader));
			}
		}

		public GlowState SearchGlowState
		{
			get => _searchGlowState;
			set => Set(ref _searchGlowState, value);
		}

		public GlowState AssignIPGlowState
		{
			get => _assignIPGlowState;
			set => Set(ref _assignIPGlowState, value);
		}

		public void Search()
		{
			// Runs on the thread pool and also clears the list of readers without an address.
			Task.Run(() => SearchReaderIP(true));
		}

		public void SetClipboardTextSerialNumber()
		{
			SetClipboardText(_searchForReader?.SerialNumber ?? string.Empty);
		}

		public void SetClipboardTextMacAddress()
		{
			SetClipboardText(_searchForReader?.MACAddressAsString ?? string.Empty);
		}

		/// <summary>
		/// Clipboard.SetText can throw while another process holds the clipboard, so this tries up
		/// to 10 times, 10 ms apart, and reports the last error only if every try failed.
		/// </summary>
		private async Task SetClipboardText(string text)
		{
			var done = false;
			string? error = null;

			for (var i = 0; i < 10 && !done; i++)
			{
				try
				{
					Clipboard.SetText(text);
					done = true;
				}
				catch (Exception exception)
				{
					error = exception.Message;
					await Task.Delay(10);
				}
			}

			if (error != null && !done)
				await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(error, EnumMessageType.Error));
		}

		/// <summary>
		/// Requires a selected DHCP reader that has no address assigned yet and valid address text.
		/// </summary>
		public bool CanAssignIPToDHCPReader => _readerWithoutIPAddress != null && _readerWithoutIPAddress.IPAddressToAssign == null && !_ipAddressToAssignAsStringHasError;
		public void AssignIPToDHCPReader()
		{
			if (_readerWithoutIPAddress != null)
			{
				// After handing over the bytes, the text is reset to the default, so the next
				// reader starts again from the default address.
				_readerWithoutIPAddress.IPAddressToAssign = _ipAddressToAssign;
				IPAddressToAssignAsString = LinuxConfigurationIPv4Class.Default.IPAddress.ToString();
			}
		}

		/// <summary>
		/// After a Yes, stops the search, shows the factory-defaults dialog for the selected
		/// reader's MAC, and afterwards registers ResultHandlerFoundReaderIP again as the
		/// found-reader callback.
		/// </summary>
		private async Task LoadFactoryDefaultsOnReaderWithIPAddressTask()
		{
			var windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.LoadFactoryDefaultsBroadcast1, null, MessageBoxImage.Question, MessageBoxButton.YesNo);
			var resultMessageBox = await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel);

			if (resultMessageBox == MessageBoxResult.Yes)
			{
				CRRU4.StopSearchReaderIP();
				IsBusy = false;

				var dialog = IoC.Get<WindowSetReaderToFactoryDefaultsViewModel>();
				dialog.SetMACAddress(_searchForReader?.MACAddress);

				await _dialogManager.ShowDialogAsync(dialog);

				CRRU4.SetResultHandlerFoundReaderIP(ResultHandlerFoundReaderIP);
			}
		}

		private void HighlightRRU()
		{
			// Stores the MAC in the settings at most once, then marks every listed entry with that
			// MAC and moves the selected entry to the top.
			if (_searchForReader != null)
			{
				if (_applicationSettings.HighlightRRUs.Contains(_searchForReader.MACAddressAsString) == false)
				{
					_applicationSettings.HighlightRRUs.Add(_searchForReader.MACAddressAsString);
				}

				// A local copy keeps the task working on this reader even if the selection changes
				// before the task runs.
				SearchForReaderClass searchForReader = _searchForReader;

				Task.Run(() =>
				{
					lock (_listLock)
					{
						ReadersWithIPAddress.Where(c => c.MACAddressAsString == searchForReader.MACAddressAsString).Apply(c => c.Highlight = true);
						ReadersWithIPAddress.Move(ReadersWithIPAddress.IndexOf(searchForReader), 0);
					}
				});
			}
		}

		private void UnhighlightRRU()
		{
			if (_searchForReader != null)
			{
				// Only the selected object's flag is cleared; it keeps its position in the list.
				_applicationSettings.HighlightRRUs.Remove(_searchForReader.MACAddressAsString);

				_searchForReader.Highlight = false;
			}
		}

		/// <summary>
		/// Same flow as the variant for readers with an address, but for the selected DHCP reader;
		/// the DHCP provider receives this method in the constructor.
		/// </summary>
		private async Task LoadFactoryDefaultsOnReaderWithoutIPAddressTask()
		{
			if (_readerWithoutIPAddress != null)
			{
				var windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.LoadFactoryDefaultsBroadcast1, null, MessageBoxImage.Question, MessageBoxButton.YesNo);
				var resultMessageBox = await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel);

				if (resultMessageBox == MessageBoxResult.Yes)
				{
					CRRU4.StopSearchReaderIP();
					IsBusy = false;

					var dialog = IoC.Get<WindowSetReaderToFactoryDefaultsViewModel>();
					dialog.SetMACAddress(_readerWithoutIPAddress.MACAddress);

					await _dialogManager.ShowDialogAsync(dialog);

					CRRU4.SetResultHandlerFoundReaderIP(ResultHandlerFoundReaderIP);
				}
			}
		}

		/// <summary>
		/// The IPv4 and the two IPv6 Apply actions each connect only to their own address, after
		/// the connectability check.
		/// </summary>
		public bool CanApplyIPv4Address => !string.IsNullOrWhiteSpace(_searchForReader?.IPAddrAsString);
		public async void ApplyIPv4Address()
		{
			if (_searchForReader != null)
			{
				if (await AskForConnectabilityFailure(_searchForReader.Connectable))
				{
					CloseViewModel(_searchForReader.IPAddrAsString, _searchForReader.Hostname);
				}
			}
		}

		public bool CanApplyIPv6Address1 => !string.IsNullOrWhiteSpace(_searchForReader?.IPv6Addr1AsString);
		public async void ApplyIPv6Address1()
		{
			if (_searchForReader != null)
			{
				if (await AskForConnectabilityFailure(_searchForReader.IPv6Connectable_1))
				{
					CloseViewModel(_searchForReader.IPv6Addr1AsString, _searchForReader.Hostname);
				}
			}
		}

		public bool CanApplyIPv6Address2 => !string.IsNullOrWhiteSpace(_searchForReader?.IPv6Addr2AsString);
		public async void ApplyIPv6Address2()
		{
			if (_searchForReader != null)
			{
				if (await AskForConnectabilityFailure(_searchForReader.IPv6Connectable_2))
				{
					CloseViewModel(_searchForReader.IPv6Addr2AsString, _searchForReader.Hostname);
				}
			}
		}

		/// <summary>
		/// Collects the three addresses with their connectability and keeps the non-blank ones.
		/// With only IPv4 set, that single address is used directly; with IPv4 and IPv6 1 set, two
		/// remain and a selection dialog opens. Cancelling it does nothing.
		/// </summary>
		public async void ApplyIPAddress()
		{
			if (_searchForReader != null)
			{
				if (!string.IsNullOrWhiteSpace(_searchForReader.IPAddrAsString)
				    || !string.IsNullOrWhiteSpace(_searchForReader.IPv6Addr1AsString)
				    || !string.IsNullOrWhiteSpace(_searchForReader.IPv6Addr2AsString))
				{
					var ipAddresses = new List<(string, tConnectable)>
					{
						(_searchForReader.IPAddrAsString, _searchForReader.Connectable),
						(_searchForReader.IPv6Addr1AsString, _searchForReader.IPv6Connectable_1),
						(_searchForReader.IPv6Addr2AsString, _searchForReader.IPv6Connectable_2)
					};

					var nonNullIPAddresses = ipAddresses.Where(c => !string.IsNullOrWhiteSpace(c.Item1)).ToList();

					if (nonNullIPAddresses.Count == 1)
					{
						if (await AskForConnectabilityFailure(nonNullIPAddresses[0].Item2))
						{
							CloseViewModel(nonNullIPAddresses[0].Item1, _searchForReader.Hostname);
						}
					}
					else
					{
						var windowSelectIPAddressViewModel = new WindowSelectIPAddressViewModel(nonNullIPAddresses);
						var selectedIPAddress = await _dialogManager.ShowDialogAsync(windowSelectIPAddressViewModel);

						if (selectedIPAddress.HasValue)
						{
							if (await AskForConnectabilityFailure(selectedIPAddress.Value.Item2))
							{
								CloseViewModel(selectedIPAddress.Value.Item1, _searchForReader.Hostname);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true unless the address is marked CONNECTABLE_FAILED and the user answers No to
		/// continuing anyway.
		/// </summary>
		private async Task<bool> AskForConnectabilityFailure(tConnectable connectable)
		{
			var result = false;

			if (connectable == tConnectable.CONNECTABLE_FAILED)
			{
				var windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.YouCantConnectToThisIP, $"{Resources.Continue}?", MessageBoxImage.Question, MessageBoxButton.YesNo);
				var resultMessageBox = await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel);

				if (resultMessageBox == MessageBoxResult.Yes)
				{
					result = true;
				}
			}
			else
			{
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Once the reader has been sent its address, it leaves the DHCP list. After a 3-second
		/// pause, a new search runs that keeps the other DHCP readers, so the reader can show up
		/// with its address.
		/// </summary>
		private void OnDHCPProviderOnACKSent(object? sender, ReaderWithoutIPAddressClass readerWithoutIPAddress)
		{
			_readersWithoutIPAddress.Remove(readerWithoutIPAddress);

			Thread.Sleep(3000);

			SearchReaderIP(false);
		}

		private void OnDHCPProviderOnDiscoverCountChanged(object? sender, ReaderWithoutIPAddressClass arg)
		{
			// Adds a reader only once per MAC; later DiscoverCount changes on the same object
			// reach the view through live filtering.
			lock (_listLock)
			{
				if (_readersWithoutIPAddress.FirstOrDefault(c => c.MACAddressAsString == arg.MACAddressAsString) == null)
				{
					_readersWithoutIPAddress.Add(arg);
				}
			}
		}

		/// <summary>
		/// Maps IsOpen to starting or stopping the search and the DHCP provider.
		/// </summary>
		private void FlyoutSearchForReaderViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IsOpen))
			{
				if (IsOpen)
				{
					OnActivateAsync();
				}
				else
				{
					OnDeactivateAsync();
				}
			}
		}

		private void SearchReaderIP(bool clearReadersWithoutIPAddress)
		{
			IsBusy = true;

			// The current results become the backup before the list is emptied, so the next
			// results can be compared against them.
			lock (_listLock)
			{
				BackUpReadersWithIPAddress.Clear();
				BackUpReadersWithIPAddress.AddRange(ReadersWithIPAddress);
				ReadersWithIPAddress.Clear();
			}

			_dispatcherTimer.Stop();
			_dispatcherTimer.Start();

			if (clearReadersWithoutIPAddress)
			{
				_readersWithoutIPAddress.Clear();
			}

			SearchGlowState = CRRU4.StartSearchReaderIP() == tReaderErrorCode.READERERR_SUCCESS ? GlowState.OK : GlowState.Error;
		}

		/// <summary>
		/// Setting IsOpen to false is what the property-change handler watches to stop the search
		/// and the DHCP provider.
		/// </summary>
		private void CloseViewModel(string ipAddress, string name, bool directConnect = false)
		{
			_eventAggregator.PublishOnCurrentThreadAsync(new SearchForReaderResultClass(ipAddress, name, directConnect));

			IsOpen = false;
		}

		private void OnActivateAsync()
		{
			// The callback is registered before the search starts, and the handlers before the
			// provider starts, so no early result is missed.
			CRRU4.SetResultHandlerFoundReaderIP(ResultHandlerFoundReaderIP);

			SearchReaderIP(true);

			_dhcpProvider.DiscoverCountChanged += OnDHCPProviderOnDiscoverCountChanged;
			_dhcpProvider.ACKSent += OnDHCPProviderOnACKSent;
			_dhcpProvider.Start();
		}

		/// <summary>
		/// Undoes the activation, and removes the handlers so a later reopening does not subscribe
		/// them twice.
		/// </summary>
		private void OnDeactivateAsync()
		{
			CRRU4.StopSearchReaderIP();
			_dispatcherTimer.Stop();

			_dhcpProvider.Stop();
			_dhcpProvider.ACKSent -= OnDHCPProviderOnACKSent;
			_dhcpProvider.DiscoverCountChanged -= OnDHCPProviderOnDiscoverCountChanged;
		}

		private void ResultHandlerFoundReaderIP(tFoundReaderIP foundReaderIP)
		{
			var readerWithIPAddress = new SearchForReaderClass(foundReaderIP, HighlightRRU, UnhighlightRRU, LoadFactoryDefaultsOnReaderWithIPAddressTask);

			lock (_listLock)
			{
				// Entries are unique by MAC and interface, so a reader seen on two interfaces is
				// listed twice.
				if (ReadersWithIPAddress.FirstOrDefault(c => c.MACAddressAsString == readerWithIPAddress.MACAddressAsString && c.Interface == readerWithIPAddress.Interface) == null)
				{
					// With an empty backup, as on the first search, no reader is flagged as new.
					if (BackUpReadersWithIPAddress.Any() && !BackUpReadersWithIPAddress.Any(c => c.MACAddressAsString == readerWithIPAddress.MACAddressAsString && c.Interface == readerWithIPAddress.Interface))
					{
						readerWithIPAddress.NewReader = true;
					}

					// Readers whose MAC is stored in the settings are marked and placed at the
					// top; all others are appended.
					if (_applicationSettings.HighlightRRUs.Contains(readerWithIPAddress.MACAddressAsString))
					{
						readerWithIPAddress.Highlight = true;
						ReadersWithIPAddress.Insert(0, readerWithIPAddress);
					}
					else
					{
						readerWithIPAddress.Highlight = false;
						ReadersWithIPAddress.Add(readerWithIPAddress);
					}
				}
			}
		}
	}
}
