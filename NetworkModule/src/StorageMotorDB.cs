/*
 * Loads a motor parameter table. A subclass supplies the description XML, each
 * description/parameters/param node becomes a MotorDBItem, and a queued background job reads every
 * item's value from the drive by its address. Loaded prevents repeat work: once it is set,
 * queueing runs the callback at once and the job returns true without reading. A finished load
 * clears the EtherCAT-changed flag and raises Updated. Reload and Reset clear Loaded to force a
 * fresh load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
        private bool _isEtherCATObjectChanged;
        /// <summary>
        /// The setter raises ECatObjectChanged only when the value actually changes, so setting the
        /// same value again is silent.
        /// </summary>
        public bool IsEtherCATObjectChanged
        {
            get
            {
                return _isEtherCATObjectChanged;
            }
            private set
            {
                if(_isEtherCATObjectChanged != value)
                {
                    _isEtherCATObjectChanged = value;
                    ECatObjectChanged?.Invoke(this, new ECatObjectChangedEventArgs(value));
                }
            }
        }

        public event EventHandler Updated;

        public event EventHandler<ECatObjectChangedEventArgs> ECatObjectChanged;

        public StorageMotorDB(IVCPComm comm)
        {
            m_Comm = comm;
            MotorDBLoader = new DataLoader(WorkLoadMotorDB);
        }

        public void Reset()
        {
            MotorDBList?.Clear();
            Loaded = false;
            IsEtherCATObjectChanged = false;
        }

        /// <summary>
        /// When the table is already loaded, the callback runs immediately on the caller instead of
        /// being queued.
        /// </summary>
        public void AddLoadingQueueMotorDBList(Action action)
        {
            if (!Loaded)
                DataLoadingManager.Instance.AddLoadingQueue(MotorDBLoader, action);
            else action?.Invoke();
        }

        private void WorkLoadMotorDB(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            int progressCnt = 0;

            if (Loaded)
            {
                e.Result = true;
                return;
            }
            e.Result = false;
            // Each load replaces MotorDBList with a fresh list, so items obtained before the load
            // are no longer part of it.
            MotorDBList = LoadMotorDBInfoFile();
            if (MotorDBList == null)
            {
                MotorDBList = new List<MotorDBItem>();
                return;
            }

            foreach (var item in MotorDBList)
            {
                progressCnt++;
                // A failed read leaves that item's Value as it came from the description, and the
                // loop goes on. For progress, 40 items give 100*10/40 = 25 after the tenth.
                if(m_Comm.CmdEx_MotorDBReadParam(item.Address, out var value))
                    item.Value = value;

                if (!m_Comm.IsConnected)
                {
                    e.Result = false;
                    return;
                }
                if (worker != null)
                {
                    if (worker.WorkerReportsProgress == true)
                    {
                        worker.ReportProgress(
                            100 * progressCnt / MotorDBList.Count,
                            "Loading Motor DB...");
                    }
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            Loaded = true;
            IsEtherCATObjectChanged = false;
            Updated?.Invoke(this, new EventArgs());

            e.Result = true;
        }

        /// <summary>
        /// Returns null, not an empty list, when the description text is not well-formed XML.
        /// </summary>
        private List<MotorDBItem> LoadMotorDBInfoFile()
        {
            List<MotorDBItem> items = new List<MotorDBItem>();

            var xdoc = new XmlDocument();
            try
            {
                xdoc.LoadXml(GetMotorDBFile());
            }
            catch (XmlException)
            {
                return null;
            }

            foreach (XmlNode xitem in xdoc.SelectNodes("description/parameters/param"))
            {
                MotorDBItem mi = new MotorDBItem(xitem);
                items.Add(mi);
            }

            return items;
        }

        /// <summary>
        /// Subclasses override this to return their own embedded description text.
        /// </summary>
        public virtual string GetMotorDBFile()
        {
            return "";
        }

        public void Reload()
        {
            Loaded = false;
            DataLoadingManager.Instance.AddLoadingQueue(MotorDBLoader, null);
        }

        /// <summary>
        /// Searches the list in order and returns the first item with that address, or null if none
        /// matches or the list is null.
        /// </summary>
        public MotorDBItem GetItem(ushort address)
        {
            if(MotorDBList != null)
            {
                foreach (MotorDBItem item in MotorDBList)
                {
                    if (item.Address == address)
                        return item;
                }
            }
            return null;
        }

        public NestMotorDBItem GetNestedItem(ushort address, byte offset, byte size)
        {
            MotorDBItem item = GetItem(address);
            return item?.GetItem(offset, size);
        }

        /// <summary>
        /// The casts are unchecked, so only the low bits are kept; for example, an address of
        /// 0x12345 becomes 0x2345.
        /// </summary>
        public NestMotorDBItem GetNestedItem(int address, int offset, int size)
        {
            return GetNestedItem((ushort)address, (byte)offset, (byte)size);
        }

        /// <summary>
        /// Raises ECatObjectChanged only if the flag was clear; the next completed load or Reset
        /// clears it again.
        /// </summary>
        public void SetEtherCATObjectChanged()
        {
            IsEtherCATObjectChanged = true;
        }
    }

    /// <summary>
    /// Supplies its own embedded description resource, and the two subclasses below follow the same
    /// pattern.
    /// </summary>
    public class StorageMotorDBAlleriaSERVO2 : StorageMotorDB
    {
        public StorageMotorDBAlleriaSERVO2(IVCPComm comm) : base(comm)
        { }
        public override string GetMotorDBFile()
        {
            return Properties.Resources.FILE_MotorDBDesc_Alleria_SERVO;
        }
    }

    public class StorageMotorDBAlleriaSERVO2ABS : StorageMotorDB
    {
        public StorageMotorDBAlleriaSERVO2ABS(IVCPComm comm) : base(comm)
        { }
        public override string GetMotorDBFile()
        {
            return Properties.Resources.FILE_MotorDBDesc_Alleria_SERVO_ABS;
        }
    }

    public class StorageMotorDBAlleriaPOS : StorageMotorDB
    {
        public StorageMotorDBAlleriaPOS(IVCPComm comm) : base(comm)
        { }
        public override string GetMotorDBFile()
        {
            return Properties.Resources.FILE_MotorDBDesc_Alleria_POS;
        }
    }

    public class ECatObjectChangedEventArgs : EventArgs
    {
        public bool IsChanged { get; private set; }
        public ECatObjectChangedEventArgs(bool changed)
        {
            IsChanged = changed;
        }
    }
}
