/*
 * Pairs a memory start address and length with its raw bytes.
 */
using System;

namespace USB_VCP
{
    public class MEMORY_DATA_BLOCK
    {
        public UInt32 Address;
        public UInt32 Length;

        public byte[] data = new byte[0];

        public MEMORY_DATA_BLOCK()
        {
        }
    }
}
