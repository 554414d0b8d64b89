/*
 * Reads the logger's specification area, blocks 0 to 5, through the reader connection inherited
 * from KT295FComm, and decodes it into resolutions, ranges, counts, a firmware version string and
 * feature flags. Read first restores defaults with ResetProperties, then fetches all six blocks
 * into one buffer with CommunicationThruRead. ToSpecs then picks fields out of that buffer by
 * fixed byte offset. The order matters because ToSpecs divides the resolutions and only ever sets
 * flags to true, and both rely on freshly reset values.
 */
using System;
namespace DrameTor.Logger.KT295F
{
    public class RegisterSpecs : KT295FComm
    {
        /// <summary>
        /// 使用デバイス種別
        /// </summary>
        public int SpecsTypeNum { get; protected set; }

        /// <summary>
        /// 制御分解能 : 温度
        /// </summary>
        public decimal SpecsTmpResolution { get; protected set; }

        /// <summary>
        /// 測定下限値 : 温度
        /// </summary>
        public decimal SpecsTmpMinimum { get; protected set; }

        /// <summary>
        /// 測定上限値 : 温度
        /// </summary>
        public decimal SpecsTmpMaximum { get; protected set; }

        /// <summary>
        /// 最大小計測定数 : 温度
        /// </summary>
        public int SpecsTmpCount { get; protected set; }

        /// <summary>
        /// 制御分解能 : 湿度
        /// </summary>
        public decimal SpecsHmdResolution { get; protected set; }

        /// <summary>
        /// 測定下限値 : 湿度
        /// </summary>
        public decimal SpecsHmdMinimum { get; protected set; }

        /// <summary>
        /// 測定上限値 : 湿度
        /// </summary>
        public decimal SpecsHmdMaximum { get; protected set; }

        /// <summary>
        /// 最大小計測定数 : 湿度
        /// </summary>
        public int SpecsHmdCount { get; protected set; }

        /// <summary>
        /// 制御分解能 : 衝撃
        /// </summary>
        public decimal SpecsShkResolution { get; protected set; }

        /// <summary>
        /// 測定下限値 : 衝撃
        /// </summary>
        public decimal SpecsShkMinimum { get; protected set; }

        /// <summary>
        /// 測定上限値 : 衝撃
        /// </summary>
        public decimal SpecsShkMaximum { get; protected set; }

        /// <summary>
        /// 最大小計測定数 : 衝撃
        /// </summary>
        public int SpecsShkCount { get; protected set; }

        /// <summary>
        /// 現設定 : 開始トリガー設定回数
        /// </summary>
        public int SpecsStartCount { get; protected set; }

        /// <summary>
        /// 最大メモリページ数
        /// </summary>
        public int SpecsMemoPageCount { get; protected set; }

        /// <summary>
        /// 出荷時ファームウェアバージョン値
        /// </summary>
        public string SpecsVersion { get; protected set; }

        /// <summary>
        /// 機能 : 強制終了
        /// </summary>
        public bool SpecsFunctionPowerOff { get; protected set; }

        /// <summary>
        /// 機能 : スタートキー有無
        /// </summary>
        public bool SpecsFunctionStartKey { get; protected set; }

        /// <summary>
        /// 機能 : ブザー機能
        /// </summary>
        public bool SpecsFunctionBuzzer { get; protected set; }

        /// <summary>
        /// 機能 : 温度センサフラグ
        /// </summary>
        public bool SpecsFunctionTemp { get; protected set; }

        /// <summary>
        /// 機能 : 湿度センサフラグ
        /// </summary>
        public bool SpecsFunctionHumi { get; protected set; }

        /// <summary>
        /// 機能 : 衝撃センサフラグ
        /// </summary>
        public bool SpecsFunctionShock { get; protected set; }

        /// <summary>
        /// 機能 : ローリングオーバー
        /// </summary>
        public bool SpecsFunctionRollOver { get; protected set; }

        /// <summary>
        /// 機能 : LCD
        /// </summary>
        public bool SpecsFunctionLcd { get; protected set; }

