/*
 * Checks the exact frame each command method leaves in Package when output is stopped, one case
 * per command family, and that bad arguments leave Package null. Hex is shared with the other test
 * classes. The assembly attribute turns off parallel runs, since USBInterface keeps its buffer in
 * a static list shared by every reader.
 */
using System;
using Lib_MP_Communication;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lib_MP_Communication.Tests
{
    public class FrameTests
    {
        internal static string Hex(byte[] byData)
        {
            // A null array maps to a null string, so Assert.Null can detect a command that built
            // nothing.
            return byData == null ? null : BitConverter.ToString(byData).Replace("-", "");
        }

        private static string Frame(Action<cls_MP_SDK> actCommand)
        {
            cls_MP_SDK objReader = new cls_MP_SDK("COM1");
            // With output stopped, the frame is only built and stored, so nothing goes to COM1.
            objReader.bStopOutput = true;
            actCommand(objReader);
            return Hex(objReader.Package);
        }

        [Fact]
        public void EachCommandFamilyBuildsItsFrame()
        {
            byte[] byKey = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            byte[] byDFKey = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F };

            // Each frame is AE 00, a length of data + 2, category, command, data, and then an XOR
            // of all earlier bytes. The baud rate 115200 = 0x01C200 is sent as three big-endian
            // bytes, so the length is 05.
            Assert.Equal("AE0005001501C2007D", Frame(r => r.General_Baudrate(115200)));
            // With no data, the length is 02 and the check byte is AE ^ 00 ^ 02 ^ 01 ^ 00 = AD.
            Assert.Equal("AE00020100AD", Frame(r => r.ISO14443A_GetUID()));
            // After block 4, key type 01 and the six key bytes, the value 0x01020304 goes out low
            // byte first as 04 03 02 01.
            Assert.Equal("AE000E01170401FFFFFFFFFFFF04030201B7", Frame(r => r.ISO14443A_Mifare_Increase(4, cls_MP_SDK.MiafreKeyType.KeyB, byKey, 0x01020304)));
            Assert.Equal("AE0007011B0501020304B2", Frame(r => r.ISO14443A_NTag_WritePage(5, new byte[] { 1, 2, 3, 4 })));
            Assert.Equal("AE0003010C02A2", Frame(r => r.Topaz_ReadBlock(2)));
            Assert.Equal("AE000403030103A8", Frame(r => r.ISO15693_ReadMultiple(1, 3)));
            Assert.Equal("AE000B0402010102030405060708AA", Frame(r => r.PicoTag_Write(1, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 })));
            Assert.Equal("AE0003020A02A7", Frame(r => r.ISO14443B_Cepas_GetTransactionRecord(2)));
            Assert.Equal("AE00070207070A0B0C0DAB", Frame(r => r.ISO14443B_SRI_Write(7, new byte[] { 0x0A, 0x0B, 0x0C, 0x0D })));
            Assert.Equal("AE00050700FFFF00AC", Frame(r => r.Felica_GetUID(new byte[] { 0xFF, 0xFF }, 0x00)));
            // The four APDU bytes are sent as they are, so the length is 4 + 2 = 06.
            Assert.Equal("AE0006060100A404000F", Frame(r => r.ISO7816_APDU(new byte[] { 0x00, 0xA4, 0x04, 0x00 })));
            Assert.Equal("AE0003080001A4", Frame(r => r.P2P_SetMode(cls_MP_SDK.P2P_Mode.Target)));
            Assert.Equal("AE0009051F011000002000008C", Frame(r => r.Desfire_ReadData(1, 0x10, 0x20)));
            Assert.Equal("AE00020800A4", Frame(r => r.EPassport_ChallengeTypeA()));
            // The length 0x23 = 35 is 33 data bytes plus 2.
            Assert.Equal("AE00230520010401A0A1A2A3A4A50200123456010010000102030405060708090A0B0C0D0E0FCE",
                Frame(r => r.ConfigForDT(1, 4, cls_MP_SDK.MiafreKeyType.KeyB, new byte[] { 0xA0, 0xA1, 0xA2, 0xA3, 0xA4, 0xA5 }, byDFKey,
                    cls_MP_SDK.DesfireAuthType.AES, 0, 1, 0, 0x10, new byte[] { 0x12, 0x34, 0x56 })));
        }

        [Fact]
        public void CheckedArgumentsDecideWhatIsSent()
        {
            // A three-byte key where six are expected builds no frame.
            Assert.Null(Frame(r => r.ISO14443A_Mifare_Read(4, cls_MP_SDK.MiafreKeyType.KeyA, new byte[] { 0xFF, 0xFF, 0xFF })));
            // Null data is accepted here, and the frame carries one data byte 00.
            Assert.Equal("AE0003000A00A7", Frame(r => r.General_OutputInterface(cls_MP_SDK.OutputInterface.RS232, null)));
            // A three-byte key is refused, and no frame is built.
            Assert.Null(Frame(r => r.ISO14443B_JDL_Auth(new byte[] { 1, 2, 3 })));
        }
    }
}
