/*
 * A view model for a bottom-anchored, non-modal flyout that lists updates in two bindable
 * collections and drives each item's button. ButtonAction dispatches on the item's UpdateState:
 * Download runs DownloadFile, while Install hands the local file to a firmware or Linux update
 * window shown through the dialog manager. DownloadFile asks for a save path, downloads from
 * RootURL plus the remote path, and checks the SHA-256 hash. A match moves Firmware and Linux
 * items to the Install state. All progress and results are written onto the UpdateClass item
 * itself.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;

namespace ReaderStartV3.ViewModels
{
	/// <summary>
	/// With MEF's Shared policy the container hands out one instance, so both collections and the
	/// auto-close flag persist between openings.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class FlyoutUpdateViewModel : Caliburn.FlyoutBaseViewModel
	{
		private readonly Interfaces.IDialogManager _dialogManager;

		private bool _isOpen = false;
		public override bool IsOpen
		{
			get => _isOpen;
			set
			{
				// Set returns true only on a real change, and each opening turns auto-close back
				// on after an earlier download turned it off.
				if (Set(ref _isOpen, value, nameof(IsOpen)))
					if (_isOpen)
						IsAutoCloseEnabled = true;
			}
		}

		public override string Header { get; } = Properties.Resources.NewUpdatesAvailable;
		public override Position Position => Position.Bottom;
		public override bool IsModal => false;
		public override bool IsPinned => true;

		private bool _isAutoCloseEnabled = true;
		public override bool IsAutoCloseEnabled
		{
			get => _isAutoCloseEnabled;
			set => Set(ref _isAutoCloseEnabled, value);
		}
		public override long AutoCloseInterval => 10000; // 10s
		public override HorizontalAlignment HorizontalAlignment => HorizontalAlignment.Center;
		public BindableCollection<Classes.UpdateClass> PerReaderStart { get; } = new BindableCollection<Classes.UpdateClass>();
		public BindableCollection<Classes.UpdateClass> PerReader { get; } = new BindableCollection<Classes.UpdateClass>();

		[ImportingConstructor]
		private FlyoutUpdateViewModel(Interfaces.IDialogManager dialogManager)
		{
			_dialogManager = dialogManager;
		}

		/// <summary>
		/// Any other state, or any update type other than Firmware and Linux, falls through and
		/// does nothing.
		/// </summary>
		public async void ButtonAction(Classes.UpdateClass update)
		{
			switch (update.UpdateState)
			{
				case Classes.UpdateClass.EnumUpdateState.Download:
					await DownloadFile(update);
					break;

				case Classes.UpdateClass.EnumUpdateState.Install:
					switch (update.UpdateType)
					{
						case Classes.UpdateClass.EnumUpdateType.Firmware:
							WindowFirmwareUpdateViewModel windowFirmwareUpdateViewModel = IoC.Get<WindowFirmwareUpdateViewModel>();
							windowFirmwareUpdateViewModel.UpdateFile = update.FileLocal;

							await _dialogManager.ShowDialogAsync(windowFirmwareUpdateViewModel, null, true);
							break;

						case Classes.UpdateClass.EnumUpdateType.Linux:
							WindowLinuxUpdateViewModel windowLinuxUpdateViewModel = IoC.Get<WindowLinuxUpdateViewModel>();
							windowLinuxUpdateViewModel.UpdateFile = update.FileLocal;

							await _dialogManager.ShowDialogAsync(windowLinuxUpdateViewModel, null, true);
							break;
					}
					break;
			}
		}

		private async Task DownloadFile(Classes.UpdateClass update)
		{
			// This is switched off before the save dialog, so the 10 s auto-close cannot close the
			// flyout while a path is picked or the file downloads.
			IsAutoCloseEnabled = false;

			// For a remote path "fw/reader.bin" this gives "reader.bin". Name is used only when
			// FileRemote is null.
			string initialFileName = Path.GetFileName(update.FileRemote) ?? update.Name;
			var saveFileDialog = new Microsoft.Win32.SaveFileDialog
			{
				FileName = initialFileName,
			};

			// If the dialog is cancelled, nothing else changes, and auto-close stays off.
			if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
			{
				// download
				WebClient client = null;
				string downloadURL = Classes.UpdateClass.RootURL + update.FileRemote;
				// The handler is kept in a variable so the same delegate can be detached in
				// finally.
				DownloadProgressChangedEventHandler progressHandler = (object sender, DownloadProgressChangedEventArgs args) => update.DownloadProgress = args.ProgressPercentage;

				update.DownloadIcon = PackIconMaterialKind.Download;
				update.DownloadIconToolTip = null;
				update.DownloadInProgress = true;
				update.DownloadProgress = 0;
				// The chosen path is stored before the download starts, and it stays set even if
				// the download fails.
				update.FileLocal = saveFileDialog.FileName;

				try
				{
					client = new WebClient();
					client.Headers.Add(HttpRequestHeader.UserAgent, "ReaderStart " + Classes.AssemblyInformationClass.Version);
					client.DownloadProgressChanged += progressHandler;
					await client.DownloadFileTaskAsync(downloadURL, update.FileLocal);

					update.DownloadInProgress = false;
					update.DownloadProgress = 100;

					// calculate SHA256 and set the update state
					using (SHA256 sha256 = SHA256.Create())
					{
						using (FileStream stream = File.Open(update.FileLocal, FileMode.Open))
						{
							// Each hash byte becomes two uppercase hex characters, which gives 64
							// for SHA-256. Ignoring case lets an expected hash in lowercase still
							// match.
							string sha256Calculated = string.Join("", sha256.ComputeHash(stream).Select(c => c.ToString("X2")));

							// compare string
							if (string.Equals(update.SHA256, sha256Calculated, StringComparison.OrdinalIgnoreCase))
							{
								update.DownloadIcon = PackIconMaterialKind.CheckCircle;

								switch (update.UpdateType)
								{
									case Classes.UpdateClass.EnumUpdateType.Firmware:
									case Classes.UpdateClass.EnumUpdateType.Linux:
										update.ButtonText = Properties.Resources.Install;
										update.UpdateState = Classes.UpdateClass.EnumUpdateState.Install;
										break;

									// Other update types get the check icon but stay in the
									// Download state.
									default:
										break;
								}
							}
							else
							{
								// On a mismatch the state stays at Download, so pressing the
								// button again starts a new download.
								update.DownloadIcon = PackIconMaterialKind.AlertCircle;
								update.DownloadIconToolTip = Properties.Resources.WrongChecksum;
							}
						}
					}
				}
				catch (Exception exception)
				{
					// Failures from the download, the file open or the hashing all land here. The
					// state stays at Download.
					update.DownloadIcon = PackIconMaterialKind.AlertCircle;
					update.DownloadIconToolTip = exception.Message;
					update.DownloadInProgress = false;
					await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(exception), null, true);
				}
				finally
				{
					// client is null only when the WebClient constructor itself threw.
					if (client != null)
					{
						client.DownloadProgressChanged -= progressHandler;
						client.Dispose();
					}
				}
			}
		}

	}
}
