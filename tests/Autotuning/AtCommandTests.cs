/*
 * Checks the packing of the autotuning command words and the unit conversions in MyUtility, using
 * fixed values. Each test builds its command object directly, with no drive or form involved. The
 * assertions pair property settings with the raw words the objects expose.
 */
using System;
using System.ComponentModel;
using AutotuningModule;
using AutotuningModule.AtCommand;
using Xunit;

namespace Tests.Autotuning
{
    /// <summary>
    /// The command words the autotuning screen exchanges with the drive, and the conversions it
    /// relies on; all run without WPF.
    /// </summary>
    public class AtCommandTests
    {
        [Fact]
        public void ControlFlagsPackWithTheirMasks()
        {
            var control = new AtCommandControl { AE = true, MAE = true, AH = AtCommandControl.HoldModes.Mode3 };
            Assert.Equal(0x00010031u, control.Data2);
            // MAH needs both of its bits.
            control.Data2 = 1u << 20;
            Assert.False(control.MAH);
            control.Data1 = 0x0005;
            // Readiness and status decode from Data1, apart from the Data2 flags.
            Assert.True(control.IsReady);
            Assert.Equal(AtOperations.Hold, control.Status);
        }

        [Fact]
        public void MotionPacksSignedPositionPeriodAndSpeed()
        {
            var motion = new AtCommandMotion { IsWrite = true, IsTestMotion = true, DataSamplingPeriod = 3, IncrementalPosition = -2, Speed = 1000, AccDec = 50 };
            Assert.Equal(0xC3FE, motion.Data1);
            // 1000 is 0x03E8 and 50 is 0x32, so Speed fills the upper half of Data2 and AccDec the
            // lower half.
            Assert.Equal(0x03E80032u, motion.Data2);
            // Reading back -2 shows that the position keeps its sign through the packed Data1
            // word.
            Assert.Equal(-2, motion.IncrementalPosition);
        }

        [Fact]
        public void BufferReplyDecodesStateAndSignedSamples()
        {
            // ready, Busy, error 2, fill level 2 and overflow, type 1
            var buffer = new AtCommandBuffer(0x2000 | 0x0800 | 0x0400 | 0x0020 | 0x0002 | 0x0001, 0xFFFF0005) { Data3 = 0x0003FFFE };
            Assert.True(buffer.IsReady);
            Assert.Equal(AtOperations.Busy, buffer.Status);
            Assert.Equal(2, buffer.ErrorCode);
            Assert.Equal(AtCommandBuffer.BufferState.Overflow, buffer.State);
            Assert.Equal(1, buffer.Type);
            // Each 32-bit word holds two signed 16-bit samples. 0xFFFF0005 yields 5 from the low
            // half and -1 from the high half, and 0x0003FFFE yields -2 and 3.
            Assert.Equal(5, buffer.SpeedFeedback);
            Assert.Equal(-1, buffer.SpeedReference);
            Assert.Equal(-2, buffer.PositionFeedback);
            Assert.Equal(3, buffer.PositionReference);
            // Empty wins over overflow.
            buffer.IsEmpty = true;
            Assert.Equal(AtCommandBuffer.BufferState.Empty, buffer.State);
        }

        [Fact]
        public void SamplingPeriodsConvertAsTheirDescriptionsSay()
        {
            foreach (DataSamplingPeriodTypes period in Enum.GetValues(typeof(DataSamplingPeriodTypes)))
            {
                if (period == DataSamplingPeriodTypes.Undefined)
                    continue;
                var description = (DescriptionAttribute)Attribute.GetCustomAttribute(typeof(DataSamplingPeriodTypes).GetField(period.ToString()), typeof(DescriptionAttribute));
                double ms = MyUtility.ConvertDataSamplingPeriodToMillisecond((byte)period, 0.4);
                // Every member except Undefined must match its Description. The invariant culture
                // keeps the decimal point a period whatever the machine's locale.
                Assert.Equal(description.Description, ms.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "㎳");
            }
        }

        [Fact]
        public void SpeedsConvertBetweenRpmAndPulsesPerSecond()
        {
            // 10000 pulses per turn at 1000 rpm gives 10000 × 1000 / 60 ≈ 166666.67 pulses per
            // second, and the reverse call turns 166667 back into about 1000 rpm.
            Assert.Equal(166666.67, MyUtility.ConvertRpmToPps(10000, 1000), 2);
            Assert.Equal(1000, MyUtility.ConvertPpsToRpm(10000, 166667), 0);
            // A resolution of zero yields 0.
            Assert.Equal(0, MyUtility.ConvertPpsToRpm(0, 1000));
            // RoundUpDigit rounds away from zero at the given digit: 341 at the tens becomes 350,
            // and -50 at the hundreds becomes -100.
            Assert.Equal(350, MyUtility.RoundUpDigit(341, 1));
            Assert.Equal(-100, MyUtility.RoundUpDigit(-50, 2));
        }
    }
}
