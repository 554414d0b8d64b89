/*
 * Declares felica.dll's transparent-exchange entry point and wraps it in one forwarding method.
 * RCS330.CommunicationThru uses it to send a raw card command and receive the card's raw reply.
 */
namespace DrameTor.NFC.PaSoRi
{
    using System;
    using System.Runtime.InteropServices;

    #region 通信モード２制御関数群(マネージドC#向けラッパー)

    internal class felica_dll_wrapper_mobile2
    {
        //
        // 宣言
        //
        [DllImport("felica.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool rw_communicate_thru(System.Int16 intReceiveTimeout, System.Int16 intRetryCount, ref Byte bytCardCommandPacketData, Byte bytCardCommandPacketLength, ref Byte bytCardResponsePacketData, ref Byte bytCardResponsePacketLength);

        //
        // 宣言関数
        //

        /// <summary>
        /// Perform transparent data transfer with the card.
        /// </summary>
        public bool RWCommunicateThru(Int16 intReceiveTimeout, Int16 intRetryCount, ref Byte bytCardCommandPacketData, Byte bytCardCommandPacketLength, ref Byte bytCardResponsePacketData, ref Byte bytCardResponsePacketLength)
        {
            // Callers pass element 0 of each byte array by ref, so native code receives a pointer
            // into that array. The reply length comes back through the last ref byte.
            return rw_communicate_thru(intReceiveTimeout, intRetryCount, ref bytCardCommandPacketData, bytCardCommandPacketLength, ref bytCardResponsePacketData, ref bytCardResponsePacketLength);
        }
    }

    #endregion

}
