/*
 * Drives a card reader over a serial port, a TCP socket or a USB HID link, and builds and decodes
 * the secure-messaging commands for a passport read. Each command method sets the category and
 * command bytes of the shared m_objFrame, gets a frame and passes it to m_vSendFrame. m_vSendFrame
 * keeps the frame in Package when bStopOutput is set; otherwise it sends it by TCP, USB or serial,
 * preferring them in that order. Replies arrive on receive handlers that replace m_byRxDatas,
 * prepend a log line and raise DataReceive. The EPassport_, SelectFile, ReadData and AnalyzeRead
 * methods send nothing; they share session keys and a counter that each step advances once.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Lib_MP_Communication
{
    /// <summary>
    /// Fields here are written both from the caller's thread and from the serial, USB and TCP
    /// receive handlers, without locks. Read RxData inside a DataReceive handler rather than at an
    /// arbitrary later moment, because the next reply replaces it.
    /// </summary>
    public class cls_MP_SDK
    {
        /// <summary>
        /// Receives the finished frame in place of the link when bStopOutput is true, so a caller
        /// can build a frame without sending it. Only the last frame built is kept.
        /// </summary>
        public byte[] Package;
        /// <summary>
        /// Its numeric value is the single data byte sent by General_SelectProtocol.
        /// </summary>
        public enum CommunicationProtocol
        {
            ISO14443A = 0x00,
            ISO14443B = 0x01,
            ISO15693 = 0x02,
            PicoTag_ISO14443B = 0x03,
            PicoTag_ISO15693 = 0x04,
            Felica = 0x05
        }

        /// <summary>
        /// Cast straight to a byte by General_AutoPolling and General_PollingState. Here and in
        /// RFPower, AutoExecute and InitializeBeep, Enable is 0 and Disable is 1, the reverse of
        /// Condition and LimitedCredit.
        /// </summary>
        public enum AutoPolling
        {
            Enable = 0x00,
            Disable = 0x01
        }

        /// <summary>
        /// Sent as-is as the only data byte of General_RFPower, so Enable goes out as 0.
        /// </summary>
        public enum RFPower
        {
            Enable = 0x00,
            Disable = 0x01
        }

        /// <summary>
        /// Sent as-is by General_AutoExecute; Enable is 0.
        /// </summary>
        public enum AutoExecute
        {
            Enable = 0x00,
            Disable = 0x01
        }

        /// <summary>
        /// Sent as-is by General_InitializeBeep; Enable is 0.
        /// </summary>
        public enum InitializeBeep
        {
            Enable = 0x00,
            Disable = 0x01
        }

        /// <summary>
        /// Sent as a raw byte by the Desfire_ authenticate, config, master-key and
        /// create-application commands and by ConfigForDT.
        /// </summary>
        public enum DesfireAuthType
        {
            DES = 0x00,
            DES3K = 0x01,
            AES = 0x02
        }

        /// <summary>
        /// Disable is 0 here, so each flag in Desfire_ChangeKeySettings and
        /// Desfire_CreateApplication goes out directly as 0 or 1.
        /// </summary>
        public enum Condition
        {
            Disable = 0x00,
            Enable = 0x01
        }

        /// <summary>
        /// Only used when General_OutputInterface is given parameter bytes; with null parameters
        /// that method sends 0 whatever interface is named.
        /// </summary>
        public enum OutputInterface
        {
            RS232 = 0x00,
            Wiegand = 0x01
        }

        /// <summary>
        /// Sent as the one data byte of P2P_SetMode.
        /// </summary>
        public enum P2P_Mode
        {
            Initiator = 0x00,
            Target = 0x01
        }

        /// <summary>
        /// Written as the last byte of the Desfire_CreateValueFile payload, where 1 enables.
        /// </summary>
        public enum LimitedCredit
        {
            Disable = 0x00,
            Enable = 0x01
        }

        /// <summary>
        /// Callers map this enum to 0 or 1 with an explicit if rather than a cast; the resulting
        /// bytes equal these values either way.
        /// </summary>
        public enum MiafreKeyType
        {
            KeyA = 0x00,
            KeyB = 0x01
        }

        /// <summary>
        /// The two LED methods map this enum to opposite bytes: General_LED_Init sends 1 for
        /// TrunOn, while General_LED_Control sends 0 for TrunOn.
        /// </summary>
        public enum LED_State
        {
            TrunOn = 0x00,
            TurnOff = 0x01
        }

        /// <summary>
        /// Raised with null EventArgs once a reply is stored in m_byRxDatas. It can fire from the
        /// serial port's event thread, the USB buffer callback or the TCP background thread, or,
        /// for TCP replies, synchronously inside the send call.
        /// </summary>
        public event EventHandler DataReceive;
        public event EventHandler HIDReceiveError;
        /// <summary>
        /// Raised after a frame is written on the serial, TCP or HID path. It is not raised when
        /// bStopOutput holds the frame back, nor by the no-response HID send used for firmware
        /// update.
        /// </summary>
        public event EventHandler DataSent;

        /// <summary>
        /// Counts the HID events that arrived while a multi-report reply was still incomplete. Any
        /// positive value skips the unsolicited-data test on the next event. Completed multi-report
        /// replies, unsolicited frames and the error paths reset it to 0.
        /// </summary>
        private Int32 m_i32USBFrameTimes = 0;
        /// <summary>
        /// Reports only whether a USB interface object is held, not whether the device still
        /// answers. ConnectToDeviceByUSB clears the field on failure, and DisconnectToDeviceByUSB
        /// clears it on success.
        /// </summary>
        public bool bUSBStates
        {
            get { if (m_objUSB == null) return false; 
                else return true; }
        }

        public byte[] ISO15693UID = new byte[8];

        /// <summary>
        /// Checked before any link in m_vSendFrame. While it is true, every command only fills
        /// Package and nothing reaches the device.
        /// </summary>
        public bool bStopOutput = false;
        public Int32 PassportType = 0;

        /// <summary>
        /// Non-null only after a successful ConnectToDeviceByUSB. m_vSendFrame uses it ahead of the
        /// serial port but after TCP.
        /// </summary>
        private USBInterface m_objUSB;
        /// <summary>
        /// Set by either constructor and never replaced. When the port is closed, serial sends
        /// return without writing or raising anything.
        /// </summary>
        private SerialPort m_objPort;
        /// <summary>
        /// One frame builder shared by every command method. Each method sets byCMD_Category and
        /// byCMD and then calls GetFrame, so those three steps must run together with no other
        /// command in between.
        /// </summary>
        private cls_Frame m_objFrame = new cls_Frame();

        /// <summary>
        /// Non-null while a TCP session is up; m_vSendFrame checks it first of the three links.
        /// </summary>
        private TcpClient m_objTCP;
        /// <summary>
        /// Background loop that picks up bytes the device sends between requests; ConnectToDevice
        /// replaces it each time.
        /// </summary>
        private Thread m_thrTCPRecieve;

        /// <summary>
        /// Last reply, replaced whole by each receive path and never appended to. A serial send
        /// sets it to null first, so until the reply arrives a reader sees null rather than the
        /// previous reply.
        /// </summary>
        private byte[] m_byRxDatas;
        public byte[] RxData
        {
            get { return m_byRxDatas; }
        }

        public SerialPort UartObject
        {
            get { return m_objPort; }
        }

        /// <summary>
        /// Newest entries go at the front: every write puts the new line before the old text. The
        /// string grows for as long as logging runs, until the setter clears it.
        /// </summary>
        private string m_strCommunicationLogs = "";
        public string CommunicationLogs
        {
            get { return m_strCommunicationLogs; }
            // Any assigned value is ignored; an assignment clears the log and restarts frame
            // numbering at 0000.
            set
            {
                m_strCommunicationLogs = "";
                m_i32FrameInx = 0;
            }
        }

        /// <summary>
        /// Shared frame number for TX and RX lines. The send paths log without advancing it and the
        /// receive paths advance it after logging, so a request and its reply carry the same
        /// four-digit number.
        /// </summary>
        private int m_i32FrameInx = 0;
        /// <summary>
        /// Gates most log writes. The no-response HID send, the TCP background reader, the HID
        /// error lines and the HID unsolicited-data line write to the log even when it is false.
        /// </summary>
        private bool m_bEnableCommunicationLog = false;
        public bool RecordCommunicationLog
        {
            set { m_bEnableCommunicationLog = value; }
        }

        /// <summary>
        /// When set, serial bytes that do not form a complete 0xAE frame are typed as hex text
        /// through SendKeys in RS232_DataReceived.
        /// </summary>
        private bool m_bHIDMode = false;

        /// <summary>
        /// True while a TCP request is waiting for its reply. m_vRecieveThread idles while it is
        /// set, so that m_vRecieveTCP alone reads the reply; m_vRecieveTCP stops polling once it is
        /// cleared.
        /// </summary>
        private bool m_bTCPCommunication = false;

        /// <summary>
        /// Derived from the MRZ text by EPassport_Authenticate1. EPassport_Authenticate2 decrypts
        /// the card's answer with KEnc, so it only works after Authenticate1 on the same instance.
        /// </summary>
        private byte[] KEnc = new byte[16];
        private byte[] KMac = new byte[16];

        /// <summary>
        /// Filled by EPassport_Authenticate2. SelectFile and every AnalyzeRead method use it for
        /// triple-DES in CBC mode with a zero IV.
        /// </summary>
        private byte[] byKS_ENC = new byte[16]; //Session Encryption Key
        /// <summary>
        /// Used with CalculateMac by SelectFile and by the three ReadData command builders.
        /// </summary>
        private byte[] byKS_MAC = new byte[16]; //Session MAC Key
        private string m_strRNDICC;
        /// <summary>
        /// Hex form of the sequence counter: 16 digits after EPassport_Authenticate2 or
        /// IncreaseSSCWith1. It is placed in front of every block of data that gets MACed, and
        /// m_i64SSC holds the same value as a number.
        /// </summary>
        private string m_strSSC;
        private UInt64 m_i64SSC;
        /// <summary>
        /// Number of valid bytes in m_byReadData that AnalyzeRead2 and AnalyzeRead2_ForDG2 return.
        /// ReadData1 resets it to 0 and AnalyzeRead1 sets it from the file head. The DG2 path sets
        /// it to the package size or to the remainder.
        /// </summary>
        public int m_i32ReadDataSize = 0;
        /// <summary>
        /// Holds the decrypted bytes of the current read; its 256-byte length is the upper bound
        /// that every response-length check uses.
        /// </summary>
        private byte[] m_byReadData = new byte[256];
        /// <summary>
        /// Byte offset of the next DG2 chunk. It starts at 4 after AnalyzeRead1_ForDG2 and grows by
        /// ImagePackage with each IncreaseImageOffest.
        /// </summary>
        private int ImageOffset;
        /// <summary>
        /// Starts as the two-byte length taken from the first four decrypted bytes. It drops by
        /// ImagePackage after each AnalyzeRead2_ForDG2, so it turns negative once the last chunk is
        /// in.
        /// </summary>
        private int ImageTotalSize;
        /// <summary>
        /// Chunk size for DG2 reads. Only its low byte reaches the command built in ReadDataOffSet,
        /// and one decrypted chunk has to fit in the 256-byte m_byReadData.
        /// </summary>
        public int ImagePackage = 212;
        /// <summary>
        /// Input block for both GeneralKey overloads. GeneralKey(byte[]) overwrites bytes 7 to 9
        /// with an AID and leaves them changed for later calls.
        /// </summary>
        public byte[] m_byBD = { 0x04, 0x5D, 0x63, 0x32, 0xCD, 0x22, 0x80, 0x95, 0x29, 0x89, 0x19, 0x87, 0x30, 0x31, 0x31, 0x39 };
        private byte[] m_byEncKeyA = new byte[16];
        private byte[] m_byEncKeyB = new byte[16];
        /// <summary>
        /// m_byKeyA is m_byBD encrypted under m_byEncKeyA, and m_byKeyB is m_byKeyA encrypted under
        /// m_byEncKeyB; each GeneralKey call rewrites both.
        /// </summary>
        public byte[] m_byKeyA = new byte[16];
        public byte[] m_byKeyB = new byte[16];

        /// <summary>
        /// When set, log lines keep their prefix and frame number but show Data Lock in place of
        /// the hex bytes. The real data still reaches m_byRxDatas, and the TCP background reader's
        /// lines are not masked.
        /// </summary>
        private bool m_bLockMessage = false;
        private bool m_bSpeedMessage = false;

        [DllImport("User32.dll")]
        static extern Int32 SendMessage(IntPtr hWnd, Int32 msg, UInt32 wParam, UInt32 lParam);

        /// <summary>
        /// Used only by the HID-mode branch of RS232_DataReceived before SendKeys types the data.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Opens nothing. The port is created at 19200 baud, 8 data bits, no parity and one stop
        /// bit, and it must be opened through UartObject before m_vSendFrame will write to it.
        /// </summary>
        public cls_MP_SDK(string PortName)
        {
            m_objPort = new SerialPort(PortName, 19200, Parity.None, 8, StopBits.One);
            m_objPort.DataReceived += new SerialDataReceivedEventHandler(RS232_DataReceived);
        }

        /// <summary>
        /// Takes the caller's port as it is, including its baud rate and open state, and only
        /// attaches the receive handler.
        /// </summary>
        public cls_MP_SDK(SerialPort Port)
        {
            m_objPort = Port;
            m_objPort.DataReceived += new SerialDataReceivedEventHandler(RS232_DataReceived);
        }

        /// <summary>
        /// Detaching with a fresh delegate works because delegates compare by target and method.
        /// Calling StartUartReceiveEvent without a prior stop attaches the handler a second time,
        /// and it then runs twice per event.
        /// </summary>
        public void StopUartReceiveEvent() { m_objPort.DataReceived -= new SerialDataReceivedEventHandler(RS232_DataReceived); }
        public void StartUartReceiveEvent() { m_objPort.DataReceived += new SerialDataReceivedEventHandler(RS232_DataReceived); }

        /// <summary>
        /// Maps a reader status byte to a label in parentheses, ready to append to a message;
        /// unknown codes give (None). Codes such as 0xA0 mean something else in
        /// GetDesfireErrorName, so the caller picks the table by the command it sent.
        /// </summary>
        public string GetReaderErrorName(byte byErrorCode)
        {
            string strName = "";

            switch (byErrorCode)
            {
                case 0xA0: strName = "HALT error"; break;
                case 0xA1: strName = "MIFARE Authentication Error"; break;
                case 0xA2: strName = "MIFARE Access Error"; break;
                case 0xA3: strName = "MIFARE Response Error"; break;
                case 0xB0: strName = "ISO14443B Error"; break;
                case 0xCE: strName = "PayWave Error"; break;
                case 0xD0: strName = "ISO15693 Error"; break;
                case 0xDF: strName = "Desfire Error"; break;
                case 0xE0: strName = "No Response"; break;
                case 0xE1: strName = "Frame Error"; break;
                case 0xE2: strName = "Collision Error"; break;
                case 0xE3: strName = "Parity Error"; break;
                case 0xE4: strName = "CRC Error"; break;
                case 0xE5: strName = "Invalid Response"; break;
                default: strName = "None"; break;
            }

            return "(" + strName + ")";
        }

        /// <summary>
        /// Same shape as GetReaderErrorName, for the card status bytes of the Desfire_ commands.
        /// Both 0xBE and 0xC1 yield (BOUNDARY_ERROR).
        /// </summary>
        public string GetDesfireErrorName(byte byErrorCode)
        {
            string strName = "";

            switch (byErrorCode)
            {
                case 0x0C: strName = "NO_CHANGES"; break;
                case 0x0E: strName = "OUT_OF_EEPROM_ERROR"; break;
                case 0x1C: strName = "ILLEGAL_COMMAND_CODE"; break;
                case 0x1E: strName = "INTEGRITY_ERROR"; break;
                case 0x40: strName = "NO_SUCH_KEY"; break;
                case 0x7E: strName = "LENGTH_ERROR"; break;
                case 0x9D: strName = "PERMISSION_DENIED"; break;
                case 0x9E: strName = "PARAMETER_ERROR"; break;
                case 0xA0: strName = "APPLICATION_NOT_FOUND"; break;
                case 0xA1: strName = "APPL_INTEGRITY_ERROR"; break;
                case 0xAE: strName = "AUTHENTICATION_ERROR"; break;
                case 0xAF: strName = "ADDITIONAL_FRAME"; break;
                case 0xBE: strName = "BOUNDARY_ERROR"; break;
                case 0xC1: strName = "BOUNDARY_ERROR"; break;
                case 0xCA: strName = "COMMAND_ABORTED"; break;
                case 0xCD: strName = "PICC_DISABLED_ERROR"; break;
                case 0xCE: strName = "COUNT_ERROR"; break;
                case 0xDE: strName = "DUPLICATE_ERROR"; break;
                case 0xEE: strName = "EEPROM_ERROR"; break;
                case 0xF0: strName = "FILE_NOT_FOUND"; break;
                case 0xF1: strName = "FILE_INTEGRITY_ERROR"; break;
                default: strName = "None"; break;
            }

            return "(" + strName + ")";
        }

        /// <summary>
        /// Collects one reply from the serial port byte by byte and decides whether it is a framed
        /// response or free data. Reading ends at the first 50 ms gap, when the ReadByte timeout
        /// throws and the catch breaks. It also ends as soon as a frame starting with 0xAE reaches
        /// its declared length.
        /// </summary>
        private void RS232_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string strRecieve = "";

            ArrayList alData = new ArrayList();
            byte byRecieve;
            bool bCheckFrame = false;

            // Without a read timeout, ReadByte would block after the last byte. A 50 ms silence is
            // the only thing that ends an unframed reply.
            m_objPort.ReadTimeout = 50;

            while (true)
            {
                try
                {
                    byRecieve = (byte)m_objPort.ReadByte();
                    alData.Add(byRecieve);
                    strRecieve += byRecieve.ToString("X2") + " ";

                    // A frame is complete when its byte count equals the length byte at index 2
                    // plus 4. Example: AE 01 03 x y z w is 7 bytes, and 7 - 4 - 3 = 0 stops the
                    // loop. The count must exceed 3 first, so index 2 exists.
                    if (alData.Count > 3 && (byte)alData[0] == 0xAE)
                    {
                        if (alData.Count - 4 - Convert.ToInt32(alData[2]) == 0)
                        {
                            bCheckFrame = true;
                            break;
                        }
                    }
                }
                catch
                {
                    // Any read error, including the timeout, ends the reply; the bytes gathered so
                    // far are still delivered below.
                    break;
                }
            }
            // An event with no readable bytes gives no log line and no DataReceive, and
            // m_byRxDatas keeps its old value.
            if (strRecieve == "")
                return;

            Control.CheckForIllegalCrossThreadCalls = false;

            m_byRxDatas = new byte[alData.Count];
            for (int i = 0; i < alData.Count; i++)
            {
                m_byRxDatas[i] = (byte)alData[i];
            }

            // Only the logged text is masked; m_byRxDatas was filled from the real bytes just
            // above.
            if (m_bLockMessage) strRecieve = "Data Lock";
            // A complete 0xAE frame gets a numbered RX line. Anything else is logged as a UID or
            // data string pushed by the reader and, in HID mode, typed out.
            if (bCheckFrame)
            {
                if (m_bEnableCommunicationLog)
                {
                    m_strCommunicationLogs = "RX_" + m_i32FrameInx.ToString("0000") + "> " + strRecieve + Environment.NewLine + m_strCommunicationLogs;
                    m_i32FrameInx++;
                }
            }
            else
            {
                if (m_bEnableCommunicationLog)
                {
                    m_strCommunicationLogs = "RX_" + m_i32FrameInx.ToString("0000") + "(UID or Data)> " + strRecieve + Environment.NewLine + Environment.NewLine + m_strCommunicationLogs;
                    m_i32FrameInx++;
                }

                if (m_bHIDMode)
                {
                    Process hwdPWSentry = Process.GetProcessById(0);
                    if (hwdPWSentry != null)
                    {
                        IntPtr hWnd = hwdPWSentry.MainWindowHandle;
                        SetForegroundWindow(hWnd);
                        // Spaces are stripped before typing, e.g. 04 A1 B2 is typed as 04A1B2.
                        String Data = strRecieve.Replace(" ", "");
                        SendKeys.SendWait(Data);
                    }
                }
            }

            // A lone 0x00 byte is stored and logged, but it does not raise DataReceive.
            if (m_byRxDatas.Length == 1)
                if (m_byRxDatas[0] == 0x00)
                    return;

            if (DataReceive != null)
                DataReceive(this, null);
        }

        /// <summary>
        /// Single exit point for every framed command. bStopOutput wins over all links, then TCP,
        /// then USB HID, and only when neither of those is connected does the frame go to the
        /// serial port. The serial branch drops the frame silently when the port is closed. It
        /// shows any write exception in a message box instead of throwing, so callers never see a
        /// send failure.
        /// </summary>
        private void m_vSendFrame(byte[] byFrame)
        {
            string strTX = "";

            if (bStopOutput)
            {
                Package = byFrame;
                return;
            }

            if (m_objTCP != null)
            {
                m_vSendFrameTCP(byFrame);
                return;
            }

            if (m_objUSB != null)
            {
                m_vSendFrameHID(byFrame);
                return;
            }

            try
            {
                // A closed port returns before logging, so the log shows no TX line for a frame
                // that was never written.
                if (m_objPort.IsOpen == false)
                    return;

                for (int i = 0; i < byFrame.Length; i++)
                {
                    strTX += byFrame[i].ToString("X2") + " ";
                }

                if (m_bLockMessage) strTX = "Data Lock";

                // The TX line reuses the current frame number; the RX line of the reply advances
                // it.
                if (m_bEnableCommunicationLog)
                {
                    m_strCommunicationLogs = "TX_" + m_i32FrameInx.ToString("0000") + "> " + strTX + Environment.NewLine + Environment.NewLine + m_strCommunicationLogs;
                }

                // Cleared just before writing, so between this point and the reply RxData is null
                // rather than the previous reply.
                m_byRxDatas = null;
                m_objPort.Write(byFrame, 0, byFrame.Length);

                if (DataSent != null)
                    DataSent(this, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sends one frame and then waits for its reply on the caller's thread. The flag set first
        /// makes the background reader stand aside. m_vRecieveTCP then polls for about two seconds
        /// at most, so this call blocks that long when the device is silent, and DataReceive for
        /// the reply fires before it returns.
        /// </summary>
        private void m_vSendFrameTCP(byte[] byFrame)
        {
            byte[] sendBytes = new byte[byFrame.Length];
            string strTX = "";

            for (int i = 0; i < byFrame.Length; i++)
            {
                strTX += byFrame[i].ToString("X2") + " ";
                sendBytes[i] = byFrame[i];
            }

            if (m_bLockMessage) strTX = "Data Lock";

            if (m_bEnableCommunicationLog)
            {
                m_strCommunicationLogs = "TX_" + m_i32FrameInx.ToString("0000") + "> " + strTX + Environment.NewLine + Environment.NewLine + m_strCommunicationLogs;
            }

            m_bTCPCommunication = true;
            m_objTCP.Client.Send(sendBytes);

            if (DataSent != null)
                DataSent(this, null);

            // Returns after the first chunk has been read or after the poll limit is reached.
            m_vRecieveTCP();
            // m_vRecieveTCP never clears the flag itself, so this line is what lets the background
            // reader resume.
            m_bTCPCommunication = false;
        }

        /// <summary>
        /// Writes the frame to the USB device and returns at once. The reply comes later through
        /// m_vHIDRecieveEvent, which ConnectToDeviceByUSB subscribed.
        /// </summary>
        private void m_vSendFrameHID(byte[] byFrame)
        {
            byte[] sendBytes = new byte[byFrame.Length];
            string strTX = "";

            for (int i = 0; i < byFrame.Length; i++)
            {
                strTX += byFrame[i].ToString("X2") + " ";
                sendBytes[i] = byFrame[i];
            }

            if (m_bLockMessage) strTX = "Data Lock";

            if (m_bEnableCommunicationLog)
            {
                m_strCommunicationLogs = "TX_" + m_i32FrameInx.ToString("0000") + "> " + strTX + Environment.NewLine + Environment.NewLine + m_strCommunicationLogs;
            }

            m_objUSB.write(sendBytes);

            if (DataSent != null)
                DataSent(this, null);
        }

        /// <summary>
        /// Sends a frame for which no reply is expected: it unhooks the receive event, writes, and
        /// disconnects the device right after. The log line is written whatever
        /// RecordCommunicationLog says.
        /// </summary>
        private void m_vSendFrameHID_NoReponse(byte[] byFrame)
        {
            byte[] sendBytes = new byte[byFrame.Length];
            string strTX = "";

            for (int i = 0; i < byFrame.Length; i++)
            {
                strTX += byFrame[i].ToString("X2") + " ";
                sendBytes[i] = byFrame[i];
            }

            if (m_bLockMessage) strTX = "Data Lock";

            m_strCommunicationLogs = "TX_" + m_i32FrameInx.ToString("0000") + "> " + strTX + Environment.NewLine + Environment.NewLine + m_strCommunicationLogs;
            // Unhooking before the write means nothing the device sends in answer is parsed as a
            // reply.
            m_objUSB.disableUsbBufferEvent(new EventHandler(m_vHIDRecieveEvent));
            m_objUSB.write(sendBytes);
            m_objUSB.Disconnect();
        }

        public bool LockMessage
        {
            set { m_bLockMessage = value; }
        }

        public bool SpeedMessage
        {
            set { m_bSpeedMessage = value; }
        }

        public bool HIDMode
        {
            set { m_bHIDMode = value; }
        }

        /// <summary>
        /// Derives two keys in sequence. m_byBD is AES-encrypted under m_byEncKeyA into m_byKeyA,
        /// and that result is encrypted under m_byEncKeyB into m_byKeyB, so m_byKeyB depends on
        /// both keys. With a zero IV and one 16-byte block, the default CBC mode gives the same
        /// output as ECB.
        /// </summary>
        public void GeneralKey()
        {
            byte[] IV = new byte[16];

            AesManaged aes = new AesManaged();

            for (int i = 0; i < 16; i++)
                IV[i] = 0x00;

            aes.CreateEncryptor(m_byEncKeyA, IV).TransformBlock(m_byBD, 0, 16, m_byKeyA, 0);

            for (int i = 0; i < 16; i++)
                IV[i] = 0x00;

            aes.CreateEncryptor(m_byEncKeyB, IV).TransformBlock(m_byKeyA, 0, 16, m_byKeyB, 0);
        }

        /// <summary>
        /// Same derivation after the AID is patched into m_byBD[7..9]. The patch stays in the
        /// field, so a later GeneralKey() reuses this AID. An AID that is not exactly 3 bytes
        /// leaves every key unchanged.
        /// </summary>
        public void GeneralKey(byte[] AID)
        {
            if (AID.Length != 3) return;
            for (int i = 0; i < 3; i++)
                m_byBD[7 + i] = AID[i];

            byte[] IV = new byte[16];

            AesManaged aes = new AesManaged();

            for (int i = 0; i < 16; i++)
                IV[i] = 0x00;

            aes.CreateEncryptor(m_byEncKeyA, IV).TransformBlock(m_byBD, 0, 16, m_byKeyA, 0);

            for (int i = 0; i < 16; i++)
                IV[i] = 0x00;

            aes.CreateEncryptor(m_byEncKeyB, IV).TransformBlock(m_byKeyA, 0, 16, m_byKeyB, 0);
        }

        /// <summary>
        /// Releases nothing itself and closes no link; Disconnect and DisconnectToDeviceByUSB are
        /// what close them.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Replaces any TCP session with a new one. The connect attempt waits at most one second.
        /// On timeout or any exception, the client is closed, m_objTCP is left null and false is
        /// returned. On success, the frame counter restarts and a new background reader starts.
        /// </summary>
        public bool ConnectToDevice(string strIP, int i32Port)
        {
            bool bStatus = true;
            // The old client is closed before the attempt. A failed reconnect therefore leaves no
            // TCP link, and m_vSendFrame falls back to USB or serial.
            if (m_objTCP != null) m_objTCP.Close();
            m_objTCP = new TcpClient();

            try
            {
                // The previous reader is stopped only if it reports Running; its reference is
                // dropped either way.
                if (m_thrTCPRecieve != null)
                {
                    if (m_thrTCPRecieve.ThreadState == System.Threading.ThreadState.Running)
                        m_thrTCPRecieve.Abort();
                    m_thrTCPRecieve = null;
                }

                IAsyncResult result = m_objTCP.BeginConnect(strIP, i32Port, null, null);

                // Caps the connect at one second. EndConnect below rethrows any connect error,
                // which lands in the catch.
                bool success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1d));
                if (!success)
                {
                    m_objTCP.Close();
                    m_objTCP = null;
                    return false;
                }
                m_objTCP.EndConnect(result);
                // Numbering restarts with each new session.
                m_i32FrameInx = 0;

                m_thrTCPRecieve = new Thread(m_vRecieveThread);
                m_thrTCPRecieve.Start();
            }
            catch
            {
                m_objTCP.Close();
                m_objTCP = null;
                return false;
            }
            return bStatus;
        }

        /// <summary>
        /// Opens the USB device by its vendor and product ID strings, disconnecting any previous
        /// one first. Only after a successful Connect is the buffer event hooked and reading
        /// started. On failure m_objUSB is cleared and false is returned.
        /// </summary>
        public bool ConnectToDeviceByUSB()
        {
            if (m_objUSB != null)
            {
                m_objUSB.Disconnect();
            }
            m_objUSB = new USBInterface("vid_1667", "pid_0026");
            if (m_objUSB == null) return false;

            bool bConnect = m_objUSB.Connect();
            if (bConnect == false)
            {
                m_objUSB = null;
                return bConnect;
            }
            else
            {
                // The event is hooked before startRead, so no report that arrives after reading
                // begins is missed by the handler.
                m_objUSB.enableUsbBufferEvent(new EventHandler(m_vHIDRecieveEvent));
                m_objUSB.startRead();
                return bConnect;
            }
        }

        /// <summary>
        /// Unhooks the buffer event before disconnecting. Any exception, including the one raised
        /// when no device is held, goes to the debug output, and the method returns true in every
        /// case.
        /// </summary>
        public bool DisconnectToDeviceByUSB()
        {
            try
            {
                m_objUSB.disableUsbBufferEvent();
                m_objUSB.Disconnect();
                m_objUSB = null;
            }
            catch (Exception e)
            {
                Debug.Print(e.Message);
            }
            return true;
        }

        /// <summary>
        /// Rebuilds one reply from USBInterface.usbBuffer, a list of 65-byte reports filled by the
        /// USB reader. Byte 0 of each report is skipped, so report byte j becomes reply byte j-1.
        /// Report byte 3, reply index 2, is the length byte, and a reply is RawData[3] + 4 bytes
        /// long, as on the serial link. Replies longer than one report span up to five reports, and
        /// the handler waits for later events until enough are queued.
        /// </summary>
        private void m_vHIDRecieveEvent(object sender, EventArgs e)
        {
            Control.CheckForIllegalCrossThreadCalls = false;
            byte[] frame;
            // Reports are read from the front of the list and removed only once a whole reply is
            // built, so an early return leaves them queued for the next event.
            if (USBInterface.usbBuffer.Count == 0) return;

            byte[] RawData = ((byte[])USBInterface.usbBuffer[0]);
            int i32RxIndex = 0;
            string strRecieve = "";

            if (RawData == null) return;

            // An empty report is taken as a failed transfer. The queue is flushed, and DataReceive
            // still fires so a waiting caller wakes up, but m_byRxDatas keeps its previous
            // contents.
            if (RawData.Length <= 0)
            {
                USBInterface.usbBuffer.Clear();
                m_strCommunicationLogs = "RX_" + m_i32FrameInx.ToString("0000") + "> Recieve Error Try Again XX" + Environment.NewLine + Environment.NewLine + m_strCommunicationLogs;
                m_i32FrameInx++;
                if (DataReceive != null)
                    DataReceive(this, null);
                m_i32USBFrameTimes = 0;
                return;
            }

            // A report whose length is not a whole multiple of 65 is ignored and left in the
            // queue.
            int i32Len = RawData.Length % 65;

            if (i32Len != 0) return;

            // Example: a length byte of 0x0A gives a 14-byte reply.
            m_byRxDatas = new byte[RawData[3] + 4];

            // A zero length byte means the report carries no reply. The queue is flushed and an
            // error line logged, without DataReceive.
            if (m_byRxDatas.Length == 4)
            {
                USBInterface.usbBuffer.Clear();
                m_strCommunicationLogs = "RX_" + m_i32FrameInx.ToString("0000") + "> Recieve Error Try Again" + Environment.NewLine + Environment.NewLine + m_strCommunicationLogs;
                m_i32FrameInx++;
                m_i32USBFrameTimes = 0;
                return;
            }
            else
            {
                // When no multi-report reply is pending and report bytes 4 and 5 are 0x00 and
                // 0xF0, the report is treated as data pushed by the reader. The payload starting
                // at report byte 6, RawData[3] - 2 bytes long, becomes m_byRxDatas. Example:
                // RawData[3] = 7 yields the 5 bytes RawData[6] to RawData[10].
                if ((m_i32USBFrameTimes <= 0) && (RawData[4] == 0) && (RawData[5] == 0xF0))
                {
                    string strMessage = "";
                    i32RxIndex = 0;

                    m_byRxDatas = new byte[RawData[3] - 2];

                    for (int j = 0; j < RawData[3] - 2; j++)
                    {
                        strMessage += RawData[j + 6].ToString("X2") + " ";
                        m_byRxDatas[i32RxIndex] = RawData[j + 6];
                        i32RxIndex++;
                    }
                    if (m_bLockMessage) strMessage = "Data Lock";

                    m_strCommunicationLogs = "RX_" + m_i32FrameInx.ToString("0000") + "(UID or Data)> " + strMessage + Environment.NewLine + Environment.NewLine + m_strCommunicationLogs;
                    m_i32FrameInx++;

                    USBInterface.usbBuffer.RemoveAt(0);

                    if (DataReceive != null)
                        DataReceive(this, null);
                    m_i32USBFrameTimes = 0;
                    return;
                }

                // Above 60, the reply (length + 4) exceeds the 64 data bytes one report holds.
                // Enough reports are queued once count * 64 - 4 is at least the length byte. With
                // 0x64 (100), two reports suffice since 124 >= 100, and the reply takes 64 bytes
                // from the first and 40 from the second.
                if (RawData[3] > 60)
                {
                    if (RawData[3] > USBInterface.usbBuffer.Count * 64 - 4)
                    {
                        // Not all reports have arrived yet. The counter records the wait, and the
                        // next buffer event starts again from the same first report.
                        m_i32USBFrameTimes++;
                        return;
                    }

                    strRecieve = "";
                    i32RxIndex = 0;
                    // The first report always gives all 64 of its data bytes here, because the
                    // reply is at least 65 bytes long.
                    for (int j = 1; j < 65; j++)
                    {
                        strRecieve += RawData[j].ToString("X2") + " ";
                        m_byRxDatas[i32RxIndex] = RawData[j];
                        i32RxIndex++;
                    }
                    // Each further block copies from the next report until the reply is full. It
                    // then removes the reports used, highest index first, so the lower indexes
                    // stay valid while removing.
                    if (USBInterface.usbBuffer.Count > 1)
                    {
                        frame = ((byte[])USBInterface.usbBuffer[1]);
                        for (int j = 1; j < 65; j++)
                        {
                            strRecieve += frame[j].ToString("X2") + " ";
                            m_byRxDatas[i32RxIndex] = frame[j];
                            i32RxIndex++;
                            if (i32RxIndex == RawData[3] + 4)
                            {
                                if (m_bLockMessage) strRecieve = "Data Lock";
                                if (m_bEnableCommunicationLog) m_strCommunicationLogs = "RX_" + m_i32FrameInx.ToString("0000") + "> " + strRecieve + Environment.NewLine + m_strCommunicationLogs;
                                m_i32FrameInx++;

                                USBInterface.usbBuffer.RemoveAt(1);
                                USBInterface.usbBuffer.RemoveAt(0);

                                if (DataReceive != null)
                                    DataReceive(this, null);
                                m_i32USBFrameTimes = 0;
                                return;
                            }
                        }
                    }
                    // A third report is needed once the reply exceeds 128 bytes, i.e. a length
                    // byte above 124.
                    if (USBInterface.usbBuffer.Count > 2)
                    {
                        frame = ((byte[])USBInterface.usbBuffer[2]);
                        for (int j = 1; j < 65; j++)
                        {
                            strRecieve += frame[j].ToString("X2") + " ";
                            m_byRxDatas[i32RxIndex] = frame[j];
                            i32RxIndex++;
                            if (i32RxIndex == RawData[3] + 4)
                            {
                                if (m_bLockMessage) strRecieve = "Data Lock";
                                if (m_bEnableCommunicationLog) m_strCommunicationLogs = "RX_" + m_i32FrameInx.ToString("0000") + "> " + strRecieve + Environment.NewLine + m_strCommunicationLogs;
                                m_i32FrameInx++;

                                USBInterface.usbBuffer.RemoveAt(2);
                                USBInterface.usbBuffer.RemoveAt(1);
                                USBInterface.usbBuffer.RemoveAt(0);

                                if (DataReceive != null)
                                    DataReceive(this, null);
                                m_i32USBFrameTimes = 0;
                                return;
                            }
                        }
                    }
                    // A fourth report is needed for replies over 192 bytes, i.e. a length byte
                    // above 188.
                    if (USBInterface.usbBuffer.Count > 3)
                    {
                        frame = ((byte[])USBInterface.usbBuffer[3]);
                        for (int j = 1; j < 65; j++)
                        {
                            strRecieve += frame[j].ToString("X2") + " ";
                            m_byRxDatas[i32RxIndex] = frame[j];
                            i32RxIndex++;
                            if (i32RxIndex == RawData[3] + 4)
                            {
                                if (m_bLockMessage) strRecieve = "Data Lock";
                                if (m_bEnableCommunicationLog) m_strCommunicationLogs = "RX_" + m_i32FrameInx.ToString("0000") + "> " + strRecieve + Environment.NewLine + m_strCommunicationLogs;
                                m_i32FrameInx++;

                                USBInterface.usbBuffer.RemoveAt(3);
                                USBInterface.usbBuffer.RemoveAt(2);
                                USBInterface.usbBuffer.RemoveAt(1);
                                USBInterface.usbBuffer.RemoveAt(0);

                                if (DataReceive != null)
                                    DataReceive(this, null);
                                m_i32USBFrameTimes = 0;
                                return;
                            }
                        }
                    }
                    // A fifth report is needed only above 256 bytes. The largest length byte, 255,
                    // gives 259 bytes, so five reports cover every possible reply.
                    if (USBInterface.usbBuffer.Count > 4)
                    {
                        frame = ((byte[])USBInterface.usbBuffer[4]);
                        for (int j = 1; j < 65; j++)
                        {
                            strRecieve += frame[j].ToString("X2") + " ";
                            m_byRxDatas[i32RxIndex] = frame[j];
                            i32RxIndex++;
                            if (i32RxIndex == RawData[3] + 4)
                            {
                                if (m_bLockMessage) strRecieve = "Data Lock";
                                if (m_bEnableCommunicationLog) m_strCommunicationLogs = "RX_" + m_i32FrameInx.ToString("0000") + "> " + strRecieve + Environment.NewLine + m_strCommunicationLogs;
                                m_i32FrameInx++;

                                USBInterface.usbBuffer.RemoveAt(4);
                                USBInterface.usbBuffer.RemoveAt(3);
                                USBInterface.usbBuffer.RemoveAt(2);
                                USBInterface.usbBuffer.RemoveAt(1);
                                USBInterface.usbBuffer.RemoveAt(0);

                                if (DataReceive != null)
                                    DataReceive(this, null);
                                m_i32USBFrameTimes = 0;
                                return;
                            }
                        }
                    }
                }

                // Single-report reply: copies report bytes 1 to RawData[3] + 4 into reply bytes 0
                // onward and drops that one report. Example: a length byte of 0x03 copies report
                // bytes 1 to 7 into a 7-byte reply.
                for (int j = 1; j < RawData[3] + 4 + 1; j++)
                {
                    strRecieve += RawData[j].ToString("X2") + " ";
                    m_byRxDatas[j - 1] = RawData[j];
                }

                if (m_bLockMessage) strRecieve = "Data Lock";
                if (m_bEnableCommunicationLog) m_strCommunicationLogs = "RX_" + m_i32FrameInx.ToString("0000") + "> " + strRecieve + Environment.NewLine + m_strCommunicationLogs;
                m_i32FrameInx++;

                USBInterface.usbBuffer.RemoveAt(0);

                if (DataReceive != null)
                    DataReceive(this, null);
            }
        }

        /// <summary>
        /// Closes only the TCP session and its reader thread; the serial port and the USB device
        /// are left as they are. Errors are swallowed, and with no session the method just returns.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (m_thrTCPRecieve != null)
                {
                    if (m_thrTCPRecieve.ThreadState == System.Threading.ThreadState.Running)
                        m_thrTCPRecieve.Abort();
                    m_thrTCPRecieve = null;
                }

                if (m_objTCP == null) return;
                m_objTCP.Close();
                m_objTCP = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends the command with category 0x00 and code 0xFF over USB without waiting for a reply;
        /// the device is disconnected right after the write. It always takes the HID path, so
        /// without a USB connection the exception is swallowed and nothing is sent.
        /// </summary>
        public void UpdateFirmware()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0xFF;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrameHID_NoReponse(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Runs for the life of the TCP session and delivers bytes the device sends between
        /// requests. It reads whatever is available, up to 512 bytes at a time, replaces
        /// m_byRxDatas and raises DataReceive. The loop has no exit of its own; Disconnect or a new
        /// ConnectToDevice stops it, and read errors are swallowed.
        /// </summary>
        private void m_vRecieveThread()
        {
            Control.CheckForIllegalCrossThreadCalls = false;

            Int32 Size;
            byte[] RxDatas = new byte[512];
            while (true)
            {
                // Stands aside while m_vSendFrameTCP waits, so a reply is read there and not here.
                if (m_bTCPCommunication) continue;

                try
                {
                    if (m_objTCP.Available > 0)
                    {
                        // Each read is capped at the 512-byte buffer; a longer burst arrives as
                        // several DataReceive events.
                        Size = Math.Min(m_objTCP.Available, RxDatas.Length);
                        m_objTCP.Client.ReceiveTimeout = 10;
                        m_objTCP.GetStream().Read(RxDatas, 0, Size);

                        ArrayList alData = new ArrayList();
                        string strRecieve = "";

                        for (int i = 0; i < Size; i++)
                        {
                            alData.Add(RxDatas[i]);
                            strRecieve += RxDatas[i].ToString("X2") + " ";
                        }

                        m_byRxDatas = new byte[alData.Count];
                        for (int i = 0; i < alData.Count; i++)
                        {
                            m_byRxDatas[i] = (byte)alData[i];
                        }

                        // Unsolicited data gets an unnumbered line that ignores
                        // RecordCommunicationLog and LockMessage. If a request started between the
                        // check above and here, the bytes are logged as its reply and the flag is
                        // cleared, which makes m_vRecieveTCP return without reading.
                        if (!m_bTCPCommunication)
                        {
                            m_strCommunicationLogs = "RX_UID or Data> " + strRecieve + Environment.NewLine + Environment.NewLine + m_strCommunicationLogs;
                        }
                        else
                        {
                            m_strCommunicationLogs = "RX_" + m_i32FrameInx.ToString("0000") + "> " + strRecieve + Environment.NewLine + m_strCommunicationLogs;
                            m_i32FrameInx++;
                            m_bTCPCommunication = false;
                        }

                        if (DataReceive != null)
                            DataReceive(this, null);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Polls for the reply to the frame just sent, on the sender's thread. Each pass checks the
        /// flag, reads once if bytes are waiting and returns after delivering them; otherwise it
        /// sleeps 20 ms. After 100 empty passes, about two seconds, it returns without raising
        /// DataReceive.
        /// </summary>
        private void m_vRecieveTCP()
        {
            Control.CheckForIllegalCrossThreadCalls = false;

            Int32 Size;
            byte[] RxDatas = new byte[512];

            int i32Counter = 0;

            while (true)
            {
                // Leaves at once if the background reader has already taken the reply and cleared
                // the flag.
                if (!m_bTCPCommunication) return;

                try
                {
                    if (m_objTCP.Available > 0)
                    {
                        Size = Math.Min(m_objTCP.Available, RxDatas.Length);
                        m_objTCP.Client.ReceiveTimeout = 10;
                        m_objTCP.GetStream().Read(RxDatas, 0, Size);

                        ArrayList alData = new ArrayList();
                        string strRecieve = "";

                        for (int i = 0; i < Size; i++)
                        {
                            alData.Add(RxDatas[i]);
                            strRecieve += RxDatas[i].ToString("X2") + " ";
                        }

                        m_byRxDatas = new byte[alData.Count];
                        for (int i = 0; i < alData.Count; i++)
                        {
                            m_byRxDatas[i] = (byte)alData[i];
                        }

                        if (m_bLockMessage) strRecieve = "Data Lock";

                        if (m_bEnableCommunicationLog)
                        {
                            m_strCommunicationLogs = "RX_" + m_i32FrameInx.ToString("0000") + "> " + strRecieve + Environment.NewLine + m_strCommunicationLogs;
                        }
                        // Here the frame number advances even when logging is off, unlike on the
                        // serial path.
                        m_i32FrameInx++;

                        if (DataReceive != null)
                            DataReceive(this, null);

                        // Only the bytes present at the first successful read count as the reply.
                        // Anything later is left for the background reader, which logs it as
                        // unsolicited.
                        return;
                    }

                    // On this path the counter only grows while no bytes are waiting, so a slow
                    // device gets the full wait.
                    i32Counter++;
                    if (i32Counter > 100)
                    {
                        return;
                    }
                }
                catch
                {
                    return;
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Builds a 16-byte block: UID bytes 0 to 6 in positions 0 to 6, AID bytes in positions 7
        /// to 9, and the table's own last six bytes. The block is then AES-ECB encrypted with one
        /// of two local key arrays, chosen by whether the AID is 00 00 00. UID needs at least 7
        /// bytes and AID at least 3.
        /// </summary>
        public byte[] DT_CalculateKey(byte[] UID, byte[] AID)
        {
            byte[] byTarget = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0xAA, 0xBB, 0xCC, 0x19, 0x87, 0x30, 0x31, 0x31, 0x39 };
            byte[] byGeneralKey = new byte[16];
            byte[] byAnotherKey = new byte[16];
            byte[] byIV = new byte[16];
            byte[] byCipheredBlock = new byte[16];
            for (int i = 0; i < 7; i++)
                byTarget[i] = UID[i];
            for (int i = 0; i < 3; i++)
                byTarget[i + 7] = AID[i];

            AesManaged aes = new AesManaged();

            for (int i = 0; i < 16; i++)
                byIV[i] = 0x00;

            // In ECB mode the IV prepared above plays no part in the result.
            aes.Mode = CipherMode.ECB;

            if ((AID[0] == 0x00) && (AID[1] == 0x00) && (AID[2] == 0x00))
                aes.CreateEncryptor(byGeneralKey, byIV).TransformBlock(byTarget, 0, 16, byCipheredBlock, 0);
            else
                aes.CreateEncryptor(byAnotherKey, byIV).TransformBlock(byTarget, 0, 16, byCipheredBlock, 0);

            return byCipheredBlock;
        }

        /// <summary>
        /// Diversifies Key per card. The UID repeated as bytes 0 to 6, 0 to 6 and 0 to 1 is XORed
        /// with a block that interleaves the AID with UID bytes 0 to 3. The result is AES-ECB
        /// encrypted under Key, which must be 16, 24 or 32 bytes.
        /// </summary>
        public byte[] DT_CalculateKey(byte[] UID, byte[] AID, byte[] Key)
        {
            byte[] byTarget = { UID[0], UID[1], UID[2], UID[3], UID[4], UID[5], UID[6],
                                UID[0],UID[1],UID[2],UID[3],UID[4],UID[5],UID[6],
                                UID[0],UID[1]};
            byte[] byAID = { AID[0], AID[1], AID[2], UID[0],
                             AID[0], AID[1], AID[2], UID[1],
                             AID[0], AID[1], AID[2], UID[2],
                             AID[0], AID[1], AID[2], UID[3]
                           };
            byte[] byIV = new byte[16];
            byte[] byCipheredBlock = new byte[16];

            for (int i = 0; i < 16; i++)
            {
                // Example: position 3 becomes UID[3] ^ UID[0] and position 7 becomes UID[0] ^
                // UID[1].
                byTarget[i] = (byte)(byTarget[i] ^ byAID[i]);
            }

            AesManaged aes = new AesManaged();

            for (int i = 0; i < 16; i++)
                byIV[i] = 0x00;

            aes.Mode = CipherMode.ECB;
            aes.CreateEncryptor(Key, byIV).TransformBlock(byTarget, 0, 16, byCipheredBlock, 0);

            return byCipheredBlock;
        }

        /// <summary>
        /// The key bytes travel as frame data unchanged and unchecked. Like most commands below,
        /// errors from GetFrame or m_vSendFrame are swallowed, so a failure shows only as a missing
        /// reply.
        /// </summary>
        public void General_RememberKey(byte[] Key)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0xFD;
                byte[] byFrame = m_objFrame.GetFrame(Key);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// The caller supplies the complete payload; nothing is added or checked here.
        /// </summary>
        public void General_Config_Preamble(byte[] LenWithData)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x0E;
                byte[] byFrame = m_objFrame.GetFrame(LenWithData);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same pass-through as General_Config_Preamble, with command 0x0F.
        /// </summary>
        public void General_Config_Postamble(byte[] LenWithData)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x0F;
                byte[] byFrame = m_objFrame.GetFrame(LenWithData);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Only the low byte of the argument is sent, so 256 would go out as 0.
        /// </summary>
        public void General_Config_DataType(Int32 i32DataType)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = (byte)i32DataType;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x10;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Command 17 is 0x11, between the data-type command (0x10) and the data-size command (18,
        /// i.e. 0x12).
        /// </summary>
        public void General_Config_DataInvert(Int32 i32DataType)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = (byte)i32DataType;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 17;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// One data byte, the low byte of the argument.
        /// </summary>
        public void General_Config_DataSize(Int32 i32DataType)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = (byte)i32DataType;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 18;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// The enum's numeric value is the only data byte.
        /// </summary>
        public void General_SelectProtocol(CommunicationProtocol Type)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = (byte)Type;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x00;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Two data bytes: the AutoPolling value, where 0 enables, and the low byte of PollingType.
        /// </summary>
        public void General_AutoPolling(AutoPolling Type, Int32 PollingType)
        {
            byte[] byFrame;
            byte[] data = new byte[2];

            data[0] = (byte)Type;
            data[1] = (byte)PollingType;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x02;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same two-byte layout as General_AutoPolling, under command 0x06.
        /// </summary>
        public void General_PollingState(AutoPolling State, Int32 PollingType)
        {
            byte[] byFrame;
            byte[] data = new byte[2];

            data[0] = (byte)State;
            data[1] = (byte)PollingType;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x06;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Sends exactly the first three bytes of ID. The copy runs before the try block, so a
        /// shorter array throws IndexOutOfRangeException to the caller rather than being swallowed.
        /// </summary>
        public void General_SetMachineID(byte[] ID)
        {
            byte[] byFrame;
            byte[] data = new byte[3];

            data[0] = ID[0];
            data[1] = ID[1];
            data[2] = ID[2];

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x08;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// No data; the ID comes back through DataReceive.
        /// </summary>
        public void General_GetMachineID()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x09;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Sends the rate as three bytes, most significant first. Example: 115200 is 0x01C200, sent
        /// as 01 C2 00; a rate above 0xFFFFFF loses its top byte.
        /// </summary>
        public void General_Baudrate(Int32 i32Baudrate)
        {
            byte[] byFrame;
            byte[] data = new byte[3];

            data[2] = (byte)i32Baudrate;
            i32Baudrate = i32Baudrate >> 8;

            data[1] = (byte)i32Baudrate;
            i32Baudrate = i32Baudrate >> 8;

            data[0] = (byte)i32Baudrate;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x15;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Wraps arbitrary bytes in a command 0xF0 frame without looking at them.
        /// </summary>
        public void General_DataTransfer(byte[] byData)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0xF0;
                byte[] byFrame = m_objFrame.GetFrame(byData);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Any nonzero Status is sent as 1.
        /// </summary>
        public void General_WeigandTest(int Status)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            if (Status == 0)
                data[0] = 0x00;
            else
                data[0] = 0x01;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0xF2;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Command is framed as data; it is not interpreted here.
        /// </summary>
        public void General_AutoExecuteData(byte[] Command)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x0D;
                byte[] byFrame = m_objFrame.GetFrame(Command);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void General_RFPower(RFPower Type)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = (byte)Type;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x0B;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void General_AutoExecute(AutoExecute Type)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = (byte)Type;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x0C;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void General_InitializeBeep(InitializeBeep Type)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = (byte)Type;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x07;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Sends the LED number's low byte, then 1 for TrunOn and 0 for anything else.
        /// </summary>
        public void General_LED_Init(UInt32 LED_No, LED_State State)
        {
            byte[] byFrame;
            byte[] data = new byte[2];

            data[0] = BitConverter.GetBytes(LED_No)[0];

            if (State == LED_State.TrunOn)
                data[1] = 0x01;
            else
                data[1] = 0x00;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x13;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Here TrunOn is sent as 0 and TurnOff as 1, the same values as the enum, the opposite of
        /// General_LED_Init.
        /// </summary>
        public void General_LED_Control(UInt32 LED_No, LED_State State)
        {
            byte[] byFrame;
            byte[] data = new byte[2];

            data[0] = BitConverter.GetBytes(LED_No)[0];

            if (State == LED_State.TrunOn)
                data[1] = 0x00;
            else
                data[1] = 0x01;

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x03;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// This overload uses command 0x04 with no data; the one below uses command 0x14 with a
        /// one-byte count.
        /// </summary>
        public void General_Buzzer_Control()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x04;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void General_Buzzer_Control(Int32 i32BeepTimes)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            // Only the low byte of the count is sent, so 300 (0x12C) becomes 0x2C, i.e. 44.
            data[0] = BitConverter.GetBytes(i32BeepTimes)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x14;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// No data. The device's answer, if any, arrives through DataReceive like any other reply.
        /// </summary>
        public void General_Reset()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x05;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Data is framed unchanged under command 0xFE.
        /// </summary>
        public void General_Test(byte[] Data)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0xFE;
                byte[] byFrame = m_objFrame.GetFrame(Data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void General_GetFirmwareVersion()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x00;
                m_objFrame.byCMD = 0x01;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// With null ParaData a single 0 byte is sent and Interface is ignored. Otherwise the
        /// payload is the Interface byte followed by ParaData; e.g. Wiegand with 1A 02 sends 01 1A
        /// 02.
        /// </summary>
        public void General_OutputInterface(OutputInterface Interface, byte[] ParaData)
        {
            byte[] byFrame;

            if (ParaData == null)
            {
                try
                {
                    m_objFrame.byCMD_Category = 0x00;
                    m_objFrame.byCMD = 0x0A;

                    byte[] data = new byte[1];
                    data[0] = 0x00;

                    byFrame = m_objFrame.GetFrame(data);
                    m_vSendFrame(byFrame);
                }
                catch { }
            }
            else
            {
                byte[] data = new byte[ParaData.Length + 1];
                data[0] = (byte)Interface;
                for (int i = 0; i < ParaData.Length; i++)
                {
                    data[i + 1] = ParaData[i];
                }

                try
                {
                    m_objFrame.byCMD_Category = 0x00;
                    m_objFrame.byCMD = 0x0A;
                    byFrame = m_objFrame.GetFrame(data);
                    m_vSendFrame(byFrame);
                }
                catch { }
            }
        }

        /// <summary>
        /// Commands in category 0x06 carry no payload for the ATR request.
        /// </summary>
        public void ISO7816_GetATR()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x06;
                m_objFrame.byCMD = 0x00;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }
        /// <summary>
        /// The command bytes go into a category 0x06 frame unchanged; the card's answer comes back
        /// through DataReceive.
        /// </summary>
        public void ISO7816_APDU(byte[] Command)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x06;
                m_objFrame.byCMD = 0x01;
                byte[] byFrame = m_objFrame.GetFrame(Command);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO14443A_MifarePlus_Test()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x1C;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Category 0x01 is shared by the ISO14443A_ and Topaz_ methods; they differ only in
        /// command code and data.
        /// </summary>
        public void ISO14443A_GetUID()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x00;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO14443A_RATS()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x01;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO14443A_Halt()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x13;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO14443A_P2P_Initiator(byte[] Command)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x12;
                byte[] byFrame = m_objFrame.GetFrame(Command);
                m_vSendFrame(byFrame);
            }
            catch { }
        }
        /// <summary>
        /// Unlike every other command, Command is sent raw without going through m_objFrame, so the
        /// caller has to supply a complete frame.
        /// </summary>
        public void ISO14443A_P2P_Target(byte[] Command)
        {
            try
            {
                m_vSendFrame(Command);
            }
            catch { }
        }

        /// <summary>
        /// The APDU bytes travel as frame data unchanged.
        /// </summary>
        public void ISO14443A_APDU(byte[] Command)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x02;
                byte[] byFrame = m_objFrame.GetFrame(Command);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO14443A_Deselect()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x03;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// The payload is 14 bytes: key type, six key bytes, second key type, six key bytes. A key
        /// shorter than six bytes makes the method return without sending, and only the first six
        /// bytes of longer keys are used.
        /// </summary>
        public void ISO14443A_Mifare_SetKey(MiafreKeyType KeyType, byte[] Key, MiafreKeyType KeyType2, byte[] Key2)
        {
            byte[] byFrame;
            byte[] data = new byte[14];

            if (KeyType == MiafreKeyType.KeyA)
                data[0] = 0x00;
            else
                data[0] = 0x01;

            if (KeyType2 == MiafreKeyType.KeyA)
                data[7] = 0x00;
            else
                data[7] = 0x01;

            if (Key.Length < 6)
                return;

            if (Key2.Length < 6)
                return;

            for (int i = 0; i < 6; i++)
            {
                data[i + 1] = Key[i];
                data[i + 8] = Key2[i];
            }

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x14;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Eight bytes: block number (low byte only), key type, six key bytes. Block 256 would
        /// address block 0.
        /// </summary>
        public void ISO14443A_Mifare_Read(UInt32 Block, MiafreKeyType KeyType, byte[] Key)
        {
            byte[] byFrame;
            byte[] data = new byte[8];

            data[0] = BitConverter.GetBytes(Block)[0];

            if (KeyType == MiafreKeyType.KeyA)
                data[1] = 0x00;
            else
                data[1] = 0x01;

            if (Key.Length < 6)
                return;

            for (int i = 0; i < 6; i++)
                data[i + 2] = Key[i];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x04;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Twelve bytes: the eight-byte read layout followed by Value, least significant byte
        /// first. Example: 1000 (0x3E8) is sent as E8 03 00 00, and -1 as FF FF FF FF because
        /// &gt;&gt; keeps the sign.
        /// </summary>
        public void ISO14443A_Mifare_Increase(UInt32 Block, MiafreKeyType KeyType, byte[] Key, Int32 Value)
        {
            byte[] byFrame;
            byte[] data = new byte[12];

            data[0] = BitConverter.GetBytes(Block)[0];

            if (KeyType == MiafreKeyType.KeyA)
                data[1] = 0x00;
            else
                data[1] = 0x01;

            if (Key.Length < 6)
                return;

            for (int i = 0; i < 6; i++)
                data[i + 2] = Key[i];

            data[8] = (byte)Value;
            Value = Value >> 8;
            data[9] = (byte)Value;
            Value = Value >> 8;
            data[10] = (byte)Value;
            Value = Value >> 8;
            data[11] = (byte)Value;

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x17;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same layout as ISO14443A_Mifare_Increase, with command 0x18.
        /// </summary>
        public void ISO14443A_Mifare_Decrease(UInt32 Block, MiafreKeyType KeyType, byte[] Key, Int32 Value)
        {
            byte[] byFrame;
            byte[] data = new byte[12];

            data[0] = BitConverter.GetBytes(Block)[0];

            if (KeyType == MiafreKeyType.KeyA)
                data[1] = 0x00;
            else
                data[1] = 0x01;

            if (Key.Length < 6)
                return;

            for (int i = 0; i < 6; i++)
                data[i + 2] = Key[i];

            data[8] = (byte)Value;
            Value = Value >> 8;
            data[9] = (byte)Value;
            Value = Value >> 8;
            data[10] = (byte)Value;
            Value = Value >> 8;
            data[11] = (byte)Value;

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x18;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same eight-byte layout as ISO14443A_Mifare_Read, with command 0x19.
        /// </summary>
        public void ISO14443A_Mifare_Restore(UInt32 Block, MiafreKeyType KeyType, byte[] Key)
        {
            byte[] byFrame;
            byte[] data = new byte[8];

            data[0] = BitConverter.GetBytes(Block)[0];

            if (KeyType == MiafreKeyType.KeyA)
                data[1] = 0x00;
            else
                data[1] = 0x01;

            if (Key.Length < 6)
                return;

            for (int i = 0; i < 6; i++)
                data[i + 2] = Key[i];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x19;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// 24 bytes: block, key type, six key bytes, then sixteen data bytes. A DataValue shorter
        /// than 16 bytes returns without sending; bytes past the sixteenth are ignored.
        /// </summary>
        public void ISO14443A_Mifare_Write(UInt32 Block, MiafreKeyType KeyType, byte[] Key, byte[] DataValue)
        {
            byte[] byFrame;
            byte[] data = new byte[24];

            data[0] = BitConverter.GetBytes(Block)[0];

            if (KeyType == MiafreKeyType.KeyA)
                data[1] = 0x00;
            else
                data[1] = 0x01;

            if (Key.Length < 6)
                return;

            if (DataValue.Length < 16)
                return;

            for (int i = 0; i < 6; i++)
                data[i + 2] = Key[i];

            for (int i = 0; i < 16; i++)
                data[i + 8] = DataValue[i];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x05;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Page number's low byte is the only data.
        /// </summary>
        public void ISO14443A_UltralightEV1_ReadPage(UInt32 Page)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(Page)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x0F;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Takes exactly four bytes from PageData. They are copied outside the try block, so a
        /// shorter array throws to the caller.
        /// </summary>
        public void ISO14443A_UltralightEV1_WritePage(UInt32 Page, byte[] PageData)
        {
            byte[] byFrame;
            byte[] data = new byte[5];

            data[0] = BitConverter.GetBytes(Page)[0];
            data[1] = PageData[0];
            data[2] = PageData[1];
            data[3] = PageData[2];
            data[4] = PageData[3];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x10;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Key is sent as frame data with no length check.
        /// </summary>
        public void ISO14443A_UltralightEV1_Authenticate(byte[] Key)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x11;
                byte[] byFrame = m_objFrame.GetFrame(Key);
                m_vSendFrame(byFrame);
            }
            catch { }
        }
        /// <summary>
        /// One byte: the page number's low byte.
        /// </summary>
        public void ISO14443A_NTag_ReadPage(UInt32 Page)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(Page)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x1A;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Page byte plus four data bytes, the same layout as the other page writes, under command
        /// 0x1B.
        /// </summary>
        public void ISO14443A_NTag_WritePage(UInt32 Page, byte[] PageData)
        {
            byte[] byFrame;
            byte[] data = new byte[5];

            data[0] = BitConverter.GetBytes(Page)[0];
            data[1] = PageData[0];
            data[2] = PageData[1];
            data[3] = PageData[2];
            data[4] = PageData[3];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x1B;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// One byte: the page number's low byte.
        /// </summary>
        public void ISO14443A_Ultralight_ReadPage(UInt32 Page)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(Page)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x06;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Page byte plus the first four bytes of PageData.
        /// </summary>
        public void ISO14443A_Ultralight_WritePage(UInt32 Page, byte[] PageData)
        {
            byte[] byFrame;
            byte[] data = new byte[5];

            data[0] = BitConverter.GetBytes(Page)[0];
            data[1] = PageData[0];
            data[2] = PageData[1];
            data[3] = PageData[2];
            data[4] = PageData[3];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x07;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Key travels unchanged as frame data.
        /// </summary>
        public void ISO14443A_UltralightC_Authenticate(byte[] Key)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x08;
                byte[] byFrame = m_objFrame.GetFrame(Key);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO14443A_UltralightC_ReadPage(UInt32 Page)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(Page)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x09;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Page byte plus the first four bytes of PageData.
        /// </summary>
        public void ISO14443A_UltralightC_WritePage(UInt32 Page, byte[] PageData)
        {
            byte[] byFrame;
            byte[] data = new byte[5];

            data[0] = BitConverter.GetBytes(Page)[0];
            data[1] = PageData[0];
            data[2] = PageData[1];
            data[3] = PageData[2];
            data[4] = PageData[3];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x0A;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Category 0x03 holds the ISO15693_ commands; this one sends no data.
        /// </summary>
        public void ISO15693_GetUID()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x03;
                m_objFrame.byCMD = 0x00;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO15693_StayQuiet()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x03;
                m_objFrame.byCMD = 0x08;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// One byte: the block number's low byte.
        /// </summary>
        public void ISO15693_GetBlockSecurityStatus(UInt32 Block)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(Block)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x03;
                m_objFrame.byCMD = 0x06;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO15693_LockBlock(UInt32 Block)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(Block)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x03;
                m_objFrame.byCMD = 0x05;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO15693_Read(UInt32 Block)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(Block)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x03;
                m_objFrame.byCMD = 0x01;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Two bytes: the low byte of the start block and of the block count.
        /// </summary>
        public void ISO15693_ReadMultiple(UInt32 StartBlock, UInt32 Blocks)
        {
            byte[] byFrame;
            byte[] data = new byte[2];

            data[0] = BitConverter.GetBytes(StartBlock)[0];
            data[1] = BitConverter.GetBytes(Blocks)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x03;
                m_objFrame.byCMD = 0x03;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Block byte followed by the first four bytes of DataValue; a shorter array throws before
        /// the try block.
        /// </summary>
        public void ISO15693_Write(UInt32 Block, byte[] DataValue)
        {
            byte[] byFrame;
            byte[] data = new byte[5];

            data[0] = BitConverter.GetBytes(Block)[0];

            for (int i = 0; i < 4; i++)
                data[i + 1] = DataValue[i];

            try
            {
                m_objFrame.byCMD_Category = 0x03;
                m_objFrame.byCMD = 0x02;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// The configuration byte is sent exactly as given.
        /// </summary>
        public void ISO15693_ST_WriteEH(byte byConfig)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = byConfig;

            try
            {
                m_objFrame.byCMD_Category = 0x03;
                m_objFrame.byCMD = 0x07;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// DataValue is framed unchanged; nothing is appended here.
        /// </summary>
        public void ISO15693_TransmitWithCRC(byte[] DataValue)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x03;
                m_objFrame.byCMD = 0x04;
                byte[] byFrame = m_objFrame.GetFrame(DataValue);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Category 0x04 holds the PicoTag_ commands.
        /// </summary>
        public void PicoTag_GetUID()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x04;
                m_objFrame.byCMD = 0x00;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void PicoTag_Halt()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x04;
                m_objFrame.byCMD = 0x03;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void PicoTag_Read(UInt32 Block)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(Block)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x04;
                m_objFrame.byCMD = 0x01;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Block byte plus eight data bytes; DataValue needs at least eight.
        /// </summary>
        public void PicoTag_Write(UInt32 Block, byte[] DataValue)
        {
            byte[] byFrame;
            byte[] data = new byte[9];

            data[0] = BitConverter.GetBytes(Block)[0];

            for (int i = 0; i < 8; i++)
                data[i + 1] = DataValue[i];

            try
            {
                m_objFrame.byCMD_Category = 0x04;
                m_objFrame.byCMD = 0x02;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Category 0x02 holds the ISO14443B_ commands.
        /// </summary>
        public void ISO14443B_GetUID()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x00;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO14443B_ATTRIB()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x01;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO14443B_APDU(byte[] Command)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x02;
                byte[] byFrame = m_objFrame.GetFrame(Command);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO14443B_Deselect()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x03;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Sends exactly four password bytes; any other length returns without sending.
        /// </summary>
        public void ISO14443B_JDL_Auth(byte[] Password)
        {
            byte[] byFrame;
            byte[] data = new byte[4];

            if (Password.Length != 4)
                return;

            MemCopy(data, Password, 4);

            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x08;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same four-byte check as ISO14443B_JDL_Auth, under command 0x0B.
        /// </summary>
        public void ISO14443B_JDL_Auth2(byte[] Password)
        {
            byte[] byFrame;
            byte[] data = new byte[4];

            if (Password.Length != 4)
                return;

            MemCopy(data, Password, 4);

            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x0B;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO14443B_Cepas_GetUID()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x04;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO14443B_Cepas_GetInfo()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x09;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Only the record number's low byte is sent.
        /// </summary>
        public void ISO14443B_Cepas_GetTransactionRecord(Int32 RecordNumber)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(RecordNumber)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x0A;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void ISO14443B_SRI_GetUID()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x05;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Here the one-byte payload is built inside the try block, unlike most other methods.
        /// </summary>
        public void ISO14443B_SRI_Read(UInt32 Block)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x06;

                byte[] data = new byte[1];
                data[0] = BitConverter.GetBytes(Block)[0];

                byte[] byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Block byte plus the first four bytes of DataValue.
        /// </summary>
        public void ISO14443B_SRI_Write(UInt32 Block, byte[] DataValue)
        {
            byte[] byFrame;

            byte[] data = new byte[5];
            data[0] = BitConverter.GetBytes(Block)[0];
            for (int i = 0; i < 4; i++)
                data[i + 1] = DataValue[i];

            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x07;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Packs 33 bytes: card type, block, key type, six key bytes (3 to 8), auth type, key
        /// number, three AID bytes (11 to 13), file, offset and size (14 to 16), then 16 key bytes
        /// (17 to 32). Every integer contributes only its low byte.
        /// </summary>
        public void ConfigForDT(Int32 CardType, Int32 Block, MiafreKeyType KeyType, byte[] MFKey, byte[] DFKey, DesfireAuthType Type, Int32 KeyNo, Int32 FileNo, Int32 Offset, Int32 DataSize, byte[] AID)
        {
            byte[] data = new byte[33];
            data[0] = BitConverter.GetBytes(CardType)[0];
            data[1] = BitConverter.GetBytes(Block)[0];

            if (KeyType == MiafreKeyType.KeyA)
                data[2] = 0x00;
            else
                data[2] = 0x01;

            for (int i = 0; i < 6; i++)
                data[3 + i] = MFKey[i];

            data[9] = (byte)Type;
            data[10] = BitConverter.GetBytes(KeyNo)[0];

            data[11] = AID[0];
            data[12] = AID[1];
            data[13] = AID[2];

            data[14] = BitConverter.GetBytes(FileNo)[0];
            data[15] = BitConverter.GetBytes(Offset)[0];
            data[16] = BitConverter.GetBytes(DataSize)[0];

            for (int i = 0; i < 16; i++)
                data[i + 17] = DFKey[i];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x20;
                byte[] byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Category 0x08 with no data; the two challenge commands differ only in command code.
        /// </summary>
        public void EPassport_ChallengeTypeA()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x08;
                m_objFrame.byCMD = 0x00;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void EPassport_ChallengeTypeB()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x08;
                m_objFrame.byCMD = 0x01;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void EPassport_GetMRZ()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x08;
                m_objFrame.byCMD = 0x02;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Decrypts the card's 32-byte authentication answer with KEnc and derives the session keys
        /// from it. The counter comes from two 4-byte slices of the plaintext. The key seed is the
        /// card's key half XOR a fixed reader half, and counters 1 and 2 turn it into the
        /// parity-adjusted byKS_ENC and byKS_MAC.
        /// </summary>
        public void EPassport_Authenticate2(byte[] byAuthResp_Data)
        {
            string strSSC = "";
            string strKICC = "0B4F80323EB3191CB04970CB4052790B";
            string strKIFD = "0B795240CB7049B01C19B33E32804F0B";

            byte[] byKICC = new byte[strKICC.Length / 2];
            byte[] byKIFD = new byte[strKIFD.Length / 2];

            byte[] byKSeed = new byte[strKIFD.Length / 2];

            byte[] D1 = new byte[20];
            byte[] D2 = new byte[20];

            byte[] byMiddle;

            byte result;
            int i32result;
            byte[] byAuthResp_Decrypt = new byte[32];
            byte[] byAuthResp_Plain = new byte[32];

            // Only the first 32 bytes of byAuthResp_Data are used; a shorter array throws here.
            for (int i = 0; i < 32; i++)
            {
                byAuthResp_Decrypt[i] = byAuthResp_Data[i];
            }

            // Triple-DES with the 16-byte KEnc, in CBC mode with a zero IV and no padding,
            // decrypts the 32 bytes as four 8-byte blocks.
            TripleDES tdes = TripleDES.Create();
            tdes.Key = KEnc;
            tdes.Mode = CipherMode.CBC;
            tdes.Padding = PaddingMode.None;
            tdes.IV = new byte[8];

            tdes.CreateDecryptor().TransformBlock(byAuthResp_Decrypt, 0, byAuthResp_Decrypt.Length, byAuthResp_Plain, 0);

            // Plaintext bytes 16 to 31 form the card's key half.
            strKICC = "";
            for (int i = 0; i < 16; i++)
            {
                strKICC += byAuthResp_Plain[i + 16].ToString("X2");
            }

            // The counter is plaintext bytes 4 to 7 followed by bytes 12 to 15, read as one
            // big-endian 64-bit number. Example: 01 02 03 04 and 05 06 07 08 give
            // 0x0102030405060708.
            strSSC = "";
            for (int i = 0; i < 4; i++)
            {
                strSSC += byAuthResp_Plain[i + 4].ToString("X2");
            }

            for (int i = 0; i < 4; i++)
            {
                strSSC += byAuthResp_Plain[i + 12].ToString("X2");
            }

            m_strSSC = strSSC;
            m_i64SSC = Convert.ToUInt64(m_strSSC, 16);

            // Both hex strings are parsed and XORed byte by byte. The fixed reader half is the
            // same string as K_IFD in EPassport_Authenticate1.
            for (int i = 0; i < strKICC.Length / 2; i++)
            {
                byKICC[i] = Convert.ToByte(strKICC.Substring(i * 2, 2), 16);
                byKIFD[i] = Convert.ToByte(strKIFD.Substring(i * 2, 2), 16);
                byKSeed[i] = byKICC[i];
                byKSeed[i] ^= byKIFD[i];
            }

            SHA1 sha1 = new SHA1CryptoServiceProvider();
            for (int i = 0; i < 20; i++)
                D1[i] = 0x00;
            // D1 is the seed followed by the 32-bit counter 00 00 00 01; MemCopy below fills only
            // bytes 0 to 15, so this counter survives.
            D1[19] = 0x01;

            MemCopy(D1, byKSeed, 0x10);

            byMiddle = sha1.ComputeHash(D1);

            // Forces odd parity on each of the first 16 hash bytes. Bits 1 to 7 are counted, and
            // bit 0 is set when that count is even and cleared when it is odd. Example: 0x02 has
            // one high bit above bit 0 and stays 0x02, while 0x06 has two and becomes 0x07.
            for (int i = 0; i < 16; i++)
            {
                result = byMiddle[i];
                result >>= 1;

                i32result = 0;
                for (int j = 0; j < 7; j++)
                {
                    if ((result & 1) == 1) i32result++;
                    result >>= 1;
                }

                if (i32result % 2 == 0)
                    byMiddle[i] |= 0x01;
                else
                    byMiddle[i] &= 0xFE;
            }

            // The first 16 parity-adjusted bytes become the session encryption key; the last 4
            // hash bytes are dropped.
            MemCopy(byKS_ENC, byMiddle, 16);

            for (int i = 0; i < 20; i++)
                D2[i] = 0x00;
            // Counter 2 yields the MAC key the same way.
            D2[19] = 0x02;

            MemCopy(D2, byKSeed, 16);

            byMiddle = sha1.ComputeHash(D2);

            for (int i = 0; i < 16; i++)
            {
                result = byMiddle[i];
                result >>= 1;

                i32result = 0;
                for (int j = 0; j < 7; j++)
                {
                    if ((result & 1) == 1) i32result++;
                    result >>= 1;
                }

                if (i32result % 2 == 0)
                    byMiddle[i] |= 0x01;
                else
                    byMiddle[i] &= 0xFE;
            }

            MemCopy(byKS_MAC, byMiddle, 16);
        }

        /// <summary>
        /// XORs the first eight bytes of dest into src in place; the first argument is the one
        /// changed.
        /// </summary>
        private void xor_block(byte[] src, byte[] dest)
        {
            for (int u8_cnt = 0; u8_cnt < 8; ++u8_cnt)
            {
                src[u8_cnt] ^= dest[u8_cnt];
            }
        }

        /// <summary>
        /// Computes an 8-byte MAC. The data is chained through single DES in CBC mode under the
        /// left half of Key; the last block is then decrypted with the right half and encrypted
        /// again with the left. Without AddPadding, Source must already be a multiple of 8, because
        /// a trailing partial block is dropped.
        /// </summary>
        private byte[] CalculateMac(byte[] Source, byte[] Key, bool AddPadding)
        {
            // The eight spare bytes hold the 0x80 marker and zeros, enough for the one padded
            // block the loop may read.
            byte[] byInput = new byte[Source.Length + 8];
            byInput[Source.Length] = 0x80;
            byInput[Source.Length + 1] = 0x00;
            byInput[Source.Length + 2] = 0x00;
            byInput[Source.Length + 3] = 0x00;
            byInput[Source.Length + 4] = 0x00;
            byInput[Source.Length + 5] = 0x00;
            byInput[Source.Length + 6] = 0x00;
            byInput[Source.Length + 7] = 0x00;

            for (int i = 0; i < Source.Length; i++)
                byInput[i] = Source[i];

            byte[] Key_left = new byte[8];
            byte[] Key_right = new byte[8];
            byte[] block = new byte[8];
            byte[] IV, IV_Write;
            DES des;
            byte[] byResult;

            int block_count;
            int u32_i, u8_j;
            IV = new byte[8];
            IV_Write = new byte[8];

            for (int i = 0; i < 8; i++)
            {
                // Key needs at least 16 bytes: bytes 0 to 7 form the left DES key and bytes 8 to
                // 15 the right.
                Key_left[i] = Key[i];
                Key_right[i] = Key[i + 8];
            }

            des = DES.Create();
            des.Key = Key_left;
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.None;
            des.IV = IV;

            for (int i = 0; i < 8; i++)
            {
                IV_Write[i] = IV[i];
            }

            //块的数目，如果有单独的padding，则block_count要+1
            block_count = Source.Length / 8 + ((AddPadding == true) ? 1 : 0);

            // Example: a 27-byte Source with AddPadding gives 27 / 8 + 1 = 4 blocks, the last
            // holding three data bytes, 0x80 and four zeros.
            for (u32_i = 0; u32_i < block_count; ++u32_i)
            {
                for (u8_j = 0; u8_j < 8; ++u8_j)
                {
                    block[u8_j] = byInput[u32_i * 8 + u8_j];
                }

                // CBC by hand: the next block is XORed into the running value, which is then
                // encrypted with the left key.
                xor_block(IV_Write, block);

                des.Key = Key_left;
                byResult = des.CreateEncryptor().TransformFinalBlock(IV_Write, 0, IV_Write.Length);

                for (int i = 0; i < 8; i++)
                {
                    IV_Write[i] = byResult[i];
                }
            }

            // Applied once to the final chained value: decrypt with the right key, then encrypt
            // with the left.
            des.Key = Key_right;
            byResult = des.CreateDecryptor().TransformFinalBlock(IV_Write, 0, IV_Write.Length);

            for (int i = 0; i < 8; i++)
            {
                IV_Write[i] = byResult[i];
            }

            des.Key = Key_left;
            byResult = des.CreateEncryptor().TransformFinalBlock(IV_Write, 0, IV_Write.Length);

            for (int i = 0; i < 8; i++)
            {
                IV_Write[i] = byResult[i];
            }
            return IV_Write;
        }

        /// <summary>
        /// Copies the first i32Size bytes from index 0 of each array. Target keeps anything past
        /// i32Size, which is how the counters placed at the end of D1 and D2 survive.
        /// </summary>
        private void MemCopy(byte[] Target, byte[] Source, int i32Size)
        {
            for (int i = 0; i < i32Size; i++)
                Target[i] = Source[i];
        }

        /// <summary>
        /// Reads the length byte at i32LenIndex, subtracts one, and checks the result against
        /// i32MinLen..i32MaxLen and against the bytes present from i32DataOffset. Example:
        /// byResp[1] = 0x11 gives 16 and needs at least 3 + 16 = 19 bytes. A missing or zero length
        /// byte, or any failed check, throws ArgumentException.
        /// </summary>
        private int GetResponseDataLength(byte[] byResp, int i32LenIndex, int i32DataOffset, int i32MinLen, int i32MaxLen)
        {
            if (byResp == null || byResp.Length <= i32LenIndex || byResp[i32LenIndex] == 0)
                throw new ArgumentException("Invalid response length.", "byResp");

            int i32Len = byResp[i32LenIndex] - 1;
            if (i32Len < i32MinLen || i32Len > i32MaxLen || byResp.Length < i32DataOffset + i32Len)
                throw new ArgumentException("Invalid response length.", "byResp");

            return i32Len;
        }

        /// <summary>
        /// Clamps m_i32ReadDataSize to 0..256, so the copy out of m_byReadData stays in range even
        /// after the DG2 remainder turns negative.
        /// </summary>
        private int GetReadDataCopySize()
        {
            return Math.Max(0, Math.Min(m_i32ReadDataSize, m_byReadData.Length));
        }

        /// <summary>
        /// Derives KEnc and KMac from the MRZ text and returns the card authentication command. The
        /// key seed is the first 16 bytes of SHA-1 over the MRZ string in Encoding.Default. The
        /// fixed RND_IFD, the card value strRNDICC and the fixed K_IFD are concatenated, triple-DES
        /// encrypted with KEnc and MACed with KMac. The command is a fixed prefix, the ciphertext,
        /// the 8 MAC bytes and a fixed trailing byte.
        /// </summary>
        public byte[] EPassport_Authenticate1(string strRNDICC, string strMRZ_Info)
        {
            m_strRNDICC = strRNDICC;

            string RND_IFD = "781723860C06C226";
            string K_IFD = "0B795240CB7049B01C19B33E32804F0B";

            byte[] hash;

            // strRNDICC must be hex. With 16 digits the string is 64 hex digits, giving a 32-byte
            // Src1 that encrypts as four whole blocks.
            string Source = RND_IFD + strRNDICC + K_IFD;

            byte[] Src1 = new byte[Source.Length / 2];
            byte[] Src2 = new byte[Source.Length / 2];
            SHA1 sha1 = new SHA1CryptoServiceProvider();

            byte[] byKSeed = new byte[16];
            byte[] D1 = new byte[20];
            byte[] D2 = new byte[20];

            sha1.Initialize();
            hash = sha1.ComputeHash(Encoding.Default.GetBytes(strMRZ_Info));

            MemCopy(byKSeed, hash, 16);

            for (int i = 0; i < 20; i++)
                D1[i] = 0x00;
            D1[19] = 0x01;

            // Same seed-plus-counter layout as D1 in EPassport_Authenticate2; counter 1 here
            // yields KEnc.
            MemCopy(D1, byKSeed, 16);

            hash = sha1.ComputeHash(D1);
            byte result;
            int i32result;
            // Same odd-parity adjustment as in EPassport_Authenticate2.
            for (int i = 0; i < 16; i++)
            {
                result = hash[i];
                result >>= 1;
                i32result = 0;
                for (int j = 0; j < 7; j++)
                {
                    if ((result & 1) == 1) i32result++;
                    result >>= 1;
                }

                if (i32result % 2 == 0)
                    hash[i] |= 0x01;
                else
                    hash[i] &= 0xFE;
            }

            MemCopy(KEnc, hash, 16);

            for (int i = 0; i < 20; i++)
                D2[i] = 0x00;
            D2[19] = 0x02;

            MemCopy(D2, byKSeed, 16);

            hash = sha1.ComputeHash(D2);

            for (int i = 0; i < 16; i++)
            {
                result = hash[i];
                result >>= 1;
                i32result = 0;
                for (int j = 0; j < 7; j++)
                {
                    if ((result & 1) == 1) i32result++;
                    result >>= 1;
                }

                if (i32result % 2 == 0)
                    hash[i] |= 0x01;
                else
                    hash[i] &= 0xFE;
            }

            // Counter 2 gives KMac, which only CalculateMac below uses.
            MemCopy(KMac, hash, 16);

            for (int i = 0; i < Source.Length / 2; i++)
            {
                Src1[i] = Convert.ToByte(Source.Substring(i * 2, 2), 16);
            }

            TripleDES tdes = TripleDES.Create();
            tdes.Key = KEnc;
            tdes.Mode = CipherMode.CBC;
            tdes.Padding = PaddingMode.None;
            tdes.IV = new byte[8];
            // Encrypts all 32 bytes as four CBC blocks into Src2 with a zero IV.
            tdes.CreateEncryptor().TransformBlock(Src1, 0, Src1.Length, Src2, 0);

            // AddPadding is true because the 32-byte ciphertext carries no padding marker; the MAC
            // then covers five blocks.
            hash = CalculateMac(Src2, KMac, true);

            byte[] byFirst8Bytes = new byte[8];
            MemCopy(byFirst8Bytes, hash, 8);

            string strInput = "";
            string strInput2 = "";

            for (int i = 0; i < Src2.Length; i++)
                strInput += Src2[i].ToString("X2");

            for (int i = 0; i < byFirst8Bytes.Length; i++)
                strInput2 += byFirst8Bytes[i].ToString("X2");

            // The command is assembled as hex text and parsed back to bytes, so every part must be
            // an even number of hex digits.
            string strIntext = "0082000028" + strInput + strInput2 + "28";
            byte[] Intext = new byte[strIntext.Length / 2];
            for (int i = 0; i < Intext.Length; i++)
            {
                Intext[i] = Convert.ToByte(strIntext.Substring(i * 2, 2), 16);
            }

            return Intext;
        }

        /// <summary>
        /// Parses two hex digits per byte. An odd trailing digit is dropped, and a non-hex pair
        /// throws FormatException.
        /// </summary>
        private byte[] HexStringToByteArray(string strData)
        {
            byte[] byIVData = new byte[strData.Length / 2];
            for (int i = 0; i < strData.Length / 2; i++)
            {
                byIVData[i] = Convert.ToByte(strData.Substring(i * 2, 2), 16);
            }
            return byIVData;
        }

        /// <summary>
        /// Uppercase hex with no separators; e.g. {0x0A, 0xFF} gives 0AFF.
        /// </summary>
        public string ByteArrayToHexString(byte[] byData)
        {
            string strHex = "";
            for (int i = 0; i < byData.Length; i++)
            {
                strHex += byData[i].ToString("X2");
            }
            return strHex;
        }

        /// <summary>
        /// Advances the counter and rewrites its 16-digit hex form. Every command built and every
        /// response decoded calls it once, so reader and card stay in step only if each step runs
        /// once and in order. The unchecked default makes 0xFFFFFFFFFFFFFFFF wrap to 0.
        /// </summary>
        public void IncreaseSSCWith1()
        {
            m_i64SSC++;
            m_strSSC = m_i64SSC.ToString("X16");
        }

        /// <summary>
        /// Builds a protected select command for FileNo, given as hex. The block made of 01,
        /// FileNo, 80 and zeros is triple-DES encrypted under byKS_ENC and given the 870901 prefix.
        /// It is then MACed under byKS_MAC together with the new counter and the padded header. The
        /// command carries the encrypted object, the MAC behind 8E08, and a trailing 00.
        /// </summary>
        public byte[] SelectFile(string FileNo)
        {
            string strPaddingData = "0CA4020C80000000";
            // FileNo must be two hex digits for this block to be exactly 8 bytes, the size of
            // byEncryptedData; four digits would make it 9 bytes.
            string strChecksumData = "01" + FileNo + "800000000000";
            string strHeader;
            byte[] byChecksumData;
            byte[] byEncryptedData;
            byEncryptedData = new byte[8];

            byChecksumData = HexStringToByteArray(strChecksumData);

            TripleDES tdes = TripleDES.Create();
            tdes.Key = byKS_ENC;
            tdes.Mode = CipherMode.CBC;
            tdes.Padding = PaddingMode.None;
            tdes.IV = new byte[8];
            tdes.CreateEncryptor().TransformBlock(byChecksumData, 0, byChecksumData.Length, byEncryptedData, 0);

            string strDO87 = ("870901" + ByteArrayToHexString(byEncryptedData));
            strHeader = (strPaddingData + strDO87);

            // The counter is advanced before it is MACed, so this command uses one more than the
            // value left by the previous step.
            IncreaseSSCWith1();
            string strDataCheck = (m_strSSC + strHeader);
            byte[] byDataCheck = HexStringToByteArray(strDataCheck);

            // MAC input is 8 counter bytes + 8 header bytes + 11 bytes of encrypted object = 27,
            // padded by CalculateMac to 32.
            string strCCTE = ByteArrayToHexString(CalculateMac(byDataCheck, byKS_MAC, true));
            string strDO8E = ("8E08" + strCCTE);

            string strCommand = ("0CA4020C15" + strDO87 + strDO8E + "00");
            byte[] byResult = new byte[strCommand.Length / 2];
            for (int i = 0; i < byResult.Length; i++)
            {
                byResult[i] = Convert.ToByte(strCommand.Substring(i * 2, 2), 16);
            }
            return byResult;
        }

        /// <summary>
        /// Builds the first protected read. Going by the layout that ReadDataOffSet shows, its
        /// header reads from offset 0 and its 97 object asks for 4 bytes. Resetting
        /// m_i32ReadDataSize keeps AnalyzeRead2 from returning stale bytes before AnalyzeRead1 sets
        /// it.
        /// </summary>
        public byte[] ReadData1()
        {
            string strPaddingData = "0CB0000080000000";
            string strChecksumData, strChecksumData2;
            string strPaddingHeader2 = "970104";
            IncreaseSSCWith1();

            strChecksumData = (strPaddingData + strPaddingHeader2);
            // Padding is written in by hand here, so CalculateMac runs without AddPadding: 8
            // counter + 8 header + 3 (970104) + 5 padding bytes = 24, three whole blocks.
            strChecksumData2 = (m_strSSC + strChecksumData + "8000000000");
            string strDO8E;
            string strCCTE = ByteArrayToHexString(CalculateMac(HexStringToByteArray(strChecksumData2), byKS_MAC, false));
            strDO8E = ("8E08" + strCCTE);

            string strCommand = ("0CB000000D970104" + strDO8E + "00");
            byte[] byResult = HexStringToByteArray(strCommand);
            m_i32ReadDataSize = 0;
            return byResult;
        }

        /// <summary>
        /// Same shape as ReadData1 but at offset 4 and asking for i32Len bytes. Only the low byte
        /// of i32Len is sent, so lengths above 255 wrap.
        /// </summary>
        private byte[] ReadData2(Int32 i32Len)
        {
            string strPaddingData = "0CB0000480000000";
            string strChecksumData, strChecksumData2;
            // BitConverter output is little-endian, so index 0 is the low byte.
            string strReadLen = BitConverter.GetBytes(i32Len)[0].ToString("X2");
            string strPaddingHeader2 = "9701" + strReadLen;

            IncreaseSSCWith1();

            strChecksumData = (strPaddingData + strPaddingHeader2);
            strChecksumData2 = (m_strSSC + strChecksumData + "8000000000");
            string strDO8E;
            string strCCTE = ByteArrayToHexString(CalculateMac(HexStringToByteArray(strChecksumData2), byKS_MAC, false));
            strDO8E = ("8E08" + strCCTE);

            string strCommand = ("0CB000040D9701" + strReadLen + strDO8E + "00");
            byte[] byResult = HexStringToByteArray(strCommand);
            return byResult;
        }

        private byte[] ReadDataOffSet(Int32 i32Len, Int32 Offset)
        {
            //Image Offset
            string strOffsetHigh = BitConverter.GetBytes(Offset)[1].ToString("X2");
            // Offsets up to 0xFFFF fit; BitConverter's little-endian output puts the low byte at
            // index 0 and the high byte at index 1. Example: offset 216 (4 + 212) gives 00 and D8,
            // and a length of 212 is sent as D4.
            string strOffsetLow = BitConverter.GetBytes(Offset)[0].ToString("X2");

            string strPaddingData = "0CB0" + strOffsetHigh + strOffsetLow + "80000000";
            string strChecksumData, strChecksumData2;

            string strReadLen = BitConverter.GetBytes(i32Len)[0].ToString("X2");
            string strPaddingHeader2 = "9701" + strReadLen;

            IncreaseSSCWith1();

            strChecksumData = (strPaddingData + strPaddingHeader2);
            strChecksumData2 = (m_strSSC + strChecksumData + "8000000000");
            string strDO8E;
            string strCCTE = ByteArrayToHexString(CalculateMac(HexStringToByteArray(strChecksumData2), byKS_MAC, false));
            strDO8E = ("8E08" + strCCTE);

            string strCommand = ("0CB0" + strOffsetHigh + strOffsetLow + "0D9701" + strReadLen + strDO8E + "00");
            byte[] byResult = HexStringToByteArray(strCommand);
            return byResult;
        }

        /// <summary>
        /// Decrypts the first bytes of the DG2 file from a response whose length byte is at index 1
        /// and whose ciphertext starts at index 3. It records the image length and returns the read
        /// command for the first ImagePackage chunk at offset 4.
        /// </summary>
        public byte[] AnalyzeRead1_ForDG2(byte[] byResp)
        {
            // A minimum of 4 guarantees that the four head bytes read below exist. A response that
            // fails the checks throws before the counter moves.
            int i32Len = GetResponseDataLength(byResp, 1, 3, 4, m_byReadData.Length);
            IncreaseSSCWith1();
            byte[] byEncryptedData = new byte[i32Len];
            byte[] byDecryptedData = new byte[i32Len];

            for (int i = 0; i < i32Len; i++)
            {
                byEncryptedData[i] = byResp[i + 3];
            }

            TripleDES tdes = TripleDES.Create();
            tdes.Key = byKS_ENC;
            tdes.Mode = CipherMode.CBC;
            tdes.Padding = PaddingMode.None;
            tdes.IV = new byte[8];
            tdes.CreateDecryptor().TransformBlock(byEncryptedData, 0, byEncryptedData.Length, byDecryptedData, 0);

            // The first chunk is taken as full-size; AnalyzeRead2_ForDG2 shrinks the count when
            // fewer bytes remain.
            m_i32ReadDataSize = ImagePackage;

            for (int i = 0; i < 4; i++)
                m_byReadData[i] = byDecryptedData[i];

            // Decrypted bytes 2 and 3, high byte first. Example: 0x12 and 0x34 give 0x1234, i.e.
            // 4660 bytes.
            ImageTotalSize = byDecryptedData[2];
            ImageTotalSize <<= 8;
            ImageTotalSize += byDecryptedData[3];

            ImageOffset = 4;

            return ReadDataOffSet(ImagePackage, ImageOffset);
        }

        /// <summary>
        /// Returns the 256-byte buffer itself, not trimmed to m_i32ReadDataSize; later reads
        /// overwrite what the caller holds.
        /// </summary>
        public byte[] GetEPHeader()
        {
            return m_byReadData;
        }

        public Int32 GetImageSize()
        {
            return ImageTotalSize;
        }

        /// <summary>
        /// Advances by one chunk and returns the read command for it. Call it once per chunk after
        /// AnalyzeRead2_ForDG2, so that offset and remaining size stay in step.
        /// </summary>
        public byte[] IncreaseImageOffest()
        {
            ImageOffset += ImagePackage;

            return ReadDataOffSet(ImagePackage, ImageOffset);
        }

        /// <summary>
        /// Decodes one chunk into m_byReadData from index 0 and returns the valid part. The chunk's
        /// length byte is at index 2 and its ciphertext starts at index 4. Example with 300 bytes
        /// left and 212 per package: this call returns 212 and leaves 88, the next returns 88 and
        /// leaves -124, and a further call returns an empty array.
        /// </summary>
        public byte[] AnalyzeRead2_ForDG2(byte[] byResp)
        {
            int i32Len = GetResponseDataLength(byResp, 2, 4, 0, m_byReadData.Length);
            IncreaseSSCWith1();
            byte[] byEncryptedData = new byte[i32Len];
            byte[] byDecryptedData = new byte[i32Len];

            for (int i = 0; i < i32Len; i++)
            {
                byEncryptedData[i] = byResp[i + 4];
            }

            TripleDES tdes = TripleDES.Create();
            tdes.Key = byKS_ENC;
            tdes.Mode = CipherMode.CBC;
            tdes.Padding = PaddingMode.None;
            tdes.IV = new byte[8];
            tdes.CreateDecryptor().TransformBlock(byEncryptedData, 0, byEncryptedData.Length, byDecryptedData, 0);

            for (int i = 0; i < i32Len; i++)
                m_byReadData[i] = byDecryptedData[i];

            // The last chunk reports only the bytes still owed rather than the full package.
            if (ImageTotalSize < ImagePackage)
                m_i32ReadDataSize = ImageTotalSize;

            ImageTotalSize -= ImagePackage;

            int i32CopySize = GetReadDataCopySize();
            byte[] Header = new byte[i32CopySize];
            MemCopy(Header, m_byReadData, i32CopySize);
            return Header;
        }

        /// <summary>
        /// Decrypts the 4-byte head of an ordinary file and takes the file's total size as
        /// decrypted byte 1 plus 2. It stores the head in m_byReadData and returns the ReadData2
        /// command for the rest. Example: byte 1 = 0x1E gives 32 bytes in all, so ReadData2 asks
        /// for 28 more from offset 4.
        /// </summary>
        public byte[] AnalyzeRead1(byte[] byResp)
        {
            int i32Len = GetResponseDataLength(byResp, 1, 3, 4, m_byReadData.Length);
            IncreaseSSCWith1();

            byte[] byEncryptedData = new byte[i32Len];
            byte[] byDecryptedData = new byte[i32Len];

            for (int i = 0; i < i32Len; i++)
            {
                byEncryptedData[i] = byResp[i + 3];
            }

            TripleDES tdes = TripleDES.Create();
            tdes.Key = byKS_ENC;
            tdes.Mode = CipherMode.CBC;
            tdes.Padding = PaddingMode.None;
            tdes.IV = new byte[8];
            tdes.CreateDecryptor().TransformBlock(byEncryptedData, 0, byEncryptedData.Length, byDecryptedData, 0);
            // A total over 256 bytes would not fit m_byReadData, so it is rejected.
            if (byDecryptedData[1] + 2 > m_byReadData.Length)
                throw new ArgumentException("Invalid response length.", "byResp");
            m_i32ReadDataSize = byDecryptedData[1] + 2;

            for (int i = 0; i < 4; i++)
                m_byReadData[i] = byDecryptedData[i];

            return ReadData2(byDecryptedData[1] + 2 - 4);
        }

        /// <summary>
        /// Decrypts the rest of the file into m_byReadData from index 4, behind the head that
        /// AnalyzeRead1 stored, and returns the first m_i32ReadDataSize bytes. The limit of 252
        /// keeps index 4 + length inside the 256-byte buffer.
        /// </summary>
        public byte[] AnalyzeRead2(byte[] byResp)
        {
            int i32Len = GetResponseDataLength(byResp, 1, 3, 0, m_byReadData.Length - 4);
            IncreaseSSCWith1();

            byte[] byEncryptedData = new byte[i32Len];
            byte[] byDecryptedData = new byte[i32Len];

            for (int i = 0; i < i32Len; i++)
            {
                byEncryptedData[i] = byResp[i + 3];
            }

            TripleDES tdes = TripleDES.Create();
            tdes.Key = byKS_ENC;
            tdes.Mode = CipherMode.CBC;
            tdes.Padding = PaddingMode.None;
            tdes.IV = new byte[8];
            tdes.CreateDecryptor().TransformBlock(byEncryptedData, 0, byEncryptedData.Length, byDecryptedData, 0);

            for (int i = 0; i < i32Len; i++)
                m_byReadData[i + 4] = byDecryptedData[i];

            int i32CopySize = GetReadDataCopySize();
            byte[] Header = new byte[i32CopySize];
            MemCopy(Header, m_byReadData, i32CopySize);
            return Header;
        }

        /// <summary>
        /// Reads the first five bytes as a 40-bit string, most significant bit first. Bits 11 to 18
        /// form one number and bits 19 to 38 another, and the two are joined in decimal with the
        /// second padded to seven digits. Example: fields 5 and 1234 give 50001234.
        /// </summary>
        public string ConvertFile1(byte[] byData)
        {
            byte[] byBit = new byte[40];
            int i32BitIndex = 0;
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    byte byMask = 0x01;
                    byMask <<= (7 - j);
                    byBit[i32BitIndex] = ((byData[i] & byMask) > 0) ? (byte)0x01 : (byte)0x00;
                    i32BitIndex++;
                }
            }

            uint u32Value1 = 0;
            uint u32Value2 = 0;

            for (int i = 0; i < 8; i++)
            {
                u32Value1 <<= 1;
                u32Value1 += byBit[i + 11];
            }

            for (int i = 0; i < 20; i++)
            {
                u32Value2 <<= 1;
                u32Value2 += byBit[i + 11 + 8];
            }

            string strdst = u32Value2.ToString();
            // Twenty bits reach at most 1048575, which is seven digits, so the padding never has
            // to trim.
            int len = 7 - strdst.Length;
            for (int i = 0; i < len; i++)
                strdst = "0" + strdst;

            return (u32Value1.ToString() + strdst);
        }

        /// <summary>
        /// Hex of bytes 5 to 9 with no separators; byData needs at least 10 bytes.
        /// </summary>
        public string ConvertFile2(byte[] byData)
        {
            string strValue = "";
            for (int i = 0; i < 5; i++)
                strValue += byData[i + 5].ToString("X2");

            return strValue;
        }

        /// <summary>
        /// Category 0x02 with command 0x08 and no data.
        /// </summary>
        public void ISO14443B_PayWave_GetUID()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x02;
                m_objFrame.byCMD = 0x08;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Category 0x01 with command 0x0E and no data.
        /// </summary>
        public void ISO14443A_PayWave_GetUID()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x0E;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Block byte then eight data bytes. The Topaz_ methods use the ISO14443A category 0x01.
        /// </summary>
        public void Topaz_WriteBlock(UInt32 Block, byte[] DataValue)
        {
            byte[] byFrame;
            byte[] data = new byte[9];

            data[0] = BitConverter.GetBytes(Block)[0];

            for (int i = 0; i < 8; i++)
                data[i + 1] = DataValue[i];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x0D;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// One byte: the block number's low byte.
        /// </summary>
        public void Topaz_ReadBlock(UInt32 Block)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(Block)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x0C;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        public void Topaz_GetUID()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x01;
                m_objFrame.byCMD = 0x0B;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Data is framed unchanged under category 0x08, command 0x01.
        /// </summary>
        public void P2P_SendData(byte[] Data)
        {
            try
            {
                m_objFrame.byCMD_Category = 0x08;
                m_objFrame.byCMD = 0x01;
                byte[] byFrame = m_objFrame.GetFrame(Data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// One byte, the P2P_Mode value.
        /// </summary>
        public void P2P_SetMode(P2P_Mode Mode)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = (byte)Mode;

            try
            {
                m_objFrame.byCMD_Category = 0x08;
                m_objFrame.byCMD = 0x00;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Three bytes: the first two bytes of SystemCode, then Reserved as given.
        /// </summary>
        public void Felica_GetUID(byte[] SystemCode, byte Reserved)
        {
            byte[] byFrame;
            byte[] data = new byte[3];

            data[0] = SystemCode[0];
            data[1] = SystemCode[1];
            data[2] = Reserved;

            try
            {
                m_objFrame.byCMD_Category = 0x07;
                m_objFrame.byCMD = 0x00;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Seven bytes: the file number, then Offset and DataSize as three bytes each, least
        /// significant first. Example: an Offset of 0x012345 goes out as 45 23 01; values above
        /// 0xFFFFFF lose their top byte.
        /// </summary>
        public void Desfire_ReadData(int FileNo, int Offset, int DataSize)
        {
            byte[] byFrame;
            byte[] data = new byte[7];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(Offset)[0];
            data[2] = BitConverter.GetBytes(Offset)[1];
            data[3] = BitConverter.GetBytes(Offset)[2];
            data[4] = BitConverter.GetBytes(DataSize)[0];
            data[5] = BitConverter.GetBytes(DataSize)[1];
            data[6] = BitConverter.GetBytes(DataSize)[2];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x1F;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same seven-byte layout as Desfire_ReadData; only the command code, 0x24, differs.
        /// </summary>
        public void Desfire_ReadData_ENC(int FileNo, int Offset, int DataSize)
        {
            byte[] byFrame;
            byte[] data = new byte[7];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(Offset)[0];
            data[2] = BitConverter.GetBytes(Offset)[1];
            data[3] = BitConverter.GetBytes(Offset)[2];
            data[4] = BitConverter.GetBytes(DataSize)[0];
            data[5] = BitConverter.GetBytes(DataSize)[1];
            data[6] = BitConverter.GetBytes(DataSize)[2];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x24;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same seven-byte layout as Desfire_ReadData, with command 0x25.
        /// </summary>
        public void Desfire_ReadData_MAC(int FileNo, int Offset, int DataSize)
        {
            byte[] byFrame;
            byte[] data = new byte[7];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(Offset)[0];
            data[2] = BitConverter.GetBytes(Offset)[1];
            data[3] = BitConverter.GetBytes(Offset)[2];
            data[4] = BitConverter.GetBytes(DataSize)[0];
            data[5] = BitConverter.GetBytes(DataSize)[1];
            data[6] = BitConverter.GetBytes(DataSize)[2];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x25;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// The seven-byte header of Desfire_ReadData followed by all of Data. Length is sent as
        /// given and is not compared with Data.Length.
        /// </summary>
        public void Desfire_WriteData(int FileNo, int Offset, int Length, byte[] Data)
        {
            byte[] byFrame;
            byte[] byData = new byte[Data.Length + 7];

            byData[0] = BitConverter.GetBytes(FileNo)[0];
            byData[1] = BitConverter.GetBytes(Offset)[0];
            byData[2] = BitConverter.GetBytes(Offset)[1];
            byData[3] = BitConverter.GetBytes(Offset)[2];
            byData[4] = BitConverter.GetBytes(Length)[0];
            byData[5] = BitConverter.GetBytes(Length)[1];
            byData[6] = BitConverter.GetBytes(Length)[2];

            for (int i = 0; i < Data.Length; i++)
                byData[i + 7] = Data[i];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x1E;
                byFrame = m_objFrame.GetFrame(byData);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same header-plus-data layout as Desfire_WriteData, with command 0x22.
        /// </summary>
        public void Desfire_WriteData_ENC(int FileNo, int Offset, int Length, byte[] Data)
        {
            byte[] byFrame;
            byte[] byData = new byte[Data.Length + 7];

            byData[0] = BitConverter.GetBytes(FileNo)[0];
            byData[1] = BitConverter.GetBytes(Offset)[0];
            byData[2] = BitConverter.GetBytes(Offset)[1];
            byData[3] = BitConverter.GetBytes(Offset)[2];
            byData[4] = BitConverter.GetBytes(Length)[0];
            byData[5] = BitConverter.GetBytes(Length)[1];
            byData[6] = BitConverter.GetBytes(Length)[2];

            for (int i = 0; i < Data.Length; i++)
                byData[i + 7] = Data[i];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x22;
                byFrame = m_objFrame.GetFrame(byData);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same header-plus-data layout as Desfire_WriteData, with command 0x23.
        /// </summary>
        public void Desfire_WriteData_MAC(int FileNo, int Offset, int Length, byte[] Data)
        {
            byte[] byFrame;
            byte[] byData = new byte[Data.Length + 7];

            byData[0] = BitConverter.GetBytes(FileNo)[0];
            byData[1] = BitConverter.GetBytes(Offset)[0];
            byData[2] = BitConverter.GetBytes(Offset)[1];
            byData[3] = BitConverter.GetBytes(Offset)[2];
            byData[4] = BitConverter.GetBytes(Length)[0];
            byData[5] = BitConverter.GetBytes(Length)[1];
            byData[6] = BitConverter.GetBytes(Length)[2];

            for (int i = 0; i < Data.Length; i++)
                byData[i + 7] = Data[i];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x23;
                byFrame = m_objFrame.GetFrame(byData);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// One byte: the file number's low byte.
        /// </summary>
        public void Desfire_ClearRecordFile(Int32 FileNo)
        {
            byte[] byFrame;
            byte[] data = new byte[1];
            data[0] = BitConverter.GetBytes(FileNo)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x1D;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same header-plus-data layout as Desfire_WriteData, with command 0x1C.
        /// </summary>
        public void Desfire_WriteRecords(Int32 FileNo, Int32 Offset, Int32 Length, byte[] Data)
        {
            byte[] byFrame;
            byte[] byData = new byte[Data.Length + 7];

            byData[0] = BitConverter.GetBytes(FileNo)[0];
            byData[1] = BitConverter.GetBytes(Offset)[0];
            byData[2] = BitConverter.GetBytes(Offset)[1];
            byData[3] = BitConverter.GetBytes(Offset)[2];
            byData[4] = BitConverter.GetBytes(Length)[0];
            byData[5] = BitConverter.GetBytes(Length)[1];
            byData[6] = BitConverter.GetBytes(Length)[2];

            for (int i = 0; i < Data.Length; i++)
                byData[i + 7] = Data[i];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x1C;
                byFrame = m_objFrame.GetFrame(byData);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same seven-byte layout as Desfire_ReadData, with command 0x1B.
        /// </summary>
        public void Desfire_ReadRecords(Int32 FileNo, Int32 Offset, Int32 Length)
        {
            byte[] byFrame;
            byte[] data = new byte[7];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(Offset)[0];
            data[2] = BitConverter.GetBytes(Offset)[1];
            data[3] = BitConverter.GetBytes(Offset)[2];
            data[4] = BitConverter.GetBytes(Length)[0];
            data[5] = BitConverter.GetBytes(Length)[1];
            data[6] = BitConverter.GetBytes(Length)[2];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x1B;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// The file number, then Value as four bytes, least significant first; e.g. 500 (0x1F4)
        /// goes out as F4 01 00 00.
        /// </summary>
        public void Desfire_LimitedCredit(Int32 FileNo, Int32 Value)
        {
            byte[] byFrame;
            byte[] data = new byte[5];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(Value)[0];
            data[2] = BitConverter.GetBytes(Value)[1];
            data[3] = BitConverter.GetBytes(Value)[2];
            data[4] = BitConverter.GetBytes(Value)[3];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x1A;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }
        /// <summary>
        /// Same five-byte layout as Desfire_LimitedCredit, with command 0x19.
        /// </summary>
        public void Desfire_Debit(Int32 FileNo, Int32 Value)
        {
            byte[] byFrame;
            byte[] data = new byte[5];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(Value)[0];
            data[2] = BitConverter.GetBytes(Value)[1];
            data[3] = BitConverter.GetBytes(Value)[2];
            data[4] = BitConverter.GetBytes(Value)[3];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x19;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same five-byte layout as Desfire_LimitedCredit, with command 0x18.
        /// </summary>
        public void Desfire_Credit(Int32 FileNo, Int32 Value)
        {
            byte[] byFrame;
            byte[] data = new byte[5];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(Value)[0];
            data[2] = BitConverter.GetBytes(Value)[1];
            data[3] = BitConverter.GetBytes(Value)[2];
            data[4] = BitConverter.GetBytes(Value)[3];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x18;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// One byte: the file number's low byte.
        /// </summary>
        public void Desfire_GetValue(Int32 FileNo)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(FileNo)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x17;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// No data, command 0x16.
        /// </summary>
        public void Desfire_AbortTransaction()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x16;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// No data, command 0x15.
        /// </summary>
        public void Desfire_CommitTransaction()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x15;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Five bytes, each the low byte of an argument; the overload below adds a Mode byte under
        /// the same command 0x14.
        /// </summary>
        public void Desfire_ChangeFileSetting(Int32 FileNo, Int32 ReadAccess, Int32 WriteAccess, Int32 ReadWriteAccess, Int32 ChangeAccess)
        {
            byte[] byFrame;
            byte[] data = new byte[5];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(ReadAccess)[0];
            data[2] = BitConverter.GetBytes(WriteAccess)[0];
            data[3] = BitConverter.GetBytes(ReadWriteAccess)[0];
            data[4] = BitConverter.GetBytes(ChangeAccess)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x14;

                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Six bytes: the five of the overload above plus the low byte of Mode.
        /// </summary>
        public void Desfire_ChangeFileSetting(Int32 FileNo, Int32 ReadAccess, Int32 WriteAccess, Int32 ReadWriteAccess, Int32 ChangeAccess, Int32 Mode)
        {
            byte[] byFrame;
            byte[] data = new byte[6];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(ReadAccess)[0];
            data[2] = BitConverter.GetBytes(WriteAccess)[0];
            data[3] = BitConverter.GetBytes(ReadWriteAccess)[0];
            data[4] = BitConverter.GetBytes(ChangeAccess)[0];
            data[5] = BitConverter.GetBytes(Mode)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x14;

                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// One byte: the file number's low byte.
        /// </summary>
        public void Desfire_GetFileSetting(Int32 FileNo)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(FileNo)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x13;

                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Eleven bytes: file number and four access bytes, then RecordSize and MaxRecords as three
        /// bytes each, least significant first. Example: a RecordSize of 32 gives 20 00 00.
        /// </summary>
        public void Desfire_CreateCyclicRecordFile(Int32 FileNo, Int32 ReadAccess, Int32 WriteAccess, Int32 ReadWriteAccess, Int32 ChangeAccess, Int32 RecordSize, Int32 MaxRecords)
        {
            byte[] byFrame;
            byte[] data = new byte[11];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(ReadAccess)[0];
            data[2] = BitConverter.GetBytes(WriteAccess)[0];
            data[3] = BitConverter.GetBytes(ReadWriteAccess)[0];
            data[4] = BitConverter.GetBytes(ChangeAccess)[0];
            data[5] = BitConverter.GetBytes(RecordSize)[0];
            data[6] = BitConverter.GetBytes(RecordSize)[1];
            data[7] = BitConverter.GetBytes(RecordSize)[2];
            data[8] = BitConverter.GetBytes(MaxRecords)[0];
            data[9] = BitConverter.GetBytes(MaxRecords)[1];
            data[10] = BitConverter.GetBytes(MaxRecords)[2];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x12;

                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same eleven-byte layout as Desfire_CreateCyclicRecordFile, with command 0x11.
        /// </summary>
        public void Desfire_CreateLinearRecordFile(Int32 FileNo, Int32 ReadAccess, Int32 WriteAccess, Int32 ReadWriteAccess, Int32 ChangeAccess, Int32 RecordSize, Int32 MaxRecords)
        {
            byte[] byFrame;
            byte[] data = new byte[11];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(ReadAccess)[0];
            data[2] = BitConverter.GetBytes(WriteAccess)[0];
            data[3] = BitConverter.GetBytes(ReadWriteAccess)[0];
            data[4] = BitConverter.GetBytes(ChangeAccess)[0];
            data[5] = BitConverter.GetBytes(RecordSize)[0];
            data[6] = BitConverter.GetBytes(RecordSize)[1];
            data[7] = BitConverter.GetBytes(RecordSize)[2];
            data[8] = BitConverter.GetBytes(MaxRecords)[0];
            data[9] = BitConverter.GetBytes(MaxRecords)[1];
            data[10] = BitConverter.GetBytes(MaxRecords)[2];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x11;

                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Eighteen bytes: file number and four access bytes, then LowerLimit, UpperLimit and Value
        /// as four bytes each, least significant first. The LimitedCredit flag comes last.
        /// </summary>
        public void Desfire_CreateValueFile(Int32 FileNo, Int32 ReadAccess, Int32 WriteAccess, Int32 ReadWriteAccess, Int32 ChangeAccess, Int32 LowerLimit, Int32 UpperLimit, Int32 Value, LimitedCredit LC)
        {
            byte[] byFrame;
            byte[] data = new byte[18];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(ReadAccess)[0];
            data[2] = BitConverter.GetBytes(WriteAccess)[0];
            data[3] = BitConverter.GetBytes(ReadWriteAccess)[0];
            data[4] = BitConverter.GetBytes(ChangeAccess)[0];
            data[5] = BitConverter.GetBytes(LowerLimit)[0];
            data[6] = BitConverter.GetBytes(LowerLimit)[1];
            data[7] = BitConverter.GetBytes(LowerLimit)[2];
            data[8] = BitConverter.GetBytes(LowerLimit)[3];
            data[9] = BitConverter.GetBytes(UpperLimit)[0];
            data[10] = BitConverter.GetBytes(UpperLimit)[1];
            data[11] = BitConverter.GetBytes(UpperLimit)[2];
            data[12] = BitConverter.GetBytes(UpperLimit)[3];
            data[13] = BitConverter.GetBytes(Value)[0];
            data[14] = BitConverter.GetBytes(Value)[1];
            data[15] = BitConverter.GetBytes(Value)[2];
            data[16] = BitConverter.GetBytes(Value)[3];
            data[17] = (byte)LC;

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x10;

                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Eight bytes with the file size as three low-first bytes; same layout as
        /// Desfire_CreateStdDataFile, but with command 0x0F.
        /// </summary>
        public void Desfire_CreateBackupDataFile(Int32 FileNo, Int32 ReadAccess, Int32 WriteAccess, Int32 ReadWriteAccess, Int32 ChangeAccess, Int32 FileSize)
        {
            byte[] byFrame;
            byte[] data = new byte[8];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(ReadAccess)[0];
            data[2] = BitConverter.GetBytes(WriteAccess)[0];
            data[3] = BitConverter.GetBytes(ReadWriteAccess)[0];
            data[4] = BitConverter.GetBytes(ChangeAccess)[0];
            data[5] = BitConverter.GetBytes(FileSize)[0];
            data[6] = BitConverter.GetBytes(FileSize)[1];
            data[7] = BitConverter.GetBytes(FileSize)[2];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x0F;

                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// One byte: the file number's low byte.
        /// </summary>
        public void Desfire_DeleteFile(Int32 FileNo)
        {
            byte[] byFrame;
            byte[] data = new byte[1];

            data[0] = BitConverter.GetBytes(FileNo)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x0E;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Eight bytes: file number, four access bytes and a three-byte file size, least
        /// significant first.
        /// </summary>
        public void Desfire_CreateStdDataFile(Int32 FileNo, Int32 ReadAccess, Int32 WriteAccess, Int32 ReadWriteAccess, Int32 ChangeAccess, Int32 FileSize)
        {
            byte[] byFrame;
            byte[] data = new byte[8];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(ReadAccess)[0];
            data[2] = BitConverter.GetBytes(WriteAccess)[0];
            data[3] = BitConverter.GetBytes(ReadWriteAccess)[0];
            data[4] = BitConverter.GetBytes(ChangeAccess)[0];
            data[5] = BitConverter.GetBytes(FileSize)[0];
            data[6] = BitConverter.GetBytes(FileSize)[1];
            data[7] = BitConverter.GetBytes(FileSize)[2];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x0D;

                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// The eight bytes of the overload above plus the low byte of Mode.
        /// </summary>
        public void Desfire_CreateStdDataFile(Int32 FileNo, Int32 ReadAccess, Int32 WriteAccess, Int32 ReadWriteAccess, Int32 ChangeAccess, Int32 FileSize, Int32 Mode)
        {
            byte[] byFrame;
            byte[] data = new byte[9];

            data[0] = BitConverter.GetBytes(FileNo)[0];
            data[1] = BitConverter.GetBytes(ReadAccess)[0];
            data[2] = BitConverter.GetBytes(WriteAccess)[0];
            data[3] = BitConverter.GetBytes(ReadWriteAccess)[0];
            data[4] = BitConverter.GetBytes(ChangeAccess)[0];
            data[5] = BitConverter.GetBytes(FileSize)[0];
            data[6] = BitConverter.GetBytes(FileSize)[1];
            data[7] = BitConverter.GetBytes(FileSize)[2];
            data[8] = BitConverter.GetBytes(Mode)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x0D;

                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// No data, command 0x0C.
        /// </summary>
        public void Desfire_GetFileIDs()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x0C;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// 34 bytes: key number, 16 old-key bytes, 16 new-key bytes and the version's low byte.
        /// Both keys need at least 16 bytes, or the copy throws before the try block.
        /// </summary>
        public void Desfire_ChangeKey_ByInternal(int KeyNo, byte[] OldKey, byte[] NewKey, int NewVersion)
        {
            byte[] byFrame;
            byte[] data = new byte[34];

            data[0] = BitConverter.GetBytes(KeyNo)[0];

            for (int i = 0; i < 16; i++)
                data[i + 1] = OldKey[i];

            for (int i = 0; i < 16; i++)
                data[i + 17] = NewKey[i];

            data[33] = BitConverter.GetBytes(NewVersion)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x22;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Same 34-byte layout as Desfire_ChangeKey_ByInternal, with command 0x0B.
        /// </summary>
        public void Desfire_ChangeKey(int KeyNo, byte[] OldKey, byte[] NewKey, int NewVersion)
        {
            byte[] byFrame;
            byte[] data = new byte[34];

            data[0] = BitConverter.GetBytes(KeyNo)[0];

            for (int i = 0; i < 16; i++)
                data[i + 1] = OldKey[i];

            for (int i = 0; i < 16; i++)
                data[i + 17] = NewKey[i];

            data[33] = BitConverter.GetBytes(NewVersion)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x0B;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Five bytes: the low byte of ChangeKeyAccess, then the four Condition flags as 0 or 1.
        /// </summary>
        public void Desfire_ChangeKeySettings(Int32 ChangeKeyAccess, Condition Con1, Condition Con2, Condition Con3, Condition Con4)
        {
            byte[] byFrame;
            byte[] data = new byte[]{
                0x00,
                0x01,
                0x01,
                0x01,
                0x01
            };

            data[0] = BitConverter.GetBytes(ChangeKeyAccess)[0];
            data[1] = (byte)Con1;
            data[2] = (byte)Con2;
            data[3] = (byte)Con3;
            data[4] = (byte)Con4;

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x0A;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// No data, command 0x09.
        /// </summary>
        public void Desfire_FormatPICC()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x09;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// No data, command 0x08.
        /// </summary>
        public void Desfire_FreeMemory()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x08;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Ten bytes: three AID bytes, MaxKeys, the auth type, ChangeKeyAccess and the four
        /// Condition flags; integers contribute their low byte.
        /// </summary>
        public void Desfire_CreateApplication(byte[] AID, Int32 MaxKeys, DesfireAuthType Type, Int32 ChangeKeyAccess, Condition Con1, Condition Con2, Condition Con3, Condition Con4)
        {
            byte[] byFrame;
            byte[] data = new byte[]{
                0x00,
                0x00,
                0x00,
                0x01,
                0x00,
                0x00,
                0x01,
                0x01,
                0x01,
                0x01                
            };

            for (int i = 0; i < 3; i++)
                data[i] = AID[i];

            data[3] = BitConverter.GetBytes(MaxKeys)[0];
            data[4] = (byte)Type;
            data[5] = BitConverter.GetBytes(ChangeKeyAccess)[0];

            data[6] = (byte)Con1;
            data[7] = (byte)Con2;
            data[8] = (byte)Con3;
            data[9] = (byte)Con4;

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x07;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Exactly the first three bytes of AID; a shorter array throws before the try block.
        /// </summary>
        public void Desfire_DeleteApplication(byte[] AID)
        {
            byte[] byFrame;

            byte[] data = new byte[3];
            for (int i = 0; i < 3; i++)
                data[i] = AID[i];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x06;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// No data, command 0x05.
        /// </summary>
        public void Desfire_GetApplicationIDS()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x05;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// 22 bytes: auth type, three AID bytes, FID and key number, then 16 key bytes. This order
        /// differs from ConfigForDT, which sends under the same category and command.
        /// </summary>
        public void Desfire_Config(byte[] Key, DesfireAuthType Type, Int32 KeyNo, byte[] AID, Int32 FID)
        {
            byte[] byFrame;
            byte[] data = new byte[22];

            data[0] = (byte)Type;
            data[1] = AID[0];
            data[2] = AID[1];
            data[3] = AID[2];
            data[4] = BitConverter.GetBytes(FID)[0];
            data[5] = BitConverter.GetBytes(KeyNo)[0];

            for (int i = 0; i < 16; i++)
                data[i + 6] = Key[i];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x20;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// 17 bytes: the auth type, then 16 key bytes.
        /// </summary>
        public void Desfire_ChangeMasterKey(byte[] Key, DesfireAuthType Type)
        {
            byte[] byFrame;
            byte[] data = new byte[17];

            data[0] = (byte)Type;

            for (int i = 0; i < 16; i++)
                data[i + 1] = Key[i];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x21;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// 18 bytes: auth type, key number, 16 key bytes; a key shorter than 16 bytes throws to the
        /// caller.
        /// </summary>
        public void Desfire_Authenticate(byte[] Key, DesfireAuthType Type, Int32 KeyNo)
        {
            byte[] byFrame;

            byte[] data = new byte[18];
            data[0] = (byte)Type;
            data[1] = BitConverter.GetBytes(KeyNo)[0];

            for (int i = 0; i < 16; i++)
                data[i + 2] = Key[i];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x02;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Two bytes only: auth type and key number. No key bytes are sent.
        /// </summary>
        public void Desfire_Authenticate(DesfireAuthType Type, Int32 KeyNo)
        {
            byte[] byFrame;
            byte[] data = new byte[2];
            data[0] = (byte)Type;
            data[1] = BitConverter.GetBytes(KeyNo)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x21;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// No data, command 0x04.
        /// </summary>
        public void Desfire_GetKeySetting()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x04;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// One byte: the key number's low byte.
        /// </summary>
        public void Desfire_GetKeyVersion(Int32 KeyNo)
        {
            byte[] byFrame;
            byte[] data = new byte[1];
            data[0] = BitConverter.GetBytes(KeyNo)[0];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x03;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// No data, command 0x00.
        /// </summary>
        public void Desfire_GetVersion()
        {
            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x00;
                byte[] byFrame = m_objFrame.GetFrame(null);
                m_vSendFrame(byFrame);
            }
            catch { }
        }

        /// <summary>
        /// Exactly the first three bytes of AID go out as the payload.
        /// </summary>
        public void Desfire_SelectApplication(byte[] AID)
        {
            byte[] byFrame;

            byte[] data = new byte[3];
            for (int i = 0; i < 3; i++)
                data[i] = AID[i];

            try
            {
                m_objFrame.byCMD_Category = 0x05;
                m_objFrame.byCMD = 0x01;
                byFrame = m_objFrame.GetFrame(data);
                m_vSendFrame(byFrame);
            }
            catch { }
        }
    }
}
