/*
 * Decodes a received pair of byte values into house, device and command through ref parameters.
 * The first value picks the house code, except 0x7f, which sets SystemInit instead. The second
 * value picks the command and, for the channel commands, a device. Each parameter is assigned only
 * on a match, so unmatched values leave the caller's values in place. The second switch runs after
 * the first, so a match there overwrites a SystemInit set by 0x7f.
 */
namespace SyroVio.X10
{
    public class HouseAndDeviceCodeUtil
    {
        /// <summary>
        /// The parameters are ref, so callers should preset them (e.g. to UnDefined) to detect
        /// values that were not recognised.
        /// </summary>
        public static void GetHouseAndDeviceCode(int First, int Second, ref HouseCodes House, ref DeviceCodes Device, ref CommandCodes Command)
        {
            switch (First)
            {
                // These values are the Firecracker house bit strings placed in the upper nibble: A
                // is "0110", giving 0x60, and M is "0000", giving 0.
                case 0x60:
                    House = HouseCodes.A;
                    break;
                case 0x70:
                    House = HouseCodes.B;
                    break;
                case 0x40:
                    House = HouseCodes.C;
                    break;
                case 0x50:
                    House = HouseCodes.D;
                    break;
                case 0x90:
                    House = HouseCodes.F;
                    break;
                case 0xa0:
                    House = HouseCodes.G;
                    break;
                case 0xb0:
                    House = HouseCodes.H;
                    break;
                case 0x80:
                    House = HouseCodes.E;
                    break;
                // 0x7f sets only Command, and House keeps whatever the caller passed in. Any First
                // value not listed leaves House unchanged.
                case 0x7f:
                    Command = CommandCodes.SystemInit;
                    break;
                case 0xf0:
                    House = HouseCodes.J;
                    break;
                case 0xe0:
                    House = HouseCodes.I;
                    break;
                case 0xc0:
                    House = HouseCodes.K;
                    break;
                case 0xd0:
                    House = HouseCodes.L;
                    break;
                case 0:
                    House = HouseCodes.M;
                    break;
                case 0x10:
                    House = HouseCodes.N;
                    break;
                case 0x20:
                    House = HouseCodes.O;
                    break;
                case 0x30:
                    House = HouseCodes.P;
                    break;
            }

            switch (Second)
            {
                // 0x88 and 0x98 equal Firecracker's BrightCmdSignal "10001000" and DimCmdSignal
                // "10011000", decoded here as VolumeUp and VolumeDown.
                case 0x88:
                    Command = CommandCodes.VolumeUp;
                    return;
                case 0x98:
                    Command = CommandCodes.VolumeDown;
                    return;
                // AllOn and AllOff set no device, so Device keeps its prior value.
                case 0x90:
                    Command =CommandCodes.AllOn;
                    return;
                case 0x80:
                    Command = CommandCodes.AllOff;
                    return;
                // The remaining values are the per-device table codes. On codes (e.g. 0x10 =
                // "00010000", device 2) decode as ChannelUp, and off codes (e.g. 0x20 =
                // "00100000", device 1) decode as ChannelDown. The group code is not an input, so
                // devices 9-16 decode as One to Eight.
                case 0:
                    Device = DeviceCodes.One;
                    Command = CommandCodes.ChannelUp;
                    return;
                case 0x20:
                    Device = DeviceCodes.One;
                    Command = CommandCodes.ChannelDown;
                    return;
                case 0x28:
                    Device = DeviceCodes.Three;
                    Command = CommandCodes.ChannelDown;
                    return;
                case 0x30:
                    Device = DeviceCodes.Two;
                    Command = CommandCodes.ChannelDown;
                    return;
                case 0x38:
                    Device = DeviceCodes.Four;
                    Command = CommandCodes.ChannelDown;
                    return;

                case 0x60:
                    Device = DeviceCodes.Five;
                    Command = CommandCodes.ChannelDown;
                    return;
                case 0x70:
                    Device = DeviceCodes.Six;
                    Command = CommandCodes.ChannelDown;
                    return;
                case 0x68:
                    Device = DeviceCodes.Seven;
                    Command = CommandCodes.ChannelDown;
                    return;
                case 0x78:
                    Device = DeviceCodes.Eight;
                    Command = CommandCodes.ChannelDown;
                    return;

                case 0x40:
                    Device = DeviceCodes.Five;
                    Command = CommandCodes.ChannelUp;
                    return;
                case 0x50:
                    Device = DeviceCodes.Six;
                    Command = CommandCodes.ChannelUp;
                    return;               
                case 0x48:
                    Device = DeviceCodes.Seven;
                    Command = CommandCodes.ChannelUp;
                    return;               
                case 0x58:
                    Device = DeviceCodes.Eight;
                    Command = CommandCodes.ChannelUp;
                    return;
                case 0x08:
                    Device = DeviceCodes.Three;
                    Command = CommandCodes.ChannelUp;
                    return;
                case 0x10:
                    Device = DeviceCodes.Two;
                    Command = CommandCodes.ChannelUp;
                    return;
                case 0x18:
                    Device = DeviceCodes.Four;
                    Command = CommandCodes.ChannelUp;
                    // Uses break rather than return, which has the same effect because the method
                    // ends right after the switch.
                    break;
                default:
                    // Unrecognised values leave Device and Command as they were, including any
                    // SystemInit set above.
                    return;
            }
        }
    }
}
