namespace ToolsLibrary
{
    public static class Tools
    {
    }
}
