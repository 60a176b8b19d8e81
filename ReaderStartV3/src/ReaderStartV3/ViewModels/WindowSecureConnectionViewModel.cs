/*
 * Collects a user name and either a password or a private key file for a secure connection. It
 * returns (execute, user, secret), where the third item holds the password or the key file path
 * depending on which option is checked. The key file path is checked for existence whenever it
 * changes, and that check gates OK. On OK with a key file, the path is stored as the current key
 * file and moved or added to the front of the recent key files list in ApplicationSettings.
 */
using Caliburn.Micro;
using Microsoft.Win32;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Globals;
using System.ComponentModel.Composition;
using System.IO;

namespace ReaderStartV3.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowSecureConnectionViewModel
        : DialogViewModel<(bool fExecute, string userName, string keyFile)>
    {
        /// <summary>
        /// The key file is assigned through the property so the existence check runs. If the stored
        /// path is null, Set sees no change from the initial null field, and KeyFileHasError keeps
        /// its starting value of true.
        /// </summary>
        [ImportingConstructor]
        public WindowSecureConnectionViewModel(ApplicationSettings applicationSettings)
        {
            ApplicationSettings = applicationSettings;

            KeyFile = ApplicationSettings.SecureConnectionKeyFile;
        }

        public ApplicationSettings ApplicationSettings { get; }

        private string _username = "root";
        public string Username
        {
            get => _username;
            set
            {
                if (Set(ref _username, value))
                {
                    NotifyOfPropertyChange(nameof(CanOK));
                }
            }
        }

        /// <summary>
        /// Password is checked by default. The two flags are separate properties, and CanOK accepts
        /// either one being checked.
        /// </summary>
        private bool _passwordChecked = true;
        public bool PasswordChecked
        {
            get => _passwordChecked;
            set
            {
                if (Set(ref _passwordChecked, value))
                {
                    NotifyOfPropertyChange(nameof(CanOK));
                }
            }
        }
        private bool _keyFileChecked;
        public bool KeyFileChecked
        {
            get => _keyFileChecked;
            set
            {
                if (Set(ref _keyFileChecked, value))
                {
                    NotifyOfPropertyChange(nameof(CanOK));
                }
            }
        }
        private string _password = string.Empty;
        public string Password
        {
            get => _password;
            set => Set(ref _password, value);
        }

        private string _keyFile;
        /// <summary>
        /// File.Exists returns false for null, empty or missing paths, so any of those marks the
        /// key file as invalid.
        /// </summary>
        public string KeyFile
        {
            get => _keyFile;
            set
            {
                if (Set(ref _keyFile, value))
                {
                    KeyFileHasError = !File.Exists(_keyFile);
                }
            }
        }
        private bool _keyFileHasError = true;
        public bool KeyFileHasError
        {
            get => _keyFileHasError;
            set
            {
                if (Set(ref _keyFileHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanOK));
                }
            }
        }

        public void BrowseKeyFile()
        {
            // With no key file, Path.GetDirectoryName(null) gives null, and Directory.Exists fails
            // for it. The dialog then gets an empty initial directory and opens in its default
            // folder.
            string initialDirectory = Path.GetDirectoryName(string.IsNullOrWhiteSpace(_keyFile) ? null : _keyFile);
            if (!Directory.Exists(initialDirectory)) initialDirectory = string.Empty;
            OpenFileDialog dialog = new()
            {
                InitialDirectory = initialDirectory,
            };
            if (dialog.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
            {
                KeyFile = dialog.FileName;
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a checked password alone is enough, while a
        /// key file needs both its box checked and an existing file. For example, user "root" with
        /// only the key file checked and a missing file gives false.
        /// </summary>
        public bool CanOK => !string.IsNullOrWhiteSpace(_username)
                          && (_passwordChecked || _keyFileChecked && !_keyFileHasError);
        public void OK()
        {
            string password;
            if (_passwordChecked)
            {
                password = _password;
            }
            else
            {
                if (!string.IsNullOrEmpty(_keyFile))
                {
                    ApplicationSettings.SecureConnectionKeyFile = _keyFile;

                    // Index 0 is already at the front and is left as is. A positive index is moved
                    // to the front, and -1 means the path is inserted there.
                    int i = ApplicationSettings.SecureConnectionKeyFiles.IndexOf(_keyFile);
                    if (i > 0)
                    {
                        // Key was found not at top position: move it to the top position
                        ApplicationSettings.SecureConnectionKeyFiles.Move(i, 0);
                    }
                    else
                    if (i == -1)
                    {
                        // Key was not found: add the key at the top position
                        ApplicationSettings.SecureConnectionKeyFiles.Insert(0, _keyFile);
                    }
                }

                password = _keyFile;
            }

            TryClose((true, _username, password));
        }

        public void Cancel()
        {
            // False tells the caller not to connect, and the user and secret are null.
            TryClose((false, null, null));
        }

        /// <summary>
        /// Only the recent list is emptied. SecureConnectionKeyFile and the KeyFile field keep
        /// their values.
        /// </summary>
        public void ClearKeyFiles()
        {
            ApplicationSettings.SecureConnectionKeyFiles.Clear();
        }
    }
}
