/*
 * Defines the reader library's error codes as a uint-backed enum numbered from 100 upward. The
 * codes are grouped into blocks for library, file, directory, communications port, plugin, card
 * and other errors. Each block starts at an explicit value and the rest of its members count up by
 * one, so a code can be found by position. Two pairs of names share one value each.
 */
namespace DrameTor.NFC.PaSoRi
{
    /// <summary>
    /// パソリライブラリエラーコード定義
    /// </summary>
    internal enum EnumrationRwErrorType : uint
    {
        /// <summary>
        /// The base code is 100, and the implicit increments give RW_UNKNOWN_ERROR = 101 through
        /// RW_LIBRARY_ALREADY_INITIALIZED = 106.
        /// </summary>
        RW_ERROR_NOT_OCCURRED = 100,    // エラーなし
        RW_UNKNOWN_ERROR,                // 未知のエラー
        RW_ILLEGAL_ARGUMENT,             // 間違った引数
        RW_MEMORY_ALLOCATION_ERROR,      // メモリ取得エラー
        RW_THREAD_CREATION_ERROR,        // スレッド起動エラー
        RW_LIBRARY_NOT_INITIALIZED,      // ライブラリ関係エラー
        RW_LIBRARY_ALREADY_INITIALIZED,  // 同上（略）

        /// <summary>
        /// The explicit 107 matches what the implicit count would give. It also pins the file
        /// block, so adding a member above does not shift these codes.
        /// </summary>
        RW_INVALID_FILE_NAME = 107,      // ファイル関係のエラー
        RW_FILE_NOT_FOUND,               // 同上
        RW_FILE_OPEN_ERROR,              // 同上
        RW_FILE_NOT_OPENED,              // 同上
        RW_FILE_ALREADY_OPENED,          // 同上

        RW_INVALID_DIRECTORY_NAME = 112, // ディレクトリ関係のエラー
        RW_DIRECTORY_NOT_FOUND,          // 同上
        RW_DIRECTORY_OPEN_ERROR,         // 同上
        RW_DIRECTORY_NOT_OPENED,         // 同上
        RW_DIRECTORY_ALREADY_OPENED,     // 同上

        /// <summary>
        /// The block spans 117 to 123, and the timeout and baud-rate codes at 122 and 123 are
        /// counted with it.
        /// </summary>
        RW_INVALID_COMMUNICATIONS_PORT_NAME = 117, // 通信ポート関係のエラー
        RW_COMMUNICATIONS_PORT_NOT_FOUND,          // 同上
        RW_COMMUNICATIONS_PORT_OPEN_ERROR,         // 同上
        RW_COMMUNICATIONS_PORT_NOT_OPENED,         // 同上
        RW_COMMUNICATIONS_PORT_ALREADY_OPENED,     // 同上
        RW_INVALID_TIME_OUT,                       // 同上
        RW_INVALID_BAUD_RATE,                      // 同上

        /// <summary>
        /// The plugin block runs from 124 to RW_COMMAND_NOT_FOUND = 132.
        /// </summary>
        RW_PLUGINS_HOME_DIRECTORY_NOT_SETTED = 124, // プラグイン関係エラー
        RW_PLUGINS_HOME_DIRECTORY_NOT_FOUND,        // 同上
        RW_PLUGINS_INITIALIZE_ERROR,                // 同上
        RW_PLUGIN_NOT_FOUND,                        // 同上
        RW_COMMAND_PLUGIN_NOT_FOUND,                // 同上
        RW_DEVICE_PLUGIN_NOT_FOUND,                 // 同上
        RW_SECURITY_PLUGIN_NOT_FOUND,               // 同上
        RW_TABLE_ACCESS_ERROR,                      // 同上
        RW_COMMAND_NOT_FOUND,                       // 同上

