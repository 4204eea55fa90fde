/*
 * Keeps the table of motion objects the drive exposes, together with command codes and status bit
 * masks used with them. Init parses the description XML supplied by a subclass into ObjectInfo
 * entries and caches the key objects by name. It must run before the queued load job, because the
 * job walks that list. The job asks the drive for each object's attributes, applies them, then
 * drops every entry not marked as existing and sets Loaded. Once loaded, queueing runs the
 * callback at once and the job returns true without querying.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using USB_VCP;

namespace NetworkModule
{
    public class StorageObjectsList
    {
        private readonly IVCPComm m_Comm;

        //OBJ_COMMAND
        public const int OBJ_COMMAND_CMD_SLOWSTOP = 34;
        public const int OBJ_COMMAND_CMD_QUICKSTOP = 35;
        public const int OBJ_COMMAND_CMD_TORQUE_DISABLE = 36;
        public const int OBJ_COMMAND_CMD_TORQUE_ENABLE = 37;
        public const int OBJ_COMMAND_CMD_ALARM_RESET = 38;
        public const int OBJ_COMMAND_CMD_CLEAR_POSITION = 39;
        public const int OBJ_COMMAND_CMD_ERRLOG_CLEAR = 49;
        public const int OBJ_COMMAND_CMD_LIFETIME2_RESET = 51;
        public const int OBJ_COMMAND_CMD_LIFETIME_CLEAR = 52;
        public const int OBJ_COMMAND_CMD_STO_ACK = 53;

        public const int OBJ_COMMAND_CMD_POS_ABS = 257;
        public const int OBJ_COMMAND_CMD_POS_INC = 258;
        public const int OBJ_COMMAND_CMD_HOMING = 1537;


        public const int OBJ_COMMAND_CMD_TORQUE_TOUCH_INC = 338;
        public const int OBJ_COMMAND_CMD_TORQUE_PRESS_INC = 340;

        //OBJ_STATUS [Bit Mask]
        public const int OBJ_STATUS_ALARM = (1 << 0);			//1
        public const int OBJ_STATUS_WARNING = (1 << 1);			//2
        public const int OBJ_STATUS_ORG_SENSOR = (1 << 4);		//16
        public const int OBJ_STATUS_HWP_LIMIT = (1 << 5);		//32
        public const int OBJ_STATUS_HWN_LIMIT = (1 << 6);		//64
        public const int OBJ_STATUS_ZPHASE = (1 << 7);			//128
        public const int OBJ_STATUS_TORQUE_EN = (1 << 8);		//256
        public const int OBJ_STATUS_SLOW_STOP = (1 << 9);		//512
        public const int OBJ_STATUS_QUICK_STOP = (1 << 10);		//1024
        public const int OBJ_STATUS_RESET_ALARM = (1 << 11);	//2048
        public const int OBJ_STATUS_INP = (1 << 12);			//4096
        public const int OBJ_STATUS_MOTIONING = (1 << 13);		//8192
        public const int OBJ_STATUS_MOTION_DIR = (1 << 14);		//16384
        public const int OBJ_STATUS_MOTION_ACCEL = (1 << 15);	//32768
        public const int OBJ_STATUS_MOTION_DECEL = (1 << 16);	//65536
        public const int OBJ_STATUS_MOTION_CONST = (1 << 17);	//131072
        public const int OBJ_STATUS_MOTION_PAUSE = (1 << 18);	//262144
        public const int OBJ_STATUS_SWP_LIMIT = (1 << 20);		//1048576
        public const int OBJ_STATUS_SWN_LIMIT = (1 << 21);		//2097152
        public const int OBJ_STATUS_SAFETY = (1 << 22);			//4194304
        public const int OBJ_STATUS_NEXT_MOTION = (1 << 24);	//16777216
        public const int OBJ_STATUS_DRV_SVON = (1 << 25);		//33554432
        public const int OBJ_STATUS_TRQEN_ING = (1 << 26);      //67108864
        public const int OBJ_STATUS_BRK_REL = (1 << 28);        //268435456
        public const int OBJ_STATUS_BRK_MANUAL = (1 << 29);     //536870912

        /// <summary>
        /// Stays null until Init runs; the load job then trims it to the objects the drive reports.
        /// </summary>
        public List<ObjectInfo> ObjectsInfo { get; private set; }

        /// <summary>
        /// Init caches these. They keep pointing at the same ObjectInfo even if the load job later
        /// removes it from ObjectsInfo, and Reset does not clear them.
        /// </summary>
        public ObjectInfo OBJ_COMMAND { get; private set; }
        public ObjectInfo OBJ_STATUS { get; private set; }
        public ObjectInfo OBJ_MODE_OP { get; private set; }
        public ObjectInfo OBJ_ERR_CODE { get; private set; }
        public ObjectInfo OBJ_WARN_CODE { get; private set; }
        public ObjectInfo OBJ_PP_STATUS { get; private set; }
        public ObjectInfo OBJ_HP_STATUS { get; private set; }
        public ObjectInfo OBJ_GINPUT { get; private set; }
        public ObjectInfo OBJ_GOUTPUT { get; private set; }
        public ObjectInfo OBJ_DRV_EVENT { get; private set; }

        public DataLoader ObjectInfoLoader { get; }
        public bool Loaded { get; private set; }

        public StorageObjectsList(IVCPComm comm)
        {
            m_Comm = comm;
            ObjectInfoLoader = new DataLoader(WorkLoadObjectsInfo);
        }

        /// <summary>
        /// Rebuilds the list and the cached objects and clears Loaded, so the next queued job
        /// queries the drive again. Returns false if any of the first five named objects is
        /// missing.
        /// </summary>
        public bool Init()
        {
            bool ret = true;
            Loaded = false;

            ObjectsInfo?.Clear();
            ObjectsInfo = ReadObjectListFile();
            OBJ_COMMAND = FindObject("OBJ_COMMAND");
            if (OBJ_COMMAND == null)
                ret = false;

            OBJ_STATUS = FindObject("OBJ_STATUS");
            if (OBJ_STATUS == null)
                ret = false;

            OBJ_MODE_OP = FindObject("OBJ_MODE_OP");
            if (OBJ_MODE_OP == null)
                ret = false;

            OBJ_ERR_CODE = FindObject("OBJ_ERR_CODE");
            if (OBJ_ERR_CODE == null)
                ret = false;

            OBJ_WARN_CODE = FindObject("OBJ_WARN_CODE");
            if (OBJ_WARN_CODE == null)
                ret = false;

            // These five are optional: a missing one stays null and does not affect the result.
            OBJ_PP_STATUS = FindObject("OBJ_PP_STATUS");
            OBJ_HP_STATUS = FindObject("OBJ_HP_STATUS");
            OBJ_GINPUT = FindObject("OBJ_GINPUT");
            OBJ_GOUTPUT = FindObject("OBJ_GOUTPUT");
            OBJ_DRV_EVENT = FindObject("OBJ_DRV_EVENT");

            return ret;
        }

        /// <summary>
        /// Empties the list in place but keeps the cached objects.
        /// </summary>
        public void Reset()
        {
            Loaded = false;
            ObjectsInfo?.Clear();
        }

        /// <summary>
        /// When already loaded, the callback runs immediately on the caller instead of being
        /// queued.
        /// </summary>
        public void AddLoadingQueueObjectInfo(Action action)
        {
            if (!Loaded)
                DataLoadingManager.Instance.AddLoadingQueue(ObjectInfoLoader, action);
            else action?.Invoke();
        }

        /// <summary>
        /// Walks ObjectsInfo as Init left it, so Init must have run first. A lost connection ends
        /// the job with a false result, and cancellation sets e.Cancel. In both cases the list is
        /// left untrimmed and Loaded stays false.
        /// </summary>
        private void WorkLoadObjectsInfo(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            int progressCnt = 0;
            // One MOBJINFO is reused for all objects, and it is passed to UpdateAttributes only
            // when the query succeeds.
            MOBJINFO dummy = new MOBJINFO();
            ObjectInfo item;

            if (Loaded)
            {
                e.Result = true;
                return;
            }
            e.Result = false;


            foreach (var obj in ObjectsInfo)
            {
                progressCnt++;
                if (m_Comm.Command_ReadMotionObject_Info(obj.ID, ref dummy))
                {
                    obj.UpdateAttributes(dummy);
                }

                if (!m_Comm.IsConnected)
                {
                    e.Result = false;
                    return;
                }
                if (worker != null)
                {
                    if (worker.WorkerReportsProgress == true && ObjectsInfo.Count > 0)
                    {
                        // For example, 50 objects give 100*5/50 = 10 after the fifth.
                        worker.ReportProgress(
                            100 * progressCnt / ObjectsInfo.Count,
                            "Loading Objects Info...");
                    }
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            // The index advances only when nothing was removed, so no entry is skipped. For
            // example, with A kept, B and C removed and D kept: i=0 keeps A, i=1 removes B, C
            // moves to 1 and is removed, then D moves to 1 and is kept.
            for(int i = 0; i < ObjectsInfo.Count;)
            {
                item = ObjectsInfo[i];
                if (item.IsExist == false)
                {
                    ObjectsInfo.RemoveAt(i);
                }
                else
                    i++;
            }
            
            // Loaded is set only after trimming, so a run that stops early leaves it false and the
            // next job starts over.
            Loaded = true;
            e.Result = true;
        }

        /// <summary>
        /// Both overloads return the first match or null; ObjectsInfo must already be set by Init.
        /// </summary>
        public ObjectInfo FindObject(ushort ID)
        {
            return ObjectsInfo.Find((obj) =>
            {
                return (obj.ID == ID);
            });
        }
        public ObjectInfo FindObject(string name)
        {
            return ObjectsInfo.Find((obj) =>
            {
                return (obj.Name.Equals(name));
            });
        }

        /// <summary>
        /// Each /Objects/Object node becomes one ObjectInfo in document order. Malformed XML yields
        /// an empty list, and Init then reports false because the required objects are missing.
        /// </summary>
        public List<ObjectInfo> ReadObjectListFile()
        {
            List<ObjectInfo> items = new List<ObjectInfo>();

            XmlDocument xdoc = new XmlDocument();
            try
            {
                xdoc.LoadXml(GetObjectsDescriptionFile());
            }
            catch (XmlException)
            {
                return items;
            }

            foreach (XmlNode xnode in xdoc.SelectNodes("/Objects/Object"))
            {
                ObjectInfo info = new ObjectInfo(xnode);
                items.Add(info);
            }


            return items;
        }
        /// <summary>
        /// Subclasses override this to return their own embedded object description text.
        /// </summary>
        public virtual string GetObjectsDescriptionFile()
        {
            return "";
        }


    }

    /// <summary>
    /// Supplies its own embedded description resource, and the subclass below follows the same
    /// pattern.
    /// </summary>
    public class StorageObjectsListAlleriaSERVO2 : StorageObjectsList
    {
        public StorageObjectsListAlleriaSERVO2(IVCPComm comm) : base(comm)
        { }

        public override string GetObjectsDescriptionFile()
        {
            return Properties.Resources.FILE_ObjectsDescription_Alleria_SERVO;
        }
    }
    public class StorageObjectsListAlleriaPOS : StorageObjectsList
    {
        public StorageObjectsListAlleriaPOS(IVCPComm comm) : base(comm)
        { }

        public override string GetObjectsDescriptionFile()
        {
            return Properties.Resources.FILE_ObjectsDescription_Alleria_POS;
        }
    }
}
