/*
 * Keeps a speed setting and an acceleration setting, each as a stored raw value and an editable
 * user value, with converted values, slider limits, tick spacing and changed flags kept in step by
 * property setters. Setting a raw value converts it into the user value, while editing a user
 * value converts it back and compares it with the raw conversion to set the changed flag. Range
 * factors multiplied by DriveMaxSpeed give the raw limits, which feed the user limits and then the
 * tick frequencies. Acceleration conversions divide by or into SpdUsrCvt, so any change on the
 * speed side also moves the acceleration figures.
 */
using System;

namespace AutotuningModule
{
    /// <summary>
    /// Speed and acceleration in the same raw and user forms as IncrementalPositionMotion. Speed
    /// converts through MyUtility with PulsePerRevolution. Acceleration converts against SpdUsrCvt,
    /// so every acceleration figure depends on the current user speed.
    /// </summary>
    public class VelocityMotion : NotityPropertyBase
    {
        /// <summary>
        /// Until DriveMaxSpeed or a range is assigned, the raw and user limits keep their zero
        /// defaults, because the constructor starts none of the setter chains.
        /// </summary>
        public VelocityMotion()
        {

        }

        private int _driveMaxSpeed = 1;
        public int DriveMaxSpeed
        {
            get { return _driveMaxSpeed; }
            set
            {
                // Range values are multiples of DriveMaxSpeed, so all four raw limits follow it,
                // and each raw limit updates its user limit in turn.
                if (SetProperty(ref _driveMaxSpeed, value))
                {
                    SetSpdRawMax();
                    SetSpdRawMin();
                    // The acceleration ranges are scaled by the same DriveMaxSpeed, so raising it
                    // from 3000 to 6000 roughly doubles every raw limit, speed and acceleration
                    // alike, apart from truncation.
                    SetAccRawMax();
                    SetAccRawMin();
                }
            }
        }

        private int _pulsePerRevolution = 1;
        public int PulsePerRevolution
        {
            get { return _pulsePerRevolution; }
            set
            {
                // Speed conversions come first, because the acceleration conversions read
                // SpdUsrCvt, which must already reflect the new count.
                if (SetProperty(ref _pulsePerRevolution, value))
                {
                    SpdRawCvt = SpdConvert(SpdRawVal);
                    SpdUsrCvt = SpdConvertBack(SpdUsrVal);
                    // AccConvert reads only SpdUsrCvt and the raw value, so AccRawCvt moves here
                    // only if the speed back-conversion above changed SpdUsrCvt.
                    AccRawCvt = AccConvert(AccRawVal);
                    AccUsrCvt = AccConvertBack(AccUsrVal);
                }
            }
        }

        private double _spdRangeMax = 1.0;
        public double SpdRangeMax
        {
            get { return _spdRangeMax; }
            set
            {
                // Only the matching raw limit is recomputed here; the user limit and tick
                // frequency follow through the SpdRawMax setter.
                if (SetProperty(ref _spdRangeMax, value))
                {
                    SetSpdRawMax();
                }
            }
        }

        private double _spdRangeMin = -1.0;
        public double SpdRangeMin
        {
            get { return _spdRangeMin; }
            set
            {
                if (SetProperty(ref _spdRangeMin, value))
                {
                    SetSpdRawMin();
                }
            }
        }

        private bool _spdChanged = false;
        public bool IsSpdChanged
        {
            get { return _spdChanged; }
            set { SetProperty(ref _spdChanged, value); }
        }

        private int _spdRawCvt;
        public int SpdRawCvt
        {
            get { return _spdRawCvt; }
            set
            {
                if (SetProperty(ref _spdRawCvt, value))
                {
                    // The flag compares the user value with the raw conversion. If a new raw
                    // conversion lands on the value already being edited, for example both are
                    // 3000, the flag clears.
                    IsSpdChanged = ((SpdUsrVal != SpdRawCvt));
                }
            }
        }

        private int _spdRawMax;
        public int SpdRawMax
        {
            get { return _spdRawMax; }
            set
            {
                if (SetProperty(ref _spdRawMax, value))
                {
                    // The SpdUsrMax setter then refreshes SpdUsrTickFrequency, so one raw limit
                    // change runs through to the tick spacing.
                    SetSpdUsrMax();
                }
            }
        }

        private int _spdRawMin;
        public int SpdRawMin
        {
            get { return _spdRawMin; }
            set
            {
                if (SetProperty(ref _spdRawMin, value))
                {
                    SetSpdUsrMin();
                }
            }
        }

        private int _spdRawVal;
        public int SpdRawVal
        {
            get { return _spdRawVal; }
            set
            {
                if (SetProperty(ref _spdRawVal, value))
                {
                    // This setter compares the old SpdUsrVal with the new conversion, so
                    // IsSpdChanged can turn true before the assignment below brings SpdUsrVal into
                    // line and clears it.
                    SpdRawCvt = SpdConvert(SpdRawVal);
                }

                // Runs even when SpdRawVal is unchanged, so assigning the same raw speed again
                // drops a pending edit.
                SpdUsrVal = SpdRawCvt;
            }
        }

