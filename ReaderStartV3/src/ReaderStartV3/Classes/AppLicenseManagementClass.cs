/*
 * Holds the licensing values a view binds to (hardware key, licence key and its type, licence
 * type, licence data as a number and as text, a demo data value and a release key), plus one
 * GlowState per key operation. Every property setter goes through the inherited Set helper,
 * passing its backing field by reference, so a new property should follow the same pattern to
 * behave like the rest. The six abstract Task methods have no body here; a subclass supplies them
 * and can publish its results and progress through these properties.
 */
using static Glow.State;
using ReaderStartV3LicenseManagement;
using System.Threading.Tasks;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Extends AppClass with licence state for binding. Subclasses implement the key exchange; each
    /// GlowState tracks the visual state of one of the four key operations.
    /// </summary>
    abstract class AppLicenseManagementClass : AppClass, ILicenseManagement
    {
        private string _hardwareKey;
        private string _licenseKey;
        private LicenseKeyType _licenseKeyType;
        private LicenseType _licenseType;
        private string _licenseDataText;
        private uint _licenseData;
        /// <summary>
        /// Kept separately from LicenseData so that demo data does not overwrite the real licence
        /// data.
        /// </summary>
        private uint _licenseDataDemo;
        private string _releaseKey;
        private GlowState _getHardwareKeyGlowState;
        private GlowState _getLicenseKeyGlowState;
        private GlowState _setLicenseKeyGlowState;
        private GlowState _getReleaseKeyGlowState;

        public string HardwareKey
        {
            get => _hardwareKey;
            set => Set(ref _hardwareKey, value);
        }
        public string LicenseKey
        {
            get => _licenseKey;
            set => Set(ref _licenseKey, value);
        }
        public LicenseKeyType LicenseKeyType
        {
            get => _licenseKeyType;
            set => Set(ref _licenseKeyType, value);
        }
        public LicenseType LicenseType
        {
            get => _licenseType;
            set => Set(ref _licenseType, value);
        }
        /// <summary>
        /// LicenseData and LicenseDataText are separate fields that nothing in this class links, so
        /// code that sets one must also set the other if both are shown together.
        /// </summary>
        public uint LicenseData
        {
            get => _licenseData;
            set => Set(ref _licenseData, value);
        }
        public string LicenseDataText
        {
            get => _licenseDataText;
            set => Set(ref _licenseDataText, value);
        }
        public uint LicenseDataDemo
        {
            get => _licenseDataDemo;
            set => Set(ref _licenseDataDemo, value);
        }

        public string ReleaseKey
        {
            get => _releaseKey;
            set => Set(ref _releaseKey, value);
        }

        public GlowState GetHardwareKeyGlowState
        {
            get => _getHardwareKeyGlowState;
            set => Set(ref _getHardwareKeyGlowState, value);
        }
        public GlowState GetLicenseKeyGlowState
        {
            get => _getLicenseKeyGlowState;
            set => Set(ref _getLicenseKeyGlowState, value);
        }
        public GlowState SetLicenseKeyGlowState
        {
            get => _setLicenseKeyGlowState;
            set => Set(ref _setLicenseKeyGlowState, value);
        }
        public GlowState GetReleaseKeyGlowState
        {
            get => _getReleaseKeyGlowState;
            set => Set(ref _getReleaseKeyGlowState, value);
        }

        /// <summary>
        /// Only the four key operations below have a GlowState property; ActivateLicense and
        /// ReleaseLicense have none here, so any visual state for them is left to the subclass.
        /// </summary>
        public abstract Task GetHardwareKey();
        public abstract Task GetLicenseKey();
        public abstract Task SetLicenseKey();
        public abstract Task GetReleaseKey();
        public abstract Task ActivateLicense();
        public abstract Task ReleaseLicense();
    }
}
