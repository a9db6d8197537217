/*
 * A request body with a token and the plans to add. ToObj parses it through JsonHelper, so JSON
 * property names must match these members, ignoring case.
 */
using System.Collections.Generic;

namespace Model
{
    public class RequestAddPlan
    {
        public string TOKEN { get; set; }
        public List<Plan> PlanList { get; set; }

        public static RequestAddPlan ToObj(string json)
        {
            return JsonHelper.DeserializeJsonToObject<RequestAddPlan>(json);
        }
    }
}
