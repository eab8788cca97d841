/*
 * Holds the value types for decoded commands: three enums with an UnDefined member and
 * ReceivedCommandArgs. It also holds X10Command, the input accepted by Firecracker.SendCommand.
 */
namespace SyroVio.X10
{
    /// <summary>
    /// A starts at 1, so P is 16 and UnDefined is 17.
    /// </summary>
    public enum HouseCodes
    {
        A= 0x01,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        UnDefined
    }

    public enum CommandCodes
    {
        AllOn,
        AllOff,
        VolumeUp,
        VolumeDown,
        ChannelUp,
        ChannelDown,
        SystemInit,
        UnDefined
    }

    /// <summary>
    /// UnDefined is 0, the default value of an unassigned field.
    /// </summary>
    public enum DeviceCodes
    {
        One = 0x01,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        UnDefined = 0x00
    }

    /// <summary>
    /// Firecracker expects HouseCode 'a'..'p' in either case and DeviceCode 1..16.
    /// </summary>
    public class X10Command
    {
        public char HouseCode { get; set; }
        public int DeviceCode { get; set; }
        public Firecracker.Commands Command { get; set; }
    }

    


    public class ReceivedCommandArgs
    {
        public CommandCodes LastCommand = CommandCodes.UnDefined;
        public HouseCodes LastHouseCode = HouseCodes.UnDefined;
        /// <summary>
        /// Has no initialiser, so it defaults to 0, which is DeviceCodes.UnDefined.
        /// </summary>
        public DeviceCodes LastDeviceCode;

        public ReceivedCommandArgs(CommandCodes Command, HouseCodes HouseCode, DeviceCodes DeviceCode)
        {
            LastCommand = Command;
            LastHouseCode = HouseCode;
            LastDeviceCode = DeviceCode;
        }

        /// <summary>
        /// Leaves all three fields at UnDefined.
        /// </summary>
        public ReceivedCommandArgs()
        {

        }
    }
}
