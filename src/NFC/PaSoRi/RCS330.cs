/*
 * Drives a FeliCa reader through the felica.dll wrappers. Open initialises the library, opens the
 * reader, checks that it is alive and open, then pins the buffers whose addresses go into the
 * polling and card structures. Polling fills those buffers with the found card's IDm and PMm, and
 * CommunicationThru addresses that card for block read and write commands. A failing native step
 * records error names through ErrorRoutine. Close or Dispose closes the reader, releases the
 * library and unpins the buffers, so calls go Open, Polling, CommunicationThru, then Close.
 */
namespace DrameTor.NFC.PaSoRi
{
    using System;
    using System.Runtime.InteropServices;
    public class RCS330 : DrameTor.NFC.PaSoRi.IFeliCa, IDisposable
    {
        /* 標準パケットサイズ */
        public const int PacketBytes = 16;
        /* 通信モード２ 読み出し 命令コード */
        public const Byte CommThruReadWoeCode = 0x06;
        /* 通信モード２ 書き出し 命令コード */
        public const Byte CommThruWriteWoeCode = 0x08;

        /* デストラクタ呼び出しフラグ */
        private Boolean m_blDisposed;

        /* ポーリングコマンド構造体データ */
        private static felica_dll_wrapper_basic PaSoRiLib1;
        /// <summary>
        /// Both wrapper fields are static, so all instances share them and each constructor
        /// replaces them; the wrappers only forward to static native entry points, so the
        /// replacement does not change behaviour.
        /// </summary>
        private static felica_dll_wrapper_mobile2 PaSoRiLib2;

        /// <summary>
        /// Open stores raw addresses of the pinned arrays in these structures. The polling
        /// structure points at the system code input, and the card structure points at the IDm and
        /// PMm outputs.
        /// </summary>
        private StructurePolling m_stPolling;
        private StructureCardInformation m_stCard;
        /// <summary>
        /// Fixed-size buffers reused by every poll: a 2-byte system code, an 8-byte IDm and PMm,
        /// and a 1-byte card count.
        /// </summary>
        private byte[] m_bytSystemCode;
        private byte[] m_bytCardIdm;
        private byte[] m_bytCardPmm;
        private byte[] m_bytNumberOfCards;
        private String m_strRwError;
        private String m_strFelicaError;
        /// <summary>
        /// These handles pin the buffers so the GC cannot move them while native code holds their
        /// addresses. They are allocated in Open and released by FreeHandle.
        /// </summary>
        private GCHandle m_gchSystemCode;
        private GCHandle m_gchCardIdm;
        private GCHandle m_gchCardPmm;
        private GCHandle m_gchNumberOfCards;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RCS330()
        {
            /* デストラクタ呼び出しフラグ初期化 */
            m_blDisposed = false;

            PaSoRiLib1 = new felica_dll_wrapper_basic();
            PaSoRiLib2 = new felica_dll_wrapper_mobile2();

            /* ポーリングコマンド構造体領域確保 */
            m_stPolling = new StructurePolling();
            m_stCard = new StructureCardInformation();
            m_bytSystemCode = new Byte[2];
            m_bytCardIdm = new Byte[8];
            m_bytCardPmm = new Byte[8];
            m_bytNumberOfCards = new Byte[1];
            m_strRwError = "";
            m_strFelicaError = "";
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~RCS330()
        {
            // Dispose(false) from the finalizer still closes the native reader if the buffers are
            // pinned.
            Dispose(false);
        }

        /// <summary>
        /// メモリ解放
        /// </summary>
        public void FreeHandle()
        {
            /* Handle開放 */
            if (m_gchSystemCode.IsAllocated == true)
            {
                // Each handle is checked before Free, so calling this twice or before Open does
                // nothing.
                m_gchSystemCode.Free();
            }
            if (m_gchCardIdm.IsAllocated == true)
            {
                m_gchCardIdm.Free();
            }
            if (m_gchCardPmm.IsAllocated == true)
            {
                m_gchCardPmm.Free();
            }
            if (m_gchNumberOfCards.IsAllocated == true)
            {
                m_gchNumberOfCards.Free();
            }
        }


        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// マネージ・非マネージリソース解放実行
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            /* 複数回呼び出し防止・オープンしていなければ他のインスタンスのリーダー・ライターを閉じない */
            if (this.m_blDisposed == false && m_gchCardIdm.IsAllocated == true)
            {
                // The IDm handle is allocated only from a successful Open until FreeHandle runs,
                // so it marks an instance that actually holds the reader. m_blDisposed is set even
                // when nothing was released.
                if (disposing)
                {
                }
                /* リーダー・ライターをクローズする */
                PaSoRiLib1.CloseReaderWriter();
                /* ライブラリを解放する */
                PaSoRiLib1.DisposeLibrary();

                FreeHandle();
            }

            m_blDisposed = true;
        }

