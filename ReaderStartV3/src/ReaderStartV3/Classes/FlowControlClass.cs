/*
 * Pairs each flow-control enum value with a display text. The text is looked up in the resources
 * by the enum's name under the resource culture. The class exposes the two fixed instances both
 * singly and as a list. Equality, hashing and both operators all reduce to the enum value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using ReaderStartV3.Enums;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// One fixed instance per flow-control setting with a localized display text, used as a choice
    /// list.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    [Serializable]
    public class FlowControlClass
    {
        /// <summary>
        /// Private, so only the two static instances are ever created. Key is null when the
        /// resource has no entry for the name.
        /// </summary>
        private FlowControlClass(EnumFlowControl flowControl)
        {
            Key = ReaderStartV3.Properties.Resources.ResourceManager.GetString(flowControl.ToString(), ReaderStartV3.Properties.Resources.Culture);
            Value = flowControl;
        }

        public string Key { get; }
        public EnumFlowControl Value { get; }

        /// <summary>
        /// Equality uses only the enum value, so deserialized copies match the static instances.
        /// </summary>
        private bool Equals(FlowControlClass other)
        {
            // The null-conditional makes a null other compare as unequal instead of throwing.
            return this.Value == other?.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((FlowControlClass)obj);
        }

        public override int GetHashCode()
        {
            // The enum value is the hash, matching the equality rule.
            return (int)this.Value;
        }
        /// <summary>
        /// object.Equals handles null on either side. Two nulls are equal, and a single null is
        /// unequal.
        /// </summary>
        public static bool operator ==(FlowControlClass left, FlowControlClass right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(FlowControlClass left, FlowControlClass right)
        {
            return !object.Equals(left, right);
        }

        public static FlowControlClass FlowControlNone { get; } = new FlowControlClass(EnumFlowControl.FlowControlNone);
        public static FlowControlClass FlowControlHardware { get; } = new FlowControlClass(EnumFlowControl.FlowControlHardware);

        /// <summary>
        /// The order in this list is the order shown in the choice list. Its capacity matches the
        /// two instances.
        /// </summary>
        public static List<FlowControlClass> FlowControls { get; } = new List<FlowControlClass>(2)
        {
            FlowControlNone,
            FlowControlHardware
        };
    }
}
