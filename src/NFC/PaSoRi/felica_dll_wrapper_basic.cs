/*
 * Declares the basic felica.dll entry points with the C calling convention. Each is exposed
 * through an instance method that forwards the call and returns its result unchanged. RCS330 uses
 * them to initialise and release the library, open, check and close the reader, read the last
 * error types, and poll for a card.
 */
namespace DrameTor.NFC.PaSoRi
{
    using System;
    using System.Runtime.InteropServices;

    #region 基本制御関数群(マネージドC#向けラッパー)

    internal class felica_dll_wrapper_basic
    {
        //
        // 宣言
        //
        [DllImport("felica.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean initialize_library();

        [DllImport("felica.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean open_reader_writer_auto();

        /// <summary>
        /// Unless told otherwise, P/Invoke marshals these bool parameters and returns as a 4-byte
        /// Win32 BOOL. The ref flags are outputs that RCS330 reads only after a true result.
        /// </summary>
        [DllImport("felica.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean reader_writer_is_alive(ref bool bReaderWriterIsAliveFlag);

        [DllImport("felica.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool reader_writer_is_open(ref bool bReaderWriterIsOpenFlag);

        [DllImport("felica.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool close_reader_writer();

        [DllImport("felica.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool dispose_library();

        /// <summary>
        /// Both enum values come back through ref. RCS330 turns them into names with Enum.GetName.
        /// </summary>
        [DllImport("felica.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool get_last_error_types(ref EnumrationFeliCaErrorType eFeliCaErrorType, ref EnumrationRwErrorType eRwErrorType);

        /// <summary>
        /// The structures are passed by ref as pointers, and the addresses inside them must point
        /// at pinned memory, which RCS330.Open sets up. The card count is a single byte written
        /// through the ref.
        /// </summary>
        [DllImport("felica.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool polling_and_get_card_information(ref StructurePolling udtPolling, ref Byte bytNumberOfCards, ref StructureCardInformation udtCardInformation);

        //
        // 宣言関数
        //

        /// <summary>
        /// ライブラリを初期化します。
        /// </summary>
        public bool InitializeLibrary()
        {
            // No wrapper here adds checks or translation, so true or false is exactly the native
            // library's result.
            return initialize_library();
        }

        /// <summary>
        /// リーダー・ライターに接続し、データ通信のための準備を行います。
        /// </summary>
        public bool OpenReaderWriterAuto()
        {
            return open_reader_writer_auto();
        }

        /// <summary>
        /// リーダー・ライターが生きているかどうかを確認します。
        /// </summary>
        public bool ReaderWriterIsAlive(ref bool bReaderWriterIsAliveFlag)
        {
            return reader_writer_is_alive(ref bReaderWriterIsAliveFlag);
        }

        /// <summary>
        /// リーダー・ライターがオープンしているかどうかを確認します。
        /// </summary>
        public bool ReaderWriterIsOpen(ref bool bReaderWriterIsOpenFlag)
        {
            return reader_writer_is_open(ref bReaderWriterIsOpenFlag);
        }

        /// <summary>
        /// オープンしているリーダー・ライターをクローズします。
        /// </summary>
        public bool CloseReaderWriter()
        {
            return close_reader_writer();
        }

        /// <summary>
        /// ライブラリを解放します。
        /// </summary>
        public bool DisposeLibrary()
        {
            // RCS330 calls this after closing the reader, and ErrorRoutine calls both when it
            // tears down after a failure.
            return dispose_library();
        }

        /// <summary>
        /// 最後に発生したエラーのタイプを返します。
        /// </summary>
        public bool GetLastErrorTypes(ref EnumrationFeliCaErrorType eFeliCaErrorType, ref EnumrationRwErrorType eRwErrorType)
        {
            return get_last_error_types(ref eFeliCaErrorType, ref eRwErrorType);
        }

        /// <summary>
        /// カードの検索を行います。
        /// </summary>
        public bool PollingAndGetCardInformation(ref StructurePolling udtPolling, ref Byte bytNumberOfCards, ref StructureCardInformation udtCardInformation)
        {
            return polling_and_get_card_information(ref udtPolling, ref bytNumberOfCards, ref udtCardInformation);
        }
    }

    #endregion

}
