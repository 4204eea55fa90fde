using System;
using System.Collections.Generic;

namespace NetworkModule
{
    /// <summary>
    /// Memory analyzer for EEPROM_2PAGE
    /// </summary>
    public class Memory_EEPROM_2PAGE : MemoryContentAnalyzer
    {
        /// <summary>
        /// first eeprom page size
        /// </summary>
        private UInt32 m_nPageSize;
        /// <summary>
        /// page1 transferred count
        /// </summary>
        private UInt32 m_Page1TransferCnt;
        /// <summary>
        /// page2 transferred count
        /// </summary>
        private UInt32 m_Page2TransferCnt;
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
        /// one item (value + id) takes 8 bytes
        /// </summary>
        private const UInt32 SIZE_ITEM          = 8;
        /// <summary>
        /// In this layout the value comes first and the ID sits at +4. Each page's status slot uses
        /// the same split: status word first, transfer count at +4.
        /// </summary>
        private const Int32 ITEMOFFSET_VALUE	= 4;

        /// <summary>
        /// A slot counts as empty only when both words read 0xFFFFFFFF. A slot with only its ID at
        /// 0xFFFFFFFF is skipped when reading but counted as used.
        /// </summary>
        private const UInt32 EMPTY_ID           = 0xFFFFFFFF;
        private const UInt32 EMPTY_VALUE        = 0xFFFFFFFF;

        /// <summary>
        /// page status : erased
        /// </summary>
        private const UInt32 PAGE_ERASED		= 0xFFFFFFFF;
        /// <summary>
        /// page status : receiving
        /// </summary>
        private const UInt32 PAGE_RECEIVING		= 0xEEEEEEEE;
        /// <summary>
        /// page status : valid
        /// </summary>
        private const UInt32 PAGE_VALID			= 0x00000000;
        /// <summary>
        /// page status : invalid
        /// </summary>
        private const UInt32 PAGE_INVALID		= 0x55555555;

        /// <summary>
        /// analyzer type name
        /// </summary>
        private const string TYPE_NAME = "EEPROM_2PAGE";
        /// <summary>
        /// analyzer type value
        /// </summary>
        public const UInt32 MAP_TYPE = 0x01;

        /// <summary>
        /// page 1 status
        /// </summary>
        private UInt32 m_Page1Status = PAGE_INVALID;
        /// <summary>
        /// page 2 status
        /// </summary>
        private UInt32 m_Page2Status = PAGE_INVALID;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="content">2page eeprom memory content</param>
        public Memory_EEPROM_2PAGE(byte[] content)
            : base(MAP_TYPE, TYPE_NAME, content)
        {

        }

