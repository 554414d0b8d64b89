namespace DrameTor.NFC.PaSoRi
{
    /// <summary>
    /// ポーリング
    /// </summary>
    internal struct StructurePolling
    {
        /// <summary>
        /// システムコード。ISO/IEC 18092だとここに入力するとDetectRequestまでできる
        /// </summary>
        public System.IntPtr lngSystemCode;

        /// <summary>
        /// タイムスロット
        /// </summary>
        public byte bytTimeSlot;
    }
}
