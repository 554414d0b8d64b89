using System;

namespace DrameTor
{
    /// <summary>
    /// リトルエンディアン変換
    /// </summary>
    internal static class LittleEndian
    {
        /// <summary>
        /// UInt16→バイト配列(下位バイトが先頭)
        /// </summary>
        public static byte[] GetBytes(UInt16 value)
        {
            return new byte[] { (byte)value, (byte)(value >> 8) };
        }

        /// <summary>
        /// バイト配列→UInt16(下位バイトが先頭)
        /// </summary>
        /// <param name="src">バイト配列</param>
        /// <param name="start">配置開始</param>
        public static UInt16 ToUInt16(byte[] src, int start)
        {
            return (UInt16)(src[start] | (src[start + 1] << 8));
        }
    }
}
