/*
 * Bundles one RCS330 reader with three helper objects that are all handed that same reader by
 * reference, so Open and Close here open and close the single link they share.
 */
namespace DrameTor.Logger
{
    public class KT295F_v5
    {
        private DrameTor.NFC.PaSoRi.RCS330 m_objComm;
        public KT295F.LoggerIDm IDm;
        public KT295F.Registers Register;
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public KT295F.SensorOffsetV2 Sensors;

        public KT295F_v5()
        {
            this.m_objComm = new DrameTor.NFC.PaSoRi.RCS330();
            this.IDm = new KT295F.LoggerIDm(ref this.m_objComm);
            this.Register = new KT295F.Registers(ref this.m_objComm);
            this.Sensors = new KT295F.SensorOffsetV2(ref this.m_objComm);
        }

        ~KT295F_v5()
        {
            // RCS330 closes the reader and releases the native library only while its buffers are
            // still pinned, that is, after a successful Open that has not been followed by Close.
            this.m_objComm.Dispose();
        }

        public bool Open()
        {
            return this.m_objComm.Open();
        }

        public bool Close()
        {
            return this.m_objComm.Close();
        }
    }
}
