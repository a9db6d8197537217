/*
 * A reply to a data-map fetch: the points, the current and registration years, the small-type
 * name, and success and error fields. toJson uses JsonHelper.SerializeObject, which omits null
 * members, so a null DataMapList or SmallTypeName is absent from the output rather than written as
 * null.
 */
using System.Collections.Generic;

namespace Model
{
    public class ResponseFetchDataMap
    {
        public List<DataMap> DataMapList { get; set; }
        /// <summary>
        /// 今年
        /// </summary>
        public int NowYear { get; set; }
        /// <summary>
        /// 注册年份
        /// </summary>
        public int RegisterYear { get; set; }
        public string SmallTypeName { get; set; }
        public bool Result { get; set; }
        public string ErrorString { get; set; }

        #region 序列化Json 

        public string toJson()
        {
            return JsonHelper.SerializeObject(this);
        }

        #endregion
    }
}