        /// <summary>
        /// 利用しようとした際に、既に破棄されているクラスを利用しようとしたかチェック
        /// </summary>
        public void DoSomething()
        {
            // Throws ObjectDisposedException once any Dispose call has set m_blDisposed.
            if (this.m_blDisposed == true)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }

        private static void ErrorRoutine(ref String rwerror, ref String felicaerror, Boolean blClose = true)
        {
            // Overwrites both error strings with the enum names of the last native error types, so
            // a message set just before the call is replaced; Enum.GetName gives null for an
            // undefined value. When blClose is true (the default), it also closes the reader and
            // releases the library, which undoes a partial Open.
            EnumrationFeliCaErrorType eFeliCaErrorType = EnumrationFeliCaErrorType.FELICA_ERROR_NOT_OCCURRED;
            EnumrationRwErrorType eRwErrorType = EnumrationRwErrorType.RW_ERROR_NOT_OCCURRED;

            /* 最後に発生したエラーのエラータイプを取得する */
            PaSoRiLib1.GetLastErrorTypes(ref eFeliCaErrorType, ref eRwErrorType);
            rwerror = Enum.GetName(typeof(EnumrationRwErrorType), eRwErrorType);
            felicaerror = Enum.GetName(typeof(EnumrationFeliCaErrorType), eFeliCaErrorType);

            if (blClose == true)
            {
                PaSoRiLib1.CloseReaderWriter();
                PaSoRiLib1.DisposeLibrary();
            }
        }
        public string IDm
        {
            get
            {
                // Hex text of the IDm buffer. A successful Polling fills it; before that it holds
                // the zeros set at construction.
                return HexString.ToString(m_bytCardIdm);
            }
        }
        internal string PMm
        {
            get
            {
                return HexString.ToString(m_bytCardPmm);
            }
        }
        internal string RwError
        {
            get
            {
                return m_strRwError;
            }
        }
        internal string FelicaError
        {
            get
            {
                return m_strFelicaError;
            }
        }
        public bool Open()
        {
            m_strRwError = "";
            m_strFelicaError = "";

            Boolean blRet;
            /* 状態確認に利用する */
            Boolean blReaderWriterIsAliveFlag = false;
            Boolean blReaderWriterIsOpenFlag = false;

            /* ライブラリを初期化する */
            blRet = PaSoRiLib1.InitializeLibrary();
            if (blRet == false)
            {
                m_strRwError = "Failed to initialize.";
                return blRet;
            }
            /* リーダー・ライターに接続する */
            blRet = PaSoRiLib1.OpenReaderWriterAuto();
            if (blRet == false)
            {
                m_strRwError = "Failed to initialize.";
                ErrorRoutine(ref m_strRwError, ref m_strFelicaError);
                return blRet;
            }
            /* リーダー・ライターが生きているかどうかを確認する */
            blRet = PaSoRiLib1.ReaderWriterIsAlive(ref blReaderWriterIsAliveFlag);
            if (blRet == false)
            {
                m_strRwError = "Failed to check Reader is alived.";
                ErrorRoutine(ref m_strRwError, ref m_strFelicaError);
                return blRet;
            }
            if (blReaderWriterIsAliveFlag == false)
            {
                blRet = false;
                m_strRwError = "Reader is not alived.";
                ErrorRoutine(ref m_strRwError, ref m_strFelicaError);
                return blRet;
            }
            /* リーダー・ライターがオープンしているかどうかを確認する */
            blRet = PaSoRiLib1.ReaderWriterIsOpen(ref blReaderWriterIsOpenFlag);
            if (blRet == false)
            {
                m_strRwError = "Failed to check Reader is opened.";
                ErrorRoutine(ref m_strRwError, ref m_strFelicaError);
                return blRet;
            }
            if (blReaderWriterIsOpenFlag == false)
            {
                blRet = false;
                m_strRwError = "Reader is not opened.";
                ErrorRoutine(ref m_strRwError, ref m_strFelicaError);
                return blRet;
            }

            /* Byte配列アドレス取得 */
            /* 再利用するのでここで変換用アドレスを作成する。 */
            m_gchSystemCode = GCHandle.Alloc(m_bytSystemCode, GCHandleType.Pinned);
            m_stPolling.lngSystemCode = m_gchSystemCode.AddrOfPinnedObject();
            m_gchCardIdm = GCHandle.Alloc(m_bytCardIdm, GCHandleType.Pinned);
            m_stCard.lngCardIdm = m_gchCardIdm.AddrOfPinnedObject();
            m_gchCardPmm = GCHandle.Alloc(m_bytCardPmm, GCHandleType.Pinned);
            m_stCard.lngCardPmm = m_gchCardPmm.AddrOfPinnedObject();
            m_gchNumberOfCards = GCHandle.Alloc(m_bytNumberOfCards, GCHandleType.Pinned);
            return blRet;
        }

