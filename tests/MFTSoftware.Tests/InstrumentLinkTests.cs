/*
 * Checks the instrument link over the shared pty fixture: opening and closing, reading the record
 * count and firmware version, refusing answers that don't fit, and a null result when there is no
 * reply. Each link test calls Open first, because an earlier test may have closed the singleton
 * port. The last two tests exercise DataTotalRecNum on its own, converting the count field and
 * checking its pattern and range.
 */
using MFTSoftware.Communication;
using MFTSoftware.DataConversions;
using MFTSoftware.Formating;
using MFTSoftware.Json;
using System;
using System.Text;
using Xunit;

namespace MFTSoftware.Tests
{
    [Collection("Instrument")]
    public class InstrumentLinkTests
    {
        private readonly InstrumentLine line;
        /// <summary>
        /// xUnit builds a new instance for each test, so the script is read again for every test.
        /// </summary>
        private readonly MFT_JsonRecord.TestRecord record = InstrumentLine.LoadScript().mft_record.record;

        public InstrumentLinkTests(InstrumentLine line)
        {
            this.line = line;
        }

        [Fact]
        public void OpenReadsTheCountAndTheVersionThenCloses()
        {
            Assert.NotNull(PatCommunication.scanPorts());
            line.Open();
            InstrumentLine.CreateRead(record.total_rec_num_address, 0, Packet.DataType.TotalRecNum, 1);
            Assert.True(InstrumentLine.SendAndReceive());
            // The instrument's data file holds 11 records.
            Assert.Equal("11", PatCommunication.Instance.rcv.GetRealDataToString());

            InstrumentLine.CreateRead(record.fw_version_address, 0, Packet.DataType.RAW, 2);
            Assert.True(InstrumentLine.SendAndReceive());
            // BitConverter reads the two raw bytes in machine byte order.
            Assert.Equal(0x0123, BitConverter.ToUInt16((byte[])PatCommunication.Instance.rcv.GetRealData(), 0));

            Assert.True(PatCommunication.Instance.closePort());
            Assert.False(PatCommunication.Instance.IsPortOpen());
            // A path with no device behind it makes openPort return false instead of throwing.
            Assert.False(PatCommunication.Instance.openPort(line.Port + "-missing"));
        }

        [Fact]
        public void AnswersThatDoNotFitAreRefused()
        {
            line.Open();
            InstrumentLine.CreateRead(record.total_rec_num_address, 0, Packet.DataType.TotalRecNum, 1);
            // sndWithRcv is called directly so the raw answer is kept for the altered copies
            // below.
            byte[] answer = PatCommunication.Instance.sndWithRcv(PatCommunication.Instance.snd.GetBytes());
            Assert.True(PatCommunication.Instance.DataReceived(answer));

            byte[] badCheck = (byte[])answer.Clone();
            // Swaps one ASCII digit near the end of the frame between '0' and '1', so the check no
            // longer matches.
            badCheck[badCheck.Length - 3] = (byte)(badCheck[badCheck.Length - 3] == '0' ? '1' : '0');
            Assert.False(PatCommunication.Instance.DataReceived(badCheck));

            InstrumentLine.CreateRead(record.fw_version_address, 0, Packet.DataType.TotalRecNum, 1);
            // The same answer, valid a moment ago, is refused once the pending request asks
            // another address.
            Assert.False(PatCommunication.Instance.DataReceived(answer));
        }

        [Fact]
        public void NoAnswerGivesNull()
        {
            line.Open();
            InstrumentLine.CreateRead(record.total_rec_num_address, 0, Packet.DataType.TotalRecNum, 1);
            byte[] request = PatCommunication.Instance.snd.GetBytes();
            // The instrument ignores a request whose check byte is wrong.
            request[request.Length - 3] = (byte)(request[request.Length - 3] == '0' ? '1' : '0');
            // The instrument stays silent, so sndWithRcv returns null instead of a frame.
            Assert.Null(PatCommunication.Instance.sndWithRcv(request));
        }

        [Fact]
        public void TotalRecNumConvertsBothWays()
        {
            DataTotalRecNum field = new DataTotalRecNum();
            byte[] ascii = Encoding.ASCII.GetBytes("2C01");
            // "2C01" is the hex text of bytes 0x2C, 0x01, read low byte first: 0x012C = 300.
            Assert.Equal((ushort)300, field.getRealData(ascii));
            Assert.Equal("300", field.ToStringRealData(ascii));
            // The leading plus is accepted, and 300 encodes back to the same hex text.
            Assert.Equal("2C01", Encoding.ASCII.GetString(field.setFieldData("+300")));
            Assert.Equal("0600", Encoding.ASCII.GetString(field.setFieldType()));
            // 70000 is above the ushort maximum of 65535.
            Assert.Throws<OverflowException>(() => field.setFieldData("70000"));
        }

        [Fact]
        public void TotalRecNumChecksPatternAndRange()
        {
            DataTotalRecNum field = new DataTotalRecNum();
            // A leading plus and leading zeros pass; a minus sign, a decimal point and empty text
            // do not.
            Assert.True(field.checkStringPattern("+0001"));
            Assert.False(field.checkStringPattern("-1"));
            Assert.False(field.checkStringPattern("1.5"));
            Assert.False(field.checkStringPattern(""));

            // With both bounds empty, no range is checked, so 70000 passes here even though
            // setFieldData refuses it.
            Assert.True(field.checkMinMax("70000", "", ""));
            // The maximum is inclusive: 10 passes against 1..10 and 11 fails.
            Assert.True(field.checkMinMax("10", "1", "10"));
            Assert.False(field.checkMinMax("11", "1", "10"));
            Assert.False(field.checkMinMax("5", "", "10"));
        }
    }
}
