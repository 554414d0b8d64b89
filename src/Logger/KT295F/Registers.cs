/*
 * Builds a RegisterSpecs from the shared RCS330 reader and exposes it as Specs.
 */
namespace DrameTor.Logger.KT295F
{
    public class Registers
    {
        /// <summary>
        /// 【仕様パラメータ】
        /// </summary>
        public RegisterSpecs Specs = null;

        public Registers(ref DrameTor.NFC.PaSoRi.RCS330 obj)
        {
            Specs = new RegisterSpecs(ref obj);
        }
    }
}