        public bool Close()
        {
            m_strRwError = "";
            m_strFelicaError = "";

            Boolean blRet;
            /* リーダー・ライターをクローズする */
            blRet = PaSoRiLib1.CloseReaderWriter();
            if (blRet == false)
            {
                ErrorRoutine(ref m_strRwError, ref m_strFelicaError);

                /* ライブラリを解放する */
                PaSoRiLib1.DisposeLibrary();

                FreeHandle();
                return blRet;
            }
            /* ライブラリを解放する */
            blRet = PaSoRiLib1.DisposeLibrary();
            if (blRet == false)
            {
                ErrorRoutine(ref m_strRwError, ref m_strFelicaError);

                FreeHandle();
                return blRet;
            }

            FreeHandle();
            return blRet;
        }

        public bool Polling(int systemcode,int timeslot)
        {
            // Makes up to three attempts. i starts at 2 and the loop test i-- > 0 passes for 2 and
            // 1, then fails at 0.
            const int max = 2;
            int i = max;
            bool ret = false;

            do
            {
                ret = false;
                m_strRwError = "";
                m_strFelicaError = "";
                // The system code goes in as bytes 2 and 3 of the four returned by
                // BigEndian.GetBytes, written into the pinned buffer that m_stPolling points to.
                // The time slot keeps only its low byte.
                byte[] code = BigEndian.GetBytes((UInt32)systemcode);
                m_bytSystemCode[0] = code[2];
                m_bytSystemCode[1] = code[3];
                m_stPolling.bytTimeSlot = unchecked((byte)timeslot);
                m_bytNumberOfCards[0] = 0x00;

                // The range checks run after the buffers are filled, so an out-of-range argument
                // only sets the error. The loop still repeats that same failure on each attempt.
                if ((systemcode < 0) || (systemcode>0xffff))
                {
                    m_strFelicaError = "System code is invalid.";
                }else if((timeslot < 0) || (timeslot > 0xff))
                {
                    m_strFelicaError = "Value of the time slot is incorrent.";
                }else if(PaSoRiLib1.PollingAndGetCardInformation(ref m_stPolling, ref m_bytNumberOfCards[0], ref m_stCard) == false)
                {
                    // Passing false leaves the reader open, so the loop can poll again.
                    ErrorRoutine(ref m_strRwError, ref m_strFelicaError, false);
                }else if(m_bytNumberOfCards[0] == 0)
                {
                    // A native call that succeeds but reports 0 cards still counts as a failure.
                    m_strFelicaError = "No Target.";
                }
                else
                    ret = true;
                    
            } while (((i--) > 0) && (ret == false));

            return ret;
        }


        private bool CheckServiceCode(ref int[] servicecode)
        {
            // Accepts an empty array and stops at the first value outside 0 to 0xFFFF.
            // CheckBlockCode below follows the same rule with its own message.
            foreach (int item in servicecode)
            {
                if ((item < 0) || (item > 0xffff))
                {
                    m_strFelicaError = "Service code is invalid.";
                    return false;
                }

            }

            return true;
        }

