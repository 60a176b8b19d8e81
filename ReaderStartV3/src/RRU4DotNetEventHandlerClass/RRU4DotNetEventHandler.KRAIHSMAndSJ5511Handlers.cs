/*
 * Receives the results that the CRRU4 reader library reports for KRAI port functions,
 * configuration passwords, Gen2 access commands, HSM operations and SJ5511 commands, and turns
 * each one into a stored record plus a signal. Every handler works in the same order. It first
 * writes the reader, the result flag and the payload into its own static Data holder, then calls
 * Release on the matching Event object. EPC lists pass through Copy, and HSM byte buffers are
 * duplicated, so each stored record owns its arrays. Because the holders are static, each keeps
 * only the latest result of its kind until the next call overwrites it.
 */
using RRU4DotNet;
using System;

namespace RRU4DotNetEventHandlerClass
{
    internal static partial class RRU4DotNetEventHandler
    {
        #region ResultHandler

        #region General Function

        /// <summary>
        /// Stores the InitializePort result. Release comes only after all three fields are written,
        /// so code that waits on EventKRAIInitializePort and then reads DataKRAIInitializePort sees
        /// a complete result, not a mix of old and new fields.
        /// </summary>
        private static void ResultHandlerKRAIInitializePort(CRRU4 rru, tResultFlag resultFlag, byte port)
        {
            DataKRAIInitializePort.RRU = rru;
            DataKRAIInitializePort.ResultFlag = resultFlag;
            DataKRAIInitializePort.Port = port;
            EventKRAIInitializePort.Release();
        }

        /// <summary>
        /// Stores the port together with the antenna ID and antenna count reported for it. The
        /// values are kept exactly as received, with no range check, so a count of 0 is stored as
        /// 0.
        /// </summary>
        private static void ResultHandlerKRAIGetPortInfo(CRRU4 rru, tResultFlag resultFlag
            , byte port, ushort antennaID, byte antennaCount)
        {
            DataKRAIGetPortInfo.RRU = rru;
            DataKRAIGetPortInfo.ResultFlag = resultFlag;
            DataKRAIGetPortInfo.Port = port;
            DataKRAIGetPortInfo.AntennaID = antennaID;
            DataKRAIGetPortInfo.AntennaCount = antennaCount;
            EventKRAIGetPortInfo.Release();
        }

        /// <summary>
        /// Records which port and LED number the SetLED result refers to, next to the flag that
        /// tells whether it worked.
        /// </summary>
        private static void ResultHandlerKRAISetLED(CRRU4 rru, tResultFlag resultFlag
            , byte port, byte ledNumber)
        {
            DataKRAISetLED.RRU = rru;
            DataKRAISetLED.ResultFlag = resultFlag;
            DataKRAISetLED.Port = port;
            DataKRAISetLED.LEDNumber = ledNumber;
            EventKRAISetLED.Release();
        }

        /// <summary>
        /// Keeps the four version parts as separate fields rather than combining them. For example,
        /// major 1, minor 2, patch 3 and build 45 are stored as 1, 2, 3 and 45, and any formatting
        /// is left to the reader of DataKRAIGetSwVersion.
        /// </summary>
        private static void ResultHandlerKRAIGetSwVersion(CRRU4 rru, tResultFlag resultFlag
            , ushort major, ushort minor, ushort patch, uint build)
        {
            DataKRAIGetSwVersion.RRU = rru;
            DataKRAIGetSwVersion.ResultFlag = resultFlag;
            DataKRAIGetSwVersion.Major = major;
            DataKRAIGetSwVersion.Minor = minor;
            DataKRAIGetSwVersion.Patch = patch;
            DataKRAIGetSwVersion.Build = build;
            EventKRAIGetSwVersion.Release();
        }

        #endregion

        #region Callback

