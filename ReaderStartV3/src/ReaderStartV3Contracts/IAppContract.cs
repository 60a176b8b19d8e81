using System.Threading.Tasks;

namespace ReaderStartV3Contracts
{
    /// <summary>
    /// An app on the reader as the app manager lists, starts and stops it; AppClass implements it.
    /// </summary>
    public interface IAppContract
    {
        string UUID { get; set; }
        string Name { get; set; }
        string Version { get; set; }
        int Timeout { get; set; }
        bool? IsAlive { get; set; }
        bool? AutoStart { get; set; }
        bool ForceEnableView { get; set; }
        bool IsBusy { get; set; }
        Task DoAfterStart();
        Task DoBeforeStop();
        Task DoAfterStop();
        Task DoOnActivate();
        Task DoOnDeactivate();
    }
}
