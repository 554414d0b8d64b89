/*
 * Adds logger-level features on top of the framed serial link. The register and sensor-offset
 * helpers receive this same connection, and GetSerial reads the device serial number through Cmd.
 */
using System;
using System.IO.Ports;
using System.Text;
using DrameTor.Logger.KT295U;


namespace DrameTor.Logger
{
    public class KT295U_v5 : DrameTor.Logger.KT295U.KT295UComm
    {
        public KT295U.RegistersV2 Register;
        public KT295U.SensorOffsetV2 Sensors;
        public String SerialNo { get; internal set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public KT295U_v5()
        {
            Register = new KT295U.RegistersV2(this);
            Sensors = new KT295U.SensorOffsetV2(this);
        }

        public bool GetSerial()
        {
            try
            {
                ErrMsg = "";
                SerialNo = "";

                Byte[] cmdSerial = { 0x48, 0x08 };
                var rxdData = new Byte[9];

                // Makes two attempts (i = 1, then 0), each a Cmd call with a 250 ms timeout and 3
                // retries. A failed Cmd or an unaccepted status byte moves on to the next attempt.
                for (int i = 1; 0 <= i; i--)
                {
                    if (Cmd(cmdSerial, 250, 3, ref rxdData) == false)
                    {
                        continue;
                    }
                    // rxdData[0] is a status byte, and only 0x00 or 0xFB is accepted. rxdData must
                    // stay 9 bytes because Cmd matches the reply length against it.
                    if (rxdData[0] != 0x00 && rxdData[0] != 0xFB)
                    {
                        ErrMsg = "コマンドの実行に失敗しました";
                        continue;
                    }
                    // Formats byte 1 as two uppercase hex digits, then a dash, then bytes 2 to 8.
                    // For example, 0A followed by 01 02 03 04 05 06 07 gives 0A-01020304050607.
                    var sn = new StringBuilder();
                    sn.Append(Convert.ToString(rxdData[1], 16).PadLeft(2, '0').ToUpper());
                    sn.Append("-");
                    for (int j = 2; j < rxdData.Length; j++)
                    {
                        sn.Append(Convert.ToString(rxdData[j], 16).PadLeft(2, '0').ToUpper());
                    }
                    SerialNo = sn.ToString();
                    return true;
                }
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