        /// <summary>
        /// Stores a deep copy of epcList made by Copy. A null epcList makes Copy throw
        /// ArgumentNullException, and that happens before Release, so EventDirectBulkGetEPCs is not
        /// released for that call.
        /// </summary>
        private static void ResultHandlerDirectBulkGetEPCs(CRRU4 rru, tResultFlag resultFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            DataDirectBulkGetEPCs.RRU = rru;
            DataDirectBulkGetEPCs.ResultFlag = resultFlag;
            DataDirectBulkGetEPCs.ExtendedResultFlag = extendedResultFlag;
            DataDirectBulkGetEPCs.EPCList = Copy(epcList);
            EventDirectBulkGetEPCs.Release();
        }

        /// <summary>
        /// Only the reader and the flag come back for setting the configuration password. The
        /// password itself is not part of the result.
        /// </summary>
        private static void ResultHandlerSetConfigPassword(CRRU4 rru, tResultFlag resultFlag)
        {
            DataSetConfigPassword.RRU = rru;
            DataSetConfigPassword.ResultFlag = resultFlag;
            EventSetConfigPassword.Release();
        }

        /// <summary>
        /// Same shape as the set-password handler but with its own holder and event, so a set
        /// result and an enter result never overwrite each other.
        /// </summary>
        private static void ResultHandlerEnterConfigPassword(CRRU4 rru, tResultFlag resultFlag)
        {
            DataEnterConfigPassword.RRU = rru;
            DataEnterConfigPassword.ResultFlag = resultFlag;
            EventEnterConfigPassword.Release();
        }

        #region General Tag Operation

        #region Access Command

        #region Authenticate

        /// <summary>
        /// The Any and Specific variants of Authenticate share one signature but use separate Data
        /// and Event pairs. A result for one variant therefore never releases or overwrites the
        /// other.
        /// </summary>
        public static void ResultHandlerSyncAuthenticateAny(CRRU4 rru, tResultFlag resultFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
                DataSyncAuthenticateAny.RRU = rru;
                DataSyncAuthenticateAny.ResultFlag = resultFlag;
                DataSyncAuthenticateAny.ExtendedResultFlag = extendedResultFlag;
                DataSyncAuthenticateAny.EPCList = Copy(epcList);
                EventSyncAuthenticateAny.Release();
        }

        private static void ResultHandlerSyncAuthenticateSpecific(CRRU4 rru, tResultFlag resultFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            DataSyncAuthenticateSpecific.RRU = rru;
            DataSyncAuthenticateSpecific.ResultFlag = resultFlag;
            DataSyncAuthenticateSpecific.ExtendedResultFlag = extendedResultFlag;
            DataSyncAuthenticateSpecific.EPCList = Copy(epcList);
            EventSyncAuthenticateSpecific.Release();
        }

        #endregion

        #region Untraceable

        /// <summary>
        /// Stores the Untraceable (Any) result. The EPC list is copied so the stored entries stay
        /// unchanged if the caller's list changes later.
        /// </summary>
        private static void ResultHandlerSyncUntraceableAny(CRRU4 rru, tResultFlag resultFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            DataSyncUntraceableAny.RRU = rru;
            DataSyncUntraceableAny.ResultFlag = resultFlag;
            DataSyncUntraceableAny.ExtendedResultFlag = extendedResultFlag;
            DataSyncUntraceableAny.EPCList = Copy(epcList);
            EventSyncUntraceableAny.Release();
        }

        /// <summary>
        /// Same as the Any variant, but it writes to the Specific holder and releases the Specific
        /// event.
        /// </summary>
        private static void ResultHandlerSyncUntraceableSpecific(CRRU4 rru, tResultFlag resultFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            DataSyncUntraceableSpecific.RRU = rru;
            DataSyncUntraceableSpecific.ResultFlag = resultFlag;
            DataSyncUntraceableSpecific.ExtendedResultFlag = extendedResultFlag;
            DataSyncUntraceableSpecific.EPCList = Copy(epcList);
            EventSyncUntraceableSpecific.Release();
        }

        #endregion

