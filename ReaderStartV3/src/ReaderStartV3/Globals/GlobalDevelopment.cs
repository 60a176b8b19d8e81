namespace ReaderStartV3.Globals
{
    /// <summary>
    /// Switches of the development build; false in the program as shipped.
    /// </summary>
    public static class GlobalDevelopment
    {
        public const bool DevelopmentTrue = false;
    }
}