        /// <summary>
        /// 機能 : 再スタート
        /// </summary>
        public bool SpecsFunctionReStart { get; protected set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RegisterSpecs(ref DrameTor.NFC.PaSoRi.RCS330 obj)
            : base(ref obj)
        {
            // Gives every property its default before any Read: 1 for resolutions, 0 for ranges
            // and counts, and false for flags.
            ResetProperties();
        }

        /// <summary>
        /// プロパティリセット
        /// </summary>
        private void ResetProperties()
        {
            this.SpecsTypeNum = 0;
            // Resolutions start at one because ToSpecs divides this value by the raw divisor;
            // without a reset, a second read with divisor 10 would turn 0.1 into 0.01.
            this.SpecsTmpResolution = decimal.One;
            this.SpecsTmpMinimum = decimal.Zero;
            this.SpecsTmpMaximum = decimal.Zero;
            this.SpecsTmpCount = 0;
            this.SpecsHmdResolution = decimal.One;
            this.SpecsHmdMinimum = decimal.Zero;
            this.SpecsHmdMaximum = decimal.Zero;
            this.SpecsHmdCount = 0;
            this.SpecsShkResolution = decimal.One;
            this.SpecsShkMinimum = decimal.Zero;
            this.SpecsShkMaximum = decimal.Zero;
            this.SpecsShkCount = 0;
            this.SpecsStartCount = 0;
            this.SpecsMemoPageCount = 0;
            this.SpecsVersion = "";
            this.SpecsFunctionPowerOff = false;
            this.SpecsFunctionStartKey = false;
            this.SpecsFunctionBuzzer = false;
            this.SpecsFunctionTemp = false;
            this.SpecsFunctionHumi = false;
            this.SpecsFunctionShock = false;
            this.SpecsFunctionRollOver = false;
            this.SpecsFunctionLcd = false;
            this.SpecsFunctionReStart = false;
        }

        /// <summary>
        /// バイト配列→プロパティ変換 | 仕様パラメータ全般
        /// </summary>
        /// <param name="src">バイト配列</param>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
        private bool ToSpecs(byte[] src)
        {
            ushort mask = 0x8000;
            // BitConverter reads in host byte order, low byte first on little-endian machines;
            // masking off bit 15 leaves the divisor, so a raw 10 gives a temperature resolution of
            // 1/10 = 0.1. A zero divisor makes the decimal division throw, which Read turns into
            // false.
            ushort value = BitConverter.ToUInt16(src, 7);
            this.SpecsTmpResolution /= (value & (0x8000 ^ 0xFFFF));
            // Humidity uses the low 7 bits of a single byte as its divisor in the same way.
            this.SpecsHmdResolution /= (src[34] & 0x7F);

            mask = 0x8000;
            // Bit 15 is a sign flag and bits 0 to 14 hold the magnitude, not two's complement:
            // with resolution 0.1, a raw 0x8190 gives -400 * 0.1 = -40.0 and 0x0190 gives 40.0.
            // The maximum at offset 39 uses the same layout.
            value = BitConverter.ToUInt16(src, 37);
            if (0 != (mask & value))
            {
                this.SpecsTmpMinimum = 0;
                this.SpecsTmpMinimum -= (value & (0x8000 ^ 0xFFFF));
            }
            else
            {
                this.SpecsTmpMinimum = (value & (0x8000 ^ 0xFFFF));
            }
            this.SpecsTmpMinimum *= this.SpecsTmpResolution;

            mask = 0x8000;
            value = BitConverter.ToUInt16(src, 39);
            if (0 != (mask & value))
            {
                this.SpecsTmpMaximum = 0;
                this.SpecsTmpMaximum -= (value & (0x8000 ^ 0xFFFF));
            }
            else
            {
                this.SpecsTmpMaximum = (value & (0x8000 ^ 0xFFFF));
            }
            this.SpecsTmpMaximum *= this.SpecsTmpResolution;

            // Counts are 16-bit values in host byte order; the memory page count and device type
            // are single bytes.
            this.SpecsTmpCount = BitConverter.ToUInt16(src, 50);
            this.SpecsHmdCount = BitConverter.ToUInt16(src, 52);
            this.SpecsShkCount = BitConverter.ToUInt16(src, 54);
            this.SpecsStartCount = BitConverter.ToUInt16(src, 56);
            this.SpecsMemoPageCount = src[58];
            this.SpecsTypeNum = src[77];

            // Shock resolution and maximum come from 7-bit byte fields, scaled like humidity; the
            // shock minimum is not taken from the data and is fixed at zero.
            this.SpecsShkResolution /= (src[82] & 0x7F);
            this.SpecsShkMaximum = (src[84] & 0x7F);
            this.SpecsShkMaximum *= this.SpecsShkResolution;

            this.SpecsShkMinimum = decimal.Zero;

            // Humidity range bytes hold unsigned 7-bit values multiplied by the humidity
            // resolution, so a raw 80 with divisor 2 becomes 40.
            this.SpecsHmdMinimum = (src[88] & 0x7F);
            this.SpecsHmdMinimum *= this.SpecsHmdResolution;
            this.SpecsHmdMaximum = (src[89] & 0x7F);
            this.SpecsHmdMaximum *= this.SpecsHmdResolution;

            // The two nibbles of byte 95 become major and minor hex digits, so 0x12 yields
            // "ver1.2" and 0x1A yields "ver1.A".
            this.SpecsVersion = "ver" + (src[95] >> 4).ToString("X1") + "." + (src[95] & 0x0F).ToString("X1");

            // 機能フラグ

            byte mask8 = 0x80;
            // Byte 41 packs six feature bits: 0x80 buzzer, 0x40 temperature, 0x20 humidity, 0x10
            // shock, 0x08 roll-over and 0x01 LCD; bits 0x04 and 0x02 are not examined. Flags are
            // only set, never cleared, so they depend on ResetProperties having run.
            if (0 != (mask8 & src[41]))
            {
                this.SpecsFunctionBuzzer = true;
            }

            mask8 = 0x40;
            if (0 != (mask8 & src[41]))
            {
                this.SpecsFunctionTemp = true;
            }

            mask8 = 0x20;
            if (0 != (mask8 & src[41]))
            {
                this.SpecsFunctionHumi = true;
            }

            mask8 = 0x10;
            if (0 != (mask8 & src[41]))
            {
                this.SpecsFunctionShock = true;
            }

            mask8 = 0x08;
            if (0 != (mask8 & src[41]))
            {
                this.SpecsFunctionRollOver = true;
            }

            mask8 = 0x01;
            if (0 != (mask8 & src[41]))
            {
                this.SpecsFunctionLcd = true;
            }

            // Byte 48 supplies the power-off flag in bit 0x80 and the start-key flag in bit 0x40.
            mask8 = 0x80;
            if (0 != (mask8 & src[48]))
            {
                this.SpecsFunctionPowerOff = true;
            }

            mask8 = 0x40;
            if (0 != (mask8 & src[48]))
            {
                this.SpecsFunctionStartKey = true;
            }

            // Restart support is reported as true regardless of the data read.
            this.SpecsFunctionReStart = true;

            return true;
        }

        /// <summary>
        /// 仕様パラメータ(ブロック0〜5)の読込
        /// </summary>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
        public bool Read()
        {
            try
            {
                // Restoring defaults here makes each Read independent of the previous one, because
                // ToSpecs divides resolutions and only raises flags.
                ResetProperties();

                int[] blocks = { 0, 1, 2, 3, 4, 5 };
                // The buffer holds all six blocks back to back; ToSpecs reads offsets up to 95, so
                // a shorter buffer would throw and be reported as false.
                byte[] packet = new byte[blocks.Length * DrameTor.NFC.PaSoRi.RCS330.PacketBytes];
                if (!CommunicationThruRead(blocks, ref packet))
                {
                    // After a communication failure the properties stay at their reset defaults.
                    return false;
                }
                // 変換
                return ToSpecs(packet);
            }
            catch (Exception)
            {
                // Every exception, whether from communication or decoding, is reported only as
                // false, and the properties may then be partly decoded.
                return false;
            }
        }
    }
}
