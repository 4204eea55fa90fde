/*
 * Keeps a local view of the drive's memory regions and moves data between them and the host.
 * ReadMemoryMapInfo asks the drive for region descriptors and fills MapList. SelectMemoryMap picks
 * one of them as SelectedMemory, which every later step acts on. Reads and file writes run as
 * queued DataLoader jobs: reads fill the region's Buffer, and writes copy DownloadTargetFileName
 * into the region. EraseSelectedMemory works synchronously on the calling thread. The Loaded flag
 * on each region tells whether its Buffer holds content read from the drive, and a write clears it
 * so the next selection reads again.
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
        /// <summary>
        /// Every erase, read, write and info query goes through this link, which is set once in the
        /// constructor.
        /// </summary>
        private readonly IVCPComm m_Comm;

        /// <summary>
        /// Holds the regions found by ReadMemoryMapInfo, one per name; Reset empties it.
        /// </summary>
        public List<MemoryMapInfo> MapList { get; set; } = new List<MemoryMapInfo>();
        public bool MapListLoaded { get; set; }
        /// <summary>
        /// The loader jobs read this when they run, not when they are queued, so changing it
        /// between queueing and running changes which region they act on.
        /// </summary>
        public MemoryMapInfo SelectedMemory { get; set; }
        public DataLoader ReadLoader { get; }
        public DataLoader WriteLoader { get; }
        /// <summary>
        /// Must be set before the write job runs, or the job ends at once with a false result.
        /// </summary>
        public string DownloadTargetFileName { get; set; }

        public event EventHandler Selected;
        public event EventHandler Updated;

        private byte m_nVisualStyleTokenSize = 0x01;       //Hex Only: 1,2,4 Byte
        private byte m_nVisualStyleLineSize = 0x10;
        
       /// <summary>
       /// Only 1, 2 or 4 is stored and any other value is ignored, yet Updated is still raised, so
       /// listeners redraw with the unchanged size.
       /// </summary>
       public byte VisualStyleTokenSize
        {
            get => m_nVisualStyleTokenSize;
            set
            {
                switch (value)
                {
                    case 1:
                    case 2:
                    case 4:
                        m_nVisualStyleTokenSize = (byte)value;
                        break;
                }
                Updated?.Invoke(this, new EventArgs());

            }
        }
        /// <summary>
        /// Follows the same pattern as VisualStyleTokenSize, with 16, 32 or 64 as the accepted
        /// values.
        /// </summary>
        public byte VisualStyleLineSize
        {
            get => m_nVisualStyleLineSize;
            set
            {
                switch (value)
                {
                    case 16:
                    case 32:
                    case 64:
                        m_nVisualStyleLineSize = (byte)value;
                        break;
                }
                Updated?.Invoke(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// Each loader wraps one work method, and both work on SelectedMemory as it stands when the
        /// job starts.
        /// </summary>
        public StorageMemoryMap(IVCPComm comm)
        {
            m_Comm = comm;
            ReadLoader = new DataLoader(WorkLoadMemoryMap);
            WriteLoader = new DataLoader(WorkDownloadMemory);
        }

        /// <summary>
        /// Matches the exact name, queues a read only if that region's buffer has not been filled
        /// yet, and then raises Selected. An unknown name changes nothing and raises no event. The
        /// method returns whether the name was found.
        /// </summary>
        public bool SelectMemoryMap(string mapname)
        {
            var info = MapList.Find((mi) => { return mapname.Equals(mi.Name); });
            if (info != null)
            {
                SelectedMemory = info;

                if (!SelectedMemory.Loaded)
                {
                    AddLoadingQueueReadSelected(null);
                }
                Selected?.Invoke(this, new EventArgs());
            }

            return info != null;
        }

        /// <summary>
        /// Clears the selection and the region list so that ReadMemoryMapInfo can rebuild them; the
        /// two loaders are kept.
        /// </summary>
        public void Reset()
        {
            SelectedMemory = null;
            MapList?.Clear();
            MapListLoaded = false;
        }

        public void AddLoadingQueueReadSelected(Action action)
        {
            DataLoadingManager.Instance.AddLoadingQueue(ReadLoader, action);
        }

        public void AddLoadingQueueWriteSelected(Action action)
        {
            DataLoadingManager.Instance.AddLoadingQueue(WriteLoader, action);
        }

        /// <summary>
        /// Clearing Loaded before queueing marks the buffer as stale even if the job later fails or
        /// is cancelled.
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
        /// Each erase is bracketed by write enable before and write disable after, and
        /// Command_Memory_Erase_Wait is polled until it reports done. The result is true whether or
        /// not a region was selected.
        /// </summary>
        public bool EraseSelectedMemory()
        {
            if(SelectedMemory != null)
            {
                byte loc = SelectedMemory.Location;
                bool done = false;
                // Location 1 is erased as one range with a single command.
                if (loc == 1)
                {
                    UInt32 addr = SelectedMemory.Address;
                    UInt32 leng = SelectedMemory.Length;

                    m_Comm.Command_Memory_WriteEnable(loc, addr, leng, enable: true);
                    m_Comm.Command_Memory_Erase_Start(loc, addr, leng);
                    do
                    {
                        m_Comm.Command_Memory_Erase_Wait(loc, ref done);
                    } while (done == false);
                    m_Comm.Command_Memory_WriteEnable(loc, addr, leng, enable: false);
                }
                else
                {
                    UInt32 _addr = SelectedMemory.Address;
                    UInt32 _leng = SelectedMemory.Length;
                    // Other locations are erased in pieces of at most 65536 bytes. For example, a
                    // length of 0x28000 gives pieces of 0x10000, 0x10000 and 0x8000, each with its
                    // own enable, erase and disable.
                    while(_leng > 0)
                    {
                        var temp = Math.Min(65536u, _leng);
                        m_Comm.Command_Memory_WriteEnable(loc, _addr, temp, enable: true);
                        m_Comm.Command_Memory_Erase_Start(loc, _addr, temp);
                        do
                        {
                            m_Comm.Command_Memory_Erase_Wait(loc, ref done);
                        } while (done == false);
                        m_Comm.Command_Memory_WriteEnable(loc, _addr, temp, enable: false);
                        _addr += temp;
                        _leng -= temp;
                    }
                }
                
            }
            return true;
        }

        /// <summary>
        /// Fills SelectedMemory.Buffer block by block from the drive, then sets Loaded and raises
        /// Updated. A failed read, a lost connection or an overrun of the buffer ends the job with
        /// a false result, and cancellation sets e.Cancel.
        /// </summary>
        private void WorkLoadMemoryMap(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            if (SelectedMemory == null)
            {
                e.Result = false;
                return;
            }

            MemoryMapInfo target = SelectedMemory;
            byte loc = target.Location;
            UInt32 addr = target.Address;
            int leng = (int)target.Length;
            int cnt = 0;

            e.Result = false;
            while (leng > 0)
            {
                // Each request asks for at most MemoryBlockSize bytes, or for what is left when
                // less remains.
                UInt32 rwLen = m_Comm.MemoryBlockSize < leng ? m_Comm.MemoryBlockSize : (UInt32)leng;
                MEMORY_DATA_BLOCK rData = new MEMORY_DATA_BLOCK();
                // A reply longer than the request counts as a failure. A shorter one is accepted,
                // and the offset advances only by what arrived, so the next request starts at the
                // first missing byte.
                if (m_Comm.Command_Memory_Read(loc, (UInt32)(addr + cnt), rwLen, ref rData) && rwLen >= rData.Length)
                {
                    //some protocol can't response when rData.size < rwSize, here is fixed.
                    rwLen = rData.Length;
                    // The copy is clipped so it never runs past the buffer; if nothing is left to
                    // fill, the job fails.
                    if ((cnt + rwLen) > target.Buffer.Length)
                    {
                        if ((target.Buffer.Length - cnt) > 0)
                        {
                            rwLen = (UInt32)(target.Buffer.Length - cnt);
                        }
                        else
                        {
                            e.Result = false;
                            return;
                        }
                    }
                    Buffer.BlockCopy(rData.data, 0, target.Buffer, cnt, (int)rwLen);
                }
                else
                {
                    e.Result = false;
                    return;
                }
                cnt += (int)rwLen;
                leng -= (int)rwLen;


                if (!m_Comm.IsConnected)
                {
                    e.Result = false;
                    return;
                }
                if (worker != null)
                {
                    if (worker.WorkerReportsProgress == true)
                    {
                        // For example, a Length of 4096 with 256-byte blocks gives 100*257/4096 =
                        // 6 after the first block and 100 after the last.
                        worker.ReportProgress(
                            (int)(100L * (cnt + 1) / target.Length),
                            "Loading Memory...");
                    }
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
        /// Requires SelectedMemory to be set. Copies the file into the region from its start in
        /// pieces of MemoryBlockSize. Write enable covers the whole region during the loop and is
        /// turned off only after the last block. The region's Loaded flag is then cleared so the
        /// next selection reads back what was written.
        /// </summary>
        private void WorkDownloadMemory(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            UInt32 addr = SelectedMemory.Address;
            byte loc = SelectedMemory.Location;
            UInt32 leng = SelectedMemory.Length;

            if (string.IsNullOrEmpty(DownloadTargetFileName))
            {
                e.Result = false;
                return;
            }

            byte[] fileBuffer = System.IO.File.ReadAllBytes(DownloadTargetFileName);
            int fileLength = fileBuffer.Length;
            // A file longer than the region is cut to the region length. A shorter file writes
            // only its own bytes and leaves the rest of the region unchanged.
            if (fileLength > leng)
            {
                fileLength = (int)leng;
            }
            m_Comm.Command_Memory_WriteEnable(loc, addr, leng, enable: true);
            int cnt = 0;
            while (fileLength > 0)
            {
                UInt32 rwLen = (UInt16)(m_Comm.MemoryBlockSize < fileLength ? m_Comm.MemoryBlockSize : (UInt32)fileLength);
                MEMORY_DATA_BLOCK wData = new MEMORY_DATA_BLOCK()
                {
                    Address = (UInt32)(addr + cnt),
                    data = new byte[rwLen]
                };
                Buffer.BlockCopy(fileBuffer, cnt, wData.data, 0, (int)rwLen);

                if (!m_Comm.Command_Memory_Write(loc, (UInt32)(addr + cnt), rwLen, wData))
                {
                    m_Comm.Command_Memory_WriteEnable(loc, addr, leng, enable: false);
                    e.Result = false;
                    return;
                }

                cnt += (int)rwLen;
                fileLength -= (int)rwLen;


                if (!m_Comm.IsConnected)
                {
                    m_Comm.Command_Memory_WriteEnable(loc, addr, leng, enable: false);
                    e.Result = false;
                    return;
                }
                if (worker != null)
                {
                    if (worker.WorkerReportsProgress == true)
                    {
                        // Progress is measured against the region length, so writing 1024 bytes
                        // into a 4096-byte region stops at 100*1025/4096 = 25.
                        worker.ReportProgress(
                            (int)(100L * (cnt + 1) / leng),
                            "Writing...");
                    }
                    if (worker.CancellationPending)
                    {
                        m_Comm.Command_Memory_WriteEnable(loc, addr, leng, enable: false);
                        e.Cancel = true;
                        return;
                    }
                }
            }
            m_Comm.Command_Memory_WriteEnable(loc, addr, leng, enable: false);
            SelectedMemory.Loaded = false;
            e.Result = true;
        }

        /// <summary>
        /// Asks for region descriptors by index from 0 upward and adds each new name whose length
        /// is nonzero; a repeated name is skipped. The loop goes on while the last reported length
        /// is nonzero or while fewer than ten zero-length entries have been seen. It records and
        /// returns whether any region exists.
        /// </summary>
        public bool ReadMemoryMapInfo()
        {
            byte idx = 0;
            byte loc = 0;
            UInt32 addr = 0;
            UInt32 leng = 0;
            byte type = 0;
            string name = "";
            UInt32 err = 0;

            do
            {
                if (m_Comm.Command_Get_Memory_Info(idx++, ref loc, ref addr, ref leng, ref type, ref name))        // idx 0 ~ 255
                {
                    if (leng > 0)       // there is valid map
                    {
                        var old = MapList.Find((other) => { return other.Name.Equals(name); });
                        if (old == null)
                        {
                            MemoryMapInfo info = new MemoryMapInfo(name, loc, addr, leng, type);
                            MapList.Add(info);
                        }
                    }
                    else
                    {
                        err++;
                    }
                }
                else
                {
                    leng = 0;
                    err++;
                }
            } while (leng != 0 || err < 10);

            MapListLoaded = MapList.Count > 0;
            return MapListLoaded;
        }

    }

    /// <summary>
    /// Buffer is allocated at the full Length when the object is built, so reads can copy into it
    /// by offset. Loaded tells whether the buffer holds the region's content.
    /// </summary>
    public class MemoryMapInfo
    {
        public readonly string Name;
        public readonly byte Location;
        public readonly UInt32 Address;
        public readonly UInt32 Length;
        public readonly UInt32 Maptype;
        public bool Loaded;
        public byte[] Buffer;

        public MemoryMapInfo(string name, byte loc, UInt32 addr, UInt32 length, UInt32 maptype)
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
