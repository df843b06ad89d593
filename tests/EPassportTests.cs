/*
 * Runs Basic Access Control and then secure-messaging reads on a reader with fixed challenges and
 * card answers. Authenticated checks the mutual-authentication command and feeds the card's answer
 * back. Answer encrypts plain data into the form a card returns, so the chunked face-image read
 * can be driven. Each test then checks exact protected APDUs, which depend on the send counter, or
 * checks that a length field larger than the answer throws.
 */
using System;
using System.Security.Cryptography;
using Lib_MP_Communication;
using Xunit;

namespace Lib_MP_Communication.Tests
{
    // Values of the worked example of ICAO Doc 9303 part 11, appendix D.
    public class EPassportTests
    {
        private const string MRZ = "L898902C<369080619406236";

        private static byte[] Bytes(string strHex)
        {
            // Two hex digits make one byte, so an odd trailing digit would be dropped.
            byte[] byData = new byte[strHex.Length / 2];
            for (int i = 0; i < byData.Length; i++)
                byData[i] = Convert.ToByte(strHex.Substring(i * 2, 2), 16);
            return byData;
        }

        private static cls_MP_SDK Authenticated()
        {
            cls_MP_SDK objReader = new cls_MP_SDK("COM1");
            // The command is built from the challenge and the MRZ string. The card's answer to it
            // goes to EPassport_Authenticate2 on the same reader, and that reader then protects
            // the later commands.
            Assert.Equal("008200002872C29C2371CC9BDB65B779B8E8D37B29ECC154AA56A8799FAE2F498F76ED92F25F1448EEA8AD90A728",
                FrameTests.Hex(objReader.EPassport_Authenticate1("4608F91988702212", MRZ)));
            objReader.EPassport_Authenticate2(Bytes("46B9342A41396CD7386BF5803104D7CEDC122B9132139BAF2EEDC94EE178534F2F2D235D074D7449"));
            return objReader;
        }

        // A secure-messaging answer: 87 (long form when bLong) with the data encrypted under KSenc, then 99 and 8E.
        private static byte[] Answer(byte[] byPlain, bool bLong)
        {
            // The padding always adds at least one byte: a 0x80 marker followed by zeros up to a
            // multiple of 8. For example, 4 plain bytes give 8, 212 give 216 and 88 give 96.
            byte[] byPadded = new byte[(byPlain.Length / 8 + 1) * 8];
            Array.Copy(byPlain, byPadded, byPlain.Length);
            byPadded[byPlain.Length] = 0x80;

            TripleDES objDes = TripleDES.Create();
            // This key has to match the session key the reader holds after Authenticated, or the
            // reader could not decrypt these answers.
            objDes.Key = Bytes("979EC13B1CBFE9DCD01AB0FED307EAE5");
            objDes.Mode = CipherMode.CBC;
            objDes.Padding = PaddingMode.None;
            // An all-zero IV with no automatic padding, because the padding is added by hand
            // above.
            objDes.IV = new byte[8];
            byte[] byCipher = objDes.CreateEncryptor().TransformFinalBlock(byPadded, 0, byPadded.Length);

            // The length counts the ciphertext plus the 01 padding-indicator byte. For example,
            // 216 + 1 = 217 gives D9, and 8 + 1 gives 09.
            string strLen = (byCipher.Length + 1).ToString("X2");
            // With bLong, the 81 prefix gives the long form that a length above 127 needs.
            string strDO87 = (bLong ? "8781" : "87") + strLen + "01" + FrameTests.Hex(byCipher);
            // A 99 status object, an 8E object and the status word 90 00 follow the data.
            return Bytes(strDO87 + "990290008E0800000000000000009000");
        }

