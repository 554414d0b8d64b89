/*
 * Extends the specification decode with the raw version value and two correction-support flags.
 * ResetProperties clears the new flags alongside the base ones, and ToSpecs runs the base decode
 * first because both new flags depend on SpecsTmpMaximum and SpecsFunctionBuzzer set there.
 */
using System;
namespace DrameTor.Logger.KT295U
{
    public class RegistersV2 : Registers
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        internal RegistersV2(KT295UComm obj)
            : base(obj)
        {
        }
        /// <summary>
        /// 出荷時ファームウェアバージョン値（未変換）
        /// </summary>
        public ushort SpecsVersionVal { get; set; }

        /// <summary>
        /// 機能 : センサー補正設定の可否フラグ
        /// </summary>
        public bool SpecsFunctionCorrectionSetting { get; protected set; }

        /// <summary>
        /// 機能 : 仮補正設定の可否フラグ
        /// </summary>
        public bool SpecsFunctionTrialCorrection { get; protected set; }

        /// <summary>
        /// プロパティリセット
        /// </summary>
        protected override void ResetProperties()
        {
            base.ResetProperties();
            this.SpecsFunctionTrialCorrection = false;
            this.SpecsFunctionCorrectionSetting = false;
        }

        /// <summary>
        /// バイト配列→プロパティ変換 | 仕様パラメータ全般
        /// </summary>
        /// <param name="src">バイト配列</param>
        /// <param name="start">配置開始</param>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
        protected override bool ToSpecs(byte[] src, int start)
        {
            // 既存アプリ互換処理
            bool ret;
            ret = base.ToSpecs(src, start);

            try
            {
                // The version byte is moved into the high byte of a 16-bit value, so byte 0x50
                // gives 20480, 0x46 gives 17920 and 0x40 gives 16384, the thresholds below.
                this.SpecsVersionVal = (ushort)(src[start + 95] << 8);


                // 機能フラグ
                if ((20480 < this.SpecsVersionVal)
                ||  ((17920 <= this.SpecsVersionVal) && (125 == this.SpecsTmpMaximum) && (SpecsFunctionBuzzer)))
                {
                    // Trial correction passes the version test and also needs bit 0x10 of byte
                    // start+48; e.g. byte 0x46 with maximum 125 and buzzer passes the test but
                    // still needs that bit.
                    byte mask8 = 0x10;
                    if (0 != (mask8 & src[start + 48]))
                    {
                        this.SpecsFunctionTrialCorrection = true;
                    }
                }
                // Correction setting has no bit check and a lower floor: byte 0x40 or higher with
                // maximum 125 and buzzer, or any version byte above 0x50.
                if ((20480 < this.SpecsVersionVal)
                || ((16384 <= this.SpecsVersionVal) && (125 == this.SpecsTmpMaximum) && (SpecsFunctionBuzzer)))
                {
                    this.SpecsFunctionCorrectionSetting = true;
                }

                return true;
            }
            catch (Exception ex)
            {
                m_oComm.ErrMsg = ex.Message;
                return false;
            }
        }
    }
}
