/*
 * Checks the reader's calculations against fixed expected values: key diversification from a card
 * UID, generation of keys A and B, names for error codes, and decimal card-number conversions. No
 * connection is opened, since these methods only compute.
 */
using System;
using Lib_MP_Communication;
using Xunit;

namespace Lib_MP_Communication.Tests
{
    // Expected values computed outside the code.
    public class CalculationTests
    {
        /// <summary>
        /// This seven-byte UID is shared by all three diversification cases.
        /// </summary>
        private static readonly byte[] UID = { 0x04, 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6 };
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own reader and
        /// key fields.
        /// </summary>
        private readonly cls_MP_SDK m_objReader = new cls_MP_SDK("COM1");

        [Fact]
        public void DiversifiesCardKeys()
        {
            Assert.Equal("4662477318051C3B4FB5605763CF601E", FrameTests.Hex(m_objReader.DT_CalculateKey(UID, new byte[] { 0x00, 0x00, 0x00 })));
            // Only the three-byte value differs from the first case, and the result changes, so
            // that value enters the derivation.
            Assert.Equal("705A54D571151014EDF11886603429BF", FrameTests.Hex(m_objReader.DT_CalculateKey(UID, new byte[] { 0x12, 0x34, 0x56 })));
            // Adding a 16-byte key as the third argument gives a third result, so a supplied key
            // is used in place of whatever the two-argument form uses.
            Assert.Equal("16E6C0767058DC631460DFF720A0344E", FrameTests.Hex(m_objReader.DT_CalculateKey(UID, new byte[] { 0x12, 0x34, 0x56 },
                new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F })));
        }

        [Fact]
        public void GeneratesKeysAAndB()
        {
            // The keys are read back from the public fields m_byKeyA and m_byKeyB after the call,
            // not from a return value.
            m_objReader.GeneralKey();
            Assert.Equal("C4154495F8A40195EB00082BDCBC248E", FrameTests.Hex(m_objReader.m_byKeyA));
            Assert.Equal("C04815894679D9F1758E8F2DD2804F71", FrameTests.Hex(m_objReader.m_byKeyB));

            // A two-byte argument gives the same keys as no argument, while the three-byte one
            // below changes both.
            m_objReader.GeneralKey(new byte[] { 0x12, 0x34 });
            Assert.Equal("C4154495F8A40195EB00082BDCBC248E", FrameTests.Hex(m_objReader.m_byKeyA));
            Assert.Equal("C04815894679D9F1758E8F2DD2804F71", FrameTests.Hex(m_objReader.m_byKeyB));

            m_objReader.GeneralKey(new byte[] { 0x12, 0x34, 0x56 });
            Assert.Equal("96B4164AD9DDB893E2EFC79697FD5A07", FrameTests.Hex(m_objReader.m_byKeyA));
            Assert.Equal("03C7D7D59D043901CB0DA9279016CABA", FrameTests.Hex(m_objReader.m_byKeyB));
        }

        [Fact]
        public void NamesErrorCodes()
        {
            Assert.Equal("(No Response)", m_objReader.GetReaderErrorName(0xE0));
            // Any code missing from either table comes back as "(None)" and not as an error.
            Assert.Equal("(None)", m_objReader.GetReaderErrorName(0x42));
            Assert.Equal("(AUTHENTICATION_ERROR)", m_objReader.GetDesfireErrorName(0xAE));
            Assert.Equal("(None)", m_objReader.GetDesfireErrorName(0x42));
        }

        [Fact]
        public void ConvertsCardNumbers()
        {
            // Five bytes become a ten-digit decimal string, and ten bytes in the next case also
            // give ten digits.
            Assert.Equal("1620736333", m_objReader.ConvertFile1(new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9A }));
            Assert.Equal("5566778899", m_objReader.ConvertFile2(new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99 }));
        }
    }
}
