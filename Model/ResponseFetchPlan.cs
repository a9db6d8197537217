/*
 * A reply carrying a list of Plan objects with Result and ErrorString, each kept in an explicit
 * backing field. toJson serializes through JsonHelper.SerializeObject, which skips null members,
 * so a reply without plans omits PlanList. Dates in the plans are written in Json.NET's default
 * ISO format.
 */
using System.Collections.Generic;

namespace Model
{
    public class ResponseFetchPlan
    {
        private List<Plan> _PlanList;
        public List<Plan> PlanList
        {
            get { return _PlanList; }
            set { _PlanList = value; }
        }

        private bool _result;
        public bool Result
        {
            get { return _result; }
            set { _result = value; }
        }
        private string _errorString;
        public string ErrorString
        {
            get { return _errorString; }
            set { _errorString = value; }
        }
                
        #region 序列化Json 

        public string toJson()
        {
            return JsonHelper.SerializeObject(this);
        }

        #endregion
    }
}
