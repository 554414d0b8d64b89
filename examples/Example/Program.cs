/*
 * Command-line example that opens one of two logger kinds and reads its identity, specification
 * registers and sensor calibration values. It prints them to the console and then closes the
 * connection. Main picks the path from the arguments: ReadKT295U for a serial port with a baud
 * rate, or ReadKT295F for the card reader. Both paths pass their sensor object to PrintSensors.
 * The exit code is 0 on success, 1 when opening or reading fails and 2 for unrecognised arguments.
 */
using System;
using DrameTor.Logger;

namespace Example
{
    /// <summary>
    /// KT295U / KT295F の読出し例
    ///   u PORT BAUD : USB仮想COMポートの KT295U
    ///   f           : PaSoRi RC-S330 (felica.dll) の KT295F
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "u")
            {
                // int.Parse throws FormatException on a non-numeric baud rate, and nothing here
                // catches it.
                return ReadKT295U(args[1], int.Parse(args[2]));
            }
            if (args.Length == 1 && args[0] == "f")
            {
                return ReadKT295F();
            }
            Console.WriteLine("usage: Example u PORT BAUD | Example f");
            return 2;
        }

        private static int ReadKT295U(string port, int baudrate)
        {
            var logger = new KT295U_v5();
            if (!logger.Open(port, baudrate))
            {
                Console.WriteLine("Open: " + logger.ErrMsg);
                return 1;
            }
            try
            {
                // The reads are chained with short-circuit ||, so the first failure skips the rest
                // and ErrMsg describes that step; nothing is printed unless all three succeed.
                if (!logger.GetSerial() || !logger.Register.Read() || !logger.Sensors.Read())
                {
                    Console.WriteLine("Read: " + logger.ErrMsg);
                    return 1;
                }
                Console.WriteLine("SerialNo: " + logger.SerialNo);
                Console.WriteLine("Version: " + logger.Register.SpecsVersion);
                Console.WriteLine("Temperature: " + logger.Register.SpecsTmpMinimum + " .. " + logger.Register.SpecsTmpMaximum
                    + " (resolution " + logger.Register.SpecsTmpResolution + ")");
                PrintSensors(logger.Sensors);
                return 0;
            }
            finally
            {
                // Close runs on every exit from the try block, including the early return after a
                // failed read; it is not reached when Open fails, because that path returns before
                // the try.
                logger.Close();
            }
        }

        private static int ReadKT295F()
        {
            var logger = new KT295F_v5();
            if (!logger.Open())
            {
                Console.WriteLine("Open: false");
                return 1;
            }
            try
            {
                // Same short-circuit chain as the serial path, but this logger exposes no error
                // text, so only the fact of failure is reported.
                if (!logger.IDm.Read() || !logger.Register.Specs.Read() || !logger.Sensors.Read())
                {
                    Console.WriteLine("Read: false");
                    return 1;
                }
                Console.WriteLine("IDm: " + logger.IDm.IdValue);
                Console.WriteLine("Version: " + logger.Register.Specs.SpecsVersion);
                Console.WriteLine("Temperature: " + logger.Register.Specs.SpecsTmpMinimum + " .. " + logger.Register.Specs.SpecsTmpMaximum
                    + " (resolution " + logger.Register.Specs.SpecsTmpResolution + ")");
                PrintSensors(logger.Sensors);
                return 0;
            }
            finally
            {
                logger.Close();
            }
        }

        /// <summary>
        /// Each line prints a coefficient and offset pair separated by a slash; both logger kinds
        /// arrive here through the shared SensorOffsetBase type.
        /// </summary>
        private static void PrintSensors(SensorOffsetBase sensors)
        {
            Console.WriteLine("Internal temperature: " + sensors.TmpCoefIS + " / " + sensors.TmpOffsetIS);
            Console.WriteLine("External temperature: " + sensors.TmpCoefOS + " / " + sensors.TmpOffsetOS);
            Console.WriteLine("Internal humidity: " + sensors.HmdCoefIS + " / " + sensors.HmdOffsetIS);
            Console.WriteLine("External humidity: " + sensors.HmdCoefOS + " / " + sensors.HmdOffsetOS);
            Console.WriteLine("Shock X: " + sensors.ShkCoefX + " / " + sensors.ShkOffsetX);
            Console.WriteLine("Shock Y: " + sensors.ShkCoefY + " / " + sensors.ShkOffsetY);
            Console.WriteLine("Shock Z: " + sensors.ShkCoefZ + " / " + sensors.ShkOffsetZ);
        }
    }
}
