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
        public int lngSystemCode;

        /// <summary>
        /// タイムスロット
        /// </summary>
        public byte bytTimeSlot;
    }
}
