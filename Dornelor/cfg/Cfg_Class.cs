/*
 * Data shapes for a configuration section: a Cfg_Section holds one Cfg_Ds, whose HeaderList
 * describes the columns and whose RowList holds rows of Cfg_Field, each a column definition plus
 * its value.
 */
using System.Collections.Generic;

namespace Dornelor
{
    //对应config.Cfg_Field_Define
    public class Cfg_Field_Define
    {
        public string name { get; set; }
        public int type { get; set; }
        public string iskey { get; set; }
        public string isprimary { get; set; }
        public string emptyable { get; set; }
        public string viewable { get; set; }
        public int width { get; set; }
        public string validate { get; set; }
        public string remark { get; set; }
    }

    //对应config.Cfg_Field
    public class Cfg_Field : Cfg_Field_Define
    {
        public string value { get; set; }
    }

    //表行
    public class Cfg_Row
    {
        public List<Cfg_Field> FieldList { get; set; }
        /// <summary>
        /// Each row starts with an empty field list, so callers can add fields at once. Cfg_Ds has
        /// no such constructor, so its lists stay null until they are assigned.
        /// </summary>
        public Cfg_Row()
        {
            FieldList = new List<Cfg_Field>();
        }
    }
    //表DataSet
    public class Cfg_Ds
    {
        public List<Cfg_Field_Define> HeaderList { get; set; }
        public List<Cfg_Row> RowList { get; set; }
    }
    //程序段
    public class Cfg_Section
    {
        public string Name { get; set; }
        public string Tag { get; set; }
        public string Mode { get; set; }
        public string Test { get; set; }

        public Cfg_Ds Cfg_Ds { get; set; }
    }
}
