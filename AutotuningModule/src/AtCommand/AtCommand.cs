/*
 * Models autotuning commands as a function code plus three raw data words: a 16-bit Data1 and two
 * 32-bit words, Data2 and Data3. The base class holds the words and the code. Each subclass fixes
 * its code in its constructor and adds typed properties that read or write bit fields of those
 * same words through a mask and a shift, so the typed properties are views onto the raw words
 * rather than separate state. Most setters clear only their own bits, so fields can be written in
 * any order and the other bits survive.
 */
namespace AutotuningModule.AtCommand
{
    public class AtCommandBase : AtEventArgs
    {
        /// <summary>
        /// Main processing function code
        /// </summary>
        public enum FunctionCodes : byte
        {
            /// <summary>
            /// The defined codes run consecutively from 0x30 to 0x35; zero marks a command built
            /// without a code.
            /// </summary>
            Control = 0x30,  // Control Command
            Motion = 0x31,  // Motion Command
            Config = 0x32,  // Config Command
    
            IsFinished = 0x33,  // Check Finish
            Rollback = 0x34,  // Rollback Command
            Save = 0x35,  // Save Command

            Undefined = 0x00,  //Undefined Command
        }

        /// <summary>
        /// Only the constructors set this, since the FunctionCode setter is private; Reset leaves
        /// it as it is.
        /// </summary>
        protected FunctionCodes _functionCode;

        /// <summary>
        /// These are the raw words that subclass properties pack their bit fields into; none of the
        /// subclasses below maps a field onto Data3.
        /// </summary>
        protected ushort _data1;
        protected uint _data2;
        protected uint _data3;

        /// <summary>
        /// Builds an Undefined command with all data words zero.
        /// </summary>
        public AtCommandBase()
        {
            this._functionCode = FunctionCodes.Undefined;
            this._data1 = 0;
            this._data2 = 0;
            this._data3 = 0;
        }

        public AtCommandBase(FunctionCodes functionCode)
        {
            this._functionCode = functionCode;
            this._data1 = 0;
            this._data2 = 0;
            this._data3 = 0;
        }

        /// <summary>
        /// Takes the raw words exactly as given, with no check against the bit layout that the
        /// subclass properties expect.
        /// </summary>
        public AtCommandBase(FunctionCodes functionCode, ushort data1, uint data2, uint data3 )
        {
            this._functionCode = functionCode;
            this._data1 = data1;
            this._data2 = data2;
            this._data3 = data3;
        }

        public FunctionCodes FunctionCode
        {
            private set { this._functionCode = value; }
            get { return this._functionCode; }
        }

        public ushort Data1
        {
            set { this._data1 = value; }
            get { return this._data1; }
        }

        public uint Data2
        {
            set { this._data2 = value; }
            get { return this._data2; }
        }

        public uint Data3
        {
            set { this._data3 = value; }
            get { return this._data3; }
        }

        /// <summary>
        /// Zeroes the three data words so a command object can be refilled, but keeps its function
        /// code; every typed field then reads as zero or false.
        /// </summary>
        public void Reset()
        {
            this._data1 = 0;
            this._data2 = 0;
            this._data3 = 0;
        }
    }

    /// <summary>
    /// Control command: Data1 carries a ready bit and a two-bit status, and Data2 carries flags in
    /// bits 0 to 6, each with a partner property sixteen bits higher (AE at bit 0 pairs with MAE at
    /// bit 16, AH in bits 4 and 5 with MAH in bits 20 and 21).
    /// </summary>
    public class AtCommandControl : AtCommandBase
    {
        public enum ControlTypes
        {
            Enable,
            Disable,
            TuningJS,
            TuningAS,
            TuningStart,
            TuningTS,
            Stop,
            Hold,
            Resume,
        }

        public enum HoldModes
        {
            None,
            Mode1,
            Mode2,
            Mode3
        }

