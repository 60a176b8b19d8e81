namespace WPFCustomControlLibrary
{
    public class ChartDataPoint
    {
    }
}
