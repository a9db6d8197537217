/*
 * Declares the Plan row type and PlanEx, a copy of a Plan with extra display fields. PlanEx's
 * constructor copies every stored property from the given plan. It then compares ENDTIME with the
 * current local time to fill CountTime with a remaining or overdue text and Status with 1 or 2.
 * The constructor does not set the other PlanEx fields. JsonIgnore marks the Plan properties that
 * Newtonsoft.Json leaves out when serializing.
 */
namespace Model
{
    using Newtonsoft.Json;
    using System;
    using Fdb.Common;

    /// <summary>
    /// Plan:计划任务
    /// </summary>
    public class Plan
    {
        /// <summary>
        /// ID and the other JsonIgnore properties stay database columns but are left out of JSON,
        /// for PlanEx objects as well.
        /// </summary>
        [DbKey]
        [JsonIgnore]
        public Int64 ID { get; set; }
        public String PLANGUID { get; set; }
        public String PPLANGUID { get; set; }
        [JsonIgnore]
        public Int32? PID { get; set; }
        public String PLANNAME { get; set; }
        public String CONTENT { get; set; }
        [JsonIgnore]
        public String CONTENT2 { get; set; }
        [JsonIgnore]
        public Int32? ISTX { get; set; }
        [JsonIgnore]
        public Int32? STAR { get; set; }
        public Int32? ISLABEL { get; set; }
        public DateTime? STARTTIME { get; set; }
        public DateTime? ENDTIME { get; set; }
        [JsonIgnore]
        public DateTime? REALSTARTTIME { get; set; }
        [JsonIgnore]
        public DateTime? REALENDTIME { get; set; }
        public String PRIORIRY_CODE { get; set; }
        public String PLANTYPE { get; set; }
        public String PLANSTATUS { get; set; }
        [JsonIgnore]
        public Int32? WORKTIME { get; set; }
        [JsonIgnore]
        public String AFFIXGUID { get; set; }
        [JsonIgnore]
        public Int32? USERID { get; set; }
        public DateTime? ADDTIME { get; set; }
        public DateTime? EDITTIME { get; set; }
    }

    /// <summary>
    /// (扩展：用dotNet语言)Plan:计划任务
    /// </summary>
    public class PlanEx : Plan
    {
        /// <summary>
        /// Countdown text set by the constructor; empty when ENDTIME is null.
        /// </summary>
        public string CountTime { get; set; }

        /// <summary>
        /// 1 while time remains, 2 once due or overdue; stays 0 when ENDTIME is null.
        /// </summary>
        public int Status { get; set; }
        public string PLANTYPETEXT { get; set; }
        public string ZXRIDS { get; set; }
        public string ZXRNAMES { get; set; }
        public string CYRIDS { get; set; }
        public string CYRNAMES { get; set; }
        public int OPTYPE { get; set; }
        /// <summary>
        /// plan must not be null, since each property is read from it; a column added to Plan needs
        /// a matching copy line here.
        /// </summary>
        public PlanEx(Plan plan)
        {
            ID = plan.ID;
            PLANGUID = plan.PLANGUID;
            PPLANGUID = plan.PPLANGUID;
            PID = plan.PID;
            PLANNAME = plan.PLANNAME;
            CONTENT = plan.CONTENT;
            CONTENT2 = plan.CONTENT2;
            ISTX = plan.ISTX;
            STAR = plan.STAR;
            ISLABEL = plan.ISLABEL;
            STARTTIME = plan.STARTTIME;
            ENDTIME = plan.ENDTIME;
            REALSTARTTIME = plan.REALSTARTTIME;
            REALENDTIME = plan.REALENDTIME;
            PRIORIRY_CODE = plan.PRIORIRY_CODE;
            PLANTYPE = plan.PLANTYPE;
            PLANSTATUS = plan.PLANSTATUS;
            WORKTIME = plan.WORKTIME;
            AFFIXGUID = plan.AFFIXGUID;
            USERID = plan.USERID;
            ADDTIME = plan.ADDTIME;
            EDITTIME = plan.EDITTIME;
            if (ENDTIME != null)
            {
                // TimeSpan's Days, Hours and Minutes are truncated parts that share the sign of
                // the whole span, and seconds are ignored.
                TimeSpan ts = ENDTIME.Value.Subtract(DateTime.Now);//计算剩余时间
                int day = ts.Days;//剩余日期
                int hours = ts.Hours;//剩余时
                int min = ts.Minutes;//剩余分
                // Days decides first: 2 days 5 hours left gives a remaining text of 2 days with
                // Status 1, and 1 day 3 hours past gives overdue 1 day with Status 2.
                if (day > 0)
                {
                    CountTime = "剩余" + day + "天";
                    Status = 1;
                }
                else if (day < 0)
                {
                    day = day * (-1);
                    CountTime = "超期" + day + "天";
                    Status = 2;
                }
                else if (hours != 0)
                {
                    // Reached only when less than a whole day separates the times; 3 hours past
                    // gives Days 0 and Hours -3, so overdue 3 hours.
                    if (hours < 0)
                    {
                        hours = hours * (-1);
                        CountTime = "超期" + hours + "小时";
                        Status = 2;
                    }
                    else
                    {
                        CountTime = "剩余" + hours + "小时";
                        Status = 1;
                    }
                }
                else if (min > 0)
                {
                    // With Days and Hours both zero, positive Minutes means under an hour is left,
                    // for example 40 minutes.
                    CountTime = "剩余" + min + "分钟";
                    Status = 1;
                }
                else if (min == 0)
                {
                    // Minutes 0 means under a minute either side of ENDTIME, which counts as due
                    // with Status 2.
                    CountTime = "到期";
                    Status = 2;
                }
                else
                {
                    // Only negative Minutes reach here, for example 25 minutes past ENDTIME, and
                    // the sign is flipped for the text.
                    min = min * (-1);
                    CountTime = "超期" + min + "分钟";
                    Status = 2;
                }
            }
            else
            {
                CountTime = string.Empty;
            }
        }
    }
}