        private readonly ushort ReadyRawMask = (ushort)((1 << 0));
        private readonly ushort StatusIndex = (ushort)1;
        private readonly ushort StatusRawMask = (ushort)((1 << 1) | (1 << 2));
        private readonly ushort StatusValMask = (ushort)3;
        /// <summary>
        /// Bit 0 of Data1; true ORs the bit in, false ANDs it out, and the other bits stay
        /// untouched.
        /// </summary>
        public bool IsReady { set { this._data1 = (ushort)(((value == true) ? (this._data1 | ReadyRawMask) : (this._data1 & ~ReadyRawMask))); } get { return (((this._data1 & ReadyRawMask) != 0) ? true : false); } }
        /// <summary>
        /// Two bits at positions 1 and 2 of Data1. Writing 2 shifts it to 0b100 and ANDs it with
        /// the mask 0b110, so only bit 2 is set; reading shifts right by one and keeps two bits. A
        /// value of 5 becomes 0b1010, the mask leaves 0b010, and it reads back as 1.
        /// </summary>
        public AtOperations Status { set { this._data1 = (ushort)((this._data1 & ~StatusRawMask) | (((ushort)value << StatusIndex) & StatusRawMask)); } get { return (AtOperations)((this._data1 >> StatusIndex) & StatusValMask); } }


        private readonly uint AERawMask = ((uint)1 << 0);
        private readonly uint MAERawMask = ((uint)1 << 16);
        /// <summary>
        /// Each flag toggles one bit of Data2 the same way IsReady does for Data1, and the
        /// M-prefixed partner sits sixteen bits higher.
        /// </summary>
        public bool AE { set { this._data2 = (((value == true) ? (this._data2 | AERawMask) : (this._data2 & ~AERawMask))); } get { return (((this._data2 & AERawMask) != 0) ? true : false); } }
        public bool MAE { set { this._data2 = (((value == true) ? (this._data2 | MAERawMask) : (this._data2 & ~MAERawMask))); } get { return (((this._data2 & MAERawMask) != 0) ? true : false); } }
        private readonly uint JSRawMask = ((uint)1 << 1);
        private readonly uint MJSRawMask = ((uint)1 << 17);
        public bool JS { set { this._data2 = (((value == true) ? (this._data2 | JSRawMask) : (this._data2 & ~JSRawMask))); } get { return (((this._data2 & JSRawMask) != 0) ? true : false); } }
        public bool MJS { set { this._data2 = (((value == true) ? (this._data2 | MJSRawMask) : (this._data2 & ~MJSRawMask))); } get { return (((this._data2 & MJSRawMask) != 0) ? true : false); } }
        private readonly uint ASRawMask = ((uint)1 << 2);
        private readonly uint MASRawMask = ((uint)1 << 18);
        public bool AS { set { this._data2 = (((value == true) ? (this._data2 | ASRawMask) : (this._data2 & ~ASRawMask))); } get { return (((this._data2 & ASRawMask) != 0) ? true : false); } }
        public bool MAS { set { this._data2 = (((value == true) ? (this._data2 | MASRawMask) : (this._data2 & ~MASRawMask))); } get { return (((this._data2 & MASRawMask) != 0) ? true : false); } }
        private readonly uint TSRawMask = ((uint)1 << 3);
        private readonly uint MTSRawMask = ((uint)1 << 19);
        public bool TS { set { this._data2 = (((value == true) ? (this._data2 | TSRawMask) : (this._data2 & ~TSRawMask))); } get { return (((this._data2 & TSRawMask) != 0) ? true : false); } }
        public bool MTS { set { this._data2 = (((value == true) ? (this._data2 | MTSRawMask) : (this._data2 & ~MTSRawMask))); } get { return (((this._data2 & MTSRawMask) != 0) ? true : false); } }