        /// <summary>
        /// Access Command callback
        /// Sync ReadBuffer
        /// </summary>
        internal static void ResultHandlerSyncReadBufferAny(CRRU4 rru, tResultFlag resultFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            // Each entry may carry word data and multi-read results. Copy duplicates those arrays
            // too, so DataSyncReadBufferAny holds its own buffers.
            DataSyncReadBufferAny.RRU = rru;
            DataSyncReadBufferAny.ResultFlag = resultFlag;
            DataSyncReadBufferAny.ExtendedResultFlag = extendedResultFlag;
            DataSyncReadBufferAny.EPCList = Copy(epcList);
            EventSyncReadBufferAny.Release();
        }

        private static void ResultHandlerSyncReadBufferSpecific(CRRU4 rru, tResultFlag resultFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            // Stores the ReadBuffer Specific result with its copied EPC list, then releases its
            // own event.
            DataSyncReadBufferSpecific.RRU = rru;
            DataSyncReadBufferSpecific.ResultFlag = resultFlag;
            DataSyncReadBufferSpecific.ExtendedResultFlag = extendedResultFlag;
            DataSyncReadBufferSpecific.EPCList = Copy(epcList);
            EventSyncReadBufferSpecific.Release();
        }

        #endregion

        #endregion

        #region HSM

        /// <summary>
        /// Allocates an array of exactly ciphertext.Length and copies into it, so the stored
        /// ciphertext is separate from the caller's buffer. An empty input gives an empty stored
        /// array. A null input throws on Length before Release.
        /// </summary>
        private static void ResultHandlerHSMEncrypt(CRRU4 rru, tResultFlag resultFlag
            , byte[] ciphertext)
        {
            DataHSMEncrypt.RRU = rru;
            DataHSMEncrypt.ResultFlag = resultFlag;
            DataHSMEncrypt.Ciphertext = new byte[ciphertext.Length];
            Array.Copy(ciphertext, DataHSMEncrypt.Ciphertext, ciphertext.Length);
            EventHSMEncrypt.Release();
        }

        /// <summary>
        /// Same copy pattern as Encrypt, applied to the decrypted plaintext.
        /// </summary>
        private static void ResultHandlerHSMDecrypt(CRRU4 rru, tResultFlag resultFlag
            , byte[] plaintext)
        {
            DataHSMDecrypt.RRU = rru;
            DataHSMDecrypt.ResultFlag = resultFlag;
            DataHSMDecrypt.Plaintext = new byte[plaintext.Length];
            Array.Copy(plaintext, DataHSMDecrypt.Plaintext, plaintext.Length);
            EventHSMDecrypt.Release();
        }

        /// <summary>
        /// The random bytes are copied byte for byte, so a 16-byte input gives a 16-byte stored
        /// array.
        /// </summary>
        private static void ResultHandlerHSMGetRandomData(CRRU4 rru, tResultFlag resultFlag
            , byte[] randomData)
        {
            DataHSMGetRandomData.RRU = rru;
            DataHSMGetRandomData.ResultFlag = resultFlag;
            DataHSMGetRandomData.RandomData = new byte[randomData.Length];
            Array.Copy(randomData, DataHSMGetRandomData.RandomData, randomData.Length);
            EventHSMGetRandomData.Release();
        }

        /// <summary>
        /// Copies the challenge bytes into DataHSMGetChallenge before releasing, so the stored
        /// challenge stays fixed even if the caller's buffer is reused.
        /// </summary>
        private static void ResultHandlerHSMGetChallenge(CRRU4 rru, tResultFlag resultFlag
            , byte[] challenge)
        {
            DataHSMGetChallenge.RRU = rru;
            DataHSMGetChallenge.ResultFlag = resultFlag;
            DataHSMGetChallenge.Challenge = new byte[challenge.Length];
            Array.Copy(challenge, DataHSMGetChallenge.Challenge, challenge.Length);
            EventHSMGetChallenge.Release();
        }

        /// <summary>
        /// This and the next three HSM handlers report only success or failure, so they store just
        /// the reader and the flag.
        /// </summary>
        private static void ResultHandlerHSMAuthenticate(CRRU4 rru, tResultFlag resultFlag)
        {
            DataHSMAuthenticate.RRU = rru;
            DataHSMAuthenticate.ResultFlag = resultFlag;
            EventHSMAuthenticate.Release();
        }

