// Stand-in for the reader SDK (a device), used so that the program runs without the hardware.
// The configurator app on the simulated reader's Linux (KBRPTInterProcComm client 1).
namespace RRU4DotNet
{
    public partial class CRRU4
    {
        // (flag, answer payload) of a configurator command; null: the common rule of CRRU4.Apps.cs
        (tResultFlag, byte[])? ConfiguratorAnswer(ushort code, byte[] payload) => null;
    }
}
