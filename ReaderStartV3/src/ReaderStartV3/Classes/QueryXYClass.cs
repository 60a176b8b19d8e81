/*
 * Collects the settings of one query as bindable properties: an action, a select type, a fast
 * mask, a set of Flx fields and the ack data. Every setter goes through Caliburn.Micro's Set,
 * which raises PropertyChanged only when the value changes. For the option classes, which do not
 * override Equals, a change means a different instance. Each option field starts on a shared
 * instance from its option class, so a bound selection shows a choice rather than null.
 */
using System;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    class QueryXYClass : PropertyChangedBase
    {     
        private QueryXYActionClass _action = QueryXYActionClass.Action000;
        private QueryXYSelTypeClass _selType = QueryXYSelTypeClass.SelType000;
        private ushort _fastMask;
        private bool _flx;
        private QueryXYFlxCompClass _flxComp = QueryXYFlxCompClass.FlxComp00;
        /// <summary>
        /// Starts on bank 01 because the memory-bank options offer no 00 entry.
        /// </summary>
        private QueryXYFlxMemBankClass _flxMemBank = QueryXYFlxMemBankClass.FlxMemBank01;
        private uint _flxPointer;
        private byte _flxLength;
        /// <summary>
        /// Starts empty rather than null, so readers of the mask see a string until a caller
        /// assigns null.
        /// </summary>
        private string _flxMask = String.Empty;
        private bool _flxTruncate;
        private QueryXYAckDataClass _ackData = QueryXYAckDataClass.AckData01;
        public QueryXYActionClass Action
        {
            get => _action;
            set => Set(ref _action, value);
        }
        public QueryXYSelTypeClass SelType
        {
            get => _selType;
            set => Set(ref _selType, value);
        }
        public ushort FastMask
        {
            get => _fastMask;
            set => Set(ref _fastMask, value);
        }
        public bool Flx
        {
            get => _flx;
            set => Set(ref _flx, value);
        }
        public QueryXYFlxCompClass FlxComp
        {
            get => _flxComp;
            set => Set(ref _flxComp, value);
        }
        public QueryXYFlxMemBankClass FlxMemBank
        {
            get => _flxMemBank;
            set => Set(ref _flxMemBank, value);
        }
        public uint FlxPointer
        {
            get => _flxPointer;
            set => Set(ref _flxPointer, value);
        }
        public byte FlxLength
        {
            get => _flxLength;
            set => Set(ref _flxLength, value);
        }
        public string FlxMask
        {
            get => _flxMask;
            set => Set(ref _flxMask, value);
        }
        public bool FlxTruncate
        {
            get => _flxTruncate;
            set => Set(ref _flxTruncate, value);
        }
        public QueryXYAckDataClass AckData
        {
            get => _ackData;
            set => Set(ref _ackData, value);
        }
    }
}
