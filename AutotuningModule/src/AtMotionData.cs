/*
 * Bundles a position-motion model and a velocity-motion model with fixed starting ranges, reports
 * whether either has pending edits, and pushes drive max speed and pulses per revolution to both
 * so they stay consistent.
 */
namespace AutotuningModule
{
    public class AtMotionData : NotityPropertyBase
    {
        public IncrementalPositionMotion PosMotionItem { get; private set; }

        public VelocityMotion VelMotionItem { get; private set; }

        public AtMotionData()
        {
            // With one pulse per revolution and a 0.1 multiple, the range 127/-128 yields user
            // bounds of 13 and -13 (12.7 and -12.8 rounded).
            PosMotionItem = new IncrementalPositionMotion
            {
                PulsePerRevolution = 1,
                DriveMaxSpeed = 1,
                RangeMax = 127,
                RangeMin = -128,
                UnitMultiple = 0.1
            };

            VelMotionItem = new VelocityMotion
            {
                PulsePerRevolution = 1,
                DriveMaxSpeed = 1,

                SpdRangeMax = 1,
                SpdRangeMin = 0.1,

                AccRangeMax = 10,
                AccRangeMin = 0.2
            };
        }

        public bool IsChanged
        {
            get { return PosMotionItem.IsChanged || VelMotionItem.IsSpdChanged || VelMotionItem.IsAccChanged; }
        }

        public void SetDriveMaxSpeed(int value)
        {
            PosMotionItem.DriveMaxSpeed = value;
            VelMotionItem.DriveMaxSpeed = value; 
        }

        public void SetPulsePerRevolution(int value)
        {
            PosMotionItem.PulsePerRevolution = value;
            VelMotionItem.PulsePerRevolution = value;
        }
    }
}
