/*
 * Reads and edits XML, mostly the running program's own "<exe path>.config" file, and treats
 * custom configuration sections as small tables. Every method builds a fresh XmlDocument, loads
 * the file, and saves it again if it changed anything, so no state is kept between calls and the
 * last save wins. A table section's first child holds the field definitions; every later child is
 * one row whose child elements are field values. Get_Cfg_Field_Define reads those definitions,
 * Convert2Row and Get_Cfg_Row_Xml use them to type rows or find them by primary value, and the
 * Update, Delete and Convert2Xml methods write the results back. Most table methods wrap any
 * failure in a new Exception that carries the method signature and the full inner exception text.
 */
using System;
using System.Xml;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Dornelor
{
    public class XmlHelper
    {
        /// <summary>
        /// 获取xml字符串中指定节点的值
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static string GetNodeByName(string xml, string nodeName)
        {
            // The string is parsed in memory only. A nodeName containing '/' becomes a relative
            // path under the "//" descendant search.
            XmlDocument doc = new XmlDocument();
            // With no resolver, references in the string to external resources, such as a DTD, are
            // not fetched while loading.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            // Only the first match anywhere in the document is used. For "<a><b>1</b><b>2</b></a>"
            // and "b", the result is "1".
            XmlNode node = doc.SelectSingleNode("//" + nodeName);
            if (node != null)
            {
                return node.InnerText;
            }
            // A missing node and a node with empty text both give string.Empty, so the caller
            // cannot tell them apart.
            return string.Empty;
        }

        /// <summary>
        /// 保存xml文件中指定节点的值
        /// </summary>
        /// <param name="xmlpath"></param>
        /// <param name="nodeName"></param>
        /// <param name="nodeValue"></param>
        public static void SaveNode(string xmlpath, string nodeName, string nodeValue)
        {
            // The file is rewritten in place. The node must already exist: if SelectSingleNode
            // finds nothing, the assignment below throws before Save runs, and the file is left
            // unchanged.
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlpath);
            // Setting InnerText replaces all existing child content of the first match with a
            // single text node.
            doc.SelectSingleNode("//" + nodeName).InnerText = nodeValue;
            doc.Save(xmlpath);
        }

        /// <summary>
        /// 保存xml文件中指定节点属性的值
        /// </summary>
        /// <param name="xmlpath">xml路径</param>
        /// <param name="nodeName">节点名称</param>
        /// <param name="attributeName">属性名称</param>
        /// <param name="attributeValue">属性值</param>
        public static void SaveNodeAttribute(string xmlpath, string nodeName, string attributeName, string attributeValue)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlpath);
            // The cast expects the first match to be an element. SetAttribute adds the attribute
            // or overwrites its current value.
            XmlElement xe = (XmlElement)doc.SelectSingleNode("//" + nodeName);
            xe.SetAttribute(attributeName, attributeValue);
            doc.Save(xmlpath);
        }

        /// <summary>
        /// 设置xml文件中指定节点属性的值:确定唯一属性值，指定哪个属性的值
        /// </summary>
        /// <param name="xmlpath">xml路径</param>
        /// <param name="nodeName">节点名称</param>
        /// <param name="keyName">key名称</param>
        /// <param name="keyText">key的值</param>
        /// <param name="valueName">设置的属性名称</param>
        /// <param name="valueText">设置的属性的值</param>
        public static void SaveNodeAttribute(string xmlpath, string nodeName, string keyName, string keyText, string valueName, string valueText)
        {
            // Works as an upsert on repeated elements that are told apart by one key attribute,
            // such as appSettings entries with key/value.
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlpath);
            bool isexist = false;
            // Each element that matches the path is checked. Each one is expected to carry the
            // keyName attribute, because its Value is read without a null check.
            XmlNodeList nodes = doc.SelectNodes("//" + nodeName);
            foreach (XmlNode node in nodes)
            {
                // Every match with an equal key is updated, not just the first one, so duplicate
                // keys all receive the new value.
                if (node.Attributes[keyName].Value.Equals(keyText))//判断属性值name是否已存在
                {
                    isexist = true;
                    // An existing attribute is overwritten in place, which keeps its position.
                    // Otherwise it is appended through SetAttribute.
                    XmlAttribute valueAttr = node.Attributes[valueName];
                    if (valueAttr != null)
                        valueAttr.Value = valueText;
                    else
                        ((XmlElement)node).SetAttribute(valueName, valueText);
                }
            }
            // Insertion happens only when no element had the key.
            if (isexist == false)//如果属性值key不存在，则将节点插入
            {
                // The parent path is the nodeName without its last segment. For
                // "configuration/appSettings/add", segments are [configuration, appSettings, add],
                // lastname is "add", and the loop rebuilds parentPath as
                // "configuration/appSettings".
                string[] segments = nodeName.Split('/');
                string lastname = segments.Length > 0 ? segments[segments.Length - 1] : string.Empty;
                string parentPath = string.Empty;
                for (int i = 0; i < segments.Length - 1; i++)
                {
                    string segment = segments[i];
                    // A separator is added only after the first segment, so parentPath never
                    // starts with '/'. A one-segment nodeName leaves parentPath empty.
                    if (!string.IsNullOrEmpty(parentPath))
                        segment = "/" + segment;
                    parentPath += segment;
                }
                XmlElement element = doc.CreateElement(lastname);
                element.SetAttribute(keyName, keyText);
                element.SetAttribute(valueName, valueText);
                // The new element goes at the end of the first element that matches the parent
                // path. It carries only the key and value attributes.
                doc.SelectSingleNode("//" + parentPath).AppendChild(element);
            }
            doc.Save(xmlpath);
        }

        /// <summary>
        /// 获取xml文件中指定节点属性的值
        /// </summary>
        /// <param name="xmlpath"></param>
        /// <param name="nodeName"></param>
        /// <param name="keyName"></param>
        /// <param name="keyText"></param>
        /// <param name="valueName"></param>
        public static string GetNodeAttribute(string xmlpath, string nodeName, string keyName, string keyText,string valueName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlpath);
            // Returns the valueName attribute of the first element whose keyName attribute equals
            // keyText. It returns string.Empty when no element matches.
            XmlNodeList nodes = doc.SelectNodes("//" + nodeName);
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes[keyName].Value.Equals(keyText))//判断属性值name是否已存在
                {
                    // If the matching element lacks valueName, the indexer yields null and reading
                    // Value throws. The catch turns that case into string.Empty.
                    try
                    {
                        return node.Attributes[valueName].Value;
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }

            }
            return string.Empty;
        }

        /// <summary>
        /// 移除xml文件中指定节点
        /// </summary>
        /// <param name="xmlpath"></param>
        /// <param name="nodeName"></param>
        /// <param name="keyName"></param>
        /// <param name="keyText"></param>
        public static void RemoveNode(string xmlpath, string nodeName, string keyName, string keyText)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlpath);
            // Uses the same key match as the upsert above. The node is removed through its parent,
            // and the file is saved whether or not anything matched.
            XmlNodeList nodes = doc.SelectNodes("//" + nodeName);
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes[keyName].Value.Equals(keyText))//判断属性值name是否已存在
                {
                    // Any exception raised while detaching the node is swallowed, so the method
                    // still goes on to Save.
                    try
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            doc.Save(xmlpath);
        }

        /// <summary>
        /// Goes through the upsert overload, so an unknown key adds a new &lt;add key value&gt;
        /// under configuration/appSettings. For an executable "App.exe", the file is
        /// "App.exe.config".
        /// </summary>
        public static void SetAppConfig(string key, string value)
        {
            string appConfigFilePath = Application.ExecutablePath + ".config";
            XmlHelper.SaveNodeAttribute(appConfigFilePath, "configuration/appSettings/add", "key", key, "value", value);
            // ConfigurationManager caches sections once read. Refreshing makes the next
            // AppSettings read pick up the value just written to disk.
            ConfigurationManager.RefreshSection("appSettings"); //此句为解决AppSettings 内容更改保存后，读取时仍然是 保存之前的内容，不能显示更改之后的内容。 
        }

        /// <summary>
        /// Reads the file directly rather than going through ConfigurationManager, so it sees the
        /// current disk contents. An absent key gives string.Empty.
        /// </summary>
        public static string GetAppConfig(string key)
        {
            string appConfigFilePath = Application.ExecutablePath + ".config";
            return XmlHelper.GetNodeAttribute(appConfigFilePath, "configuration/appSettings/add", "key", key, "value");
        }

        /// <summary>
        /// 设置sqlserver数据库连接字符串
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="dbname"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        public static void SetSqlserverConnAppConfig(string ip,string dbname,string userName,string password)
        {
            // The entry written is the <add> under configuration/connectionStrings whose name
            // attribute is "ConnectionString". It is created if missing.
            string appConfigFilePath = Application.ExecutablePath + ".config";
            //由连接串生成器转义各值，值中的分号、引号不会变成别的键
            string connStr = new System.Data.SqlClient.SqlConnectionStringBuilder { DataSource = ip, InitialCatalog = dbname, PersistSecurityInfo = true, UserID = userName, Password = password }.ConnectionString;
            XmlHelper.SaveNodeAttribute(appConfigFilePath, "configuration/connectionStrings/add", "name", "ConnectionString", "connectionString", connStr);
            // Refreshing the connectionStrings section here follows the same caching rule as the
            // appSettings refresh in SetAppConfig.
            ConfigurationManager.RefreshSection("connectionStrings"); //此句为解决AppSettings 内容更改保存后，读取时仍然是 保存之前的内容，不能显示更改之后的内容。 
            
        }

        /// <summary>
        /// 获取系统的一个设置的值（格式为intger）
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public static int GetValueINT(string keyName)
        {
            // The value is read straight from the file, not from ConfigurationManager.
            string appConfigFilePath = Application.ExecutablePath + ".config";
            int result = 0;
            string value_str = XmlHelper.GetNodeAttribute(appConfigFilePath, "configuration/appSettings/add", "key", keyName, "value");
            // An absent key or an empty value skips conversion and returns 0.
            if (!string.IsNullOrEmpty(value_str))
            {
                result = ConvertHelper.ConvertToIntWithMinValue(value_str);
                // int.MinValue is mapped to 0. Because of this, a stored value of exactly
                // int.MinValue also reads back as 0.
                if (result == int.MinValue)
                    result = 0;
            }
            return result;
        }

        /// <summary>
        /// 根据节点名称获取配置节（第一个*****）
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public static XmlNode Get_XmlNode(string sectionName)
        {
            // sectionName may be a plain element name or a path. The first descendant match
            // anywhere in the file is returned as a node of a document that is not saved, so edits
            // to it are lost.
            try
            {
                string appConfigFilePath = Application.ExecutablePath + ".config";
                XmlDocument doc = new XmlDocument();
                doc.Load(appConfigFilePath);
                return doc.SelectNodes("//" + sectionName)[0];
            }
            catch (Exception ex)
            {
                throw new Exception("获取指定名称节点【Get_XmlNode(string sectionName)】失败！- " + ex.ToString());
            }

        }

        /// <summary>
        /// 根据节点名称获取节点的子节点列表
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public static XmlNodeList Get_XmlNodeList(string sectionName)
        {
            try
            {
                string appConfigFilePath = Application.ExecutablePath + ".config";
                XmlDocument doc = new XmlDocument();
                doc.Load(appConfigFilePath);
                // The children include every node type, such as comments and text, not just
                // elements. A missing section makes the indexer yield null, and the property
                // access throws.
                return doc.SelectNodes("//" + sectionName)[0].ChildNodes;  //这个方法 获取所有的子节点
            }
            catch (Exception ex)
            {
                throw new Exception("获取节点列表【Get_XmlNodeList(string sectionName)】失败！- " + ex.ToString());
            }

        }

        /// <summary>
        /// 根据节点名称获取配置节列表表头定义列表集合
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public static List<Cfg_Field_Define> Get_Cfg_Field_Define(string sectionName, ref string sectionTag)
        {
            // sectionTag is overwritten only when the section has a "tag" attribute. Otherwise the
            // caller's value passes through unchanged.
            try
            {
                List<Cfg_Field_Define> defineList = new List<Cfg_Field_Define>();
                string appConfigFilePath = Application.ExecutablePath + ".config";
                XmlDocument doc = new XmlDocument();
                doc.Load(appConfigFilePath);
                // The section node is the first match, and the definitions come from its first
                // child.
                XmlNode xmlNode = doc.SelectNodes("//" + sectionName)[0];
                defineList = Get_Cfg_Field_Define(xmlNode);

                //带回当前节的名称属性：索引为0的节点为配置信息的节点
                XmlAttribute attr = xmlNode.Attributes["tag"];
                if (attr != null)
                    sectionTag = attr.Value;
                return defineList;
            }
            catch (Exception ex)
            {
                throw new Exception("获取配置列表表头定义【Get_Cfg_Field_Define(string sectionName,ref string sectionTag)】失败！- " + ex.ToString());
            }
        }


        /// <summary>
        /// node.ChildNodes[0] must be the definition row. Each child of it is one field, named by
        /// its element name.
        /// </summary>
        public static List<Cfg_Field_Define> Get_Cfg_Field_Define(XmlNode node)
        {
            try
            {
                // The list keeps the document order of the definition elements. Convert2Xml relies
                // on this order to pair definitions with field values by index.
                List<Cfg_Field_Define> re = new List<Cfg_Field_Define>();
                XmlNodeList nodes = node.ChildNodes[0].ChildNodes;
                foreach (XmlNode xmlnode in nodes)
                {
                    Cfg_Field_Define defineItem = new Cfg_Field_Define();
                    defineItem.name = xmlnode.Name;
                    // "type" and "width" are required. A missing one makes attr null so reading
                    // Value throws, and a non-integer value makes Convert.ToInt32 throw; both end
                    // up in the wrapped exception.
                    XmlAttribute attr = xmlnode.Attributes["type"];
                    defineItem.type = Convert.ToInt32(attr.Value);
                    attr = xmlnode.Attributes["width"];
                    defineItem.width = Convert.ToInt32(attr.Value);
                    // Optional flags stay at their default when absent. Elsewhere the code treats
                    // a flag as set only when its value is "是".
                    attr = xmlnode.Attributes["iskey"];
                    if (attr != null)
                        defineItem.iskey = attr.Value;
                    attr = xmlnode.Attributes["isprimary"];
                    if (attr != null)
                        defineItem.isprimary = attr.Value;
                    attr = xmlnode.Attributes["emptyable"];
                    if (attr != null)
                        defineItem.emptyable = attr.Value;
                    attr = xmlnode.Attributes["viewable"];
                    if (attr != null)
                        defineItem.viewable = attr.Value;
                    // Unlike the other optional attributes, validate is always set, to "" when
                    // absent.
                    attr = xmlnode.Attributes["validate"];
                    if (attr != null)
                        defineItem.validate = attr.Value;
                    else
                        defineItem.validate = "";
                    attr = xmlnode.Attributes["remark"];
                    if (attr != null)
                        defineItem.remark = attr.Value;
                    re.Add(defineItem);
                }
                return re;

            }
            catch (Exception ex)
            {
                throw new Exception("获取配置列表表头定义【Get_Cfg_Field_Define(XmlNode node)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 将指定配置节转换为行列表
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public static Cfg_Ds Convert2Row(string sectionName)
        {
            try
            {
                Cfg_Ds re = new Cfg_Ds();
                re.HeaderList = new List<Cfg_Field_Define>();

                re.RowList = new List<Cfg_Row>();

                string appConfigFilePath = Application.ExecutablePath + ".config";
                XmlDocument doc = new XmlDocument();
                doc.Load(appConfigFilePath);
                // The section node is read once. It supplies both the header definitions and the
                // rows.
                XmlNode xmlNode = doc.SelectNodes("//" + sectionName)[0];

                #region 表头定义
                re.HeaderList = Get_Cfg_Field_Define(xmlNode);
                #endregion

                #region 配置内容
                // Every child of the section becomes a row unless it carries isdefine="是". A
                // definition row without that attribute is therefore returned as an ordinary row
                // as well.
                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    XmlAttribute attr = node.Attributes["isdefine"];
                    if (attr != null && attr.Value == "是")
                        continue;
                    Cfg_Row RowItem = new Cfg_Row();
                    RowItem.FieldList = new List<Cfg_Field>();
                    foreach (XmlNode fieldnode in node.ChildNodes)
                    {
                        Cfg_Field fieldItem = new Cfg_Field();
                        fieldItem.name = fieldnode.Name;
                        fieldItem.value = fieldnode.InnerText;
                        // Fields are joined to definitions by element name. A field with no
                        // definition keeps the default type, isprimary and iskey values.
                        Cfg_Field_Define defineItem = re.HeaderList.Where(p => p.name == fieldItem.name).FirstOrDefault();
                        if (defineItem != null)
                        {
                            fieldItem.type = defineItem.type;
                            fieldItem.isprimary = defineItem.isprimary;
                            fieldItem.iskey = defineItem.iskey;
                        }
                        RowItem.FieldList.Add(fieldItem);
                    }
                    re.RowList.Add(RowItem);
                }
                #endregion
                return re;
            }
            catch (Exception ex)
            {
                throw new Exception("将指定配置节转换为行列表【Convert2Row(string sectionName)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 在xml文档中根据主键获取指定的节点（configuration/sectionName）
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="primaryValue"></param>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static XmlNode Get_Cfg_Row_Xml(string sectionName, string primaryValue, XmlDocument doc)
        {
            try
            {
                // The caller's document is searched, so the returned node can be edited or removed
                // and then saved through that same document.
                XmlNode xmlNode = doc.SelectNodes("//" + sectionName)[0];

                // The first definition with isprimary="是" picks the primary field. A section
                // without one throws, and that exception is wrapped.
                Cfg_Field_Define primaryDefine = Get_Cfg_Field_Define(xmlNode).Where(p => p.isprimary == "是").FirstOrDefault();
                if (primaryDefine == null)
                    throw new Exception("未配置主键！");
                // Rows marked isdefine="是" are skipped. Within each row, the first child whose
                // name and text both equal the primary field and value ends the search.
                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    XmlAttribute attr = node.Attributes["isdefine"];
                    if (attr != null && attr.Value == "是")
                        continue;
                    foreach (XmlNode child_node in node.ChildNodes)
                    {
                        if (child_node.Name == primaryDefine.name && child_node.InnerText == primaryValue)
                            return node;
                    }
                }
                // null means no row holds that primary value, and callers treat it as "nothing to
                // do".
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("获取配置行节点【Get_Cfg_Row_Xml(string sectionName, string primaryValue, XmlDocument doc)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 获取指定配置节中的指定行
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="primaryValue"></param>
        /// <returns></returns>
        public static Cfg_Row Get_Cfg_Row(string sectionName, string primaryValue)
        {
            try
            {
                string appConfigFilePath = Application.ExecutablePath + ".config";
                XmlDocument doc = new XmlDocument();
                doc.Load(appConfigFilePath);
                // When no row matches, the result is a row with an empty FieldList, not null.
                Cfg_Row re = new Cfg_Row();
                re.FieldList = new List<Cfg_Field>();
                XmlNode xmlNode = Get_Cfg_Row_Xml(sectionName, primaryValue, doc);
                if (xmlNode != null)
                {
                    // Only name and value are filled in here. type, iskey and isprimary stay at
                    // their defaults, unlike the rows built by Convert2Row.
                    foreach (XmlNode node in xmlNode.ChildNodes)
                    {
                        Cfg_Field field = new Cfg_Field();
                        field.name = node.Name;
                        field.value = node.InnerText;
                        re.FieldList.Add(field);
                    }
                }
                return re;
            }
            catch (Exception ex)
            {
                throw new Exception("获取配置行对象【Get_Cfg_Row(string sectionName,string primaryValue)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 根据指定的配置节名称和主键获取指定行的指定字段－的值（string类型）
        /// </summary>
        /// <param name="sectionName">配置节名称，相当于表名</param>
        /// <param name="primaryValue">主键值，初步规定：设计配置文件初始化界面时，第一个配置项（字段）为系统默认的主键，其余的配置项（字段）的primary属性都设置为“否”，其主键的其定义为自增长类型（IDENTITY(1,1) NOT NULL PRIMARY KEY）</param>
        /// <param name="fieldName">字段名</param>
        /// <returns></returns>
        public static string Get_Cfg_Row_NodeVal(string sectionName, string primaryValue,string fieldName)
        {
            try
            {
                // Loads the row through Get_Cfg_Row, so the file is read once per call. An unknown
                // row or field returns string.Empty.
                Cfg_Field field = Get_Cfg_Row(sectionName, primaryValue).FieldList.Where(p => p.name == fieldName).FirstOrDefault();
                if (field != null)
                    return field.value;
                else
                    return string.Empty;

            }
            catch (Exception ex)
            {
                throw new Exception("获取配置行指定的字段值【Get_Cfg_Row_NodeVal(string sectionName, string primaryValue,string fieldName)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 在xml文档中获取指定的节点（configuration/sectionName："单项配置"，针对一个配置节sectionName只有一个配置项的情形）
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public static Cfg_Row Get_Cfg_Row_Single(string sectionName)
        {
            try
            {
                string appConfigFilePath = Application.ExecutablePath + ".config";
                XmlDocument doc = new XmlDocument();
                doc.Load(appConfigFilePath);
                Cfg_Row re = new Cfg_Row();
                // Finds the row positionally, without any primary key, through
                // Get_Cfg_Row_Xml_Single.
                XmlNode xmlNode = Get_Cfg_Row_Xml_Single(sectionName, doc);
                if (xmlNode != null)
                {
                    foreach (XmlNode node in xmlNode.ChildNodes)
                    {
                        Cfg_Field field = new Cfg_Field();
                        field.name = node.Name;
                        field.value = node.InnerText;
                        re.FieldList.Add(field);
                    }
                }
                return re;
            }
            catch (Exception ex)
            {
                throw new Exception("获取配置行（针对单项配置节）【Get_Cfg_Row_Single(string sectionName)】失败！- " + ex.ToString());
            }
        }

        public static XmlNode Get_Cfg_Row_Xml_Single(string sectionName, XmlDocument doc)
        {
            try
            {
                // For a single-item section the expected layout is the definition child at index 0
                // and the one row at index 1.
                XmlNode xmlNode = doc.SelectNodes("//" + sectionName)[0];
                // Exactly two children are required. With one row this returns ChildNodes[1]; with
                // no rows (count 1) or several rows (count 3 or more) it returns null. Comments
                // and whitespace nodes count toward the total.
                if(xmlNode.ChildNodes.Count == 2)  //一个节点<sectionName/>可以有多个子节点
                    return xmlNode.ChildNodes[1];  //指定配置节sectionName只有一个配置项的情形
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw new Exception("获取配置行节点（针对单项配置节）【Get_Cfg_Row_Xml_Single(string sectionName, XmlDocument doc)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 修改配置行
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="primaryValue"></param>
        /// <param name="cfg_Row"></param>
        public static void Update_Cfg_Row(string sectionName, string primaryValue, Cfg_Row cfg_Row)
        {
            try
            {
                string appConfigFilePath = Application.ExecutablePath + ".config";
                XmlDocument doc = new XmlDocument();
                doc.Load(appConfigFilePath);
                // The row is located in the same document that is saved below, so changes to its
                // children reach the file.
                XmlNode xmlNode = Get_Cfg_Row_Xml(sectionName, primaryValue,doc);
                if (xmlNode != null)
                {
                    // Only existing child elements are changed, matched by name. Fields in cfg_Row
                    // with no matching element are ignored and no elements are added.
                    foreach (XmlNode child_node in xmlNode.ChildNodes)
                    {
                        Cfg_Field field = cfg_Row.FieldList.Where(p => p.name == child_node.Name).FirstOrDefault();
                        if (field != null)
                            child_node.InnerText = field.value;
                    }
                }
                // Save runs even when no row matched, which rewrites the file with its current
                // content.
                doc.Save(appConfigFilePath);
            }
            catch (Exception ex)
            {
                throw new Exception("修改配置行【Update_Cfg_Row(string sectionName,string primaryValue, Cfg_Row cfg_Row)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 在指定配置行中修改指定的字段值
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="primaryValue"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldVal"></param>
        public static void Update_Cfg_Row_Node(string sectionName, string primaryValue,string fieldName,string fieldVal)
        {
            try
            {
                string appConfigFilePath = Application.ExecutablePath + ".config";
                XmlDocument doc = new XmlDocument();
                doc.Load(appConfigFilePath);
                XmlNode xmlNode = Get_Cfg_Row_Xml(sectionName, primaryValue, doc);
                if (xmlNode != null)
                {
                    // Only the first child with that name is updated. An unknown fieldName changes
                    // nothing.
                    foreach (XmlNode child_node in xmlNode.ChildNodes)
                    {
                        if (child_node.Name == fieldName)
                        {
                            child_node.InnerText = fieldVal;
                            break;
                        }
                    }
                }
                doc.Save(appConfigFilePath);
            }
            catch (Exception ex)
            {
                throw new Exception("修改配置行指定的字段值【Update_Cfg_Row_Node(string sectionName, string primaryValue,string fieldName,string fieldVal)】失败！- " + ex.ToString());
            }
        }


        /// <summary>
        /// 修改配置行（针对单项配置节）
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="cfg_Row"></param>
        public static void Update_Cfg_Row_Single(string sectionName,Cfg_Row cfg_Row)
        {
            try
            {
                string appConfigFilePath = Application.ExecutablePath + ".config";
                XmlDocument doc = new XmlDocument();
                doc.Load(appConfigFilePath);
                // The row is chosen by position, the same way Get_Cfg_Row_Xml_Single chooses it.
                XmlNode xmlNode = Get_Cfg_Row_Xml_Single(sectionName, doc);
                if (xmlNode != null)
                {
                    // Matching works as in Update_Cfg_Row: values are copied by element name, and
                    // unmatched fields are ignored.
                    foreach (XmlNode child_node in xmlNode.ChildNodes)
                    {
                        Cfg_Field field = cfg_Row.FieldList.Where(p => p.name == child_node.Name).FirstOrDefault();
                        if (field != null)
                            child_node.InnerText = field.value;
                    }
                }
                doc.Save(appConfigFilePath);
            }
            catch (Exception ex)
            {
                throw new Exception("修改配置行（针对单项配置节）【Update_Cfg_Row_Single(string sectionName, Cfg_Row cfg_Row)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 修改配置行中指定的字段（针对单项配置节）
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldVal"></param>
        public static void Update_Cfg_Row_Single_Node(string sectionName,string fieldName,string fieldVal)
        {
            try
            {
                string appConfigFilePath = Application.ExecutablePath + ".config";
                XmlDocument doc = new XmlDocument();
                doc.Load(appConfigFilePath);
                // A section that does not have exactly one row yields null here, so nothing is
                // changed.
                XmlNode xmlNode = Get_Cfg_Row_Xml_Single(sectionName, doc);
                if (xmlNode != null)
                {
                    foreach (XmlNode child_node in xmlNode.ChildNodes)
                    {
                        if (child_node.Name == fieldName)
                        {
                            child_node.InnerText = fieldVal;
                            break;
                        }
                    }
                }
                doc.Save(appConfigFilePath);
            }
            catch (Exception ex)
            {
                throw new Exception("修改配置行中指定的字段（针对单项配置节）【Update_Cfg_Row_Single_Node(string sectionName,string fieldName,string fieldVal)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 删除配置行
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="primaryValue"></param>
        public static void Delete_Cfg_Row(string sectionName,string primaryValue)
        {
            try
            {
                string appConfigFilePath = Application.ExecutablePath + ".config";
                XmlDocument doc = new XmlDocument();
                doc.Load(appConfigFilePath);
                // Searches with the same first-match section lookup that is used below, so a found
                // row is a direct child of parentNode.
                XmlNode xmlNode = Get_Cfg_Row_Xml(sectionName, primaryValue, doc);
                if (xmlNode != null)
                {
                    XmlNode parentNode = doc.SelectNodes("//" + sectionName)[0];
                    if (parentNode != null)
                        parentNode.RemoveChild(xmlNode);
                }
                doc.Save(appConfigFilePath);
            }
            catch (Exception ex)
            {
                throw new Exception("删除配置行【Delete_Cfg_Row(string sectionName, string primaryValue)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 检验配置行是否已经存在（使用primary为“是”的条件）
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="cfg_row"></param>
        /// <returns></returns>
        public static bool IsExistSamePrimary(string sectionName,Cfg_Row cfg_row,ref string primaryName)
        {
            try
            {
                // The candidate row's fields must already carry isprimary. Rows from Convert2Row
                // have it; rows built by Get_Cfg_Row do not.
                Cfg_Field primarynode = cfg_row.FieldList.Where(p => p.isprimary == "是").FirstOrDefault();

                // Each existing row is read again from the file and compared on its own primary
                // field's value.
                foreach (Cfg_Row v in XmlHelper.Convert2Row(sectionName).RowList)
                {
                    Cfg_Field field = v.FieldList.Where(p => p.isprimary == "是").FirstOrDefault();
                    if (field.value == primarynode.value)
                    {
                        // On a match primaryName receives the primary field's element name, which
                        // callers can use in a message. It is left unchanged otherwise.
                        primaryName = field.name; 
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("配置行是否已存在（标记为primary的字段唯一确定）【IsExistSamePrimary(string sectionName, Cfg_Row cfg_row)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 检验配置行是否已经存在（使用key为“是”，可能为复合条件组合的情形）
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="cfg_row"></param>
        /// <returns></returns>
        public static bool IsExistSameKey(string sectionName, Cfg_Row cfg_row,ref string keyName)
        {
            try
            {
                // Key fields are taken in the row's field order, and the same order is used for
                // each existing row, so the two lists are compared by index.
                List<Cfg_Field> keyNodes = cfg_row.FieldList.Where(p => p.iskey == "是").ToList();

                bool isSame = false;
                foreach (Cfg_Row cfg_row1 in XmlHelper.Convert2Row(sectionName).RowList)
                {
                    List<Cfg_Field> keyNodes1 = cfg_row1.FieldList.Where(p => p.iskey == "是").ToList();
                    // A row counts as a duplicate only when every key value at the same index is
                    // equal. For keys (A="1", B="x"), an existing row (A="1", B="y") does not
                    // match. The first duplicate stops the scan.
                    isSame = true;
                    for (int i = 0; i < keyNodes1.Count; i++)
                    {
                        if (keyNodes1[i].value != keyNodes[i].value)
                            isSame = false;
                    }
                    if (isSame)
                        break;
                }
                if (!isSame)
                    return false;
                // The key field names are appended to keyName, separated by commas. Starting from
                // "" with keys A and B gives "A,B"; starting from "X" gives "X,A,B".
                foreach (Cfg_Field field in keyNodes)
                {
                    string separator = "";
                    if (!string.IsNullOrEmpty(keyName))
                        separator = ",";
                    keyName += separator + field.name;
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("配置行是否已存在（通过标记为key的字段唯一确定）【IsExistSameKey(string sectionName, Cfg_Row cfg_row)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 将指定数据源转换为xml
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="cfg_row"></param>
        /// <returns></returns>
        public static void Convert2Xml(string sectionName, Cfg_Row cfg_row)
        {
            try
            {
                // The single row is wrapped in a one-row Cfg_Ds so the loop below can handle it.
                Cfg_Ds cfg_ds = new Cfg_Ds();
                cfg_ds.RowList = new List<Cfg_Row>();
                cfg_ds.RowList.Add(cfg_row);
                string appConfigFilePath = Application.ExecutablePath + ".config";
                XmlDocument doc = new XmlDocument();
                doc.Load(appConfigFilePath);
                // The first element matching the section name receives the new row, and its
                // definition child supplies the headers.
                XmlElement ele = (XmlElement)doc.SelectSingleNode("//" + sectionName);
                cfg_ds.HeaderList = new List<Cfg_Field_Define>();
                cfg_ds.HeaderList = XmlHelper.Get_Cfg_Field_Define(ele);
                for (int i = 0; i < cfg_ds.RowList.Count; i++)
                {
                    // The new row element takes the name of the section's first child, which is
                    // the definition row's element name. It is appended after all existing rows.
                    XmlNode mainnode = doc.CreateNode("element", ele.FirstChild.Name, ""); //保存文件的节点一般情况一样，所以firstchild不会报错
                    ele.AppendChild(mainnode);
                    Cfg_Row row = cfg_ds.RowList[i];
                    // Values are paired with definitions by index, so cfg_row.FieldList must list
                    // fields in definition order and have at least as many entries. For headers
                    // [A, B] and values ["a", "b"], the new element is
                    // <row><A>a</A><B>b</B></row>.
                    for (int j = 0; j < cfg_ds.HeaderList.Count; j++)
                    {
                        Cfg_Field_Define def = cfg_ds.HeaderList[j];
                        XmlNode node = doc.CreateNode("element", def.name, "");
                        node.InnerText = row.FieldList[j].value;
                        mainnode.AppendChild(node);
                    }
                }
                doc.Save(appConfigFilePath);
            }
            catch (Exception ex)
            {
                throw new Exception("将指定数据源转换为xml【Convert2Xml(string sectionName, Cfg_Row cfg_row)】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 获取配置节列表
        /// </summary>
        /// <returns></returns>
        public static List<Cfg_Section> Get_Cfg_Section_List()
        {
            try
            {
                List<Cfg_Section> sectionList = new List<Cfg_Section>();
                // Uses the children of the first configSections element. Each child's name
                // attribute names a section element elsewhere in the file.
                XmlNodeList configSectionList = XmlHelper.Get_XmlNodeList("configSections");
                foreach (XmlNode xnl in configSectionList)
                {
                    Cfg_Section section = new Cfg_Section();
                    XmlAttribute attr = xnl.Attributes["name"];
                    if (attr != null)
                        section.Name = attr.Value;
                    // Every helper called here loads the config file again, so building the list
                    // reads the file several times per section.
                    XmlNode cfgInfoNode = XmlHelper.Get_XmlNode(section.Name);
                    // tag, mode and test are read from the section element itself. Absent
                    // attributes leave the Cfg_Section defaults.
                    attr = cfgInfoNode.Attributes["tag"];
                    if (attr != null)
                        section.Tag = attr.Value;
                    attr = cfgInfoNode.Attributes["mode"];
                    if (attr != null)
                        section.Mode = attr.Value;
                    attr = cfgInfoNode.Attributes["test"];
                    if (attr != null)
                        section.Test = attr.Value;
                    // The full table, with definitions and rows, is attached to each section
                    // entry.
                    section.Cfg_Ds = XmlHelper.Convert2Row(section.Name);
                    sectionList.Add(section);
                }
                return sectionList;
            }
            catch (Exception ex)
            {
                throw new Exception("获取配置节列表【Get_Cfg_Section_List()】失败！- " + ex.ToString());
            }
        }

        /// <summary>
        /// 组装成数据库连接字符串
        /// </summary>
        public static string BuildSqlConnstring(Cfg_Row cfg_Row)
        {
            // Fields are found by their element names: IP, 数据库名称, 用户名 and 密码. A field that is
            // absent leaves the matching builder property at its default, so it is left out of the
            // result.
            var connString = new System.Data.SqlClient.SqlConnectionStringBuilder(); //转义各值
            Cfg_Field field = cfg_Row.FieldList.Where(p => p.name == "IP").FirstOrDefault();
            if (field != null)
                connString.DataSource = field.value;
            field = cfg_Row.FieldList.Where(p => p.name == "数据库名称").FirstOrDefault();
            if (field != null)
                connString.InitialCatalog = field.value;
            field = cfg_Row.FieldList.Where(p => p.name == "用户名").FirstOrDefault();
            if (field != null)
                connString.UserID = field.value;
            field = cfg_Row.FieldList.Where(p => p.name == "密码").FirstOrDefault();
            if (field != null)
                connString.Password = field.value;
            // This keeps the password in an opened connection's ConnectionString, the same as
            // SetSqlserverConnAppConfig.
            connString.PersistSecurityInfo = true;
            return connString.ConnectionString;
        }


    }
}
