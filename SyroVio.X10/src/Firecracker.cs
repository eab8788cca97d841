/*
 * Sends commands to devices by building a string of '0' and '1' characters and signalling each bit
 * on the serial port's DTR and RTS control lines, without writing any data bytes. The constructor
 * fills a per-device on/off code table and configures the port but does not open it. Each
 * SendCommand call builds the frame: Header, a 4-bit house code, a 4-bit group code, an 8-bit
 * command and Footer. It then opens the port, pulses the lines once per bit and closes the port
 * again. Dispose releases the port.
 */
using System;
using System.IO.Ports;

namespace SyroVio.X10
{
    public class Firecracker:IDisposable
    {
        /// <summary>
        /// Public command set. On and Off use per-device codes from the table, while Bright and Dim
        /// append fixed signals regardless of device.
        /// </summary>
        public enum Commands
        {
            On,
            Off,
            Bright,
            Dim
        }

        /// <summary>
        /// Column index into mBinaryCommandCode: TurnOnIndex selects column 0 and TurnOffIndex
        /// selects column 1.
        /// </summary>
        private enum BinaryCommandCodes
        {
            TurnOnIndex = 0,
            TurnOffIndex,

        }

        #region Constants
        /// <summary>
        /// Each constant is sent one character per bit: 16 header bits and 8 footer bits.
        /// </summary>
        private const string Header = "1101010110101010";
        private const string Footer = "10101101";
        private const string BrightCmdSignal = "10001000";
        private const string DimCmdSignal = "10011000";
        private const string LowerDevSignal = "0000";
        private const string UpperDevSignal = "0100";
        /// <summary>
        /// Milliseconds for each half of a bit pulse and for each half of the initial reset.
        /// </summary>
        private const int Delay = 30;
        #endregion

        private readonly SerialPort comPort;
        /// <summary>
        /// Rows are the device number minus one (0..15) and columns are on/off.
        /// </summary>
        private readonly string[,] mBinaryCommandCode = new string[16, 2];
        /// <summary>
        /// Indexed by the letter's offset from 'a', so 'a' gives "0110" and 'p' gives "0011".
        /// </summary>
        private readonly string[] mBinaryHouseCode = new[]
        { 
            "0110","0111","0100","0101",
            "1000","1001","1010","1011",
            "1110","1111","1100","1101",
            "0000","0001","0010","0011"
        };
        bool disposed;

        public Firecracker(int comPortNum)
        {
            mBinaryCommandCode[0, 0] = "00000000";
            mBinaryCommandCode[0, 1] = "00100000";
            
            mBinaryCommandCode[1, 0] = "00010000";
            mBinaryCommandCode[1, 1] = "00110000";
            
            mBinaryCommandCode[2, 0] = "00001000";
            mBinaryCommandCode[2, 1] = "00101000";
           
            mBinaryCommandCode[3, 0] = "00011000";
            mBinaryCommandCode[3, 1] = "00111000";
            
            mBinaryCommandCode[4, 0] = "01000000";
            mBinaryCommandCode[4, 1] = "01100000";
            
            mBinaryCommandCode[5, 0] = "01010000";
            mBinaryCommandCode[5, 1] = "01110000";
            
            mBinaryCommandCode[6, 0] = "01001000";
            mBinaryCommandCode[6, 1] = "01101000";
            
            mBinaryCommandCode[7, 0] = "01011000";
            mBinaryCommandCode[7, 1] = "01111000";
            
            // Rows 8-15 repeat rows 0-7. Devices 9-16 are told apart only by the group code from
            // GetBinaryGroupCode.
            mBinaryCommandCode[8, 0] = "00000000";
            mBinaryCommandCode[8, 1] = "00100000";
            
            mBinaryCommandCode[9, 0] = "00010000";
            mBinaryCommandCode[9, 1] = "00110000";
            
            mBinaryCommandCode[10, 0] = "00001000";
            mBinaryCommandCode[10, 1] = "00101000";
            
            mBinaryCommandCode[11, 0] = "00011000";
            mBinaryCommandCode[11, 1] = "00111000";
            
            mBinaryCommandCode[12, 0] = "01000000";
            mBinaryCommandCode[12, 1] = "01100000";
            
            mBinaryCommandCode[13, 0] = "01010000";
            mBinaryCommandCode[13, 1] = "01110000";
            
            mBinaryCommandCode[14, 0] = "01001000";
            mBinaryCommandCode[14, 1] = "01101000";
            
            mBinaryCommandCode[15, 0] = "01011000";
            mBinaryCommandCode[15, 1] = "01111000";
            
            // The name is built from the number, e.g. 3 gives "COM3". The port stays closed until
            // SendCommand opens it.
            comPort = new SerialPort("COM" + comPortNum)
            {
                BaudRate = 9600,
                DataBits = 8,
                StopBits = StopBits.One,
                Parity = Parity.None,
                ReadTimeout = 1000,
                WriteTimeout = 1000

            };

        }

