/*
 * Holds five tuning values, each a ControlValue that pairs a stored RawValue with an editable
 * Display, with bounds taken from the static constants. The Set*Value methods load a new RawValue,
 * optionally copying it into Display. The gain setters also move the bounds to ±10% of the new
 * value. The Restore* methods discard edits by copying RawValue back into Display, and
 * ManualCommand restores one of two groups depending on its bool parameter. Tick spacings for the
 * UI are computed once from each constant range.
 */
using System.Windows.Input;

namespace AutotuningModule
{
    public partial class AtConfigData : NotityPropertyBase
    {
        private bool _bManual;

        public bool IsManual
        {
            get { return _bManual; }
            set { SetProperty(ref _bManual, value); }
        }

        /// <summary>
        /// Divisors for tick spacing: A is used for the inertia ratio and VelWn ranges, B for the
        /// three gain ranges.
        /// </summary>
        private static readonly double FrequencyCountA = 10.0;
        private static readonly double FrequencyCountB = 5.0;

        public double InertiaRatioTickFrequency
        {
            get { return _inertiaRatioTickFrequency; }
            private set { SetProperty(ref _inertiaRatioTickFrequency, value); }
        }
        public double PosKpTickFrequency
        {
            get { return _posKpTickFrequency; }
            set { SetProperty(ref _posKpTickFrequency, value); }
        }
        public double VelWnTickFrequency
        {
            get { return _velWnTickFrequency; }
            set { SetProperty(ref _velWnTickFrequency, value); }
        }
        public double VelKpTickFrequency
        {
            get { return _velKpTickFrequency; }
            set { SetProperty(ref _velKpTickFrequency, value); }
        }
        public double VelKiTickFrequency
        {
            get { return _velKiTickFrequency; }
            set { SetProperty(ref _velKiTickFrequency, value); }
        }

        /// <summary>
        /// True when any of PosKp, VelWn, VelKp or VelKi has a Display that differs from its
        /// RawValue. InertiaRatio is not part of this check, and the non-short-circuit | reads all
        /// four flags.
        /// </summary>
        public bool IsChanged
        {
            get { return
                    PosKp.IsChanged |
                    VelWn.IsChanged |
                    VelKp.IsChanged |
                    VelKi.IsChanged;
            }
        }

        public static string InertiaRatioName = "Inertia Ratio";
        public static string InertiaRatioUnit = "";
        public static readonly int InertiaRatioMin = 10;
        public static readonly int InertiaRatioMax = 200;
        public static readonly int InertiaRatioDef = 0;

        public static string PosKpName = "Pos Kp";
        public static readonly ushort PosKpMin = 0;
        public static readonly ushort PosKpMax = 16383;
        public static readonly ushort PosKpDef = 0;
        public static string PosKpUnit = "";

        public static string VelWnName = "";
        public static readonly byte VelWnMin = 1;
        public static readonly byte VelWnMax = 63;
        public static readonly byte VelWnDef = 20;
        public static string VelWnUnit = "rad/s";

        public static string VelKpName = "Vel Kp";
        public static readonly uint VelKpMin = 0;
        public static readonly uint VelKpMax = uint.MaxValue;
        public static readonly uint VelKpDef = 0;
        public static string VelKpUnit = "";

        public static string VelKiName = "Vel Ki";
        public static readonly uint VelKiMin = 0;
        public static readonly uint VelKiMax = uint.MaxValue;
        public static readonly uint VelKiDef = 0;

        public static string Unit = "";

        /// <summary>
        /// Spacings from the constant ranges: inertia (200-10+1)/10.0 = 19.1, PosKp (16383-0+1)/5.0
        /// = 3276.8, VelWn (63-1+1)/10.0 = 6.3. The static constants are initialized before any
        /// instance, so these initializers see their final values.
        /// </summary>
        private double _inertiaRatioTickFrequency = (InertiaRatioMax - InertiaRatioMin + 1) / FrequencyCountA;
        private double _posKpTickFrequency = (PosKpMax - PosKpMin + 1) / FrequencyCountB;
        private double _velWnTickFrequency = (VelWnMax - VelWnMin + 1) / FrequencyCountA;
        /// <summary>
        /// Adding 1.0 promotes the sum to double, so uint.MaxValue + 1 does not wrap to 0; the
        /// result is 4294967296/5 = 858993459.2.
        /// </summary>
        private double _velKpTickFrequency = (VelKpMax - VelKpMin + 1.0) / FrequencyCountB;
        private double _velKiTickFrequency = (VelKiMax - VelKiMin + 1.0) / FrequencyCountB;
    }

