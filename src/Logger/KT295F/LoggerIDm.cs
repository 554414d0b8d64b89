/*
 * Polls through the shared RCS330 reader with fixed arguments and exposes its IDm; IdValue reads
 * the reader's property on each access, so this class stores no value of its own.
 */
namespace DrameTor.Logger.KT295F
{
    public class LoggerIDm
    {
        private DrameTor.NFC.PaSoRi.RCS330 m_objSdk;

        public LoggerIDm(ref DrameTor.NFC.PaSoRi.RCS330 obj)
        {
            m_objSdk = obj;
        }

        /// <summary>
        /// IDmの読込
        /// </summary>
        /// <returns> 判定 (true=正常 , false=異常) </returns>
        public bool Read()
        {
            return m_objSdk.Polling(0xFEE1, 0x00);
        }

        /// <summary>
        /// IDm値
        /// </summary>
        public string IdValue
        {
            get { return m_objSdk.IDm; }
        }
    }
}
