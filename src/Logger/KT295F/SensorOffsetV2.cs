using System;

namespace DrameTor.Logger.KT295F
{
    /// <summary>
    /// センサー補正値(非接触通信用/USB通信用)
    /// </summary>
    public class SensorOffsetV2 : SensorOffsetBase
    {
        /// <summary>
        /// 【通信クラス】
        /// </summary>
        protected KT295FComm m_oComm = null;

        /// <summary>
        /// センサー番号→ブロック内の配置(内蔵温度,内蔵湿度,外部温度,外部湿度,加速度x/y/z軸の順に4バイトずつ)
        /// </summary>
        private static readonly int[] m_slot = { 0, 2, 1, 3, 4, 5, 6 };

        /// <summary>
        /// センサー補正値(基準値)のブロック
        /// </summary>
        private static readonly int[] m_blockAdjust = { 6, 7 };

        /// <summary>
        /// 現在の仮補正値のブロック
        /// </summary>
        private static readonly int[] m_blockTrial = { 8, 9 };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SensorOffsetV2(ref DrameTor.NFC.PaSoRi.RCS330 obj)
        {
            m_oComm = new KT295FComm(ref obj);
        }

        /// <summary>
        /// バイト配列→プロパティ変換
        /// </summary>
        /// <param name="src">バイト配列</param>
        /// <param name="conf">設定済みの補正値を適用するかどうか(基準値=true , 仮補正値=false)</param>
        private void ToValues(byte[] src, bool conf)
        {
            // 配置調整
            if (CheckNotSetting(src, 0))
            {
                this.TmpConfIS = conf;
                this.TmpCoefIS = ToCoefVal(src, 0);
                this.TmpOffsetIS = ToOffsetVal(src, 2);
            }

            // 配置調整
            if (CheckNotSetting(src, 4))
            {
                this.HmdConfIS = conf;
                this.HmdCoefIS = ToCoefVal(src, 4);
                this.HmdOffsetIS = ToOffsetVal(src, 6);
            }

            // 配置調整
            if (CheckNotSetting(src, 8))
            {
                this.TmpConfOS = conf;
                this.TmpCoefOS = ToCoefVal(src, 8);
                this.TmpOffsetOS = ToOffsetVal(src, 10);
            }

            // 配置調整
            if (CheckNotSetting(src, 12))
            {
                this.HmdConfOS = conf;
                this.HmdCoefOS = ToCoefVal(src, 12);
                this.HmdOffsetOS = ToOffsetVal(src, 14);
            }

            // 配置調整
            if (CheckNotSetting(src, 16))
            {
                this.ShkConfX = conf;
                this.ShkCoefX = ToCoefVal(src, 16);
                this.ShkOffsetX = ToOffsetVal(src, 18);
            }

            // 配置調整
            if (CheckNotSetting(src, 20))
            {
                this.ShkConfY = conf;
                this.ShkCoefY = ToCoefVal(src, 20);
                this.ShkOffsetY = ToOffsetVal(src, 22);
            }

            // 配置調整
            if (CheckNotSetting(src, 24))
            {
                this.ShkConfZ = conf;
                this.ShkCoefZ = ToCoefVal(src, 24);
                this.ShkOffsetZ = ToOffsetVal(src, 26);
            }
        }

        /// <summary>
        /// [通信] ブロックの補正値の読込
        /// </summary>
        /// <param name="blocks">ブロック番号</param>
        /// <param name="conf">設定済みの補正値を適用するかどうか(基準値=true , 仮補正値=false)</param>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
        private bool ReadBlocks(int[] blocks, bool conf)
        {
            try
            {
                ResetProperties();

                byte[] packet = new byte[blocks.Length * DrameTor.NFC.PaSoRi.RCS330.PacketBytes];
                if (!m_oComm.CommunicationThruRead(blocks, ref packet))
                {
                    return false;
                }
                // 変換
                ToValues(packet, conf);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// [通信] ブロックの補正値の設定
        /// </summary>
        /// <param name="blocks">ブロック番号</param>
        /// <param name="num"> センサー番号 </param>
        /// <param name="coefficient"> 補正トリムの値 </param>
        /// <param name="offset"> 補正オフセットの値 </param>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
        private bool WriteBlocks(int[] blocks, short num, short coefficient, short offset)
        {
            try
            {
                // 引数チェック
                if (0 > num || 7 <= num)
                {
                    return false;
                }

                // 引数チェック
                if (1 > coefficient || 2000 <= coefficient)
                {
                    return false;
                }

                // 引数チェック
                if (-128 > offset || 127 < offset)
                {
                    return false;
                }

                byte[] packet = new byte[blocks.Length * DrameTor.NFC.PaSoRi.RCS330.PacketBytes];
                if (!m_oComm.CommunicationThruRead(blocks, ref packet))
                {
                    return false;
                }

                // 設定パケットの生成
                byte[] targetCoefficient = BitConverter.GetBytes(coefficient);
                int start = m_slot[num] * 4;
                packet[start] = targetCoefficient[0];
                packet[start + 1] = targetCoefficient[1];
                packet[start + 2] = (byte)offset;

                if (!m_oComm.CommunicationThruWrite(blocks, packet))
                {
                    return false;
                }

                // 書込み確認
                byte[] verify = new byte[packet.Length];
                if (!m_oComm.CommunicationThruRead(blocks, ref verify))
                {
                    return false;
                }
                return m_oComm.BlockDataCompare(verify, 0, packet, 0, packet.Length);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// [通信] センサー補正値(基準値)の読込
        /// </summary>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
        public override bool Read()
        {
            return ReadBlocks(m_blockAdjust, true);
        }

        /// <summary>
        /// [通信] センサー補正値(基準値)の設定
        /// </summary>
        /// <param name="num"> センサー番号 </param>
        /// <param name="coefficient"> 補正トリムの基準値 </param>
        /// <param name="offset"> 補正オフセットの基準値 </param>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
        public override bool Write(short num, short coefficient, short offset)
        {
            return WriteBlocks(m_blockAdjust, num, coefficient, offset);
        }

        /// <summary>
        /// [通信] 現在の仮補正値の読込
        /// </summary>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
        public override bool ReadNow()
        {
            return ReadBlocks(m_blockTrial, false);
        }

        /// <summary>
        /// [通信] 現在の仮補正値の設定
        /// </summary>
        /// <param name="num"> センサー番号 </param>
        /// <param name="coefficient"> 補正トリムの値 </param>
        /// <param name="offset"> 補正オフセットの値 </param>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
        public override bool WriteTrial(short num, short coefficient, short offset)
        {
            return WriteBlocks(m_blockTrial, num, coefficient, offset);
        }
    }
}
