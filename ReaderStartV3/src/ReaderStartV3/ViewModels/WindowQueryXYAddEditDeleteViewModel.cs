/*
 * Dialog model for adding, editing or deleting a QueryXY entry, with FastMask and FlxPointer
 * edited as hexadecimal text. Each valid value is written straight into the QueryXYClass object,
 * so it holds the latest valid input whether the dialog ends with OK or Cancel. The error flags
 * disable OK while either text fails validation.
 */
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Caliburn;
using System.Windows;
using System;
using System.Globalization;

namespace ReaderStartV3.ViewModels
{
    internal class WindowQueryXYAddEditDeleteViewModel : DialogViewModel<bool>
    {
        #region CTOR
        /// <summary>
        /// CTOR
        /// </summary>
        public WindowQueryXYAddEditDeleteViewModel(QueryXYClass queryXY, EnumAddEditDelete addEditDelete)
        {
            _queryXY = queryXY;
            // The fields are set directly, bypassing the setters, so the starting values count as
            // valid and both error flags start false. For example, a FastMask of 255 shows as
            // "FF".
            _fastMask = $"{queryXY.FastMask:X}";
            _flxPointer = $"{queryXY.FlxPointer:X}";
            // Here IsEnabled only feeds the view, and the validation below does not depend on it.
            IsEnabled = addEditDelete != EnumAddEditDelete.Delete;
            Title = ReaderStartV3.Properties.Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
            AddEditDeleteButtonText = ReaderStartV3.Properties.Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
        }
        #endregion

        #region Properties
        public string Title { get; set; }

        private QueryXYClass _queryXY;
        public QueryXYClass QueryXY
        {
            get => _queryXY;
            set => Set(ref _queryXY, value);
        }

        private string _addEditDeleteButtonText;
        public string AddEditDeleteButtonText
        {
            get => _addEditDeleteButtonText;
            set => Set(ref _addEditDeleteButtonText, value);
        }

        public bool IsEnabled { get; set; }

        private string _fastMask;
        public string FastMask
        {
            get => _fastMask;
            set
            {
                if (Set(ref _fastMask, value))
                {
                    // Input is parsed as bare hex digits with no 0x prefix and limited to 0x1FF.
                    // "1FF" gives 511 and passes, "200" gives 512 and is flagged, and an empty
                    // string fails to parse.
                    FastMaskHasError = !UInt16.TryParse(_fastMask, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var result) || result > 0x1ff;
                    if (!FastMaskHasError)
                    {
                        QueryXY.FastMask = result;
                    }
                }
            }
        }

        private bool _fastMaskHasError;
        public bool FastMaskHasError
        {
            get => _fastMaskHasError;
            set
            {
                if(Set(ref _fastMaskHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanOK));
                }
            }
        }

        private string _flxPointer;
        public string FlxPointer
        {
            get => _flxPointer;
            set
            {
                if (Set(ref _flxPointer, value))
                {
                    // Any hex value that fits in 32 bits passes, such as "FFFFFFFF", while
                    // "100000000" overflows and is flagged.
                    FlxPointerHasError = !UInt32.TryParse(_flxPointer, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var result);
                    if (!FlxPointerHasError)
                    {
                        QueryXY.FlxPointer = result;
                    }
                }
            }
        }

        private bool _flxPointerHasError;
        public bool FlxPointerHasError
        {
            get => _flxPointerHasError;
            set
            {
                if (Set(ref _flxPointerHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanOK));
                }
            }
        }
        #endregion

        #region Commands

        public bool CanOK => !_fastMaskHasError && !_flxPointerHasError;

        public void OK()
        {
            TryClose(true);
        }
        public void Cancel()
        {
            TryClose(false);
        }
        #endregion Commands
    }
}
