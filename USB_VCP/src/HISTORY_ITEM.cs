/*
 * Holds one history record: category, index, code, two time values and a variable array of raw
 * data words.
 */
using System;

namespace USB_VCP
{
    public class HISTORY_ITEM
    {
        public byte Category;
        public byte Index;
        public ushort Code;
        public ushort CodeType;
        public TimeSpan Time1;
        public TimeSpan Time2;
        public uint[] Data;

        public HISTORY_ITEM()
        {
            this.Data = new uint[0];
        }
    }
}
