/*
 * Picks the best-matching device model description from model_*.xml files under the executing
 * assembly's directory and exposes its parsed identity and feature lists. FindModelDesc loads each
 * file, scores the Identity element of every Model with ModelDescCompare.Compare, keeps the
 * highest positive score, and builds a ModelDescription from that node. The description keeps the
 * Function element and an optional network element so that later calls can query them with XPath
 * for feature checks, motion-test lists and firmware entries. Firmware checks wrap each
 * FirmwareUpdate/Firmware node in FirmwareDescrition and accept a file when an entry's type, code
 * and filename pattern all agree.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace USB_VCP
{
    /// <summary>
    /// Read-only view of one Model element. Every field is set once in the constructor from paths
    /// relative to that element.
    /// </summary>
    public class ModelDescription
    {
        /// <summary>
        /// Full path of the XML file the model came from, as returned by Directory.GetFiles in
        /// FindModelDesc.
        /// </summary>
        public readonly string FileName;

        /// <summary>
        /// Zero-based position of the Model element within its own file's /Models/Model list, not a
        /// count across files.
        /// </summary>
        public readonly uint ModelIndex;

        public readonly string ModelName;

        public readonly string BaseTypeName;
        /// <summary>
        /// Derived from BaseTypeName in the constructor. BaseTypeName keeps the raw text even when
        /// it maps to the default.
        /// </summary>
        public readonly DEVICE_TYPE BaseType;

        /// <summary>
        /// Parsed as hexadecimal. It is 0x0FA00000 when Identity/VendorID is absent, the same value
        /// ModelDescCompare.vendorid starts with.
        /// </summary>
        public readonly uint VendorID;

        /// <summary>
        /// Hex-parsed, and 0 when absent. Text that is present but not hex makes uint.Parse throw
        /// FormatException out of the constructor.
        /// </summary>
        public readonly uint ProductCode;

        public readonly string SWVersion;

        /// <summary>
        /// The model's Function element, or null if there is none. The Get* list methods query it
        /// directly.
        /// </summary>
        public readonly XmlNode Function;

        /// <summary>
        /// Node selected by the network name, which is used as an XPath relative to the Model
        /// element. It is null when no name is given or nothing matches.
        /// </summary>
        public readonly XmlNode NetworkFunction;

        /// <summary>
        /// Only Info/Name is required, and the other fields fall back to defaults. FindModelDesc
        /// calls this with comp.network as networkname and the winning node's index in its file.
        /// </summary>
        public ModelDescription(XmlNode nodeModel, string networkname, string filename, uint index)
        {
            FileName = filename;
            ModelIndex = index;

            XmlNode nodeModelName = nodeModel.SelectSingleNode("Info/Name");
            if (nodeModelName == null) throw new InvalidModelDescException(); ;
            ModelName = nodeModelName.InnerText;

            XmlNode nodeBaseType = nodeModel.SelectSingleNode("Info/BaseType");
            BaseTypeName = (nodeBaseType != null) ? nodeBaseType.InnerText : string.Empty;
            // Missing or unknown BaseType text falls back to Alleria_SERVO2. The comparison is exact
            // and case-sensitive.
            BaseType = DEVICE_TYPE.Alleria_SERVO2;
            if (BaseTypeName.Equals("Alleria-SERVO2-ABS")) BaseType = DEVICE_TYPE.Alleria_SERVO2_ABS;
            else if (BaseTypeName.Equals("Alleria-STEP2")) BaseType = DEVICE_TYPE.Alleria_STEP2;
            else if (BaseTypeName.Equals("Alleria-MOTIONLINK")) BaseType = DEVICE_TYPE.Alleria_MOTIONLINK;
            else if (BaseTypeName.Equals("Alleria-POS")) BaseType = DEVICE_TYPE.Alleria_POS;

            XmlNode nodeVendorID = nodeModel.SelectSingleNode("Identity/VendorID");
            // Example: the text "FA00001" parses to 0x0FA00001. A "0x" prefix is not accepted by
            // NumberStyles.HexNumber and makes Parse throw.
            VendorID = (nodeVendorID != null) ? uint.Parse(nodeVendorID.InnerText, NumberStyles.HexNumber) : 0x0FA00000;

            XmlNode nodeProductCode = nodeModel.SelectSingleNode("Identity/ProductCode");
            ProductCode = (nodeProductCode != null) ? uint.Parse(nodeProductCode.InnerText, NumberStyles.HexNumber) : 0;

            XmlNode nodeSWVersion = nodeModel.SelectSingleNode("Identity/SWVersion");
            SWVersion = (nodeSWVersion != null) ? nodeSWVersion.InnerText : string.Empty;

            Function = nodeModel.SelectSingleNode("Function");

            NetworkFunction = string.IsNullOrEmpty(networkname) ? null : nodeModel.SelectSingleNode(networkname);
        }

        /// <summary>
        /// The feature string is an XPath relative to Function. The method returns true when that
        /// XPath selects a node and false when Function is missing.
        /// </summary>
        public bool IsFeatureAvailable(string feature)
        {
            bool ret = false;
            if (Function != null)
            {
                ret = (Function.SelectSingleNode(feature) != null);
            }

            return ret;
        }

        /// <summary>
        /// Same test against NetworkFunction, so it returns false whenever no network name was
        /// given at construction.
        /// </summary>
        public bool IsNetworkFeatureAvailable(string feature)
        {
            bool ret = false;
            if (NetworkFunction != null)
            {
                ret = (NetworkFunction.SelectSingleNode(feature) != null);
            }

            return ret;
        }

        /// <summary>
        /// Each MotionTest/PositionStatus needs an Obj attribute, or InvalidModelDescException is
        /// thrown. Unit defaults to empty and Option to false. Option text other than true or false
        /// (any case) makes bool.Parse throw. Unlike the feature checks, this reads Function
        /// without a null check, so the model must have a Function element.
        /// </summary>
        public List<PositionStatus> GetPositionStatus()
        {
            List<PositionStatus> list = new List<PositionStatus>();
            var nodeList = Function.SelectNodes("MotionTest/PositionStatus");
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes == null) throw new InvalidModelDescException();

                    var attr = node.Attributes["Obj"]; 
                    if (attr == null) throw new InvalidModelDescException();
                    var Obj = attr.Value;

                    attr = node.Attributes["Unit"]; 
                    var Unit = (attr != null)?attr.Value:string.Empty;
                    attr = node.Attributes["Option"];
                    var option = (attr != null) ? bool.Parse(attr.Value) : false;

                    var Name = node.InnerText.ToString();
                    list.Add(new PositionStatus() { Name = Name, Obj = Obj, Unit = Unit, Option = option });
                }
            }
            return list;
        }

        /// <summary>
        /// No is required and is parsed as a decimal int. Visible defaults to true when the
        /// attribute is absent. Entries keep document order.
        /// </summary>
        public List<AxisStatus> GetAxisStatus()
        {
            List<AxisStatus> list = new List<AxisStatus>();
            var nodeList = Function.SelectNodes("MotionTest/AxisStatus");
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes == null) throw new InvalidModelDescException();

                    var attr = node.Attributes["No"];
                    if (attr == null) throw new InvalidModelDescException();
                    var No = int.Parse(attr.Value);

                    attr = node.Attributes["Visible"];
                    var visible = (attr != null)?bool.Parse(attr.Value) : true;

                    var Name = node.InnerText.ToString();
                    list.Add(new AxisStatus() { Name = Name, No = No, Visible = visible });
                }
            }
            return list;
        }

        /// <summary>
        /// Numbering carries on from the previous entry when No is missing. Example: No="5", then
        /// no attribute, then No="1" yields 5, 6, 1. A first entry without No gets 0.
        /// </summary>
        public List<UserIO> GetUserInput()
        {
            List<UserIO> list = new List<UserIO>();
            int index = 0;
            var nodeList = Function.SelectNodes("MotionTest/UserInput");
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes == null) throw new InvalidModelDescException();

                    var attr = node.Attributes["No"];
                    index = (attr != null) ? int.Parse(attr.Value) : index;

                    var Name = node.InnerText.ToString();
                    list.Add(new UserIO() { No = index, Name = Name });
                    index++;
                }
            }
            return list;
        }

        /// <summary>
        /// Same carry-forward numbering as GetUserInput, applied to MotionTest/UserOutput.
        /// </summary>
        public List<UserIO> GetUserOutput()
        {
            List<UserIO> list = new List<UserIO>();
            int index = 0;
            var nodeList = Function.SelectNodes("MotionTest/UserOutput");
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes == null) throw new InvalidModelDescException();

                    var attr = node.Attributes["No"];
                    index = (attr != null) ? int.Parse(attr.Value) : index;

                    var Name = node.InnerText.ToString();
                    list.Add(new UserIO() { No = index, Name = Name });
                    index++;
                }
            }
            return list;
        }

        /// <summary>
        /// Takes the explicit number from the method attribute instead of No and otherwise uses the
        /// same carry-forward rule.
        /// </summary>
        public List<HomingMethod> GetHomingMethod()
        {
            List<HomingMethod> list = new List<HomingMethod>();
            int index = 0;
            var nodeList = Function.SelectNodes("MotionTest/HomingMethod");
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes == null) throw new InvalidModelDescException();

                    var attr = node.Attributes["method"];
                    index = (attr != null) ? int.Parse(attr.Value) : index;

                    var Name = node.InnerText.ToString();
                    list.Add(new HomingMethod() { No = index, Name = Name });
                    index++;
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the trimmed text of each WatchList/Object and drops entries that are empty or
        /// only whitespace. No attributes are read.
        /// </summary>
        public List<string> GetMotionTestWatchList()
        {
            List<string> list = new List<string>();
            var nodeList = Function.SelectNodes("MotionTest/WatchList/Object");
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    var text = node.InnerText.Trim();
                    if (text.Length > 0)
                    {
                        list.Add(text);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Same carry-forward numbering as GetUserInput, applied to MotionTest/DriveEvent.
        /// </summary>
        public List<UserIO> GetMotionTestDriveEventList()
        {
            List<UserIO> list = new List<UserIO>();
            int index = 0;
            var nodeList = Function.SelectNodes("MotionTest/DriveEvent");
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes == null) throw new InvalidModelDescException();

                    var attr = node.Attributes["No"];
                    index = (attr != null) ? int.Parse(attr.Value) : index;

                    var Name = node.InnerText.ToString();
                    list.Add(new UserIO() { No = index, Name = Name });
                    index++;
                }
            }
            return list;
        }

        /// <summary>
        /// Builds new FirmwareDescrition objects on every call. A Firmware node without a name
        /// attribute throws from that constructor.
        /// </summary>
        public List<FirmwareDescrition> GetFirmwareDesc()
        {
            var listFirmware = new List<FirmwareDescrition>();
            var nodelist = Function.SelectNodes("FirmwareUpdate/Firmware");
            if (nodelist != null && nodelist.Count > 0)
            {
                foreach (XmlNode node in nodelist)
                {
                    var fw = new FirmwareDescrition(node);
                    listFirmware.Add(fw);
                }
            }
            return listFirmware;
        }

        /// <summary>
        /// Only the file-name part of the path is matched, so directory names cannot satisfy a
        /// Filename pattern. The method returns true at the first firmware entry whose Verify
        /// succeeds.
        /// </summary>
        public bool VerifyFirmwareDesc(string fwtype, string filepathname, uint code)
        {
            var filename = Path.GetFileName(filepathname);
            var listFirmware = GetFirmwareDesc();
            foreach (var fw in listFirmware)
            {
                if (fw.Verify(fwtype, filename, code))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     모델 기술 자원이 들어있는 XML 파일 중에서 최적의 Model 정보를 찾고 반환한다.
        /// </summary>
        /// <param name="comp">최적의 Model 정보를 찾기 위한 비교 대상</param>
        public static ModelDescription FindModelDesc(ModelDescCompare comp)
        {
            // Best candidate found so far. It stays null when nothing scores above zero.
            XmlNode nodeModel = null;
            uint nodeModelIndex =0;
            string modelfilename = string.Empty;
            // Starts at 0, so a candidate must score above zero, and each later one must beat the
            // current best strictly.
            float nodeModelScore = 0;

            // The search covers the assembly's directory and all of its subdirectories. It returns
            // null when no directory can be derived from the assembly location.
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (path == null) return null;
            foreach (string file in Directory.GetFiles(path, "model_*.xml", SearchOption.AllDirectories))
            {
                // A file that fails to parse as XML is skipped. Other exceptions, such as I/O
                // errors, propagate out of FindModelDesc.
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(file);
                    XmlNodeList nodes = xmlDoc.SelectNodes("/Models/Model");
                    if (nodes != null && nodes.Count > 0)
                    {
                        var lastIndex = (nodes.Count - 1);
                        // Models are visited from last to first, so on a tie within one file the
                        // later Model wins. Across files, the first file visited keeps a tied
                        // score.
                        for (int i = lastIndex; i >= 0; i--)
                        {
                            var node = nodes[i];
                            var identity = node.SelectSingleNode("Identity");
                            if (identity != null)
                            {
                                var score = comp.Compare(identity);
                                if (score > 0)
                                {
                                    if (nodeModelScore < score)
                                    {
                                        nodeModelScore = score;
                                        nodeModelIndex = (uint)i;
                                        modelfilename = file;
                                        nodeModel = node;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (XmlException) { }
            }

            // The description is built only from the winning node, so errors from the
            // ModelDescription constructor, such as a missing Info/Name, surface here.
            if (nodeModel == null) return null;
            else
                return new ModelDescription(nodeModel, comp.network, modelfilename, nodeModelIndex);
        }
    }

    /// <summary>
    /// Thrown when a required element or attribute is missing from a model description.
    /// </summary>
    public class InvalidModelDescException : Exception
    {
        public InvalidModelDescException()
        { }
        public InvalidModelDescException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// Wraps one FirmwareUpdate/Firmware node and keeps the node so that Verify can read its
    /// Filename children later.
    /// </summary>
    public class FirmwareDescrition
    {
        public string Type
        {
            get { return _type; }
        }
        private readonly string _type = string.Empty;
        /// <summary>
        /// Hex value of the Code element. It stays 0 when Code is absent or does not parse, so such
        /// entries accept only code 0.
        /// </summary>
        private readonly uint _code;
        private readonly XmlNode nodeFirmware;

        public FirmwareDescrition(XmlNode node)
        {
            nodeFirmware = node;

            if (node.Attributes == null) throw new InvalidModelDescException();
            var metaType = node.Attributes["name"];
            if (metaType == null) throw new InvalidModelDescException();
            _type = metaType.Value;

            var nodeCode = node.SelectSingleNode("Code");
            // TryParse uses NumberStyles.HexNumber, so the text "1A" gives 0x1A.
            if (nodeCode != null)
                uint.TryParse(nodeCode.InnerText, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out _code);
        }

        /// <summary>
        /// An empty type matches any entry, and the code must match exactly. Each Filename text is
        /// tried first as a case-insensitive substring of the file name, then as a regular
        /// expression. Example: Filename "fw_" accepts "FW_app.bin" by substring, and
        /// "^app.*\.bin$" accepts "app2.bin" by regex. The loop continues after a hit, so every
        /// Filename entry is evaluated.
        /// </summary>
        public bool Verify(string type, string filename, uint code)
        {
            bool inspectok = false;
            if (type.Length <= 0 || type == _type)
            {
                if (code == _code)
                {
                    var nodelist = nodeFirmware.SelectNodes("Filename");
                    if (nodelist != null && nodelist.Count>0)
                    {
                        foreach(XmlNode node in nodelist)
                        {
                            if (filename.IndexOf(node.InnerText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                            {
                                inspectok = true;
                            }
                            else
                            {
                                var regex = new Regex(node.InnerText);
                                if (regex.IsMatch(filename))
                                {
                                    inspectok = true;
                                }
                            }
                        }
                    }
                }
            }
            return inspectok;
        }
    }

    /// <summary>
    /// Match criteria compared against a Model's Identity element. Fields left at their defaults
    /// count as unspecified in Compare, except vendorid, whose default is not the uint.MaxValue
    /// wildcard.
    /// </summary>
    public class ModelDescCompare
    {
        public string network = string.Empty;
        public string devicename = string.Empty;
        /// <summary>
        /// Compare treats only uint.MaxValue as unspecified. With this default, the value is
        /// compared against VendorID whenever the Identity has one.
        /// </summary>
        public uint vendorid = 0x0FA00000;
        public uint productcode = uint.MaxValue;
        /// <summary>
        /// Version parts compared in order against SWVersion/ver1, ver2, and so on.
        /// </summary>
        public uint[] swver = new uint[0];
        public string hwver = string.Empty;

        /// <summary>
        /// Each field adds 1000 (5000 for a matching DeviceName) for a match, or 1000 when both
        /// sides are unspecified. It adds 1 when only one side specifies the field and -100000 on a
        /// mismatch. Example with all defaults against an empty Identity: network 1, device name
        /// 1000, vendor 1 (the default vendorid is not the wildcard), product 1000, software 1000,
        /// hardware 1000, for a total of 4002.
        /// </summary>
        public float Compare(XmlNode nodeIdentity)
        {
            /*
             * return 값은 0 이하의 값이면 모두 일치하지 않는 값이다.
             * 
             * 모두 있는 경우 관계된 값과 비교를 하여, 
             *      일치하면 1000을 더하고, 일치하지 않으면 10만을 빼는 방식을 채택한다.
             */
            float score = 0f;

            var nodeNetwork = nodeIdentity.SelectSingleNode("Network");
            var nodeDeviceName = nodeIdentity.SelectSingleNode("DeviceName");
            var nodeVendorID = nodeIdentity.SelectSingleNode("VendorID");
            var nodeProductCode = nodeIdentity.SelectSingleNode("ProductCode");
            var nodeSWVersion = nodeIdentity.SelectSingleNode("SWVersion");
            var nodeHWVersion = nodeIdentity.SelectSingleNode("HWVersion");
            {
                // Network 값은 있으면 무조건 일치해야 한다. 도한 없는 경우 상관없다.
                if (nodeNetwork == null || string.IsNullOrEmpty(nodeNetwork.InnerText)) score += 1;
                else score += (nodeNetwork.InnerText.Equals(this.network)) ? 1000 : -100000;

                // Device Name => 있으면 가장 중요한 정보다.
                if (string.IsNullOrEmpty(this.devicename))
                    score += (nodeDeviceName == null) ? 1000 : 1;
                else
                {
                    if (nodeDeviceName == null) score += 1; // ModelDesc에 설정되지 않았을 경우.
                    else
                        score += (nodeDeviceName.InnerText.Equals(this.devicename)) ? 5000 : -100000;
                }

                // VendorID => 값이 있으면 무조건 일치해야 한다. 도한 없는 경우 상관없다.
                if (this.vendorid == uint.MaxValue)
                    score += (nodeVendorID == null) ? 1000 : 1;
                else
                {
                    if (nodeVendorID == null) score += 1;
                    else
                    {
                        UInt32 vendorid = UInt32.MaxValue;
                        // A failed TryParse sets vendorid to 0, which matches only a comparer
                        // vendorid of 0.
                        UInt32.TryParse(nodeVendorID.InnerText, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out vendorid);
                        score += (vendorid == this.vendorid) ? 1000 : -100000;
                    }
                }

                // ProductCode => 값이 있으면 무조건 일치해야 한다. 도한 없는 경우 상관없다.
                if (score < 0) return score;
                {
                    // The network, device-name and vendor checks add at most 7000, so any single
                    // -100000 mismatch among them has already returned early above.
                    if (this.productcode == uint.MaxValue)
                        score += (nodeProductCode == null) ? 1000 : 1;
                    else
                    {
                        if (nodeProductCode == null) score += 1;
                        else
                        {
                            UInt32 productcode = UInt32.MaxValue;
                            // Same TryParse rule: an unparsable ProductCode becomes 0.
                            UInt32.TryParse(nodeProductCode.InnerText, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out productcode);
                            score += (productcode == this.productcode) ? 1000 : -100000;
                        }
                    }
                    // SWVersion => 1000/( 단말의 MinVer - XML의  MinVer + 1 )의 비율만큼 더한다.
                    //              XML에 명시된 Min Ver이 높다면 예전 버전이므로 100000을 빼준다.
                    if (score < 0) return score;
                    {
                        if (this.swver.Length == 0)
                            score += (nodeSWVersion == null) ? 1000 : 1;
                        else
                        {
                            if (nodeSWVersion == null) score += 1;
                            else
                            {
                                int modelVersion;
                                // Compares part by part. An equal part adds 1000 and moves on. A
                                // newer device part adds 1000/(difference+1) and stops. An older
                                // device part or a non-numeric tag subtracts 100000 and moves on.
                                // A missing tag adds 1. Example: swver {2,5} against ver1=2 and
                                // ver2=3 gives 1000, then 1000/3 ≈ 333.3, for 1333.3.
                                for (var i = 0; i < this.swver.Length; i++)
                                {
                                    var tag = nodeSWVersion.SelectSingleNode(string.Format("ver{0}", i + 1));
                                    if (tag != null)
                                    {
                                        if (false == int.TryParse(tag.InnerText, out modelVersion))
                                        {
                                            score += -100000;
                                            continue;
                                        }
                                        if (this.swver[i] < modelVersion)
                                        {
                                            score += -100000;
                                            continue;
                                        }
                                        if (this.swver[i] == modelVersion)
                                        {
                                            score += 1000;
                                            continue;
                                        }
                                        // The break means that once a higher device part decides
                                        // the result, later parts are not compared.
                                        score += 1000.0f / (this.swver[i] - modelVersion + 1);
                                        break;
                                    }
                                    else score++;
                                }
                            }
                        }
                    }

                    // HWVersion => 무조건 일치해야 한다.
                    if (this.hwver.Length > 0)
                    {
                        // Empty HWVersion text on the model side counts as unspecified. A present
                        // value is compared case-insensitively.
                        if (nodeHWVersion == null || nodeHWVersion.InnerText.Length <= 0) score += 1;
                        else
                            score += string.Equals(nodeHWVersion.InnerText, this.hwver, StringComparison.CurrentCultureIgnoreCase) ? 1000 : -100000;
                    }
                    else score += (nodeHWVersion == null) ? 1000 : 1;
                }
            }
            return score;
        }
    }
}
