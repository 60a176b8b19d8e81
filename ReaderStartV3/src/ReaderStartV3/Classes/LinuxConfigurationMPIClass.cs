/*
 * Holds the MPI mode and the RS-485 termination resistor flag as bindable properties; each setter
 * goes through Caliburn.Micro's Set, which stores the value and raises PropertyChanged only when
 * it differs.
 */
using System;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    [Serializable]
    public class LinuxConfigurationMPIClass : PropertyChangedBase
    {
        private MPIModeClass _mpiMode;
        private bool _rs485TerminationResistor;

        public MPIModeClass MPIMode
        {
            get => _mpiMode;
            set => Set(ref _mpiMode, value);
        }
        
        public bool RS485TerminationResistor
        {
            get => _rs485TerminationResistor;
            set => Set(ref _rs485TerminationResistor, value);
        }
    }
}
