/*
 * Reads and writes two KBRPT settings of the reader, the socket listen mode and backward
 * compatibility, through RRU4Configurator calls that exchange small XML documents.
 * GetConfigurationTask sends a request that names both elements with empty content and parses the
 * values out of the XML reply. SetConfigurationTask sends only the elements that the connection
 * and the reader version allow. Activation and GetConfiguration load the values, SetConfiguration
 * writes and then reloads them, and each wraps its work in IsBusy. Two glow states report the last
 * read and the last write separately.
 */
using static Glow.State;
using ReaderFunctionsClass;
using ReaderStartV3.Globals;
using RRU4DotNet;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace ReaderStartV3.ViewModels {
	[Export(typeof(WindowConnectionConfigViewModel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	class WindowConnectionConfigViewModel : Caliburn.DialogViewModel {

		public IGlobalReader GlobalReader { get; }

		bool _isBusy;
		bool _secureConnectionOn;
		bool _backwardCompatibility;
		GlowState _getConfigurationGlowState;
		GlowState _setConfigurationGlowState;
		public bool IsBusy { get { return _isBusy; } set { Set(ref _isBusy, value); } }
		public bool SecureConnectionOn { get { return _secureConnectionOn; } set { Set(ref _secureConnectionOn, value); } }
		public bool BackwardCompatibility { get { return _backwardCompatibility; } set { Set(ref _backwardCompatibility, value); } }
		public GlowState GetConfigurationGlowState { get { return _getConfigurationGlowState; } set { Set(ref _getConfigurationGlowState, value); } }
		public GlowState SetConfigurationGlowState { get { return _setConfigurationGlowState; } set { Set(ref _setConfigurationGlowState, value); } }

		[ImportingConstructor] //PartCreationPolicy is needed!
		WindowConnectionConfigViewModel(IGlobalReader globalReader) {
			GlobalReader = globalReader;
		}

		public async void GetConfiguration() {
			IsBusy = true;
			await GetConfigurationTask();
			IsBusy = false;
		}

		public async void SetConfiguration() {
			IsBusy = true;
			await SetConfigurationTask();
			// Reloads after writing, whether or not the write succeeded, so the shown values are
			// what the reader now reports.
			await GetConfigurationTask();
			IsBusy = false;
		}

		async Task GetConfigurationTask() {
			// Both start as false, so a failed or unparsable reply shows both options off; the
			// assignments at the end always run.
			var secureConnectionOn = false;
			var backwardCompatibility = false;
			byte[] rruConfigurationBytes;
			using (var ms = new MemoryStream()) {
				using (var xw = XmlWriter.Create(ms, App.XmlWriterSettingsReader)) {
					await xw.WriteStartDocumentAsync();
					await xw.WriteStartElementAsync(null, "RRU4Configuration", null);
					await xw.WriteStartElementAsync(null, "KBRPT", null);
					// A null value writes an empty element, which only names the setting to read.
					await xw.WriteElementStringAsync(null, "SocketListenMode", null, null);
					await xw.WriteElementStringAsync(null, "BackwardCompatibility", null, null);
					await xw.WriteEndElementAsync();
					await xw.WriteEndElementAsync();
					await xw.WriteEndDocumentAsync();
					await xw.FlushAsync();
				}
				await ms.FlushAsync();
				rruConfigurationBytes = ms.ToArray();
			}

			var res = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetConfig, rruConfigurationBytes);
			if (res.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
				if (!res.Timeout)
					if (res.ResultFlag == tResultFlag.FLAG_SUCCESS) 
						if (res.ResultData?.Length > 0)
							try {
								var resultDataDocument = new XmlDocument();
								using (var ms = new MemoryStream(res.ResultData)) {
									resultDataDocument.Load(ms);
									// Secure connection is on when bit 0 of SocketListenMode is
									// clear: 0 or 2 gives on, 1 or 3 gives off. A missing or
									// non-numeric element leaves the default.
									if (int.TryParse(resultDataDocument.SelectSingleNode("RRU4Configuration/KBRPT/SocketListenMode")?.InnerText, out int socketListenMode)) secureConnectionOn = (socketListenMode & 1) != 1;
									// The same int is reused; any positive value means backward
									// compatibility is on.
									if (int.TryParse(resultDataDocument.SelectSingleNode("RRU4Configuration/KBRPT/BackwardCompatibility")?.InnerText, out socketListenMode)) backwardCompatibility = socketListenMode > 0;
								}
								GetConfigurationGlowState = GlowState.OK;
							} catch (Exception) {
								// Any exception while loading or querying the reply XML marks the
								// read as failed.
								GetConfigurationGlowState = GlowState.Error;
							}
						else GetConfigurationGlowState = GlowState.Error;
					else GetConfigurationGlowState = GlowState.Error;
				else GetConfigurationGlowState = GlowState.Error;
			else GetConfigurationGlowState = GlowState.Error;
			SecureConnectionOn = secureConnectionOn;
			BackwardCompatibility = backwardCompatibility;
		}

		async Task SetConfigurationTask() {
			byte[] rruConfigurationBytes;
			using (var ms = new MemoryStream()) {
				using (var xw = XmlWriter.Create(ms, App.XmlWriterSettingsReader)) {
					await xw.WriteStartDocumentAsync();
					await xw.WriteStartElementAsync(null, "RRU4Configuration", null);
					await xw.WriteStartElementAsync(null, "KBRPT", null);
					// The inverse of the read mapping: on is written as "0", off as "1". The
					// element is sent only over a secure connection or in development mode.
					if (GlobalReader.IsSecureConnected || GlobalDevelopment.DevelopmentTrue) await xw.WriteElementStringAsync(null, "SocketListenMode", null, _secureConnectionOn ? "0" : "1");
					// Sent only when LinuxVersion.GreaterEqual_3_0_4 is true or in development
					// mode; otherwise the setting is left out of the request.
					if (GlobalReader.LinuxVersion.GreaterEqual_3_0_4 || GlobalDevelopment.DevelopmentTrue) await xw.WriteElementStringAsync(null, "BackwardCompatibility", null, _backwardCompatibility ? "1" : "0");
					await xw.WriteEndElementAsync();
					await xw.WriteEndElementAsync();
					await xw.WriteEndDocumentAsync();
					await xw.FlushAsync();
				}
				await ms.FlushAsync();
				rruConfigurationBytes = ms.ToArray();
			}

			var res = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetConfig, rruConfigurationBytes);
			// Only error code, timeout and result flag are checked; SetConfig's reply data is not
			// read.
			if (res.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
				if (!res.Timeout)
					if (res.ResultFlag == tResultFlag.FLAG_SUCCESS)
						SetConfigurationGlowState = GlowState.OK;
					else SetConfigurationGlowState = GlowState.Error;
				else SetConfigurationGlowState = GlowState.Error;
			else SetConfigurationGlowState = GlowState.Error;
		}

		public void CloseDialog() {
			TryClose();
		}

		/// <summary>
		/// Loads the current values each time the dialog is activated.
		/// </summary>
		protected override async Task OnActivateAsync(CancellationToken cancellationToken) {
			IsBusy = true;
			await GetConfigurationTask();
			IsBusy = false;
		}
	}
}
