/*
 * Converts between raw counts and user units, with user = round(raw × PulsePerRevolution ×
 * UnitMultiple) and ConvertBack as the inverse. Setting RangeMax/RangeMin sets RawMax/RawMin,
 * which then drive UsrMax/UsrMin and both tick spacings. RawVal updates RawCvt and resets UsrVal
 * to it. Edits to UsrVal update UsrCvt and set IsChanged whenever UsrVal differs from RawCvt.
 * Changing PulsePerRevolution or UnitMultiple recomputes the user bounds and both converted
 * values, but leaves UsrVal as it is.
 */
using System;

namespace AutotuningModule
{
    public class IncrementalPositionMotion : NotityPropertyBase
    {
        public IncrementalPositionMotion()
        {
            
        }

        /// <summary>
        /// Stored only; none of the conversions in this class read it.
        /// </summary>
        private int _driveMaxSpeed = 1;
        public int DriveMaxSpeed
        {
            get { return _driveMaxSpeed; }
            set { SetProperty(ref _driveMaxSpeed, value); }
        }

        private int _pulsePerRevolution = 1;
        public int PulsePerRevolution
        {
            get { return _pulsePerRevolution; }
            set
            {
                // UsrVal is not rescaled here. Because RawCvt is reassigned, IsChanged is
                // recomputed against the newly converted raw value.
                if (SetProperty(ref _pulsePerRevolution, value))
                {
                    SetUsrMin();
                    SetUsrMax();
                    RawCvt = Convert(RawVal);
                    UsrCvt = ConvertBack(UsrVal);
                }
            }
        }

        private double _unitMultiple = 1.0;
        public double UnitMultiple
        {
            get { return _unitMultiple; }
            set {
                if (SetProperty(ref _unitMultiple, value))
                {
                    SetUsrMax();
                    SetUsrMin();
                    RawCvt = Convert(RawVal);
                    UsrCvt = ConvertBack(UsrVal);
                }
            }
        }

        /// <summary>
        /// Field initializers bypass the setters, so RawMax and RawMin stay 0 until RangeMax or
        /// RangeMin is assigned a different value. Fractions are truncated by the int cast, so
        /// 127.9 gives 127.
        /// </summary>
        private double _rangeMax = 1.0;
        public double RangeMax
        {
            get { return _rangeMax; }
            set {
                if (SetProperty(ref _rangeMax, value))
                {
                    SetRawMax();
                }
            }
        }

        private double _rangeMin = -1.0;
        public double RangeMin
        {
            get { return _rangeMin; }
            set {
                if (SetProperty(ref _rangeMin, value))
                {
                    SetRawMin();
                }
            }
        }

        private bool _changed = false;
        public bool IsChanged
        {
            get { return _changed; }
            set { SetProperty(ref _changed, value); }
        }

        private int _rawCvt;
        public int RawCvt
        {
            get { return _rawCvt; }
            set {
                if (SetProperty(ref _rawCvt, value))
                {
                    // IsChanged is recomputed from both sides here as well as in UsrVal, so it
                    // stays current whichever side moves.
                    IsChanged = ((UsrVal != RawCvt));
                }
            }
        }

        private int _rawMax;
        public int RawMax
        {
            get { return _rawMax; }
            set {
                if (SetProperty(ref _rawMax, value))
                {
                    SetRawTickFrequency();
                    SetUsrMax();
                }
            }
        }

        private int _rawMin;
        public int RawMin
        {
            get { return _rawMin; }
            set {
                if (SetProperty(ref _rawMin, value))
                {
                    SetRawTickFrequency();
                    SetUsrMin();
                }
            }
        }

        private int _rawVal;
        public int RawVal
        {
            get { return _rawVal; }
            // UsrVal is reset even when the raw value is unchanged. After any assignment IsChanged
            // ends false: with a multiple of 0.1 and one pulse, RawVal 50 gives RawCvt 5, UsrVal 5
            // and UsrCvt 50.
            set {
                if (SetProperty(ref _rawVal, value))
                {
                    RawCvt = Convert(RawVal);
                }

                UsrVal = RawCvt;
            }
        }

        private double _rawTickFrequency = 1.0;
        public double RawTickFrequency
        {
            get { return _rawTickFrequency; }
            set { SetProperty(ref _rawTickFrequency, value); }
        }

        private int _usrCvt;
        public int UsrCvt
        {
            get { return _usrCvt; }
            set { SetProperty(ref _usrCvt, value); }
        }

        private int _usrMax;
        public int UsrMax
        {
            get { return _usrMax; }
            set { 
                if(SetProperty(ref _usrMax, value))
                {
                    SetUsrTickFrequency();
                }
            }
        }

        private int _usrMin;
        public int UsrMin
        {
            get { return _usrMin; }
            set {
                if (SetProperty(ref _usrMin, value))
                {
                    SetUsrTickFrequency();
                }
            }
        }

        private int _usrVal;
        public int UsrVal
        {
            get { return _usrVal; }
            set {
                if (SetProperty(ref _usrVal, value))
                {
                    UsrCvt = ConvertBack(UsrVal);
                    IsChanged = ((UsrVal != RawCvt));
                }
            }
        }

        private double _usrTickFrequency = 1.0;
        public double UsrTickFrequency
        {
            get { return _usrTickFrequency; }
            set { SetProperty(ref _usrTickFrequency, value); }
        }

        /// <summary>
        /// Uses Math.Round with its default midpoint-to-even rule: raw 127 × 1 × 0.1 = 12.7 gives
        /// 13, and -128 gives -13.
        /// </summary>
        private int Convert(int raw)
        {
            return (int)Math.Round((double)raw * PulsePerRevolution * UnitMultiple);
        }

        /// <summary>
        /// Divides by both factors, so it expects PulsePerRevolution and UnitMultiple to be
        /// nonzero.
        /// </summary>
        private int ConvertBack(int usr)
        {
            return (int)Math.Round((double)usr / PulsePerRevolution / UnitMultiple);
        }

        protected void SetRawMax()
        {
            RawMax = (int)RangeMax;
        }

        protected void SetRawMin()
        {
            RawMin = (int)RangeMin;
        }

        private void SetRawTickFrequency()
        {
            // Integer division truncates before the value is stored as double: with raw bounds 127
            // and -128, (127+128+1)/5 = 256/5 gives 51.
            RawTickFrequency = (RawMax - RawMin + 1) / 5;
        }

        protected void SetUsrMax()
        {
            UsrMax = Convert(RawMax);
        }

        protected void SetUsrMin()
        {
            UsrMin = Convert(RawMin);
        }

        private void SetUsrTickFrequency()
        {
            // Uses the same truncating division: user bounds of 13 and -13 give 27/5 = 5.
            UsrTickFrequency = (UsrMax - UsrMin + 1) / 5;
        }
    }
}
