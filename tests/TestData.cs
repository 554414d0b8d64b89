using System;
using System.IO;

namespace DrameTor.Tests
{
    /// <summary>
    /// ロガーのデータ(仕様パラメータ96バイト、補正値32バイト)をテストが作る
    /// </summary>
    internal static class TestData
    {
        /// <summary>
        /// 仕様パラメータ: 温度 分解能0.1 / -40.0〜125.0, 湿度 0〜100, 衝撃 分解能0.1 / 最大10.0, ver5.1
        /// </summary>
        public static byte[] Registers()
        {
            var reg = new byte[96];
            reg[7] = 10;                        // 温度分解能 1/10
            reg[34] = 1;                        // 湿度分解能 1/1
            // Sign and magnitude, little-endian: the top bit marks negative, and 0x0190 = 400. At
            // resolution 1/10 that gives -40.0.
            reg[37] = 0x90; reg[38] = 0x81;     // 温度下限 0x8190 = -400
            reg[39] = 0xE2; reg[40] = 0x04;     // 温度上限 1250
            reg[41] = 0xF0;                     // ブザー, 温度, 湿度, 衝撃
            reg[48] = 0x10;                     // 仮補正
            // Little-endian: 0x3E80 = 16000.
            reg[50] = 0x80; reg[51] = 0x3E;     // 温度測定数 16000
            reg[58] = 64;                       // メモリページ数
            reg[77] = 3;                        // デバイス種別
            reg[82] = 10;                       // 衝撃分解能 1/10
            reg[84] = 100;                      // 衝撃上限
            reg[89] = 100;                      // 湿度上限
            // Read back as "ver5.1" and as 0x5100.
            reg[95] = 0x51;                     // ver5.1
            return reg;
        }

        /// <summary>
        /// 補正値: 内蔵温度,内蔵湿度,外部温度,外部湿度,x,y,z の順の(係数,オフセット)、(-1,-1)=未設定(FF FF FF FF)
        /// </summary>
        public static byte[] Slots(params int[] values)
        {
            // values needs at least 14 ints. The 7 pairs fill 28 bytes, and the last 4 stay zero.
            var slots = new byte[32];
            for (int i = 0; i < 7; i++)
            {
                int coefficient = values[i * 2], offset = values[i * 2 + 1];
                // Each pair takes 4 bytes: the coefficient as 16-bit little-endian, the offset as
                // one signed byte, then 0xFF only for an unset pair. (998,-3) gives E6 03 FD 00,
                // and (-1,-1) gives FF FF FF FF.
                slots[i * 4] = (byte)coefficient;
                slots[i * 4 + 1] = (byte)(coefficient >> 8);
                slots[i * 4 + 2] = (byte)offset;
                slots[i * 4 + 3] = (byte)(coefficient == -1 ? 0xFF : 0x00);
            }
            return slots;
        }

        /// <summary>
        /// リポジトリのstubs/フォルダ
        /// </summary>
        public static string Stubs()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binaries to the first folder that contains stubs. If no
            // ancestor has one, dir becomes null and the loop throws.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs");
        }
    }
}