    public partial class AtConfigData
    {
        /// <summary>
        /// Each value starts with Display equal to RawValue, so IsChanged starts false, and the
        /// initial bounds are the static Min and Max constants.
        /// </summary>
        public ControlValue<int> InertiaRatio { get; set; } = new ControlValue<int>(InertiaRatioDef, InertiaRatioMin, InertiaRatioMax);
        public ControlValue<ushort> PosKp { get; set; } = new ControlValue<ushort>(PosKpDef, PosKpMin, PosKpMax);
        public ControlValue<byte> VelWn { get; set; } = new ControlValue<byte>(VelWnDef, VelWnMin, VelWnMax);
        public ControlValue<uint> VelKp { get; set; } = new ControlValue<uint>(VelKpDef, VelKpMin, VelKpMax);
        public ControlValue<uint> VelKi { get; set; } = new ControlValue<uint>(VelKiDef, VelKiMin, VelKiMax);
    }

    public partial class AtConfigData
    {
        private bool canExecute = true;

        public ICommand ManualCommand
        {
            get
            {
                // The command is built on first access and the same instance is returned
                // afterwards; its can-execute check reads the canExecute field, which starts true.
                if (_manualCommand == null)
                {
                    _manualCommand = new RelayCommand(p => ManualAction(p), 
                        p => canExecute);
                }
                return _manualCommand;
            }
        }
        private ICommand _manualCommand;

        /// <summary>
        /// The parameter must be a boxed bool, because a null or any other type throws on the
        /// unboxing cast. True restores VelWn and InertiaRatio; false restores PosKp, VelKp and
        /// VelKi.
        /// </summary>
        private void ManualAction(object parameter)
        {
            if ((bool)parameter)
            {
                RestoreVelWn();
                RestoreInertiaRatio();
            }
            else
            {
                RestorePosKp();
                RestoreVelKp();
                RestoreVelKi();
            }
        }

        public void Restore()
        {
            RestoreInertiaRatio();
            RestorePosKp();
            RestoreVelWn();
            RestoreVelKp();
            RestoreVelKi();
        }

        /// <summary>
        /// Unlike the other restores this runs without an IsChanged guard; assigning an equal
        /// Display raises no change anyway.
        /// </summary>
        public void RestoreInertiaRatio()
        {
            InertiaRatio.Display = InertiaRatio.RawValue;
        }

        public void RestorePosKp()
        {
            // Copying RawValue into Display makes the ControlValue recompute IsChanged as false.
            if (PosKp.IsChanged)
            {
                PosKp.Display = PosKp.RawValue;
            }
        }

        public void RestoreVelWn()
        {
            if (VelWn.IsChanged)
            {
                VelWn.Display = VelWn.RawValue;
            }
        }

        public void RestoreVelKp()
        {
            if (VelKp.IsChanged)
            {
                VelKp.Display = VelKp.RawValue;
            }
        }

        public void RestoreVelKi()
        {
            if (VelKi.IsChanged)
            {
                VelKi.Display = VelKi.RawValue;
            }
        }

        public void SetInertiaRatioValue(int value, bool withDisplay = false)
        {
            // Assigning only RawValue leaves Display as it was, so IsChanged turns true when the
            // two differ; withDisplay brings them back in step.
            InertiaRatio.RawValue = value;

            if (withDisplay)
            {
                InertiaRatio.Display = value;
            }
        }

        public void SetPosKpValue(ushort value, bool withDisplay = false)
        {
            PosKp.RawValue = value;
            // The bounds are derived after RawValue is assigned, so they follow the new value,
            // truncated toward zero by the cast: 1000 gives 1100 and 900, and 15 gives 16 and 13.
            PosKp.Maximum = (ushort)(PosKp.RawValue * 1.1);
            PosKp.Minimum = (ushort)(PosKp.RawValue * 0.9);

            if (withDisplay)
            {
                PosKp.Display = value;
            }
        }

        public void SetVelWnValue(byte value, bool withDisplay = false)
        {
            VelWn.RawValue = value;

            if (withDisplay)
            {
                VelWn.Display = value;
            }
        }

        public void SetVelKpValue(uint value, bool withDisplay = false)
        {
            VelKp.RawValue = value;
            // The same ±10% window as PosKp: 50000 gives a Maximum of 55000 and a Minimum of
            // 45000.
            VelKp.Maximum = (uint)(VelKp.RawValue * 1.1);
            VelKp.Minimum = (uint)(VelKp.RawValue * 0.9);

            if (withDisplay)
            {
                VelKp.Display = value;
            }
        }

        public void SetVelKiValue(uint value, bool withDisplay = false)
        {
            VelKi.RawValue = value;
            VelKi.Maximum = (uint)(VelKi.RawValue * 1.1);
            VelKi.Minimum = (uint)(VelKi.RawValue * 0.9);

            if (withDisplay)
            {
                VelKi.Display = value;
            }
        }
    }
}
