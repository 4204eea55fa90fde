/*
 * Reads motor parameter values from the device, using a parameter list parsed from an XML
 * description that a subclass supplies. The queued loader parses the description, reads each
 * parameter at its address, then sets Loaded and raises Updated. Until Reset or Reload clears
 * Loaded, later load requests finish at once without touching the device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using USB_VCP;

namespace NetworkModule
{
    public class StorageMotorDB
    {
        private readonly IVCPComm m_Comm;
        public List<MotorDBItem> MotorDBList { get; private set; } = new List<MotorDBItem>();
        public DataLoader MotorDBLoader { get; }
        public bool Loaded { get; private set; }

        public event EventHandler Updated;

        public StorageMotorDB(IVCPComm comm)
        {
            m_Comm = comm;
            MotorDBLoader = new DataLoader(WorkLoadMotorDB);
        }

        public void Reset()
        {
            MotorDBList?.Clear();
            Loaded = false;
        }

        /// <summary>
        /// When already loaded, the callback runs immediately on the caller's thread instead of
        /// waiting in the queue.
        /// </summary>
        public void AddLoadingQueueMotorDBList(Action action)
        {
            if (!Loaded)
                DataLoadingManager.Instance.AddLoadingQueue(MotorDBLoader, action);
            else
                action?.Invoke();
        }

        /// <summary>
        /// Replaces MotorDBList with a freshly parsed list, so items from an earlier load are
        /// discarded. A parse failure leaves an empty list with result false. A failed parameter
        /// read leaves that item's Value untouched and continues, while a disconnect or cancel
        /// stops with Loaded still false.
        /// </summary>
        private void WorkLoadMotorDB(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int index = 0;
            int val;
            if (Loaded)
            {
                e.Result = true;
                return;
            }

            e.Result = false;
            MotorDBList = LoadMotorDBInfoFile();
            if (MotorDBList == null)
            {
                MotorDBList = new List<MotorDBItem>();
                return;
            }
            foreach (MotorDBItem item in MotorDBList)
            {
                index++;
                if (m_Comm.CmdEx_MotorDBReadParam(item.Address, out val))
                    item.Value = val;
                if (!m_Comm.IsConnected)
                {
                    e.Result = false;
                    return;
                }

                if (worker != null)
                {
                    if (worker.WorkerReportsProgress)
                        worker.ReportProgress(100 * index / MotorDBList.Count, "Loading Motor DB...");
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            Loaded = true;
            Updated?.Invoke(this, new EventArgs());
            e.Result = true;
        }

        /// <summary>
        /// Returns null rather than an empty list when the description is not well-formed XML; each
        /// description/parameters/param node becomes one item.
        /// </summary>
        private List<MotorDBItem> LoadMotorDBInfoFile()
        {
            List<MotorDBItem> motorDBInfo = new List<MotorDBItem>();

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(GetMotorDBFile());
            }
            catch (XmlException)
            {
                return null;
            }

            foreach (XmlNode node in doc.SelectNodes("description/parameters/param"))
            {
                MotorDBItem item = new MotorDBItem(node);
                motorDBInfo.Add(item);
            }

            return motorDBInfo;
        }
        public virtual string GetMotorDBFile()
        {
            return "";
        }

        /// <summary>
        /// Clearing Loaded lets the queued worker get past its early-exit check and query the
        /// device again.
        /// </summary>
        public void Reload()
        {
            Loaded = false;
            DataLoadingManager.Instance.AddLoadingQueue(MotorDBLoader, null);
        }
    }

    /// <summary>
    /// Each subclass only chooses which embedded resource holds the parameter description.
    /// </summary>
    public class StorageMotorDBAlleriaSERVO2 : StorageMotorDB
    {
        public StorageMotorDBAlleriaSERVO2(IVCPComm comm) : base(comm) { }
        public override string GetMotorDBFile()
        {
            return Properties.Resources.FILE_MotorDBDesc_Alleria_SERVO;
        }
    }
    public class StorageMotorDBAlleriaSERVO2ABS : StorageMotorDB
    {
        public StorageMotorDBAlleriaSERVO2ABS(IVCPComm comm) : base(comm) { }
        public override string GetMotorDBFile()
        {
            return Properties.Resources.FILE_MotorDBDesc_Alleria_SERVO_ABS;
        }
    }
    public class StorageMotorDBAlleriaPOS : StorageMotorDB
    {
        public StorageMotorDBAlleriaPOS(IVCPComm comm) : base(comm) { }
        public override string GetMotorDBFile()
        {
            return Properties.Resources.FILE_MotorDBDesc_Alleria_POS;
        }
    }
}