        private readonly byte AHIndex = (byte)4;
        private readonly uint AHRawMask = ((uint)(1 << 4) | (uint)(1 << 5));
        private readonly uint AHValMask = (uint)3;
        private readonly uint MAHRawMask = ((uint)(1 << 20) | (uint)(1 << 21));
        /// <summary>
        /// Two-bit hold mode in bits 4 and 5 of Data2: Mode2 (2) becomes 0x20 after the shift by
        /// four, and reading shifts back and keeps two bits, so all four HoldModes values
        /// round-trip.
        /// </summary>
        public HoldModes AH { set { this._data2 = (uint)((this._data2 & ~AHRawMask) | (((uint)value << (int)AHIndex) & AHRawMask)); } get { return (HoldModes)((this._data2 >> (int)AHIndex) & AHValMask); } }
        /// <summary>
        /// Unlike the other flags, this one spans bits 20 and 21: setting writes both bits, and
        /// reading returns true only when both are set, so a word with just one of them reads
        /// false.
        /// </summary>
        public bool MAH { set { this._data2 = (((value == true) ? (this._data2 | MAHRawMask) : (this._data2 & ~MAHRawMask))); } get { return (((this._data2 & MAHRawMask) == MAHRawMask) ? true : false); } }
        private readonly uint ARRawMask = ((uint)1 << 6);
        private readonly uint MARRawMask = ((uint)1 << 22);
        public bool AR { set { this._data2 = (((value == true) ? (this._data2 | ARRawMask) : (this._data2 & ~ARRawMask))); } get { return (((this._data2 & ARRawMask) != 0) ? true : false); } }
        public bool MAR { set { this._data2 = (((value == true) ? (this._data2 | MARRawMask) : (this._data2 & ~MARRawMask))); } get { return (((this._data2 & MARRawMask) != 0) ? true : false); } }

        /// <summary>
        /// Fixes the function code to Control with all data words zero.
        /// </summary>
        public AtCommandControl() : base(FunctionCodes.Control) { }

    }


    /// <summary>
    /// Motion command: Data1 packs a signed step in bits 0 to 7, a sampling period in bits 8 to 11
    /// and flags in bits 14 and 15; Data2 packs acceleration in its low 16 bits and speed in its
    /// high 16 bits.
    /// </summary>
    public class AtCommandMotion : AtCommandBase
    {

        private readonly ushort IncPosRawMask = (ushort)(0xFF << 0);
        private readonly ushort IncPosIndex = (ushort)(0x00);
        private readonly ushort IncPosValMask = (ushort)(0xFF);
        /// <summary>
        /// The signed value is stored as its low byte in two's complement: -3 becomes 0xFD, and
        /// reading casts 0xFD back to sbyte, which gives -3 again in an unchecked context.
        /// </summary>
        public sbyte IncrementalPosition { set { this._data1 = (ushort)((this._data1 & ~IncPosRawMask) | (ushort)(((value << (int)IncPosIndex)) & IncPosRawMask)); } get { return (sbyte)((this._data1 >> (int)IncPosIndex) & IncPosValMask); } }


        private readonly ushort DspRawMask = (ushort)(0xF << 8);
        private readonly ushort DspIndex = (ushort)(0x8);
        private readonly ushort DspValMask = (ushort)(0xF);
        /// <summary>
        /// Only four bits are kept: 20 (0x14) is stored and read back as 4, because the shift by
        /// eight and the mask drop everything above 15.
        /// </summary>
        public byte DataSamplingPeriod { set { this._data1 = (ushort)((this._data1 & ~DspRawMask) | (ushort)(((value << (int)DspIndex)) & DspRawMask)); } get { return (byte)((this._data1 >> (int)DspIndex) & DspValMask); } }

        private readonly ushort MotionTypeRawMask = (ushort)(1 << 14);
        /// <summary>
        /// Bit 14 of Data1; no property of this class maps bits 12 and 13.
        /// </summary>
        public bool IsTestMotion { set { this._data1 = (ushort)((value == true) ? (this._data1 | MotionTypeRawMask) : (this._data1 & ~MotionTypeRawMask)); } get { return ((this._data1 & MotionTypeRawMask) != 0); } }


        private readonly ushort RWRawMask = (ushort)(1 << 15);
        /// <summary>
        /// Bit 15, the top bit of Data1.
        /// </summary>
        public bool IsWrite { set { this._data1 = (ushort)((value == true) ? (this._data1 | RWRawMask) : (this._data1 & ~RWRawMask)); } get { return ((this._data1 & RWRawMask) != 0); } }



        private readonly uint AccelRawMask = (uint)(0xFFFF << 0);
        private readonly uint AccelIndex = (uint)(0x00);
        private readonly uint AccelValMask = (uint)(0xFFFF);
        /// <summary>
        /// Low half of Data2; writing it leaves Speed in the high half intact.
        /// </summary>
        public ushort AccDec { set { this._data2 = (uint)((this._data2 & ~AccelRawMask) | (uint)(((value << (int)AccelIndex)) & AccelRawMask)); } get { return (ushort)((this._data2 >> (int)AccelIndex) & AccelValMask); } }


