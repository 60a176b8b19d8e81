namespace WPFCustomControlLibrary
{
    /// <summary>
    /// One point of a line chart, X on the horizontal and Y on the vertical axis.
    /// </summary>
    public class ChartDataPoint
    {
        public ChartDataPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }
}
