namespace DrameTor.NFC.PaSoRi
{
    /// <summary>
    /// FeliCaエラーコード定義
    /// </summary>
    internal enum EnumrationFeliCaErrorType : uint
    {
        FELICA_ERROR_NOT_OCCURRED = 0,    // エラーなし
    };

}
