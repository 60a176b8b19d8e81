namespace ReaderStartV3.ViewModels.Apps.SJ5511
{
    public class AppSJ5511ViewModel
    {
    }
}
