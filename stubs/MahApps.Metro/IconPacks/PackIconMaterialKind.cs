// Stand-in for the MahApps.Metro.IconPacks Material pack (own code, not the real library).
namespace MahApps.Metro.IconPacks
{
    /// <summary>The Material icon names the program uses (the real pack has thousands).</summary>
    public enum PackIconMaterialKind
    {
        None,
        Alert,
        AlertCircle,
        CheckCircle,
        CloseOctagon,
        CommentAlert,
        CommentCheck,
        ContentSave,
        Download,
        HelpCircle,
        Information
    }
}
