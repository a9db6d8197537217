namespace Dornelor
{
    /// <summary>
    /// Plain tree-node data with no logic; PID is not checked against any ID, and unset ints stay
    /// 0.
    /// </summary>
    public class MyTreeNode
    {

        public int ID { get; set; }

        public string NAME { get; set; }

        public int PID { get; set; }

        public int REALID { get; set; }

        public int TYPE { get; set; }

        public int SORT { get; set; }

        public string BAK { get; set; }
        /// <summary>
        /// 上下箭头的上年上月
        /// </summary>
        public int BAK2 { get; set; }
    }
}
