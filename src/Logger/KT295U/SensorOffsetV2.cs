/*
 * Reads and writes sensor correction values, a coefficient and an offset for each of seven groups,
 * over the shared communication object. Read and ReadNow send fixed ASCII commands, accept status
 * 0x00 or 0xFB in the first of 33 response bytes, and decode from index 1 with ToValues or
 * ToValuesNow. Write and WriteTrial check their arguments, then build a request of a code byte,
 * the values, a checksum and an ASCII command name, and expect a single status byte back. Each of
 * the four public methods makes at most two Cmd calls and reports failure with a false return,
 * catching exceptions into ErrMsg.
 */
using System;
using System.Text;

namespace DrameTor.Logger.KT295U
{
    public class SensorOffsetV2 : SensorOffsetBase
    {
        /// <summary>
        /// 【通信クラス】
        /// </summary>
        protected KT295UComm m_oComm = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        internal SensorOffsetV2(KT295UComm obj)
        {
            m_oComm = obj;
        }

        /// <summary>
        /// バイト配列→プロパティ変換
        /// </summary>
        /// <param name="src">バイト配列</param>
        /// <param name="start">配置開始</param>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
        protected virtual bool ToValues(byte[] src, int start)
        {
            // The 28 data bytes form seven 4-byte groups in this order: TmpIS, HmdIS, TmpOS,
            // HmdOS, ShkX, ShkY, ShkZ; each group has its coefficient at +0 and its offset at +2.
            try
            {
                // 配置調整
                this.TmpConfIS = CheckNotSetting(src, start);
                // Each Conf flag records CheckNotSetting's result for its group, and the values
                // are decoded only when it is true; otherwise they keep what Read's
                // ResetProperties left.
                if (this.TmpConfIS)
                {
                    this.TmpCoefIS = ToCoefVal(src, start);
                    this.TmpOffsetIS = ToOffsetVal(src, start + 2);
                }

                // 配置調整
                this.HmdConfIS = CheckNotSetting(src, start + 4);
                if (this.HmdConfIS)
                {
                    this.HmdCoefIS = ToCoefVal(src, start + 4);
                    this.HmdOffsetIS = ToOffsetVal(src, start + 6);
                }

                // 配置調整
                this.TmpConfOS = CheckNotSetting(src, start + 8);
                if (this.TmpConfOS)
                {
                    this.TmpCoefOS = ToCoefVal(src, start + 8);
                    this.TmpOffsetOS = ToOffsetVal(src, start + 10);

                }

                // 配置調整
                this.HmdConfOS = CheckNotSetting(src, start + 12);
                if (this.HmdConfOS)
                {
                    this.HmdCoefOS = ToCoefVal(src, start + 12);
                    this.HmdOffsetOS = ToOffsetVal(src, start + 14);
                }

                // 配置調整
                this.ShkConfX = CheckNotSetting(src, start + 16);
                if (this.ShkConfX)
                {
                    this.ShkCoefX = ToCoefVal(src, start + 16);
                    this.ShkOffsetX = ToOffsetVal(src, start + 18);
                }

                // 配置調整
                this.ShkConfY = CheckNotSetting(src, start + 20);
                if (this.ShkConfY)
                {
                    this.ShkCoefY = ToCoefVal(src, start + 20);
                    this.ShkOffsetY = ToOffsetVal(src, start + 22);
                }

                // 配置調整
                this.ShkConfZ = CheckNotSetting(src, start + 24);
                if (this.ShkConfZ)
                {
                    this.ShkCoefZ = ToCoefVal(src, start + 24);
                    this.ShkOffsetZ = ToOffsetVal(src, start + 26);
                }
                return true;
            }
            catch (Exception ex)
            {
                m_oComm.ErrMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 現在の仮補正値のみへ変換
        /// </summary>
        /// <param name="src"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        protected virtual bool ToValuesNow(byte[] src, int start)
        {
            try
            {
                // Unlike ToValues, this resets the properties itself and never assigns the Conf
                // flags, updating only the coefficient and offset pairs whose group passes
                // CheckNotSetting.
                this.ResetProperties();

                // 配置調整
                if (CheckNotSetting(src, start))
                {
                    this.TmpCoefIS = ToCoefVal(src, start);
                    this.TmpOffsetIS = ToOffsetVal(src, start + 2);
                }

                // 配置調整
                if (CheckNotSetting(src, start + 4))
                {
                    this.HmdCoefIS = ToCoefVal(src, start + 4);
                    this.HmdOffsetIS = ToOffsetVal(src, start + 6);
                }

                // 配置調整
                if (CheckNotSetting(src, start + 8))
                {
                    this.TmpCoefOS = ToCoefVal(src, start + 8);
                    this.TmpOffsetOS = ToOffsetVal(src, start + 10);

                }

                // 配置調整
                if (CheckNotSetting(src, start + 12))
                {
                    this.HmdCoefOS = ToCoefVal(src, start + 12);
                    this.HmdOffsetOS = ToOffsetVal(src, start + 14);
                }

                // 配置調整
                if (CheckNotSetting(src, start + 16))
                {
                    this.ShkCoefX = ToCoefVal(src, start + 16);
                    this.ShkOffsetX = ToOffsetVal(src, start + 18);
                }

                // 配置調整
                if (CheckNotSetting(src, start + 20))
                {
                    this.ShkCoefY = ToCoefVal(src, start + 20);
                    this.ShkOffsetY = ToOffsetVal(src, start + 22);
                }

                // 配置調整
                if (CheckNotSetting(src, start + 24))
                {
                    this.ShkCoefZ = ToCoefVal(src, start + 24);
                    this.ShkOffsetZ = ToOffsetVal(src, start + 26);
                }
                return true;
            }
            catch (Exception ex)
            {
                m_oComm.ErrMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// [通信] センサー補正値(基準値)の読込
        /// </summary>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
		public override bool Read()
        {
            try
            {
                // Starting at 1, the post-decrement check gives exactly two attempts before the
                // loop ends.
                int loopCount = 1;

                // The command bytes are the ASCII text alone, built once and reused by both
                // attempts.
                byte[] cmd = Encoding.ASCII.GetBytes("PGETSENSORADJUSTVALUE");
                // One status byte followed by 32 data bytes; ToValues reads its seven groups from
                // index 1.
                byte[] response = new byte[33];

                do
                {
                    m_oComm.ErrMsg = "";
                    // Resetting before each attempt keeps values from a failed first attempt out
                    // of the second decode.
                    ResetProperties();

                    if (!m_oComm.Cmd(cmd, 250, 3, ref response))
                    {
                        // A Cmd failure ends the loop at once, with no second attempt.
                        break;
                    }
                    // A status other than 0x00 or 0xFB records a generic error and spends the
                    // attempt; the next attempt resends the same command.
                    if (0x00 != response[0]
                    && 0xFB != response[0])
                    {
                        m_oComm.ErrMsg = "コマンドの実行に失敗しました";
                    }
                    // 変換
                    else if (ToValues(response, 1))
                    {
                        return true;
                    }
                } while (0 < loopCount--);
                return false;
            }
            catch (Exception ex)
            {
                m_oComm.ErrMsg = ex.Message;
                return false;
            }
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
            try
            {
                // ErrMsg is cleared first so the caller sees this call's validation message, not a
                // stale one.
                m_oComm.ErrMsg = "";

                // 引数チェック
                if (0 > num || 7 <= num)
                {
                    // num is accepted only in 0 to 6, seven values, matching the seven groups Read
                    // decodes; anything else returns before any device traffic.
                    m_oComm.ErrMsg = "コマンドの引数が異常です(1)";
                    return false;
                }

                // 引数チェック
                if (1 > coefficient || 2000 <= coefficient)
                {
                    // The coefficient must lie in 1 to 1999 and fills two bytes of the request.
                    m_oComm.ErrMsg = "コマンドの引数が異常です(2)";
                    return false;
                }

                // 引数チェック
                if (-128 > offset || 127 < offset)
                {
                    // Offsets are limited to -128..127 because only the low byte of offset goes
                    // into the request; -5 is sent as 0xFB.
                    m_oComm.ErrMsg = "コマンドの引数が異常です(3)";
                    return false;
                }

                // BitConverter uses the machine's byte order, so on little-endian hosts index 0 is
                // the low byte: 1000 gives 0xE8 then 0x03.
                byte[] targetCoefficient = BitConverter.GetBytes(coefficient);
                byte[] targetOffset = BitConverter.GetBytes(offset);

                // コマンド
                byte[] command = Encoding.ASCII.GetBytes("SETSENSORADJUSTVALUE");
                // Layout: code byte 0x52, num, the two coefficient bytes, the offset byte, the
                // checksum, then the ASCII command name from index 6, 26 bytes in all.
                byte[] request = new byte[6 + command.Length];
                request[0] = 0x52;
                request[1] = (byte)num;
                request[2] = targetCoefficient[0];
                request[3] = targetCoefficient[1];
                request[4] = targetOffset[0];
                request[5] = 0x00;

                // The checksum is 0 minus bytes 2, 3 and 4, wrapping modulo 256, so those bytes
                // plus it sum to 0 mod 256: for 1000 and -5, 0xE8+0x03+0xFB = 0x1E6, low byte
                // 0xE6, so request[5] = 0x1A.
                request[5] -= targetCoefficient[0];
                request[5] -= targetCoefficient[1];
                request[5] -= targetOffset[0];

                // 設定パケットの生成
                Buffer.BlockCopy(command, 0, request, 6, command.Length);

                // レスポンス保存領域
                byte[] response = new byte[1];

                int loopCount = 1;
                do
                {
                    m_oComm.ErrMsg = "";
                    // Only the status byte comes back, so success is judged by it alone; a Cmd
                    // failure skips the second attempt.
                    if (!m_oComm.Cmd(request, 250, 8, ref response))
                    {
                        break;
                    }
                    if (0x00 != response[0]
                    && 0xFB != response[0])
                    {
                        m_oComm.ErrMsg = "コマンドの実行に失敗しました";
                    }
                    else
                    {
                        // Status 0x00 or 0xFB counts as success; nothing else in the response is
                        // read.
                        return true;
                    }
                } while (0 < loopCount--);
                // False here means Cmd failed or both attempts got another status.
                return false;
            }
            catch (Exception ex)
            {
                m_oComm.ErrMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// [通信] 現在の仮補正値の読込
        /// </summary>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
        public override bool ReadNow()
        {
            // Same two-attempt pattern as Read, but with the TCURCorrecte command and ToValuesNow,
            // so Conf flags are not updated from the response.
            try
            {
                int loopCount = 1;

                byte[] cmd = Encoding.ASCII.GetBytes("TCURCorrecte");
                byte[] response = new byte[33];

                do
                {
                    m_oComm.ErrMsg = "";
                    // ResetProperties also runs inside ToValuesNow, so on a good status the
                    // properties are reset twice before decoding.
                    ResetProperties();

                    if (!m_oComm.Cmd(cmd, 250, 3, ref response))
                    {
                        break;
                    }
                    if (0x00 != response[0]
                    && 0xFB != response[0])
                    {
                        m_oComm.ErrMsg = "コマンドの実行に失敗しました";
                    }
                    // 変換
                    else if (ToValuesNow(response, 1))
                    {
                        return true;
                    }
                } while (0 < loopCount--);
                return false;
            }
            catch (Exception ex)
            {
                m_oComm.ErrMsg = ex.Message;
                return false;
            }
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
            // Validation, byte layout, checksum and retry match Write; only the code byte 0x56 and
            // the command name CURCorrecte differ, giving a 17-byte request.
            try
            {
                m_oComm.ErrMsg = "";

                // 引数チェック
                if (0 > num || 7 <= num)
                {
                    m_oComm.ErrMsg = "コマンドの引数が異常です(1)";
                    return false;
                }

                // 引数チェック
                if (1 > coefficient || 2000 <= coefficient)
                {
                    m_oComm.ErrMsg = "コマンドの引数が異常です(2)";
                    return false;
                }

                // 引数チェック
                if (-128 > offset || 127 < offset)
                {
                    m_oComm.ErrMsg = "コマンドの引数が異常です(3)";
                    return false;
                }

                byte[] targetCoefficient = BitConverter.GetBytes(coefficient);
                byte[] targetOffset = BitConverter.GetBytes(offset);

                // コマンド
                byte[] command = Encoding.ASCII.GetBytes("CURCorrecte");
                byte[] request = new byte[6 + command.Length];
                request[0] = 0x56;
                request[1] = (byte)num;
                request[2] = targetCoefficient[0];
                request[3] = targetCoefficient[1];
                request[4] = targetOffset[0];
                request[5] = 0x00;

                // With coefficient 1 and offset 0 on a little-endian host, the bytes 0x01, 0x00,
                // 0x00 make request[5] 0xFF.
                request[5] -= targetCoefficient[0];
                request[5] -= targetCoefficient[1];
                request[5] -= targetOffset[0];

                // 設定パケットの生成
                Buffer.BlockCopy(command, 0, request, 6, command.Length);

                // レスポンス保存領域
                byte[] response = new byte[1];

                int loopCount = 1;
                do
                {
                    m_oComm.ErrMsg = "";
                    // Retried at most once on a bad status; a Cmd failure returns false at once.
                    if (!m_oComm.Cmd(request, 250, 8, ref response))
                    {
                        break;
                    }
                    if (0x00 != response[0]
                    && 0xFB != response[0])
                    {
                        m_oComm.ErrMsg = "コマンドの実行に失敗しました";
                    }
                    else
                    {
                        return true;
                    }
                } while (0 < loopCount--);
                return false;
            }
            catch (Exception ex)
            {
                m_oComm.ErrMsg = ex.Message;
                return false;
            }
        }
    }
}
