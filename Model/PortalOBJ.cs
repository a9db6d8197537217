using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// Aggregate data for the portal view. None of the lists are created here, so each stays null
    /// until assigned. planlist and tasklist both use PlanEx, while starplanlist uses plain Plan.
    /// Fields ending in _json hold text that is already serialized, so they pass through as strings
    /// rather than objects. Each chart is split across separate strings for codes, legend or x
    /// axis, and series. These are set independently, and nothing here keeps them consistent. Money
    /// figures such as TodayIn and TotalBalance are strings, so any formatting is applied before
    /// they are set. DiaryCharNum, DocCharNum and MsgCount stay ints and default to 0.
    /// </summary>
    public class PortalOBJ
    {
        /// <summary>
        /// 注册天数
        /// </summary>
        public int RegDays { get; set; }
        /// <summary>
        /// 上次登录时间
        /// </summary>
        public string BeforeLoginTime { get; set; }
        /// <summary>
        /// 任务
        /// </summary>
        public List<PlanEx> planlist { get; set; }
        /// <summary>
        /// 任务
        /// </summary>
        public List<PlanEx> tasklist { get; set; }
        /// <summary>
        /// 关注（星级）
        /// </summary>
        public List<Plan> starplanlist { get; set; }
        /// <summary>
        /// 日程
        /// </summary>
        public List<Events> eventlist { get; set; }
        /// <summary>
        /// 账单
        /// </summary>
        public List<Account> accountlist { get; set; }
        /// <summary>
        /// 笔记
        /// </summary>
        public List<Doc> doclist { get; set; }
        /// <summary>
        /// 人员
        /// </summary>
        public List<Person> personlist { get; set; }
        /// <summary>
        /// 最近访问
        /// </summary>
        public List<TKey> lastest_list { get; set; }
        /// <summary>
        /// （模块计划）图例
        /// </summary>
        public string jh_legend_json { get; set; }
        /// <summary>
        /// （模块计划）数据
        /// </summary>
        public string jh_series_data_json { get; set; }
        /// <summary>
        /// （模块手机）图例Code
        /// </summary>
        public string sj_legend_code_json { get; set; }
        /// <summary>
        /// （模块手机）图例
        /// </summary>
        public string sj_legend_json { get; set; }
        /// <summary>
        /// （模块手机）数据
        /// </summary>
        public string sj_series_data_json { get; set; }
        /// <summary>
        /// （模块支出）图例Code
        /// </summary>
        public string zc_legend_code_json { get; set; }
        /// <summary>
        /// （模块支出）图例
        /// </summary>
        public string zc_legend_json { get; set; }
        /// <summary>
        /// （模块支出）数据
        /// </summary>
        public string zc_series_data_json { get; set; }
        /// <summary>
        /// （模块睡眠）x轴数据
        /// </summary>
        public string sl_x_data_json { get; set; }
        /// <summary>
        /// （模块睡眠）系列数据
        /// </summary>
        public string sl_series_data_json { get; set; }
        /// <summary>
        /// （模块事件小类）x轴数据Code
        /// </summary>
        public string sjxl_x_code_json { get; set; }
        /// <summary>
        /// （模块事件小类）x轴数据
        /// </summary>
        public string sjxl_x_data_json { get; set; }
        /// <summary>
        /// （模块事件小类）系列数据
        /// </summary>
        public string sjxl_series_data_json { get; set; }
        /// <summary>
        /// （模块账本余额）x轴数据Code
        /// </summary>
        public string wd_x_code_json { get; set; }
        /// <summary>
        /// （模块账本余额）x轴数据
        /// </summary>
        public string wd_x_data_json { get; set; }
        /// <summary>
        /// （模块账本余额）系列数据
        /// </summary>
        public string wd_series_data_json { get; set; }

        /// <summary>
        /// 日记字符数量
        /// </summary>
        public int DiaryCharNum { get; set; }
        /// <summary>
        /// 计划工作量
        /// </summary>
        public string PlanWorkTime { get; set; }
        /// <summary>
        /// 今日收入
        /// </summary>
        public string TodayIn { get; set; }
        /// <summary>
        /// 今日支出
        /// </summary>
        public string TodayPay { get; set; }
        /// <summary>
        /// 本月收入
        /// </summary>
        public string ThisMonthIn { get; set; }
        /// <summary>
        /// 本月支出
        /// </summary>
        public string ThisMonthPay { get; set; }
        /// <summary>
        /// 今年收入
        /// </summary>
        public string ThisYearIn { get; set; }
        /// <summary>
        /// 今年支出
        /// </summary>
        public string ThisYearPay { get; set; }
        /// <summary>
        /// 总收入
        /// </summary>
        public string TotalIn { get; set; }
        /// <summary>
        /// 总支出
        /// </summary>
        public string TotalPay { get; set; }
        /// <summary>
        /// 总结余
        /// </summary>
        public string TotalBalance { get; set; }

        /// <summary>
        /// 文档字符数量
        /// </summary>
        public int DocCharNum { get; set; }

        /// <summary>
        /// 消息数量
        /// </summary>
        public int MsgCount { get; set; }
    }
}
