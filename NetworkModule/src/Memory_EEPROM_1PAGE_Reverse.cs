using System;
using System.Collections.Generic;

namespace NetworkModule
{
    /// <summary>
    /// Memory analyzer for EEPROM_1PAGE_REVERSE
    /// </summary>
    public class Memory_EEPROM_1PAGE_Reverse : MemoryContentAnalyzer
    {
        /// <summary>
        /// Total memory space
        /// </summary>
        private Int32 m_nTotalMemorySpace;
        /// <summary>
        /// Used memory space
        /// </summary>
        private Int32 m_nUsedMemorySpace;

        /// <summary>
        /// status area takes 8 bytes, starts the memory
        /// </summary>
        private const UInt32 SIZE_STATUS_AREA	= 8;
        /// <summary>
        /// one item (id + value) takes 8 bytes
        /// </summary>
        private const UInt32 SIZE_ITEM          = 8;
        /// <summary>
        /// value offset
        /// </summary>
        private const Int32 ITEMOFFSET_VALUE	= 4;

        /// <summary>
        /// A slot counts as empty only when both words read 0xFFFFFFFF. A slot whose ID alone is
        /// 0xFFFFFFFF is skipped by ReadParamNode but still counted as used.
        /// </summary>
        private const UInt32 EMPTY_ID           = 0xFFFFFFFF;
        private const UInt32 EMPTY_VALUE        = 0xFFFFFFFF;

        /// <summary>
        /// The first word of the buffer holds one of these values; any other value is reported as
        /// "Page Invalid".
        /// </summary>
        private const UInt32 PAGE_ERASED 		= 0xFFFFFFFF;
        private const UInt32 PAGE_RECEIVING 	= 0xEEEEEEEE;
        private const UInt32 PAGE_VALID 		= 0x00000000;
        private const UInt32 PAGE_INVALID 		= 0x55555555;

        /// <summary>
        /// analyzer type name
        /// </summary>
        private const string TYPE_NAME = "EEPROM_1PAGE_REVERSE";
        /// <summary>
        /// analyzer type value
        /// </summary>
        public const UInt32 MAP_TYPE = 0x02;

        /// <summary>
        /// status of page, default to Invalid
        /// </summary>
        private UInt32 m_PageStatus = PAGE_INVALID;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="content">1page reverse eeprom memory content</param>
        public Memory_EEPROM_1PAGE_Reverse(byte[] content)
            : base(MAP_TYPE, TYPE_NAME, content)
        {

        }

        /// <summary>
        /// Override Analyze function for EEPROM_1PAGE_REVERSE type
        /// </summary>
        /// <returns>true when analyze is successfully done</returns>
        public override bool Analyze()
        {
            // Clears earlier results first, so a failed call leaves Parameters and Info null
            // rather than stale.
            m_listParams = null;
            m_listInfo = null;
            if (m_Buffer == null || m_Buffer.Length < 4) return false;

            // Every 8-byte slot is counted, including slot 0 that holds the status, so a 4096-byte
            // dump gives 512. Trailing bytes short of a full slot are ignored.
            m_nTotalMemorySpace = (Int32)(BufferSize / SIZE_ITEM);

            // The length check above keeps this 4-byte read inside the buffer.
            m_PageStatus = BitConverter.ToUInt32(m_Buffer, (Int32)0);

            m_nUsedMemorySpace = 0;
            // Slot 0 is counted too: the status area counts as used unless all 8 of its bytes are
            // 0xFF.
            for (Int32 i = m_nTotalMemorySpace - 1; i >= 0; i--)
            {
                if (false == IsEmptySpace((UInt32)i)) m_nUsedMemorySpace++;
            }

            UInt32 ID = 0;
            Int32 value = 0;
            m_listParams = new List<PARAM_NODE>();
            // Starts at 1 to skip the 8-byte status area in slot 0.
            for (UInt32 i = 1; i < m_nTotalMemorySpace; i++)
            {
                if (ReadParamNode(i, ref ID, ref value))
                {
                    PARAM_NODE param = m_listParams.Find(delegate(PARAM_NODE node) { return node.ID == ID; });
                    // Slots are read in ascending address order, so the lowest-addressed record
                    // stays current and later duplicates go to Previous in address order.
                    if (param != null)
                    {
                        //duplicated param, put to previous list for further use
                        param.PushPrevious(i * SIZE_ITEM, value);
                    }
                    else
                    {
                        // Address is the slot's byte offset from the buffer start, e.g. slot 3
                        // gives 24.
                        m_listParams.Add(new PARAM_NODE(ID, value, i * SIZE_ITEM, SIZE_ITEM));
                    }
                }
            }
            // Sorts by ascending ID. IDs are unique after merging, so the unstable List.Sort still
            // yields a fully defined order.
            m_listParams.Sort(delegate(PARAM_NODE p1, PARAM_NODE p2)
            {
                if (p1.ID != p2.ID)
                    return p1.ID <= p2.ID ? -1 : 1;
                else
                    return 0;
            });

            // A new dictionary on each call keeps repeated Analyze calls from throwing on
            // duplicate keys.
            m_listInfo = new Dictionary<string, string>();
            m_listInfo.Add("Memory Type", TYPE_NAME);
            m_listInfo.Add("Total Space", TotalSpace.ToString());
            m_listInfo.Add("Used Space", UsedSpace.ToString());
            m_listInfo.Add("Parameter Count", m_listParams.Count.ToString());
            switch (m_PageStatus)
            {
                case PAGE_VALID: m_listInfo.Add("Page Status", "Page Valid"); break;
                case PAGE_RECEIVING: m_listInfo.Add("Page Status", "Page Transfering"); break;
                case PAGE_ERASED: m_listInfo.Add("Page Status", "Page Erased"); break;
                default: m_listInfo.Add("Page Status", "Page Invalid"); break;
            }

            return true;
        }

