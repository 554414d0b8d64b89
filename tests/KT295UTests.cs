/*
 * Runs KT295U_v5 over a serial port served by a Python process started for each test. The process
 * gets an image file holding the 8 serial bytes, the 96 register bytes and the reference and trial
 * correction slots, and prints its port name as the first output line. Each test opens that port
 * at 9600 baud, and Dispose closes the logger, kills the process and deletes the image, so no
 * state carries between tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DrameTor.Logger;
using Xunit;

namespace DrameTor.Tests
{
    /// <summary>
    /// KT295U_v5 をロガーのスタンドイン(stubs/kt295u_logger.py, 疑似端末)に繋いで試す
    /// </summary>
    public class KT295UTests : IDisposable
    {
        private static readonly byte[] Serial = { 0x09, 0x05, 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC };
        private readonly string m_image = Path.GetTempFileName();
        private readonly Process m_standIn;
        private readonly string m_port;
        private readonly KT295U_v5 m_logger = new KT295U_v5();

        public KT295UTests()
        {
            File.WriteAllBytes(m_image, Serial.Concat(TestData.Registers())
                .Concat(TestData.Slots(1000, 0, 998, -3, 1002, 5, -1, -1, 1000, 0, 1000, 0, 1000, 0))
                .Concat(TestData.Slots(1001, 1, -1, -1, 999, -2, -1, -1, -1, -1, -1, -1, -1, -1)).ToArray());
            var start = new ProcessStartInfo("python3") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(TestData.Stubs(), "kt295u_logger.py"));
            start.ArgumentList.Add(m_image);
            m_standIn = Process.Start(start);
            // ReadLine blocks until the process prints the port name, so the port exists before
            // any test opens it.
            m_port = m_standIn.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            m_logger.Close();
            // Kill also ends a process left suspended by the no-answer test.
            m_standIn.Kill();
            m_standIn.WaitForExit();
            File.Delete(m_image);
        }

        private void Open()
        {
            // The message argument is evaluated after Open returns, so a failing assert shows the
            // reason Open left in ErrMsg.
            Assert.True(m_logger.Open(m_port, 9600), m_logger.ErrMsg);
        }

        [Fact]
        public void OpenAndClose()
        {
            Assert.True(m_logger.Open(m_port, 9600), m_logger.ErrMsg);
            Assert.True(m_logger.Close());

            // The parameterless Open uses the PortName and Baudrate properties set here, and
            // GetSerial shows that connection works.
            m_logger.PortName = m_port;
            m_logger.Baudrate = 9600;
            Assert.True(m_logger.Open(), m_logger.ErrMsg);
            Assert.True(m_logger.GetSerial());
            Assert.True(m_logger.Close());
        }

        [Fact]
        public void GetSerial()
        {
            Open();
            Assert.True(m_logger.GetSerial(), m_logger.ErrMsg);
            // Serial bytes 09 05 12 34 56 78 9A BC come out as the first byte in hex, a dash, then
            // the other seven bytes as uppercase hex.
            Assert.Equal("09-05123456789ABC", m_logger.SerialNo);
        }

        [Fact]
        public void ReadRegisters()
        {
            Open();
            Assert.True(m_logger.Register.Read(), m_logger.ErrMsg);
            var specs = m_logger.Register;
            Assert.Equal(0.1m, specs.SpecsTmpResolution);
            Assert.Equal(-40.0m, specs.SpecsTmpMinimum);
            Assert.Equal(125.0m, specs.SpecsTmpMaximum);
            Assert.Equal(100m, specs.SpecsHmdMaximum);
            Assert.Equal(10.0m, specs.SpecsShkMaximum);
            Assert.Equal(16000, specs.SpecsTmpCount);
            Assert.Equal(64, specs.SpecsMemoPageCount);
            Assert.Equal(3, specs.SpecsTypeNum);
            Assert.Equal("ver5.1", specs.SpecsVersion);
            Assert.Equal(0x5100, specs.SpecsVersionVal);
            Assert.True(specs.SpecsFunctionBuzzer && specs.SpecsFunctionShock && !specs.SpecsFunctionLcd);
            Assert.True(specs.SpecsFunctionCorrectionSetting);
            Assert.True(specs.SpecsFunctionTrialCorrection);
        }

        [Fact]
        public void ReadSensors()
        {
            Open();
            var sensors = m_logger.Sensors;
            Assert.True(sensors.Read(), m_logger.ErrMsg);
            Assert.True(sensors.TmpConfIS && sensors.HmdConfIS && sensors.TmpConfOS && sensors.ShkConfZ);
            Assert.Equal((1000, 0), (sensors.TmpCoefIS, (int)sensors.TmpOffsetIS));
            Assert.Equal((998, -3), (sensors.HmdCoefIS, (int)sensors.HmdOffsetIS));
            Assert.Equal((1002, 5), (sensors.TmpCoefOS, (int)sensors.TmpOffsetOS));
            // The fourth slot was written as (-1, -1), an unset slot, so its Conf flag stays
            // false.
            Assert.False(sensors.HmdConfOS);
        }

        [Fact]
        public void WriteSensor()
        {
            Open();
            var sensors = m_logger.Sensors;
            // Sensor number 1 selects external temperature, so TmpCoefOS changes while the
            // neighbouring internal humidity slot keeps 998/-3.
            Assert.True(sensors.Write(1, 1010, -7), m_logger.ErrMsg);
            Assert.True(sensors.Read(), m_logger.ErrMsg);
            Assert.Equal((1010, -7), (sensors.TmpCoefOS, (int)sensors.TmpOffsetOS));
            Assert.Equal((998, -3), (sensors.HmdCoefIS, (int)sensors.HmdOffsetIS));
        }

        [Fact]
        public void ReadTrial()
        {
            Open();
            var sensors = m_logger.Sensors;
            Assert.True(sensors.ReadNow(), m_logger.ErrMsg);
            Assert.Equal((1001, 1), (sensors.TmpCoefIS, (int)sensors.TmpOffsetIS));
            Assert.Equal((999, -2), (sensors.TmpCoefOS, (int)sensors.TmpOffsetOS));
            // Internal humidity is unset in the trial slots, and the expected (1000, 0) differs
            // from the 998/-3 of the reference slots.
            Assert.Equal((1000, 0), (sensors.HmdCoefIS, (int)sensors.HmdOffsetIS));
            Assert.False(sensors.TmpConfIS);
        }

        [Fact]
        public void WriteTrial()
        {
            Open();
            var sensors = m_logger.Sensors;
            // Sensor number 2 selects internal humidity in the trial slots; internal temperature
            // keeps its trial value 1001/1.
            Assert.True(sensors.WriteTrial(2, 995, 4), m_logger.ErrMsg);
            Assert.True(sensors.ReadNow(), m_logger.ErrMsg);
            Assert.Equal((995, 4), (sensors.HmdCoefIS, (int)sensors.HmdOffsetIS));
            Assert.Equal((1001, 1), (sensors.TmpCoefIS, (int)sensors.TmpOffsetIS));
        }

        [Fact]
        public void OpenErrors_LeaveTheReason()
        {
            Assert.False(m_logger.Open("/dev/no-such-port", 9600));
            Assert.NotEqual("", m_logger.ErrMsg);

            Assert.False(m_logger.GetSerial());
            // After the failed Open the port stays closed, and GetSerial reports that instead of
            // succeeding.
            Assert.Equal("ポートがオープンされていません。", m_logger.ErrMsg);

            Open();
            // A second Open while a port is already open is refused with a port-in-use message.
            Assert.False(m_logger.Open("/dev/no-such-port", 9600));
            Assert.Equal("ポートは使用中です。", m_logger.ErrMsg);
        }

        [Fact]
        public void WriteArgumentsOutOfRange_SendNothing()
        {
            Open();
            var sensors = m_logger.Sensors;
            foreach (Func<short, short, short, bool> write in new Func<short, short, short, bool>[] { sensors.Write, sensors.WriteTrial })
            {
                // Each call puts one argument just past its range, and the number in ErrMsg names
                // the failing argument: 1 for the sensor number, 2 for the coefficient, 3 for the
                // offset.
                Assert.False(write(7, 1000, 0));
                Assert.Equal("コマンドの引数が異常です(1)", m_logger.ErrMsg);
                Assert.False(write(0, 2000, 0));
                Assert.Equal("コマンドの引数が異常です(2)", m_logger.ErrMsg);
                Assert.False(write(0, 1000, 128));
                Assert.Equal("コマンドの引数が異常です(3)", m_logger.ErrMsg);
            }
            // Reading both blocks back with their original values shows that none of the rejected
            // writes changed the logger.
            Assert.True(sensors.Read());
            Assert.Equal((1000, 0), (sensors.TmpCoefIS, (int)sensors.TmpOffsetIS));
            Assert.True(sensors.ReadNow());
            Assert.Equal((1001, 1), (sensors.TmpCoefIS, (int)sensors.TmpOffsetIS));
        }

        [Fact]
        public void LoggerNotAnswering_FailsOnceRetriesRunOut()
        {
            Open();
            // SIGSTOP freezes the process, so the port stays open but nothing answers.
            Process.Start("kill", "-STOP " + m_standIn.Id).WaitForExit();
            var watch = Stopwatch.StartNew();
            Assert.False(m_logger.GetSerial());
            // GetSerial must keep trying before it fails; the lower bound is 2 × 3 × 250 = 1500
            // ms.
            Assert.True(watch.ElapsedMilliseconds >= 2 * 3 * 250);
        }
    }
}
