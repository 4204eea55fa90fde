/*
 * Keeps a device's EtherCAT object dictionary and its values for an IVCPComm link, filling them
 * through two DataLoader jobs queued on DataLoadingManager. The list job reads the device identity
 * and may load the dictionary from an embedded ESI resource. If the list is still empty, it then
 * enumerates objects and subobjects from the device, and it also loads diagnosis messages. The
 * value job reads every object and subobject buffer, drops top-level objects that could not be
 * read, sets ValueLoaded and raises ObjectValueLoaded. ListLoaded and ValueLoaded make repeated
 * requests skip the work until Reset or ReloadObjectValue clears them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using NetworkModule.Properties;
using USB_VCP;

namespace NetworkModule
{
    public class StorageEtherCATObjects
    {
        private readonly IVCPComm m_Comm = null;

        public List<EtherCATObjectInfo> ObjectsInfo { get; private set; } = new List<EtherCATObjectInfo>();
        public Dictionary<ushort, string> DiagnosisMessages { get; private set; } = new Dictionary<ushort, string>();

        public DataLoader ObjectListLoader = null;
        public DataLoader ObjectValueLoader = null;

        public bool ListLoaded { get; private set; }
        public bool ValueLoaded { get; private set; }
        /// <summary>
        /// Static, so it is shared by every instance. While it is true (the default), the ESI
        /// lookup of the dictionary is skipped and the list comes only from the device; diagnosis
        /// messages are loaded either way.
        /// </summary>
        public static bool LoadObjectInfofromDevice = true;

        public event EventHandler ObjectValueLoaded;

        public StorageEtherCATObjects(IVCPComm comm)
        {
            m_Comm = comm;

            // The wrapped methods treat sender as a BackgroundWorker when it is one and use it for
            // progress reports and cancellation.
            ObjectListLoader = new DataLoader(WorkLoadEtherCAT_ObjectsList);
            ObjectValueLoader = new DataLoader(WorkLoadEtherCAT_ObjectsValue);
        }

        /// <summary>
        /// Reset Object's Info & Value
        /// </summary>
        public void Reset()
        {
            // Clears the list and both flags so the next queued request reloads. DiagnosisMessages
            // is left as it is.
            if (ObjectsInfo != null)
            {
                ObjectsInfo.Clear();
            }

            ListLoaded = false;
            ValueLoaded = false;
        }

        /// <summary>
        /// 오브젝트 리스트가 없을 경우 로딩큐에 오브젝트 리스트를 불러오는 작업을 추가함
        /// </summary>
        /// <param name="action"></param>
        public void AddLoadingQueueObjectList(System.Action action)
        {
            // When the list is already loaded, the action runs at once on the calling thread.
            // Otherwise it is handed to the loading queue together with ObjectListLoader.
            if (!ListLoaded)
            {
                DataLoadingManager.Instance.AddLoadingQueue(ObjectListLoader, action);
            }
            else
            {
                action?.Invoke();
            }
        }

        /// <summary>
        /// 오브젝트의 값이 갱신되지 않았을 경우 로딩큐에 오브젝트 값을 불러오는 작업을 추가함
        /// </summary>
        /// <param name="action"></param>
        public void AddLoadingQueueObjectValue(System.Action action)
        {
            // Follows the same pattern for values: if values are already loaded the action runs
            // synchronously, otherwise ObjectValueLoader is queued with it.
            if (!ValueLoaded)
            {
                DataLoadingManager.Instance.AddLoadingQueue(ObjectValueLoader, action);
            }
            else
            {
                action?.Invoke();
            }
        }

        /// <summary>
        /// 리스트를 다운로드
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkLoadEtherCAT_ObjectsList(object sender, DoWorkEventArgs e)
        {
            if (ListLoaded)
            {
                e.Result = true;
                return;
            }

            // Both steps always run, in this order. The device step starts by setting e.Result to
            // false and overwrites whatever the ESI step left, so only its outcome counts, and it
            // skips enumeration when the ESI step already filled the list. A failed identity read
            // in the ESI step therefore still leads to full device enumeration.
            WorkLoadEtherCAT_ObjectList_fromESIFile(sender, e);
            WorkLoadEtherCAT_ObjectList_fromDevice(sender, e);

            // Any failure or cancellation empties the list, so a later request starts from nothing
            // and enumerates again.
            if (!e.Cancel && e.Result is bool loaded && loaded)
            {
                ListLoaded = true;
            }
            else
            {
                ObjectsInfo.Clear();
            }
        }

        /// <summary>
        /// 리스트를ESI에서 다운로드
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkLoadEtherCAT_ObjectList_fromESIFile(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bgWorker = sender as BackgroundWorker;
            ushort lError = 0;

            e.Result = false;
            if (bgWorker != null && bgWorker.WorkerReportsProgress)
            {
                bgWorker.ReportProgress(0, "Loading EtherCAT Object's List...");
            }

            // Reads subindices 1 to 3 of object 0x1018 into the vendor ID, product code and
            // revision. Any failed call or nonzero error code ends this step with e.Result false
            // and no diagnosis messages loaded.
            if (!m_Comm.Command_ECAT_ReadObjectBuffer(0x1018, 1, out byte[] buff0, out lError) || lError != 0)
            {
                e.Result = false;
                return;
            }

            if (!m_Comm.Command_ECAT_ReadObjectBuffer(0x1018, 2, out byte[] buff1, out lError) || lError != 0)
            {
                e.Result = false;
                return;
            }

            if (!m_Comm.Command_ECAT_ReadObjectBuffer(0x1018, 3, out byte[] buff2, out lError) || lError != 0)
            {
                e.Result = false;
                return;
            }

            uint ulVendorID = System.BitConverter.ToUInt32(buff0, 0);
            uint ulProductCode = System.BitConverter.ToUInt32(buff1, 0);
            uint ulRevisionNo = System.BitConverter.ToUInt32(buff2, 0);

            // Each vendor ID maps to one or more embedded ESI resources. For the first vendor,
            // three resources are tried in turn until one yields entries for this product code and
            // revision. An unknown vendor or an empty result leaves ObjectsInfo untouched and
            // e.Result false.
            if (!LoadObjectInfofromDevice)
            {
                var list = new List<EtherCATObjectInfo>();

                // ESI For SERVO
                if (ulVendorID == 0x0FA00000)
                {
                    list = EtherCATESIFile.LoadObjectDictionary(Resources.ESIFILE_Alleria_SERVO, ulProductCode, ulRevisionNo);
                    if (list.Count <= 0)
                    {
                        list = EtherCATESIFile.LoadObjectDictionary(Resources.ESIFILE_BLDC, ulProductCode, ulRevisionNo);
                    }

                    if (list.Count <= 0)
                    {
                        list = EtherCATESIFile.LoadObjectDictionary(Resources.ESIFILE_Alleria_CON, ulProductCode, ulRevisionNo);
                    }

                } // ESI For PULSTEP
                else if (ulVendorID == 0x00000B07)
                {

                    list = EtherCATESIFile.LoadObjectDictionary(Resources.ESIFILE_PULSERVO, ulProductCode, ulRevisionNo);
                }
                // ESI For RENRINIX
                else if (ulVendorID == 0x00009555)
                {
                    list = EtherCATESIFile.LoadObjectDictionary(Resources.ESIFILE_Renrinix_STEP_SERVO, ulProductCode, ulRevisionNo);
                }

                if (list != null && list.Count > 0)
                {
                    ObjectsInfo = list;
                    Sorting_EtherCATObjects();
                    e.Result = true;
                }
            }

            // Diagnosis Message 불러오기
            if (ulVendorID == 0x0FA00000)
            {
                // Diagnosis messages use the same resource fallback. For an unmatched vendor ID,
                // the previous DiagnosisMessages stays.
                DiagnosisMessages = EtherCATESIFile.LoadDiagnosisHistory(Resources.ESIFILE_Alleria_SERVO, ulProductCode, ulRevisionNo);
                if (DiagnosisMessages.Count <= 0)
                {
                    DiagnosisMessages = EtherCATESIFile.LoadDiagnosisHistory(Resources.ESIFILE_BLDC, ulProductCode, ulRevisionNo);
                }
                if (DiagnosisMessages.Count <= 0)
                {
                    DiagnosisMessages = EtherCATESIFile.LoadDiagnosisHistory(Resources.ESIFILE_Alleria_CON, ulProductCode, ulRevisionNo);
                }
            }
            else if (ulVendorID == 0x00000B07)
            {
                DiagnosisMessages = EtherCATESIFile.LoadDiagnosisHistory(Resources.ESIFILE_PULSERVO, ulProductCode, ulRevisionNo);
            }
            else if (ulVendorID == 0x00009555)
            {
                DiagnosisMessages = EtherCATESIFile.LoadDiagnosisHistory(Resources.ESIFILE_Renrinix_STEP_SERVO, ulProductCode, ulRevisionNo);
            }
        }

        /// <summary>
        /// 리스트를 디바이스에서 다운로드
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkLoadEtherCAT_ObjectList_fromDevice(object sender, DoWorkEventArgs e)
        {
            ECATOBJ_INFO objInfo = default(ECATOBJ_INFO);
            ECATOBJ_DESC objDesc = default(ECATOBJ_DESC);
            BackgroundWorker bgWorker = sender as BackgroundWorker;
            ushort nextObjectID = 0;
            int progress = 0;

            e.Result = false;
            // Enumerates only when the list is empty, so a list from the ESI step is kept as it is
            // and simply reported as success.
            if (ObjectsInfo.Count == 0)
            {
                while (true)
                {
                    if (!m_Comm.IsConnected)
                    {
                        e.Result = false;
                        return;
                    }

                    // Cycles through 1 to 100 and then wraps to 0, so the 101st step reports 0.
                    // This gives a moving indicator while the total object count is still unknown.
                    progress++;
                    if (progress > 100)
                    {
                        progress = 0;
                    }

                    // Each call returns the object after nextObjectID. The walk stops when the
                    // call fails, when the device returns index 0, or when the index does not
                    // advance past the one requested.
                    if (!m_Comm.Command_ECAT_ReadObjectInfo(nextObjectID, out objInfo) ||
                        objInfo.Index == 0 || nextObjectID == objInfo.Index)
                    {
                        break;
                    }

                    nextObjectID = objInfo.Index;

                    // Only indices from 0x1000 up to but not including 0xF000 are stored, and an
                    // index already present is not added twice. Indices outside the range still
                    // advance the walk.
                    if (objInfo.Index >= 0x1000 && objInfo.Index < 0xF000)
                    {
                        EtherCATObjectInfo objectInfo = FindEtherCATObject(objInfo.Index);
                        if (objectInfo == null)
                        {
                            objectInfo = new EtherCATObjectInfo(objInfo);
                            ObjectsInfo.Add(objectInfo);
                        }
                    }

                    if (bgWorker != null)
                    {
                        if (bgWorker.WorkerReportsProgress)
                        {
                            bgWorker.ReportProgress(progress, "Loading EtherCAT Object's List...");
                        }

                        if (bgWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }

                // This second pass fills subindices 1 to MaxSubIndex for each object that has
                // subobjects. A subindex whose description read fails is left out, and subobjects
                // already present are not read again.
                for (int i = 0; i < ObjectsInfo.Count; i++)
                {
                    EtherCATObjectInfo objectInfo = ObjectsInfo[i];

                    if (objectInfo.HasSubObjects)
                    {
                        for (byte j = 1; j <= objectInfo.MaxSubIndex; j++)
                        {
                            EtherCATSubObjectInfo subObject = FindEtherCATObject(objectInfo.ID, j) as EtherCATSubObjectInfo;
                            if (!m_Comm.IsConnected)
                            {
                                e.Result = false;
                                return;
                            }

                            if (subObject == null && m_Comm.Command_ECAT_ReadObjectDescription(objectInfo.ID, j, out objDesc))
                            {
                                subObject = new EtherCATSubObjectInfo(objDesc);
                                objectInfo.SubObjects.Add(subObject);
                            }
                        }

                        if (bgWorker != null)
                        {
                            if (bgWorker.WorkerReportsProgress)
                            {
                                // The percentage is i*100/Count, capped at 100; with 50 objects, i
                                // = 25 reports 50.
                                bgWorker.ReportProgress((i * 100) / ObjectsInfo.Count > 100 ? 100 : (i * 100) / ObjectsInfo.Count, "Loading EtherCAT Object's Info...");
                            }

                            if (bgWorker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                }

                Sorting_EtherCATObjects();
            }

            e.Result = true;
        }

        /// <summary>
        /// 값을 다운로드
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkLoadEtherCAT_ObjectsValue(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bgWorker = sender as BackgroundWorker;
            ushort lErr = 0;
            byte[] buffer = null;
            int progress = 0;
            int progressMax = 0;

            if (ValueLoaded)
            {
                e.Result = true;
                return;
            }

            // Values need a list; when there is none, the job fails without setting ValueLoaded.
            if (ObjectsInfo.Count <= 0)
            {
                e.Result = false;
                return;
            }

            // progressMax counts each object plus each of its subobjects: two objects, one of them
            // with three subobjects, give 5.
            foreach (var objInfo in ObjectsInfo)
            {
                progressMax++;

                if (objInfo.HasSubObjects)
                {
                    foreach (var subInfo in objInfo.SubObjects)
                    {
                        progressMax++;
                    }
                }
            }

            foreach (var objInfo in ObjectsInfo)
            {
                progress++;

                if (!m_Comm.IsConnected)
                {
                    e.Result = false;
                    return;
                }

                // Objects marked not accessible or with zero length are not read and keep their
                // previous IsExist. That value decides below whether they survive the pruning.
                if (objInfo.Access != EtherCATObjectAccessType.NOT_ACCESSIBLE && objInfo.Length > 0)
                {
                    if (m_Comm.Command_ECAT_ReadObjectBuffer(objInfo.ID, 0, out buffer, out lErr) && lErr == 0)
                    {
                        objInfo.IsExist = true;
                        objInfo.UpdateValueBuffer(buffer);
                    }
                    else
                    {
                        objInfo.IsExist = false;
                    }
                }

                if (objInfo.HasSubObjects)
                {
                    foreach (var subInfo in objInfo.SubObjects)
                    {
                        progress++;
                        // For object 0x10F3, reading stops at the first subobject with SubIndex
                        // above 5, leaving that subobject and the later ones unread.
                        if (objInfo.ID == 0x10F3 && subInfo.SubIndex > 5)
                        {
                            break;
                        }

                        if (subInfo.Access != EtherCATObjectAccessType.NOT_ACCESSIBLE && subInfo.Length > 0)
                        {
                            if (m_Comm.Command_ECAT_ReadObjectBuffer(subInfo.ID, subInfo.SubIndex, out buffer, out lErr) && lErr == 0)
                            {
                                subInfo.IsExist = true;
                                subInfo.UpdateValueBuffer(buffer);
                            }
                            else
                            {
                                subInfo.IsExist = false;
                            }
                        }

                        if (bgWorker != null)
                        {
                            if (bgWorker.WorkerReportsProgress)
                            {
                                // The percentage is progress*100/progressMax, capped at 100; with
                                // progressMax 5 and progress 3 it reports 60.
                                bgWorker.ReportProgress((progress * 100) / progressMax > 100 ? 100 : (progress * 100) / progressMax, "Loading EtherCAT Object's Value...");
                            }

                            if (bgWorker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                }

                if (bgWorker != null)
                {
                    if (bgWorker.WorkerReportsProgress)
                    {
                        bgWorker.ReportProgress((progress * 100) / progressMax > 100 ? 100 : (progress * 100) / progressMax, "Loading EtherCAT Object's Value...");
                    }

                    if (bgWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            //Remove Non-Value Objects or SubObjects
            for (int i = 0; i < ObjectsInfo.Count;)
            {
                // Removes only top-level objects, so unreadable subobjects stay in their parent's
                // list with IsExist false. The index advances only when nothing was removed,
                // because RemoveAt shifts the next item into slot i.
                if (!ObjectsInfo[i].IsExist)
                {
                    ObjectsInfo.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }

            // The flag is set before the event, so handlers see the values as loaded. The event is
            // raised on the thread running this job.
            ValueLoaded = true;
            if (ObjectValueLoaded != null)
            {
                ObjectValueLoaded(this, new System.EventArgs());
            }

            e.Result = true;
        }

        /// <summary>
        /// 오브젝트들을 주소 순서에 따라 정렬
        /// </summary>
        private void Sorting_EtherCATObjects()
        {
            // Sorts ascending by ID, relying on the sign of the difference.
            ObjectsInfo.Sort((obj1, obj2) => (obj1.ID - obj2.ID));
        }

        /// <summary>
        /// 주소에 해당하는 오브젝트 찾기
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public EtherCATObjectInfo FindEtherCATObject(ushort id)
        {
            // Returns the first object with this ID, or null.
            return ObjectsInfo.Find(obj => obj.ID == id);
        }

        /// <summary>
        /// 주소에 해당하는 서브오브젝트 찾기
        /// </summary>
        /// <param name="id"></param>
        /// <param name="subindex"></param>
        /// <returns></returns>
        public EtherCATObjectBase FindEtherCATObject(ushort id, byte subindex)
        {
            var parent = FindEtherCATObject(id);
            // Subindex 0 stands for the object itself. Otherwise the subobject is searched for in
            // the parent, and a missing parent gives null.
            return subindex == 0 ? (EtherCATObjectBase)parent : parent?.SubObjects.Find(obj => obj.SubIndex == subindex);
        }

        /// <summary>
        /// 오브젝트를 무조건 새로 고침
        /// </summary>
        public void ReloadObjectValue()
        {
            // Clears the flag before queuing, so the job reads the values again instead of
            // returning at once. No completion action is passed.
            ValueLoaded = false;
            DataLoadingManager.Instance.AddLoadingQueue(ObjectValueLoader, null);
        }

        /// <summary>
        /// 주소에 해당하는 오브젝트 정보를 불러옴
        /// </summary>
        /// <param name="id"></param>
        /// <param name="subindex"></param>
        /// <returns></returns>
        public EtherCATObjectBase LoadEtherCATObjectfromDevice(ushort id, byte subindex = 0)
        {
            // Reads one object straight from the device and returns a new instance; ObjectsInfo is
            // not touched. The result is null after a lost link, a failed description read, or a
            // failed or nonzero-error value read.
            if (!m_Comm.IsConnected)
            {
                return null;
            }

            ECATOBJ_DESC objDesc = default(ECATOBJ_DESC);
            if (m_Comm.Command_ECAT_ReadObjectDescription(id, subindex, out objDesc))
            {
                if (m_Comm.Command_ECAT_ReadObjectBuffer(id, subindex, out byte[] buffer, out ushort err) && err == 0)
                {
                    if (subindex == 0)
                    {
                        // Subindex 0 builds a top-level object from the description fields, while
                        // any other subindex builds a subobject directly from the description.
                        var dataNew = new EtherCATObjectInfo(id, 0);
                        dataNew.UpdateObjectInfo(objDesc.Name, objDesc.ObjType, objDesc.Length, objDesc.Access);
                        dataNew.IsExist = true;
                        dataNew.UpdateValueBuffer(buffer);

                        return dataNew;
                    }
                    else
                    {
                        var dataNew = new EtherCATSubObjectInfo(objDesc)
                        {
                            IsExist = true
                        };
                        dataNew.UpdateValueBuffer(buffer);
                        return dataNew;
                    }
                }

                return null;
            }

            return null;
        }
    }
}
