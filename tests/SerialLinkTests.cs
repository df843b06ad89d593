using Lib_MP_Communication;
using Xunit;

namespace Lib_MP_Communication.Tests
{
    // Mono never raises SerialPort.DataReceived (see README): the branch reachable here is a port that is not open.
    public class SerialLinkTests
    {
        private readonly cls_MP_SDK m_objReader = new cls_MP_SDK("COM1");

        [Fact]
        public void ClosedSerialPortSendsNothing()
        {
            bool bSent = false;
            m_objReader.DataSent += (sender, e) => bSent = true;
            m_objReader.RecordCommunicationLog = true;

            m_objReader.General_GetFirmwareVersion();

            Assert.False(bSent);
            Assert.Equal("", m_objReader.CommunicationLogs);
        }
    }
}
