using System;
using System.Security.Cryptography;

namespace CloudProviders.OneDrive.Misc
{
    /// <summary>
    /// OneDrive's QuickXorHash: every input byte is XORed into a 160-bit value at a bit offset that
    /// moves 11 bits per byte (wrapping at 160); at the end the input length, as a little-endian
    /// 64-bit number, is XORed into the last 8 bytes.
    /// </summary>
    public class QuickXorHash : HashAlgorithm
    {
        private const int WidthInBits = 160;
        private const int Shift = 11;

        private byte[] data = new byte[WidthInBits / 8];
        private long lengthSoFar;
        private int shiftSoFar;

        public QuickXorHash()
        {
            HashSizeValue = WidthInBits;
            Initialize();
        }

        public override void Initialize()
        {
            data = new byte[WidthInBits / 8];
            lengthSoFar = 0;
            shiftSoFar = 0;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (int i = ibStart; i < ibStart + cbSize; i++)
            {
                int b = array[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((b & (1 << bit)) == 0) continue;
                    int pos = (shiftSoFar + bit) % WidthInBits;
                    data[pos / 8] ^= (byte)(1 << (pos % 8));
                }
                shiftSoFar = (shiftSoFar + Shift) % WidthInBits;
            }
            lengthSoFar += cbSize;
        }

        protected override byte[] HashFinal()
        {
            byte[] result = (byte[])data.Clone();
            byte[] length = BitConverter.GetBytes(lengthSoFar);
            for (int i = 0; i < length.Length; i++)
                result[result.Length - length.Length + i] ^= length[i];
            return result;
        }
    }
}
