/*
 * Edits one device entry in a dialog: the constructor copies the device's ID, time and packed
 * colour into private fields, the bound properties change only those fields, and the device itself
 * is written only when OK runs. OK copies the fields back and closes the dialog with true, while
 * Cancel closes it with false and leaves the device unchanged. OK is allowed in Delete mode; in
 * Add and Edit modes it needs a non-blank ID.
 */
using ReaderStartV3.Caliburn;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace ReaderStartV3.ViewModels.Apps.MoBiLEGarrino
{
    internal class MoBiLEGarrinoAddEditDeleteDeviceViewModel : DialogViewModel<bool>
    {
        public string Title { get; }
        public bool IsEnabled { get; }
        public IGlobalReader GlobalReader { get; }
        public bool IDIsEnabled { get; }

        private string _id;
        private ushort _time;
        private Color _color;

        private readonly AppMoBiLEGarrinoViewModel.DeviceClass _device;

        public string ID
        {
            get { return _id; }
            set
            {
                // IDHasError is recomputed only when the value really changes, and its setter then
                // raises CanOK.
                if (Set(ref _id, value))
                    IDHasError = string.IsNullOrWhiteSpace(_id);
            }
        }
        /// <summary>
        /// Starts true; the constructor sets it from the ID it is given, so an existing non-blank
        /// ID (the default entry's fixed one included) does not block OK.
        /// </summary>
        private bool _idHasError = true;
        public bool IDHasError
        {
            get => _idHasError;
            set
            {
                if (Set(ref _idHasError, value))
                    NotifyOfPropertyChange("CanOK");
            }
        }
        /// <summary>
        /// Assigning null stores 0, because GetValueOrDefault is applied before the value reaches
        /// the ushort field.
        /// </summary>
        public ushort? Time
        {
            get { return _time; }
            set { Set(ref _time, value.GetValueOrDefault()); }
        }
        public Color Color
        {
            get { return _color; }
            set { Set(ref _color, value); }
        }

        public string AddEditDeleteButtonText { get; }

        /// <summary>
        /// In Delete mode IsEnabled is false, so this returns true whatever the ID is; otherwise it
        /// is true only while the ID is non-blank.
        /// </summary>
        public bool CanOK
        {
            get
            {
                return
                    (!IsEnabled || !_idHasError);
            }
        }

        public MoBiLEGarrinoAddEditDeleteDeviceViewModel(AppMoBiLEGarrinoViewModel.DeviceClass device, EnumAddEditDelete addEditDelete, IGlobalReader globalReader)
        {
            GlobalReader = globalReader;
            _device = device;
            _id = device.ID;
            _idHasError = string.IsNullOrWhiteSpace(_id);
            _time = device.Time;
            // Unpacks the low 24 bits of ColorValue as RGB and ignores any bits above them, e.g.
            // 0xFF8000 gives R 255, G 128, B 0.
            _color = Color.FromRgb((byte)((device.ColorValue & 0xff0000) >> 16), (byte)((device.ColorValue & 0xff00) >> 8), (byte)(device.ColorValue & 0xff));
            IsEnabled = (addEditDelete != EnumAddEditDelete.Delete);
            IDIsEnabled = !device.IsDefault;
            Title = (Properties.Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString());
            AddEditDeleteButtonText = (Properties.Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString());
        }

        public void OK()
        {
            _device.ID = _id;
            _device.Time = _time;
            // Repacks the colour the same way, so 255,128,0 is stored as 0xFF8000; alpha and any
            // high bits the device held before are not kept.
            _device.ColorValue = ((uint)(_color.R << 16) | (uint)(_color.G << 8) | (uint)_color.B);
            TryClose(true);
        }
        public void Cancel()
        {
            TryClose(false);
        }
    }
}
