/*
 * Wraps a shared RCS330 reader for write and read exchanges against one fixed service code, and
 * compares byte ranges. Both exchange methods pass the same service code array, the caller's block
 * numbers and packet, and a fresh two-byte buffer that is then dropped, so only the reader's
 * success flag reaches the caller.
 */
namespace DrameTor.Logger.KT295F
{
    public class KT295FComm
    {
        protected DrameTor.NFC.PaSoRi.RCS330 m_objSdk;

        protected readonly int[] servicecode;

        protected const int DEFAULT_TIMEOUT = 250;
        protected const int DEFAULT_RETRY = 3;

        public KT295FComm(ref DrameTor.NFC.PaSoRi.RCS330 obj)
        {
            m_objSdk = obj;
            servicecode = new int[]{ 0x0009 };
        }

        internal bool CommunicationThruWrite(int[] blocknum, byte[] packet, int timeout=DEFAULT_TIMEOUT, int retry= DEFAULT_RETRY)
        {
            byte[] rBuff = new byte[2];
            return m_objSdk.CommunicationThru(servicecode, DrameTor.NFC.PaSoRi.RCS330.CommThruWriteWoeCode, blocknum, ref packet, ref rBuff, timeout, retry);
        }

        internal bool CommunicationThruRead(int[] blocknum, ref byte[] packet, int timeout = DEFAULT_TIMEOUT, int retry = DEFAULT_RETRY)
        {
            byte[] rBuff = new byte[2];
            return m_objSdk.CommunicationThru(servicecode, DrameTor.NFC.PaSoRi.RCS330.CommThruReadWoeCode, blocknum, ref packet, ref rBuff, timeout, retry);
        }

        internal bool BlockDataCompare(byte[] src, int src_start, byte[] src_base, int base_start, int size)
        {
            // Returns false rather than throwing when either range overruns its array, e.g.
            // comparing 4 bytes from index 2 needs Length of at least 6; a size of 0 within bounds
            // returns true.
            if ((src.Length < src_start + size) || (src_base.Length < base_start + size))
                return false;

            for(int i=0; i<size; i++)
            { 
                if(src[src_start++] != src_base[base_start++]) return false;
            }
            return true;
        }
    }
}
