using System;

namespace AutotuningModule
{
    /// <summary>
    /// Unit conversions shared by the view models.
    /// </summary>
    public static class MyUtility
    {
        /// <summary>
        /// Speed in rpm to pulses per second: rpm × ppr / 60.
        /// </summary>
        public static double ConvertRpmToPps(int pulsePerRevolution, int rpm)
        {
            return (double)rpm * pulsePerRevolution / 60.0;
        }

        /// <summary>
        /// Pulses per second to rpm: pps × 60 / ppr; 0 while the resolution is unknown (0).
        /// </summary>
        public static double ConvertPpsToRpm(int pulsePerRevolution, int pps)
        {
            if (pulsePerRevolution == 0)
                return 0;
            return (double)pps * 60.0 / pulsePerRevolution;
        }

        /// <summary>
        /// Rounds a value away from zero up to a multiple of 10^digit: (341, 1) gives 350, (50, 2)
        /// gives 100.
        /// </summary>
        public static int RoundUpDigit(int value, int digit)
        {
            int unit = (int)Math.Pow(10, digit);
            return (int)(Math.Sign(value) * Math.Ceiling(Math.Abs((double)value) / unit) * unit);
        }

        /// <summary>
        /// Sampling period n (DataSamplingPeriodTypes) in ms: unit + unit × 2ⁿ, so with the 0.4 ms
        /// execution period Period0 is 0.8 ms and Period4 6.8 ms.
        /// </summary>
        public static double ConvertDataSamplingPeriodToMillisecond(byte rawValue, double unit)
        {
            return unit + unit * Math.Pow(2, rawValue);
        }
    }
}