        public bool SendCommand(X10Command command)
        {
            return SendCommand(command.HouseCode, command.DeviceCode, command.Command);
        }

        public bool SendCommand(char houseCode, int deviceCode, Commands cmd)
        {
            // Example: house 'a', device 3, On gives Header + "0110" + "0000" + "00001000" +
            // Footer, which is 16+4+4+8+8 = 40 bits.
            var command = Header + GetBinaryHouseCode(houseCode) + GetBinaryGroupCode(deviceCode);
            // Dispatches on the enum's name. A value not listed adds no command bits, so the
            // Footer directly follows the group code.
            switch (cmd.ToString())
            {
                case "On":
                    command += GetBinaryCommandCode(deviceCode, BinaryCommandCodes.TurnOnIndex);
                    break;
                case "Off":
                    command += GetBinaryCommandCode(deviceCode, BinaryCommandCodes.TurnOffIndex);
                    break;
                case "Bright":
                    command += BrightCmdSignal;
                    break;
                case "Dim":
                    command += DimCmdSignal;
                    break;
            }
            command += Footer;
            comPort.Open();
            // Drives both lines low and then both high, Delay ms each, as a reset before the first
            // bit.
            comPort.DtrEnable = false;
            comPort.RtsEnable = false;
            System.Threading.Thread.Sleep(Delay);
            comPort.DtrEnable = true;
            comPort.RtsEnable = true;
            System.Threading.Thread.Sleep(Delay);

            for (var i = 0; i < command.Length; i++)
            {
                // A '0' bit sets DTR high and RTS low, while a '1' sets RTS high and DTR low. Both
                // lines then return high between bits.
                if (Convert.ToInt32(command.Substring(i, 1)) == 0)
                {
                    comPort.DtrEnable = true;
                    comPort.RtsEnable = false;
                }
                else
                {
                    comPort.RtsEnable = true;
                    comPort.DtrEnable = false;
                }
                // Each bit takes 2 × Delay = 60 ms, so a 40-bit frame takes about 2.4 s plus the
                // 60 ms reset, and the call blocks for all of it.
                System.Threading.Thread.Sleep(Delay);
                comPort.RtsEnable = true;
                comPort.DtrEnable = true;
                System.Threading.Thread.Sleep(Delay);
            }
            comPort.Close();
            // Returns true whenever no exception was thrown. Nothing is read back from the device.
            return true;
        }

        private string GetBinaryGroupCode(int deviceCode)
        {
            // Devices up to 8, including 0 or negatives, get the lower group; anything above 8
            // gets the upper group.
            if(deviceCode<=8)
                return LowerDevSignal;
            return UpperDevSignal;
        }

        private string GetBinaryHouseCode(char houseCode)
        {
            // Lowercasing makes 'A' and 'a' equivalent. A letter outside 'a'..'p' gives an index
            // outside the array and throws IndexOutOfRangeException.
            houseCode = char.ToLower(houseCode);
            return mBinaryHouseCode[houseCode - 'a'];
        }

        private string GetBinaryCommandCode(int deviceCode, BinaryCommandCodes codeIndex)
        {
            
            // Valid device codes are 1..16. A value of 0 or above 16 throws
            // IndexOutOfRangeException.
            return mBinaryCommandCode[deviceCode-1, (int)codeIndex];
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing. When disposing is false,
            // the port is left untouched.
            if(!disposed)
            {
                if (disposing&&comPort!=null)
                {
                    comPort.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
