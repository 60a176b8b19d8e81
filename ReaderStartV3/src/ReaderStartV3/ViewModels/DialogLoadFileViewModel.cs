/*
 * Backs a dialog that asks for an existing file to load and closes with the chosen path, or null
 * on cancel. Every change to FileName runs File.Exists and stores the inverse in FileNameHasError,
 * and that flag drives CanOK, so the OK button follows whether the named file exists. Browse seeds
 * the Win32 open dialog from the current name, and a confirmed pick goes back through the FileName
 * setter, so the same check runs. Until FileName is first set, the flag stays false and CanOK is
 * true.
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
    [Export(typeof(DialogLoadFileViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DialogLoadFileViewModel : DialogViewModel<string>
    {
        private string _title;
        private string _filter;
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
        public string FileName
        {
            get { return _fileName; }
            set
            {
                // The existence check runs only when Set reports a change; assigning the same path
                // again does not recheck the disk.
                if (Set(ref _fileName, value))
                    FileNameHasError = !File.Exists(_fileName);
            }
        }
        //---------------------------------------------------------------------
        public bool FileNameHasError
        {
            get { return _fileNameHasError; }
            set
            {
                // CanOK has no field of its own, so the view only learns that it changed through
                // this explicit notification.
                if (Set(ref _fileNameHasError, value))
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
        private DialogLoadFileViewModel()
        {
            // nur für den MEF-Container
        }
        //---------------------------------------------------------------------
        public void Browse()
        {
            // A blank name becomes null, so GetDirectoryName yields null instead of being given a
            // blank path; for example, "C:\data\a.txt" gives "C:\data".
            var directory = Path.GetDirectoryName(string.IsNullOrWhiteSpace(_fileName) ? null : _fileName);
            // A null result or a folder that no longer exists falls back to an empty initial
            // directory, leaving the choice of start folder to the dialog.
            if (!Directory.Exists(directory))
                directory = String.Empty;
            var openFileDialog = new OpenFileDialog
                                     {
                                         Filter = _filter ?? String.Empty,
                                         InitialDirectory = directory
                                     };
            // ShowDialog returns a nullable bool, and null counts as a cancel, so FileName is kept
            // unchanged.
            if (openFileDialog.ShowDialog(App.Current.MainWindow) ?? false)
                FileName = openFileDialog.FileName;
        }
        //---------------------------------------------------------------------
        public bool CanOK
        {
            get { return !_fileNameHasError; }
        }
        //---------------------------------------------------------------------
        public void OK()
        {
            // Closes with the current name; the dialog's result is this string.
            TryClose(_fileName);
        }
        //---------------------------------------------------------------------
        public void Cancel()
        {
            // A null result is how callers tell a cancel from a chosen file.
            TryClose(null);
        }
        //---------------------------------------------------------------------
    }
    //=========================================================================
}
