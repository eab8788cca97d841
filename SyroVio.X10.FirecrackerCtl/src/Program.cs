/*
 * Command-line entry point that checks four arguments, builds an X10Command and sends it through a
 * Firecracker opened on the parsed COM port. ParseArgs sets the static comPort as a side effect,
 * so it must run before the Firecracker is created. On bad input it prints usage and returns null,
 * and Main then sends nothing.
 */
using System;
using System.IO.Ports;

namespace SyroVio.X10.FirecrackerCtl
{
    class Program
    {
        /// <summary>
        /// The default 1 is overwritten whenever the device-code checks pass, because the port
        /// parse is last in the &amp;&amp; chain.
        /// </summary>
        private static int comPort = 1;

        static void Main(string[] args)
        {
            X10Command command = ParseArgs(args);

            if (command != null)
            {
                // The Firecracker is disposed after the single send, even if SendCommand throws.
                using (Firecracker firecracker = new Firecracker(comPort))
                {
                    firecracker.SendCommand(command);
                }
            }
        }

        static X10Command ParseArgs(string[] args)
        {
            int deviceCode = 1;
            // Requires exactly four arguments and a one-character house code from A to P, either case.
            bool validArgs = (args.Length == 4 && args[1].Length == 1 && char.ToUpper(args[1][0]) >= 'A' && char.ToUpper(args[1][0]) <= 'P');
            Firecracker.Commands command = Firecracker.Commands.Off;

            if (validArgs)
            {
                // Port and device code must be integers, the device code 1 to 16; a failed parse
                // also sets its value to 0, which is harmless only because validArgs discards it.
                validArgs = (int.TryParse(args[2], out deviceCode) && deviceCode >= 1 && deviceCode <= 16 && int.TryParse(args[0], out comPort));

                try
                {
                    // The name must match a Commands member in the same case, so "on" is rejected;
                    // any parse error lands in the catch.
                    command = (Firecracker.Commands)Enum.Parse(typeof(Firecracker.Commands), args[3]);
                }
                catch (Exception) { validArgs = false; }
            }

            if (!validArgs)
            {
                Console.WriteLine("FirecrackerCtl.exe <ComPort> <HouseCode> <DeviceCode> <Command>");
                Console.WriteLine("");
                Console.Write("Available COM Ports: ");
                foreach (string name in SerialPort.GetPortNames())
                {
                    // Only the number is shown, so "COM3" prints as "3", matching the ComPort
                    // argument.
                    Console.Write(name.Replace("COM", "") + " ");
                }
                Console.WriteLine("");
                Console.WriteLine("HouseCodes: A-P");
                Console.WriteLine("DeviceCodes: 1-16");
                Console.WriteLine("Commands: On Off Bright Dim");
                return null;
            }
            else
            {
                X10Command x10Command = new X10Command();
                // The house code keeps the case the user typed; only the check above upper-cased
                // it.
                x10Command.HouseCode = args[1][0];
                x10Command.DeviceCode = deviceCode;
                x10Command.Command = command;
                return x10Command;
            }
        }
    }
}
