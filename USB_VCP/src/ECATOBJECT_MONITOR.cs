/*
 * Describes one watched object, identified by ID and subindex. Its Value and bit length are filled
 * in after construction, and ToString formats them for display.
 */
namespace USB_VCP
{
    public class ECATOBJECT_MONITOR
    {
        public readonly ushort ID;
        public readonly byte Subindex;
        public readonly bool bShowHexValue;
        public readonly bool isCmd;

        public ushort nValueLength;
        public string Name;
        public int Value;

        public ECATOBJECT_MONITOR(ushort id, byte subindex, bool bHex,bool bCmd, string name)
        {
            this.ID = id;
            this.Subindex = subindex;
            this.bShowHexValue = bHex;
            this.isCmd = bCmd;

            this.nValueLength = 0;
            this.Name = name;
            this.Value = 0;
        }

        public override string ToString()
        {
            // In hex mode the digit count follows nValueLength in bits: 8 gives two digits and 16
            // gives four. Any other length, including the initial 0, gives eight. For example,
            // Value 0x1F with length 16 prints 0x001F.
            if (this.bShowHexValue)
            {
                if (this.nValueLength == 8)
                    return string.Format("0x{0:X2}", this.Value);
                else if (this.nValueLength == 16)
                    return string.Format("0x{0:X4}", this.Value);
                else
                    return string.Format("0x{0:X8}", this.Value);
            }
            else
                return this.Value.ToString();
        }
    }
}
