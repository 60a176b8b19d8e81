/*
 * Declares plain value-type records that each group a reader object, a result flag and the data
 * belonging to one named operation. Every Sync type has the same four fields, ending in an EPCList
 * array, and the types differ only in name. The Tx types carry varying subsets such as
 * TagErrorCode, Handle, RN or data arrays. There are no constructors or methods, so the code that
 * builds an instance must set each field. A default instance has null references and zero numbers.
 */
using System.Runtime.CompilerServices;

namespace RRU4DotNetEventHandlerClass
{
    static partial class RRU4DotNetEventHandler
    {
        #region structs

        /// <summary>
        /// The containing class has no access modifier, so these public nested types are reachable
        /// only inside this assembly. Fields rather than properties mean a WPF binding cannot read
        /// them directly. Although the layouts are identical, one Sync type never converts to
        /// another, so moving data between them means copying field by field.
        /// </summary>
        public struct StructSyncReadBufferSpecific
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            /// <summary>
            /// This field is kept apart from ResultFlag with a type of its own. Both hold their
            /// default values until assigned.
            /// </summary>
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            /// <summary>
            /// Arrays are reference types, so every copy of the struct shares this EPCList, and a
            /// change to an element through one copy shows in all of them. It is null in a default
            /// instance.
            /// </summary>
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        /// <summary>
        /// Any and Specific variants match field for field, so only the type name records which
        /// variant a result belongs to.
        /// </summary>
        public struct StructSyncReadDataAny
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncReadDataSpecific
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncReadDataUntilEndOfBankAny
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        /// <summary>
        /// Paired with the Any variant above it. StructSyncReadBufferSpecific has no Any
        /// counterpart in this set.
        /// </summary>
        public struct StructSyncReadDataUntilEndOfBankSpecific
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncReadVarAny
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncReadVarSpecific
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncSJ5511ActivateSecureModeAny
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncSJ5511ActivateSecureModeSpecific
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        /// <summary>
        /// This pair keeps the plain Sync layout with no Ciphertext field. The Tx type at the end
        /// of the file is the one that carries TC and Ciphertext.
        /// </summary>
        public struct StructSyncSJ5511AuthenticateOBUAny
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncSJ5511AuthenticateOBUSpecific
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncUntraceableAny
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncUntraceableSpecific
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncWriteDataAny
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncWriteDataSpecific
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        /// <summary>
        /// Together with StructSyncWriteEPCToSingleTag below, this has no Any counterpart in this
        /// set.
        /// </summary>
        public struct StructSyncWriteEPCSpecific
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncWriteEPCToSingleTag
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncWriteMaskedDataAny
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        public struct StructSyncWriteMaskedDataSpecific
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tExtendedResultFlagMask ExtendedResultFlag;
            public RRU4DotNet.tEPCListEntry[] EPCList;
        }

        /// <summary>
        /// The Tx types have no EPCList or ExtendedResultFlag. This one holds PC as a ushort array
        /// and EPC as a single CEPC.
        /// </summary>
        public struct StructTxGen2CommandACK
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            /// <summary>
            /// Null unless assigned, so reading PC.Length on an unfilled instance throws.
            /// </summary>
            public ushort[] PC;
            public RRU4DotNet.CEPC EPC;
        }

        public struct StructTxGen2CommandAccess
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            /// <summary>
            /// Plain ushort, so 0 is both the default and a representable value; nothing marks an
            /// unset Handle.
            /// </summary>
            public ushort Handle;
        }

        public struct StructTxGen2CommandAuthenticate
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tTagErrorCode TagErrorCode;
            /// <summary>
            /// Nothing ties this count to Data, so DataLength and Data.Length agree only if the
            /// code filling the struct makes them equal.
            /// </summary>
            public ushort DataLength;
            public byte[] Data;
        }

        /// <summary>
        /// BlockErase, BlockWrite, Kill, Lock and Write all share this layout: RRU, ResultFlag,
        /// TagErrorCode and Handle.
        /// </summary>
        public struct StructTxGen2CommandBlockErase
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tTagErrorCode TagErrorCode;
            public ushort Handle;
        }

        public struct StructTxGen2CommandBlockWrite
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tTagErrorCode TagErrorCode;
            public ushort Handle;
        }

        public struct StructTxGen2CommandCustomCommand
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            /// <summary>
            /// Here RN is a byte array, whereas Query, QueryAdjust, QueryRep and ReqRN hold RN as a
            /// single ushort.
            /// </summary>
            public byte[] RN;
        }

        public struct StructTxGen2CommandKill
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tTagErrorCode TagErrorCode;
            public ushort Handle;
        }

        public struct StructTxGen2CommandLock
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tTagErrorCode TagErrorCode;
            public ushort Handle;
        }

        /// <summary>
        /// NAK and Select carry only RRU and ResultFlag, so no data comes back with them.
        /// </summary>
        public struct StructTxGen2CommandNAK
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
        }

        /// <summary>
        /// Query, QueryAdjust and QueryRep share one layout ending in a ushort RN.
        /// </summary>
        public struct StructTxGen2CommandQuery
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public ushort RN;
        }

        public struct StructTxGen2CommandQueryAdjust
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public ushort RN;
        }

        public struct StructTxGen2CommandQueryRep
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public ushort RN;
        }

        public struct StructTxGen2CommandRead
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tTagErrorCode TagErrorCode;
            public ushort Handle;
            /// <summary>
            /// Unlike the byte[] Data in the Authenticate struct, this holds 16-bit words.
            /// ReaderHelper.UshortArrayToHex accepts it directly and writes four hex digits per
            /// word. A null array throws from its ToList call.
            /// </summary>
            public ushort[] Data;
        }

        public struct StructTxGen2CommandReqRN
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public ushort RN;
        }

        public struct StructTxGen2CommandSelect
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
        }

        public struct StructTxGen2CommandWrite
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tTagErrorCode TagErrorCode;
            public ushort Handle;
        }

        /// <summary>
        /// The only type here with a bool field. Unlike the other Tx types, its name lacks
        /// Gen2Command.
        /// </summary>
        public struct StructTxSJ5511AuthenticateOBU
        {
            public RRU4DotNet.CRRU4 RRU;
            public RRU4DotNet.tResultFlag ResultFlag;
            public RRU4DotNet.tTagErrorCode TagErrorCode;
            /// <summary>
            /// Defaults to false, so false alone does not show that the field was set.
            /// </summary>
            public bool TC;
            public byte[] Ciphertext;
        }
        #endregion
    }
}
