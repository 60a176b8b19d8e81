using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using ReaderFunctionsClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// A new simulated reader, joined to the reader library as GlobalReader joins it and connected
    /// to an address on this machine. ReaderFunctions and its handlers are static, so every test
    /// that uses them is in the "Reader" collection, which runs one test at a time.
    /// </summary>
    internal static class TestReader
    {
        public static CRRU4 Connect()
        {
            var reader = new CRRU4();
            RRU4DotNetEventHandler.InitializeResultHandler(reader);
            ReaderFunctions.SetReaderInstance(reader);
            ReaderFunctions.SetTimeout(5000);
            var error = 0;
            var config = new tCommunicationConfigData
            {
                enCommunicationType = tCommunicationType.Ethernet,
                stEthernet = new tCommunicationConfigData.tStructEthernet { sNetworkName = "127.0.0.1", uwPort = 10001 },
            };
            Assert.Equal(tReaderErrorCode.SUCCESS, reader.ConnectReaderEx(config, ref error));
            return reader;
        }

        // a configuration as the app pages write it with App.XmlWriterSettingsReader
        public static byte[] Document(string root, Action<XmlWriter> write)
        {
            using var stream = new MemoryStream();
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement(root);
                write(writer);
                writer.WriteEndElement();
            }
            return stream.ToArray();
        }

        // 3000 0000 ... last (8 words: ... last 0000 last); a CEPC keeps the words last word first
        public static CEPC Epc(ushort last, int words = 6)
        {
            var epc = new ushort[words];
            epc[0] = 0x3000;
            epc[words - 1] = last;
            if (words == 8) epc[5] = last;
            return new CEPC(epc.Reverse().ToArray());
        }
    }

    [CollectionDefinition("Reader")]
    public sealed class ReaderCollection
    {
    }
}
