/*
 * Lets the user change a Linux account password on the connected reader from a dialog. Ok runs
 * ChangeLinuxPasswordTask while IsBusy is set, then shows the returned reply in a message box and
 * sets OkGlowState from the outcome. The task checks that both new-password fields match, then
 * asks the reader for the account's stored salt string with GetSalt. The shape of that reply picks
 * one of two SetPassword protocols, and both hash passwords with MD5SaltEncryptionClass. Each
 * failed reader step becomes a reply text that starts with the step name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ClassLibrary;
using ReaderStartV3.Globals;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using RRU4DotNet;
using ReaderFunctionsClass;
using static Glow.State;
using System.Windows;
using ReaderStartV3.Helper;

namespace ReaderStartV3.ViewModels {

	[Export(typeof(WindowChangeLinuxPasswordViewModel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	class WindowChangeLinuxPasswordViewModel : Caliburn.DialogViewModel {

		readonly IDialogManager _dialogManager;

		bool _isBusy;
		GlowState _okGlowState;
		public bool IsBusy { get { return _isBusy; } set { Set(ref _isBusy, value); } }
		public string Username { get { return _username; } set { Set(ref _username, value); } }
		public string OldPassword { get { return _oldPassword; } set { Set(ref _oldPassword, value); } }
		public string NewPassword { get { return _newPassword; } set { Set(ref _newPassword, value); } }
		public string NewPasswordRepeat { get { return _newPasswordRepeat; } set { Set(ref _newPasswordRepeat, value); } }
		public GlowState OkGlowState { get { return _okGlowState; } set { Set(ref _okGlowState, value); } }

		/// <summary>
		/// Defaults to the first entry of Usernames, "root"; the constructor may replace it.
		/// </summary>
		string _username = Usernames.FirstOrDefault();
		string _oldPassword = string.Empty;
		string _newPassword = string.Empty;
		string _newPasswordRepeat = string.Empty;

		static public string[] Usernames { get; } = { "root", "user" };

		enum HashMethod {
			MD5,    //version <= Readerlinux v3.0.3
			SHA256, //version >= Readerlinux v3.0.4
			SHA512,
		}

		/// <summary>
		/// Maps the prefix returned by GetPasswordHashMethod to a hash method.
		/// </summary>
		readonly Dictionary<string, HashMethod> _hashMethods = new Dictionary<string, HashMethod> {
			{ "$1$", HashMethod.MD5 },
			{ "$5$", HashMethod.SHA256 },
			{ "$6$", HashMethod.SHA512 },
		};

		[ImportingConstructor] //PartCreationPolicy is needed!
		WindowChangeLinuxPasswordViewModel(IDialogManager dialogManager, IGlobalReader globalReader) {
			_dialogManager = dialogManager;
			// When connected securely, preselects the account used for that connection, which need
			// not be one of Usernames.
			if(globalReader.IsSecureConnected) Username = globalReader.SecureConnectedUsername;
		}

		/// <summary>
		/// The glow state is set only after the user dismisses the message box.
		/// </summary>
		public async void Ok() {
			IsBusy = true;
			(bool ok, string reply) = await ChangeLinuxPasswordTask();
			IsBusy = false;
			await _dialogManager.ShowDialogAsync<MessageBoxResult>(new WindowMessageBoxViewModel(Resources.ChangeLinuxPassword + ": " + reply, null, ok ? MessageBoxImage.Information : MessageBoxImage.Error, MessageBoxButton.OK));
			OkGlowState = ok ? GlowState.OK : GlowState.Error;
		}

		public void Cancel() {
			TryClose();
		}

		async Task<(bool ok, string reply)> ChangeLinuxPasswordTask() {
			bool ok = false;
			string reply;
			// Ordinal comparison; on a mismatch no reader call is made.
			if (_newPassword.Equals(_newPasswordRepeat)) {
				//0: GetSalt
				//result must be string end with a zero char
				var res0 = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetSalt, Encoding.ASCII.GetBytes(_username + "\0"));
				// The checks are nested so the first failing one decides the reply: error code,
				// then timeout, then result flag, then missing data.
				if (res0.ReaderErrorCode == tReaderErrorCode.NO_ERROR) {
					if (!res0.Timeout) {
						if (res0.ResultFlag == tResultFlag.FLAG_SUCCESS) {
							if (res0.ResultData != null) {
								//string s = { "$6$", salt, '$', hash }
								string s = Encoding.ASCII.GetString(res0.ResultData);
								// Empty entries are dropped. "$1$abc$xyz" gives ["1","abc","xyz"]
								// (default branch, salt "abc"), a bare "abc" gives one entry, and
								// an empty or all-'$' reply gives none.
								string[] ss = s.Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
								switch (ss.Length) {
								case 0: 
                                        reply = "RRU4Configurator: GetSalt: " + Resources.NoData;
                                        break;
								// Two or more entries mean the reply is a full prefix-salt-hash
								// string, so the second entry is the salt and the old password is
								// checked locally before anything is sent.
								default: //old Readerlinux version (1)
									string salt = ss[1];
									string oldPassword = MD5SaltEncryptionClass.MD5SaltEncrypt(_oldPassword, salt);
									// The old password is accepted only if hashing it with the
									// reader's salt reproduces the whole GetSalt reply exactly.
									if (s == oldPassword) {
										//1: SetPassword
										//result must be string end with a zero char
										var res1 = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetPassword, Encoding.ASCII.GetBytes(_username + "\0" + MD5SaltEncryptionClass.MD5SaltEncrypt(_newPassword) + "\0"));
										if (res1.ReaderErrorCode == tReaderErrorCode.NO_ERROR) {
											if (!res1.Timeout) {
												if (res1.ResultFlag == tResultFlag.FLAG_SUCCESS) {
													ok = true;
													reply = "RRU4Configurator: SetPassword: " + Resources.Successful;
												} else reply = "RRU4Configurator: SetPassword: " + TranslateResultFlag.Translate(res1.ResultFlag);
											} else reply = "RRU4Configurator: SetPassword: " + Resources.Timeout;
										} else reply = "RRU4Configurator: SetPassword: " + TranslateReaderErrorCode.Translate(res1.ReaderErrorCode);
									} else reply = Resources.OldPasswordDontMatch;
									break;
								// A single entry is taken as the bare salt; both hashes are sent
								// and the old one is not checked here.
								case 1: //new Readerlinux version (2)
									HashMethod hashMethod = HashMethod.MD5;
									//https://stackoverflow.com/questions/896521/linux-etc-shadow-salt-salted-encrypted-values-format-algorithm-key-value
									//http://openwall.info/wiki/john/sample-hashes
									salt = ss[0];
									string newPassword = null;
									oldPassword = null;

									//get hash method from linux reader (1)
									//MD5    $1$
									//SHA256 $5$
									//SHA512 $6$
									var res = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetPasswordHashMethod, Encoding.ASCII.GetBytes(_username + "\0"));
									// A failed query is not reported; hashMethod simply stays MD5.
									if ((res != null)
										&& (res.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
										&& (!res.Timeout)
										&& (res.ResultFlag == tResultFlag.FLAG_SUCCESS)
										&& (res.ResultData != null)
									) {
										// Trailing zero chars are cut so the text can match a key
										// such as "$5$".
										s = Encoding.ASCII.GetString(res.ResultData).TrimEnd('\0');
										// On a miss TryGetValue writes default(HashMethod), which
										// is MD5, the first enum member.
										_hashMethods.TryGetValue(s, out hashMethod);
									}

									// Only MD5 produces hashes. SHA256 and SHA512 leave both
									// values null, so the check below reports
									// UnknownPasswordHashMethod without calling SetPassword.
									switch (hashMethod) {
									case HashMethod.MD5:
										newPassword = MD5SaltEncryptionClass.MD5SaltEncrypt(_newPassword);
										oldPassword = MD5SaltEncryptionClass.MD5SaltEncrypt(_oldPassword, salt);
										break;
									case HashMethod.SHA256:
										break;
									case HashMethod.SHA512:
										break;
									default:
										break;
									}

									if ((newPassword != null) && (oldPassword != null)) {
										//1: SetPassword
										//result must be string end with a zero char
										var res1 = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetPassword, Encoding.ASCII.GetBytes(_username + "\0" + newPassword + "\0" + oldPassword + "\0"));
										if (res1.ReaderErrorCode == tReaderErrorCode.NO_ERROR) {
											if (!res1.Timeout) {
												if (res1.ResultFlag == tResultFlag.FLAG_SUCCESS) {
													ok = true;
													reply = "RRU4Configurator: SetPassword: " + Resources.Successful;
												} else reply = "RRU4Configurator: SetPassword: " + TranslateResultFlag.Translate(res1.ResultFlag);
											} else reply = "RRU4Configurator: SetPassword: " + Resources.Timeout;
										} else reply = "RRU4Configurator: SetPassword: " + TranslateReaderErrorCode.Translate(res1.ReaderErrorCode);
									} else reply = "RRU4Configurator: SetPassword: " + Resources.UnknownPasswordHashMethod;
									break;
								}
							} else reply = "RRU4Configurator: GetSalt: " + Resources.NoData;
						} else reply = "RRU4Configurator: GetSalt: " + TranslateResultFlag.Translate(res0.ResultFlag);
					} else reply = "RRU4Configurator: GetSalt: " + Resources.Timeout;
				} else reply = "RRU4Configurator: GetSalt: " + TranslateReaderErrorCode.Translate(res0.ReaderErrorCode);
			} else reply = Resources.NewPasswordsDontMatch;
			return (ok, reply);
		}

		public void CloseDialog() {
			TryClose();
		}
	}
}
