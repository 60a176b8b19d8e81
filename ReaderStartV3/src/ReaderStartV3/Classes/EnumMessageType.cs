namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Severity of a status line sent as StatusDataClass.
    /// </summary>
    public enum EnumMessageType
    {
        Error,
        Info,
        Warning,
        Debug,
        DebugError,
        Going,
        Success
    }
}