        [Fact]
        public void ReadsEFComOverSecureMessaging()
        {
            cls_MP_SDK objReader = Authenticated();

            Assert.Equal("0CA4020C158709016375432908C044F68E08BF8B92D635FF24F800", FrameTests.Hex(objReader.SelectFile("1E")));
            // The answer to the select is never passed back to the reader, so the counter is
            // stepped by hand before the next command is protected.
            objReader.IncreaseSSCWith1();
            Assert.Equal("0CB000000D9701048E08ED6705417E96BA5500", FrameTests.Hex(objReader.ReadData1()));
            // AnalyzeRead1 takes the answer to the 4-byte first read and returns the next read at
            // offset 4. That read asks for 0x12 = 18 bytes, which is the 22-byte object, tag 60
            // with length 0x14, less the 4 bytes already read.
            Assert.Equal("0CB000040D9701128E082EA28A70F3C7B53500",
                FrameTests.Hex(objReader.AnalyzeRead1(Bytes("8709019FF0EC34F9922651990290008E08AD55CC17140B2DED9000"))));
            // AnalyzeRead2 returns the decrypted plain bytes of the whole object.
            Assert.Equal("60145F0104303130365F36063034303030305C026175",
                FrameTests.Hex(objReader.AnalyzeRead2(Bytes("871901FB9235F4E4037F2327DCC8964F1F9B8C30F42C8E2FFF224A990290008E08C8B2787EAEA07D749000"))));
        }

        [Fact]
        public void CounterKeepsItsLeadingZero()
        {
            // The challenge and card answer differ from Authenticated's, and they give a counter
            // with a leading zero. The expected MAC covers the counter, so losing that zero would
            // change the APDU.
            cls_MP_SDK objReader = new cls_MP_SDK("COM1");
            objReader.EPassport_Authenticate1("4608F91908702212", MRZ);
            objReader.EPassport_Authenticate2(Bytes("FA29B4774349EBC63FD83D0B9540622AF22B41FA54D9904662F326370F47942E88937933F8A698FB"));

            Assert.Equal("0CA4020C158709016375432908C044F68E08BEE88641AE8A593D00", FrameTests.Hex(objReader.SelectFile("1E")));
        }

        [Fact]
        public void ReadsTheFaceImageInChunks()
        {
            // The 300 image bytes are split into a 212-byte chunk and an 88-byte chunk, matching
            // the read size the reader asks for.
            byte[] byImage = new byte[300];
            for (int i = 0; i < byImage.Length; i++)
                byImage[i] = (byte)(i * 7);
            byte[] byFirst = new byte[212];
            byte[] bySecond = new byte[88];
            Array.Copy(byImage, byFirst, 212);
            Array.Copy(byImage, 212, bySecond, 0, 88);

            cls_MP_SDK objReader = Authenticated();
            objReader.SelectFile("02");
            objReader.IncreaseSSCWith1();
            objReader.ReadData1();

            // The header 75 82 01 2C announces 0x012C = 300 bytes, and the returned read asks for
            // 0xD4 = 212 bytes at offset 4.
            byte[] byRead = objReader.AnalyzeRead1_ForDG2(Answer(new byte[] { 0x75, 0x82, 0x01, 0x2C }, false));
            Assert.StartsWith("0CB000040D9701D48E08", FrameTests.Hex(byRead));
            Assert.Equal("7582012C", FrameTests.Hex(objReader.GetEPHeader()).Substring(0, 8));
            Assert.Equal(300, objReader.GetImageSize());

            Assert.Equal(byFirst, objReader.AnalyzeRead2_ForDG2(Answer(byFirst, true)));
            // The image size left to read is 300 - 212 = 88.
            Assert.Equal(88, objReader.GetImageSize());

            // The next read starts at 0xD8 = 216, which is 4 header bytes plus 212 image bytes.
            Assert.StartsWith("0CB000D80D9701D48E08", FrameTests.Hex(objReader.IncreaseImageOffest()));
            Assert.Equal(bySecond, objReader.AnalyzeRead2_ForDG2(Answer(bySecond, true)));
            // The size is below zero after the last chunk, so a caller can test that value to stop
            // reading.
            Assert.True(objReader.GetImageSize() < 0);
        }

        [Fact]
        public void AnswerLongerThanItsBytesIsRefused()
        {
            cls_MP_SDK objReader = Authenticated();

            // 87 20 announces 32 bytes, but only 8 follow before the status.
            Assert.Throws<ArgumentException>(() => objReader.AnalyzeRead1(Bytes("8720019FF0EC34F99226519000")));
            // The long-form 81 FF announces 255 bytes, far more than are present.
            Assert.Throws<ArgumentException>(() => objReader.AnalyzeRead2_ForDG2(Bytes("8781FF019FF0EC34F99226519000")));
        }
    }
}
