/*
 * Plain data shapes for EtherCAT object-dictionary entries. ECATOBJ_INFO and ECATOBJ_DESC have
 * identical layouts except for the byte at offset 6, which is MaxSubindex in one and Subindex in
 * the other.
 */
using System;
using NLog;


namespace USB_VCP
{
    public struct ECATOBJ_DESC
    {
        public UInt16 Index;
        public byte Subindex;

        public UInt16 ObjType;
        public UInt16 Length;
        public UInt16 Access;
        public String Name;

    }

    public struct ECATOBJ_INFO
    {
        public UInt16 Index;
        public byte MaxSubindex;

        public UInt16 ObjType;
        public UInt16 Length;
        public UInt16 Access;
        public String Name;

    }

    public enum COMMENT_TYPE
    {
        NONE = 0,

        VALUE = 1,

        BIT = 2,

        BITFIELD = 3,
    }
}
