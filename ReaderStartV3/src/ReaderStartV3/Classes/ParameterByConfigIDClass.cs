/*
 * Describes one configuration ID from RRU4DotNet for display: a name without its prefix, a sort
 * number, and the name of its group taken from the ID's bits. Instances are created by callers,
 * one per tConfigId, and compare equal exactly when they wrap the same ID.
 */
using RRU4DotNet;

namespace ReaderStartV3.Classes
{
    public class ParameterByConfigIDClass
    {
        #region Constructors

        public ParameterByConfigIDClass(tConfigId configID)
        {
            #pragma warning disable CS8509
            // Removes every "CID_" occurrence from the enum name. An ID without a named member
            // gives a number string, which is left as is.
            Key = configID.ToString().Replace("CID_", null);
            Value = configID;
            // Keeps the low 16 bits, which include the group bits, so ordering by Sort groups IDs
            // first by group and then by the lower 12 bits. For example, 0x12005 gives 0x2005.
            Sort = (uint)configID & 0xFFFF;
            // Only bits 12 to 15 select the group, e.g. 0x12005 gives 0x2000. Any value matching
            // none of the listed tConfigIdGroup members yields Other.
            Group = ((tConfigIdGroup)((uint)configID & 0xF000)) switch {
                    tConfigIdGroup.Global => "Global",
                    tConfigIdGroup.RFInterface => "RFInterface",
                    tConfigIdGroup.TagComm => "TagComm",
                    tConfigIdGroup.ObservedList => "ObservedList",
                    tConfigIdGroup.HostComm => "HostComm",
                    tConfigIdGroup.ETSI => "ETSI",
                    tConfigIdGroup.CommStandard => "CommStandard",
                    tConfigIdGroup.KRAI => "KRAI",
                    tConfigIdGroup.GPIO => "GPIO",
                    tConfigIdGroup.LED => "LED",
                    tConfigIdGroup.Reserved => "Reserved",
                    _ => "Other"
                };
            #pragma warning restore CS8509
        }

        #endregion Constructors

        #region Properties

        public string Key { get; }

        public tConfigId Value { get; }

        public uint Sort { get; }

        public string Group { get; }

        #endregion Properties

        #region Methods

        private bool Equals(ParameterByConfigIDClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            return obj.GetType() == GetType() && Equals((ParameterByConfigIDClass)obj);
        }

        public override int GetHashCode()
        {
            return (int)Value;
        }

        public static bool operator ==(ParameterByConfigIDClass left, ParameterByConfigIDClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ParameterByConfigIDClass left, ParameterByConfigIDClass right)
        {
            return !Equals(left, right);
        }

        #endregion Methods
    }
}
