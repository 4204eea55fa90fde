/*
 * Packet for EtherCAT object-dictionary queries. Index and Subindex can be set, and ObjectInfo or
 * ObjectDesc decodes the payload into a struct. The layout is index at bytes 4-5, subindex at 6,
 * type at 7-8, length at 9-10, access at 11-12, and a name string from byte 13.
 */
using System;

namespace USB_VCP
{
    public class PACKET_V2_ETHERCAT_OBJDESC : PACKET_V2_BASE
    {
        /// <summary>
        /// Get Next Object Info Command
        /// </summary>
        public const byte CMD_GET_NEXT_OBJINFO = 0xB1;

        /// <summary>
        /// Get Object Description Command
        /// </summary>
        public const byte CMD_GET_OBJ_DESC = 0xB2;

        /// <summary>
        /// INDEX Offset
        /// </summary>
        protected const byte OFFSET_OBJ_INDEX = OFFSET_DATA;

        /// <summary>
        /// SUBINDEX Offset
        /// </summary>
        protected const byte OFFSET_OBJ_SUBINDEX = OFFSET_DATA + 2;

        /// <summary>
        /// DESCTYPE Offset
        /// </summary>
        protected const byte OFFSET_DESC_TYPE = OFFSET_DATA + 3;

        /// <summary>
        /// LENGTH Offset
        /// </summary>
        protected const byte OFFSET_DESC_LENGTH = OFFSET_DATA + 5;

        /// <summary>
        /// ACCESS Purpose Offset
        /// </summary>
        protected const byte OFFSET_DESC_ACCESS = OFFSET_DATA + 7;

        /// <summary>
        /// Name Offset
        /// </summary>
        protected const byte OFFSET_DESC_NAME = OFFSET_DATA + 9;

        public PACKET_V2_ETHERCAT_OBJDESC() : base() { }
        public PACKET_V2_ETHERCAT_OBJDESC(PACKET_V2_BASE frame) : base(frame) { }

        public UInt16 Index
        {
            get { return this.ReadFrameDataUint16(OFFSET_OBJ_INDEX); }
            set { this.WriteFrameDataUint16(OFFSET_OBJ_INDEX, value); }
        }

        public byte Subindex
        {
            get { return this.ReadFrameDataUint8(OFFSET_OBJ_SUBINDEX); }
            set { this.WriteFrameDataUint8(OFFSET_OBJ_SUBINDEX, value); }
        }

        /// <summary>
        /// Builds a new struct from the buffer on every call, so the result reflects the frame at
        /// call time; here the byte at offset 6 becomes MaxSubindex.
        /// </summary>
        public ECATOBJ_INFO ObjectInfo { get {
               return new ECATOBJ_INFO() {
                   Index = this.ReadFrameDataUint16(OFFSET_OBJ_INDEX),
                   MaxSubindex = this.ReadFrameDataUint8(OFFSET_OBJ_SUBINDEX),
                   ObjType = this.ReadFrameDataUint16(OFFSET_DESC_TYPE),
                   Length = this.ReadFrameDataUint16(OFFSET_DESC_LENGTH),
                   Access = this.ReadFrameDataUint16(OFFSET_DESC_ACCESS),
                   Name = this.ReadFrameDataString(OFFSET_DESC_NAME) };
            } }

        /// <summary>
        /// Reads exactly the same bytes as ObjectInfo, but stores the byte at offset 6 as Subindex
        /// instead of MaxSubindex. The name spans bytes 13 through 61, at most 49 bytes, and is cut
        /// at the first NUL.
        /// </summary>
        public ECATOBJ_DESC ObjectDesc { get {
               return new ECATOBJ_DESC() {
                   Index = this.ReadFrameDataUint16(OFFSET_OBJ_INDEX),
                   Subindex = this.ReadFrameDataUint8(OFFSET_OBJ_SUBINDEX),
                   ObjType = this.ReadFrameDataUint16(OFFSET_DESC_TYPE),
                   Length = this.ReadFrameDataUint16(OFFSET_DESC_LENGTH),
                   Access = this.ReadFrameDataUint16(OFFSET_DESC_ACCESS),
                   Name = this.ReadFrameDataString(OFFSET_DESC_NAME) };
            } }
    }
}