        private double _spdRawTickFrequency = 1.0;
        public double SpdRawTickFrequency
        {
            get { return _spdRawTickFrequency; }
            set { SetProperty(ref _spdRawTickFrequency, value); }
        }

        private int _spdUsrCvt;
        public int SpdUsrCvt
        {
            get { return _spdUsrCvt; }
            set
            {
                // The acceleration conversion and user limits are built on SpdUsrCvt, so they are
                // redone whenever it changes.
                if (SetProperty(ref _spdUsrCvt, value))
                {
                    AccUsrCvt = AccConvertBack(AccUsrVal);
                    SetAccUsrMax();
                    SetAccUsrMin();
                }
            }
        }

        private int _spdUsrMax;
        public int SpdUsrMax
        {
            get { return _spdUsrMax; }
            set
            {
                if (SetProperty(ref _spdUsrMax, value))
                {
                    SetSpdUsrTickFrequency();
                }
            }
        }

        private int _spdUsrMin;
        public int SpdUsrMin
        {
            get { return _spdUsrMin; }
            set
            {
                if (SetProperty(ref _spdUsrMin, value))
                {
                    SetSpdUsrTickFrequency();
                }
            }
        }

        private int _spdUsrVal;
        public int SpdUsrVal
        {
            get { return _spdUsrVal; }
            set
            {
                if (SetProperty(ref _spdUsrVal, value))
                {
                    // Converting the edited speed back changes SpdUsrCvt, whose setter redoes the
                    // acceleration back-conversion and user limits before the speed flag is
                    // updated here.
                    SpdUsrCvt = SpdConvertBack(SpdUsrVal);
                    IsSpdChanged = ((SpdUsrVal != SpdRawCvt));
                }
            }
        }

        /// <summary>
        /// It holds a whole number despite its double type, since the only value assigned to it in
        /// this class comes from an integer division.
        /// </summary>
        private double _spdUsrTickFrequency = 1.0;
        public double SpdUsrTickFrequency
        {
            get { return _spdUsrTickFrequency; }
            set { SetProperty(ref _spdUsrTickFrequency, value); }
        }

        private int SpdConvert(int raw)
        {
            // Math.Round's default mode rounds halves to even before the int cast, so 2.5 gives 2
            // and 3.5 gives 4.
            return (int)Math.Round(MyUtility.ConvertRpmToPps(PulsePerRevolution, raw));
        }

        private int SpdConvertBack(int usr)
        {
            return (int)Math.Round(MyUtility.ConvertPpsToRpm(PulsePerRevolution, usr));
        }

        /// <summary>
        /// Truncated toward zero: DriveMaxSpeed 3000 with SpdRangeMin 0.1 gives 300.
        /// </summary>
        protected void SetSpdRawMax()
        {
            // The product is computed as a double and then cast, so DriveMaxSpeed 3000 with
            // SpdRangeMax 1.0 gives exactly 3000.
            SpdRawMax = (int)(DriveMaxSpeed * SpdRangeMax);
        }

        protected void SetSpdRawMin()
        {
            // Negative ranges also truncate toward zero: 3000 × -0.0005 = -1.5 gives -1, not -2.
            SpdRawMin = (int)(DriveMaxSpeed * SpdRangeMin);
        }

        protected void SetSpdUsrMax()
        {
            SpdUsrMax = SpdConvert(SpdRawMax);
        }

        protected void SetSpdUsrMin()
        {
            SpdUsrMin = SpdConvert(SpdRawMin);
        }

        private void SetSpdUsrTickFrequency()
        {
            // Integer division: user limits 50000 and 5000 give 45001 / 5 = 9000.
            SpdUsrTickFrequency = (SpdUsrMax - SpdUsrMin + 1) / 5;
        }

        private double _accRangeMax = 1.0;
        public double AccRangeMax
        {
            get { return _accRangeMax; }
            set
            {
                // The acceleration range is another factor on DriveMaxSpeed, and the raw limit it
                // feeds then recomputes the acceleration user limits through its own setter.
                if (SetProperty(ref _accRangeMax, value))
                {
                    SetAccRawMax();
                }
            }
        }

        private double _accRangeMin = -1.0;
        public double AccRangeMin
        {
            get { return _accRangeMin; }
            set
            {
                if (SetProperty(ref _accRangeMin, value))
                {
                    SetAccRawMin();
                }
            }
        }

        private bool _accChanged = false;
        public bool IsAccChanged
        {
            get { return _accChanged; }
            set { SetProperty(ref _accChanged, value); }
        }

        private int _accRawCvt;
        public int AccRawCvt
        {
            get { return _accRawCvt; }
            set
            {
                if (SetProperty(ref _accRawCvt, value))
                {
                    // As with speed, the flag compares against the current user value, so a raw
                    // conversion equal to the pending edit clears it.
                    IsAccChanged = ((AccUsrVal != AccRawCvt));
                }
            }
        }

        private int _accRawMax;
        public int AccRawMax
        {
            get { return _accRawMax; }
            set
            {
                if (SetProperty(ref _accRawMax, value))
                {
                    // SetAccUsrMax reads AccRawMin, not AccRawMax, so a new AccRawMax leaves
                    // AccUsrMax unchanged unless AccRawMin or SpdUsrCvt has also moved since it
                    // was last computed.
                    SetAccUsrMax();
                }
            }
        }

