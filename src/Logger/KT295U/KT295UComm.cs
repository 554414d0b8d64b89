/*
 * Wraps a SerialPort to exchange framed commands with the logger. Open configures and opens the
 * port and must succeed before Cmd will send anything. Cmd wraps the command bytes in a frame,
 * sends it, and parses the reply byte by byte until a frame of the caller's expected length
 * arrives with a valid checksum. CalcBCC supplies the XOR checksum in both directions. Results
 * come back as a bool plus ErrMsg, which Open and Close clear first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace DrameTor.Logger.KT295U
{
    public class KT295UComm
    {
        protected SerialPort m_oComm;
        public string PortName { get; set; }
        public string ErrMsg { get; internal set; }
        public int Baudrate { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public KT295UComm()
        {
            m_oComm = new SerialPort();
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~KT295UComm()
        {
            if (m_oComm.IsOpen)
            {
                m_oComm.Close();
            }
            m_oComm.Dispose();
        }

        /// <summary>
        /// 指定したポートをオープンします
        /// </summary>        
        public bool Open()
        {
            try
            {
                ErrMsg = "";
                // When the port is already open nothing is reconfigured: a matching PortName
                // returns true even if Baudrate differs, and any other name fails as busy.
                if (!m_oComm.IsOpen)
                {     //  ポートが閉じていれば
                    m_oComm.PortName = PortName;
                    m_oComm.BaudRate = Baudrate;
                    m_oComm.DataBits = 8;
                    m_oComm.Parity = Parity.None;
                    m_oComm.StopBits = StopBits.One;
                    m_oComm.Handshake = Handshake.None;
                    // With these timeouts, ReadByte in Cmd throws after 250 ms without data, and
                    // Cmd turns that into ErrMsg and false; writes give up after 125 ms.
                    m_oComm.ReadTimeout = 250;
                    m_oComm.WriteTimeout = 125;
                    //   ポートを開く
                    m_oComm.Open();
                    // RTS is asserted only after the port opens, and the 100 ms sleep that follows
                    // delays the return of Open.
                    m_oComm.RtsEnable = true;
                    Thread.Sleep(100);
                    return true;
                }
                else
                {
                    if (m_oComm.PortName == PortName)
                    {   //  現在オープンしているポートと、変更するポートが同じであれば
                        return true;
                    }
                    ErrMsg = "ポートは使用中です。";
                    return false;
                }
            }
            catch (Exception e)
            {
                ErrMsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 指定したポートをオープンします
        /// </summary>
        /// <param name="portname">オープンする仮想COMポート名</param>
        /// <param name="baudrate">通信速度</param>
        public bool Open(String portname, int baudrate)
        {
            PortName = portname;
            Baudrate = baudrate;
            return Open();
        }

        public bool Close()
        {
            try
            {
                ErrMsg = "";
                // Close is attempted up to three times while the port still reports open; a port
                // that was never opened returns true at once.
                for (int i = 0; (3 > i) && m_oComm.IsOpen; i++)
                {
                    m_oComm.Close();
                }

                if (m_oComm.IsOpen)
                {
                    ErrMsg = "ポートのクローズに失敗しました。";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                ErrMsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// bccを計算します
        /// </summary>
        internal byte CalcBCC(byte[] cmd, int start, int size)
        {
            // XOR of size bytes from start; a size of zero or less gives 0. Because x^x is 0,
            // running it over a frame that includes its own BCC gives 0 when the frame is intact,
            // and Cmd relies on this to check replies.
            byte bcc = 0;
            for (; size > 0; size--)
            {
                bcc ^= cmd[start++];
            }
            return bcc;
        }

        /// <summary>
        /// コマンドを発行します
        /// </summary>
        /// <param name="cmd">コマンドデータ</param>
        /// <param name="timeout">タイムアウト[msec]</param>
        /// <param name="retry">リトライ回数</param>
        /// <param name="rxd">受信確認データ格納配列</param>
        internal bool Cmd(byte[] cmd, int timeout, int retry, ref byte[] rxd)
        {
            try
            {
                if (!m_oComm.IsOpen)
                {
                    ErrMsg = "ポートがオープンされていません。";
                    return false;
                }

                var sw = new Stopwatch();
                //
                //  送信パケットを作成
                var txData = new byte[cmd.Length + 4];
                // Frame layout is 0x01, a length byte, 0x00, the command bytes, then a BCC over
                // everything after the 0x01. For cmd {0x48, 0x08} the frame is 01 02 00 48 08 42,
                // since 02^00^48^08 = 42; only the low byte of cmd.Length is kept.
                txData[0] = 0x01;
                txData[1] = (byte)(cmd.Length);
                txData[2] = 0x00;
                Buffer.BlockCopy(cmd, 0, txData, 3, cmd.Length);
                txData[3 + cmd.Length] = CalcBCC(txData, 1, 2 + cmd.Length);

                var rxData = new List<byte>();
                // Each retry starts from emptied port buffers and a cleared parser. A retry count
                // of zero or less sends nothing and returns false.
                for (int i = 0; i < retry; i++)
                {
                    m_oComm.DiscardOutBuffer();
                    m_oComm.DiscardInBuffer();
                    rxData.Clear();
                    //
                    //  送信
                    m_oComm.Write(txData, 0, txData.Length);
                    //
                    //  受信
                    sw.Reset();
                    sw.Start();
                    // Spins on BytesToRead, yielding with Sleep(0), until timeout ms have passed
                    // since the write; the loop then resends the frame.
                    while (sw.ElapsedMilliseconds < timeout)
                    {
                        int len = m_oComm.BytesToRead;
                        if (len == 0)
                        {
                            Thread.Sleep(0);
                            continue;
                        }
                        for (; len > 0; len--)
                        {
                            var r = (byte)m_oComm.ReadByte();
                            // rxData.Count is the parser state: 0 waits for the 0x01 start byte
                            // and drops anything else, 1 and 2 take the length bytes, and later
                            // bytes are payload and BCC.
                            switch (rxData.Count)
                            {
                                case 0:   //  0x01を待つ
                                    if (0x01 == r)
                                    {
                                        rxData.Add(r);
                                    }
                                    break;
                                case 1:   //  パケット長
                                    rxData.Add(r);
                                    break;
                                case 2:   //  パケット長チェック
                                    rxData.Add(r);
                                    // The length field must equal rxd.Length, so the caller sizes
                                    // rxd to the exact payload it expects. On a mismatch the
                                    // header is dropped and the parser hunts for 0x01 again.
                                    if (LittleEndian.ToUInt16(rxData.ToArray(), 1) != rxd.Length)
                                    {   //  パケット長が合わない
                                        rxData.Clear();
                                    }
                                    break;
                                default:  //  所定回数のデータを受信
                                    rxData.Add(r);
                                    // A frame is complete at 3 header bytes plus rxData[1] payload
                                    // bytes plus 1 BCC; with a 9-byte rxd that is 13 bytes
                                    // received.
                                    if (rxData.Count == (3 + rxData[1] + 1))
                                    {   //  所定回数のデータを受信
                                        if (CalcBCC(rxData.ToArray(), 1, rxData.Count - 1) == 0)
                                        {  //  bcc==0,正常受信
                                            // Only the payload, from offset 3, reaches the
                                            // caller's rxd; the header and BCC are dropped.
                                            Buffer.BlockCopy(rxData.ToArray(), 3, rxd, 0, rxd.Length);
                                            return true;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
                // A timeout on every retry returns false without touching ErrMsg.
                return false;
            }
            catch (Exception e)
            {
                ErrMsg = e.Message;
                return false;
            }
        }
    }
}
