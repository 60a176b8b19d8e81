namespace BarChart
{
    public class DataPoint
    {
    }
}
