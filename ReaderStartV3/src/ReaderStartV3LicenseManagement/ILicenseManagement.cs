using System.Threading.Tasks;

namespace ReaderStartV3LicenseManagement
{
    /// <summary>
    /// The licence of an app on the reader; AppLicenseManagementClass implements it.
    /// </summary>
    public interface ILicenseManagement
    {
        string HardwareKey { get; set; }
        string LicenseKey { get; set; }
        uint LicenseData { get; set; }
        string LicenseDataText { get; set; }
        string ReleaseKey { get; set; }
        Task SetLicenseKey();
        Task GetReleaseKey();
    }

    /// <summary>
    /// Key type byte of an app's licence reply.
    /// </summary>
    public enum LicenseKeyType : byte
    {
        RLKT_EMPTY,
        Farm, // the Access Manager offers its log export (CSV/XML) only with this key type
    }

    /// <summary>
    /// Licence type byte of an app's licence reply.
    /// </summary>
    public enum LicenseType : byte
    {
        None,
        Runtime,
        RLT_INVALID,
    }
}
