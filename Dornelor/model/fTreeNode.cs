/*
 * Serializable tree node record that links to its parent through PID and to a business record
 * through BizID. It also carries display data (name, icon, open flag) plus a node type, a parent
 * type and a sort number. Every property only wraps its private backing field, so numbers default
 * to 0 and strings to empty unless set.
 */
using System;

namespace Dornelor
{
    /// <summary>
    /// Serializers that store fields, such as BinaryFormatter, record the private backing fields,
    /// so renaming them changes the serialized form.
    /// </summary>
    [Serializable]
    public class fTreeNode
    {
        #region 基础属性
        private long _ID = 0;
        //节点ID
        public long Id
        {
            get { return _ID; }
            set { _ID = value; }
        }
        private long _BizID = 0;
        //对应业务ID
        public long BizID
        {
            get { return _BizID; }
            set { _BizID = value; }
        }
        private long _PID = 0;
        //父节点ID
        public long PID
        {
            get { return _PID; }
            set { _PID = value; }
        }
        private string _Name = string.Empty;
        //节点名称
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Icon = string.Empty;
        //节点展示图标
        public string Icon
        {
            get { return _Icon; }
            set { _Icon = value; }
        }
        private int _Type = 0;
        //节点类型
        public int Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
        private int _ParentType = 0;
        //父节点类型
        public int ParentType
        {
            get { return _ParentType; }
            set { _ParentType = value; }
        }
        private int _Sortno = 0;
        //分类排序
        public int Sortno
        {
            get { return _Sortno; }
            set { _Sortno = value; }
        }
        /// <summary>
        /// Holds the text "true" rather than a bool, so consumers have to compare strings.
        /// </summary>
        private string _IsOpen = "true";
        public string IsOpen
        {
            get { return _IsOpen; }
            set { _IsOpen = value; }
        }
        private string _More = string.Empty;
        //更多信息
        public string More
        {
            get { return _More; }
            set { _More = value; }
        }
        #endregion
    }
}
