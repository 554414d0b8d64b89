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
        public int lngCardIdm;

        /// <summary>
        /// Pmm
        /// </summary>
        public int lngCardPmm;
    }
}
