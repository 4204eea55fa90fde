/*
 * Ties one device's communication channel, optional network channel and model description into a
 * single object. The constructor's order matters: it hooks disconnection to Close, syncs the
 * device time reference, builds the storage object list and memory map, checks features, creates
 * the motor database when the model has that feature, then registers BeforeReadStatus with the
 * object list and prepares the position status list. WorkFirmwareUpdate is a BackgroundWorker
 * handler that checks an .efw file, erases the device's download area and writes the file in
 * blocks. Log collection pulls raw packets from the channel, dates them against the time
 * reference, translates and queues them, and ReadStatus refreshes only the watch packs whose flags
 * are set.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;

using NLog;

using USB_VCP;

namespace NetworkModule
{
    public class DevicePOS
    {
        /// <summary>
        /// Every instance writes through the same NLog logger, named VCPManager.
        /// </summary>
        readonly private Logger m_Logger;

        public DevicePOS(IVCPComm comm, IVCPComm_Network network, ModelDescription modeldesc)
        {
            m_Logger = LogManager.GetLogger("VCPManager");

            Comm = comm;
            Network = network;
            ModelDesc = modeldesc;
            // This is the shared manager instance, so Close cancels the queue for every user of
            // it, not just for this device.
            DataLoaderMng = DataLoadingManager.Instance;
            Comm.CommDisconnected += VCPComm_CommDisconnected;

            // Runs first so m_TimeReference and m_LatesttimeOffset are set before any log packet
            // is dated.
            UpdateTimeReference(true);
            StorageInit();
            CheckFeatures();

            if (ModelDesc.IsFeatureAvailable("MotorDB"))
                MotorDB = new VCPComm_MotorDB(comm, ModelDesc.BaseType);

            // StorageInit above must have created Objects before this call.
            Objects.AddLoadingQueueObjectInfo(BeforeReadStatus);
            InitializeReadStatus();
        }

        public IVCPComm Comm { get; }
        public event EventHandler CommClosed;

        /// <summary>
        /// Cancels queued loads, closes the channel and raises CommClosed; it is also what runs
        /// when the channel reports a disconnection.
        /// </summary>
        public void Close()
        {
            DataLoaderMng.CancelQueue();
            Comm.Close();
            if (CommClosed != null)
                CommClosed(this, new EventArgs());
        }

        public bool IsConnected()
        {
            return Comm.IsConnected;
        }

        protected void VCPComm_CommDisconnected(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Always returns true, whatever the checks find.
        /// </summary>
        public bool CheckFeatures()
        {
            Comm.CheckFeatures();

            if (Network != null)
                Network.CheckNetworkFeatures();

            return true;
        }
        public IVCPComm_Network Network { get; private set; }
        public IVCPComm_Base MotorDB { get; private set; }
        public ModelDescription ModelDesc { get; private set; }
        public DataLoadingManager DataLoaderMng { get; private set; }
        public StorageObjectsList Objects { get; private set; }
        public StorageMemoryMap MemoryMap { get; private set; }

        /// <summary>
        /// Picks the POS object list for DEVICE_POS and the SERVO2 list for every other base type;
        /// the memory map is built either way, and false comes back only when the object list fails
        /// to initialize.
        /// </summary>
        public bool StorageInit()
        {
            if (ModelDesc.BaseType == DEVICE_TYPE.DEVICE_POS)
                Objects = new StorageObjectsListAlleriaPOS(Comm);
            else
                Objects = new StorageObjectsListAlleriaSERVO2(Comm);
            MemoryMap = new StorageMemoryMap(Comm);

            if (!Objects.Init())
            {
                m_Logger.Fatal("StorageInit() ERROR!");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Resets and drops each storage part; Network and MotorDB become null too, so ReadStatus
        /// and InitializeReadStatus skip the network afterwards, and StorageInit must run again
        /// before Objects or MemoryMap are used.
        /// </summary>
        public void StorageReset()
        {
            if (Objects != null)
            {
                Objects.Reset();
                Objects = null;
            }
            if (MemoryMap != null)
            {
                MemoryMap.Reset();
                MemoryMap = null;
            }
            if (Network != null)
            {
                Network.StorageReset();
                Network = null;
            }
            if (MotorDB != null)
            {
                MotorDB.StorageReset();
                MotorDB = null;
            }
        }

        /// <summary>
        /// Checks the 256-byte header written by FW_HEADER.GetBytes: bytes 8, 12 and 16 hold the
        /// firmware type, payload length and checksum. The checksum is the bitwise NOT of the byte
        /// sum of the length payload bytes that follow the header; for payload bytes 1, 2 and 3 the
        /// sum is 6 and the stored value must be 0xFFFFFFF9.
        /// </summary>
        private FWUPDATE_RESULT VerifyROMFile(string filepathname, string fwtype)
        {
            // verify existence
            if (filepathname.Length <= 0)
                return FWUPDATE_RESULT.RESULT_ERR_FILENOTEXIST;
            // verify efw file checksum
            FileStream fs = null;
            byte[] buffer = new byte[256];
            int rc;

            try
            {
                fs = File.OpenRead(filepathname);
                rc = fs.Read(buffer, 0, 256);
            }
            catch (FileNotFoundException)
            {
                // fs was never assigned on this path, so there is nothing to close.
                return FWUPDATE_RESULT.RESULT_ERR_FILENOTEXIST;
            }
            catch (Exception)
            {
                fs?.Close();
                return FWUPDATE_RESULT.RESULT_ERR_FILEACCESS;
            }

            // A file shorter than the header cannot hold the fields read below.
            if (rc != 256)
            {
                fs.Close();
                return FWUPDATE_RESULT.RESULT_ERR_FILEACCESS;
            }

            uint length = BitConverter.ToUInt32(buffer, 12);
            uint checksum = BitConverter.ToUInt32(buffer, 16);
            uint csum = 0;
            // Only length bytes after the header are summed, so bytes past them are ignored, while
            // an early end of file counts as an access error.
            for (uint i = 0; i < length; i++)
            {
                try
                {
                    int b = fs.ReadByte();
                    if (b < 0)
                    {
                        fs.Close();
                        return FWUPDATE_RESULT.RESULT_ERR_FILEACCESS;
                    }
                    // uint addition wraps in the default unchecked context, keeping the sum modulo
                    // 2^32 just as the writer computes it.
                    csum += (byte)b;
                }
                catch (Exception)
                {
                    fs.Close();
                    return FWUPDATE_RESULT.RESULT_ERR_FILEACCESS;
                }

            }
            fs.Close();
            csum = ~csum;
            if (checksum != csum)
                return FWUPDATE_RESULT.RESULT_ERR_FILECHECKSUM;

            // The type check runs only after the checksum passes; ModelDesc decides whether this
            // type fits fwtype.
            uint type = BitConverter.ToUInt32(buffer, 8);
            if (!ModelDesc.VerifyFirmwareDesc(fwtype, filepathname, type))
                return FWUPDATE_RESULT.RESULT_ERR_NOTMATCH;


            return FWUPDATE_RESULT.RESULT_SUCCESS;
        }

        /// <summary>
        /// Reads FirmwareFileName and FirmwareType, which must be set before the worker starts, and
        /// leaves a FWUPDATE_RESULT in e.Result, RESULT_SUCCESS_REBOOT when every block was
        /// written.
        /// </summary>
        public void WorkFirmwareUpdate(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            MemoryMapInfo memmap = null;
            // The memory map is read from the device only once; the target is the entry named
            // exactly F/W Download Area, and without it nothing is erased or written.
            if (!MemoryMap.MapListLoaded)
                MemoryMap.ReadMemoryMapInfo();

            if (MemoryMap.MapListLoaded)
                memmap = MemoryMap.MapList.Find(map => map.Name.Equals("F/W Download Area"));

            if (memmap == null)
            {
                e.Result = FWUPDATE_RESULT.RESULT_ERR_ROMAREA;
                return;
            }

            var fwupdateRes = VerifyROMFile(FirmwareFileName, FirmwareType);
            if (fwupdateRes != FWUPDATE_RESULT.RESULT_SUCCESS)
            {
                e.Result = fwupdateRes;
                return;
            }

            // Writing must be enabled before erasing; it is disabled again after a failed read or
            // write and after the last block.
            if(!Comm.Command_Memory_WriteEnable(memmap.Location, memmap.Address, memmap.Length, true))
            {
                e.Result = FWUPDATE_RESULT.RESULT_ERR_COMM;
                return;
            }

            bool bEraseDone = false;
            // A non-flash area is erased in one request. Flash is erased in 64 KiB steps, so
            // 163840 bytes go as 65536, 65536 and 32768. Each step is polled until the device
            // reports it done.
            if (memmap.Location != MEMORY_LOCATION.MEM_FLASH)
            {
                if (!Comm.Command_Memory_Erase_Start(memmap.Location, memmap.Address, memmap.Length))
                {
                    e.Result = FWUPDATE_RESULT.RESULT_ERR_COMM;
                    return;
                }
                do
                {
                    if (!Comm.Command_Memory_Erase_Wait(memmap.Location, out bEraseDone))
                    {
                        e.Result = FWUPDATE_RESULT.RESULT_ERR_COMM;
                        return;
                    }
                } while (!bEraseDone);
            }
            else
            {
                uint address = memmap.Address;
                uint length = memmap.Length;
                while (length > 0)
                {
                    uint erasesz = Math.Min(65536, length);
                    if (!Comm.Command_Memory_Erase_Start(memmap.Location, address, erasesz))
                    {
                        e.Result = FWUPDATE_RESULT.RESULT_ERR_COMM;
                        return;
                    }
                    do
                    {
                        if (!Comm.Command_Memory_Erase_Wait(memmap.Location, out bEraseDone))
                        {
                            e.Result = FWUPDATE_RESULT.RESULT_ERR_COMM;
                            return;
                        }
                    } while (!bEraseDone);
                    address += erasesz;
                    length -= erasesz;
                }
            }

            MEMORY_DATA_BLOCK writeblock = new MEMORY_DATA_BLOCK();
            // One block buffer, sized by the channel's MemoryBlockSize, is reused for every write.
            writeblock.data = new byte[Comm.MemoryBlockSize];

            FileStream fs;
            try
            {
                fs = File.OpenRead(FirmwareFileName);
            }
            catch (Exception)
            {
                e.Result = FWUPDATE_RESULT.RESULT_ERR_FILEACCESS;
                return;
            }

            int length2, iLoadedSize = 0;
            // The whole file, header included, goes to the area from its start: a 1256-byte file
            // with 512-byte blocks is written as 512, 512 and 232 bytes at Address, Address+512
            // and Address+1024.
            length2 = (int)fs.Length;
            while (length2 > 0)
            {

                writeblock.Address = (uint)(memmap.Address + iLoadedSize);
                int lenloaded;
                try
                {
                   
                    // The final read returns only what is left, and that count is what gets
                    // written.
                    lenloaded = fs.Read(writeblock.data, 0, (int)Comm.MemoryBlockSize);
                }
                catch (Exception)
                {
                    fs.Close();
                    Comm.Command_Memory_WriteEnable(memmap.Location, memmap.Address, memmap.Length, false);
                    e.Result = FWUPDATE_RESULT.RESULT_ERR_FILEACCESS;
                    return;
                }

                if (!Comm.Command_Memory_Write(memmap.Location, writeblock.Address, (uint)lenloaded, writeblock))
                {
                    fs.Close();
                    Comm.Command_Memory_WriteEnable(memmap.Location, memmap.Address, memmap.Length, false);
                    e.Result = FWUPDATE_RESULT.RESULT_ERR_COMM;
                    return;
                }
                iLoadedSize += lenloaded;
                length2 -= lenloaded;
                if (worker != null && worker.WorkerReportsProgress)
                {
                    // 100L keeps the product in long arithmetic; integer division truncates, so
                    // 1024 of 1256 bytes reports 81.
                    worker.ReportProgress((int)(100L * (iLoadedSize + 0) / fs.Length), "Writing...");
                }
            }
            fs.Close();
            Comm.Command_Memory_WriteEnable(memmap.Location, memmap.Address, memmap.Length, false);
            e.Result = FWUPDATE_RESULT.RESULT_SUCCESS_REBOOT;
        }
        #region Log Functions
        /// <summary>
        /// Left empty, VerifyROMFile reports the file as missing before anything is erased.
        /// </summary>
        public string FirmwareFileName { get; set; } = "";
        public string FirmwareType { get; set; } = "";
        /// <summary>
        /// Receives every translated packet; it is a concurrent queue, so another thread may drain
        /// it while TranslateLogPacketQueue adds to it.
        /// </summary>
        public ConcurrentQueue<LOGMSG_PACKET> LogPacketQueue { get; private set; } = new ConcurrentQueue<LOGMSG_PACKET>();

        /// <summary>
        /// Each instance has its own translator, built from its own ObjectsInfo on first use.
        /// </summary>
        VCPComm_LogTranslator m_LogTranslator;
        public VCPComm_LogTranslator LogTranslator
        {
            get
            {
                if (m_LogTranslator == null)
                    m_LogTranslator = new VCPComm_LogTranslator(Objects.ObjectsInfo);

                return m_LogTranslator; 
            }
        }

        /// <summary>
        /// The local time at which the device's elapsed-time count was zero; packet times are
        /// computed from it.
        /// </summary>
        private DateTime m_TimeReference = DateTime.MinValue;
        /// <summary>
        /// Offset of the last packet seen; MaxValue makes the first packet force a resync when the
        /// constructor's time request failed.
        /// </summary>
        private TimeSpan m_LatesttimeOffset = TimeSpan.MaxValue;

        public void TranslateLogPacketQueue()
        {
            if (Comm.LogPacketsAvailable)
            {
                LOGMSG_PACKET pkt;
                // Drains the channel's raw queue until it returns null.
                do
                {
                    pkt = Comm.PopRawLogPacketQueue();
                    if (pkt != null)
                    {
                        // An offset lower than the previous one, for example 3 s after 500 s,
                        // means the device count went back, so the reference is refreshed before
                        // this packet is dated.
                        if (m_LatesttimeOffset > pkt.TimeOffset)
                            UpdateTimeReference(false);
                        m_LatesttimeOffset = pkt.TimeOffset;
                        pkt.CalcuratedTime(m_TimeReference);
                        LogTranslator.TranslateMessage(pkt);

                        LogPacketQueue.Enqueue(pkt);

                        // Device levels map one step up in NLog: system and critical to Fatal,
                        // warning to Error, debug to Warn, trace to Info; any other level is
                        // queued but not logged.
                        switch (pkt.Level)
                        {
                            case LOGLEVEL.LOGLEVEL_SYSTEM:
                                m_Logger.Fatal("LOG-SYS {0}", pkt.TranslatedMessage);
                                break;
                            case LOGLEVEL.LOGLEVEL_CRITICAL:
                                m_Logger.Fatal("LOG-CRT {0}", pkt.TranslatedMessage);
                                break;
                            case LOGLEVEL.LOGLEVEL_WARNING:
                                m_Logger.Error("LOG-WRN {0}", pkt.TranslatedMessage);
                                break;
                            case LOGLEVEL.LOGLEVEL_DEBUG:
                                m_Logger.Warn("LOG-DBG {0}", pkt.TranslatedMessage);
                                break;
                            case LOGLEVEL.LOGLEVEL_TRACE:
                                m_Logger.Info("LOG-TRC {0}", pkt.TranslatedMessage);
                                break;
                        }
                    }
                } while (pkt != null);
            }
        }

        /// <summary>
        /// Reads new packets only while connected, but still translates whatever the channel
        /// already holds.
        /// </summary>
        public void CollectLogs()
        {
            if (IsConnected())
                Comm.ReadAllPackets();

            TranslateLogPacketQueue();
        }
        #endregion

        /// <summary>
        /// With bInitUpdate the reference is set outright to now minus the device's elapsed time;
        /// later calls replace it only when it has drifted by a second or more, so a reference of
        /// 12:00:00.0 against a fresh value of 12:00:00.4 stays. A failed request changes nothing.
        /// </summary>
        public void UpdateTimeReference(bool bInitUpdate)
        {
            if (Comm == null)
                return;

            TimeSpan elapsedTime = TimeSpan.Zero, offsetTime = TimeSpan.Zero;
            if (Comm.Command_RequestCurrentTime(out elapsedTime, out offsetTime))
            {
                if (bInitUpdate)
                {
                    m_TimeReference = DateTime.Now - elapsedTime;
                    var lasttime = DateTime.Now - offsetTime;
                    // The start time logged here is derived from offsetTime, not from elapsedTime.
                    m_Logger.Fatal("DEVICE STARTED {0}", lasttime.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                else
                {
                    var elapsedReference = DateTime.Now - elapsedTime;
                    if (Math.Abs((m_TimeReference - elapsedReference).TotalSeconds) >= 1)
                        m_TimeReference = elapsedReference;
                }
                // Setting the last offset to the device's current count keeps the next packet from
                // triggering another refresh unless its offset is lower.
                m_LatesttimeOffset = elapsedTime;
            }
        }

        public bool bUpdateMotionObjectsWatch { get; set; }

        /// <summary>
        /// Only the motion-objects pack is polled under this lock; code that edits
        /// MotionObjectsWatchList from another thread should take it too.
        /// </summary>
        public object MotionObjectsWatchLock { get; private set; } = new object();
        WatchObjectPack m_watchpackMotionObjects = new WatchObjectPack();
        public WatchObjectPack MotionObjectsWatchList { get { return m_watchpackMotionObjects; } }

        public bool bUpdateMotionTestWatch { get; set; }

        WatchObjectPack m_watchpackMotionTest = new WatchObjectPack();
        public WatchObjectPack MotionTestWatchList { get { return m_watchpackMotionTest; } }

        public List<PositionStatus> PositionStatusList { get; private set; }
        /// <summary>
        /// Takes the position rows from ModelDesc, falling back to four pulse-based defaults when
        /// there is none, and lets the network channel prepare its own.
        /// </summary>
        public void InitializeReadStatus()
        {
            if (ModelDesc != null)
                PositionStatusList = ModelDesc.GetPositionStatus();
            else
            {
                PositionStatusList = new List<PositionStatus>();
                PositionStatusList.Add(new PositionStatus { Name = "Cmd Pos", Obj = "OBJ_CUR_POS", Unit = "pulse" });
                PositionStatusList.Add(new PositionStatus { Name = "Actual Pos", Obj = "OBJ_ACT_POS", Unit = "pulse" });
                PositionStatusList.Add(new PositionStatus { Name = "Cmd Vel", Obj = "OBJ_CUR_VEL", Unit = "pps" });
                PositionStatusList.Add(new PositionStatus { Name = "Pos Error", Obj = "OBJ_POS_ERR", Unit = "pulse" });
            }

            if (Network != null)
                Network.InitializeReadStatus();
        }
        /// <summary>
        /// With a model-defined list, each object's ID is added to what the pack already holds;
        /// otherwise the pack is cleared and rebuilt from status, error code, the optional objects
        /// that exist and each position status row.
        /// </summary>
        public void BeforeReadStatus()
        {
            var objnamelist = ModelDesc.GetMotionTestWatchList();

            if (objnamelist.Count > 0)
            {
                for (int i = 0; i < objnamelist.Count; ++i)
                    MotionTestWatchList.SetID(Objects.FindObject(objnamelist[i]));
            }
            else
            {
                MotionTestWatchList.Clear();
                MotionTestWatchList.SetID(Objects.OBJ_STATUS);
                MotionTestWatchList.SetID(Objects.OBJ_ERR_CODE);
                if (Objects.OBJ_HP_STATUS != null)
                    MotionTestWatchList.SetID(Objects.OBJ_HP_STATUS);
                if (Objects.OBJ_PP_STATUS != null)
                    MotionTestWatchList.SetID(Objects.OBJ_PP_STATUS);
                if (Objects.OBJ_GINPUT != null)
                    MotionTestWatchList.SetID(Objects.OBJ_GINPUT);
                if (Objects.OBJ_GOUTPUT != null)
                    MotionTestWatchList.SetID(Objects.OBJ_GOUTPUT);
                if (Objects.OBJ_DRV_EVENT != null)
                    MotionTestWatchList.SetID(Objects.OBJ_DRV_EVENT);
                for (int i = 0; i < PositionStatusList.Count; ++i)                
                    MotionTestWatchList.SetID(Objects.FindObject(PositionStatusList[i].Obj));
            }
        }
        /// <summary>
        /// Each pack is refreshed in place through ref only when its flag is set, and the network
        /// channel is polled last.
        /// </summary>
        public void ReadStatus()
        {
            if (bUpdateMotionObjectsWatch)
            {
                lock (MotionObjectsWatchLock)
                {
                    Comm.Command_WatchObjects(ref m_watchpackMotionObjects);
                }
            }

            if(bUpdateMotionTestWatch)            
                Comm.Command_WatchObjects(ref m_watchpackMotionTest);

            if (IsUpdateAutotuningWatch)
                Comm.Command_WatchObjects(ref m_watchpackAutotuning);

            if (Network != null)
                Network.ReadStatus();
        }

        public bool IsUpdateAutotuningWatch { get; set; }
        WatchObjectPack m_watchpackAutotuning = new WatchObjectPack();
        public WatchObjectPack AutotuningWatchList { get { return m_watchpackAutotuning; } }
    }
}
