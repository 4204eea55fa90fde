/*
 * Manages device memory regions that are listed over the VCP link. ReadMemoryMapInfo fills
 * MapList, and SelectMemoryMap picks one region. Two DataLoader workers either copy the selected
 * region from the device into its Buffer or write a file into it. Both workers act on whatever
 * SelectedMemory holds when DataLoadingManager runs them, so a region must be selected before its
 * loader is queued. A successful read marks the region Loaded and raises Updated, while a
 * successful write clears Loaded so the next selection reads it back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using USB_VCP;

namespace NetworkModule
{
    public class StorageMemoryMap
    {
        private readonly IVCPComm m_Comm;
        public bool MapListLoaded { get; set; }
        public MemoryMapInfo SelectedMemory { get; set; }
        public DataLoader ReadLoader { get; }
        public DataLoader WriteLoader { get; }

        public List<MemoryMapInfo> MapList { get; set; } = new List<MemoryMapInfo>();
        public string DownloadTargetFileName { get; set; }

        /// <summary>
        /// These are the backing values for the two visual-style settings, and the setters below
        /// keep them within fixed sets.
        /// </summary>
        private byte m_nVisualStyleTokenSize = 1;
        private byte m_nVisualStyleLineSize = 16;

        public byte VisualStyleTokenSize
        {
            get
            {
                return m_nVisualStyleTokenSize;
            }
            // A value other than 1, 2 or 4 is ignored, but Updated is still raised, so listeners
            // are notified even when nothing changed.
            set
            {
                if (value == 1 || value == 2 || value == 4)
                    m_nVisualStyleTokenSize = value;
                Updated?.Invoke(this, new EventArgs());
            }
        }

        public byte VisualStyleLineSize
        {
            get
            {
                return m_nVisualStyleLineSize;
            }
            // The same rule applies to line size: only 16, 32 or 64 is stored, and any other value
            // keeps the old one while still raising Updated.
            set
            {
                if (value == 16 || value == 32 || value == 64)
                    m_nVisualStyleLineSize = value;
                Updated?.Invoke(this, new EventArgs());
            }
        }

        public event EventHandler Selected;
        public event EventHandler Updated;
        /// <summary>
        /// Each loader wraps one worker method, and callers hand these loaders to
        /// DataLoadingManager, so the read and write run there rather than in this constructor.
        /// </summary>
        public StorageMemoryMap(IVCPComm comm)
        {
            m_Comm = comm;
            ReadLoader = new DataLoader(WorkLoadMemoryMap);
            WriteLoader = new DataLoader(WorkDownloadMemory);
        }

        /// <summary>
        /// The lookup is by exact name, and mapname must not be null because Equals is called on
        /// it. When the region is found and not yet loaded, a read is queued and Selected is raised
        /// straight after queuing, before that read has finished. An unknown name returns false and
        /// leaves the selection unchanged.
        /// </summary>
        public bool SelectMemoryMap(string mapname)
        {
            MemoryMapInfo map_info = MapList.Find(mi => mapname.Equals(mi.Name));
            if (map_info != null)
            {
                SelectedMemory = map_info;

                if (!SelectedMemory.Loaded)
                    AddLoadingQueueReadSelected(null);

                Selected?.Invoke(this, new EventArgs());
            }
            return map_info != null;
        }

        /// <summary>
        /// Drops the selection and every map entry so ReadMemoryMapInfo can rebuild the list; the
        /// visual-style settings are kept.
        /// </summary>
        public void Reset()
        {
            SelectedMemory = null;
            MapList?.Clear();
            MapListLoaded = false;
        }

        public void AddLoadingQueueReadSelected(Action action) => DataLoadingManager.Instance.AddLoadingQueue(ReadLoader, action);
        public void AddLoadingQueueWriteSelected(Action action) => DataLoadingManager.Instance.AddLoadingQueue(WriteLoader, action);
        /// <summary>
        /// Clearing Loaded first means a later SelectMemoryMap of the same region will also queue a
        /// read.
        /// </summary>
        public void ReloadSelectedMemory()
        {
            if (SelectedMemory != null)
            {
                SelectedMemory.Loaded = false;
                DataLoadingManager.Instance.AddLoadingQueue(ReadLoader, null);
            }
        }

        /// <summary>
        /// Erases the selected region between a write-enable and a write-disable call. It runs on
        /// the caller's thread and polls Command_Memory_Erase_Wait in a loop with no delay or limit
        /// until the device reports done. It returns false only when nothing is selected.
        /// </summary>
        public bool EraseSelectedMemory()
        {
            if (SelectedMemory == null)
                return false;

            byte loc = SelectedMemory.Location;
            if (loc != 1)
            {
                uint addr = SelectedMemory.Address;
                uint len = SelectedMemory.Length;
                m_Comm.Command_Memory_WriteEnable(loc, addr, len, true);
                m_Comm.Command_Memory_Erase_Start(loc, addr, len);
                bool eraseDone = false;
                do
                {
                    m_Comm.Command_Memory_Erase_Wait(loc, out eraseDone);
                } while (!eraseDone);
                m_Comm.Command_Memory_WriteEnable(loc, addr, len, false);
            }
            else
            {
                // Location 1 is erased in 0x10000-byte pieces, each with its own enable, erase,
                // wait and disable cycle; for example, length 0x18000 from address A erases
                // 0x10000 at A and then 0x8000 at A+0x10000.
                uint addr = SelectedMemory.Address;
                uint len = SelectedMemory.Length;
                uint lenEraseUnit;
                uint unit = 0x10000;

                while (len > 0)
                {
                    lenEraseUnit = Math.Min(unit, len);
                    m_Comm.Command_Memory_WriteEnable(loc, addr, lenEraseUnit, true);
                    m_Comm.Command_Memory_Erase_Start(loc, addr, lenEraseUnit);
                    bool eraseDone = false;
                    do
                    {
                        m_Comm.Command_Memory_Erase_Wait(loc, out eraseDone);
                    } while (!eraseDone);
                    m_Comm.Command_Memory_WriteEnable(loc, addr, lenEraseUnit, false);

                    addr += lenEraseUnit;
                    len -= lenEraseUnit;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the selected region block by block into its Buffer. A read failure, an oversized
        /// reply, a disconnect or a full buffer leaves e.Result false, and a cancellation sets
        /// e.Cancel; in every such case Loaded stays false and the buffer may be partly filled.
        /// </summary>
        private void WorkLoadMemoryMap(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            if (SelectedMemory == null)
            {
                e.Result = false;
                return;
            }

            // The region is captured once, so every block of this read goes to the same entry even
            // if the selection changes meanwhile.
            MemoryMapInfo target = SelectedMemory;
            byte loc = target.Location;
            uint addr = target.Address;
            int len = (int)target.Length;
            int ptrBuffer = 0;

            e.Result = false;
            while (len > 0)
            {
                // Each request asks for at most MemoryBlockSize bytes; for example, 1000 bytes
                // with 256-byte blocks are requested as 256, 256, 256 and 232.
                uint ReadAmount = (m_Comm.MemoryBlockSize < len) ? m_Comm.MemoryBlockSize : (uint)len;

                MEMORY_DATA_BLOCK mdataUint = new MEMORY_DATA_BLOCK();
                if (m_Comm.Command_Memory_Read(loc, (uint)(addr + ptrBuffer), ReadAmount, ref mdataUint)) 
                {
                    // A reply longer than the request ends the read with result false. A shorter
                    // reply is accepted and advances by the bytes actually returned, so the loop
                    // asks again for the rest.
                    if (ReadAmount < mdataUint.Length)
                        return;
                    ReadAmount = mdataUint.Length;
                    // The copy is clipped to the space left in Buffer, which was sized from Length
                    // when the entry was built.
                    if (ptrBuffer + ReadAmount > target.Buffer.Length)
                    {
                        if (target.Buffer.Length - ptrBuffer > 0)
                            ReadAmount = (uint)(target.Buffer.Length - ptrBuffer);
                        else
                        {
                            e.Result = false;
                            return;
                        }
                    }
                    Buffer.BlockCopy(mdataUint.data, 0, target.Buffer, ptrBuffer, (int)ReadAmount);
                }
                else
                {
                    e.Result = false;
                    return;
                }

                ptrBuffer += (int)(ReadAmount);
                len -= (int)(ReadAmount);

                if (!m_Comm.IsConnected)
                {
                    e.Result = false;
                    return;
                }

                if (worker != null)
                {
                    if (worker.WorkerReportsProgress)
                        worker.ReportProgress((int)(100L * (ptrBuffer + 1) / target.Length), "Loading Memory...");
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            target.Loaded = true;
            Updated?.Invoke(this, new EventArgs());
            e.Result = true;
        }

        /// <summary>
        /// Writes the bytes of DownloadTargetFileName to the start of the selected region.
        /// SelectedMemory must be set, because it is read before any check. Writing is enabled over
        /// the whole region length once before the loop, and every return after that point disables
        /// it again.
        /// </summary>
        private void WorkDownloadMemory(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            uint addr = SelectedMemory.Address;
            byte loc = SelectedMemory.Location;
            uint LeftCount = SelectedMemory.Length;

            if (DownloadTargetFileName == null || DownloadTargetFileName.Length <= 0)
            {
                e.Result = false;
                return;
            }

            int FileSize;
            byte[] FileData = File.ReadAllBytes(DownloadTargetFileName);
            FileSize = FileData.Length;
            // A file longer than the region is cut to the region length; for example, 600 bytes
            // into a 512-byte region writes only 512. A shorter file writes just its own length.
            if (FileSize > (long)LeftCount)
                FileSize = (int)LeftCount;
            m_Comm.Command_Memory_WriteEnable(loc, addr, LeftCount, true);

            int ptrBuffer = 0;
            while (FileSize > 0)
            {
                // Each block is at most MemoryBlockSize bytes and is copied into its own array
                // that carries its target address.
                ushort WriteAmount = (m_Comm.MemoryBlockSize < FileSize) ? m_Comm.MemoryBlockSize : (ushort)FileSize;

                MEMORY_DATA_BLOCK mdataUint = new MEMORY_DATA_BLOCK(); 
                mdataUint.Address = (uint)(addr + ptrBuffer);
                mdataUint.data = new byte[WriteAmount];
                Buffer.BlockCopy(FileData, ptrBuffer, mdataUint.data, 0, WriteAmount);

                if (!m_Comm.Command_Memory_Write(loc, (uint)(addr + ptrBuffer), WriteAmount, mdataUint))
                {
                    m_Comm.Command_Memory_WriteEnable(loc, addr, LeftCount, false);
                    e.Result = false;
                    return;
                }

                ptrBuffer += WriteAmount;
                FileSize -= WriteAmount;

                if (!m_Comm.IsConnected)
                {
                    m_Comm.Command_Memory_WriteEnable(loc, addr, LeftCount, false);
                    e.Result = false;
                    return;
                }

                if (worker != null)
                {
                    if (worker.WorkerReportsProgress)
                        worker.ReportProgress((int)(100L * (ptrBuffer + 1) / LeftCount), "Writing...");
                    if (worker.CancellationPending)
                    {
                        m_Comm.Command_Memory_WriteEnable(loc, addr, LeftCount, false);
                        e.Cancel = true;
                        return;
                    }
                }
            }

            m_Comm.Command_Memory_WriteEnable(loc, addr, LeftCount, false);

            // The device now differs from Buffer, so clearing Loaded makes the next
            // SelectMemoryMap read the region again.
            SelectedMemory.Loaded = false;

            e.Result = true;
        }
        /// <summary>
        /// Queries map entries by index from 0 and adds each non-empty entry whose name is not
        /// already listed. A zero length or a failed query counts as a failure, and failures
        /// accumulate across the whole scan. The loop runs while the latest entry had a length or
        /// fewer than 10 failures exist, so it stops at the first empty or failed entry after the
        /// tenth failure; for example, valid entries 0–3 followed by failures end the scan at index
        /// 13. It returns true if any entry is listed.
        /// </summary>
        public bool ReadMemoryMapInfo()
        {
            byte index = 0x00;
            byte loc = 0;
            uint addr_base = 0;
            uint len = 0;
            byte map_type = 0;
            string name = "";
            uint readFail = 0;
            do
            {
                if (m_Comm.Command_Get_Memory_Info(index++, ref loc, ref addr_base, ref len, ref map_type, ref name))
                {
                    if (len > 0)
                    {
                        if (MapList.Find(other => other.Name.Equals(name)) == null)
                        {
                            MemoryMapInfo mi = new MemoryMapInfo(name, loc, addr_base, len, map_type);
                            MapList.Add(mi);
                        }
                    }
                    else
                    {
                        readFail++;
                    }
                }
                else
                {
                    // A failed query may leave len holding the previous entry's length, so zeroing
                    // it lets this failure count toward stopping.
                    len = 0;
                    readFail++;
                }
            } while (len != 0 || readFail < 10);

            MapListLoaded = MapList.Count > 0;

            return MapListLoaded;
        }
    }

    /// <summary>
    /// Describes one region. Buffer is allocated at Length bytes on construction and holds the
    /// device contents only once Loaded is true.
    /// </summary>
    public class MemoryMapInfo
    {
        public readonly string Name;
        public readonly byte Location;
        public readonly uint Address;
        public readonly uint Length;
        public readonly uint Maptype;
        public bool Loaded;

        public byte[] Buffer;

        public MemoryMapInfo(string name, byte loc, uint addr, uint length, uint maptype)
        {
            Name = name;
            Location = loc;
            Address = addr;
            Length = length;
            Maptype = maptype;
            Loaded = false;
            Buffer = new byte[length];
        }
    }
}
