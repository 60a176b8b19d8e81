namespace ReaderStartV3.Classes
{
    public class SearchForReaderClass
    {
    }
}
