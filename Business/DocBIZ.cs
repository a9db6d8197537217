/*
 * Serves the document module's web requests: listing, viewing, saving, deleting, importing from
 * Excel and exporting to Word or PDF the rows of the doc table, and uploading, merging, listing,
 * downloading and deleting attached files kept in the affix table. Each handler reads named values
 * from the HTTP request and scopes its queries to the user returned by SessionBIZ.FetchCurrUser.
 * Most handlers report through a Result object that is serialized to JSON, with any exception
 * turned into Success=false plus the exception text. Viewing rights come from document ownership,
 * the document's AUTHTYPE code and the auth records kept by SettingBIZ. Uploaded files land in
 * ~/Affix/file; chunked uploads are merged there by UploadOK and FileMerge before an affix row is
 * written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using Dornelor;
using Fdb.Common;
using System.Web;
using System.Data;
using System.Drawing;

namespace Business
{
    /// <summary>
    /// Handler class for documents and attachments; each public method takes the current
    /// HttpContext, and the ...HND methods write a JSON response while their partner methods return
    /// a Result that other code can reuse.
    /// </summary>
    public class DocBIZ
    {
        /// <summary>
        /// One database context per DocBIZ instance, opened with the "fyydbconn" connection name
        /// and shared by every method below, including the lookups on the Plan, Diary, Events,
        /// Account, Users and RequestData sets.
        /// </summary>
        public Callano_DbContext _Callano_DbContext = new Callano_DbContext("fyydbconn");
        public DicBIZ _DicBIZ = new DicBIZ();
        public SettingBIZ _SettingBIZ = new SettingBIZ();
        /// <summary>
        /// Rows per page for the paged lists; it is used both to size the query and to report
        /// PageSize back to the client.
        /// </summary>
        public int _PageSize = 20;

        /// <summary>
        /// Returns the attachment with the given numeric id only when it belongs to the session
        /// user, and null otherwise.
        /// </summary>
        public Affix GetAffix(string fileid)
        {
            Affix affix = new Affix();
            // Convert.ToInt32 returns 0 for a null id and throws FormatException for non-numeric
            // text; neither case is caught here, so the caller sees the exception.
            int affixId = Convert.ToInt32(fileid);
            // The empty Affix made above is discarded here, so a missing row also yields null.
            affix = _Callano_DbContext.Affix.Fetch(affixId);
            if (affix != null)
            {
                // An affix owned by someone else is hidden by returning null, the same answer as
                // for a missing row, so the caller cannot tell the two apart.
                if (affix.USERID != Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID))
                {
                    return null;
                }
            }
            return affix;
        }

        /// <summary>
        /// Writes the distinct years in which the session user added documents, as IKey items whose
        /// name is the constant '0' and whose value is the year.
        /// </summary>
        public void FetchDocYear(HttpContext context)
        {
            Result<IKey> result = new Result<IKey>();
            try
            {
                // The user id is joined straight into the SQL text; the query runs through the
                // Events set, but the SQL itself names the doc table, so the set used only
                // supplies FetchDataTable.
                string sql = "select distinct '0' name,year(addtime) value from doc where userid=" + SessionBIZ.FetchCurrUser().ID;
                // ModelConvertHelper maps the DataTable columns name and value onto IKey by column
                // name, so renaming either alias in the SQL breaks the mapping.
                List<IKey> iKeyLst = ModelConvertHelper<IKey>.ConvertToModel(_Callano_DbContext.Events.FetchDataTable(sql)).ToList();
                result.Data = iKeyLst;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));
        }

        /// <summary>
        /// JSON wrapper around FetchDoc; dates are serialized as "yyyy-MM-dd HH:mm".
        /// </summary>
        public void ViewDocHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(FetchDoc(context), "yyyy-MM-dd HH:mm"));
        }

        /// <summary>
        /// Loads one document plus its type text, linked plan and auth list, and decides the
        /// caller's access level. Result.Reserve carries that level: "0" for the owner (or for a
        /// non-owner with no matching auth record), "1" for AUTHTYPE 2, "2" for AUTHTYPE 3, or the
        /// OPTYPE of the stored auth record for any other type. Result.MSG carries the auth list as
        /// a JSON string and Data holds exactly one DocEX on success.
        /// </summary>
        public Result<DocEX> FetchDoc(HttpContext context)
        {
            Result<DocEX> result = new Result<DocEX>();
            // Clients must send this exact key; the value "1" switches to the
            // default-authorization template lookup below instead of a GUID lookup.
            string READ_DEFAULTAUTH = context.Request["RAED_DEFAULT_AUTH"];
            string view = context.Request["TYPE"];
            string docguid = context.Request["GUID"];
            Doc doc = new Doc();

            try
            {
                // Reserve starts as the owner level and is only raised in the non-owner branch
                // below.
                result.Reserve = "0"; // 默认创建该内容的人
                if (READ_DEFAULTAUTH != "1")
                {
                    if (string.IsNullOrEmpty(docguid))
                    {
                        result.Success = false;
                        result.ErrorString = "缺少参数！";
                        return result;
                    }

                    doc = _Callano_DbContext.Doc.Fetch(new Doc { DOCGUID = docguid });
                    if (doc == null)
                    {
                        result.Success = false;
                        result.ErrorString = "未找到！";
                        return result;
                    }

                    // Ownership skips every rights check; only non-owners go through the AUTHTYPE
                    // cases.
                    if (doc.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        // 2、3 查看权限
                        if (doc.AUTHTYPE == 1)
                        {
                            // AUTHTYPE 1 refuses every non-owner outright.
                            result.Success = false;
                            result.ErrorString = "无权访问！";
                            return result;
                        }
                        else if (doc.AUTHTYPE == 2)
                        {
                            result.Reserve = "1"; //指定员工
                        }
                        else if (doc.AUTHTYPE == 3)
                        {
                            result.Reserve = "2"; //全部员工
                        }
                        else
                        {
                            // Any AUTHTYPE other than 1, 2 or 3 (for example 4 or an unset 0)
                            // needs SettingBIZ to confirm that this user may see this record of
                            // the DOC module.
                            if (!_SettingBIZ.IS_Data_Viewable((int)MODULE.DOC, Dornelor.ConvertExt.ToInt(doc.ID)))
                            {
                                result.Success = false;
                                result.ErrorString = "无权访问！";
                                return result;
                            }

                            // When no auth record is found Reserve stays "0", so a permitted
                            // non-owner is then treated like the owner for the type-text lookup
                            // below.
                            Auth auth = _SettingBIZ.FetchAuth((int)MODULE.DOC, Dornelor.ConvertExt.ToInt(doc.ID));
                            if (auth != null)
                            {
                                // For example an auth record with OPTYPE 1 makes Reserve "1", and
                                // one with OPTYPE 2 makes it "2", which is the only level that
                                // passes the TYPE=1 check below.
                                result.Reserve = Dornelor.ConvertExt.ToInt(auth.OPTYPE).ToString();
                            }
                        }

                        // 设置查看
                        if (view == "1" && result.Reserve != "2")
                        {
                            // Reached when TYPE=1 is requested by a non-owner whose level is not
                            // "2"; only AUTHTYPE 3, or an auth record with OPTYPE 2, lets another
                            // user through this view.
                            result.Success = false;
                            result.ErrorString = "无权访问！";
                            return result;
                        }
                    }
                }
                else
                {
                    // Default-authorization mode: fetches the session user's own document flagged
                    // ISDEFAULTAUTH=1, which AddDoc keeps to at most one per user.
                    doc = _Callano_DbContext.Doc.Fetch(new Doc { ISDEFAULTAUTH = 1, USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID) });
                    if (doc == null)
                    {
                        // A missing default is not an error: Success stays true with an empty JSON
                        // array in MSG and no Data, so the client can fall back to no preset
                        // rights.
                        result.Success = true;
                        result.ErrorString = "未设置默认授权！";
                        result.MSG = "[]";
                        return result;
                    }
                }

                DocEX docex = new DocEX(doc);
                // Level "0" resolves the WJLX type code without naming a user, while every other
                // level passes the document owner's USERID so the text is resolved against the
                // owner rather than the viewer.
                if (result.Reserve == "0")
                {
                    Dic dic = _DicBIZ.FetchDicByCode("WJLX", doc.DOCTYPE);
                    if (dic != null)
                    {
                        docex.DOCTYPETEXT = dic.DICNAME;
                    }
                }
                else
                {
                    Dic dic = _DicBIZ.FetchDic(Dornelor.ConvertExt.ToInt(doc.USERID), "WJLX", doc.DOCTYPE);
                    if (dic != null)
                    {
                        docex.DOCTYPETEXT = dic.DICNAME;
                    }
                }

                // Only a non-null PLANID triggers the lookup; a plan that no longer exists leaves
                // PLANGUID and PLANNAME unset.
                if (doc.PLANID != null)
                {
                    Plan plan = _Callano_DbContext.Plan.Fetch(Convert.ToInt32(doc.PLANID));
                    if (plan != null)
                    {
                        docex.PLANGUID = plan.PLANGUID;
                        docex.PLANNAME = plan.PLANNAME;
                    }
                }

                // The auth entries for this document are sent as a JSON string inside MSG rather
                // than in Data, so the client must parse MSG a second time.
                List<AUTH_JS_JSON> mydocAuthLst = _SettingBIZ.Fetch_Auth_List((int)MODULE.DOC, Dornelor.ConvertExt.ToInt(doc.ID));
                result.Success = true;
                result.MSG = Dornelor.JsonHelper.SerializeObject(mydocAuthLst);
                result.Data = new List<DocEX>();
                result.Data.Add(docex);
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// Writes a flat tree for the session user's documents: one folder node per WJLX dictionary
        /// entry, followed by one leaf per matching document whose PID points at its type's folder.
        /// Filters are YEAR, MONTH and DAY of ADDTIME, KEYWORD in title or plain-text content,
        /// DOCTYPE, and PLANGUID.
        /// </summary>
        public void FetchDicDocList(HttpContext context)
        {
            string year = context.Request["YEAR"];
            string month = context.Request["MONTH"];
            string day = context.Request["DAY"];
            string keyword = context.Request["KEYWORD"];
            string doctype = context.Request["DOCTYPE"];
            string plan_guid = context.Request["PLANGUID"];

            Result<MyTreeNode> result = new Result<MyTreeNode>();
            result.Data = new List<MyTreeNode>();
            try
            {
                Doc model = new Doc();
                
                // Only the session user's own documents are listed, through the model's USERID.
                model.USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                if (!string.IsNullOrEmpty(keyword))
                {
                    // The keyword is wrapped in % on both sides so it matches anywhere in TITLE or
                    // in the plain-text CONTENT2.
                    model.TITLE = "%" + keyword + "%";
                    model.CONTENT2 = "%" + keyword + "%";
                }

                // Date and plan filters are collected here as raw SQL joined with " and "; for
                // example YEAR=2023 and MONTH=5 give "year(ADDTIME)=2023 and month(ADDTIME)=5".
                string strWhere = string.Empty;
                if (!string.IsNullOrEmpty(doctype))
                {
                    model.DOCTYPE = doctype; //作为参数查询
                }

                if (!string.IsNullOrEmpty(year))
                {
                    if (!string.IsNullOrEmpty(strWhere))
                    {
                        strWhere += " and ";
                    }
                    // Convert.ToInt32 throws on non-numeric input, and the outer catch then
                    // reports Success=false with the exception text.
                    strWhere += "year(ADDTIME)=" + Convert.ToInt32(year);
                }
                if (!string.IsNullOrEmpty(month))
                {
                    if (!string.IsNullOrEmpty(strWhere))
                    {
                        strWhere += " and ";
                    }
                    strWhere += "month(ADDTIME)=" + Convert.ToInt32(month);
                }
                if (!string.IsNullOrEmpty(day))
                {
                    if (!string.IsNullOrEmpty(strWhere))
                    {
                        strWhere += " and ";
                    }
                    strWhere += "day(ADDTIME)=" + Convert.ToInt32(day);
                }
                if (!string.IsNullOrEmpty(plan_guid))
                {
                    // Any error while resolving the plan is swallowed, so a bad PLANGUID just
                    // drops the plan filter instead of failing the list.
                    try
                    {
                        Plan plan = _Callano_DbContext.Plan.Fetch(new Plan { PLANGUID = plan_guid });
                        if (plan != null)
                        {
                            if (!string.IsNullOrEmpty(strWhere))
                            {
                                strWhere += " and ";
                            }
                            // The plan filter goes by the numeric plan ID, which is what the doc
                            // table stores in PLANID.
                            strWhere += " PLANID=" + Dornelor.ConvertExt.ToInt(plan.ID);
                        }
                    }
                    catch
                    { }
                }


                // Every WJLX entry becomes a folder, even when no document of that type matches
                // the filters.
                List<Dic> diclst = _DicBIZ.FetchDicList("WJLX");
                List<Doc> doclst = _Callano_DbContext.Doc.FetchList(model, strWhere);
                foreach (Dic d in diclst)
                {
                    MyTreeNode node = new MyTreeNode();
                    node.ID = Dornelor.ConvertExt.ToInt(d.ID);
                    node.REALID = Dornelor.ConvertExt.ToInt(d.ID);
                    node.NAME = d.DICNAME;
                    node.PID = Dornelor.ConvertExt.ToInt(d.PID);
                    // TYPE 0 marks a folder node; BAK carries the dictionary code so the client
                    // can filter by DOCTYPE.
                    node.TYPE = 0;
                    node.BAK = d.DICCODE;
                    result.Data.Add(node);
                }

                // Document leaves get IDs -1, -2, -3 and so on so they cannot clash with the
                // positive dictionary IDs used by folders; REALID keeps the real doc ID.
                int tempid = 1;
                foreach (Doc doc in doclst)
                {
                    MyTreeNode node = new MyTreeNode();
                    node.ID = -1 * tempid;
                    node.REALID = Dornelor.ConvertExt.ToInt(doc.ID);
                    node.NAME = doc.TITLE;
                    node.BAK = doc.DOCGUID;
                    // A document whose DOCTYPE matches no dictionary code gets its PID from a
                    // blank Dic, so it is not attached to any listed folder.
                    Dic d = diclst.FirstOrDefault(p => p.DICCODE == doc.DOCTYPE);
                    if (d == null)
                    {
                        d = new Dic();
                    }
                    node.PID = Dornelor.ConvertExt.ToInt(d.ID);
                    // TYPE 1 marks a document leaf; BAK carries its DOCGUID for opening it with
                    // FetchDoc.
                    node.TYPE = 1;
                    result.Data.Add(node);
                    tempid++;
                }

                result.Success = true;
                // Total counts only the documents, not the folder nodes added before them.
                result.Total = doclst.Count;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm"));
        }

        /// <summary>
        /// Writes one page of documents as DocEX rows with type text, owner name and an OPTYPE
        /// access code. FW=2 widens the list from the user's own documents to every document they
        /// may see, optionally narrowed to one member with MEMID; sorting, keyword, type, year,
        /// month and plan filters apply in both modes.
        /// </summary>
        public void FetchDocList(HttpContext context)
        {
            Result<DocEX> result = new Result<DocEX>();
            result.Data = new List<DocEX>();

            try
            {
                string year = context.Request["YEAR"];
                string month = context.Request["MONTH"];
                string pageindex = context.Request["PAGEINDEX"];
                string keyword = context.Request["KEYWORD"];
                string doctype = context.Request["DOCTYPE"];
                string memid = context.Request["MEMID"];
                string fw = context.Request["FW"];
                string plan_guid = context.Request["PLANGUID"];

                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];

                PagedQuery pq = new PagedQuery();
                pq.IdField = "ID";
                // An empty PAGEINDEX means page 1; the index is 1-based.
                pq.PageIndex = string.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);
                pq.PageSize = _PageSize;

                // ORDERBY 1 to 5 picks the column (title, type, plain-text content, edit time,
                // owner), and ORDERTYPE "0" means descending while anything else is ascending; for
                // example ORDERBY=4, ORDERTYPE=0 gives "EDITTIME  desc".
                if (!string.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            pq.SortClause = "TITLE ";
                            break;
                        case "2":
                            pq.SortClause = "DOCTYPE ";
                            break;
                        case "3":
                            pq.SortClause = "CONTENT2 ";
                            break;
                        case "4":
                            pq.SortClause = "EDITTIME  ";
                            break;
                        case "5":
                            pq.SortClause = "USERID  ";
                            break;
                    }
                    // A value outside 1 to 5 sets no column, so only the direction is appended to
                    // whatever SortClause already held.
                    pq.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    // Without ORDERBY the newest documents come first, and documents added at the
                    // same moment are ordered by owner.
                    pq.SortClause = @"ADDTIME desc,USERID asc";
                }

                Doc model = new Doc();
                if (!string.IsNullOrEmpty(keyword))
                {
                    // Keyword matching is the same as in FetchDicDocList: % on both sides, against
                    // TITLE and CONTENT2.
                    model.TITLE = "%" + keyword + "%";
                    model.CONTENT2 = "%" + keyword + "%";
                }
                if (!string.IsNullOrEmpty(doctype))
                {
                    if (!string.IsNullOrEmpty(pq.WhereClause))
                    {
                        pq.WhereClause += " and ";
                    }
                    model.DOCTYPE = doctype;
                }

                if (!string.IsNullOrEmpty(year))
                {
                    pq.WhereClause += "year(ADDTIME)=" + Convert.ToInt32(year);
                }
                if (!string.IsNullOrEmpty(month))
                {
                    if (!string.IsNullOrEmpty(pq.WhereClause))
                    {
                        pq.WhereClause += " and ";
                    }
                    pq.WhereClause += "month(ADDTIME)=" + Convert.ToInt32(month);
                }
                if (!string.IsNullOrEmpty(plan_guid))
                {
                    try
                    {
                        Plan plan = _Callano_DbContext.Plan.Fetch(new Plan { PLANGUID = plan_guid });
                        if (plan != null)
                        {
                            if (!string.IsNullOrEmpty(pq.WhereClause))
                            {
                                pq.WhereClause += " and ";
                            }
                            pq.WhereClause += " PLANID=" + Dornelor.ConvertExt.ToInt(plan.ID);
                        }
                    }
                    catch 
                    { }
                }

                //查看模式  1按组 2全部
                if (fw == "2")
                {
                    if (!string.IsNullOrEmpty(pq.WhereClause))
                    {
                        pq.WhereClause += " AND ";
                    }
                    // The widened view admits a row if the user owns it, or its AUTHTYPE is 2 or
                    // 3, or it is AUTHTYPE 4 and passes the auth condition from SettingBIZ;
                    // everything is wrapped in one pair of parentheses so it combines with the
                    // earlier filters by AND.
                    pq.WhereClause += " (userid=" + SessionBIZ.FetchCurrUser().ID + " OR";
                    pq.WhereClause += " authtype=2 OR";
                    pq.WhereClause += " authtype=3 OR";
                    pq.WhereClause += " (authtype=4 AND";
                    // The BuildAuthWhere text is appended directly after "AND", so it must supply
                    // its own leading space or parenthesis to stay valid SQL.
                    pq.WhereClause += _SettingBIZ.BuildAuthWhere((int)MODULE.DOC) + "))";

                    if (!string.IsNullOrEmpty(memid))
                    {
                        // MEMID is a person ID; it is mapped to a user through the shared
                        // usercode, and when no user matches, the owner filter is simply not
                        // added.
                        Users u = _Callano_DbContext.Users.Fetch("select * from users where usercode=(select usercode from person where id=" + Convert.ToInt32(memid) + ")");
                        if (u != null)
                        {
                            pq.WhereClause += " and userid=" + Dornelor.ConvertExt.ToInt(u.ID);
                        }
                    }
                }
                else
                {
                    // Any FW other than "2" restricts the list to the session user's own
                    // documents.
                    model.USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                }

                // All auth records of the DOC module are loaded once here and matched to each row
                // in memory by DATAID.
                List<Auth> auths = _SettingBIZ.FetchAuthList((int)MODULE.DOC);
                List<Doc> doclst = _Callano_DbContext.Doc.FetchPageList(model, pq);
                foreach (Doc doc in doclst)
                {
                    // Each row costs one dictionary lookup and one user lookup; an unmatched type
                    // leaves DOCTYPEGUID and DOCTYPETEXT empty through the blank Dic.
                    Dic dic = _DicBIZ.FetchDic(Dornelor.ConvertExt.ToInt(doc.USERID), "WJLX", 0, doc.DOCTYPE);
                    if (dic == null)
                    {
                        dic = new Dic();
                    }
                    DocEX docex = new DocEX(doc);
                    docex.DOCTYPEGUID = dic.DICCODE;
                    docex.DOCTYPETEXT = dic.DICNAME;

                    Users user = _Callano_DbContext.Users.Fetch(Dornelor.ConvertExt.ToInt(doc.USERID));
                    if (user != null)
                    {
                        docex.USERNAME = user.USERNAME;
                    }

                    // OPTYPE tells the client what this user may do with the row: 0 for the owner,
                    // -1 for AUTHTYPE 1, 1 for AUTHTYPE 2, 2 for AUTHTYPE 3, otherwise the OPTYPE
                    // of the matching auth record.
                    if (docex.USERID == Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID))
                    {
                        docex.OPTYPE = 0; //忽略
                    }
                    else
                    {
                        if (docex.AUTHTYPE == 1)
                        {
                            docex.OPTYPE = -1; //禁止上面指定了此人查看 
                        }
                        else if (docex.AUTHTYPE == 2)
                        {
                            docex.OPTYPE = 1; //指定哪些人查看
                        }
                        else if (docex.AUTHTYPE == 3)
                        {
                            docex.OPTYPE = 2; //公开
                        }
                        else
                        { //指定部门
                            Auth auth = auths.FirstOrDefault(p =>
                            {
                                return p.DATAID == Dornelor.ConvertExt.ToInt(doc.ID);
                            });

                            // With no matching auth record OPTYPE keeps whatever value the DocEX
                            // was built with.
                            if (auth != null)
                            {
                                docex.OPTYPE = Dornelor.ConvertExt.ToInt(auth.OPTYPE);
                            }
                        }
                    }

                    result.Data.Add(docex);
                }

                result.Success = true;
                result.Total = _Callano_DbContext.Doc.FetchCount(pq);
                // PageSize is sent so the client can work out the page count from Total.
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm"));
        }

        /// <summary>
        /// Writes one page of the session user's attachments, each labelled with the module it
        /// belongs to and the ID of the record that references it. Filters are YEAR and MONTH of
        /// ADDTIME, the file-type code FJLX and a keyword on the original file name.
        /// </summary>
        public void FetchAffixList(HttpContext context)
        {
            Result<AffixEx> result = new Result<AffixEx>();
            result.Data = new List<AffixEx>();

            try
            {
                string year = context.Request["YEAR"];
                string month = context.Request["MONTH"];
                string affixtype = context.Request["FJLX"];
                string pageindex = context.Request["PAGEINDEX"];
                string keyword = context.Request["KEYWORD"];

                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];

                PagedQuery pq = new PagedQuery();
                pq.IdField = "ID";
                pq.PageIndex = string.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);
                pq.PageSize = _PageSize;

                if (!string.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        // ORDERBY 1 sorts by original file name and 2 by add time, with ORDERTYPE
                        // "0" meaning descending.
                        case "1":
                            pq.SortClause = "ORINAME ";
                            break;
                        case "2": //date
                            pq.SortClause = "ADDTIME ";
                            break;
                    }
                    pq.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    pq.SortClause = @"ADDTIME desc";
                }

                Affix model = new Affix();
                model.USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                if (!string.IsNullOrEmpty(keyword))
                {
                    // The keyword only searches the original upload name, wrapped in % on both
                    // sides.
                    model.ORINAME = "%" + keyword + "%";
                }

                if (!string.IsNullOrEmpty(year))
                {
                    pq.WhereClause += "year(ADDTIME)=" + Convert.ToInt32(year);
                }
                if (!string.IsNullOrEmpty(month))
                {
                    if (!string.IsNullOrEmpty(pq.WhereClause))
                    {
                        pq.WhereClause += " and ";
                    }
                    pq.WhereClause += "month(ADDTIME)=" + Convert.ToInt32(month);
                }
                if (!string.IsNullOrEmpty(affixtype))
                {
                    // FJLX is matched against AFFIXTYPE, which holds the dictionary code that
                    // Upload and UploadOK store for the file's type.
                    model.AFFIXTYPE = affixtype;
                }

                List<Affix> affixlst = _Callano_DbContext.Affix.FetchPageList(model, pq);
                List<AffixEx> retlst = new List<AffixEx>();
                foreach (Affix a in affixlst)
                {
                    AffixEx affixex = new AffixEx(a);

                    // BIZID says which module owns the attachment; each case stores a "label|page"
                    // pair in BIZNAME and looks up the record in that module sharing the same
                    // AFFIXGUID.
                    if (a.BIZID != null)
                    {
                        switch (a.BIZID)
                        {
                            case 1:
                                affixex.BIZNAME = "日志|diaryview";
                                Diary diary = _Callano_DbContext.Diary.Fetch(new Diary { AFFIXGUID = a.AFFIXGUID });
                                if (diary != null)
                                {
                                    // RecordID stays unset when no record of that module carries
                                    // this AFFIXGUID.
                                    affixex.RecordID = diary.ID;
                                }
                                break;
                            case 2:
                                affixex.BIZNAME = "计划|planview";
                                Plan plan = _Callano_DbContext.Plan.Fetch(new Plan { AFFIXGUID = a.AFFIXGUID });
                                if (plan != null)
                                {
                                    affixex.RecordID = plan.ID;
                                }
                                break;
                            case 3:
                                affixex.BIZNAME = "事件|eventview";
                                Events events = _Callano_DbContext.Events.Fetch(new Events { AFFIXGUID = a.AFFIXGUID });
                                if (events != null)
                                {
                                    affixex.RecordID = events.ID;
                                }
                                break;
                            case 4:
                                affixex.BIZNAME = "记账|accountview";
                                Account account = _Callano_DbContext.Account.Fetch(new Account { AFFIXGUID = a.AFFIXGUID });
                                if (account != null)
                                {
                                    affixex.RecordID = account.ID;
                                }
                                break;
                            case 5:
                                affixex.BIZNAME = "文档|docview";
                                Doc doc = _Callano_DbContext.Doc.Fetch(new Doc { AFFIXGUID = a.AFFIXGUID });
                                if (doc != null)
                                {
                                    affixex.RecordID = doc.ID;
                                }
                                // A BIZID outside 1 to 5 leaves BIZNAME and RecordID unset, but
                                // the attachment is still listed.
                                break;
                        }
                    }

                    retlst.Add(affixex);
                }

                result.Success = true;
                result.Data = retlst;
                result.Total = _Callano_DbContext.Affix.FetchCount(pq);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm"));
        }

        /// <summary>
        /// Writes the distinct years in which the session user uploaded attachments, in the same
        /// IKey name/value shape as FetchDocYear.
        /// </summary>
        public void FetchAffixYear(HttpContext context)
        {
            Result<IKey> result = new Result<IKey>();
            try
            {
                string sql = @"select distinct '0' name,year(addtime) value from affix where userid=" + SessionBIZ.FetchCurrUser().ID + @" order by addtime desc";
                List<IKey> iKeyLst = ModelConvertHelper<IKey>.ConvertToModel(_Callano_DbContext.Diary.FetchDataTable(sql)).ToList();
                result.Data = iKeyLst;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));
        }

        /// <summary>
        /// Streams one attachment to the browser by its numeric ID; failures are written as plain
        /// text, not JSON.
        /// </summary>
        public void AffixDownHND(HttpContext context)
        {
            try
            {
                string id = context.Request["ID"];
                if (string.IsNullOrEmpty(id))
                {
                    context.Response.Write(@"参数不全！");
                    return;
                }

                Affix aff = _Callano_DbContext.Affix.Fetch(Convert.ToInt32(id));
                if (aff == null)
                {
                    context.Response.Write(@"不存在！");
                    return;
                }

                // Only the uploader may download; everyone else gets a refusal message.
                if (aff.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    context.Response.Write(@"无权下载！");
                    return;
                }

                // The stored name CURNAME locates the file on disk, while the original name
                // ORINAME is offered to the browser as the download name.
                string fullFileName = context.Server.MapPath(@"~/Affix/file/") + aff.CURNAME;
                if (!System.IO.File.Exists(fullFileName))
                {
                    context.Response.Write(aff.ORINAME + @" 不存在！");
                    return;
                }

                HttpHelper.DownLoadFile(aff.ORINAME, fullFileName);
            }
            catch (Exception ex)
            {
                context.Response.Write(@"对不起，下载异常：" + ex.ToString());
            }
        }


        public void DelAffixHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(DelAffix(context)));
        }
        /// <summary>
        /// Deletes an attachment row by its GUID; only the uploader may delete it.
        /// </summary>
        public Result DelAffix(HttpContext context)
        {
            Result result = new Result();
            try
            {
                string guid = context.Request["GUID"];
                if (string.IsNullOrEmpty(guid))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                Affix model = _Callano_DbContext.Affix.Fetch(new Affix { AFFIXGUID = guid });
                if (model == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                // Another user's attachment gets the same not-found message as a missing one, so
                // the answer does not reveal that the GUID exists.
                if (model.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                // The delete goes by numeric ID, and the database result is passed through as the
                // response.
                ExecuteResult o = _Callano_DbContext.Affix.Delete(Dornelor.ConvertExt.ToInt(model.ID));
                result.Success = o.Success;
                result.ErrorString = o.ResultString;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        public void AddDocHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(AddDoc(context)));
        }
        /// <summary>
        /// Inserts or updates a document from the form, then for the owner optionally makes it the
        /// default authorization template and saves or clears its department auth records. On
        /// success Data2 holds the document GUID.
        /// </summary>
        public Result<int> AddDoc(HttpContext context)
        {
            Result<int> result = new Result<int>();
            try
            {
                string guid = context.Request["GUID"];
                string docname = context.Request["WDBT"];
                string doctype = context.Request["WDFL"];
                string plan_guid = context.Request["GLJH"];
                string star = context.Request["STAR"];
                string authtype = context.Request["AUTHTYPE"];
                string auth = context.Request["AUTH"];
                string isdefaultAuth = context.Request["ISDEFAULTAUTH"];
                string content = context.Request["CONTENT"];
                string readlocal = context.Request["READLOCAL"];
                string affixguid = context.Request["AFFIXGUID"];

                // A title is the only field required before anything else is checked.
                if (string.IsNullOrEmpty(docname))
                {
                    result.Success = false;
                    result.ErrorString = "请输入文档标题!";
                    return result;
                }

                Doc doc = new Doc();
                // No GUID means a new document with a fresh GUID; a GUID that matches a row means
                // an update.
                if (string.IsNullOrEmpty(guid))
                {
                    guid = Guid.NewGuid().ToString();
                }
                else
                {
                    doc = _Callano_DbContext.Doc.Fetch(new Doc { DOCGUID = guid });
                    if (doc == null)
                    {
                        // An unknown GUID is accepted only when READLOCAL is present, so a client
                        // that generated the GUID and staged content under it can still create the
                        // document with that GUID.
                        if (string.IsNullOrEmpty(readlocal))
                        {
                            result.Success = false;
                            result.ErrorString = "无此GUID!";
                            return result;
                        }
                        doc = new Doc();
                    }
                    else if (doc.USERID != SessionBIZ.FetchCurrUser().ID && !_SettingBIZ.IS_Data_Editable((int)MODULE.DOC, Dornelor.ConvertExt.ToInt(doc.ID), doc.AUTHTYPE))
                    {
                        result.Success = false;
                        result.ErrorString = "无权访问！";
                        return result;
                    }
                }
                doc.TITLE = docname;
                doc.DOCTYPE = doctype;
                if (!string.IsNullOrEmpty(plan_guid))
                {
                    Plan plan = _Callano_DbContext.Plan.Fetch(new Plan { PLANGUID = plan_guid });
                    if (plan != null)
                    {
                        doc.PLANID = Dornelor.ConvertExt.ToInt(plan.ID);
                    }
                }
                else
                {
                    // An empty GLJH sets PLANID to int.MinValue, while a GUID that matches no plan
                    // leaves PLANID unchanged.
                    doc.PLANID = int.MinValue;
                }
                // STAR arrives as the text "true" or anything else, mapped to 1 or 0.
                doc.STAR = star == "true" ? 1 : 0;

                // With READLOCAL "TRUE" the body is taken from RequestData stored under the
                // document GUID instead of the form field; if no such row exists the form CONTENT
                // is kept.
                if (!string.IsNullOrEmpty(readlocal) && "TRUE".Equals(readlocal))
                {
                    RequestData requestdata = _Callano_DbContext.RequestData.Fetch(new RequestData { RequestId = guid });
                    if (requestdata != null)
                    {
                        content = requestdata.RequestContent;
                    }
                }
                // The content is URL-decoded after the RequestData swap, so both sources must
                // arrive URL-encoded.
                content = HttpUtility.UrlDecode(content);
                doc.CONTENT = content;
                // CONTENT2 holds the plain text of the HTML body; keyword search and sort option 3
                // use it rather than CONTENT.
                doc.CONTENT2 = Dornelor.BaseHelper.GetHtmlText(doc.CONTENT);
                doc.EDITTIME = DateTime.Now;

                ExecuteResult o = new ExecuteResult();
                // A positive ID means the row was loaded above, so this is an update.
                if (doc.ID > 0)
                {
                    if (Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID) == doc.USERID)
                    {
                        // Only the owner may change AUTHTYPE; Convert.ToInt32 turns a missing
                        // AUTHTYPE into 0 and throws on non-numeric text.
                        doc.AUTHTYPE = Convert.ToInt32(authtype);
                    }
                    if (!string.IsNullOrEmpty(affixguid) && affixguid.Contains("_"))
                    {
                        // On update the attachment GUID is changed only when the value contains
                        // "_", and the underscores are removed to match the form Upload and
                        // UploadOK store in AFFIXGUID.
                        doc.AFFIXGUID = affixguid.Replace("_", string.Empty);
                    }
                    o = _Callano_DbContext.Doc.Update(doc);
                }
                else
                {
                    doc.AFFIXGUID = affixguid;
                    doc.AUTHTYPE = Convert.ToInt32(authtype);
                    // A new document always belongs to the session user and gets both ADDTIME and
                    // EDITTIME set now.
                    doc.USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                    doc.ADDTIME = DateTime.Now;
                    doc.DOCGUID = guid;
                    o = _Callano_DbContext.Doc.Insert(doc);
                    if (o.Success)
                    {
                        // The new ID is copied back so the auth calls below can key on it.
                        doc.ID = o.ID;
                    }
                }
                result.Success = o.Success;
                result.ErrorString = o.ResultString;
                if (o.Success)
                {
                    result.Data2 = new List<string>();
                    result.Data2.Add(doc.DOCGUID);

                    // Default-template and auth changes are only made by the owner, even when a
                    // permitted editor saved the content.
                    if (Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID) == doc.USERID)
                    {
                        if (isdefaultAuth == "1")
                        {
                            // All of the owner's documents are cleared first and this one is
                            // flagged after, keeping at most one default per user; if the clear
                            // fails the flag is never set.
                            o = _Callano_DbContext.Doc.ExecuteSQLWithResult(@"update doc set isdefaultauth=0 where userid=" + doc.USERID);
                            if (!o.Success)
                            {
                                result.Success = o.Success;
                                result.ErrorString = o.ResultString;
                                return result;
                            }

                            doc.ISDEFAULTAUTH = 1;
                            o = _Callano_DbContext.Doc.Update(doc);
                            if (!o.Success)
                            {
                                result.Success = o.Success;
                                result.ErrorString = o.ResultString;
                                return result;
                            }
                        }
                        // AUTH is only acted on when sent: AUTHTYPE "4" saves the given department
                        // auth, and any other type removes existing auth records for this
                        // document.
                        if (!string.IsNullOrEmpty(auth))
                        {
                            if (authtype == "4")
                            {
                                if (Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID) == doc.USERID)
                                {
                                    o = _SettingBIZ.SaveAuth(auth, (int)MODULE.DOC, Dornelor.ConvertExt.ToInt(doc.ID));
                                }
                            }
                            else
                            {
                                o = _SettingBIZ.DelAuth((int)MODULE.DOC, Dornelor.ConvertExt.ToInt(doc.ID));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        public void DelDocHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(DelDoc(context)));
        }
        /// <summary>
        /// Deletes a document by its GUID; only the owner may delete it, and another user's
        /// document gets the same not-found message as a missing one.
        /// </summary>
        public Result DelDoc(HttpContext context)
        {
            Result result = new Result();
            try
            {
                string guid = context.Request["GUID"];
                if (string.IsNullOrEmpty(guid))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                Doc model = _Callano_DbContext.Doc.Fetch(new Doc { DOCGUID = guid });
                if (model == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                if (model.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                ExecuteResult o = _Callano_DbContext.Doc.Delete(Dornelor.ConvertExt.ToInt(model.ID));
                result.Success = o.Success;
                result.ErrorString = o.ResultString;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// Imports from a freshly uploaded Excel file, because passing null makes ImportDoc call
        /// Upload first.
        /// </summary>
        public void ImportDocHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ImportDoc(context, null)));
        }
        /// <summary>
        /// Merges uploaded chunks first, then imports the merged file; when the merge yields no URL
        /// nothing is written to the response.
        /// </summary>
        public void UploadDocOKHND(HttpContext context)
        {
            FileURL var = UploadOK(context);
            if (!string.IsNullOrEmpty(var.url))
            {
                HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ImportDoc(context, var)));
            }
        }
        /// <summary>
        /// Reads an Excel sheet into new documents for the session user. Every row is validated
        /// before any insert, so a bad title or unknown category aborts the import with nothing
        /// saved.
        /// </summary>
        public Result ImportDoc(HttpContext context, FileURL fileURL)
        {
            Result result = new Result();
            try
            {
                if (fileURL == null)
                {
                    fileURL = Upload(context);
                }
                // The file URL is site-relative, so "~" is prefixed before MapPath turns it into a
                // disk path.
                using (ExcelHelper excel = new ExcelHelper(context.Server.MapPath("~" + fileURL.url)))
                {
                    List<Doc> doclst = new List<Doc>();
                    // The sheet is read with its first row as column names, and the three Chinese
                    // headers read below must be present or the lookup throws.
                    DataTable contactdt = excel.ExcelToDataTable(string.Empty, true);
                    // i counts data rows from 1, so an error on the first data row reports row 1
                    // even though it is the second line of the sheet.
                    int i = 1;
                    foreach (DataRow dr in contactdt.Rows)
                    {
                        Doc contact = new Doc();
                        contact.DOCGUID = System.Guid.NewGuid().ToString();
                        contact.TITLE = dr["文档标题"].ToString();
                        string doctype = dr["文档分类"].ToString();
                        contact.CONTENT2 = dr["文档内容"].ToString();
                        // Imported content is stored as-is in both CONTENT and CONTENT2, with no
                        // HTML stripping.
                        contact.CONTENT = dr["文档内容"].ToString();

                        if (string.IsNullOrEmpty(contact.TITLE))
                        {
                            result.Success = false;
                            result.ErrorString = "第" + i + "行标题为空！";
                            return result;
                        }

                        // The category text is turned into its WJLX dictionary code; text that
                        // matches no entry stops the import with that row number.
                        contact.DOCTYPE = _DicBIZ.FetchDicVal("WJLX", doctype);
                        if (contact.DOCTYPE == null)
                        {
                            result.Success = false;
                            result.ErrorString = "第" + i + "行未匹配到文档分类文本！";
                            return result;
                        }

                        doclst.Add(contact);
                        i++;
                    }

                    foreach (Doc var in doclst)
                    {
                        var.ADDTIME = DateTime.Now;
                        var.EDITTIME = DateTime.Now;
                        var.USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                        ExecuteResult o = _Callano_DbContext.Doc.Insert(var);
                        // An insert failure stops the loop; rows inserted before it stay in the
                        // table.
                        if (!o.Success)
                        {
                            result.Success = false;
                            result.ErrorString = o.ResultString;
                            return result;
                        }
                    }

                    result.Success = true;
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        /// <summary>
        /// Exports the session user's documents, filtered by year, month and keyword, oldest first,
        /// as one HTML body converted to a .docx by DocxHelper.
        /// </summary>
        public void DocExportHND(HttpContext context)
        {
            try
            {
                string filename = "文档导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".docx";
                ExcelHelper eh = new ExcelHelper(context.Server.MapPath("~/Affix/file/") + filename);

                string strWhere = string.Empty;
                string year = context.Request["YEAR"];
                string month = context.Request["MONTH"];
                string keyword = context.Request["KEYWORD"];

                // The owner filter is always first, so each later condition can start with " and "
                // without checking.
                strWhere = "userid=" + SessionBIZ.FetchCurrUser().ID;
                if (!string.IsNullOrEmpty(year))
                {
                    strWhere += " and year(ADDTIME)=" + Convert.ToInt32(year);
                }
                if (!string.IsNullOrEmpty(month))
                {
                    strWhere += " and ";
                    strWhere += "month(ADDTIME)=" + Convert.ToInt32(month);
                }
                if (!string.IsNullOrEmpty(keyword))
                {
                    strWhere += " and ";
                    // The keyword condition uses the @title and @content parameters filled below
                    // with %keyword% patterns.
                    strWhere += " (title like @title or content2 like @content)";
                }

                NHashtable parms = new NHashtable();
                parms.Add("title", "%" + keyword + "%");
                parms.Add("content", "%" + keyword + "%");

                string resultstr = string.Empty;
                string strsql = @"select title as 文档标题,content as 文档内容,ADDTIME from doc where " + strWhere + " order by addtime asc";
                DataTable dt = _Callano_DbContext.Diary.FetchDataTable(strsql, parms);
                foreach (DataRow dr in dt.Rows)
                {
                    // Each document becomes its add time and title, a line break, then its HTML
                    // content followed by a blank line.
                    resultstr += dr["ADDTIME"] + " ";
                    resultstr += dr["文档标题"] + "<br/>";
                    resultstr += dr["文档内容"] + "<br/><br/>";
                }

                // Stored content may carry its own html, head and body wrappers; those tags are
                // stripped here so one outer wrapper can be added around the joined text.
                resultstr = resultstr.Replace("<html>", "");
                resultstr = resultstr.Replace("</html>", "");
                resultstr = resultstr.Replace(@"<head></head><body>", "");
                resultstr = resultstr.Replace(@"</body>", "");
                // Only the exact "<head></head><body>" form is removed above; other head or body
                // markup stays inside the final document.
                resultstr = @"<html><head></head><body>" + resultstr;
                resultstr += @"</body></html>";

                DocxHelper.HtmlToWord(filename, resultstr);
            }
            catch (Exception ex)
            {
                context.Response.Write(@"对不起，导出异常：" + ex.ToString());
            }
        }

        /// <summary>
        /// Writes the Upload result as JSON and ends the response.
        /// </summary>
        public void UploadHND(HttpContext context)
        {
            string callbackfuncname = Dornelor.JsonHelper.SerializeObject(Upload(context));
            context.Response.Write(callbackfuncname);
            context.Response.End();
        }
        /// <summary>
        /// Saves the first posted file under ~/Affix/file with a timestamp added to its name, and
        /// returns its names and site URL. With issmall "1" it also measures images, makes a
        /// thumbnail for wide ones and inserts an affix row; otherwise the file is only saved. An
        /// empty FileURL comes back when no file was posted or the extension is blocked.
        /// </summary>
        public FileURL Upload(HttpContext context)
        {
            FileURL result = new FileURL();
            string dir = context.Server.MapPath("~/Affix/file");
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            if (context.Request.Files.Count == 0)
            {
                // With no file posted a note is written to a fixed log file on disk and an empty
                // result is returned.
                System.IO.File.WriteAllText(@"D:\bralevan_log.txt", "没有文件");
                return result;
            }

            string issmall = context.Request["issmall"];
            string affixguid = context.Request["affixguid"];
            string affixbizid = context.Request["affixbizid"];

            HttpPostedFile file = context.Request.Files[0];
            string ext = System.IO.Path.GetExtension(file.FileName);
            // A blocked extension returns before anything is saved, leaving url empty.
            if (IsServerScript(ext))
            {
                return result;
            }
            // The name becomes the original base name, "_", a timestamp and the original
            // extension; for example "plan.xlsx" becomes "plan_<timestamp>.xlsx", so repeated
            // uploads of one name do not overwrite each other.
            string fileName = string.Format("{0}{1}", System.IO.Path.GetFileNameWithoutExtension(file.FileName) + "_" + DateTime.Now.ToString("yyyyMMddhhmmssffff"), ext);
            string fullName = string.Format("{0}/{1}", dir, fileName);
            file.SaveAs(fullName);

            result.currname = fileName;
            result.origname = System.IO.Path.GetFileName(file.FileName);
            result.thuname = System.IO.Path.GetFileName(file.FileName);
            result.url = @"/Affix/file/" + fileName;
            result.isimg = 0;
            result.ext = ext;

            if (issmall == "1")
            {
                // Extension checks here are case-sensitive, so only lower-case image extensions
                // get the image treatment.
                if (ext == ".gif" || ext == ".jpg" || ext == ".jpeg" ||
                    ext == ".bmp" || ext == ".png")
                {
                    result.isimg = 1;
                    Bitmap bmp = new Bitmap(fullName);
                    result.width = bmp.Size.Width;
                    // Images wider than 350 pixels get a 350-pixel thumbnail named after the
                    // original file plus "_th", and the returned URL then points at the thumbnail.
                    if (result.width > 350)
                    {
                        result.width = 350;
                        string thumbFileName = System.IO.Path.GetFileNameWithoutExtension(file.FileName) + "_th" + ext;
                        string thumbFullName = string.Format("{0}/{1}", dir, thumbFileName);
                        string msg = ImageHelper.CreateThumbnailImage(fullName, thumbFullName, 350);
                        // An empty message from ImageHelper means the thumbnail was made;
                        // otherwise thuname and url keep the full-size file.
                        if (string.IsNullOrEmpty(msg))
                        {
                            result.thuname = thumbFileName;
                            result.url = @"/Affix/file/" + result.thuname;
                        }
                    }
                    bmp.Dispose();
                }

                // The extension is grouped into word, excel, image, pdf or other, and that text is
                // mapped to an FJLX dictionary code stored in AFFIXTYPE.
                string filetypecode = @"其他";
                if (ext == ".doc" || ext == ".docx")
                {
                    filetypecode = @"word";
                }
                else if (ext == ".xls" || ext == ".xlsx")
                {
                    filetypecode = @"excel";
                }
                else if (ext == ".gif" || ext == ".jpg" || ext == ".jpeg" ||
                        ext == ".bmp" || ext == ".png")
                {
                    filetypecode = @"图像";
                }
                else if (ext == ".pdf")
                {
                    filetypecode = @"pdf";
                }

                Dic dic = _DicBIZ.FetchDic("FJLX", filetypecode);
                Affix affix = new Affix();
                // Underscores are removed from the attachment GUID, the same form AddDoc writes
                // into a document's AFFIXGUID on update.
                affix.AFFIXGUID = affixguid.Replace("_", string.Empty);
                // BIZID is the module number FetchAffixList later turns into a label and record
                // lookup.
                affix.BIZID = Dornelor.ConvertExt.ToInt(affixbizid);
                affix.CURNAME = fileName;
                affix.ORINAME = result.origname;
                affix.THUNAME = result.thuname;
                if (dic != null)
                {
                    affix.AFFIXTYPE = dic.DICCODE;
                }
                affix.USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                affix.ADDTIME = DateTime.Now;
                affix.EDITTIME = DateTime.Now;
                ExecuteResult o = _Callano_DbContext.Affix.Insert(affix);
                // The new affix ID is returned so the client can refer to the row.
                result.id = o.ID;
            }
            return result;
        }

        /// <summary>
        /// Writes the UploadOK result as JSON and ends the response.
        /// </summary>
        public void UploadOKHND(HttpContext context)
        {
            string callbackfuncname = Dornelor.JsonHelper.SerializeObject(UploadOK(context));
            context.Response.Write(callbackfuncname);
            context.Response.End();
        }
        /// <summary>
        /// Finishes a chunked upload: orders the chunk files by index, merges them into one
        /// timestamp-named file under ~/Affix/file, measures and thumbnails images, and always
        /// inserts an affix row. An empty FileURL comes back when the chunk list or final name is
        /// missing or the extension is blocked.
        /// </summary>
        public FileURL UploadOK(HttpContext context)
        {
            FileURL result = new FileURL();
            string fnames = context.Request["fnames"];
            string fullName = context.Request["fullname"];
            string affixguid = context.Request["affixguid"];
            string affixbizid = context.Request["affixbizid"];

            // With READLOCAL "TRUE" the chunk list is read from RequestData stored under GUID
            // instead of the fnames field.
            string issmallarray = context.Request["READLOCAL"];
            string readguid = context.Request["GUID"];
            if (!string.IsNullOrEmpty(issmallarray) && "TRUE".Equals(issmallarray))
            {
                RequestData requestdata = _Callano_DbContext.RequestData.Fetch(new RequestData { RequestId = readguid });
                if (requestdata != null)
                {
                    fnames = requestdata.RequestContent;
                }
            }

            if (string.IsNullOrEmpty(fnames) || string.IsNullOrEmpty(fullName))
            {
                return result;
            }

            // fnames is a "|"-separated list of chunk paths.
            string[] arr = fnames.Split('|');
            if (arr.Length == 0)
            {
                return result;
            }

            string root = context.Server.MapPath("~/");
            List<PieceFile> piece = new List<PieceFile>();
            foreach (string s in arr)
            {
                var temp = s.Split('/');
                // Each chunk's file name must start with its index followed by "_"; for example
                // "upload/3_part.tmp" gives index 3, and a non-numeric prefix throws
                // FormatException out of this method.
                int n = Convert.ToInt32(temp[temp.Length - 1].Split('_')[0]);
                PieceFile f = new PieceFile();
                f.Index = n;
                f.FileName = "Affix/file/" + System.IO.Path.GetFileName(s.Replace('\\', '/')); //分片只从上传目录读取
                piece.Add(f);
            }
            // Chunks may arrive in any order; sorting by index restores the file, for example
            // indices 2, 0, 1 are merged as 0, 1, 2.
            piece = piece.OrderBy(p =>
            {
                return p.Index;
            }).ToList();

            result.origname = System.IO.Path.GetFileName(fullName);
            result.thuname = result.origname;
            string ext = System.IO.Path.GetExtension(fullName);
            result.ext = ext;
            // The blocked-extension check runs on the final name before merging, so the chunks
            // stay on disk when it fails.
            if (IsServerScript(ext))
            {
                return result;
            }
            string newFilename = string.Format("{0}{1}", System.IO.Path.GetFileNameWithoutExtension(fullName) + "_" + DateTime.Now.ToString("yyyyMMddhhmmssffff"), ext);
            fullName = string.Format("{0}/{1}", root + "Affix/file", newFilename);
            // FileMerge deletes each chunk after copying it, so a second call with the same list
            // fails on its existence check.
            FileMerge(context, piece, fullName);
            result.currname = newFilename;
            result.url = @"/Affix/file/" + newFilename;
            if (ext == ".gif" || ext == ".jpg" || ext == ".jpeg" ||
                    ext == ".bmp" || ext == ".png")
            {
                result.isimg = 1;
                Bitmap bmp = new Bitmap(fullName);
                result.width = bmp.Size.Width;
                // The width is capped at 350 whether or not the thumbnail could be made, unlike
                // the URL, which only switches to the thumbnail on success.
                if (result.width > 350)
                {
                    string thumbFileName = System.IO.Path.GetFileNameWithoutExtension(result.origname) + "_th" + ext;
                    string thumbFullName = string.Format("{0}/{1}", root + "Affix/file", thumbFileName);
                    string msg = ImageHelper.CreateThumbnailImage(fullName, thumbFullName, 350);
                    if (string.IsNullOrEmpty(msg))
                    {
                        result.thuname = thumbFileName;
                        result.url = @"/Affix/file/" + result.thuname;
                    }

                    result.width = 350;
                }
                bmp.Dispose();
            }

            // Same extension-to-category mapping as in Upload, used for the FJLX code stored in
            // AFFIXTYPE.
            string filetypecode = @"其他";
            if (ext == ".doc" || ext == ".docx")
            {
                filetypecode = @"word";
            }
            else if (ext == ".xls" || ext == ".xlsx")
            {
                filetypecode = @"excel";
            }
            else if (ext == ".gif" || ext == ".jpg" || ext == ".jpeg" ||
                    ext == ".bmp" || ext == ".png")
            {
                filetypecode = @"图像";
            }
            else if (ext == ".pdf")
            {
                filetypecode = @"pdf";
            }

            Dic dic = _DicBIZ.FetchDic("FJLX", filetypecode);
            Affix affix = new Affix();
            affix.AFFIXGUID = affixguid.Replace("_", string.Empty);
            affix.BIZID = Dornelor.ConvertExt.ToInt(affixbizid);
            affix.CURNAME = newFilename;
            affix.ORINAME = result.origname;
            affix.THUNAME = result.thuname;
            if (dic != null)
            {
                affix.AFFIXTYPE = dic.DICCODE;
            }
            affix.USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
            affix.ADDTIME = DateTime.Now;
            affix.EDITTIME = DateTime.Now;
            ExecuteResult o = _Callano_DbContext.Affix.Insert(affix);
            result.id = o.ID;
            return result;
        }
        /// <summary>
        /// 服务器会执行的文件不能存入站点目录
        /// </summary>
        private static bool IsServerScript(string ext)
        {
            // Path.GetExtension keeps the leading dot and ToLower makes the match
            // case-insensitive, so ".ASPX" is blocked too; a file without an extension gives an
            // empty string and passes.
            return new[] { ".aspx", ".ashx", ".asmx", ".asax", ".ascx", ".master", ".svc", ".axd", ".cshtml", ".vbhtml", ".asp", ".config" }.Contains(ext.ToLower());
        }

        /// <summary>
        /// Concatenates the chunk files, in list order, into fullName and deletes each chunk once
        /// it is copied. The caller must pass the list already sorted; chunk names are resolved
        /// against the site root.
        /// </summary>
        public void FileMerge(HttpContext context, List<PieceFile> files, string fullName)
        {
            if (files.Count <= 0)
            {
                throw new Exception("文件列表为空");
            }
            string root = context.Server.MapPath("~/");
            // Every chunk is checked before the output file is created, so a missing chunk throws
            // without writing or deleting anything.
            foreach (var file in files)
            {
                if (!System.IO.File.Exists(root + file.FileName))
                {
                    throw new Exception(string.Format("文件{0}不存在", file));
                }
            }
            // Chunks are copied through a 100 KB buffer so no chunk has to be held in memory
            // whole.
            byte[] buffer = new byte[102400];
            // FileMode.Create replaces any existing file of the same name.
            using (System.IO.FileStream fileStream = new System.IO.FileStream(fullName, System.IO.FileMode.Create))
            {
                int count = 0;
                System.IO.FileStream input = null;
                for (int i = 0; i < files.Count; i++)
                {
                    string temp = root + files[i].FileName;
                    input = new System.IO.FileStream(temp, System.IO.FileMode.Open);
                    while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, count);
                    }
                    input.Close();
                    // Each chunk is deleted only after it has been fully copied and closed.
                    System.IO.File.Delete(temp);
                }
            }
        }

        /// <summary>
        /// Converts URL-encoded HTML sent in "content" into a timestamp-named .docx through
        /// DocxHelper; errors are written as plain text.
        /// </summary>
        public void ExportDocxHND(HttpContext context)
        {
            try
            {
                string filename = "文档导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".docx";
                string str = context.Request["content"];
                str = HttpUtility.UrlDecode(str);
                DocxHelper.HtmlToWord(filename, str);
            }
            catch (Exception ex)
            {
                context.Response.Write(@"对不起，导出异常（若有数据丢失，请在主界面近期草稿中恢复。）：" + ex.ToString());
            }
        }

        /// <summary>
        /// Converts URL-encoded HTML sent in "content" into a PDF through PDFHelper after closing
        /// some tags in self-closing form.
        /// </summary>
        public void ExportPdfHND(HttpContext context)
        {
            try
            {
                string str = context.Request["content"];
                str = HttpUtility.UrlDecode(str);
                // A fixed img marker ending is turned into a self-closing tag end, ".png\">"
                // endings become ".png\" />", and "<br>" becomes "<br/>"; other unclosed tags are
                // left as they are.
                str = str.Replace(@"var img='占位符'"">", @""" />");
                str = str.Replace(@".png"">", @".png"" />");
                str = str.Replace(@"<br>", @"<br/>");
                PDFHelper.HtmlToPDF(str);
            }
            catch (Exception ex)
            {
                context.Response.Write(@"对不起，导出异常（若有数据丢失，请在主界面近期草稿中恢复。）：" + ex.ToString());
            }
        }
    }
}
