/*
 * Runs one Instrument.exe behind a socat pty for the whole test collection and drives the shared
 * PatCommunication singleton against it. The constructor starts socat and waits for the link, Open
 * reuses or opens the port, and Dispose closes the port before killing socat. CreateRead puts a
 * request into the singleton's snd and next_message, and SendAndReceive sends it and lets
 * DataReceived fill rcv. Download chains these calls to read the record count and then each
 * record.
 */
using MFTSoftware.Communication;
using MFTSoftware.Formating;
using MFTSoftware.Json;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MFTSoftware.Tests
{
    /// <summary>
    /// The instrument stand-in behind a pty that socat makes, reading data/instrument.txt. The
    /// helpers below send and read as MFT_RecordsWindow does.
    /// </summary>
    public class InstrumentLine : IDisposable
    {
        /// <summary>
        /// The process id keeps the link path unique for each test run on the machine.
        /// </summary>
        public readonly string Port = Path.Combine(Path.GetTempPath(), "mft-instrument-" + Process.GetCurrentProcess().Id);
        private readonly Process socat;

        public InstrumentLine()
        {
            // The program runs from its own folder, and the schema path is relative to it.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // raw and echo=0 pass bytes unchanged, and the port never reads back its own writes.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,link=" + Port + ",raw,echo=0 EXEC:\"mono Instrument.exe data/instrument.txt\"") { UseShellExecute = false });
            // Polls up to 100 times at 100 ms, about 10 s. If the link never appears, the
            // constructor still returns and the assert in Open fails.
            for (int i = 0; i < 100 && !File.Exists(Port); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            // The singleton port is closed first, so it no longer holds the pty when socat is
            // killed.
            PatCommunication.Instance.closePort();
            socat.Kill();
            File.Delete(Port);
        }

        /// <summary>
        /// As btnOpen_Click: an open port is reused.
        /// </summary>
        public void Open()
        {
            // PatCommunication.Instance is shared by every test, and a test may have closed it.
            if (!PatCommunication.Instance.IsPortOpen())
                Assert.True(PatCommunication.Instance.openPort(Port));
        }

        internal static MFT_JsonRecord LoadScript()
        {
            // The config path is relative, so it resolves against the directory set in the
            // constructor.
            return JsonConvert.DeserializeObject<MFT_JsonRecord>(File.ReadAllText(ConfigurationManager.AppSettings["MFT_Json_Record_script_Path"]));
        }

        internal static void CreateRead(string address, int offset, Packet.DataType type, int count)
        {
            PatCommunication.Instance.snd = new ReadMsg();
            // The address is hex text with or without "0x". For example, "0x100" with offset 2
            // gives 258, sent as the four BitConverter bytes in machine byte order.
            PatCommunication.Instance.next_message = PatCommunication.Instance.snd.createRead(BitConverter.GetBytes(Convert.ToInt32(address.Replace("0x", ""), 16) + offset), type, count);
        }

        internal static bool SendAndReceive()
        {
            byte[] recMessage = PatCommunication.Instance.sndWithRcv(PatCommunication.Instance.snd.GetBytes());
            // sndWithRcv gives null when nothing comes back. DataReceived decides whether the
            // answer fits the pending request.
            return recMessage != null && PatCommunication.Instance.DataReceived(recMessage);
        }

        /// <summary>
        /// getNumOfRec, then getAllRecords' loop.
        /// </summary>
        internal List<MFT_JsonRecord.MFT_RecordForExcel> Download(out string[] csv)
        {
            Open();
            MFT_JsonRecord script = LoadScript();
            MFT_JsonRecord.TestRecord record = script.mft_record.record;
            CreateRead(record.total_rec_num_address, 0, Packet.DataType.TotalRecNum, 1);
            Assert.True(SendAndReceive());
            // The answer is decimal text, and a value above 65535 makes ToUInt16 throw.
            int count = Convert.ToUInt16(PatCommunication.Instance.rcv.GetRealDataToString());
            List<MFT_JsonRecord.MFT_RecordForExcel> records = new List<MFT_JsonRecord.MFT_RecordForExcel>();
            csv = new string[count];
            for (int i = 0; i < count; i++)
            {
                // Record i starts at first_address + i * length, so with a length of 16, record 3
                // is read at offset 48.
                CreateRead(record.first_address, i * record.length, Packet.DataType.RAW, record.length);
                Assert.True(SendAndReceive());
                // The single script object is reused for every record, so its values are cleared
                // before each fill.
                script.Clear_Values();
                script.Set_Values((byte[])PatCommunication.Instance.rcv.GetRealData());
                records.Add(script.Get_Results());
                csv[i] = script.getCsvString();
            }
            return records;
        }
    }

    /// <summary>
    /// xUnit creates one InstrumentLine for all classes in this collection and disposes it after
    /// them. The assembly attribute keeps them from running at once against the shared port.
    /// </summary>
    [CollectionDefinition("Instrument")]
    public class InstrumentCollection : ICollectionFixture<InstrumentLine>
    {
    }
}
