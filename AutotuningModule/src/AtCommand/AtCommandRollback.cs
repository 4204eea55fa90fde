/*
 * Rollback command whose only payload is a two-bit option in bits 0–1 of _data1. Because the
 * setter masks the value to those bits, assigning Undefined (4) stores 4 & 3 = 0, which reads back
 * as Rollback.
 */
namespace AutotuningModule.AtCommand
{
    public class AtCommandRollback : AtCommandBase
    {
        private readonly ushort OptionRawMask = 0x0003;
        private readonly ushort OptionIndex = 0;
        private readonly ushort OptionValMask = 0x0003;
        public Options Option
        {
            get { return (Options)((_data1 >> OptionIndex) & OptionValMask); }
            set { _data1 = (ushort)(((_data1 & ~OptionRawMask) | (((ushort)value << OptionIndex) & OptionRawMask))); }
        }

        public AtCommandRollback() : base(FunctionCodes.Rollback) { }

        public enum Options : ushort
        {
            Rollback,
            Reserved_1,
            Reserved_2,
            Reset,
            Undefined
        }
    }
}
