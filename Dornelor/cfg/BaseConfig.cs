/*
 * Keeps the configuration sections in a static list and looks up a node value by section name and
 * node name. LoadBase must run first to fill the list from XmlHelper. Before that, every lookup
 * finds nothing and returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dornelor
{
    public class BaseConfig
    {
        public static List<Cfg_Section> Cfg_Section_List = new List<Cfg_Section>();
        public static string Get_Cfg_NodeVal(string sectionName, string nodeName) {

            try
            {
                //有无此节点
                var mySectionInfo = Cfg_Section_List.Where(p => p.Name == sectionName).FirstOrDefault();
                if (mySectionInfo != null)
                {
                    // Only the first row of the section's data set is searched. A section with no
                    // rows throws, and the catch below rewraps that error with the method name.
                    var nodeInfo = mySectionInfo.Cfg_Ds.RowList[0].FieldList.Where(p => p.name == nodeName).FirstOrDefault();
                    if (nodeInfo != null)
                    {
                        return nodeInfo.value;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw new Exception("获取配置节点值【Get_Cfg_NodeVal(string sectionName, string nodeName)】失败！- " + ex.ToString());
            }


        }
        //加载基础项目到内存
        public static void LoadBase()
        {
            Cfg_Section_List = XmlHelper.Get_Cfg_Section_List();
        }
    }
}