        private bool CheckBlockCode(ref int[] blockcode)
        {
            foreach (int item in blockcode)
            {
                if ((item < 0) || (item > 0xffff))
                {
                    m_strFelicaError = "Block number is abnormal.";
                    return false;
                }

            }

            return true;
        }
        internal bool CommunicationThru(int[] servicecode, Byte cmdcode, int[] blocklist,ref Byte[] blockdata,ref Byte[] status,int timeout,int retry)
        {
            // Only the read (0x06) and write (0x08) codes are accepted. The card is addressed by
            // the IDm from the last Polling. status is replaced by a fresh 2-byte array, so
            // callers see zeros unless the card's status bytes are copied in.
            bool ret = false;

            m_strRwError = "";
            m_strFelicaError = "";

            status = new byte[2];
            status[0] =0;
            status[1] = 0;
            if (CheckServiceCode(ref servicecode) == false)
                return false;
            if (CheckBlockCode(ref blocklist) == false)
                return false;

            byte[] carddata;

            if (cmdcode == CommThruReadWoeCode)
            {
                // The buffer is sized for the 3-byte block element. For example, a read with one
                // service and two blocks allocates 1+8+1+2+1+6 = 19 bytes.
                carddata = new byte[1 + m_bytCardIdm.Length + 1 + servicecode.Length * 2 + 1 + blocklist.Length * 3];
            }else if(cmdcode == CommThruWriteWoeCode)
            {
                carddata = new byte[1 + m_bytCardIdm.Length + 1 + servicecode.Length * 2 + 1 + blocklist.Length * 3 + (blocklist.Length * PacketBytes)];
            }
            else
            {
                m_strFelicaError = "Command code is invalid.";
                return false;
            }
            int i = 0;

            carddata[i++] = cmdcode;

            Buffer.BlockCopy(m_bytCardIdm, 0, carddata, i, m_bytCardIdm.Length);
            i += m_bytCardIdm.Length;

            carddata[i++] = (byte)servicecode.Length;

            foreach (int item in servicecode)
            {
                // Each service code is written as the two bytes from LittleEndian.GetBytes.
                // Convert.ToUInt16 cannot overflow here because CheckServiceCode already limited
                // the values to 0 to 0xFFFF.
                byte[] code = LittleEndian.GetBytes(Convert.ToUInt16(item));
                Buffer.BlockCopy(code, 0, carddata, i, 2);
                i += 2;
            }

            carddata[i++] = (byte)blocklist.Length;

            foreach (int item in blocklist)
            {
                byte[] code = BigEndian.GetBytes(Convert.ToUInt16(item));
                // Block numbers below 0x100 use the 2-byte element 0x80 then code[1]. Larger
                // numbers use the 3-byte element 0x00, code[1], code[0].
                if (item < 0x100)
                {
                    carddata[i++] = 0x80;
                    carddata[i++] = code[1];
                }
                else
                {
                    carddata[i++] = 0x00;
                    carddata[i++] = code[1];
                    carddata[i++] = code[0];
                }
            }

            if (cmdcode == CommThruWriteWoeCode)
            {
                // For a write, 16 bytes per block are appended from blockdata. blockdata must hold
                // at least blocklist.Length * 16 bytes, or Buffer.BlockCopy throws.
                Buffer.BlockCopy(blockdata, 0, carddata, i, blocklist.Length * PacketBytes);
                i += blocklist.Length * PacketBytes;
            }

            int length = i + 1;
            // The reply is received into a 254-byte buffer, and its real length comes back in
            // response_size. The casts below keep only the low 16 bits of timeout and the low 8
            // bits of retry.
            byte[] response = new byte[254];
            byte response_size = 0;
            short timeOut = (short)timeout;
            byte retryCnt = (byte)retry;


            if (PaSoRiLib2.RWCommunicateThru(timeOut, retryCnt, ref carddata[0], (byte)length, ref response[0], ref response_size) == false)
            {
                m_strFelicaError = "Can't communicate thru.";
            }
            else
            {
                // A valid reply starts with the command code plus one. Its size must be 13 + 16
                // per block for a read (45 for two blocks) and exactly 12 for a write.
                if ((cmdcode == CommThruReadWoeCode && response[0] != cmdcode + 1) || (cmdcode == CommThruWriteWoeCode && response[0] != cmdcode + 1))
                {
                    m_strFelicaError = "Received data is abnormal.";
                }else if ((cmdcode == CommThruReadWoeCode && response_size != 13 + (blocklist.Length * PacketBytes)) )
                {
                    m_strFelicaError = "Received data is abnormal.";
                }
                else if ((cmdcode == CommThruWriteWoeCode && response_size != 12)) 
                {
                    m_strFelicaError = "Received data is abnormal.";
                }
                else if ((response[9] !=0) || (response[10] != 0))
                {
                    // Bytes 9 and 10 of the reply are the status pair. Nonzero values fail the
                    // call, but they are still copied to status for the caller.
                    m_strFelicaError = "Status is abnormal.";
                    Buffer.BlockCopy(response,9,status,0,2);
                }
                else
                {
                    Buffer.BlockCopy(response, 9, status, 0, 2);
                    if (cmdcode == CommThruReadWoeCode)
                    {
                        // On a read, blockdata is replaced by a new array holding 16 bytes per
                        // block, copied from offset 12 of the reply.
                        blockdata = new byte[blocklist.Length * PacketBytes];
                        Buffer.BlockCopy(response, 12, blockdata, 0, blockdata.Length);
                    }
                    ret = true;
                }
            }

            return ret;
        }

    }
}