        /// <summary>
        /// Stores only whether setting the public certificate succeeded. No certificate data comes
        /// back.
        /// </summary>
        private static void ResultHandlerHSMSetPublicCertificate(CRRU4 rru, tResultFlag resultFlag)
        {
            DataHSMSetPublicCertificate.RRU = rru;
            DataHSMSetPublicCertificate.ResultFlag = resultFlag;
            EventHSMSetPublicCertificate.Release();
        }

        /// <summary>
        /// Stores only the outcome of setting the wrapping key. No key material reaches this
        /// handler.
        /// </summary>
        private static void ResultHandlerHSMSetWrappingKey(CRRU4 rru, tResultFlag resultFlag)
        {
            DataHSMSetWrappingKey.RRU = rru;
            DataHSMSetWrappingKey.ResultFlag = resultFlag;
            EventHSMSetWrappingKey.Release();
        }

        /// <summary>
        /// Stores only the outcome of setting the AES key, then releases EventHSMSetAESKey.
        /// </summary>
        private static void ResultHandlerHSMSetAESKey(CRRU4 rru, tResultFlag resultFlag)
        {
            DataHSMSetAESKey.RRU = rru;
            DataHSMSetAESKey.ResultFlag = resultFlag;
            EventHSMSetAESKey.Release();
        }

        #endregion

        #region SJ5511

        private static void ResultHandlerSyncSJ5511ActivateSecureModeAny(CRRU4 rru, tResultFlag resultFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            // For SJ5511 commands, entries may include pstSJ5511Data. Copy duplicates it,
            // including its ciphertext, so the stored record does not share that data with the
            // caller.
            DataSyncSJ5511ActivateSecureModeAny.RRU = rru;
            DataSyncSJ5511ActivateSecureModeAny.ResultFlag = resultFlag;
            DataSyncSJ5511ActivateSecureModeAny.ExtendedResultFlag = extendedResultFlag;
            DataSyncSJ5511ActivateSecureModeAny.EPCList = Copy(epcList);
            EventSyncSJ5511ActivateSecureModeAny.Release();
        }

        private static void ResultHandlerSyncSJ5511ActivateSecureModeSpecific(CRRU4 rru, tResultFlag resultFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            // The Specific variant of ActivateSecureMode, kept in its own holder apart from the
            // Any result.
            DataSyncSJ5511ActivateSecureModeSpecific.RRU = rru;
            DataSyncSJ5511ActivateSecureModeSpecific.ResultFlag = resultFlag;
            DataSyncSJ5511ActivateSecureModeSpecific.ExtendedResultFlag = extendedResultFlag;
            DataSyncSJ5511ActivateSecureModeSpecific.EPCList = Copy(epcList);
            EventSyncSJ5511ActivateSecureModeSpecific.Release();
        }

        public static void ResultHandlerSyncSJ5511AuthenticateOBUAny(CRRU4 rru, tResultFlag resultFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            // Stores the OBU authentication result for the Any variant, with a deep-copied EPC
            // list.
            DataSyncSJ5511AuthenticateOBUAny.RRU = rru;
            DataSyncSJ5511AuthenticateOBUAny.ResultFlag = resultFlag;
            DataSyncSJ5511AuthenticateOBUAny.ExtendedResultFlag = extendedResultFlag;
            DataSyncSJ5511AuthenticateOBUAny.EPCList = Copy(epcList);
            EventSyncSJ5511AuthenticateOBUAny.Release();
        }

        private static void ResultHandlerSyncSJ5511AuthenticateOBUSpecific(CRRU4 rru, tResultFlag resultFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            // The Specific variant of OBU authentication, with its own holder and event.
            DataSyncSJ5511AuthenticateOBUSpecific.RRU = rru;
            DataSyncSJ5511AuthenticateOBUSpecific.ResultFlag = resultFlag;
            DataSyncSJ5511AuthenticateOBUSpecific.ExtendedResultFlag = extendedResultFlag;
            DataSyncSJ5511AuthenticateOBUSpecific.EPCList = Copy(epcList);
            EventSyncSJ5511AuthenticateOBUSpecific.Release();
        }

