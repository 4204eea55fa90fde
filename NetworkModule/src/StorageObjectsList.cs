/*
 * Holds the motion objects defined by an XML description from a subclass, plus constants for
 * command codes and status bits. Init must run first: it parses the description and resolves ten
 * named objects, five of them required. The queued loader then asks the device for each object's
 * attributes, drops objects not reported as existing and sets Loaded. Reset clears the list and
 * the flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using USB_VCP;

namespace NetworkModule
{
    public class StorageObjectsList
    {
        private readonly IVCPComm m_Comm;
        public List<ObjectInfo> ObjectsInfo { get; private set; }
        /// <summary>
        /// Init resolves these shortcuts, and each is null when the description lacks that name.
        /// They keep referring to their objects even if the loader later removes those objects from
        /// ObjectsInfo.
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

        /// <summary>
        /// These command values are named for the OBJ_COMMAND object; nothing in this class sends
        /// them.
        /// </summary>
        public const int OBJ_COMMAND_CMD_SLOWSTOP = 0x22;
        public const int OBJ_COMMAND_CMD_QUICKSTOP = 0x23;
        public const int OBJ_COMMAND_CMD_TORQUE_DISABLE = 0x24;
        public const int OBJ_COMMAND_CMD_TORQUE_ENABLE = 0x25;
        public const int OBJ_COMMAND_CMD_ALARM_RESET = 0x26;
        public const int OBJ_COMMAND_CMD_CLEAR_POSITION = 0x27;
        public const int OBJ_COMMAND_CMD_ERRLOG_CLEAR = 0x31;
        public const int OBJ_COMMAND_CMD_LIFETIME2_RESET = 0x33;
        public const int OBJ_COMMAND_CMD_LIFETIME_CLEAR = 0x34;
        public const int OBJ_COMMAND_CMD_STO_ACK = 0x35;

        public const int OBJ_COMMAND_CMD_POS_ABS = 0x101;
        public const int OBJ_COMMAND_CMD_POS_INC = 0x102;
        public const int OBJ_COMMAND_CMD_HOMING = 0x601;
        public const int OBJ_COMMAND_CMD_TORQUE_TOUCH_INC = 0x152;
        public const int OBJ_COMMAND_CMD_TORQUE_PRESS_INC = 0x154;

        /// <summary>
        /// These are single-bit masks to test against a status value with &amp;; bits 2, 3, 19, 23,
        /// 27, 30 and 31 have no name here.
        /// </summary>
        public const int OBJ_STATUS_ALARM = (0x1 << 0);
        public const int OBJ_STATUS_WARNING = (0x1 << 1);
        public const int OBJ_STATUS_ORG_SENSOR = (0x1 << 4);
        public const int OBJ_STATUS_HWP_LIMIT = (0x1 << 5);
        public const int OBJ_STATUS_HWN_LIMIT = (0x1 << 6);
        public const int OBJ_STATUS_ZPHASE = (0x1 << 7);
        public const int OBJ_STATUS_TORQUE_EN = (0x1 << 8);
        public const int OBJ_STATUS_SLOW_STOP = (0x1 << 9);
        public const int OBJ_STATUS_QUICK_STOP = (0x1 << 10);
        public const int OBJ_STATUS_RESET_ALARM = (0x1 << 11);
        public const int OBJ_STATUS_INP = (0x1 << 12);
        public const int OBJ_STATUS_MOTIONING = (0x1 << 13);
        public const int OBJ_STATUS_MOTION_DIR = (0x1 << 14);
        public const int OBJ_STATUS_MOTION_ACCEL = (0x1 << 15);
        public const int OBJ_STATUS_MOTION_DECEL = (0x1 << 16);
        public const int OBJ_STATUS_MOTION_CONST = (0x1 << 17);
        public const int OBJ_STATUS_MOTION_PAUSE = (0x1 << 18);
        public const int OBJ_STATUS_SWP_LIMIT = (0x1 << 20);
        public const int OBJ_STATUS_SWN_LIMIT = (0x1 << 21);
        public const int OBJ_STATUS_SAFETY = (0x1 << 22);
        public const int OBJ_STATUS_NEXT_MOTION = (0x1 << 24);
        public const int OBJ_STATUS_DRV_SVON = (0x1 << 25);
        public const int OBJ_STATUS_TRQEN_ING = (0x1 << 26);
        public const int OBJ_STATUS_BRK_REL = (0x1 << 28);
        public const int OBJ_STATUS_BRK_MANUAL = (0x1 << 29);

        public StorageObjectsList(IVCPComm comm)
        {
            m_Comm = comm;
            ObjectInfoLoader = new DataLoader(WorkLoadObjectsInfo);
        }

        /// <summary>
        /// Returns false if any of the first five objects is missing, but still resolves the other
        /// five. The old list is cleared in place, so any reference to it held elsewhere is emptied
        /// too. Loaded is reset, so the objects must be queried again.
        /// </summary>
        public bool Init()
        {
            bool isSuccess = true;
            Loaded = false;

            if (ObjectsInfo != null)
                ObjectsInfo.Clear();

            ObjectsInfo = ReadObjectListFile();
            OBJ_COMMAND = FindObject("OBJ_COMMAND");
            if (OBJ_COMMAND == null) isSuccess = false;
            OBJ_STATUS = FindObject("OBJ_STATUS");
            if (OBJ_STATUS == null) isSuccess = false;
            OBJ_MODE_OP = FindObject("OBJ_MODE_OP");
            if (OBJ_MODE_OP == null) isSuccess = false;
            OBJ_ERR_CODE = FindObject("OBJ_ERR_CODE");
            if (OBJ_ERR_CODE == null) isSuccess = false;
            OBJ_WARN_CODE = FindObject("OBJ_WARN_CODE");
            if (OBJ_WARN_CODE == null) isSuccess = false;

            OBJ_PP_STATUS = FindObject("OBJ_PP_STATUS");
            OBJ_HP_STATUS = FindObject("OBJ_HP_STATUS");
            OBJ_GINPUT = FindObject("OBJ_GINPUT");            
            OBJ_GOUTPUT = FindObject("OBJ_GOUTPUT");
            OBJ_DRV_EVENT = FindObject("OBJ_DRV_EVENT");

            return isSuccess;
        }

        public void Reset()
        {
            Loaded = false;
            ObjectsInfo?.Clear();
        }

        /// <summary>
        /// When already loaded, the callback runs immediately instead of being queued.
        /// </summary>
        public void AddLoadingQueueObjectInfo(Action action)
        {
            if (!Loaded)
                DataLoadingManager.Instance.AddLoadingQueue(ObjectInfoLoader, action);
            else
                action?.Invoke();
        }

        /// <summary>
        /// Needs ObjectsInfo set by Init, since it is iterated without a null check. A failed
        /// attribute read leaves that object unchanged and moves on. A disconnect or cancel returns
        /// with Loaded false and skips the pruning below.
        /// </summary>
        private void WorkLoadObjectsInfo(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int index = 0;

            if (Loaded)
            {
                e.Result = true;
                return;
            }

            e.Result = false;

            MOBJINFO objinfo = new MOBJINFO();
            foreach (ObjectInfo item in ObjectsInfo)
            {
                index++;
                if (m_Comm.Command_ReadMotionObject_Info(item.ID, out objinfo))
                    item.UpdateAttributes(objinfo);

                if (!m_Comm.IsConnected)
                {
                    e.Result = false;
                    return;
                }

                if (worker != null)
                {
                    if (worker.WorkerReportsProgress && ObjectsInfo.Count > 0)
                        worker.ReportProgress(100 * index / ObjectsInfo.Count, "Loading Objects Info...");
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // 가끔 검출 되지 않아, %%s라는 이상한 이름을 가지는 Object 발생.
            // 그 부분을 제거한다.
            int i = 0;
            // Removing at i without advancing keeps the next element from being skipped; for
            // example, existence flags [yes, no, no, yes] keep i at 1 for two removals and leave
            // the two existing entries.
            while (i < ObjectsInfo.Count)
            {
                if (!ObjectsInfo[i].IsExist)
                    ObjectsInfo.RemoveAt(i);
                else
                    i++;
            }

            Loaded = true;
            e.Result = true;
        }

        /// <summary>
        /// Both lookups return the first match or null, and both expect ObjectsInfo to be non-null;
        /// the name lookup compares with string.Equals, which is case-sensitive.
        /// </summary>
        public ObjectInfo FindObject(ushort ID)
        {
            return ObjectsInfo.Find(obj => obj.ID == ID);
        }

        public ObjectInfo FindObject(string name)
        {
            return ObjectsInfo.Find(obj => obj.Name.Equals(name));
        }

        /// <summary>
        /// Unlike the motor parameter loader, this returns an empty list, not null, when the XML
        /// does not parse, so Init then reports the required objects as missing.
        /// </summary>
        public List<ObjectInfo> ReadObjectListFile()
        {
            List<ObjectInfo> objInfo = new List<ObjectInfo>();

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(GetObjectsDescriptionFile());
            }
            catch (XmlException)
            {
                return objInfo;
            }

            foreach (XmlNode node in doc.SelectNodes("/Objects/Object"))
            {
                ObjectInfo item = new ObjectInfo(node);
                objInfo.Add(item);
            }

            return objInfo;
        }

        public virtual string GetObjectsDescriptionFile()
        {
            return "";
        }
    }

    /// <summary>
    /// Each subclass only chooses which embedded resource provides the object description.
    /// </summary>
    public class StorageObjectsListAlleriaSERVO2 : StorageObjectsList
    {
        public StorageObjectsListAlleriaSERVO2(IVCPComm comm) : base(comm) { }
        public override string GetObjectsDescriptionFile()
        {
            return Properties.Resources.FILE_ObjectsDescription_Alleria_SERVO;
        }
    }
    public class StorageObjectsListAlleriaPOS : StorageObjectsList
    {
        public StorageObjectsListAlleriaPOS(IVCPComm comm) : base(comm) { }
        public override string GetObjectsDescriptionFile()
        {
            return Properties.Resources.FILE_ObjectsDescription_Alleria_POS;
        }
    }
}
