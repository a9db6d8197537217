/*
 * Routes each request by its optype parameter to one method on one of ten business objects. In all
 * but one case it passes the HttpContext, and that method reads the rest of the request and writes
 * the response itself. All ten objects are created on every request before the switch, whichever
 * branch runs. An optype with no matching case, or none at all, reaches the default branch, and
 * this class writes nothing. Each request gets a new handler instance because IsReusable returns
 * false.
 */
using System.Web;
using System.Web.SessionState;

using Dornelor;
using Business;
using Model;


using System.Web.Security;
using System.ServiceModel;

namespace fyyweb
{
    /// <summary>
    /// IRequiresSessionState gives this handler read/write session access. Without it,
    /// context.Session is null for the business methods called below.
    /// </summary>
    public class handler : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Instances are never reused, so this public field only ever holds the current request's
        /// optype.
        /// </summary>
        public string _Type = string.Empty; //请求子类型

        public void ProcessRequest(HttpContext context)
        {
            // All ten constructors run on every request, even though at most one object is used.
            PortalBIZ _portalbiz = new PortalBIZ();
            DiaryBIZ _diarybiz = new DiaryBIZ();
            DocBIZ _docbiz = new DocBIZ();
            PlanBIZ _planbiz = new PlanBIZ();
            EventBIZ _eventbiz = new EventBIZ();
            PersonBIZ _personbiz = new PersonBIZ();
            DicBIZ _dicbiz = new DicBIZ();
            AccountBIZ _accountbiz = new AccountBIZ();
            SettingBIZ _settingbiz = new SettingBIZ();
            ApiBIZ _apibiz = new ApiBIZ();

            // The Request indexer searches the query string, form, cookies and server variables in
            // turn. A missing optype gives null, which matches no case.
            _Type = context.Request["optype"];

            switch (_Type)
            {
                // Matches are exact and case-sensitive, so "Login" would reach default. C# rejects
                // duplicate case labels, so each optype maps to exactly one method, and case order
                // never changes which one runs.
                case "prelogin":
                    _portalbiz.PreLoginHND(context);
                    break;

                case "login":
                    _portalbiz.LoginHND(context);
                    break;

                case "logout":
                    _portalbiz.LogoutHND(context);
                    break;

                case "register":
                    _portalbiz.RegisterHND(context);
                    break;
                case "feedback":
                    _portalbiz.FeedbackHND(context);
                    break;
                case "send_updatepwd_checkemail":
                    _portalbiz.Send_Updatepwd_Checkemail(context);
                    break;
                case "send_checkemail":
                    _portalbiz.Send_Checkemail(context);
                    break;
                case "changepwd":
                    _portalbiz.ChangePwdHND(context);
                    break;
                case "search":
                    _portalbiz.SearchHND(context);
                    break;

                //日志
                case "search_diary":
                    _diarybiz.FetchDiaryList(context);
                    break;
                // The cld_ search and the plain diary search are separate methods and share
                // nothing here beyond the DiaryBIZ instance.
                case "cld_search_diary":
                    _diarybiz.FetchDiaryCld(context);
                    break;
                case "diaryadd":
                    _diarybiz.AddDiaryHND(context);
                    break;
                case "diaryview":
                    _diarybiz.ViewDiaryHND(context);
                    break;
                case "diarydel":
                    _diarybiz.DelDiaryHND(context);
                    break;
                // Import is split into two optypes, diaryimport and diaryimport_ok, routed to
                // different methods. The switch keeps no state between the two requests, so any
                // order between them is up to DiaryBIZ or the caller. The same pattern repeats for
                // plans, events, accounts, persons and documents.
                case "diaryimport":
                    _diarybiz.ImportDiaryHND(context);
                    break;
                case "diaryimport_ok":
                    _diarybiz.UploadDiaryOKHND(context);
                    break;
                case "diaryexport":
                    _diarybiz.DiaryExportHND(context);
                    break;
                case "fetch_diary_year": //fetch year statistic of diary
                    _diarybiz.FetchDiaryYear(context);
                    break;

                //文档
                case "upload":
                    _docbiz.UploadHND(context);
                    break;
                case "upload_ok":
                    _docbiz.UploadOKHND(context);
                    break;

                //计划
                case "search_plan":
                    _planbiz.FetchPlanList(context);
                    break;
                case "fetch_plan_year": //fetch year statistic of plan
                    _planbiz.FetchPlanYear(context);
                    break;
                case "planadd":
                    _planbiz.AddPlanHND(context);
                    break;
                case "planview":
                    _planbiz.ViewPlanHND(context);
                    break;
                case "plandel":
                    _planbiz.DelPlanHND(context);
                    break;
                case "planimport":
                    _planbiz.ImportPlanHND(context);
                    break;
                case "planimport_ok":
                    _planbiz.UploadPlanOKHND(context);
                    break;
                case "planexport":
                    _planbiz.PlanExportHND(context);
                    break;

                // These three still go to PlanBIZ, although they follow the import and export
                // cases.
                case "setplanstatus":
                    _planbiz.SetPlanStatusHND(context);
                    break;
                case "cld_search_plan":
                    _planbiz.FetchPlanCld(context);
                    break;
                case "fetch_today_todo":
                    _planbiz.FetchTodayTodoHND(context);
                    break;

                //事件
                case "search_event":
                    _eventbiz.FetchEventList(context);
                    break;
                // The xiangxian search is its own EventBIZ method, separate from the plain event
                // list.
                case "search_xiangxian_event":
                    _eventbiz.FetchXiangXianEventList(context);
                    break;
                case "fetch_event_year": //fetch year statistic of event
                    _eventbiz.FetchEventYear(context);
                    break;
                case "fetch_event_dic": //fetch event dic statistic 
                    _eventbiz.FetchEventDic(context);
                    break;

                case "eventadd":
                    _eventbiz.AddEventHND(context);
                    break;
                case "eventview":
                    _eventbiz.ViewEventsHND(context);
                    break;
                // These two sit among the event cases but are handled by PersonBIZ.
                case "fetch_person_year":
                    _personbiz.FetchPersonYear(context);
                    break;
                case "search_person":
                    _personbiz.FetchPersonList(context);
                    break;

                // Delete, import and export use the plural "events" spelling, unlike eventadd, and
                // callers must send it exactly.
                case "eventsdel":
                    _eventbiz.DelEventsHND(context);
                    break;
                case "eventsimport":
                    _eventbiz.ImportEventsHND(context);
                    break;
                case "eventsimport_ok":
                    _eventbiz.UploadEventsOKHND(context);
                    break;
                case "eventsexport":
                    _eventbiz.EventsExportHND(context);
                    break;
                case "cld_search_event":
                    _eventbiz.FetchEventCld(context);
                    break;



                //词典
                case "search_dic":
                    _dicbiz.FetchDicList(context);
                    break;
                case "dicadd":
                    _dicbiz.AddDicHND(context);
                    break;
                case "dicview":
                    _dicbiz.ViewDicHND(context);
                    break;
                case "dicdel":
                    _dicbiz.DelDicHND(context);
                    break;

                //设置
                case "userinfo_update":
                    _settingbiz.UpdateUserInfoHND(context);
                    break;
                case "view_diy":
                    _settingbiz.ViewDiyHND(context);
                    break;
                case "save_diy":
                    _settingbiz.SaveDiyHND(context);
                    break;
                case "pwdupdate":
                    _settingbiz.UpdatePWDHND(context);
                    break;

                //账目
                case "search_account":
                    _accountbiz.FetchAccountList(context);
                    break;
                case "fetch_account_dic":
                    _accountbiz.FetchAccountDic(context);
                    break;
                case "fetch_account_year":
                    _accountbiz.FetchAccountYear(context);
                    break;
                case "accountview":
                    _accountbiz.ViewAccountHND(context);
                    break;
                case "accountadd":
                    _accountbiz.AddAccountHND(context);
                    break;
                case "accountdel":
                    _accountbiz.DelAccountHND(context);
                    break;
                case "accountimport":
                    _accountbiz.ImportAccountHND(context);
                    break;
                case "accountimport_ok":
                    _accountbiz.UploadAccountOKHND(context);
                    break;
                case "accountexport":
                    _accountbiz.AccountExportHND(context);
                    break;
                // The report is computed by AccountCountHND and exported by a separate optype, so
                // building it and exporting it are two requests.
                case "accountreport":
                    _accountbiz.AccountCountHND(context);
                    break;
                case "accountreportexport":
                    _accountbiz.AccountReportExportHND(context);
                    break;
                case "fetch_account_chart":
                    _accountbiz.FetchAccountChart(context);
                    break;

                //人际关系
                case "personview":
                    _personbiz.ViewPersonHND(context);
                    break;
                case "personadd":
                    _personbiz.AddPersonHND(context);
                    break;
                case "persondel":
                    _personbiz.DelPersonHND(context);
                    break;
                // The team tree and team member optypes share PersonBIZ with the ordinary person
                // cases.
                case "search_team_tree":
                    _personbiz.FetchTeamTreeList(context);
                    break;
                case "personimport":
                    _personbiz.ImportPersonHND(context);
                    break;
                case "personimport_ok":
                    _personbiz.UploadPersonOKHND(context);
                    break;
                case "personexport":
                    _personbiz.PersonExportHND(context);
                    break;

                // Joining and acknowledging are separate requests, and this class keeps nothing
                // between them.
                case "join_friend":
                    _personbiz.JoinFriendHND(context);
                    break;

                case "join_friend_ack":
                    _personbiz.JoinFriendAckHND(context);
                    break;

                case "add_team_member":
                    _personbiz.AddTeamMemberHND(context);
                    break;

                case "del_team_member":
                    _personbiz.DelTeamMemberHND(context);
                    break;

                //日志
                case "search_log":
                    _settingbiz.FetchLogList(context);
                    break;
                case "logview":
                    _settingbiz.ViewLogHND(context);
                    break;

                //消息
                case "search_message":
                    _settingbiz.FetchMessageList(context);
                    break;
                case "fetch_message_year": //fetch year statistic of message
                    _settingbiz.FetchMessageYear(context);
                    break;

                //文档

                case "fetch_doc_year": //fetch year statistic of doc
                    _docbiz.FetchDocYear(context);
                    break;
                case "search_doc":
                    _docbiz.FetchDocList(context);
                    break;
                case "search_dic_doc":
                    _docbiz.FetchDicDocList(context);
                    break;
                // Attachment listing, delete and download go through DocBIZ. download.aspx
                // separately streams an attachment looked up by id.
                case "search_affix":
                    _docbiz.FetchAffixList(context);
                    break;
                case "fetch_affix_year":
                    _docbiz.FetchAffixYear(context);
                    break;
                case "affixdel":
                    _docbiz.DelAffixHND(context);
                    break;
                case "affixdown":
                    _docbiz.AffixDownHND(context);
                    break;
                case "docadd":
                    _docbiz.AddDocHND(context);
                    break;
                case "docview":
                    _docbiz.ViewDocHND(context);
                    break;
                case "docdel":
                    _docbiz.DelDocHND(context);
                    break;
                case "docimport":
                    _docbiz.ImportDocHND(context);
                    break;
                case "docimport_ok":
                    _docbiz.UploadDocOKHND(context);
                    break;
                case "docexport":
                    _docbiz.DocExportHND(context);
                    break;

                //api
                case "api_login": //api获取token
                    _apibiz.LoginHND(context);
                    break;
                case "api_sso": //api单点登录
                    _apibiz.SSO(context);
                    break;
                case "api_add_plan":
                    _apibiz.AddPlanHND(context);
                    break;
                case "api_fetch_plan":
                    _apibiz.FetchPlanHND(context);
                    break;
                case "api_fetch_event":
                    _apibiz.FetchEventHND(context);
                    break;

                //portal
                case "fetch_portalobj":
                    _portalbiz.FetchPortalObjHND(context);
                    break;

                // Both export formats are DocBIZ methods, reached only through these two optypes.
                case "exportdocx":
                    _docbiz.ExportDocxHND(context);
                    break;
                case "exportpdf":
                    _docbiz.ExportPdfHND(context);
                    break;

                // This is the one call that gets no HttpContext, so it receives no request data
                // through an argument.
                case "fetch_lastest_access":
                    _settingbiz.FetchLastestAccess();
                    break;
                // Unknown or missing optypes end here, and the client gets an empty body from this
                // class.
                default:
                    break;
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request, so _Type is never
        /// shared.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
