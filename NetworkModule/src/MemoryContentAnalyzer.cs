using System;
using System.Collections.Generic;

namespace NetworkModule
{
    /// <summary>
    /// Memory analyzer base
    /// </summary>
    public class MemoryContentAnalyzer
    {
        #region nested classes
        /// <summary>
        /// One parameter record found in a memory dump. Previous collects the other records with
        /// the same ID. Which record stays in the node itself depends on the derived analyzer.
        /// </summary>
        public class PARAM_NODE
        {
            /// <summary>
            /// parameter id in node
            /// </summary>
            public UInt32 ID;
            /// <summary>
            /// parameter value in node
            /// </summary>
            public Int32 Value;
            /// <summary>
            /// node location in memory
            /// </summary>
            public UInt32 Address;
            /// <summary>
            /// node size in memory
            /// </summary>
            public UInt32 Size;
            /// <summary>
            /// previous nodes after rearrange
            /// </summary>
            public List<PARAM_NODE> Previous = new List<PARAM_NODE>();

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="id">param id</param>
            /// <param name="value">param value</param>
            /// <param name="addr"> memory address</param>
            /// <param name="size">memory size</param> 
            public PARAM_NODE(UInt32 id, Int32 value, UInt32 addr, UInt32 size)
            {
                ID = id;
                Value = value;
                Address = addr;
                Size = size;
            }

            /// <summary>
            /// Update this node info with previous value, which is moved to previous nodes
            /// </summary>
            /// <param name="addr">new memory address</param>
            /// <param name="value">new param value</param>
            public void PushNextValue(UInt32 addr, Int32 value)
            {
                // Snapshots the current record before overwriting it, so the latest record found
                // becomes current and older ones pile up in Previous. Size is kept, since all
                // records share one size.
                Previous.Add(new PARAM_NODE(ID, Value, Address, Size));

                Address = addr;
                Value = value;
            }
            /// <summary>
            /// Update this node info with previous value, which is moved to previous nodes
            /// </summary>
            /// <param name="addr">new memory address</param>
            /// <param name="value">new param value</param>
            public void PushPrevious(UInt32 addr, Int32 value)
            {
                // Unlike PushNextValue, this leaves the node untouched: the first record found
                // stays current, and the new one is only stored in Previous with this node's Size.
                Previous.Add(new PARAM_NODE(ID, value, addr, Size));
            }
        }
        #endregion

        /// <summary>
        /// Memory content type, defined in MOTORDB_MEMORY_TYPE
        /// </summary>
        protected readonly UInt32 m_uMemoryType;
        /// <summary>
        /// Memory content type name
        /// </summary>
        protected readonly string m_sMemoryName = null;
        /// <summary>
        /// memory content buffer
        /// </summary>
        protected readonly byte[] m_Buffer = null;

        /// <summary>
        /// Parameter nodes
        /// </summary>
        protected List<PARAM_NODE> m_listParams = null;
        /// <summary>
        /// memory analyzed info
        /// </summary>
        protected Dictionary<string, string> m_listInfo = null;

        /// <summary>
        /// Constructor, since it's not able to know type from contents, client should provide expected type
        /// </summary>
        /// <param name="type">memory content type</param>
        /// <param name="name">memory content name</param>
        /// <param name="content">memory content buffer</param>
        public MemoryContentAnalyzer(UInt32 type, string name, byte[] content)
        {
            // The array reference is stored as given, not copied. A null buffer is accepted here;
            // the derived Analyze methods report it as failure.
            m_uMemoryType = type;
            m_sMemoryName = name;
            m_Buffer = content;
        }

        /// <summary>
        /// Analyze memory contents, need to implement in derived classes
        /// </summary>
        /// <returns>true when process is successfully done</returns>
        public virtual bool Analyze()
        {
            // The base class cannot parse any layout, so it reports failure. Parameters and Info
            // return null.
            return false;
        }

        /// <summary>
        /// Return MOTORDB_MEMORY_TYPE id
        /// </summary>
        public UInt32 MEMORY_TYPE_ID { get { return m_uMemoryType; } }
        /// <summary>
        /// Memory content type name
        /// </summary>
        public string MEMORY_TYPE_NAME { get { return m_sMemoryName; } }
        /// <summary>
        /// Return buffer size
        /// </summary>
        public UInt32 BufferSize { get { if (m_Buffer == null || m_Buffer.Length == 0) return 0; return (UInt32)m_Buffer.Length; } }
        /// <summary>
        /// memory total space
        /// </summary>
        public virtual int TotalSpace { get { return 0; } }
        /// <summary>
        /// memory used space
        /// </summary>
        public virtual int UsedSpace { get { return 0; } }
        /// <summary>
        /// memory free space
        /// </summary>
        public virtual int FreeSpace { get { return 0; } }
        /// <summary>
        /// Parameter nodes
        /// </summary>
        public virtual List<PARAM_NODE> Parameters { get { return null; } }
        /// <summary>
        /// memory analyzed info
        /// </summary>
        public virtual Dictionary<string, string> Info { get { return null; } }
    }
}
