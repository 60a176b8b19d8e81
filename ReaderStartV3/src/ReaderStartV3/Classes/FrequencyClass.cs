/*
 * Holds one selectable frequency of a communication standard, with two checkable flags that raise
 * change notifications through Caliburn.Micro's Set. The constructor derives every display text
 * and the offset value from the frequency and the standard. It also keeps the starting checked
 * state in read-only default properties, which stay fixed while the checked properties change.
 */
using System.Diagnostics;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    [DebuggerDisplay("{GroupAsString} - {Frequency}")]
    public class FrequencyClass : PropertyChangedBase
    {
        public uint Frequency { get; }

        public bool SMMChecked
        {
            get => _smmChecked;
            set => Set(ref _smmChecked, value);
        }
        public bool SMMCheckedDefault { get; }
        public bool DMMChecked
        {
            get => _dmmChecked;
            set => Set(ref _dmmChecked, value);
        }
        public bool DMMCheckedDefault { get; }
        public string GroupAsString { get; }
        public string DMKey { get; }
        public uint DMValue { get; }
        public string SMMKey { get; }
        public string DMMKey { get; }

        public FrequencyClass(uint frequency, bool checkedSMMDMM, CommunicationStandardClass.EnumCommunicationStandard communicationStandard)
        {
            Frequency = frequency;

            // Falls back to the enum member name when the resources have no text for it.
            GroupAsString = ReaderStartV3.Properties.Resources.ResourceManager.GetString(communicationStandard.ToString(), ReaderStartV3.Properties.Resources.Culture) ?? communicationStandard.ToString();

            // D6 pads to six digits, so group X and frequency 866300 give "X - 866300 kHz".
            DMKey = string.Format("{0} - {1:D6} kHz", GroupAsString, frequency);
            // The offset is taken from one of two bases chosen by the 902000 split: 866300 gives
            // 1300 and 902750 gives 3751.
            DMValue = frequency - (frequency < 902000 ? 865000u : 898999u);

            SMMCheckedDefault = checkedSMMDMM;
            SMMChecked = checkedSMMDMM;
            SMMKey = string.Format("{0:D6} kHz", frequency);

            DMMCheckedDefault = checkedSMMDMM;
            DMMChecked = checkedSMMDMM;
            DMMKey = string.Format("{0:D6} kHz", frequency);
        }

        private bool _smmChecked;
        private bool _dmmChecked;
    }
}
