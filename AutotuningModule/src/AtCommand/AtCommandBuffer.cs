/*
 * Packs a buffer-status word (_data1) and two 32-bit words (_data2, _data3) held by AtCommandBase
 * into typed properties. Each field has a shift index, a raw mask (its bits in the word) and a
 * value mask (its width). In _data1, bit 0 is ready, bits 1–2 are status, bits 4–7 are the error
 * code, bit 8 is empty, bits 9–10 are the fill level, bit 11 is overflow and bits 13–15 are the
 * type. _data2 holds speed feedback in its low half and speed reference in its high half, and
 * _data3 holds position in the same way. Setters clear their raw mask and OR in the shifted value,
 * so neighbouring fields are kept.
 */
using System;

namespace AutotuningModule.AtCommand
{
    public class AtCommandBuffer : AtCommandBase
    {
        private readonly ushort ReadyRawMask = 0x0001;
        // 1 : 레디, 0 : 레디 아님

        private readonly ushort StatusIndex = 1;
        private readonly ushort StatusRawMask = 0x0006;
        private readonly ushort StatusValMask = 0x0003;
        public AtOperations Status
        {
            // Shifts right by one and keeps two bits. For example, _data1 = 0x0004 gives (0x0004
            // >> 1) & 3 = 2, which is Hold.
            get { return (AtOperations)((_data1 >> StatusIndex) & StatusValMask); }
            set { _data1 = (ushort)(((_data1 & ~StatusRawMask) | (((ushort)value << StatusIndex) & StatusRawMask))); }
        }
        private readonly ushort ECIndex = 4;
        private readonly ushort ECRawMask = 0x00F0;
        private readonly ushort ECValMask = 0x000F;
        public byte ErrorCode
        {
            get { return (byte)((_data1 >> ECIndex) & ECValMask); }
            // Values wider than four bits lose their upper bits. For example, 0x12 << 4 = 0x120,
            // masked with 0xF0 to 0x20, which reads back as 2.
            set { _data1 = (ushort)(((_data1 & ~ECRawMask) | ((value << ECIndex) & ECRawMask))); }
        }
        private readonly ushort BERawMask = 0x0100;
        private readonly ushort BFIndex = 9;
        private readonly ushort BFRawMask = 0x0600;
        private readonly ushort BFValMask = 0x0003;
        private readonly ushort BORawMask = 0x0800;
        private readonly ushort TypeIndex = 13;
        private readonly ushort TypeRawMask = 0xE000;
        private readonly ushort TypeValMask = 0x0007;
        /// <summary>
        /// Feedback values use shift 0 on the low 16 bits, and reference values use shift 16 on the
        /// high 16 bits.
        /// </summary>
        private readonly UInt32 SpdFdbRawMask = 0x0000FFFF;
        private readonly UInt32 SpdFdbValMask = 0x0000FFFF;
        private readonly byte SpdRefIndex = 16;
        private readonly UInt32 SpdRefRawMask = 0xFFFF0000;
        private readonly UInt32 SpdRefValMask = 0x0000FFFF;
        private readonly byte SpdFdbIndex = 0;
        private readonly UInt32 PosFdbRawMask = 0x0000FFFF;
        private readonly UInt32 PosFdbValMask = 0x0000FFFF;
        private readonly byte PosRefIndex = 16;
        private readonly UInt32 PosRefRawMask = 0xFFFF0000;
        private readonly UInt32 PosRefValMask = 0x0000FFFF;
        private readonly byte PosFdbIndex = 0;

        public bool IsReady
        {
            get { return ((_data1 & ReadyRawMask) != 0); }
            set { _data1 = (ushort)((value == true) ? (_data1 | ReadyRawMask) : (_data1 & ~ReadyRawMask)); }
        }

        public bool IsEmpty
        {
            get { return ((_data1 & BERawMask) != 0); }
            set { _data1 = (ushort)((value == true) ? (_data1 | BERawMask) : (_data1 & ~BERawMask)); }
        }
        public byte Full
        {
            get { return (byte)((_data1 >> BFIndex) & BFValMask); }
            set { _data1 = (ushort)(((_data1 & ~BFRawMask) | ((value << BFIndex) & BFRawMask))); }
        }
        public bool IsOverflow
        {
            get { return ((_data1 & BORawMask) != 0); }
            set { _data1 = (ushort)((value == true) ? (_data1 | BORawMask) : (_data1 & ~BORawMask)); }
        }
        public BufferState State
        {
            get
            {
                // Checks run in priority order. The empty bit wins even if overflow is also set,
                // overflow outranks any fill level, and a fill level of 0 with neither flag set
                // gives Low.
                if (IsEmpty == true) return BufferState.Empty;
                else if (IsOverflow == true) return BufferState.Overflow;
                else if (Full == 1) return BufferState.Medium;
                else if (Full == 2) return BufferState.High;
                else if (Full == 3) return BufferState.Full;
                else return BufferState.Low;
            }
        }
        public ushort Type
        {
            get { return (ushort)((_data1 >> TypeIndex) & TypeValMask); }
            // Only three bits are kept. For example, type 9 gives (9 << 13) & 0xE000 = 0x2000,
            // which reads back as 1.
            set { _data1 = (ushort)(((_data1 & ~TypeRawMask) | ((value << TypeIndex) & TypeRawMask))); }
        }
        public Int16 SpeedFeedback
        {
            // The cast to Int16 reinterprets the 16 bits, so 0xFFFF reads as -1 in an unchecked
            // context.
            get { return (Int16)((_data2 >> SpdFdbIndex) & SpdFdbValMask); }
            private set { _data2 = (UInt32)(((_data2 & ~SpdFdbRawMask) | ((value << SpdFdbIndex) & SpdFdbRawMask))); }
        }
        public Int16 SpeedReference
        {
            get { return (Int16)((_data2 >> SpdRefIndex) & SpdRefValMask); }
            // A negative reference keeps only its 16-bit two's-complement pattern after masking
            // with 0xFFFF0000.
            private set { _data2 = (UInt32)(((_data2 & ~SpdRefRawMask) | ((value << SpdRefIndex) & SpdRefRawMask))); }
        }
        public Int16 PositionFeedback
        {
            get { return (Int16)((_data3 >> PosFdbIndex) & PosFdbValMask); }
            private set { _data3 = (UInt32)(((_data3 & ~PosFdbRawMask) | ((value << PosFdbIndex) & PosFdbRawMask))); }
        }
        public Int16 PositionReference
        {
            get { return (Int16)((_data3 >> PosRefIndex) & PosRefValMask); }
            private set { _data3 = (UInt32)(((_data3 & ~PosRefRawMask) | ((value << PosRefIndex) & PosRefRawMask))); }
        }

        public AtCommandBuffer() : base(FunctionCodes.IsFinished) { }

        public AtCommandBuffer(ushort type) : base(FunctionCodes.IsFinished)
        {
            Type = type;
        }

        /// <summary>
        /// Stores the raw words unchanged and leaves _data3 as the base constructor set it.
        /// </summary>
        public AtCommandBuffer(ushort data1, UInt32 data2) : base(FunctionCodes.IsFinished)
        {
            _data1 = data1;
            _data2 = data2;
        }

        /// <summary>
        /// The order of members matches the order in which State tests the flags and the fill
        /// level.
        /// </summary>
        public enum BufferState
        {
            Empty,
            Low,
            Medium,
            High,
            Full,
            Overflow
        }
    }
}
