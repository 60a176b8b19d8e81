using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BarChart
{
    /// <summary>
    /// One bar of the chart: X is fixed (e.g. a frequency), Y is the measured value (NaN until the
    /// first measurement) and MaxY the peak of all Y values set since creation or the last reset
    /// (a reset is done by setting MaxY). YStringFormat formats the Y labels.
    /// </summary>
    public class DataPoint : INotifyPropertyChanged
    {
        private double _y = double.NaN;
        private double _maxY = double.NaN;

        public DataPoint(double x)
        {
            X = x;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public double X { get; }

        public double Y
        {
            get => _y;
            set
            {
                _y = value;
                OnPropertyChanged();
                // The peak follows every new value that exceeds it.
                if (double.IsNaN(_maxY) || value > _maxY)
                {
                    MaxY = value;
                }
            }
        }

        public double MaxY
        {
            get => _maxY;
            set
            {
                _maxY = value;
                OnPropertyChanged();
            }
        }

        public string YStringFormat { get; set; }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
