/*
 * Runs KT295F_v5 against a card image file that the constructor writes fresh for each test and
 * Dispose deletes, so every test starts from the same IDm, register and correction data. Most
 * tests open the logger and poll the IDm first, then read or write the correction blocks and
 * compare the results with the values packed here.
 */
using System;
using System.IO;
using System.Linq;
using DrameTor.Logger;
using DrameTor.NFC.PaSoRi;
using Xunit;

namespace DrameTor.Tests
{
    /// <summary>
    /// KT295F_v5 を felica.dll のスタンドイン(stubs/felica, カードは作業フォルダの felica.card)で試す
    /// </summary>
    public class KT295FTests : IDisposable
    {
        private const string Card = "felica.card";
        private static readonly byte[] IDm = { 0x01, 0x2E, 0x45, 0x76, 0x89, 0xAB, 0xCD, 0xEF };
        private readonly KT295F_v5 m_logger;

        public KT295FTests()
        {
            // The image is the 8 IDm bytes, 8 zero bytes, the 96 register bytes, then the
            // reference correction slots and the trial slots; each (-1, -1) pair becomes FF FF FF
            // FF, an unset slot, so external humidity is unset in both sets.
            File.WriteAllBytes(Card, IDm.Concat(new byte[8]).Concat(TestData.Registers())
                .Concat(TestData.Slots(1000, 0, 998, -3, 1002, 5, -1, -1, 1000, 0, 1000, 0, 1000, 0))
                .Concat(TestData.Slots(1001, 1, -1, -1, 999, -2, -1, -1, -1, -1, -1, -1, -1, -1)).ToArray());
            m_logger = new KT295F_v5();
        }

        public void Dispose()
        {
            m_logger.Close();
            File.Delete(Card);
        }

        private void OpenAndPoll()
        {
            Assert.True(m_logger.Open());
            Assert.True(m_logger.IDm.Read());
        }

        [Fact]
        public void OpenAndClose()
        {
            Assert.True(m_logger.Open());
            Assert.True(m_logger.Close());
            Assert.True(m_logger.Open());
        }

        [Fact]
        public void RCS330AloneThroughIFeliCa()
        {
            IFeliCa reader = new RCS330();
            Assert.True(reader.Open());
            Assert.True(reader.Polling(0xFEE1, 0));
            // The IDm string is the 8 IDm bytes at the start of the card, written as uppercase hex
            // with no separators.
            Assert.Equal("012E457689ABCDEF", reader.IDm);
            Assert.True(reader.Close());
        }

        [Fact]
        public void DisposingAnotherReaderLeavesThisOneOpen()
        {
            var other = new RCS330();
            OpenAndPoll();
            // Disposing a second reader object that was never opened must not close the connection
            // the logger holds.
            other.Dispose();
            Assert.True(m_logger.IDm.Read());
        }

        [Fact]
        public void ReadIDm()
        {
            Assert.True(m_logger.Open());
            Assert.True(m_logger.IDm.Read());
            Assert.Equal("012E457689ABCDEF", m_logger.IDm.IdValue);
        }

        [Fact]
        public void ReadSpecs()
        {
            OpenAndPoll();
            var specs = m_logger.Register.Specs;
            Assert.True(specs.Read());
            Assert.Equal(0.1m, specs.SpecsTmpResolution);
            Assert.Equal(-40.0m, specs.SpecsTmpMinimum);
            Assert.Equal(125.0m, specs.SpecsTmpMaximum);
            Assert.Equal(100m, specs.SpecsHmdMaximum);
            Assert.Equal(10.0m, specs.SpecsShkMaximum);
            Assert.Equal(16000, specs.SpecsTmpCount);
            Assert.Equal(64, specs.SpecsMemoPageCount);
            Assert.Equal(3, specs.SpecsTypeNum);
            Assert.Equal("ver5.1", specs.SpecsVersion);
            Assert.True(specs.SpecsFunctionBuzzer && specs.SpecsFunctionShock && !specs.SpecsFunctionLcd);
        }

