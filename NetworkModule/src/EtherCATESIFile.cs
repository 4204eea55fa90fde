/*
 * Reads the text of an ESI XML file and finds the Device whose Type matches a product code and
 * revision. From that device it builds either a list of object dictionary entries or a map of
 * diagnosis message texts. Both public entry points parse the string themselves and return empty
 * results when parsing fails or no device matches; otherwise they hand the device node to a
 * private loader. Object loading walks Profile/Dictionary/Objects and turns type names into
 * numeric codes and Flags into access bit masks. For objects with SubItem info it resolves the
 * named DataType into subobjects, expanding an "Elements" entry into one subobject per array
 * element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace NetworkModule
{
    /// <summary>
    /// Holds no state and has only static members; each public call reparses the whole XML string,
    /// so loading both the dictionary and the diagnosis texts parses the document twice.
    /// </summary>
    public class EtherCATESIFile
    {
        /// <summary>
        /// Returns an empty list, never null, when the text is not well-formed XML, when no Device
        /// matches both codes, or when the device has no loadable objects; objects with sub-items
        /// carry them in SubObjects.
        /// </summary>
        public static List<EtherCATObjectInfo> LoadObjectDictionary(string xmlstring, uint productcode, uint revisionno)
        {
            List<EtherCATObjectInfo> listObj = new List<EtherCATObjectInfo>();
            XmlDocument docESI = new XmlDocument();
            // Any exception from LoadXml is swallowed, so malformed XML gives the caller the same
            // empty result as an unknown device.
            try
            {
                docESI.LoadXml(xmlstring);
            }
            catch (Exception)
            {
                return listObj;
            }
            //ESI 데이터 베이스의 Device 노드를 찾아서 Object Dictionary를 구축함.
            XmlNode nodeDevice = _FindDevice(docESI, productcode, revisionno);
            if (nodeDevice != null)
            {
                //디바이스 노드를 읽어서 오브젝트 딕션어를 로딩함.
                listObj = _LoadObjects(nodeDevice);
            }
            return listObj;
        }
        /// <summary>
        /// Returns the first Device in document order whose Type element has both ProductCode and
        /// RevisionNo attributes equal to the requested values, or null if none does.
        /// </summary>
        static XmlNode _FindDevice(XmlDocument doc, uint productcode, uint revisionno)
        {
            foreach (XmlNode nodeDevice in doc.SelectNodes("/EtherCATInfo/Descriptions/Devices/Device"))
            {
                XmlNode nodeType = nodeDevice.SelectSingleNode("Type");
                if (nodeType != null)
                {
                    XmlAttribute attPC = nodeType.Attributes["ProductCode"];
                    XmlAttribute attRev = nodeType.Attributes["RevisionNo"];
                    if (attPC != null && attRev != null)
                    {
                        uint pc = 0, rn = 0;
                        // The first two characters are dropped unchecked before hex parsing
                        // because HexNumber accepts no prefix; for example "#x00001234" parses as
                        // 0x1234, and a value that fails to parse leaves pc or rn at 0.
                        if (attPC.Value.Length >= 2)
                            uint.TryParse(attPC.Value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out pc);
                        if (attRev.Value.Length >= 2)
                            uint.TryParse(attRev.Value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out rn);
                        // Both codes must match, so a device with the right product code but
                        // another revision is passed over.
                        if (productcode == pc && revisionno == rn)
                            return nodeDevice;
                    }
                }
            }
            return null;
        }
        //디바이스 XML 노드를 인자로 받아서 오브젝트 딕션어리 정보를 로딩함.
        static List<EtherCATObjectInfo> _LoadObjects(XmlNode nodeDevice)
        {
            // Objects are kept in document order; an Object missing Index, Name, BitSize, Type or
            // Flags, or whose Index or BitSize does not parse, is skipped without any error.
            List<EtherCATObjectInfo> listObj = new List<EtherCATObjectInfo>();
            XmlNode nodeObjIndex, nodeObjName, nodeObjType, nodeObjBits;
            XmlNode nodeFlags;
            ushort ushObjIndex = 0;
            string sObjName;
            // These locals are reused across iterations, but each is reassigned for the current
            // object before it is read.
            ushort ushObjType = 0, ushObjBitSize = 0, ushObjFlags = 0;
            //딕션어리에 있는 Object 정보를 읽음.
            foreach (XmlNode nodeObj in nodeDevice.SelectNodes("Profile/Dictionary/Objects/Object"))
            {
                EtherCATObjectInfo objInfo = null;
                nodeObjIndex = nodeObj.SelectSingleNode("Index");
                // Index is hex after a two-character prefix, while BitSize below is parsed as
                // plain decimal.
                if (nodeObjIndex != null && nodeObjIndex.InnerText.Length >= 2 && ushort.TryParse(nodeObjIndex.InnerText.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out ushObjIndex))
                {
                    nodeObjName = nodeObj.SelectSingleNode("Name");
                    if (nodeObjName != null)
                    {
                        sObjName = nodeObjName.InnerText;
                        nodeObjBits = nodeObj.SelectSingleNode("BitSize");
                        if (nodeObjBits != null && ushort.TryParse(nodeObjBits.InnerText, out ushObjBitSize))
                        {
                            nodeObjType = nodeObj.SelectSingleNode("Type");
                            if (nodeObjType != null)
                            {
                                // The type name becomes a numeric code here, and UpdateObjectInfo
                                // later combines that code with the bit size to pick the internal
                                // data type.
                                ushObjType = EtherCATObjectBase.ConvertType(nodeObjType.InnerText);
                                nodeFlags = nodeObj.SelectSingleNode("Flags");
                                if (nodeFlags != null)
                                {
                                    ushObjFlags = _LoadFlags(nodeFlags);
                                    //Subindex의 정보가 있는지 확인을 함.
                                    XmlNodeList subItemList = nodeObj.SelectNodes("Info/SubItem");
                                    // An object without Info/SubItem becomes a single entry at
                                    // subindex 0 that carries the object's own name, type, bit
                                    // size and flags.
                                    if (subItemList == null || subItemList.Count <= 0)//서브인덱스가 없으면
                                    {
                                        //객체 정보만 로딩함.
                                        objInfo = new EtherCATObjectInfo(ushObjIndex, 0);
                                        objInfo.UpdateObjectInfo(sObjName, ushObjType, ushObjBitSize, ushObjFlags);
                                    }
                                    else // 서브인덱스를 가지는 객체이면
                                    {
                                        //객체와 서브인덱스 정보를 로딩함.
                                        objInfo = _LoadSubIndex(nodeDevice, nodeObjType.InnerText, ushObjIndex, sObjName, ushObjBitSize, ushObjFlags);
                                        // Null means the DataType could not be resolved, it had
                                        // fewer than two SubItems, or its first SubItem was
                                        // incomplete; the whole object is then left out of the
                                        // list.
                                        if (objInfo == null)
                                            continue;
                                    }
                                    //리스트에 추가함.
                                    listObj.Add(objInfo);
                                }
                            }
                        }
                    }
                }
            }
            return listObj;
        }
        /// <summary>
        /// SubIndex가 있는 Object를 로딩함.
        /// 각 서브인덱스는 iObj.SubObjects 에 저장됨.
        /// 서브인덱스가 0 인 항목은 명시되어 있지 않은 경우 입력하지 않음.
        /// object만 정보가 필요한 경우 이 함수대신 _LoadObjects()를 쓰면 됨.
        /// </summary>
        /// <param name="nodeDevice"></param>
        /// <param name="index">객체 인덱스</param>
        /// <param name="name">객체 이름</param>
        /// <param name="length">객체 배열의 크기가 아닌 서브인덱스들 전체의 길이</param>
        /// <param name="access">객체 전체에 대한 액세스 정보</param>
        /// <returns>서브인덱스 리스트를 sub에 첨부한 EtherCATObjectInfo</returns>
        static EtherCATObjectInfo _LoadSubIndex(XmlNode nodeDevice, string typeParent, ushort index, string name, ushort length, ushort access)
        {
            // The DataType's first SubItem describes subindex 0, and its type, bit size and flags
            // replace the length and access passed in to become the parent's info. Later SubItems
            // become subobjects in order until one is incomplete or fails to parse; loading then
            // stops, but the subobjects read so far are kept.
            EtherCATObjectInfo iObj = null;
            XmlNode nodeSubIndex, nodeSubName, nodeSubType, nodeSubBits, nodeSubAccess;
            // Tracks the last subindex assigned and ends up as MaxSubIndex; array elements are
            // numbered by incrementing it, so they continue after any explicit SubIdx read before
            // them.
            byte subindex = 0;
            ushort u16DataType = 0;
            //객체의 데이터 타입 정보를 가지는 DataType 노드를 읽음.
            //nodeType는 객체의 타입 정보를 가지는 노드임: 실제 타입을 찾으려면 _FindDataTypeNode()를 호출해야 함.
            XmlNode nodeObj = _FindDataTypeNode(nodeDevice, typeParent);
            if (nodeObj != null)
            {
                //서브인덱스 정보를 포함하는 SubItem 노드 리스트를 읽음.
                XmlNodeList subItemList = nodeObj.SelectNodes("SubItem");
                // At least two SubItems are needed, one for subindex 0 and one or more entries;
                // with only one, this returns null and the caller drops the object.
                if (subItemList != null && subItemList.Count > 1)
                {
                    nodeSubType = subItemList[0].SelectSingleNode("Type");
                    if (nodeSubType == null) return null;
                    u16DataType = EtherCATObjectBase.ConvertType(nodeSubType.InnerText);
                    nodeSubBits = subItemList[0].SelectSingleNode("BitSize");
                    if (nodeSubBits == null) return null;
                    if (!ushort.TryParse(nodeSubBits.InnerText, out length)) return null;
                    nodeSubAccess = subItemList[0].SelectSingleNode("Flags");
                    if (nodeSubAccess == null) return null;
                    access = _LoadFlags(nodeSubAccess);

                    iObj = new EtherCATObjectInfo(index, 0);
                    iObj.UpdateObjectInfo(name, u16DataType, length, access);
                    // 1번 인덱스부터 로딩
                    for (int i = 1; i < subItemList.Count; i++)
                    {
                        XmlNode nodeSubItem = subItemList[i];
                        nodeSubIndex = nodeSubItem.SelectSingleNode("SubIdx");
                        nodeSubName = nodeSubItem.SelectSingleNode("Name");
                        nodeSubType = nodeSubItem.SelectSingleNode("Type");
                        nodeSubBits = nodeSubItem.SelectSingleNode("BitSize");
                        nodeSubAccess = nodeSubItem.SelectSingleNode("Flags");
                        // A SubItem lacking Name, Type, BitSize or Flags ends the whole loop
                        // rather than skipping just that item.
                        if (nodeSubName == null || nodeSubType == null || nodeSubBits == null || nodeSubAccess == null)
                            break;

                        name = nodeSubName.InnerText;
                        if (!ushort.TryParse(nodeSubBits.InnerText, out length)) break;
                        access = _LoadFlags(nodeSubAccess);
                        u16DataType = EtherCATObjectBase.ConvertType(nodeSubType.InnerText);

                        // The Elements SubItem's Type names another DataType, whose BaseType and
                        // ArrayInfo/Elements give the element type and count, and its BitSize is
                        // the total for all elements. Example: BitSize 64 with 4 elements yields
                        // subindices 1 to 4 of 16 bits each when nothing came before.
                        if (name.Equals("Elements"))//서브 이름이 Elements 이면 배열을 의미함.
                        {
                            XmlNode subTypeNode = _FindDataTypeNode(nodeDevice, nodeSubType.InnerText);
                            if (subTypeNode != null)
                            {
                                XmlNode nodeArrayBase = subTypeNode.SelectSingleNode("BaseType");
                                XmlNode nodeArrayInfo = subTypeNode.SelectSingleNode("ArrayInfo/Elements");
                                int nArrayElements = 0;
                                if (nodeArrayBase == null || nodeArrayInfo == null) break;
                                u16DataType = EtherCATObjectBase.ConvertType(nodeArrayBase.InnerText);
                                if (!int.TryParse(nodeArrayInfo.InnerText, out nArrayElements)) break;
                                // A count of zero or less creates no subobjects, so the division
                                // below never runs with a zero divisor.
                                for (int j = 0; j < nArrayElements; j++)
                                {
                                    subindex++;
                                    EtherCATSubObjectInfo sub = new EtherCATSubObjectInfo(index, subindex);
                                    // Generated elements get names such as "SubIndex 001" and
                                    // share the access flags of the Elements SubItem.
                                    sub.UpdateObjectInfo(string.Format("SubIndex {0:D3}", subindex), u16DataType, (ushort)(length / nArrayElements), access);
                                    iObj.SubObjects.Add(sub);
                                }
                            }
                        }
                        else
                        {
                            // SubIdx is parsed as decimal, unlike the hex Index, and the parsed
                            // value, not the SubItem's position, becomes the subindex.
                            if (nodeSubIndex == null || !byte.TryParse(nodeSubIndex.InnerText, out subindex)) break;
                            EtherCATSubObjectInfo sub = new EtherCATSubObjectInfo(index, subindex);
                            sub.UpdateObjectInfo(name, u16DataType, length, access);
                            iObj.SubObjects.Add(sub);
                        }
                    }
                }
            }
            // This is the last subindex assigned, which is the highest only when SubItems appear
            // in ascending order.
            if (iObj != null)
                iObj.MaxSubIndex = subindex;    //Index 0 인 SDO를 따로 로딩하지 않는 경우가 있어서 SubItem 정보에서 얻은 값을 세팅합.
            return iObj;
        }
        /// <summary>
        /// Builds the access mask from a Flags node; a null node or missing children contribute 0.
        /// </summary>
        static ushort _LoadFlags(XmlNode nodeFlag)
        {
            ushort access = 0;
            if (nodeFlag != null)
            {
                XmlNode nodeAccess = nodeFlag.SelectSingleNode("Access");
                if (nodeAccess != null)
                {
                    string flag = nodeAccess.InnerText;
                    // Only "ro" and "rw" are recognized, compared case-insensitively; any other
                    // Access text adds no read or write bits.
                    if (flag.Equals("ro", StringComparison.CurrentCultureIgnoreCase))
                    {
                        access |= EtherCATObjectBase.ACCESS_READ;
                    }
                    else if (flag.Equals("rw", StringComparison.CurrentCultureIgnoreCase))
                    {
                        access |= EtherCATObjectBase.ACCESS_READ;
                        XmlAttribute writeRestrictions = nodeAccess.Attributes["WriteRestrictions"];
                        if (writeRestrictions != null)
                        {
                            // PreOP gives only ACCESS_WRITE_PREOP, SafeOP adds
                            // ACCESS_WRITE_SAFEOP, and any other value or no attribute gives all
                            // of ACCESS_WRITE. Example: rw with SafeOP yields 0x0007 | 0x0008 |
                            // 0x0010 = 0x001F.
                            if (writeRestrictions.Value.Equals("PreOP", StringComparison.CurrentCultureIgnoreCase))
                                access |= EtherCATObjectBase.ACCESS_WRITE_PREOP;
                            else if (writeRestrictions.Value.Equals("SafeOP", StringComparison.CurrentCultureIgnoreCase))
                                access |= EtherCATObjectBase.ACCESS_WRITE_PREOP | EtherCATObjectBase.ACCESS_WRITE_SAFEOP;
                            else
                                access |= EtherCATObjectBase.ACCESS_WRITE;
                        }
                        else
                            access |= EtherCATObjectBase.ACCESS_WRITE;
                    }
                }
                XmlNode nodeSaving = nodeFlag.SelectSingleNode("Backup");
                if (nodeSaving != null)
                {
                    // Only the exact text "1" sets the backup bit.
                    if (nodeSaving.InnerText.Equals("1", StringComparison.CurrentCultureIgnoreCase))
                        access |= EtherCATObjectBase.ACCESS_BACKUP;
                }
                XmlNode nodeMapping = nodeFlag.SelectSingleNode("PdoMapping");
                if (nodeMapping != null)
                {
                    string flag = nodeMapping.InnerText;
                    // A single "t" or "r" selects one mapping direction; any other text, including
                    // a combined value, sets neither bit.
                    if (flag.Equals("t", StringComparison.CurrentCultureIgnoreCase))
                        access |= EtherCATObjectBase.ACCESS_PDOMAPPING_TX;
                    else if (flag.Equals("r", StringComparison.CurrentCultureIgnoreCase))
                        access |= EtherCATObjectBase.ACCESS_PDOMAPPING_RX;
                }
            }
            return access;
        }
        /// <summary>
        /// Returns the first DataType whose Name equals the given text exactly and
        /// case-sensitively, or null; each call scans all DataType nodes again.
        /// </summary>
        static XmlNode _FindDataTypeNode(XmlNode nodeDevice, string type)
        {
            foreach (XmlNode nodeData in nodeDevice.SelectNodes("Profile/Dictionary/DataTypes/DataType"))
            {
                XmlNode typename = nodeData.SelectSingleNode("Name");
                if (typename != null && type.Equals(typename.InnerText))
                    return nodeData;
            }
            return null;
        }
        //Load diagnosis code from device in ESI file for specific product code and revision number
        public static Dictionary<ushort, string> LoadDiagnosisHistory(string xmlstring, uint productcode, uint revisionno)
        {
            // Keys are the hex TextId values after a two-character prefix; unparseable XML or an
            // unmatched device gives an empty dictionary.
            Dictionary<ushort, string> list = new Dictionary<ushort, string>();
            XmlDocument docESI = new XmlDocument();
            try
            {
                docESI.LoadXml(xmlstring);
            }
            catch (Exception)
            {
                return list;
            }
            //ESI 데이터 베이스의 Device 노드를 찾아서 Diag code를 로딩함.
            XmlNode nodeDevice = _FindDevice(docESI, productcode, revisionno);
            if (nodeDevice != null)
            {
                list = _LoadDiagnosisMessages(nodeDevice);
            }
            return list;
        }
        //load diagnosis code from xml node
        static Dictionary<ushort, string> _LoadDiagnosisMessages(XmlNode nodeDevice)
        {
            // A DiagMessage whose TextId is missing or does not parse, or that has no MessageText,
            // is skipped.
            Dictionary<ushort, string> list = new Dictionary<ushort, string>();
            XmlNode node_code, node_text;
            ushort code = 0;
            string msg;
            foreach (XmlNode node in nodeDevice.SelectNodes("Profile/DiagMessages/DiagMessage"))
            {
                node_code = node.SelectSingleNode("TextId");
                if (node_code != null && node_code.InnerText.Length >= 2 && ushort.TryParse(node_code.InnerText.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out code))
                {
                    node_text = node.SelectSingleNode("MessageText");
                    if (node_text != null)
                    {
                        msg = node_text.InnerText;
                        // A repeated TextId keeps the later text.
                        list[code] = msg;
                    }
                }
            }
            return list;
        }
    }
}