        /// <summary>
        /// Check if the param node is empty (ID == 0xFFFFFFFF)
        /// </summary>
        /// <param name="index">param node index</param>
        /// <returns>true if ID == 0xFFFFFFFF</returns>
        private bool IsEmptySpace(UInt32 index)
        {
            // Callers stay below BufferSize/8, so the whole 8-byte slot lies inside the buffer.
            UInt32 offset = index * SIZE_ITEM;
            if (offset < this.BufferSize)
            {
                // In this layout the ID comes first and the value sits at +4, the reverse of the
                // two-page format.
                UInt32 value = BitConverter.ToUInt32(m_Buffer, (Int32)offset + ITEMOFFSET_VALUE);
                UInt32 id = BitConverter.ToUInt32(m_Buffer, (Int32)offset);
                return (id == EMPTY_ID) && (value == EMPTY_VALUE);
            }
            return false;
        }

        /// <summary>
        /// Read param node
        /// </summary>
        /// <param name="index">param node index</param>
        /// <param name="ID">read param id</param>
        /// <param name="value">read param value</param>
        /// <returns></returns>
        private bool ReadParamNode(UInt32 index, ref UInt32 ID, ref Int32 value)
        {
            UInt32 offset = index * SIZE_ITEM;
            if (offset < this.BufferSize)
            {
                ID = BitConverter.ToUInt32(this.m_Buffer, (Int32)offset);
                value = BitConverter.ToInt32(this.m_Buffer, (Int32)offset + ITEMOFFSET_VALUE);
                // Only the ID decides. A real ID whose value word is 0xFFFFFFFF is returned with
                // value -1.
                return (ID != EMPTY_ID);
            }
            return false;
        }

        /// <summary>
        /// Total space of targeting memory
        /// </summary>
        public override int TotalSpace
        {
            get { return m_nTotalMemorySpace; }
        }
        /// <summary>
        /// Used space of targeting memory
        /// </summary>
        public override int UsedSpace
        {
            get { return m_nUsedMemorySpace; }
        }
        /// <summary>
        /// Free space of targeting memory
        /// </summary>
        public override int FreeSpace
        {
            get { return m_nTotalMemorySpace - m_nUsedMemorySpace; }
        }
        /// <summary>
        /// Parameter nodes list of memory content
        /// </summary>
        public override List<PARAM_NODE> Parameters
        {
            get { return m_listParams; }
        }
        /// <summary>
        /// Analyzed info of memory content
        /// </summary>
        public override Dictionary<string, string> Info
        {
            get { return m_listInfo; }
        }
    }
}