        RW_SCRIPT_EXECUTION_ERROR = 133,            // その他のエラー
        RW_COMMUNICATIONS_PORT_INITIALIZE_ERROR,    // 同上
        /// <summary>
        /// This name and the one below are both set to 135, so they compare equal. Converting 135
        /// back to a name may yield either spelling.
        /// </summary>
        RW_COMMUNICATIONAS_PORT_SET_TIME_OUT_ERROR = 135, // 同上
        RW_COMMUNICATIONS_PORT_SET_TIME_OUT_ERROR = 135, // 同上
        /// <summary>
        /// Counting resumes from 135, giving 136 here and 137 for the masking error.
        /// </summary>
        RW_ILLEGAL_COMMUNICATIONS_PORT_STATUS,      // 同上
        RW_COMMUNICATIONS_PORT_MASKING_ERROR,       // 同上
        /// <summary>
        /// The implicit value here is 138, the same as the explicit value on the next line, so
        /// these two names are interchangeable too.
        /// </summary>
        RW_COMMUNICATIONAS_PORT_PURGING_ERROR,      // 同上
        RW_COMMUNICATIONS_PORT_PURGING_ERROR = 138, // 同上
        /// <summary>
        /// Counting resumes from 138, giving 139 here and ending at RW_DATA_RECEIVING_TIME_OUT =
        /// 156. That lines up with the explicit 157 of the card block.
        /// </summary>
        RW_PLAIN_DATA_LOAD_ERROR,   // 同上
        RW_PLAIN_DATA_SAVE_ERROR,   // 同上
        RW_CIPHER_DATA_LOAD_ERROR,  // 同上
        RW_CIPHER_DATA_SAVE_ERROR,  // 同上
        RW_RANDOM_NUMBER_NOT_SETTED,// 同上
        RW_TRANSACTION_ID_NOT_SETTED,       // 同上
        RW_TRANSACTION_KEY_ACCESS_ERROR,    // 同上
        RW_ILLEGAL_TRANSACTION_KEY,         // 同上
        RW_COMMUNICATIONS_PARITY_ERROR,     // 同上
        RW_NAK_RECEIVED,                    // 同上
        RW_SYNTAX_ERROR,                    // 同上
        RW_ILLEGAL_PACKET_RECEIVED,         // 同上
        RW_SESSION_COUNT_OVER,              // 同上
        RW_RESPONSE_PACKET_NOT_RECEIVED,    // 同上
        RW_DATA_SENDING_ERROR,              // 同上
        RW_DATA_SENDING_TIME_OUT,           // 同上
        RW_DATA_RECEIVING_ERROR,            // 同上
        RW_DATA_RECEIVING_TIME_OUT,         // 同上

        /// <summary>
        /// The sixteen card and plug-and-play members cover 157 to 172.
        /// </summary>
        RW_CARD_NOT_FOUND = 157,            // カード取扱関係のエラー
        RW_INVALID_CARD_INDEX,              // 同上
        RW_CARD_STATUS_FLAG_ERROR,          // 同上
        RW_DUMB_RESPONSE_PACKET_NOT_RECEIVED, // 同上
        RW_USER_KEY_ERROR,                  // 同上
        RW_USER_KEY_EXPIRATION,             // 同上
        RW_CALL_BACK_PARAMETERS_NOT_SETTED, // 同上
        RW_MESSAGE_OF_READER_WRITER_CONNECT_REGISTRATION_ERROR, // 同上
        RW_MESSAGE_OF_READER_WRITER_PULLOUT_REGISTRATION_ERROR, // 同上
        RW_PLUG_AND_PLAY_WATCH_FOR_CALL_BACK_NOT_STARTED,       // 同上
        RW_PLUG_AND_PLAY_WATCH_FOR_CALL_BACK_ALREADY_STARTED,   // 同上
        RW_WINDOW_CLASS_OF_PLUG_AND_PLAY_REGISTRATION_ERROR,    // 同上
        RW_WINDOW_OF_PLUG_AND_PLAY_CREATE_ERROR,                // 同上
        RW_GUID_DEVICE_INFORMATION_SET_ERROR,                   // 同上
        RW_GUID_INTERFACE_DATA_ERROR,                           // 同上
        RW_GUID_SYMBOLIC_DATA_ERROR,                            // 同上

        /// <summary>
        /// The final block runs from 173 to RW_READER_WRITER_VERSION_UNSUPPORTED = 189.
        /// </summary>
        RW_API_NOT_IMPLEMENTED_FOR_THIS_PLATHOME = 173,         // その他のエラー
        RW_REQUEST_SYSTEM_CODE_ERROR,                           // 同上
        RW_SEARCH_SERVICE_CODE_ERROR,                           // 同上
        RW_USB_COMMUNICATION_ERROR,                             // 同上
        RW_READER_WRITER_DISCONNECTED,                          // 同上
        RW_NO_SYSTEM_RESOURCES_ERROR,                           // 同上
        RW_COMMAND_CHECKSUM_ERROR,                              // 同上
        RW_COMMAND_IDTR_ERROR,                                  // 同上
        RW_READER_WRITER_MODE_ERROR,                            // 同上
        RW_INVALID_COMMAND_PACKET_PARAMETER,                    // 同上
        RW_INVALID_COMMAND_CODE,                                // 同上
        RW_READER_WRITER_VERSION_MISMATCH,                      // 同上
        RW_ILLEGAL_COMMAND_PACKET,                              // 同上
        RW_READER_WRITER_UNIT_NUMBER_ERROR,                     // 同上
        RW_LOCK_TIMEOUT,                                        // 同上
        RW_GET_ACCESS_AUTHORITY_ERROR,                          // 同上
        RW_READER_WRITER_VERSION_UNSUPPORTED,                   // 同上
    };

}
