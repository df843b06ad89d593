/*
 * Exercises the USB link through USBInterface under stubs, which echoes each written frame. Each
 * echo comes back as 65-byte reports holding up to 64 frame bytes after byte 0, with one buffer
 * event per report. Counters on DataSent and DataReceive show how many frames went out and came
 * back. Each test gets a connected reader, and Dispose disconnects it, which also clears the
 * static buffer.
 */
using System;
using Lib_MP_Communication;
using Xunit;

namespace Lib_MP_Communication.Tests
{
    // Through stubs/USBInterface.cs: the stand-in reader sends each frame back.
    public class UsbLinkTests : IDisposable
    {
        private readonly cls_MP_SDK m_objReader = new cls_MP_SDK("COM1");
        /// <summary>
        /// The echo happens inside write, so both counters are already updated when a command
        /// returns.
        /// </summary>
        private int m_i32Received = 0;
        private int m_i32Sent = 0;

        public UsbLinkTests()
        {
            m_objReader.DataReceive += (sender, e) => m_i32Received++;
            m_objReader.DataSent += (sender, e) => m_i32Sent++;
            m_objReader.RecordCommunicationLog = true;
            Assert.True(m_objReader.ConnectToDeviceByUSB());
        }

        public void Dispose()
        {
            m_objReader.DisconnectToDeviceByUSB();
        }

        [Fact]
        public void ShortCommandComesBackAsReply()
        {
            m_objReader.ISO14443A_GetUID();

            Assert.Equal(1, m_i32Sent);
            Assert.Equal(1, m_i32Received);
            Assert.Equal("AE00020100AD", FrameTests.Hex(m_objReader.RxData));
            Assert.Contains("RX_0000> AE 00 02 01 00 AD", m_objReader.CommunicationLogs);
        }

        [Fact]
        public void LongFrameIsJoinedFromTwoReports()
        {
            // 100 data bytes make a 106-byte frame, which fills one full 64-byte report and 42
            // bytes of a second.
            byte[] byData = new byte[100];
            for (int i = 0; i < byData.Length; i++)
                byData[i] = (byte)i;

            m_objReader.General_Test(byData);

            // One receive event for two reports shows the reader joins them into one frame.
            Assert.Equal(1, m_i32Received);
            Assert.Equal(106, m_objReader.RxData.Length);
            // The length byte 0x66 = 102 is 100 data bytes plus 2, followed by category 00 and
            // command FE.
            Assert.Equal("AE006600FE00010203", FrameTests.Hex(m_objReader.RxData).Substring(0, 18));
            // Hex character 202 is byte 101, so this is data bytes 0x60 to 0x63 and then the check
            // byte 36.
            Assert.Equal("6061626336", FrameTests.Hex(m_objReader.RxData).Substring(202));
        }

        [Fact]
        public void DataTransferReplyGivesTheDataAlone()
        {
            m_objReader.General_DataTransfer(new byte[] { 0x01, 0x02, 0x03, 0x04 });

            // For this command the reply is reported without its frame header or check byte.
            Assert.Equal("01020304", FrameTests.Hex(m_objReader.RxData));
            Assert.Contains("RX_0000(UID or Data)> 01 02 03 04", m_objReader.CommunicationLogs);
        }

        [Fact]
        public void DisconnectLeavesNoLink()
        {
            Assert.True(m_objReader.bUSBStates);
            m_objReader.DisconnectToDeviceByUSB();
            Assert.False(m_objReader.bUSBStates);
        }

        [Fact]
        public void NothingIsLoggedWhenTheLogIsOff()
        {
            // With the log off, replies still raise DataReceive, but nothing is written to
            // CommunicationLogs.
            m_objReader.RecordCommunicationLog = false;
            m_objReader.ISO14443A_GetUID();

            Assert.Equal(1, m_i32Received);
            Assert.Equal("", m_objReader.CommunicationLogs);
        }

        [Fact]
        public void LockedMessagesHideTheBytes()
        {
            m_objReader.LockMessage = true;
            m_objReader.ISO14443A_GetUID();

            Assert.Contains("TX_0000> Data Lock", m_objReader.CommunicationLogs);
            Assert.Contains("RX_0000> Data Lock", m_objReader.CommunicationLogs);
            // No frame bytes reach the log at all, not even the AE header.
            Assert.DoesNotContain("AE", m_objReader.CommunicationLogs);
        }

        [Fact]
        public void ClearingTheLogRestartsItsNumbering()
        {
            m_objReader.ISO14443A_GetUID();
            m_objReader.General_GetFirmwareVersion();
            string strLogs = m_objReader.CommunicationLogs;
            // The second exchange, RX_0001, comes earlier in the text, so newer entries are placed
            // before older ones.
            Assert.True(strLogs.IndexOf("RX_0001> AE 00 02 00 01 AD") < strLogs.IndexOf("RX_0000> AE 00 02 01 00 AD"));

            // Assigning an empty string clears the log and also resets the counter, so the next
            // reply is numbered 0000 again.
            m_objReader.CommunicationLogs = "";
            Assert.Equal("", m_objReader.CommunicationLogs);
            m_objReader.General_GetFirmwareVersion();
            Assert.Contains("RX_0000> AE 00 02 00 01 AD", m_objReader.CommunicationLogs);
        }
    }
}
