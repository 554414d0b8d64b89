/*
 * Formats a byte array as uppercase two-digit hexadecimal pairs with no separator, so { 0x0A, 0xFF
 * } becomes "0AFF" and the text is twice the array length.
 */
using System;
using System.Text;

namespace DrameTor
{
    /// <summary>
    /// 16進文字列変換
    /// </summary>
    internal static class HexString
    {
        /// <summary>
        /// バイト配列→16進文字列(大文字2桁/バイト、区切りなし)
        /// </summary>
        /// <param name="src">バイト配列</param>
        /// <returns>16進文字列</returns>
        public static string ToString(byte[] src)
        {
            var str = new StringBuilder();
            foreach (byte item in src)
            {
                str.Append(item.ToString("X2"));
            }
            return str.ToString();
        }
    }
}
