/*
 * Checks the X10 code decoder on chosen byte pairs, and checks FirecrackerCtl and Firecracker. It
 * covers the frames logged through a Cm17aPort, the usage text for an unusable command word, and
 * an exception for a bad house letter.
 */
using System;
using SyroVio.X10;
using Xunit;

namespace SyroVio.Tests
{
    public class X10Tests
    {
        /// <summary>
        /// Wraps the ref-parameter decoder in a tuple; each part starts as UnDefined, so any part
        /// the decoder leaves unset shows as UnDefined in the asserts.
        /// </summary>
        private static (HouseCodes, DeviceCodes, CommandCodes) Decode(int first, int second)
        {
            HouseCodes house = HouseCodes.UnDefined;
            DeviceCodes device = DeviceCodes.UnDefined;
            CommandCodes command = CommandCodes.UnDefined;
            HouseAndDeviceCodeUtil.GetHouseAndDeviceCode(first, second, ref house, ref device, ref command);
            return (house, device, command);
        }

        [Fact]
        public void DecodesHouseWithUnitOnAndOff()
        {
            Assert.Equal((HouseCodes.A, DeviceCodes.One, CommandCodes.ChannelUp), Decode(0x60, 0x00));
            Assert.Equal((HouseCodes.P, DeviceCodes.Eight, CommandCodes.ChannelDown), Decode(0x30, 0x78));
        }

        [Fact]
        public void DecodesGroupAndSystemBytesAndLeavesUnknownOnesAlone()
        {
            Assert.Equal((HouseCodes.C, DeviceCodes.UnDefined, CommandCodes.AllOn), Decode(0x40, 0x90));
            Assert.Equal((HouseCodes.E, DeviceCodes.UnDefined, CommandCodes.AllOff), Decode(0x80, 0x80));
            Assert.Equal((HouseCodes.J, DeviceCodes.UnDefined, CommandCodes.VolumeUp), Decode(0xF0, 0x88));
            Assert.Equal((HouseCodes.M, DeviceCodes.UnDefined, CommandCodes.VolumeDown), Decode(0x00, 0x98));
            Assert.Equal((HouseCodes.UnDefined, DeviceCodes.UnDefined, CommandCodes.SystemInit), Decode(0x7F, 0x55));
            // A pair the decoder doesn't recognise must leave all three parts at their starting
            // UnDefined.
            Assert.Equal((HouseCodes.UnDefined, DeviceCodes.UnDefined, CommandCodes.UnDefined), Decode(0x05, 0x55));
        }

        [Fact]
        public void FirecrackerCtlSendsTheFramesOfFirecrackersTables()
        {
            using (var port = new Cm17aPort())
            {
                // Each run sends one frame, and the log holds one line per frame in sending order,
                // so the expected array follows the order of the two runs.
                port.Run("FirecrackerCtl.exe", "1 A 1 On");
                port.Run("FirecrackerCtl.exe", "1 P 16 Off");
                Assert.Equal(new[]
                {
                    "1101010110101010" + "0110" + "0000" + "00000000" + "10101101",
                    "1101010110101010" + "0011" + "0100" + "01111000" + "10101101"
                }, port.Frames());
            }
        }

        [Fact]
        public void FirecrackerCtlPrintsTheUsageForArgumentsItCantUse()
        {
            using (var port = new Cm17aPort())
            {
                // Lowercase "on" isn't accepted; the program prints the usage, still exits with 0
                // as Run requires, and logs no frame.
                Assert.StartsWith("FirecrackerCtl.exe <ComPort> <HouseCode> <DeviceCode> <Command>",
                    port.Run("FirecrackerCtl.exe", "1 A 1 on"));
                Assert.Empty(port.Frames());
            }
        }

        /// <summary>
        /// Firecracker(9) is built outside Assert.Throws, so constructing it must not throw; only
        /// SendCommand with 'q', which lies outside A to P, must throw IndexOutOfRangeException.
        /// </summary>
        [Fact]
        public void HouseOutsideAToPThrowsBeforeThePortIsOpened()
        {
            // No COM9 exists, so reaching SerialPort.Open would throw an IOException instead.
            using (var firecracker = new Firecracker(9))
                Assert.Throws<IndexOutOfRangeException>(() => firecracker.SendCommand('q', 1, Firecracker.Commands.On));
        }
    }
}
