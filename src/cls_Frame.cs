using System;

namespace Lib_MP_Communication
{
    public class cls_Frame
    {
        public byte byCMD_Category;
        public byte byCMD;

        // Command frame: 0xAE, 0x00, LEN (data length + 2), category, command, data..., BCC (XOR of every byte before it)
        public byte[] GetFrame(byte[] data)
        {
            int i32DataLen = (data == null) ? 0 : data.Length;
            byte[] byFrame = new byte[i32DataLen + 6];

            byFrame[0] = 0xAE;
            byFrame[1] = 0x00;
            byFrame[2] = (byte)(i32DataLen + 2);
            byFrame[3] = byCMD_Category;
            byFrame[4] = byCMD;

            for (int i = 0; i < i32DataLen; i++)
                byFrame[i + 5] = data[i];

            byte byBCC = 0x00;
            for (int i = 0; i < byFrame.Length - 1; i++)
                byBCC ^= byFrame[i];
            byFrame[byFrame.Length - 1] = byBCC;

            return byFrame;
        }
    }
}