        #region ASync

        /// <summary>
        /// The synchronous half of an asynchronous authenticate run. It carries a
        /// StartStopHeartbeatFlag and no EPC list, and it signals its own event, separate from the
        /// one used for tag reports.
        /// </summary>
        private static void ResultHandlerASyncAuthenticateAnySync(CRRU4 rru, tResultFlag resultFlag
            , tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            DataASyncAuthenticateAnySync.RRU = rru;
            DataASyncAuthenticateAnySync.ResultFlag = resultFlag;
            DataASyncAuthenticateAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            EventASyncAuthenticateAnySync.Release();
        }

        private static void ResultHandlerASyncAuthenticateAnyASync(CRRU4 rru, tComingGoingFlag comingGoingFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            // The asynchronous half. It reports tags with a ComingGoingFlag in place of a result
            // flag, and each call overwrites the previous list in DataASyncAuthenticateAnyASync.
            DataASyncAuthenticateAnyASync.RRU = rru;
            DataASyncAuthenticateAnyASync.ComingGoingFlag = comingGoingFlag;
            DataASyncAuthenticateAnyASync.ExtendedResultFlag = extendedResultFlag;
            DataASyncAuthenticateAnyASync.EPCList = Copy(epcList);
            EventASyncAuthenticateAnyASync.Release();
        }

        private static void ResultHandlerASyncUntraceableAnySync(CRRU4 rru, tResultFlag resultFlag
            , tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            // Start, stop or heartbeat notification for the Untraceable asynchronous run, stored
            // with its result flag.
            DataASyncUntraceableAnySync.RRU = rru;
            DataASyncUntraceableAnySync.ResultFlag = resultFlag;
            DataASyncUntraceableAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            EventASyncUntraceableAnySync.Release();
        }

        private static void ResultHandlerASyncUntraceableAnyASync(CRRU4 rru, tComingGoingFlag comingGoingFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            // Tag reports for the Untraceable asynchronous run. The list is copied before it is
            // stored.
            DataASyncUntraceableAnyASync.RRU = rru;
            DataASyncUntraceableAnyASync.ComingGoingFlag = comingGoingFlag;
            DataASyncUntraceableAnyASync.ExtendedResultFlag = extendedResultFlag;
            DataASyncUntraceableAnyASync.EPCList = Copy(epcList);
            EventASyncUntraceableAnyASync.Release();
        }

        private static void ResultHandlerASyncReadBufferAnySync(CRRU4 rru, tResultFlag resultFlag
            , tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            // Start, stop or heartbeat notification for the ReadBuffer asynchronous run.
            DataASyncReadBufferAnySync.RRU = rru;
            DataASyncReadBufferAnySync.ResultFlag = resultFlag;
            DataASyncReadBufferAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            EventASyncReadBufferAnySync.Release();
        }

        private static void ResultHandlerASyncReadBufferAnyASync(CRRU4 rru, tComingGoingFlag comingGoingFlag
            , tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            // Tag reports for the ReadBuffer asynchronous run, stored with their ComingGoingFlag
            // and a copied EPC list.
            DataASyncReadBufferAnyASync.RRU = rru;
            DataASyncReadBufferAnyASync.ComingGoingFlag = comingGoingFlag;
            DataASyncReadBufferAnyASync.ExtendedResultFlag = extendedResultFlag;
            DataASyncReadBufferAnyASync.EPCList = Copy(epcList);
            EventASyncReadBufferAnyASync.Release();
        }
        
        #endregion

        #endregion

        #endregion

        #region private

