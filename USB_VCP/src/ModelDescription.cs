/*
 * Loads model description XML files found beside the running assembly and picks the Model entry
 * whose Identity best fits a connected drive. It then answers questions about that model from its
 * Function and network nodes. FindModelDesc scans every model_*.xml, asks ModelDescCompare to
 * score each Identity element, and builds a ModelDescription from the highest positive score. The
 * instance keeps the chosen Model node's Function and network subtrees and reads them on demand:
 * feature checks, motion-test status and I/O lists, firmware file rules via FirmwareDescrition,
 * and motor parameter categories, whose items are parsed first and then looked up by id. Missing
 * required parts raise InvalidModelDescException, while motor parameter entries that fail to parse
 * are skipped with a debug message.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Diagnostics;

namespace USB_VCP
{
    /// <summary>
    /// One Model entry from a description file. All identity fields are fixed at construction, and
    /// the list getters re-read the XML on every call, so each call returns fresh objects.
    /// </summary>
    public class ModelDescription {
        // Model Description class
        public readonly string FileName;      // model description file name
        /// <summary>
        /// Position of the Model element within /Models/Model of FileName, counted from zero.
        /// </summary>
        public readonly uint ModelIndex;      // model index in desc file
        public readonly string ModelName;     // model name field
        public readonly string BaseTypeName;  // base type name
        /// <summary>
        /// Falls back to the servo type whenever Info/BaseType is absent or is not one of the
        /// exact, case-sensitive names matched in the constructor.
        /// </summary>
        public readonly DEVICE_TYPE BaseType; // translated base type
        public readonly uint VendorID;        // vendor id
        public readonly uint ProductCode;     // product code
        public readonly string SWVersion;     // vendor defined field
        /// <summary>
        /// Null when the Model has no Function element. IsFeatureAvailable and
        /// GetMotorParameterCategory allow that, but the MotionTest and firmware getters use it
        /// without a check, so they need a Function element.
        /// </summary>
        public readonly XmlNode Function;     // function node

        /// <summary>
        /// Child of the Model element named after the network, or null if no network was given or
        /// the Model has no such child.
        /// </summary>
        public readonly XmlNode NetworkFunction;     // network function node

        // nodeModel is a Model node in the XML doc
        public ModelDescription (XmlNode nodeModel, string networkname, string filename, uint index) {
            FileName = filename;
            ModelIndex = index;

            // Info/Name is the only required element; without it the entry is rejected with
            // InvalidModelDescException.
            XmlNode node = nodeModel.SelectSingleNode("Info/Name");
            if (node == null) throw new InvalidModelDescException();
            ModelName = node.InnerText;
            node = nodeModel.SelectSingleNode("Info/BaseType");
            BaseTypeName = (node!=null) ? node.InnerText : string.Empty;
            BaseType = DEVICE_TYPE.Alleria_SERVO2;
            if (BaseTypeName.Equals("Alleria-SERVO2-ABS")) BaseType = DEVICE_TYPE.Alleria_SERVO2_ABS;
            else if (BaseTypeName.Equals("Alleria-STEP2")) BaseType = DEVICE_TYPE.Alleria_STEP2;
            else if (BaseTypeName.Equals("Alleria-MOTIONLINK")) BaseType = DEVICE_TYPE.Alleria_MOTIONLINK;
            else if (BaseTypeName.Equals("Alleria-POS")) BaseType = DEVICE_TYPE.Alleria_POS;

            node = nodeModel.SelectSingleNode("Identity/VendorID");
            // Identity values are read as bare hexadecimal digits, since NumberStyles.HexNumber
            // does not accept a 0x prefix. Text that is not hex, or does not fit in 32 bits, makes
            // uint.Parse throw. A missing VendorID uses the same default as
            // ModelDescCompare.vendorid, and a missing ProductCode becomes 0.
            VendorID = (node != null) ? (uint)uint.Parse(node.InnerText , System.Globalization.NumberStyles.HexNumber) : 0x0FA00000;
            node = nodeModel.SelectSingleNode("Identity/ProductCode");
            ProductCode = (node != null) ? (uint)uint.Parse(node.InnerText , System.Globalization.NumberStyles.HexNumber) : 0;
            node = nodeModel.SelectSingleNode("Identity/SWVersion");
            SWVersion = (node != null) ? node.InnerText : string.Empty;

            Function = nodeModel.SelectSingleNode("Function");
            // The network name is used as an XPath relative to the Model node, so it must be a
            // valid element name. An empty name leaves NetworkFunction null, and every network
            // feature then reports false.
            NetworkFunction = (string.IsNullOrEmpty(networkname)) ? null : nodeModel.SelectSingleNode(networkname);
        }

        // check the function node of the model description whether the specific feature is available.
        // if the feature exists in the Function node then return true.
        public bool IsFeatureAvailable(string feature) {
            bool f = false;
            if (Function != null) {
                // The feature string is an XPath relative to Function, so a nested path such as
                // "MotionTest/HomingMethod" also works. Only presence counts; the element's
                // content is ignored.
                XmlNode node = Function.SelectSingleNode(feature);
                f = (node != null);
            }
            return f;
        }

        /// <summary>
        /// Same presence test as IsFeatureAvailable, but run against the network-specific node.
        /// </summary>
        public bool IsNetworkFeatureAvailable(string feature) {
            bool f = false;
            if (NetworkFunction != null) {
                XmlNode node = NetworkFunction.SelectSingleNode(feature);
                f = (node != null);
            }
            return f;
        }

        /// <summary>
        /// Builds one PositionStatus per MotionTest/PositionStatus element, in document order. The
        /// element text is the display name, Obj is required, Unit defaults to empty and Option to
        /// false. Option must be "true" or "false" (any case), or bool.Parse throws.
        /// </summary>
        public List<PositionStatus> GetPositionStatus() {
            List<PositionStatus> list = new List<PositionStatus>();
            string o, u, t;
            bool p;
            XmlAttribute attr;

            XmlNodeList nodelist = Function.SelectNodes("MotionTest/PositionStatus");
            if (nodelist != null && nodelist.Count > 0) {
                foreach (XmlNode node in nodelist) {
                    if (node.Attributes == null) throw new InvalidModelDescException();
                    attr = node.Attributes["Obj"];
                    if (attr == null) throw new InvalidModelDescException();
                    u = attr.Value;
                    attr = node.Attributes["Unit"];
                    t = (attr != null) ? attr.Value : string.Empty;
                    attr = node.Attributes["Option"];
                    p = (attr != null) ? bool.Parse(attr.Value) : false;
                    o = node.InnerText;
                    list.Add(new PositionStatus() { Name = o , Obj = u , Unit = t , Option = p });
                }
            }
            return list;
        }

        /// <summary>
        /// Each MotionTest/AxisStatus needs an integer No attribute. Visible defaults to true when
        /// absent, unlike Option in GetPositionStatus.
        /// </summary>
        public List<AxisStatus> GetAxisStatus() {
            // return AxisStatus list

            List<AxisStatus> list = new List<AxisStatus>();
            string n;
            int no;
            bool p;
            XmlAttribute attr;

            XmlNodeList nodelist = Function.SelectNodes("MotionTest/AxisStatus");
            if (nodelist != null && nodelist.Count > 0) {
                foreach (XmlNode node in nodelist) {
                    if (node.Attributes == null) throw new InvalidModelDescException();
                    attr = node.Attributes["No"];
                    if (attr == null) throw new InvalidModelDescException();
                    no = int.Parse(attr.Value);
                    attr = node.Attributes["Visible"];
                    p = (attr != null) ? bool.Parse(attr.Value) : true;
                    n = node.InnerText;
                    list.Add(new AxisStatus { Name = n, No = no, Visible = p });
                }
            }
            return list;
        }

        /// <summary>
        /// Numbers follow the No attribute when it is present and otherwise continue from the
        /// previous entry plus one, starting at 0. Example: elements with No="4", none, none give
        /// 4, 5, 6; a later No="0" restarts the count.
        /// </summary>
        public List<UserIO> GetUserInput() {
            List<UserIO> list = new List<UserIO>();
            int no = 0;
            string n;
            XmlAttribute attr;

            XmlNodeList nodelist = Function.SelectNodes("MotionTest/UserInput");
            if (nodelist != null && nodelist.Count > 0) {
                foreach (XmlNode node in nodelist) {
                    if (node.Attributes == null) throw new InvalidModelDescException();
                    attr = node.Attributes["No"];
                    no = (attr != null) ? int.Parse(attr.Value) : no;
                    n = node.InnerText;
                    list.Add(new UserIO() { No = no, Name = n });
                    ++no;
                }
            }
            return list;
        }

        /// <summary>
        /// Same numbering rule as GetUserInput, applied to MotionTest/UserOutput.
        /// </summary>
        public List<UserIO> GetUserOutput() {
            List<UserIO> list = new List<UserIO>();
            int no = 0;
            string n;
            XmlAttribute attr;

            XmlNodeList nodelist = Function.SelectNodes("MotionTest/UserOutput");
            if (nodelist != null && nodelist.Count > 0) {
                foreach (XmlNode node in nodelist) {
                    if (node.Attributes == null) throw new InvalidModelDescException();
                    attr = node.Attributes["No"];
                    no = (attr != null) ? int.Parse(attr.Value) : no;
                    n = node.InnerText;
                    list.Add(new UserIO() { No = no, Name = n });
                    ++no;
                }
            }
            return list;
        }

        /// <summary>
        /// Numbered like the user I/O lists, but the explicit number comes from the lowercase
        /// method attribute.
        /// </summary>
        public List<HomingMethod> GetHomingMethod() {
            List<HomingMethod> list = new List<HomingMethod>();
            int no = 0;
            string n;
            XmlAttribute attr;

            XmlNodeList nodelist = Function.SelectNodes("MotionTest/HomingMethod");
            if (nodelist != null && nodelist.Count > 0) {
                foreach (XmlNode node in nodelist) {
                    if (node.Attributes == null) throw new InvalidModelDescException();
                    attr = node.Attributes["method"];
                    no = (attr != null) ? int.Parse(attr.Value) : no;
                    n = node.InnerText;
                    list.Add(new HomingMethod() { No = no, Name = n });
                    ++no;
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the trimmed text of each WatchList Object and drops empty or whitespace-only
        /// entries; no attributes are read.
        /// </summary>
        public List<string> GetMotionTestWatchList() {
            List<string> list = new List<string>();

            string w;
            XmlNodeList nodelist = Function.SelectNodes("MotionTest/WatchList/Object");
            if (nodelist != null && nodelist.Count > 0) {
                foreach (XmlNode node in nodelist) {
                    w = node.InnerText.Trim();
                    if (w.Length > 0) list.Add(w);
                }
            }
            return list;
        }

        /// <summary>
        /// Drive events reuse UserIO and the same No numbering rule as the user inputs.
        /// </summary>
        public List<UserIO> GetMotionTestDriveEventList() {
            List<UserIO> list = new List<UserIO>();
            int no = 0;
            string n;
            XmlAttribute attr;

            XmlNodeList nodelist = Function.SelectNodes("MotionTest/DriveEvent");
            if (nodelist != null && nodelist.Count > 0) {
                foreach (XmlNode node in nodelist) {
                    if (node.Attributes == null) throw new InvalidModelDescException();
                    attr = node.Attributes["No"];
                    no = (attr != null) ? int.Parse(attr.Value) : no;
                    n = node.InnerText;
                    list.Add(new UserIO() { No = no, Name = n });
                    ++no;
                }
            }
            return list;
        }

        /// <summary>
        /// Each Firmware element becomes a FirmwareDescrition. One without a name attribute aborts
        /// the whole list with InvalidModelDescException.
        /// </summary>
        public List<FirmwareDescrition> GetFirmwareDesc() {
            List<FirmwareDescrition> list = new List<FirmwareDescrition>();
            XmlNodeList nodelist = Function.SelectNodes("FirmwareUpdate/Firmware");
            if (nodelist != null && nodelist.Count > 0) {
                foreach (XmlNode node in nodelist) list.Add(new FirmwareDescrition(node));
            }
            return list;
        }

        /// <summary>
        /// Only the file name part of the path is matched, so the folder never affects the result.
        /// The descriptions are re-parsed on each call, and the first one that accepts the type,
        /// name and code ends the search.
        /// </summary>
        public bool VerifyFirmwareDesc(string fwtype, string filepathname, uint code) {
            string filename = Path.GetFileName(filepathname);
            foreach (FirmwareDescrition fwdesc in GetFirmwareDesc()) {
                if (fwdesc.Verify(fwtype, filename, code)) return true;
            }
            return false;
        }

        /// <summary>
        /// Scores every Model in every description file and returns the best one, or null when none
        /// scores above zero.
        /// </summary>
        public static ModelDescription FindModelDesc(ModelDescCompare comp) {
            XmlNode node = null;
            uint modelindex = 0;
            string filename = string.Empty;
            float bestscore = 0f;

            string exe_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // GetDirectoryName yields null for a root path; there is then nothing to search and
            // the result is null.
            if (exe_path == null) return null;

            // Subfolders are searched too, and the file order from Directory.GetFiles decides
            // which of two equally scored models is kept.
            string[] files = Directory.GetFiles(exe_path, "model_*.xml", System.IO.SearchOption.AllDirectories);
            Debug.WriteLine("Compare: ");
            Debug.WriteLine("\t Network: " + comp.network);
            Debug.WriteLineIf(!string.IsNullOrEmpty(comp.devicename), "\t Device Name: " + comp.devicename);
            // ~0u in productcode marks the product code as unknown, so it is not logged.
            Debug.WriteLineIf(comp.productcode != ~0u, string.Format("\t Product Code: 0x{0:X8}", comp.productcode));
            Debug.WriteLineIf(comp.swver.Length > 0, "\t S/W Ver: " + string.Join(".", comp.swver));
            Debug.WriteLineIf(comp.hwver.Length > 0, "\t H/W Ver: " + comp.hwver);

            foreach (string f in files) {
                Debug.WriteLine("DESC FILE: " + Path.GetFileName(f));

                try {
                    XmlDocument xml = new XmlDocument();
                    xml.Load(f);

                    XmlNodeList nodelist = xml.SelectNodes("/Models/Model");
                    if (nodelist != null && nodelist.Count > 0)  {
                        // Models are scored from last to first. A later candidate must score
                        // strictly higher to replace the best, so a tie inside one file keeps the
                        // higher-indexed model, and a tie across files keeps the one from the file
                        // read first.
                        for (int i = nodelist.Count - 1; i >= 0; --i) {
                            XmlNode nodetemp = nodelist[i];
                            XmlNode ident = nodetemp.SelectSingleNode("Identity");

                            if (ident != null) {
                                float score = comp.Compare(ident);
                                Debug.WriteLine("\t Model{0}: {1}", i, score);
                                if (score > 0) {
                                    if (bestscore < score) {
                                        bestscore = score;
                                        modelindex = (uint)i;
                                        filename = f;
                                        node = nodetemp;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (XmlException ex) {
                    // Only XML parse errors are skipped here; other exceptions, such as file
                    // access errors, propagate out of FindModelDesc.
                    Debug.WriteLine("FindModelDesc exception: {0} {1}", f, ex.Message.Trim() );
                }
            }

            // The winning node still belongs to its loaded XmlDocument, so later getters read that
            // document without reloading the file.
            return (node == null) ? null : new ModelDescription(node, comp.network, filename, modelindex);
        }

        /// <summary>
        /// Parses MotorDB/MotorParameter in two passes. First, all Items/Item entries become
        /// MotorParameterItem objects; then each Category/Item lists item ids that are looked up in
        /// that set. A category with an empty or duplicate id, or with an unresolved item
        /// reference, is dropped and logged, and the rest are returned in document order. A missing
        /// MotorDB or Category gives an empty list.
        /// </summary>
        public List<MotorParameterCategory> GetMotorParameterCategory()
        {
            var nodeMotorDB = Function?.SelectSingleNode("MotorDB");

            var nodeParameter = nodeMotorDB?.SelectSingleNode("MotorParameter");

            var nodeParameterItemList = nodeParameter?.SelectSingleNode("Items")?.SelectNodes("Item");
            var parameterItems = GetMotorParameterItems(nodeParameterItemList);

            //GetMotorParameterCategory Items
            var motorParameterCategorys = new List<MotorParameterCategory>();
            motorParameterCategorys.Clear();

            //<Category>의 Item 노드들
            var nodeCategoryItemList = nodeParameter?.SelectSingleNode("Category")?.SelectNodes("Item");
            if (nodeCategoryItemList != null)
            {
                foreach (XmlNode nodeCategoryItem in nodeCategoryItemList)
                {
                    MotorParameterCategory resultParameterCategory = null;
                    List<MotorParameterItem> categoryItems = null;

                    //1.  Get ID Attribute
                    string attrId;
                    var isParsingError = false;
                    // This GetAttribute overload returns true in every case and yields the empty
                    // default when id is missing or blank, so the whitespace check below is what
                    // rejects such categories.
                    if (GetAttribute(nodeCategoryItem, "id", string.Empty, out attrId))
                    {
                        if (string.IsNullOrWhiteSpace(attrId))
                        {
                            isParsingError = true;
                            Debug.WriteLine("'Motor Parameter Category ID' is NULL or an empty string.");
                        }
                        else
                        {
                            // Ids are compared case-sensitively against categories already
                            // accepted, so the first accepted occurrence wins, and a rejected
                            // category's id does not block a later one.
                            if (motorParameterCategorys.Any(x => x.ID.Equals(attrId)))
                            {
                                isParsingError = true;
                                Debug.WriteLine("Motor parameter category ID(" + attrId + ") is duplicated.");

                            }
                        }
                    }
                    else
                    {
                        isParsingError = true;
                        Debug.WriteLine("Motor parameter category ID was not found.");
                    }

                    //Parsing error 발생 시 다음 인덱스 파라미터로 이동
                    if (isParsingError) continue;

                    //2.  Get Name
                    var nodeName = nodeCategoryItem.SelectSingleNode("Name");
                    TextAttribute nameAttr;
                    GetTextAttribute(nodeName, out nameAttr);

                    //3. Get Description
                    var nodeDescription = nodeCategoryItem.SelectSingleNode("Description");
                    TextAttribute descriptionAttr;
                    GetTextAttribute(nodeDescription, out descriptionAttr);

                    // 4. Get Items
                    var nodeItems = nodeCategoryItem.SelectSingleNode("List");
                    List<string> itemIds;
                    // A missing List element yields an empty id list, not a failure, so such a
                    // category is created with no items.
                    if (GetInnerText(nodeItems, out itemIds))
                    {
                        categoryItems = new List<MotorParameterItem>();
                        categoryItems.Clear();

                        //5.   Get Parameter object

                        foreach (var paramItemId in itemIds)
                        {
                            // The found object is shared, not copied: an item listed in two
                            // categories is the same instance, so a Value set through one category
                            // shows in the other. If parameter ids repeat, the first parsed item
                            // is the one returned.
                            var motorParameterItem = parameterItems?.FirstOrDefault(x => x.ID.Equals(paramItemId));

                            if (motorParameterItem != null)
                                categoryItems?.Add(motorParameterItem);
                            else
                            {
                                // The loop keeps going after a miss so that every unknown id is
                                // logged, but the category is already marked as failed and will
                                // not be added.
                                categoryItems = null;
                                isParsingError = true;
                                Debug.WriteLine("Motor parameter category item" + paramItemId + " was not found.");
                            }
                        }

                    }
                    else
                    {
                        isParsingError = true;
                        Debug.WriteLine("Motor parameter category items was not found.");
                    }


                    //6. Create MotorParameterCategory
                    if (!isParsingError)
                    {
                        resultParameterCategory = new MotorParameterCategory(attrId, nameAttr, descriptionAttr, categoryItems);
                    }
                    else
                    {
                        Debug.WriteLine("Failed to parse MotorDB item.(" + nodeCategoryItem.OuterXml + ")");
                    }

                    if (resultParameterCategory != null)
                    {
                        motorParameterCategorys.Add(resultParameterCategory);
                    }
                }
            }

            return motorParameterCategorys;
        }

        /// <summary>
        /// Turns each MotorParameter Item into a MotorParameterItem. Address, offset and size must
        /// be integers and the Value metadata must parse; otherwise the item is logged and left out
        /// while the rest continue. An element without attributes aborts all parsing with
        /// InvalidModelDescException.
        /// </summary>
        private List<MotorParameterItem> GetMotorParameterItems(XmlNodeList nodeList)
        {
            var motorParameterList = new List<MotorParameterItem>();
            motorParameterList.Clear();

            if (nodeList != null)
            {
                foreach (XmlNode node in nodeList)
                {
                    var motorParameter = new MotorParameterItem();
                    if (node.Attributes == null) throw new InvalidModelDescException();

                    //1. Get Child Compoenent
                    //1.1 Get ID
                    string id;
                    // A missing or blank id becomes an empty string and is not checked here.
                    // Category lists never produce an empty id after splitting, so such an item
                    // can never be placed in a category.
                    GetAttribute(node, "id", string.Empty, out id);

                    //1.2 Get Address
                    int Address;
                    // Each check only nulls the pending item, so all three attributes and the
                    // metadata are still read and every failure is logged.
                    if (!GetAttributeInt(node, "address", out Address))
                    {
                        motorParameter = null;
                        Debug.WriteLine("MotorDB address attribute parsing error.");
                    }

                    //1.3 Get Offset
                    int offset;
                    if (!GetAttributeInt(node, "offset", out offset))
                    {
                        motorParameter = null;
                        Debug.WriteLine("MotorDB address attribute parsing error.");
                    }

                    //1.4 Get size
                    int size;
                    if (!GetAttributeInt(node, "size", out size))
                    {
                        motorParameter = null;
                        Debug.WriteLine("MotorDB address attribute parsing error.");
                    }

                    //1.5 Get Name
                    var nodeName = node.SelectSingleNode("Name");
                    TextAttribute name;
                    GetTextAttribute(nodeName, out name);

                    //1.6 Get Unit
                    var nodeUnit = node.SelectSingleNode("Unit");
                    TextAttribute unit;
                    GetTextAttribute(nodeUnit, out unit);

                    //1.7 Get Description
                    var nodeDescription = node.SelectSingleNode("Description");
                    TextAttribute description;
                    GetTextAttribute(nodeDescription, out description);

                    //1.8 Get ValueMetadata
                    var nodeValueMeta = node.SelectSingleNode("Value");
                    ValueMetadata valueMetaData;
                    if (!GetValueMetadata(nodeValueMeta, out valueMetaData))
                    {
                        motorParameter = null;
                        Debug.WriteLine("MotorDB value meatadata parsing error.");
                    }

                    //2. Create MotorParameter
                    if (motorParameter != null)
                    {
                        motorParameter.ID = id;
                        motorParameter.Address = Address;
                        motorParameter.Offset = offset;
                        motorParameter.Size = size;
                        motorParameter.Name = name;
                        motorParameter.Unit = unit;
                        motorParameter.Description = description;
                        motorParameter.ValueMetadata = valueMetaData;
                        // Value starts at 0 and is not read from the file.
                        motorParameter.Value = 0;
                        motorParameterList.Add(motorParameter);
                    }
                    else
                    {
                        Debug.WriteLine("Failed to parse MotorDB item.(" + node.OuterXml + ")");
                    }
                }
            }

            return motorParameterList;
        }

        //
        // MotorDB 관련 데이터 파싱 Helper Method
        private static bool GetAttribute(XmlNode attrNode, string attrName, out string attrValue)
        {
            // Strict form: returns false and an empty string when the attribute is absent; an
            // empty value still counts as present.
            var result = false;
            var xmlAttr = attrNode.Attributes[attrName];
            if (xmlAttr != null)
            {
                attrValue = xmlAttr.Value;
                result = true;
            }
            else
            {
                attrValue = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Lenient form: an absent, empty or whitespace-only attribute takes defValue, and the
        /// return value is always true.
        /// </summary>
        private static bool GetAttribute(XmlNode attrNode, string attrName, string defValue, out string attrValue)
        {
            var xmlAttr = attrNode.Attributes[attrName];
            if (xmlAttr != null && !string.IsNullOrWhiteSpace(xmlAttr.Value))
            {
                attrValue = xmlAttr.Value;
            }
            else
            {
                attrValue = defValue;
            }

            return true;
        }

        /// <summary>
        /// Returns false with 0 when the attribute is absent or int.TryParse rejects it, for
        /// example "0x10" or "1.5".
        /// </summary>
        private static bool GetAttributeInt(XmlNode attrNode, string attrName, out int attrValue)
        {
            var result = false;
            var xmlAttr = attrNode.Attributes[attrName];
            if (xmlAttr != null)
            {
                result = int.TryParse(xmlAttr.Value, out attrValue);
            }
            else
            {
                attrValue = default(int);
            }

            return result;
        }

        /// <summary>
        /// An absent or blank attribute takes defValue and succeeds. A present value that does not
        /// parse returns false and 0, not defValue.
        /// </summary>
        private static bool GetAttributeInt(XmlNode attrNode, string attrName, int defValue, out int attrValue)
        {
            var result = true;
            var xmlAttr = attrNode.Attributes[attrName];
            if (xmlAttr != null && !string.IsNullOrWhiteSpace(xmlAttr.Value))
            {
                result = int.TryParse(xmlAttr.Value, out attrValue);
            }
            else
            {
                attrValue = defValue;
            }

            return result;
        }


        /// <summary>
        /// Reads the text and key attributes of an element, each defaulting to an empty string, so
        /// the result is never null and the method always returns true.
        /// </summary>
        private static bool GetTextAttribute(XmlNode textNode, out TextAttribute textAttribute)
        {
            string text = string.Empty, key = string.Empty;

            if (textNode != null)
            {
                GetAttribute(textNode, "text", string.Empty, out text);
                GetAttribute(textNode, "key", string.Empty, out key);
            }
            textAttribute = new TextAttribute() { Text = text, Key = key };

            return true;
        }

        private static bool GetInnerText(XmlNode node, out List<string> textList)
        {
            // Splits on commas and spaces with empty parts removed, so "a, b c" gives a, b and c,
            // and a null node gives an empty list. Tabs and newlines are not separators; they are
            // only trimmed from the ends of each part.
            textList = node?.InnerText?.Split(new []{',', ' '},StringSplitOptions.RemoveEmptyEntries).Select(x=>x.Trim()).ToList() ??new List<string>();

            return true;
        }

        /// <summary>
        /// Min and Max fall back to int.MinValue and int.MaxValue when their value attribute is
        /// absent or blank, or when there is no Value element. Only the option table can make this
        /// method return false.
        /// </summary>
        private static bool GetValueMetadata(XmlNode valueNode, out ValueMetadata valueMetadata)
        {
            var result = true;

            valueMetadata = new ValueMetadata();

            //Get Minimum
            var nodeMin = valueNode?.SelectSingleNode("Min");
            int min = int.MinValue;
            if (nodeMin != null) GetAttributeInt(nodeMin, "value", int.MinValue, out min);

            valueMetadata.Minimum = min;

            //Get Maximum
            var nodeMax = valueNode?.SelectSingleNode("Max");
            int max = int.MaxValue;
            if (nodeMax != null) GetAttributeInt(nodeMax, "value", int.MaxValue, out max);

            valueMetadata.Maximum = max;

            //Get Options to Dictionary
            var nodeOptions = valueNode?.SelectNodes("Options/Option");
            Dictionary<int, TextAttribute> resOpts;
            // A failed option table still leaves valueMetadata set with its bounds, but the false
            // result makes the caller drop the whole item.
            if (GetValueMetadataOptions(nodeOptions, out resOpts))
            {
                valueMetadata.OptionDictionary = resOpts;
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Maps each Options/Option value attribute to its text and key. A missing or non-integer
        /// value, or a value seen twice, makes the result false, while later options are still
        /// added. No options gives an empty dictionary and true.
        /// </summary>
        private static bool GetValueMetadataOptions(XmlNodeList optionList, out Dictionary<int, TextAttribute> resultDictonary)
        {
            var result = true;
            resultDictonary = new Dictionary<int, TextAttribute>();

            if (optionList != null)
            {
                foreach (XmlNode nodeOption in optionList)
                {
                    int value;
                    if (GetAttributeInt(nodeOption, "value", out value))
                    {
                        // On a duplicate, the first option's text is kept.
                        if (resultDictonary.ContainsKey(value))
                        {
                            result = false;
                            Debug.WriteLine($"The option value in MotorDB is duplicated.({value})");
                        }
                        else
                        {
                            TextAttribute textAttribute;
                            GetTextAttribute(nodeOption, out textAttribute);
                            resultDictonary.Add(value, textAttribute);
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Raised when a required part is missing, such as a Model without Info/Name or a Firmware
    /// without name; those throws carry no message.
    /// </summary>
    public class InvalidModelDescException : Exception {
        public InvalidModelDescException() { }
        public InvalidModelDescException(string message) : base(message) { }
    }

    /// <summary>
    /// One Firmware element. Its name is the firmware type, its optional Code is a hex number, and
    /// its Filename children are the accepted file name patterns checked by Verify.
    /// </summary>
    public class FirmwareDescrition {
        // properties
        public string Type { get { return _type; } }
        private readonly string _type = string.Empty;
        private readonly UInt32 _code =0;

        /// <summary>
        /// Kept so that Verify reads the Filename children on every call instead of storing them
        /// separately.
        /// </summary>
        private readonly XmlNode nodeFirmware =null;

        public FirmwareDescrition(XmlNode node) {
            nodeFirmware = node;

            if (node.Attributes == null) throw new InvalidModelDescException();
            XmlAttribute a = node.Attributes["name"];
            if (a == null) throw new InvalidModelDescException();
            _type = a.Value;

            // Get Code
            XmlNode n = node.SelectSingleNode("Code");
            // A missing or unparsable Code leaves _code at 0, which then matches only a requested
            // code of 0.
            if(n != null) UInt32.TryParse(n.InnerText, System.Globalization.NumberStyles.HexNumber,  System.Globalization.CultureInfo.CurrentCulture, out _code);
        }

        /// <summary>
        /// Accepts when the type matches (an empty type matches any), the code is equal, and at
        /// least one Filename pattern fits. With no Filename children, nothing is accepted.
        /// </summary>
        public bool Verify(string type, string filename, uint code) {
            // firmware type check
            if (type.Length > 0 && type != _type) return false;
            if (code != _code) return false;
            bool verify = false;
            XmlNodeList nodelist = nodeFirmware.SelectNodes("Filename");
            if (nodelist != null && nodelist.Count > 0) {
                foreach (XmlNode node in nodelist) {
                    // Every pattern is tried, even after a match: first as a case-insensitive
                    // substring, then as a case-sensitive regular expression. An invalid pattern
                    // makes the Regex constructor throw ArgumentException.
                    if (filename.IndexOf(node.InnerText, System.StringComparison.CurrentCultureIgnoreCase) >= 0) {
                        verify = true;
                    }
                    else {
                        // Example: the pattern fw_v\d+\.bin fails the substring test for
                        // "fw_v12.bin" but matches it as a regular expression.
                        System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(node.InnerText);
                        if (re.IsMatch(filename)) verify = true;
                    }
                }
            }
            return verify;
        }
    }

    /// <summary>
    /// Holds what is known about the connected drive and scores a model Identity element against
    /// it. Fields left at their defaults are treated as unknown by Compare, and swver holds version
    /// parts from most to least significant.
    /// </summary>
    public class ModelDescCompare {
        // PUBLIC Data
        public string network = string.Empty;
        public string devicename = string.Empty;
        public uint vendorid = 0x0FA00000; // default vendor id
        /// <summary>
        /// ~0u means the product code is unknown.
        /// </summary>
        public uint productcode = ~0u;  // max
        public uint[] swver = new uint[] { };
        public string hwver = string.Empty;

        /// <summary>
        /// Adds points per identity field. A requested value that matches an element scores 1000
        /// (5000 for the device name), a mismatch adds -100000, and a field missing on one side
        /// adds 1. Example: matching network (1000), no device name requested with a DeviceName
        /// element present (1), matching vendor (1000), matching product code (1000), no swver
        /// requested but SWVersion present (1), no hwver on either side (1000) totals 4002.
        /// </summary>
        public float Compare(XmlNode nodeIdentity) {
            float score = 0;
            XmlNode network = nodeIdentity.SelectSingleNode("Network");
            XmlNode devname = nodeIdentity.SelectSingleNode("DeviceName");
            XmlNode vendor = nodeIdentity.SelectSingleNode("VendorID");
            XmlNode productcode = nodeIdentity.SelectSingleNode("ProductCode");
            XmlNode swver = nodeIdentity.SelectSingleNode("SWVersion");
            XmlNode hwver = nodeIdentity.SelectSingleNode("HWVersion");
            // An Identity without Network fits any network for a single point; one naming another
            // network gets the -100000 penalty.
            if (network == null || string.IsNullOrEmpty(network.InnerText)) {
                score += 1;
            }
            else {
                score += (network.InnerText.Equals(this.network)) ? 1000 : -100000;
            }

            // With no device name requested, an Identity without DeviceName scores 1000 and one
            // naming a device 1.
            if (string.IsNullOrEmpty(devicename)) {
                score += (devname == null) ? 1000 : 1;
            }
            else if (devname == null) score += 1;
            else score += (devname.InnerText.Equals(devicename)) ? 5000 : -100000;

            // The default vendorid is not ~0u, so unless the caller sets ~0u, a VendorID element
            // is always compared.
            if (vendorid == ~0u) {
                score += (vendor == null) ? 1000 : 1;
            }
            else if (vendor == null) score += 1;
            else {
                uint nodevendorid = ~0u; uint.TryParse(vendor.InnerText, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out nodevendorid);
                score += (nodevendorid == this.vendorid) ? 1000 : -100000;
            }
            // Once the total is negative it is returned as it stands, and the remaining fields are
            // not scored.
            if (score < 0) return score;

            if (this.productcode == ~0u) {
                score += (productcode == null) ? 1000 : 1;
            }
            else if (productcode == null) score += 1;
            else {
                uint nodeproductcode = ~0u; uint.TryParse(productcode.InnerText, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out nodeproductcode);
                score += (nodeproductcode == this.productcode) ? 1000 : -100000;
            }
            if (score < 0) return score;

            // Requested versions are compared part by part with ver1, ver2 and so on of SWVersion;
            // a missing part adds 1.
            if (this.swver.Length == 0) {
                score += (swver == null) ? 1000 : 1;
            }
            else if (swver == null) score += 1;
            else {
                int ver;
                for(int i=0;i<this.swver.Length;++i) {
                    XmlNode nodever = swver.SelectSingleNode(string.Format("ver{0}", i + 1));
                    if (nodever != null) {
                        if(int.TryParse(nodever.InnerText, out ver))  {
                            if (this.swver[i] < ver) score += -100000;
                            else if (this.swver[i] == ver) score += 1000;
                            else {
                                // The device is newer in this part, so the model scores less the
                                // further behind it is, and later parts are ignored. Example:
                                // device 1.5 against a model listing ver1 1 and ver2 3 gives 1000
                                // + 1000/3 ≈ 1333.3, while ver2 6 would add -100000.
                                score += 1000f / (this.swver[i] - ver + 1); // different version 
                                break;
                            }
                        }
                        else {
                            score += -100000; // ver is not int
                        }
                    }
                    else score += 1;
                }
            }
            // An empty HWVersion element counts like a missing one; otherwise its text must equal
            // hwver, ignoring case.
            if (this.hwver.Length == 0) {
                score += (hwver == null) ? 1000 : 1;
            }
            else if (hwver == null) score += 1;
            else {
                if (hwver.InnerText == null) score += 1;
                else if (hwver.InnerText.Length == 0) score += 1;
                else {
                    if(String.Equals(hwver.InnerText , this.hwver, StringComparison.CurrentCultureIgnoreCase)) {
                        score += 1000;
                    }
                    else {
                        score += -100000;
                    }
                }
            }
            return score;
        }
    }
}
