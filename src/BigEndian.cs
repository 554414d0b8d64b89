/*
 * Converts unsigned integers to byte arrays with the most significant byte first, whatever the
 * host byte order, by shifting and truncating; 0x12345678 gives 12 34 56 78.
 */
using System;

namespace DrameTor
{
    /// <summary>
    /// ビッグエンディアン変換
    /// </summary>
    internal static class BigEndian
    {
        /// <summary>
        /// UInt32→バイト配列(上位バイトが先頭)
        /// </summary>
        public static byte[] GetBytes(UInt32 value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// UInt16→バイト配列(上位バイトが先頭)
        /// </summary>
        public static byte[] GetBytes(UInt16 value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }
    }
}