        private readonly uint SpeedRawMask = ((uint)0xFFFF << 16);
        private readonly byte SpeedIndex = (byte)(0x10);
        private readonly uint SpeedValMask = (uint)(0xFFFF);
        /// <summary>
        /// High half of Data2: a speed of 1000 (0x3E8) is shifted left sixteen bits to 0x03E80000
        /// before masking, and reading shifts it back down.
        /// </summary>
        public ushort Speed { set { this._data2 = (uint)((this._data2 & ~SpeedRawMask) | (uint)(((value << (int)SpeedIndex)) & SpeedRawMask)); } get { return (ushort)((this._data2 >> (int)SpeedIndex) & SpeedValMask); } }

        public AtCommandMotion() : base(FunctionCodes.Motion) { }

    }

    /// <summary>
    /// Config command: Data1's low 14 bits are read either as InertiaRatio (bits 0 to 7) and VelWn
    /// (bits 8 to 13) or as a single PosKp (bits 0 to 13), because these masks cover the same bits.
    /// Bits 14 and 15 hold IsGain and IsWrite.
    /// </summary>
    public class AtCommandConfig : AtCommandBase
    {
        public enum ConfigTypes
        {
            Type0,
            Type1,
        }

        private readonly ushort IRRawMask = (ushort)(0xFF << 0);
        private readonly ushort IRIndex = (ushort)(0x00);
        /// <summary>
        /// Reading masks without a shift because the field starts at bit 0, and a byte value always
        /// fits the eight-bit mask.
        /// </summary>
        public byte InertiaRatio { set { this._data1 = (ushort)((this._data1 & ~IRRawMask) | (ushort)((value << (int)IRIndex) & IRRawMask)); } get { return (byte)(this._data1 & IRRawMask); } }


        private readonly ushort VelWNRawMask = (ushort)(0x3F << 8);
        private readonly ushort VelWNIndex = (ushort)(0x8);
        private readonly ushort VelWNValMask = (ushort)(0x3F);
        /// <summary>
        /// Six bits at positions 8 to 13, so values 0 to 63 round-trip; 70 (0x46) is stored as 6.
        /// </summary>
        public byte VelWn { set { this._data1 = (ushort)((this._data1 & ~VelWNRawMask) | (ushort)((value << (int)VelWNIndex) & VelWNRawMask)); } get { return (byte)((this._data1 >> (int)VelWNIndex) & VelWNValMask); } }


        private readonly ushort PosKpRawMask = (ushort)(0x3FFF << 0);
        private readonly ushort PosKpIndex = (ushort)(0x0);
        private readonly ushort PosKpValMask = (ushort)(0x3FFF);
        /// <summary>
        /// Fourteen bits, 0 to 16383; a larger value such as 0x4001 keeps only 0x0001 and cannot
        /// spill into the IsGain bit.
        /// </summary>
        public ushort PosKp { set { this._data1 = (ushort)((this._data1 & ~PosKpRawMask) | (ushort)(((value << (int)PosKpIndex)) & PosKpRawMask)); } get { return (ushort)((this._data1 >> (int)PosKpIndex) & PosKpValMask); } }


        private readonly ushort TypeRawMask = (ushort)(1 << 14);
        public bool IsGain { set { this._data1 = (ushort)((value == true) ? (this._data1 | TypeRawMask) : (this._data1 & ~TypeRawMask)); } get { return ((this._data1 & TypeRawMask) != 0); } }


        private readonly ushort RWRawMask = (ushort)(1 << 15);
        public bool IsWrite { set { this._data1 = (ushort)((value == true) ? (this._data1 | RWRawMask) : (this._data1 & ~RWRawMask)); } get { return ((this._data1 & RWRawMask) != 0); } }

        /// <summary>
        /// Maps the whole 32-bit Data2 word, with no mask or shift.
        /// </summary>
        public uint VelKp { set { this._data2 = value; } get { return this._data2; } }

        public uint VelKi { set { this._data2 = value; } get { return this._data2; } }

        /// <summary>
        /// Fixes the function code to Config with all data words zero.
        /// </summary>
        public AtCommandConfig() : base(FunctionCodes.Config) { }

    }

}