        /// <summary>
        /// Override Analyze function for EEPROM_2PAGE type
        /// </summary>
        /// <returns>true when analyze is successfully done</returns>
        public override bool Analyze()
        {
            m_listParams = null;
            m_listInfo = null;
            if (m_Buffer == null || m_Buffer.Length < m_Buffer.Length / 2 + 8) return false;

            // The buffer is split into two equal halves, one per page. An 8192-byte dump gives
            // 4096-byte pages with 512 slots each, and TotalSpace covers one page.
            m_nPageSize = BufferSize / 2;
            m_nTotalMemorySpace = (Int32)(BufferSize / SIZE_ITEM / 2);

            // The second page's status is read at the half-way offset; a buffer shorter than
            // BufferSize/2 + 8 bytes was refused above.
            m_Page1Status = BitConverter.ToUInt32(m_Buffer, (Int32)0);
            m_Page2Status = BitConverter.ToUInt32(m_Buffer, (Int32)m_nPageSize);

            // Transfer counts sit in the second word of each page's status slot.
            m_Page1TransferCnt = BitConverter.ToUInt32(m_Buffer, (Int32)ITEMOFFSET_VALUE);
            m_Page2TransferCnt = BitConverter.ToUInt32(m_Buffer, (Int32)m_nPageSize + (Int32)ITEMOFFSET_VALUE);

            // 0xFF means no active page. Exactly one page must be valid while the other is erased
            // or receiving. Both valid, neither valid, or a valid page beside an invalid one all
            // fail.
            byte page = 0xFF;
            if (m_Page1Status == PAGE_VALID)
            {
                //1st page status is valid, so if _Page2 is Erased or Transfering, then _Page1 is correct page
                if ((m_Page2Status == PAGE_ERASED) || (m_Page2Status == PAGE_RECEIVING))
                {
                    page = 0;
                }
            }
            else if (m_Page2Status == PAGE_VALID)
            {
                //2nd page status is valid, so if _Page1 is Erased or Transfering, then _Page2 is correct page
                if ((m_Page1Status == PAGE_ERASED) || (m_Page1Status == PAGE_RECEIVING))
                {
                    page = 1;
                }
            }

            if (page == 0xFF)
            {
                // On failure Parameters and Info stay null, and MemoryContentManager.Find discards
                // this analyzer.
                return false;
            }
            else
            {
                m_nUsedMemorySpace = 0;
                // Counts only the active page, with its status slot 0 included.
                for (UInt32 i = 0; i < m_nTotalMemorySpace; i++)
                {
                    if (false == IsEmptySpace(page, i)) m_nUsedMemorySpace++;
                }

                UInt32 ID = 0;
                Int32 value = 0;
                m_listParams = new List<PARAM_NODE>();
                // Starts at 1 to skip the active page's status area.
                for (UInt32 i = 1; i < m_nTotalMemorySpace; i++)
                {
                    if (ReadParamNode(page, i, ref ID, ref value))
                    {
                        PARAM_NODE param = m_listParams.Find(delegate(PARAM_NODE node) { return node.ID == ID; });
                        // Records are read in ascending address order, so the highest-addressed
                        // record becomes current and earlier ones move to Previous. The one-page
                        // reverse layout keeps the earliest instead.
                        if (param != null)
                        {
                            //duplicated param, put to previous list for further use
                            param.PushNextValue(i * SIZE_ITEM, value);
                        }
                        else
                        {
                            // Address is relative to the active page, e.g. slot 3 gives 24 on
                            // either page.
                            m_listParams.Add(new PARAM_NODE(ID, value, i * SIZE_ITEM, SIZE_ITEM));
                        }
                    }
                }
                // Sorts by ascending ID. IDs are unique after merging, so the unstable List.Sort
                // still yields a fully defined order.
                m_listParams.Sort(delegate(PARAM_NODE p1, PARAM_NODE p2)
                {
                    if (p1.ID != p2.ID)
                        return p1.ID <= p2.ID ? -1 : 1;
                    else
                        return 0;
                });

                m_listInfo = new Dictionary<string, string>();
                m_listInfo.Add("Memory Type", TYPE_NAME);
                m_listInfo.Add("Total Space", TotalSpace.ToString());
                m_listInfo.Add("Used Space", UsedSpace.ToString());
                m_listInfo.Add("Parameter Count", m_listParams.Count.ToString());
                switch (m_Page1Status)
                {
                    case PAGE_VALID: m_listInfo.Add("1st Page Status", "Page Valid"); break;
                    case PAGE_RECEIVING: m_listInfo.Add("1st Page Status", "Page Transfering"); break;
                    case PAGE_ERASED: m_listInfo.Add("1st Page Status", "Page Erased"); break;
                    default: m_listInfo.Add("1st Page Status", "Page Invalid"); break;
                }
                switch (m_Page2Status)
                {
                    case PAGE_VALID: m_listInfo.Add("2nd Page Status", "Page Valid"); break;
                    case PAGE_RECEIVING: m_listInfo.Add("2nd Page Status", "Page Transfering"); break;
                    case PAGE_ERASED: m_listInfo.Add("2nd Page Status", "Page Erased"); break;
                    default: m_listInfo.Add("2nd Page Status", "Page Invalid"); break;
                }
                // Reports the larger of the two counters, whichever page holds it.
                m_listInfo.Add("Page Transfer Count", Math.Max(m_Page1TransferCnt, m_Page2TransferCnt).ToString());
            }

            return true;
        }

        /// <summary>
        /// Check if the param node is empty (ID == 0xFFFFFFFF)
        /// </summary>
        /// <param name="page">eeprom page to check</param>
        /// <param name="index">param node index</param>
        /// <returns>true if ID == 0xFFFFFFFF</returns>
        private bool IsEmptySpace(byte page, UInt32 index)
        {
            // Page 1 starts at m_nPageSize, e.g. slot 2 on page 1 of an 8192-byte dump is at
            // offset 4096 + 16 = 4112.
            UInt32 offset = m_nPageSize * page + index * SIZE_ITEM;
            if (offset < this.BufferSize)
            {
                UInt32 id = BitConverter.ToUInt32(this.m_Buffer, (Int32)offset + ITEMOFFSET_VALUE);
                UInt32 value = BitConverter.ToUInt32(this.m_Buffer, (Int32)offset);
                return (id == EMPTY_ID) && (value == EMPTY_VALUE);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Read param node
        /// </summary>
        /// <param name="page">eeprom page</param>
        /// <param name="index">param node index</param>
        /// <param name="ID">read param id</param>
        /// <param name="value">read param value</param>
        /// <returns></returns>
        private bool ReadParamNode(byte page, UInt32 index, ref UInt32 ID, ref Int32 value)
        {
            UInt32 offset = m_nPageSize * page + index * SIZE_ITEM;
            if (offset < this.BufferSize)
            {
                ID = BitConverter.ToUInt32(this.m_Buffer, (Int32)offset + ITEMOFFSET_VALUE);
                value = BitConverter.ToInt32(this.m_Buffer, (Int32)offset);
                // A real ID is returned even when its value word is 0xFFFFFFFF, which reads as -1.
                return (ID != EMPTY_ID);
            }
            else
            {
                return false;
            }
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
