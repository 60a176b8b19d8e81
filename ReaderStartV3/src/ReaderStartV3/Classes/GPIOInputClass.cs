/*
 * Holds the editable settings of one GPIO input and raises property-change notifications through
 * Caliburn.Micro's Set helper whenever a property is assigned. Identity rests on the number alone:
 * equality and hash codes ignore every other field, so two instances with different descriptions
 * or settings still compare equal. The two optional config IDs are set only by the constructor and
 * cannot change afterwards.
 */
using RRU4DotNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ReaderStartV3.Classes
{
    [Serializable]
    [DebuggerDisplay("{Description}")]
    public class GPIOInputClass : global::Caliburn.Micro.PropertyChangedBase
    {
        private int _number;
        private string _description;
        private ushort _debounceTime;
        private bool _logicalInputInvert;
        private bool? _signalHigh;
        #region Properties
        public int Number
        {
            get => _number;
            set => Set(ref _number, value);
        }
        public string Description
        {
            get => _description;
            set => Set(ref _description, value);
        }
        /// <summary>
        /// Exposed as nullable but stored as a plain ushort, so assigning null stores 0 and the
        /// getter never returns null.
        /// </summary>
        public ushort? DebounceTime
        {
            get => _debounceTime;
            set => Set(ref _debounceTime, value.GetValueOrDefault());
        }
        public bool LogicalInputInvert
        {
            get => _logicalInputInvert;
            set => Set(ref _logicalInputInvert, value);
        }
        public bool? SignalHigh
        {
            get => _signalHigh;
            set => Set(ref _signalHigh, value);
        }

        public tConfigId? ConfigIDDebounceTime { get; }
        public tConfigId? ConfigIDLogicalInputInvert { get; }
        #endregion
        public GPIOInputClass(int number, tConfigId? configIDDebounceTime = null, tConfigId? configIDLogicalInputInvert = null)
        {
            _number = number;
            // The label is 1-based, so input number 0 gets the resource text followed by " 1".
            _description = $"{Properties.Resources.Input} {_number + 1}";
            ConfigIDDebounceTime = configIDDebounceTime;
            ConfigIDLogicalInputInvert = configIDLogicalInputInvert;
        }

        #region EqualityComparer
        public override bool Equals(object obj)
        {
            return obj is GPIOInputClass @class &&
                   _number == @class._number;
        }

        public override int GetHashCode()
        {
            int hashCode = 87157683;
            // The hash uses only _number, which keeps it consistent with Equals.
            hashCode = hashCode + _number.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(GPIOInputClass class1, GPIOInputClass class2)
        {
            // The default comparer handles null operands, so two nulls compare equal and a null
            // against an instance compares unequal.
            return EqualityComparer<GPIOInputClass>.Default.Equals(class1, class2);
        }

        public static bool operator !=(GPIOInputClass class1, GPIOInputClass class2)
        {
            return !(class1 == class2);
        }
        #endregion
    }
}
