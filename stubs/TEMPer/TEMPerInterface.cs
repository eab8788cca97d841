// Stand-in for the TEMPer USB thermometer's library, a device that no machine here has.
// It reads the Celsius value from the environment variable TEMPER_CELSIUS instead of the device.
using System;
using System.Globalization;

namespace TEMPer
{
    public static class TEMPerInterface
    {
        /// <summary>
        /// Returns TEMPER_CELSIUS (invariant culture), or double.MinValue, the failure signal, when
        /// it is unset or not a number.
        /// </summary>
        public static double ReadTemperature()
        {
            double celsius;
            return double.TryParse(Environment.GetEnvironmentVariable("TEMPER_CELSIUS"), NumberStyles.Float,
                CultureInfo.InvariantCulture, out celsius) ? celsius : double.MinValue;
        }
    }
}