        /// <summary>
        /// Builds a new array of the same length and rebuilds each entry's reference-type parts, so
        /// the result shares no arrays or EPC objects with source. An empty source gives an empty
        /// array.
        /// </summary>
        private static tEPCListEntry[] Copy(this tEPCListEntry[] source)
        {
            // The null check runs before any allocation, so a null list never produces a partial
            // copy.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            int epcListCount = source.Length;
            tEPCListEntry[] copyEPCList = new tEPCListEntry[epcListCount];
            for (int i = 0; i < epcListCount; i++)
            {
                // Assigning the whole entry carries over its simple fields first. The steps below
                // then replace the parts that would otherwise still point into source.
                copyEPCList[i] = source[i];

                // pEPC is rebuilt from the EPC value that GetEPC returns. It is not null-checked,
                // so every entry must carry an EPC.
                copyEPCList[i].pEPC = new CEPC(source[i].pEPC.GetEPC());

                // A null rguwData is left as the entry assignment set it. Otherwise a same-length
                // copy is made, for example 4 words giving a new 4-word array.
                if (source[i].rguwData != null)
                {
                    copyEPCList[i].rguwData = new ushort[source[i].rguwData.Length];
                    Array.Copy(source[i].rguwData, copyEPCList[i].rguwData, source[i].rguwData.Length);
                }


                // udwMessageLength is copied only together with a non-null message buffer, and the
                // new buffer gets the source buffer's length.
                if (source[i].stGen2V2Message.rgubMessage != null)
                {
                    copyEPCList[i].stGen2V2Message.udwMessageLength = source[i].stGen2V2Message.udwMessageLength;
                    copyEPCList[i].stGen2V2Message.rgubMessage = new byte[source[i].stGen2V2Message.rgubMessage.Length];
                    Array.Copy(source[i].stGen2V2Message.rgubMessage, copyEPCList[i].stGen2V2Message.rgubMessage, source[i].stGen2V2Message.rgubMessage.Length);
                }

                // The SJ5511 block is rebuilt field by field. rgubCiphertext is read without a
                // null check, so any present block must carry a ciphertext array.
                if (source[i].pstSJ5511Data != null)
                {
                    copyEPCList[i].pstSJ5511Data = new tSJ5511Data()
                    {
                        bExecutionStatus = source[i].pstSJ5511Data.bExecutionStatus,
                        bTransmissionCounter = source[i].pstSJ5511Data.bTransmissionCounter,
                        rgubCiphertext = new byte[source[i].pstSJ5511Data.rgubCiphertext.Length]
                    };
                    Array.Copy(source[i].pstSJ5511Data.rgubCiphertext, copyEPCList[i].pstSJ5511Data.rgubCiphertext, source[i].pstSJ5511Data.rgubCiphertext.Length);
                }

                // The multi-read results get a new array of the same length, and each element is
                // filled in below.
                if (source[i].rgstMultiReadDataResult != null)
                {
                    copyEPCList[i].rgstMultiReadDataResult = new tMultiReadDataResult[source[i].rgstMultiReadDataResult.Length];
                    for (int j = 0; j < source[i].rgstMultiReadDataResult.Length; j++)
                    {
                        // Only the tag error code and rguwData are carried over to each new
                        // element. Any other member of a result keeps its default value in the
                        // copy.
                        copyEPCList[i].rgstMultiReadDataResult[j].enTagErrorCode = source[i].rgstMultiReadDataResult[j].enTagErrorCode;
                        // Each element's word data is copied only when present. A null rguwData
                        // leaves that element's data null.
                        if (source[i].rgstMultiReadDataResult[j].rguwData != null)
                        {
                            copyEPCList[i].rgstMultiReadDataResult[j].rguwData = new ushort[source[i].rgstMultiReadDataResult[j].rguwData.Length];
                            Array.Copy(source[i].rgstMultiReadDataResult[j].rguwData, copyEPCList[i].rgstMultiReadDataResult[j].rguwData, source[i].rgstMultiReadDataResult[j].rguwData.Length);
                        }
                    }
                }
            }

            // The caller receives a fully independent list that it can store in a static holder.
            return copyEPCList;
        }

        #endregion

        #endregion
    }
}
