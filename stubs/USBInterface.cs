// Stand-in for the USB HID driver class: no registry serves that library and this machine has no HID device.
// The stand-in reader answers each written frame by sending it back, in 65-byte input reports.
using System;
using System.Collections;

namespace Lib_MP_Communication
{
    public class USBInterface
    {
        public static ArrayList usbBuffer = new ArrayList();

        private EventHandler m_evtUsbBuffer;
        private bool m_bReading = false;

        public USBInterface(string strVID, string strPID)
        {
        }

        public bool Connect()
        {
            return true;
        }

        public void Disconnect()
        {
            m_bReading = false;
            usbBuffer.Clear();
        }

        public void startRead()
        {
            m_bReading = true;
        }

        public void enableUsbBufferEvent(EventHandler evtHandler)
        {
            m_evtUsbBuffer += evtHandler;
        }

        public void disableUsbBufferEvent(EventHandler evtHandler)
        {
            m_evtUsbBuffer -= evtHandler;
        }

        public void disableUsbBufferEvent()
        {
            m_evtUsbBuffer = null;
        }

        public void write(byte[] byData)
        {
            if (!m_bReading) return;

            for (int i32Offset = 0; i32Offset < byData.Length; i32Offset += 64)
            {
                byte[] byReport = new byte[65];
                Array.Copy(byData, i32Offset, byReport, 1, Math.Min(64, byData.Length - i32Offset));
                usbBuffer.Add(byReport);

                if (m_evtUsbBuffer != null)
                    m_evtUsbBuffer(this, EventArgs.Empty);
            }
        }
    }
}