        [Fact]
        public void ReadSensorsAndTrial()
        {
            OpenAndPoll();
            var sensors = m_logger.Sensors;
            Assert.True(sensors.Read());
            Assert.True(sensors.TmpConfIS && sensors.HmdConfIS && sensors.TmpConfOS && sensors.ShkConfZ);
            // Slots are packed as internal temperature, internal humidity, external temperature,
            // external humidity, x, y, z, so 998/-3 from the second slot lands in the internal
            // humidity properties.
            Assert.Equal((998, -3), (sensors.HmdCoefIS, (int)sensors.HmdOffsetIS));
            Assert.Equal((1002, 5), (sensors.TmpCoefOS, (int)sensors.TmpOffsetOS));
            Assert.False(sensors.HmdConfOS);

            Assert.True(sensors.ReadNow());
            Assert.Equal((1001, 1), (sensors.TmpCoefIS, (int)sensors.TmpOffsetIS));
            Assert.Equal((999, -2), (sensors.TmpCoefOS, (int)sensors.TmpOffsetOS));
            // Internal humidity is unset in the trial slots, so the 998/-3 loaded by Read just
            // before must not remain: the test expects (1000, 0).
            Assert.Equal((1000, 0), (sensors.HmdCoefIS, (int)sensors.HmdOffsetIS));
            Assert.False(sensors.TmpConfIS);
        }

        [Fact]
        public void WriteSensorAndTrial()
        {
            OpenAndPoll();
            var sensors = m_logger.Sensors;
            // Sensor number 1 selects the third slot (external temperature) and number 2 the
            // second slot (internal humidity); the asserts below check exactly those properties,
            // so a change in that mapping fails here.
            Assert.True(sensors.Write(1, 1010, -7));
            Assert.True(sensors.WriteTrial(2, 995, 4));

            Assert.True(sensors.Read());
            Assert.Equal((1010, -7), (sensors.TmpCoefOS, (int)sensors.TmpOffsetOS));
            // The write sends back the whole block it read, so the untouched internal humidity
            // slot must still read 998/-3.
            Assert.Equal((998, -3), (sensors.HmdCoefIS, (int)sensors.HmdOffsetIS));
            Assert.True(sensors.ReadNow());
            Assert.Equal((995, 4), (sensors.HmdCoefIS, (int)sensors.HmdOffsetIS));
            Assert.Equal((1001, 1), (sensors.TmpCoefIS, (int)sensors.TmpOffsetIS));
        }

        [Fact]
        public void NoCardOrReadError_IDmReadFailsUntilTheCardIsBack()
        {
            var card = File.ReadAllBytes(Card);
            File.Delete(Card);
            Assert.True(m_logger.Open());
            Assert.False(m_logger.IDm.Read());
            // An image holding only the 8 IDm bytes must still fail the read; restoring the full
            // image makes it succeed again without reopening the logger.
            File.WriteAllBytes(Card, IDm);
            Assert.False(m_logger.IDm.Read());
            File.WriteAllBytes(Card, card);
            Assert.True(m_logger.IDm.Read());
        }

        [Fact]
        public void WriteArgumentsOutOfRange_LeaveTheCard()
        {
            OpenAndPoll();
            var before = File.ReadAllBytes(Card);
            var sensors = m_logger.Sensors;
            foreach (Func<short, short, short, bool> write in new Func<short, short, short, bool>[] { sensors.Write, sensors.WriteTrial })
            {
                // Each call puts one argument one past the upper bound the writer checks: sensor
                // number 7 (0 to 6), coefficient 2000 (1 to 1999), offset 128 (-128 to 127); the
                // byte-for-byte file comparison after the loop shows none of them reached the
                // card.
                Assert.False(write(7, 1000, 0));
                Assert.False(write(0, 2000, 0));
                Assert.False(write(0, 1000, 128));
            }
            Assert.Equal(before, File.ReadAllBytes(Card));
        }
    }
}
