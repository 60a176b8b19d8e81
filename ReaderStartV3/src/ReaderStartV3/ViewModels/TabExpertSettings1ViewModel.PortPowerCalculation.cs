/*
 * Computes a selected port's transmit power from ERP, cable loss and antenna gain, range-checks
 * it, formats it in the chosen unit, and flags when a cascaded antenna chain would exceed the
 * maximum port power.
 */
using Caliburn.Micro;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using System;
using System.Windows;

namespace ReaderStartV3.ViewModels
{
    public partial class TabExpertSettings1ViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        public sealed partial class TabExpertSettings1PortClass : PropertyChangedBase
        {
            private void CalculatePortPower()
            {
                string portPowerAsString = null;
                bool portPowerInRange = true;
                Visibility visibilityKRAICascadableWarning = Visibility.Collapsed;

                if (_portSelected)
                {
                    // A set antenna with no internal gain skips the calculation, leaving a null
                    // string, in-range true and the warning hidden.
                    if (_kraiAntenna == null || _kraiAntenna.AntennaGainInternal != null)
                    {
                        // Internal values are in quarter-dB steps, since they are divided by 4
                        // below.
                        _portPowerInternal = _erpPowerInternal + 21 + _cableLossInternal - _antennaGainInternal;

                        // The end-of-cable limit checks the power left after cable loss.
                        if (_portPowerInternal < MinPortPowerInternal || (MaxPortPowerInternal != null && _portPowerInternal > MaxPortPowerInternal) || (MaxEndOfCablePowerInternal != null && _portPowerInternal - _cableLossInternal > MaxEndOfCablePowerInternal))
                            portPowerInRange = false;

                        double portPower = _portPowerInternal / 4d;

                        if (_powerUnit == EnumPowerUnit.W)
                            portPower = (Math.Pow(10, (portPower / 10.0)) * 0.001);

                        portPowerAsString = String.Format("{0:0.00} {1}", portPower, _powerUnit);

                        if (_kraiAntenna?.AttenuationInternal != null && _kraiAntenna.Cascadable)
                        {
                            // Each antenna after the first adds its own attenuation plus one
                            // jumper cable's attenuation.
                            long? totalPortPower = (long?)_portPowerInternal + ((((long?)_kraiAntenna.AttenuationInternal) + _kraiJumperCableAttenuationInternal) * (_kraiAntenna.AntennaCount - 1));
                            long? maxPortPower = (long?)_maxPortPowerInternal;
                            // A null total or maximum keeps the warning hidden.
                            visibilityKRAICascadableWarning = (totalPortPower > maxPortPower && (totalPortPower != null && maxPortPower != null)) ? Visibility.Visible : Visibility.Collapsed;
                        }
                        else
                            visibilityKRAICascadableWarning = Visibility.Collapsed;
                    }
                }

                // The three results are assigned here on every path, so an unselected port also
                // resets them.
                this.PortPowerAsString = portPowerAsString;
                this.PortPowerInRange = portPowerInRange;
                this.KRAICascadableWarningVisibility = visibilityKRAICascadableWarning;
            }
        }
    }
}
