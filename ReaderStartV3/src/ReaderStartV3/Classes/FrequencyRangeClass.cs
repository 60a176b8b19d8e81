/*
 * Holds an inclusive frequency range and checks whether a requested span, or a communication
 * standard's frequencies, fit inside it.
 */
using System.Diagnostics;
using System.Linq;

namespace ReaderStartV3.Classes
{
    [DebuggerDisplay("Start: {StartFrequency}, Stop: {StopFrequency}")]
    public class FrequencyRangeClass
    {
        public FrequencyRangeClass(int startFrequency, int stopFrequency)
        {
            StartFrequency = startFrequency;
            StopFrequency = stopFrequency;
        }

        public int StartFrequency { get; }

        public int StopFrequency { get; }

        public bool IsInRange(int startFrequency, int stopFrequency)
        {
            // Inclusive at both ends: for range 100 to 200, (100, 200) fits and (90, 150) does
            // not.
            return (startFrequency >= StartFrequency) && (stopFrequency <= StopFrequency);
        }

        public bool IsInRange(CommunicationStandardClass communicationStandard)
        {
            // Compares only the lowest and highest listed frequency, and a null list returns
            // false.
            if (communicationStandard.Frequencies != null)
                return (communicationStandard.Frequencies.Min(c => c.Frequency) >= StartFrequency)
                       && (communicationStandard.Frequencies.Max(c => c.Frequency) <= StopFrequency);
            return false;
        }
    }
}
