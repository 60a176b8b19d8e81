namespace ReaderStartV3.Caliburn
{
    /// <summary>
    /// Kind of event sent through the event aggregator as CaliburnMessageClass.
    /// </summary>
    public enum EnumMessageType
    {
        ReaderConnected,
        ReaderDisconnected,
        LoadFactoryDefaults,
        NoCommunicationStandard,
        LicenseKeyChanged,
        LicenseKeyChangedInternal,
        LinuxModuleHasChanged,
        UpdateWindowTitle,
        FeatureCheck,
        DirectModePasswordEntered
    }
}
