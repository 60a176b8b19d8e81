/*
 * Reads and writes the reader's access-manager values (heartbeat, hardware key, license key,
 * release key) and reloads GPIO card lists when the license key changes. Each private task sends
 * one command through ReaderFunctions.AccessManagerTask, then checks the result in a fixed order:
 * reader error code, timeout, result flag, and finally payload length. Every outcome publishes one
 * StatusDataClass message on the event aggregator and sets that command's glow state to OK or
 * Warning. The public overrides set IsBusy around a task. Setting the license key reads it back
 * afterwards, and a successful release-key read also re-reads the hardware and license keys.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using static Glow.State;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using ReaderStartV3.ViewModels.Apps.LicenseManagement;
using ReaderStartV3LicenseManagement;
using RRU4DotNet;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
	internal partial class AppAccessManagerViewModel :
		AppLicenseManagementClass,
		IHandle<CaliburnMessageClass>
	{
		#region Reader Functions: getheartbeat

		/// <summary>
		/// Only the first failing check publishes a message, so one call yields exactly one status
		/// entry. Heartbeat is assigned only on full success; on any failure it keeps whatever
		/// value it held before.
		/// </summary>
		private async Task GetHeartbeatTask()
		{
			ReaderFunctions.AppResultClass readerFunctionResult =
				await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.GetHeartbeat, null);

			if (readerFunctionResult.ReaderErrorCode == tReaderErrorCode.RREC_NoError)
			{
				if (readerFunctionResult.Timeout == false)
				{
					if (readerFunctionResult.ResultFlag == tResultFlag.RF_OK)
					{
						// The payload must hold at least four bytes; any bytes past the fourth are
						// ignored.
						if (readerFunctionResult.ResultData?.Length > 3)
						{
							// The payload is assembled little-endian. For example, bytes 10 27 00
							// 00 (hex) give 0x00002710, which is 10000.
							uint result = readerFunctionResult.ResultData[0];
							result |= (uint) readerFunctionResult.ResultData[1] << 8;
							result |= (uint) readerFunctionResult.ResultData[2] << 16;
							result |= (uint) readerFunctionResult.ResultData[3] << 24;
							Heartbeat = result;

							await this._eventAggregator.PublishOnCurrentThreadAsync(
								new StatusDataClass(Name + @": " + "GetHeartbeat" + @": " + Resources.Successful,
									EnumMessageType.Info));

							GetHeartbeatGlowState = GlowState.OK;
						}
						else
						{
							await this._eventAggregator.PublishOnCurrentThreadAsync(
								new StatusDataClass(Name + @": " + "GetHeartbeat" + @": " + Resources.NoData,
									EnumMessageType.Error));

							GetHeartbeatGlowState = GlowState.Warning;
						}
					}
					else
					{
						await this._eventAggregator.PublishOnCurrentThreadAsync(
							new StatusDataClass(
								Name + @": " + "GetHeartbeat" + @": " +
								TranslateResultFlag.Translate(readerFunctionResult.ResultFlag),
								EnumMessageType.Error));

						GetHeartbeatGlowState = GlowState.Warning;
					}
				}
				else
				{
					await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
						Name + @": " + "GetHeartbeat" + @": " + Resources.Timeout,
						EnumMessageType.Error));

					GetHeartbeatGlowState = GlowState.Warning;
				}
			}
			else
			{
				await this._eventAggregator.PublishOnCurrentThreadAsync(
					new StatusDataClass(
						Name + @": " + "GetHeartbeat" + @": " +
						TranslateReaderErrorCode.Translate(readerFunctionResult.ReaderErrorCode),
						EnumMessageType.Error));

				GetHeartbeatGlowState = GlowState.Warning;
			}
		}

		#endregion

		#region Reader Functions: setheartbeat

		/// <summary>
		/// Sends the current _heartbeat field to the reader, using the same little-endian layout
		/// that GetHeartbeatTask decodes. It does not read the value back, so Heartbeat shows the
		/// requested value even if the write fails.
		/// </summary>
		private async Task SetHeartbeatTask()
		{
			byte[] txdata = new byte[4];
			// The byte casts keep only the low 8 bits of each shifted value. For example, 10000
			// (0x2710) is sent as 10 27 00 00.
			txdata[0] = (byte) this._heartbeat;
			txdata[1] = (byte) (this._heartbeat >> 8);
			txdata[2] = (byte) (this._heartbeat >> 16);
			txdata[3] = (byte) (this._heartbeat >> 24);

			ReaderFunctions.AppResultClass readerFunctionResult =
				await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.SetHeartbeat, txdata);

			if (readerFunctionResult.ReaderErrorCode == tReaderErrorCode.RREC_NoError)
			{
				if (readerFunctionResult.Timeout == false)
				{
					if (readerFunctionResult.ResultFlag == tResultFlag.RF_OK)
					{
						await this._eventAggregator.PublishOnCurrentThreadAsync(
							new StatusDataClass(Name + @": " + "SetHeartbeat" + @": " + Resources.Successful,
								EnumMessageType.Info));

						SetHeartbeatGlowState = GlowState.OK;
					}
					else
					{
						await this._eventAggregator.PublishOnCurrentThreadAsync(
							new StatusDataClass(
								Name + @": " + "SetHeartbeat" + @": " +
								TranslateResultFlag.Translate(readerFunctionResult.ResultFlag),
								EnumMessageType.Error));

						SetHeartbeatGlowState = GlowState.Warning;
					}
				}
				else
				{
					await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
						Name + @": " + "SetHeartbeat" + @": " + Resources.Timeout,
						EnumMessageType.Error));

					SetHeartbeatGlowState = GlowState.Warning;
				}
			}
			else
			{
				await this._eventAggregator.PublishOnCurrentThreadAsync(
					new StatusDataClass(
						Name + @": " + "SetHeartbeat" + @": " +
						TranslateReaderErrorCode.Translate(readerFunctionResult.ReaderErrorCode),
						EnumMessageType.Error));

				SetHeartbeatGlowState = GlowState.Warning;
			}
		}
		#endregion

		#region License Manager

		#region Reader Functions: gethardwarekey

		/// <summary>
		/// IsBusy stays true until the read and its status message have completed.
		/// </summary>
		public override async Task GetHardwareKey()
		{
			IsBusy = true;

			await this.GetHardwareKeyTask();

			IsBusy = false;
		}

		/// <summary>
		/// hardwareKey starts as null and is written to HardwareKey on every path, so any failure
		/// clears a previously shown key rather than leaving it stale.
		/// </summary>
		private async Task GetHardwareKeyTask()
		{
			string hardwareKey = null;

			ReaderFunctions.AppResultClass readerFunctionResult =
				await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.GetHardwareKey, null);

			if (readerFunctionResult.ReaderErrorCode == tReaderErrorCode.RREC_NoError)
			{
				if (readerFunctionResult.Timeout == false)
				{
					if (readerFunctionResult.ResultFlag == tResultFlag.RF_OK)
					{
						if (readerFunctionResult.ResultData?.Length > 0)
						{
							// The whole payload is decoded as ASCII, and only trailing NUL padding
							// is removed. For example, "ABC\0\0" becomes "ABC"; a NUL in the
							// middle would stay in the string.
							hardwareKey = Encoding.ASCII.GetString(readerFunctionResult.ResultData).TrimEnd('\0');

							GetHardwareKeyGlowState = GlowState.OK;

							await this._eventAggregator.PublishOnCurrentThreadAsync(
								new StatusDataClass(Name + @": " + "GetHardwareKey" + @": " + Resources.Successful,
									EnumMessageType.Info));
						}
						else
						{
							GetHardwareKeyGlowState = GlowState.Warning;

							await this._eventAggregator.PublishOnCurrentThreadAsync(
								new StatusDataClass(Name + @": " + "GetHardwareKey" + @": " + Resources.NoData,
									EnumMessageType.Error));
						}
					}
					else
					{
						// When the result flag is not OK, any payload is treated as
						// reader-supplied text and appended after the translated flag. When there
						// is no payload, message stays null and adds nothing to the concatenation.
						string message = null;
						if (readerFunctionResult.ResultData?.Length > 0)
						{
							message = @": " + Encoding.ASCII.GetString(readerFunctionResult.ResultData).TrimEnd('\0');
						}

						await this._eventAggregator.PublishOnCurrentThreadAsync(
							new StatusDataClass(
								Name + @": " + "GetHardwareKey" + @": " +
								TranslateResultFlag.Translate(readerFunctionResult.ResultFlag) + message,
								EnumMessageType.Error));

						GetHardwareKeyGlowState = GlowState.Warning;
					}
				}
				else
				{
					await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
						Name + @": " + "GetHardwareKey" + @": " + Resources.Timeout,
						EnumMessageType.Error));

					GetHardwareKeyGlowState = GlowState.Warning;
				}
			}
			else
			{
				await this._eventAggregator.PublishOnCurrentThreadAsync(
					new StatusDataClass(
						Name + @": " + "GetHardwareKey" + @": " +
						TranslateReaderErrorCode.Translate(readerFunctionResult.ReaderErrorCode),
						EnumMessageType.Error));

				GetHardwareKeyGlowState = GlowState.Warning;
			}

			HardwareKey = hardwareKey;
		}

		#endregion

		#region Reader Functions: getlicensekey

		public override async Task GetLicenseKey()
		{
			IsBusy = true;

			await this.GetLicenseKeyTask();

			IsBusy = false;
		}

		/// <summary>
		/// Parses a payload laid out as: a NUL-terminated ASCII key, one key-type byte, 4 bytes of
		/// license data, 4 bytes of demo data, and one license-type byte. The multi-byte fields are
		/// little-endian. The locals start at empty or invalid defaults and are copied to the
		/// properties on every path, so a failed read resets all five.
		/// </summary>
		private async Task GetLicenseKeyTask()
		{
			string licenseKey = null;
			LicenseKeyType licenseKeyType = LicenseKeyType.RLKT_EMPTY;
			uint licenseData = 0;
			uint licenseDataDemo = 0;
			LicenseType licenseType = LicenseType.RLT_INVALID;

			ReaderFunctions.AppResultClass readerFunctionResult =
				await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.GetLicenseKey, null);

			if (readerFunctionResult.ReaderErrorCode == tReaderErrorCode.RREC_NoError)
			{
				if (readerFunctionResult.Timeout == false)
				{
					if (readerFunctionResult.ResultFlag == tResultFlag.RF_OK)
					{
						// At least six bytes are required to attempt parsing. Each later field is
						// still read only if enough bytes remain after the previous one.
						if (readerFunctionResult.ResultData?.Length > 5)
						{
							int rxLength = readerFunctionResult.ResultData.Length;
							int rxOffset = 0;

							// Looks for the key's NUL terminator, starting at the current read
							// offset.
							int index = Array.IndexOf(readerFunctionResult.ResultData, (byte) 0, rxOffset);
							if (index != -1)
							{
								// Incrementing turns the terminator's position into a byte count
								// that includes the NUL, which TrimEnd then strips. For example,
								// with "AB\0" the NUL is at index 2, so 3 bytes are consumed, the
								// key is "AB", and parsing continues at offset 3.
								index++;
								licenseKey = Encoding.ASCII
									.GetString(readerFunctionResult.ResultData, rxOffset, index)
									.TrimEnd('\0');

								rxLength = rxLength - index;
								rxOffset = rxOffset + index;
							}
							else
							{
								// Without a terminator, no field can be located; the key stays
								// null and every later field keeps its default.
								rxLength = 0;
							}

							if (rxLength >= 1)
							{
								licenseKeyType = (LicenseKeyType) readerFunctionResult.ResultData[rxOffset];

								rxLength = rxLength - 1;
								rxOffset = rxOffset + 1;
							}
							else
							{
								// Zeroing rxLength makes every later length check fail, so once
								// one field is short, all fields after it keep their defaults.
								rxLength = 0;
							}

							if (rxLength >= 4)
							{
								// Worked example: a 13-byte payload "AB\0", then 01, then 10 27 00
								// 00, then 4 demo bytes, then 02. The type byte sits at offset 3,
								// the license data at offsets 4 to 7 (giving 10000), the demo data
								// at 8 to 11, and the license type at offset 12.
								licenseData = readerFunctionResult.ResultData[rxOffset]
								              | (uint) readerFunctionResult.ResultData[rxOffset + 1] << 8
								              | (uint) readerFunctionResult.ResultData[rxOffset + 2] << 16
								              | (uint) readerFunctionResult.ResultData[rxOffset + 3] << 24;

								rxLength = rxLength - 4;
								rxOffset = rxOffset + 4;
							}
							else
							{
								rxLength = 0;
							}

							if (rxLength >= 4)
							{
								licenseDataDemo = readerFunctionResult.ResultData[rxOffset]
								                  | (uint) readerFunctionResult.ResultData[rxOffset + 1] << 8
								                  | (uint) readerFunctionResult.ResultData[rxOffset + 2] << 16
								                  | (uint) readerFunctionResult.ResultData[rxOffset + 3] << 24;

								rxLength = rxLength - 4;
								rxOffset = rxOffset + 4;
							}
							else
							{
								rxLength = 0;
							}

							if (rxLength >= 1)
							{
								// The byte is cast without checking that it matches a defined
								// LicenseType member.
								licenseType = (LicenseType) readerFunctionResult.ResultData[rxOffset];
							}

							// Success is reported even when trailing fields were missing and left
							// at their defaults.
							await this._eventAggregator.PublishOnCurrentThreadAsync(
								new StatusDataClass(Name + @": " + "GetLicenseKey" + @": " + Resources.Successful,
									EnumMessageType.Info));

							GetLicenseKeyGlowState = GlowState.OK;
						}
						else
						{
							await this._eventAggregator.PublishOnCurrentThreadAsync(
								new StatusDataClass(Name + @": " + "GetLicenseKey" + @": " + Resources.NoData,
									EnumMessageType.Error));

							GetLicenseKeyGlowState = GlowState.Warning;
						}
					}
					else
					{
						string message = null;
						if (readerFunctionResult.ResultData?.Length > 0)
						{
							message = @": " + Encoding.ASCII.GetString(readerFunctionResult.ResultData)
								.TrimEnd('\0');
						}

						await this._eventAggregator.PublishOnCurrentThreadAsync(
							new StatusDataClass(
								Name + @": " + "GetLicenseKey" + @": " +
								TranslateResultFlag.Translate(readerFunctionResult.ResultFlag) + message,
								EnumMessageType.Error));

						GetLicenseKeyGlowState = GlowState.Warning;
					}
				}
				else
				{
					await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
						Name + @": " + "GetLicenseKey" + @": " + Resources.Timeout,
						EnumMessageType.Error));

					GetLicenseKeyGlowState = GlowState.Warning;
				}
			}
			else
			{
				await this._eventAggregator.PublishOnCurrentThreadAsync(
					new StatusDataClass(
						Name + @": " + "GetLicenseKey" + @": " +
						TranslateReaderErrorCode.Translate(readerFunctionResult.ReaderErrorCode),
						EnumMessageType.Error));

				GetLicenseKeyGlowState = GlowState.Warning;
			}

			LicenseKey = licenseKey;
			LicenseKeyType = licenseKeyType;
			LicenseData = licenseData;
			LicenseDataDemo = licenseDataDemo;
			LicenseType = licenseType;

			// These notifications make bindings re-evaluate the CanLogSaveToCSV and
			// CanLogSaveToXML guards after the license fields are replaced.
			NotifyOfPropertyChange(nameof(CanLogSaveToCSV));
			NotifyOfPropertyChange(nameof(CanLogSaveToXML));
		}

		#endregion

		#region Reader Functions: setlicensekey

		/// <summary>
		/// The read-back runs whether or not the write succeeded, so the license fields always show
		/// what the reader currently reports. IsBusy covers both calls.
		/// </summary>
		public override async Task SetLicenseKey()
		{
			IsBusy = true;

			await this.SetLicenseKeyTask();

			await GetLicenseKeyTask();

			IsBusy = false;
		}

		private async Task SetLicenseKeyTask()
		{
			// The key is sent as ASCII with an explicit NUL terminator, matching the format
			// GetLicenseKeyTask parses. A null LicenseKey sends only the terminator, and
			// Encoding.ASCII replaces non-ASCII characters with '?'.
			ReaderFunctions.AppResultClass readerFunctionResult =
				await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.SetLicenseKey,
					Encoding.ASCII.GetBytes($"{LicenseKey}\0"));

			if (readerFunctionResult.ReaderErrorCode == tReaderErrorCode.RREC_NoError)
			{
				if (readerFunctionResult.Timeout == false)
				{
					if (readerFunctionResult.ResultFlag == tResultFlag.RF_OK)
					{
						await this._eventAggregator.PublishOnCurrentThreadAsync(
							new StatusDataClass(Name + @": " + "SetLicenseKey" + @": " + Resources.Successful,
								EnumMessageType.Info));

						SetLicenseKeyGlowState = GlowState.OK;
					}
					else
					{
						string message = null;
						if (readerFunctionResult.ResultData?.Length > 0)
						{
							message = @": " + Encoding.ASCII.GetString(readerFunctionResult.ResultData)
								.TrimEnd('\0');
						}

						await this._eventAggregator.PublishOnCurrentThreadAsync(
							new StatusDataClass(
								Name + @": " + "SetLicenseKey" + @": " +
								TranslateResultFlag.Translate(readerFunctionResult.ResultFlag) + message,
								EnumMessageType.Error));

						SetLicenseKeyGlowState = GlowState.Warning;
					}
				}
				else
				{
					await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
						Name + @": " + "SetLicenseKey" + @": " + Resources.Timeout,
						EnumMessageType.Error));

					SetLicenseKeyGlowState = GlowState.Warning;
				}
			}
			else
			{
				await this._eventAggregator.PublishOnCurrentThreadAsync(
					new StatusDataClass(
						Name + @": " + "SetLicenseKey" + @": " +
						TranslateReaderErrorCode.Translate(readerFunctionResult.ReaderErrorCode),
						EnumMessageType.Error));

				SetLicenseKeyGlowState = GlowState.Warning;
			}
		}

		#endregion

		#region Activate/Release license

		/// <summary>
		/// Resolves the activation dialog from IoC, hands it this view model as its
		/// LicenseManagementViewModel, and waits for the dialog to close.
		/// </summary>
		public override async Task ActivateLicense()
		{
			WindowLicenseManagementActivateViewModel dialog = IoC.Get<WindowLicenseManagementActivateViewModel>();
			dialog.LicenseManagementViewModel = this;
			await this._dialogManager.ShowDialogAsync(dialog, null, true);
		}

		/// <summary>
		/// Asks for confirmation first; the release dialog opens only if the user answers Yes.
		/// </summary>
		public override async Task ReleaseLicense()
		{
			WindowMessageBoxViewModel message = new WindowMessageBoxViewModel(
				Resources.ReleaseLicense,
				Resources.AreYouSureToReleaseLicense + Environment.NewLine + Environment.NewLine +
				Resources.Continue + @"?",
				MessageBoxImage.Exclamation,
				MessageBoxButton.YesNo);

			if (await this._dialogManager.ShowDialogAsync(message, null, true) == MessageBoxResult.Yes)
			{
				WindowLicenseManagementReleaseViewModel dialog = IoC.Get<WindowLicenseManagementReleaseViewModel>();
				dialog.LicenseManagementViewModel = this;
				await this._dialogManager.ShowDialogAsync(dialog, null, true);
			}
		}

		#region Reader Functions: getreleasekey

		public override async Task GetReleaseKey()
		{
			IsBusy = true;

			await this.GetReleaseKeyTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sends the ReleaseLicenseKey command and expects the release key as NUL-padded ASCII
		/// text. ReleaseKey is assigned on every path, so any failure clears it to null.
		/// </summary>
		private async Task GetReleaseKeyTask()
		{
			string releaseKey = null;

			ReaderFunctions.AppResultClass readerFunctionResult =
				await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.ReleaseLicenseKey, null);

			if (readerFunctionResult.ReaderErrorCode == tReaderErrorCode.RREC_NoError)
			{
				if (readerFunctionResult.Timeout == false)
				{
					if (readerFunctionResult.ResultFlag == tResultFlag.RF_OK)
					{
						if (readerFunctionResult.ResultData?.Length > 0)
						{
							releaseKey = Encoding.ASCII.GetString(readerFunctionResult.ResultData)
								.TrimEnd('\0');

							// After a successful release, the hardware key and license fields are
							// re-read. Those calls publish their own status messages and set their
							// own glow states before the GetReleaseKey success message is sent.
							await GetHardwareKeyTask();
							await GetLicenseKeyTask();

							await this._eventAggregator.PublishOnCurrentThreadAsync(
								new StatusDataClass(Name + @": " + "GetReleaseKey" + @": " + Resources.Successful,
									EnumMessageType.Info));

							GetReleaseKeyGlowState = GlowState.OK;
						}
						else
						{
							await this._eventAggregator.PublishOnCurrentThreadAsync(
								new StatusDataClass(Name + @": " + "GetReleaseKey" + @": " + Resources.NoData,
									EnumMessageType.Error));

							GetReleaseKeyGlowState = GlowState.Warning;
						}
					}
					else
					{
						string message = null;
						if (readerFunctionResult.ResultData?.Length > 0)
						{
							message = @": " + Encoding.ASCII.GetString(readerFunctionResult.ResultData)
								.TrimEnd('\0');
						}

						await this._eventAggregator.PublishOnCurrentThreadAsync(
							new StatusDataClass(
								Name + @": " + "GetReleaseKey" + @": " +
								TranslateResultFlag.Translate(readerFunctionResult.ResultFlag) + message,
								EnumMessageType.Error));

						GetReleaseKeyGlowState = GlowState.Warning;
					}
				}
				else
				{
					await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
						Name + @": " + "GetReleaseKey" + @": " + Resources.Timeout,
						EnumMessageType.Error));

					GetReleaseKeyGlowState = GlowState.Warning;
				}
			}
			else
			{
				await this._eventAggregator.PublishOnCurrentThreadAsync(
					new StatusDataClass(
						Name + @": " + "GetReleaseKey" + @": " +
						TranslateReaderErrorCode.Translate(readerFunctionResult.ReaderErrorCode),
						EnumMessageType.Error));

				GetReleaseKeyGlowState = GlowState.Warning;
			}

			ReleaseKey = releaseKey;
		}

		#endregion

		#endregion

		#endregion

		#region Caliburn Messages

		/// <summary>
		/// Only LicenseKeyChanged is acted on; every other message type falls through the switch
		/// and does nothing.
		/// </summary>
		public async Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
		{
			switch (caliburnMessage.MessageType)
			{
				case Caliburn.EnumMessageType.LicenseKeyChanged:
					// The GPIO card lists are reloaded only while IsAlive is true. The input list
					// is fetched and assigned before the output list is requested, one after the
					// other.
					if (IsAlive == true)
					{
						GPIOCardsInput = await this.RefreshGPIOCardsInputTask();

						GPIOCardsOutput = await this.RefreshGPIOCardsOutputTask();
					}

					break;
			}
		}

		#endregion
	}
}
