/*
 * Backs a dialog that asks for a file name to save to and closes with that name, or null on
 * cancel. Unlike the load dialog, the file need not exist: OK is enabled whenever FileName is not
 * blank, and each change to FileName notifies CanOK. Browse splits the current name into a file
 * part and a folder part to seed the Win32 save dialog. A confirmed pick goes back through the
 * FileName setter. Title, Filter, InitialFileName and RecentFilesList are plain notifying
 * properties for the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using Microsoft.Win32;
using ReaderStartV3.Caliburn;

namespace ReaderStartV3.ViewModels
{
    //=========================================================================
    [Export(typeof(DialogSaveFileViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DialogSaveFileViewModel : DialogViewModel<string>
    {
        private string _title;
        private string _filter;
        private string _initialFileName;
        private string _fileName;
        private IEnumerable<string> _recentFilesList;
        private bool _fileNameHasError;

        //---------------------------------------------------------------------
        public string Title
        {
            get { return _title; }
            set { Set(ref _title, value); }
        }
        //---------------------------------------------------------------------
        public string Filter
        {
            get { return _filter; }
            set { Set(ref _filter, value); }
        }
        //---------------------------------------------------------------------
        public string InitialFileName
        {
            get { return _initialFileName; }
            set { Set(ref _initialFileName, value); }
        }
        //---------------------------------------------------------------------
        public string FileName
        {
            get { return _fileName; }
            set
            {
                // Notifies CanOK only when Set reports a change, because CanOK is computed from
                // _fileName.
                if (Set(ref _fileName, value))
                    NotifyOfPropertyChange(() => CanOK);
            }
        }
        //---------------------------------------------------------------------
        public IEnumerable<string> RecentFilesList
        {
            get { return _recentFilesList; }
            set { Set(ref _recentFilesList, value); }
        }
        //---------------------------------------------------------------------
        public bool CanOK
        {
            // Whitespace counts as empty, so "   " disables OK.
            get { return !String.IsNullOrWhiteSpace(_fileName); }
        }
        //---------------------------------------------------------------------
        private DialogSaveFileViewModel()
        {
            // nur für den MEF-Container
        }
        //---------------------------------------------------------------------
        public void Browse()
        {
            string fileName;
            string directory;
            try
            {
                // A blank name becomes null, and a null result becomes an empty string; for
                // example, "C:\out\log.csv" gives "log.csv" here and "C:\out" below.
                fileName = Path.GetFileName(string.IsNullOrWhiteSpace(_fileName) ? null : _fileName) ?? String.Empty;
                // Path parsing can throw on a malformed name, which is why both calls sit inside
                // the try.
                directory = Path.GetDirectoryName(string.IsNullOrWhiteSpace(_fileName) ? null : _fileName) ?? String.Empty;
            }
            catch
            {
                // On any parse failure, both seeds are cleared together, so the dialog never gets
                // a file part from one path and a folder part from another.
                fileName = String.Empty;
                directory = String.Empty;
            }
            var saveFileDialog = new SaveFileDialog
            {
                Filter = _filter ?? String.Empty,
                FileName = fileName,
                InitialDirectory = directory
            };
            // A null return from ShowDialog is treated like Cancel.
            if (saveFileDialog.ShowDialog(App.Current.MainWindow) ?? false)
                FileName = saveFileDialog.FileName;
        }
        //---------------------------------------------------------------------
        public void OK()
        {
            // Closes with the name as typed or picked; nothing here checks whether the file
            // already exists.
            TryClose(_fileName);
        }
        //---------------------------------------------------------------------
        public void Cancel()
        {
            TryClose(null);
        }
        //---------------------------------------------------------------------
    }
    //=============================================================================
}