        private int _accRawMin;
        public int AccRawMin
        {
            get { return _accRawMin; }
            set
            {
                if (SetProperty(ref _accRawMin, value))
                {
                    // SetAccUsrMin always assigns the constant 100, so after the first call only
                    // the maximum recalculation above can change a limit here.
                    SetAccUsrMax();
                    SetAccUsrMin();
                }
            }
        }

        private int _accRawVal;
        public int AccRawVal
        {
            get { return _accRawVal; }
            set
            {
                // Unlike speed, the user value is reset only when AccRawVal actually changes;
                // assigning the same raw acceleration keeps a pending edit.
                if (SetProperty(ref _accRawVal, value))
                {
                    // The conversion uses the SpdUsrCvt in effect at this moment. The AccRawCvt
                    // setter compares it against the old AccUsrVal, so IsAccChanged can turn true
                    // here and clear on the next assignment.
                    AccRawCvt = AccConvert(AccRawVal);
                    AccUsrVal = AccRawCvt;
                }
            }
        }

        private int _accUsrCvt;
        public int AccUsrCvt
        {
            get { return _accUsrCvt; }
            set { SetProperty(ref _accUsrCvt, value); }
        }

        private int _accUsrMax;
        public int AccUsrMax
        {
            get { return _accUsrMax; }
            set
            {
                if (SetProperty(ref _accUsrMax, value))
                {
                    SetAccUsrTickFrequency();
                }
            }
        }

        private int _accUsrMin;
        public int AccUsrMin
        {
            get { return _accUsrMin; }
            set
            {
                if (SetProperty(ref _accUsrMin, value))
                {
                    SetAccUsrTickFrequency();
                }
            }
        }

        private int _accUsrVal;
        public int AccUsrVal
        {
            get { return _accUsrVal; }
            set
            {
                if (SetProperty(ref _accUsrVal, value))
                {
                    // Back-conversion divides SpdUsrCvt by usr / 1000: AccUsrVal 5000 with
                    // SpdUsrCvt 3000 gives 3000 / 5 = 600.
                    AccUsrCvt = AccConvertBack(AccUsrVal);
                    IsAccChanged = ((AccUsrVal != AccRawCvt));
                }
            }
        }

        private double _accUsrTickFrequency = 1.0;
        public double AccUsrTickFrequency
        {
            get { return _accUsrTickFrequency; }
            set { SetProperty(ref _accUsrTickFrequency, value); }
        }

        /// <summary>
        /// Inversely proportional to raw: with SpdUsrCvt 3000, raw 200 gives 3000 / 200 * 1000 =
        /// 15000.
        /// </summary>
        private int AccConvert(int raw)
        {
            // Casting raw to double avoids integer division: SpdUsrCvt 3000 and raw 7 give
            // 428.571..., times 1000 is 428571.4, which rounds to 428571.
            return (int)Math.Round(SpdUsrCvt / (double)raw * 1000);
        }

        /// <summary>
        /// Inverse of AccConvert: 15000 with SpdUsrCvt 3000 gives 3000 / 15 = 200.
        /// </summary>
        private int AccConvertBack(int usr)
        {
            // Dividing by 1000.0 keeps the fraction: usr 1500 gives 1.5, and SpdUsrCvt 3000 / 1.5
            // gives 2000.
            return (int)Math.Round(SpdUsrCvt / (usr / 1000.0));
        }

        protected void SetAccRawMax()
        {
            // DriveMaxSpeed 3000 with AccRangeMax 10 gives 30000; with AccRangeMin 0.2 it gives
            // 600.
            AccRawMax = (int)(DriveMaxSpeed * AccRangeMax);
        }

        protected void SetAccRawMin()
        {
            AccRawMin = (int)(DriveMaxSpeed * AccRangeMin);
        }

        /// <summary>
        /// Because the conversion is inverse, the smallest raw limit gives the largest user value,
        /// capped at 5000. With SpdUsrCvt 3000, AccRawMin 1000 gives 3000, and AccRawMin 600
        /// reaches the 5000 cap.
        /// </summary>
        private void SetAccUsrMax()
        {
            int uppperLimit = 5000;
            int convertedMax = AccConvert(AccRawMin);
            // A converted value of exactly 5000 takes the else branch and gives the same 5000, so
            // the cap and the conversion agree at the boundary.
            if (convertedMax < uppperLimit)
            {
                AccUsrMax = convertedMax;
            }
            else{
                AccUsrMax = uppperLimit;
            }
        }

        /// <summary>
        /// Fixed floor of 100, independent of AccRawMax.
        /// </summary>
        private void SetAccUsrMin()
        {
            AccUsrMin = 100;
        }

        private void SetAccUsrTickFrequency()
        {
            // Integer division: 5000 and 100 give 4901 / 5 = 980.
            AccUsrTickFrequency = (AccUsrMax - AccUsrMin + 1) / 5;
        }
    }
}
