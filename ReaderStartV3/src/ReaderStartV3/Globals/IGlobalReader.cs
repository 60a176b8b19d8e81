/*
 * Describes the shared state of the connected reader: the SDK reader object, connection and login
 * flags, identity strings, firmware versions, per-port power limits, GPIO collections and hardware
 * feature flags. It also covers the async calls that refresh this data and read or write the
 * extended result flag.
 */
using Caliburn.Micro;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using RRU4DotNet;
using System.Threading.Tasks;

namespace ReaderStartV3.Globals
{
    /// <summary>
    /// The one connected reader and what is known about it; GlobalReader implements it.
    /// </summary>
    public interface IGlobalReader
    {
        CRRU4 Reader { get; }
        bool IsConnected { get; set; }
        bool IsSecureConnected { get; set; }
        /// <summary>
        /// Nullable, since these strings have no value until the reader has reported them.
        /// </summary>
        string? SecureConnectedUsername { get; set; }
        string? SerialNumber { get; }
        string? TypeNumber { get; set; }
        string? TypeNumberClean { get; set; }
        string? TypeDescription { get; set; }
        EnumReaderGeneration ReaderGeneration { get; set; }
        VersionClass FirmwareVersion { get; }
        VersionClass KRAIFirmwareVersion { get; }
        VersionClass LinuxVersion { get; }
        VersionClass RRU4ConfiguratorVersion { get; }
        int NumberOfAntennaPorts { get; }
        int? PortPowerLimit { get; }
        int Tx40MaxPortPower { get; }
        int Tx50MaxPortPower { get; }
        int Tx66MaxPortPower { get; }
        int Tx80MaxPortPower { get; }
        int Tx133MaxPortPower { get; }
        int Tx160MaxPortPower { get; }
        /// <summary>
        /// BindableCollection raises change notifications, so views bound to these lists update
        /// when entries change.
        /// </summary>
        BindableCollection<GPIOInputClass> Inputs { get; }
        BindableCollection<GPIOOutputClass> Outputs { get; }
        bool SJCPresent { get; }
        int HSMType { get; }
        bool HasLinuxModule { get; set; }
        bool HasKRAI { get; set; }
        bool HasGen3BasicLED { get; set; }
        bool HasGen3HighEndLED { get; set; }
        bool HasGen4LED { get; set; }
        bool AllowLinuxUpdate { get; set; }
        BindableCollection<LinuxConfigurationClass> LinuxModuleConfigurations { get; set; }
        BindableCollection<CommunicationStandardClass> CommunicationStandards { get; }
        BindableCollection<AllowedFeatureClass> AllowedFeatures { get; }
        BindableCollection<(string, string, string)> Apps { get; }
        Task RefreshINIDataTask();
        /// <summary>
        /// Returns a success flag, the mask read and a string as a tuple instead of throwing.
        /// </summary>
        Task<(bool, tExtendedResultFlagMask, string)> GetExtendedResultFlag();
        Task<(bool, string)> SetExtendedResultFlag(tExtendedResultFlagMask extendedResultFlagMask);
    }
}
