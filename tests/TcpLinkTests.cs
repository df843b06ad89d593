/*
 * Drives the TCP link against a loopback listener whose background thread echoes every byte it
 * receives. The constructor connects the reader to a port the system picks, accepts the socket and
 * starts the echo. Dispose closes the reader, the peer socket and the listener. Replies arrive on
 * another thread, so tests wait on an AutoResetEvent that DataReceive sets.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lib_MP_Communication;
using Xunit;

namespace Lib_MP_Communication.Tests
{
    // A listener on this machine stands in for the reader and sends back what it gets.
    public class TcpLinkTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
        /// </summary>
        private readonly TcpListener m_objListener = new TcpListener(IPAddress.Loopback, 0);
        private readonly cls_MP_SDK m_objReader = new cls_MP_SDK("COM1");
        private readonly AutoResetEvent m_evtReceived = new AutoResetEvent(false);
        private Socket m_objPeer;

        public TcpLinkTests()
        {
            m_objListener.Start();
            m_objReader.DataReceive += (sender, e) => m_evtReceived.Set();
            m_objReader.RecordCommunicationLog = true;
            Assert.True(m_objReader.ConnectToDevice("127.0.0.1", ((IPEndPoint)m_objListener.LocalEndpoint).Port));
            // The connect has already completed against the listen backlog, so this accept returns
            // at once instead of blocking.
            m_objPeer = m_objListener.AcceptSocket();
            new Thread(Echo) { IsBackground = true }.Start();
        }

        private void Echo()
        {
            // The echo loop ends when Receive returns 0 after the reader closes. Dispose closing
            // the socket ends it through one of the two caught exceptions.
            byte[] byBuffer = new byte[512];
            try
            {
                int i32Size;
                while ((i32Size = m_objPeer.Receive(byBuffer)) > 0)
                    m_objPeer.Send(byBuffer, i32Size, SocketFlags.None);
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            m_objReader.Disconnect();
            m_objPeer.Close();
            m_objListener.Stop();
        }

        [Fact]
        public void CommandComesBackAsReply()
        {
            m_objReader.ISO14443A_GetUID();

            // The five-second limit makes a missing reply fail the test instead of hanging it.
            Assert.True(m_evtReceived.WaitOne(5000));
            Assert.Equal("AE00020100AD", FrameTests.Hex(m_objReader.RxData));
            // The echoed command parses as a reply and is logged as RX with counter 0000.
            Assert.Contains("RX_0000> AE 00 02 01 00 AD", m_objReader.CommunicationLogs);
        }

        [Fact]
        public void UnaskedBytesAreReceivedAsCardData()
        {
            // These bytes are sent without any command, so they have no AE header.
            m_objPeer.Send(new byte[] { 0x04, 0xA1, 0xB2 });

            Assert.True(m_evtReceived.WaitOne(5000));
            Assert.Equal("04A1B2", FrameTests.Hex(m_objReader.RxData));
            // Bytes without a frame header are still delivered as RxData, under a different log
            // label.
            Assert.Contains("RX_UID or Data> 04 A1 B2", m_objReader.CommunicationLogs);
        }

        [Fact]
        public void ConnectFailsWhereNothingListens()
        {
            // Starting and then stopping a listener yields a port where nothing listens, so the
            // connect is refused.
            TcpListener objClosed = new TcpListener(IPAddress.Loopback, 0);
            objClosed.Start();
            int i32Port = ((IPEndPoint)objClosed.LocalEndpoint).Port;
            objClosed.Stop();

            cls_MP_SDK objOther = new cls_MP_SDK("COM1");
            Assert.False(objOther.ConnectToDevice("127.0.0.1", i32Port));

            // the failed link is dropped: commands go to the serial port again, which is closed here
            objOther.RecordCommunicationLog = true;
            // The empty log shows the command went nowhere after the failed connect.
            objOther.General_GetFirmwareVersion();
            Assert.Equal("", objOther.CommunicationLogs);
            objOther.Disconnect();
        }

        [Fact]
        public void CommandReturnsWhenTheReaderStaysSilent()
        {
            TcpListener objSilent = new TcpListener(IPAddress.Loopback, 0);
            objSilent.Start();
            cls_MP_SDK objOther = new cls_MP_SDK("COM1");
            // This listener accepts the connection but never reads or answers.
            Assert.True(objOther.ConnectToDevice("127.0.0.1", ((IPEndPoint)objSilent.LocalEndpoint).Port));
            Socket objQuiet = objSilent.AcceptSocket();

            Thread thrCommand = new Thread(objOther.ISO14443A_GetUID) { IsBackground = true };
            thrCommand.Start();
            // The ten-second join checks that a command with no reply still returns and does not
            // block forever.
            bool bReturned = thrCommand.Join(10000);

            // Cleanup runs before the assert, so a failure still closes the sockets.
            objOther.Disconnect();
            objQuiet.Close();
            objSilent.Stop();
            Assert.True(bReturned);
        }
    }
}
