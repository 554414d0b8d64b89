namespace DrameTor.NFC.PaSoRi
{
    /// <summary>
    /// カード情報
    /// </summary>
    internal struct StructureCardInformation
    {
        /// <summary>
        /// IDm
        /// </summary>
        public System.IntPtr lngCardIdm;

        /// <summary>
        /// Pmm
        /// </summary>
        public System.IntPtr lngCardPmm;
    }
}
