/*
 * Serves HTTP requests for a user's personal contact list ("persons"), the teams those persons are
 * grouped into, friend requests between registered users, and Excel import and export. Most
 * methods ending in HND read request parameters, call a worker that returns a Result, and write it
 * as JSON. The workers read and change Person, Team, Friend, Message, Dic and Users rows through
 * one shared database context, and take the current user from SessionBIZ. A person's USERID names
 * its owner and its USERCODE links it to a registered user. JoinFriend records a pending
 * friendship, JoinFriendAck answers it, and DelPerson removes the link again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using Model;
using Fdb;
using Fdb.Common;
using Dornelor;

namespace Business
{
    public class PersonBIZ
    {
        /// <summary>
        /// A single database context per instance, opened from the named connection string. Every
        /// method here reaches Person, Team, Dic, Friend, Message, Users and RequestData through
        /// it.
        /// </summary>
        public Callano_DbContext _Callano_DbContext = new Callano_DbContext("fyydbconn");
        public DicBIZ _DicBIZ = new DicBIZ();

        public DocBIZ _DocBIZ = new DocBIZ();
        /// <summary>
        /// Default page size for FetchPersonList. That method writes 5 into this field when
        /// SHOWINBOX is "true", then copies the field into both the query and the result.
        /// </summary>
        public int _PageSize = 20;

        public void ViewPersonHND(HttpContext context)
        {
            // Serializes FetchPerson's Result with a second-precision date format and writes it to
            // the response as JSON.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(FetchPerson(context), "yyyy-MM-dd HH:mm:ss"));
        }


        /// <summary>
        /// Looks up one person by the GUID request parameter and returns it as a one-element Data
        /// list. The PersonEX is filled with the display text of its RYFL category and the name of
        /// the registered user its USERCODE points to. Access is allowed to the owner, or to any
        /// user for whom IsTeamMate returns true for this person.
        /// </summary>
        public Result<PersonEX> FetchPerson(HttpContext context)
        {
            Result<PersonEX> r = new Result<PersonEX>();
            try 
	        {
                string GUID = context.Request["GUID"];
                if (string.IsNullOrEmpty(GUID))
                {
                    r.Success = false;
                    r.ErrorString = "缺少参数！";
                    return r;
                }
                Person _person = _Callano_DbContext.Person.Fetch(new Person() { PERGUID = GUID });
                if (_person == null)
                {
                    r.Success = false;
                    r.ErrorString = "未找到！";
                    return r;
                }
                // Non-owners get Reserve "0" in the result, so the caller can tell a team-mate's
                // view from the owner's. For the owner, Reserve is left as the Result's default.
                if (_person.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    r.Reserve = "0";
                    if (!IsTeamMate(ConvertExt.ToInt(_person.ID)))
                    {
                        r.Success = false;
                        r.ErrorString = "无权限！";
                        return r;
                    }
                }
                PersonEX _personEX = new PersonEX(_person);
                // PERSONTYPE holds a dictionary code. An unknown code leaves PERSONTYPETEXT unset
                // instead of failing the request.
                Dic _dic = _DicBIZ.FetchDicByCode("RYFL", _personEX.PERSONTYPE);
                if (_dic != null)
                {
                    _personEX.PERSONTYPETEXT = _dic.DICNAME;
                }
                Users user = _Callano_DbContext.Users.Fetch(new Users() { USERCODE = _person.USERCODE });
                if (user != null)
                {
                    _personEX.USERNAME = user.USERNAME;
                }
                r.Success = true;
                r.Data = new List<PersonEX>();
                r.Data.Add(_personEX);
                return r;
            }
	        catch (Exception ex)
	        {
                r.Success = false;
                r.ErrorString = ex.ToString();
                return r;
            }

        }

        /// <summary>
        /// 是否当前用户的朋友
        /// </summary>
        public bool IsTeamMate(int personid)
        {
            // Works in three steps. First it collects the person records in other users' lists
            // that stand for the current user, matched by the current user's USERCODE. Then it
            // reads every team row of the target person, and for each team it walks the entries
            // FetchDicListByOne returns for that team's dictionary entry. It returns true at the
            // first team row under those entries whose PERSONID is one of the current user's
            // records, and false otherwise.
            bool r = false;
            List<Person> _list = _Callano_DbContext.Person.FetchList(new Person() { USERCODE = SessionBIZ.FetchCurrUser().USERCODE });
            List<Team> _lteam=_Callano_DbContext.Team.FetchList(new Team() { PERSONID = personid });
            foreach (Team team in _lteam)
            {
                // TEAMCODE is stored as text but parsed here as a Dic ID. A non-numeric value
                // throws FormatException, and this method does not catch it.
                Dic _dic = _Callano_DbContext.Dic.Fetch(Convert.ToInt32(team.TEAMCODE));
                if (_dic != null)
                {
                    List<Dic> _ldic = _DicBIZ.FetchDicListByOne(_dic);
                    foreach (Dic ditem in _ldic)
                    {
                        List<Team> _lteamItem=_Callano_DbContext.Team.FetchList(new Team() { TEAMCODE = ditem.ID.ToInt().ToString() });
                        foreach (Team team2 in _lteamItem)
                        {
                            if (_list.Count(p => p.ID == team2.PERSONID) > 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Builds a flat tree for the client: one node per team dictionary entry and, under each,
        /// one node per member person that matches KEYWORD. The serialized Result, or the exception
        /// text on failure, is written straight to the response.
        /// </summary>
        public void FetchTeamTreeList(HttpContext context)
        {
            string year = context.Request["YEAR"];
            string month = context.Request["MONTH"];
            string keyword = context.Request["KEYWORD"];

            Result<MyTreeNode> r = new Result<MyTreeNode>();
            r.Data = new List<MyTreeNode>();
            try
            {
                List<Dic> _teamlist = _DicBIZ.FetchDicList("TEAM");
                // Person rows whose USERCODE is the current user's are the current user's entries
                // in other owners' lists. Their team rows point to teams the current user belongs
                // to.
                List<Person> _PersonList = _Callano_DbContext.Person.FetchList(new Person() { USERCODE=SessionBIZ.FetchCurrUser().USERCODE});

                List<Team> _teamplist = new List<Team>();
                foreach (Person _person in _PersonList)
                {
                    foreach (Team _item in _Callano_DbContext.Team.FetchList(new Team() { PERSONID = _person.ID.ToInt()  }))
                    {
                        _teamplist.Add(_item);
                    }
                }
                // A team row whose code matches no DICCODE already in the list is loaded by ID,
                // restricted to the TEAM dictionary type. The entries FetchDicListByOne returns
                // for it are then appended with DICSTATUS 100, which marks them for the member
                // flags set below.
                foreach (Team cyteam in _teamplist)
                {
                    if (_teamlist.Count(p => p.DICCODE.ToString() == cyteam.TEAMCODE) == 0)
                    {
                        Dic _teamitem = _Callano_DbContext.Dic.Fetch("select * from dic where dictypeid=(select id from dictype where dictype_code='TEAM') and id=" + Convert.ToInt32(cyteam.TEAMCODE));
                        if (_teamitem != null)
                        {
                            foreach (Dic item in _DicBIZ.FetchDicListByOne(_teamitem))
                            {
                                item.DICSTATUS = 100;
                                _teamlist.Add(item);
                            }
                        }
                    }
                }                
                List<Person> _personDisplist=new List<Person>();
                // j numbers the teams from 1 and is mixed into person node IDs. This way the same
                // person listed under two teams gets two different node IDs.
                int j = 1;
                foreach (Dic _item in _teamlist)
                {
                    // A team node uses the dictionary ID as its ID and its PID for nesting, with
                    // TYPE 0. BAK holds the DICCODE and BAK2 holds DICSTATUS, which is 100 for the
                    // teams appended above.
                    r.Data.Add(new MyTreeNode() { ID = _item.ID.ToInt(), REALID = _item.ID.ToInt(), NAME = _item.DICNAME, PID = _item.PID.ToInt(), TYPE = 0, BAK = _item.DICCODE.ToInt().ToString(), BAK2 = _item.DICSTATUS.ToInt() });


                    // Members are found through the team table by the team's DICCODE. The keyword
                    // is bound as four LIKE parameters, so an empty or missing KEYWORD becomes
                    // "%%". That pattern matches any member with at least one of the four columns
                    // non-null.
                    string sql = "select * from person where id in (select personid from team where teamcode='" + Convert.ToInt32(_item.DICCODE) + "')";
                    sql += " and (personname like @personname or phone like @phone or email like @email or intro like @intro)";
                    NHashtable _paramList = new NHashtable();
                    _paramList.Add("personname", "%" + keyword + "%");
                    _paramList.Add("phone", "%" + keyword + "%");
                    _paramList.Add("email", "%" + keyword + "%");
                    _paramList.Add("intro", "%" + keyword + "%");


                    foreach (Person _personitem in _Callano_DbContext.Person.FetchList(sql, _paramList))
                    {
                        // A person node gets a negative ID made by joining the team counter and
                        // the person ID as digits. For example, j = 2 and person ID 37 give "237"
                        // and so ID -237, which keeps person nodes apart from the positive team
                        // IDs. REALID keeps the real person ID, and PID points at the team node.
                        r.Data.Add(new MyTreeNode() { ID = (-1 * Convert.ToInt32(j + "" + _personitem.ID.ToInt())).ToInt(), REALID = _personitem.ID.ToInt(), NAME = _personitem.PERSONNAME, PID = _item.ID.ToInt(), TYPE = 1, BAK = _item.DICCODE.ToInt().ToString() });
                        // Under teams marked 100, BAK2 flags each member: 200 for the record that
                        // stands for the current user, 100 for everyone else.
                        if (_item.DICSTATUS == 100)
                        {
                            if (_personitem.USERCODE != SessionBIZ.FetchCurrUser().USERCODE)
                            {
                                r.Data[r.Data.Count - 1].BAK2 = 100;//未生效
                            }
                            else
                            {
                                r.Data[r.Data.Count - 1].BAK2 = 200;
                            }
                        }
                        _personDisplist.Add(_personitem);
                    }
                    j++;
                }
                // LINQ's OrderByDescending is a stable sort. It places all person nodes (TYPE 1)
                // ahead of the team nodes (TYPE 0) and keeps each group in the order it was added.
                r.Data = r.Data.OrderByDescending(p => p.TYPE).ToList();
                r.Success = true;
                // Total counts the member nodes that were emitted, so a person listed under two
                // teams counts twice.
                r.Total = _personDisplist.Count;
            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(r, "yyyy-MM-dd HH:mm"));
        }

        /// <summary>
        /// Returns the distinct years in which the current user's persons were added, newest first.
        /// Each row carries the constant name "0" and the year as its value, and the rows are
        /// converted into IKey objects.
        /// </summary>
        public void FetchPersonYear(HttpContext context)
        {
            Result<IKey> r = new Result<IKey>();
            try
            {

                string sql = "select distinct '0' name,year(addtime) value from person where userid=" + SessionBIZ.FetchCurrUser().ID +
                    " order by value desc";
                List<IKey> _list = ModelConvertHelper<IKey>.ConvertToModel(_Callano_DbContext.Person.FetchDataTable(sql)).ToList();
                r.Data = _list;
                r.Success = true;
            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(r));
        }

        /// <summary>
        /// Returns one page of the current user's persons as PersonEX, with the linked user name
        /// and category text filled in, plus Total and PageSize for paging. The filters come from
        /// KEYWORD, YEAR, MONTH and RYFL. SELTEAM narrows the list to persons that could still be
        /// added to that team.
        /// </summary>
        public void FetchPersonList(HttpContext context)
        {
            Result<PersonEX> r = new Result<PersonEX>();
            r.Data = new List<PersonEX>();
            try
            {
                string year = context.Request["YEAR"];
                string month = context.Request["MONTH"];

                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];
                string pageIndex = context.Request["PAGEINDEX"];
                string RYFL = context.Request["RYFL"];
                string SELTEAM = context.Request["SELTEAM"];

                PagedQuery _pagedQuery = new PagedQuery();
                _pagedQuery.IdField = "ID";
                // A missing PAGEINDEX means page 1. A non-numeric value throws, and the catch
                // block reports it.
                _pagedQuery.PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : Convert.ToInt32(pageIndex);
                if (!string.IsNullOrEmpty(orderby))
                {

                    // ORDERBY picks a column by number, 1 to 7. ORDERTYPE "0" appends "desc" and
                    // any other value appends "asc"; for example, ORDERBY "4" with ORDERTYPE "0"
                    // gives "BIRTHDAY desc". With no ORDERBY, the list sorts by STATUS ascending.
                    switch (orderby)
                    {
                        case "1"://personname,sex,persontype,birthday,phone,email,status
                            _pagedQuery.SortClause = "PERSONNAME ";
                            break;
                        case "2":
                            _pagedQuery.SortClause = "SEX ";
                            break;
                        case "3":
                            _pagedQuery.SortClause = "PERSONTYPE ";
                            break;
                        case "4":
                            _pagedQuery.SortClause = "BIRTHDAY ";
                            break;
                        case "5":
                            _pagedQuery.SortClause = "PHONE ";
                            break;
                        case "6":
                            _pagedQuery.SortClause = "EMAIL ";
                            break;
                        case "7":
                            _pagedQuery.SortClause = "STATUS ";
                            break;
                    }
                    _pagedQuery.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else { _pagedQuery.SortClause = "STATUS asc"; }

                
                Person _filter = new Person();
                _filter.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                string showInBox=context.Request["SHOWINBOX"];
                string keyword = context.Request["KEYWORD"];
                // SHOWINBOX "true" asks for a compact page of five rows.
                _PageSize = showInBox == "true" ? 5 : _PageSize;
                _pagedQuery.PageSize = _PageSize;
                // The same wildcard pattern goes into four filter fields. How FetchPageList
                // combines them is decided by the data layer.
                if (!string.IsNullOrEmpty(keyword))
                {
                    _filter.PERSONNAME = "%" + keyword + "%";
                    _filter.PHONE = "%" + keyword + "%";
                    _filter.EMAIL = "%" + keyword + "%";
                    _filter.INTRO = "%" + keyword + "%";
                }
                // YEAR and MONTH are parsed to integers before they are put into the WHERE text,
                // and they are joined by " and ". For example, YEAR alone gives "year(addtime)=N",
                // and both give "year(addtime)=N and month(addtime)=M".
                if (!string.IsNullOrEmpty(year))
                {
                    _pagedQuery.WhereClause += ("year(addtime)=" + Convert.ToInt32(year));
                }
                if (!string.IsNullOrEmpty(month))
                {
                    if (!string.IsNullOrEmpty(_pagedQuery.WhereClause))
                    {
                        _pagedQuery.WhereClause +=(" and ");
                    }
                    _pagedQuery.WhereClause +=("month(addtime)=" + Convert.ToInt32(month));
                }

                // RYFL is copied to the filter exactly as received, including null when the
                // parameter is absent.
                _filter.PERSONTYPE = RYFL;
                // With SELTEAM set, the list holds only persons not yet on that team whose STATUS
                // is 1 or -2. These are the same statuses AddTeamMember accepts.
                if (!string.IsNullOrEmpty(SELTEAM))
                {
                    if (!string.IsNullOrEmpty(_pagedQuery.WhereClause))
                    {
                        _pagedQuery.WhereClause += " and ";
                    }
                    _pagedQuery.WhereClause += (" id not in (select personid from team where teamcode='" + Convert.ToInt32(SELTEAM) + "') and (status=1 or status=-2)");
                }
                // Loads the current user, plus every registered user referenced by a USERCODE in
                // the current user's persons, once per request. User names are then matched in
                // memory rather than with a query per row.
                string inboxWhere = " or usercode in (select distinct usercode from person where userid=" + SessionBIZ.FetchCurrUser().ID + ")";
                List<Users> _usersall = _Callano_DbContext.Users.FetchList("select * from users where id=" + SessionBIZ.FetchCurrUser().ID + inboxWhere);
                foreach (Person _person in _Callano_DbContext.Person.FetchPageList(_filter, _pagedQuery))
                {
                    PersonEX _temp = new PersonEX(_person);
                    Users _userExist = _usersall.FirstOrDefault(p => p.USERCODE == _person.USERCODE);
                    if (_userExist != null)
                    {
                        _temp.USERNAME = _userExist.USERNAME;
                    }

                    // Category text comes from the RYFL dictionary of the person's owner. When no
                    // entry matches, an empty Dic stands in, so PERSONTYPETEXT gets that object's
                    // default DICNAME instead of the code throwing.
                    Dic _dic = _DicBIZ.FetchDic(_person.USERID.ToInt(), "RYFL", 0, _person.PERSONTYPE);
                    if (_dic == null)
                    {
                        _dic = new Dic();
                    }
                    _temp.PERSONTYPETEXT = _dic.DICNAME;
                    r.Data.Add(_temp);
                }
                r.Success = true;
                r.Total = _Callano_DbContext.Person.FetchCount(_pagedQuery);
                r.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(r, "yyyy-MM-dd HH:mm:ss"));
        }




        public void AddTeamMemberHND(HttpContext context)
        {
            HttpContext _context = context;
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(AddTeamMember(_context)));
        }

        /// <summary>
        /// Adds each person ID in the comma-separated PERSONIDS list to team SELTEAM. The team must
        /// exist in the TEAM dictionary and belong to the current user. Each person must belong to
        /// the current user, have STATUS 1 or -2, and not already be on the team.
        /// </summary>
        public Result AddTeamMember(HttpContext context)
        {
            Result r = new Result();
            string SELTEAM = context.Request["SELTEAM"];
            string PERSONIDS = context.Request["PERSONIDS"];
            if (string.IsNullOrEmpty(SELTEAM) || string.IsNullOrEmpty(PERSONIDS))
            {
                r.Success = false;
                r.ErrorString = "参数不全！";
                return r;
            }
            try
            {
                Dic _dic = _DicBIZ.FetchDicByCode("TEAM",SELTEAM);
                if (_dic == null)
                {
                    r.Success = false;
                    r.ErrorString = "无效teamcode！";
                    return r;
                }
                if (_dic.USERID != SessionBIZ.FetchCurrUser().ID.ToInt())
                {
                    r.Success = false;
                    r.ErrorString = "无权！";
                    return r;
                }
                // IDs are checked and inserted one at a time, so a failure stops the loop with the
                // earlier rows already saved. For example, "5,9,x" inserts 5 and 9, then parsing
                // "x" throws and the generic error is returned. An empty segment such as in "5,,9"
                // throws the same way.
                foreach (string item in PERSONIDS.Split(new char[] { ',' }))
                {
                    Person _Person = _Callano_DbContext.Person.Fetch(Convert.ToInt32(item));
                    if (_Person == null ||( _Person.STATUS != 1 && _Person.STATUS != -2) || _Person.USERID != SessionBIZ.FetchCurrUser().ID.ToInt())
                    {
                        r.Success = false;
                        r.ErrorString = "无效personid！";
                        return r;
                    }
                    Team _team = new Team();
                    _team.TEAMCODE = SELTEAM;
                    _team.PERSONID = _Person.ID.ToInt();
                    // An existing row with the same team code and person ID counts as a duplicate
                    // and ends the request.
                    if (_Callano_DbContext.Team.Fetch(_team) != null)
                    {
                        r.Success = false;
                        r.ErrorString = "重复personid！";
                        return r;
                    }
                    _team.STATUS = 1;
                    _team.ADDTIME = DateTime.Now;
                    _team.EDITTIME = DateTime.Now;
                    if (!_Callano_DbContext.Team.Insert(_team).Success)
                    {
                        r.Success = false;
                        r.ErrorString = "添加失败！01";
                        return r;
                    }
                }
                r.Success = true;
            }
            catch (Exception)
            {
                r.Success = false;
                r.ErrorString = "错误！00";
                return r;
            }
            return r;
        }


        public void DelTeamMemberHND(HttpContext context)
        {
            HttpContext _context = context;
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(DelTeamMember(_context)));
        }

        /// <summary>
        /// Removes one person from a team by deleting the team row that matches SELTEAM and
        /// PERSONID. If the person's USERCODE is the current user's, no team ownership is checked.
        /// Removing anyone else requires the team's dictionary entry to belong to the current user.
        /// </summary>
        public Result DelTeamMember(HttpContext context)
        {
            Result r = new Result();
            string SELTEAM = context.Request["SELTEAM"];
            string PERSONID = context.Request["PERSONID"];
            if (string.IsNullOrEmpty(SELTEAM) || string.IsNullOrEmpty(PERSONID))
            {
                r.Success = false;
                r.ErrorString = "参数不全！";
                return r;
            }
            try
            {
                Person _Person = _Callano_DbContext.Person.Fetch(Convert.ToInt32(PERSONID));
                if (_Person == null)
                {
                    r.Success = false;
                    r.ErrorString = "无效personid！";
                    return r;
                }
                if (_Person.USERCODE != SessionBIZ.FetchCurrUser().USERCODE)
                {
                    Dic _dic = _DicBIZ.FetchDicByCode("TEAM", SELTEAM);
                    if (_dic == null)
                    {
                        r.Success = false;
                        r.ErrorString = "无效teamcode！";
                        return r;
                    }
                    if (_dic.USERID != SessionBIZ.FetchCurrUser().ID.ToInt())
                    {
                        r.Success = false;
                        r.ErrorString = "无权！";
                        return r;
                    }
                }
                Team _team = new Team();
                _team.TEAMCODE = SELTEAM;
                _team.PERSONID = _Person.ID.ToInt();
                if (!_Callano_DbContext.Team.Delete(_team).Success)
                {
                    r.Success = false;
                    r.ErrorString = "移除失败！01";
                    return r;
                }

                r.Success = true;
            }
            catch (Exception)
            {
                r.Success = false;
                r.ErrorString = "错误！00";
                return r;
            }
            return r;
        }




        public void JoinFriendHND(HttpContext context)
        {
            HttpContext _context = context;
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(JoinFriend(_context)));
        }


        /// <summary>
        /// Sends a friend request to the registered user whose user code is FRIEND_ID. The current
        /// user must already hold a person record with that code. On success it inserts a Friend
        /// row with STATUS 0, sets that person's STATUS to 0, sends a type-1 message to the other
        /// user, and returns the new Friend ID in Data.
        /// </summary>
        public Result<int> JoinFriend(HttpContext context)
        {
            Result<int> r = new Result<int>();

            string FRIEND_ID = context.Request["FRIEND_ID"];
            if (string.IsNullOrEmpty(FRIEND_ID))
            {
                r.Success = false;
                r.ErrorString = "参数不全！";
                return r;
            }
            
            Person _person = _Callano_DbContext.Person.Fetch(new Person() { USERCODE=FRIEND_ID,USERID=SessionBIZ.FetchCurrUser().ID.ToInt()});
            if (_person == null)
            {
                r.Success = false;
                r.ErrorString = "未找到人员！";
                return r;
            }

            try
            {
                Users _users = _Callano_DbContext.Users.Fetch(new Users() { USERCODE = FRIEND_ID});
                if (_users == null)
                {
                    r.Success = false;
                    r.ErrorString = "用户ID不存在！";
                    return r;
                }
                Friend _friend = new Friend();
                _friend.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                _friend.FRIENDID = _users.ID.ToInt();
                // Friend rows are directional, so both directions are checked. STATUS 0 means a
                // request is pending and 1 means the two are already friends. Any other stored
                // status, such as 2 set by JoinFriendAck, does not block a new request.
                Friend _friendExist = _Callano_DbContext.Friend.Fetch(_friend);
                if (_friendExist != null)
                {
                    if (_friendExist.STATUS == 0)
                    {
                        r.Success = false;
                        r.ErrorString = "重复发送！";
                        return r;
                    }
                    else if (_friendExist.STATUS == 1)
                    {
                        r.Success = false;
                        r.ErrorString = "已经是朋友了，无需再次添加！";
                        return r;
                    }
                }

                Friend _friend2 = new Friend();
                _friend2.USERID = _users.ID.ToInt();
                _friend2.FRIENDID = SessionBIZ.FetchCurrUser().ID.ToInt();
                _friendExist = _Callano_DbContext.Friend.Fetch(_friend2);
                if (_friendExist != null)
                {
                    if (_friendExist.STATUS == 0)
                    {
                        r.Success = false;
                        r.ErrorString = "重复发送！";
                        return r;
                    }
                    else if (_friendExist.STATUS == 1)
                    {
                        r.Success = false;
                        r.ErrorString = "已经是朋友了，无需再次添加！";
                        return r;
                    }
                }
                // This inserts a new row; it does not update a row with another status that was
                // found above.
                _friend.STATUS = 0;
                _friend.ADDTIME = DateTime.Now;
                _friend.EDITTIME = DateTime.Now;
                ExecuteResult _r = _Callano_DbContext.Friend.Insert(_friend);
                if (_r.Success)
                {
                    r.Success = true;
                    r.Data = new List<int>();
                    r.Data.Add(_r.ID);

                    // The message's BIZID is set to the new Friend row's ID. JoinFriendAck uses it
                    // both to find the message and to load the Friend row.
                    _friend.ID = _r.ID;
                    //非好友状态
                    _person.STATUS = 0;
                    _r = _Callano_DbContext.Person.Update(_person);
                    if (!_r.Success)
                    {
                        r.Success = false;
                        r.ErrorString = "更新人员状态失败！";
                        return r;
                    }

                    //添加消息
                    Message _messageitem = new Message();
                    _messageitem.CONTENT = "添加朋友";
                    _messageitem.TYPE = 1;
                    _messageitem.STATUS = 0;
                    _messageitem.BIZID = _friend.ID.ToInt();
                    _messageitem.RECEIVER_ID = _friend.FRIENDID.ToInt();
                    _messageitem.ADDUSERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                    _messageitem.ADDTIME = DateTime.Now;
                    _messageitem.EDITUSERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                    _messageitem.EDITTIME = DateTime.Now;
                    _r = _Callano_DbContext.Message.Insert(_messageitem);
                    if (_r.Success)
                    {
                        return r;
                    }
                    // Execution reaches here when either the Friend insert or the message insert
                    // failed. In the second case the Friend row and the person status change are
                    // already saved. The error text is taken from _r.
                    _r.ResultString = "生成消息失败！";
                }
                r.Success = false;
                r.ErrorString = "错误！" + _r.ResultString;
            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ErrorString = "错误！" + ex.ToString();
            }
            return r;
        }



        public void JoinFriendAckHND(HttpContext context)
        {
            HttpContext _context = context;
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(JoinFriendAck(_context)));
        }

        /// <summary>
        /// Handles the receiver's answer to a friend request. BIZID is the Friend row ID stored in
        /// the message, and STATUS must be 1 (accept) or 2. The message must be unanswered and
        /// addressed to the current user. The Friend row, then the persons, then the message are
        /// updated in that order, and each failure returns its own numbered error.
        /// </summary>
        public Result<int> JoinFriendAck(HttpContext context)
        {
            Result<int> r = new Result<int>();

            string BIZID = context.Request["BIZID"];
            string STATUS = context.Request["STATUS"];

            if (string.IsNullOrEmpty(BIZID))
            {
                r.Success = false;
                r.ErrorString = "确认失败！01";
                return r;
            }
            try
            {
                int _bizId = Convert.ToInt32(BIZID);
                // A missing STATUS converts to 0 and is rejected by the check below. Non-numeric
                // text throws and is caught.
                int _status = Convert.ToInt32(STATUS);
                if (_status != 1 && _status != 2)
                {
                    r.Success = false;
                    r.ErrorString = "确认失败！02";
                    return r;
                }
                Message _message = _Callano_DbContext.Message.Fetch(new Message() { BIZID = _bizId});
                if (_message == null)
                {
                    r.Success = false;
                    r.ErrorString = "确认失败！03";
                    return r;
                }

                // A message STATUS above 0 means the request was already answered, so the same
                // request cannot be processed twice.
                if (_message.STATUS > 0)
                {
                    r.Success = false;
                    r.ErrorString = "重复处理！";
                    return r;
                }
                if (_message.RECEIVER_ID != SessionBIZ.FetchCurrUser().ID)
                {
                    r.Success = false;
                    r.ErrorString = "确认失败！03";
                    return r;
                }

                Friend _friend = _Callano_DbContext.Friend.Fetch(_message.BIZID.ToInt());
                if (_friend == null)
                {
                    r.Success = false;
                    r.ErrorString = "确认失败！04";
                    return r;
                }

                _friend.STATUS = _status;
                _friend.ADDTIME = DateTime.Now;
                _friend.EDITTIME = DateTime.Now;
                if (!_Callano_DbContext.Friend.Update(_friend).Success)
                {
                    r.Success = false;
                    r.ErrorString = "确认失败！05";
                    return r;
                }
                //朋友已接收，加到我的人际中
                if (_friend.STATUS == 1)
                {
                    // On acceptance, both sides get a person record. The sender's existing record
                    // for the current user, matched by owner ID and user code, becomes STATUS 1. A
                    // new record with a fresh GUID is then inserted into the current user's list
                    // for the sender.
                    Users _users = _Callano_DbContext.Users.Fetch(_friend.USERID.ToInt());
                    if (_users == null)
                    {
                        r.Success = false;
                        r.ErrorString = "确认失败！06";
                        return r;
                    }
                    Person _person = _Callano_DbContext.Person.Fetch(new Person() { USERID = _users.ID.ToInt(), USERCODE = SessionBIZ.FetchCurrUser().USERCODE });
                    if (_person == null)
                    {
                        r.Success = false;
                        r.ErrorString = "确认失败！07";
                        return r;
                    }
                    _person.STATUS = 1;
                    _person.EDITTIME = DateTime.Now;
                    if (!_Callano_DbContext.Person.Update(_person).Success)
                    {
                        r.Success = false;
                        r.ErrorString = "确认失败！08";
                        return r;
                    }
                    Person _anotherPerson = new Person();
                    _anotherPerson.PERGUID = Guid.NewGuid().ToString();
                    _anotherPerson.PERSONNAME = _users.USERNAME;
                    _anotherPerson.USERCODE = _users.USERCODE!=null?_users.USERCODE.ToString():null;
                    _anotherPerson.STATUS = 1;
                    _anotherPerson.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                    _anotherPerson.ADDTIME = DateTime.Now;
                    _anotherPerson.EDITTIME = DateTime.Now;
                    if (!_Callano_DbContext.Person.Insert(_anotherPerson).Success)
                    {
                        r.Success = false;
                        r.ErrorString = "确认失败！09";
                        return r;
                    }
                }
                // The message is marked last, with the chosen status, so it stays pending if any
                // earlier step fails.
                _message.STATUS = _status;
                if (!_Callano_DbContext.Message.Update(_message).Success)
                {
                    r.Success = false;
                    r.ErrorString = "确认失败！10";
                    return r;
                }
                r.Success = true;
            }
            catch (Exception)
            {
                r.Success = false;
                r.ErrorString = "确认失败！10";
            }
            return r;
        }








        public void AddPersonHND(HttpContext context)
        {
            HttpContext _context = context;
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(AddPerson(_context)));

        }
        /// <summary>
        /// Creates or updates a person for the current user from form fields. An empty GUID means a
        /// new person under a fresh GUID, and an existing GUID must belong to the current user. An
        /// unknown GUID is accepted only when READLOCAL is present, and then a new person is
        /// created under that GUID. The saved GUID is returned in Data2.
        /// </summary>
        public Result<int> AddPerson(HttpContext context)
        {
            Result<int> r = new Result<int>();
            try 
            {
                string oldguid = context.Request["GUID"];
                string xm = context.Request["XM"];
                string xb = context.Request["XB"];
                string sjh = context.Request["SJH"];
                string yx = context.Request["YX"];
                string ryfl = context.Request["RYFL"];
                string yhid = context.Request["YHID"];
                string sr = context.Request["SR"];
                string desc = context.Request["DESC"];
                string star = context.Request["STAR"];
                string readLocal= context.Request["READLOCAL"];

                if (string.IsNullOrEmpty(xm))
                {
                    r.Success = false;
                    r.ErrorString = "请输入姓名!";
                    return r;
                }

                Person _person = new Person();
                
                if (string.IsNullOrEmpty(oldguid))
                {
                    oldguid = Guid.NewGuid().ToString();
                }
                else 
                {
                    _person = _Callano_DbContext.Person.Fetch(new Person() { PERGUID = oldguid });
                    if (_person == null)
                    {
                        if (string.IsNullOrEmpty(readLocal))
                        {
                            r.Success = false;
                            r.ErrorString = "无此GUID!";
                            return r;
                        }
                        else
                        { 
                         _person = new Person();
                        }
                    }
                    else if (_person.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        r.Success = false;
                        r.ErrorString = "无权限!";
                        return r;
                    }
                }
                
                // YHID links the person to a registered user. That user code must exist, and no
                // other person in the current user's list may already carry it.
                if (!string.IsNullOrEmpty(yhid))
                {
                    Users _users = _Callano_DbContext.Users.Fetch(new Users() { USERCODE = yhid});
                    if (_users == null)
                    {
                        r.Success = false;
                        r.ErrorString = "用户ID不存在!";
                        return r;
                    }
                    List<Person> _existslist = _Callano_DbContext.Person.FetchList(new Person() { USERCODE = yhid, USERID =SessionBIZ.FetchCurrUser().ID.ToInt() });
                    if (string.IsNullOrEmpty(oldguid))//add
                    {
                        if (_existslist.Count > 0)
                        {
                            r.Success = false;
                            r.ErrorString = "用户ID重复!";
                            return r;
                        }
                    }
                    else// old
                    {
                        if (_existslist.FirstOrDefault(p => p.ID != _person.ID) != null)
                        {
                            r.Success = false;
                            r.ErrorString = "用户ID重复!";
                            return r;
                        }
                    }
                }
                _person.PERSONNAME=xm;
                if (!string.IsNullOrEmpty(xb))
                {
                    // XB is parsed as an integer. When XB is empty, SEX is set to int.MinValue
                    // instead.
                    _person.SEX = Convert.ToInt32(xb);
                }
                else 
                {
                    _person.SEX = int.MinValue;
                }
                _person.PHONE=sjh;
                _person.EMAIL=yx;
                _person.PERSONTYPE=ryfl;
                if (!string.IsNullOrEmpty(sr))
                {
                    _person.BIRTHDAY = Convert.ToDateTime(sr);
                }
                _person.USERCODE = yhid.Trim();

                // When READLOCAL is exactly "TRUE", the intro is taken from the RequestData row
                // keyed by the person's GUID and replaces DESC. Whichever source is used is then
                // URL-decoded.
                if (!string.IsNullOrEmpty(readLocal) && "TRUE".Equals(readLocal))
                {
                    RequestData _r = _Callano_DbContext.RequestData.Fetch(new RequestData() {RequestId=oldguid });
                    if (_r != null)
                    {
                        desc = _r.RequestContent;
                    }
                }
                desc = HttpUtility.UrlDecode(desc);
                _person.INTRO = desc;
                _person.STAR =(star=="true"?1:0);
                _person.EDITTIME = DateTime.Now;
                ExecuteResult _fr=new ExecuteResult();
                // A positive ID means the record was loaded from the database, so it is updated.
                // Otherwise it is inserted with STATUS -1, the GUID, the current user as owner and
                // an add time, and the new ID is copied back.
                if (_person.ID > 0)
                {
                    //old
                    _fr = _Callano_DbContext.Person.Update(_person);
                }
                else 
                {
                    //add
                    _person.STATUS = -1;
                    _person.PERGUID = oldguid;
                    _person.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                    _person.ADDTIME = DateTime.Now;
                    _fr = _Callano_DbContext.Person.Insert(_person);
                    if (_fr.Success)
                    {
                        _person.ID = _fr.ID;
                    }
                }
                r.Success = _fr.Success;
                r.ErrorString = _fr.ResultString;
                //如果操作成功，提供 PERGUID
                if (_fr.Success)
                {
                    r.Data2 = new List<string>();
                    r.Data2.Add(_person.PERGUID);
                }
            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ErrorString = ex.ToString();
            }
            return r;
        }


        public void DelPersonHND(HttpContext context)
        {
            HttpContext _context = context;
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(DelPerson(_context)));
        }
        /// <summary>
        /// Deletes the current user's person with the given GUID; a missing record and one owned by
        /// someone else return the same message. If the person was linked to a registered user, the
        /// record in that user's list that stands for the current user is set to STATUS -1. The
        /// Friend row between the two users is then deleted, whichever direction it was stored in.
        /// </summary>
        public Result DelPerson(HttpContext context)
        {
            Result r = new Result();
            try 
            {
                string GUID = context.Request["GUID"];
                if (string.IsNullOrEmpty(GUID))
                {
                    r.Success = false;
                    r.ErrorString = "缺少参数！";
                    return r;
                }
                Person _person = _Callano_DbContext.Person.Fetch(new Person() { PERGUID = GUID });
                if (_person == null)
                {
                    r.Success = false;
                    r.ErrorString = "未找到！";
                    return r;
                }
                if (_person.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    r.Success = false;
                    r.ErrorString = "未找到！";
                    return r;
                }
                ExecuteResult _fr=_Callano_DbContext.Person.Delete(ConvertExt.ToInt(_person.ID));
                if (_fr.Success)
                {
                    Users _users = _Callano_DbContext.Users.Fetch(new Users() { USERCODE = _person.USERCODE});
                    if (_users != null)
                    {
                        Person _peopleMeetMe = _Callano_DbContext.Person.Fetch(new Person() { USERCODE=SessionBIZ.FetchCurrUser().USERCODE ,USERID =  _users.ID.ToInt()});
                        if (_peopleMeetMe != null)
                        {
                            _peopleMeetMe.STATUS = -1;
                            _fr = _Callano_DbContext.Person.Update(_peopleMeetMe);
                            if (_fr.Success)
                            {
                                Friend _friend = _Callano_DbContext.Friend.Fetch(new Friend() {USERID= _person.USERID,FRIENDID=_users.ID.ToInt() });
                                if (_friend != null)
                                {
                                    _fr = _Callano_DbContext.Friend.Delete(_friend);
                                }
                                else
                                {
                                    _friend = _Callano_DbContext.Friend.Fetch(new Friend() {USERID = _users.ID.ToInt(),FRIENDID= _person.USERID});
                                    if (_friend != null)
                                    {
                                        _fr = _Callano_DbContext.Friend.Delete(_friend);
                                    }
                                }
                            }
                        }
                    }
                }
                // The result reflects the last operation performed. That is the person delete
                // alone when no linked user or matching record exists, or the Friend delete when
                // the whole chain ran.
                r.Success = _fr.Success;
                r.ErrorString = _fr.ResultString;
                return r;
            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ErrorString = ex.ToString();
                return r;
            }

        }
        /// <summary>
        /// Imports the file DocBIZ reports as uploaded. When the upload gives no URL, nothing is
        /// written to the response.
        /// </summary>
        public void UploadPersonOKHND(HttpContext context)
        {
            FileURL _fu = _DocBIZ.UploadOK(context);
            if (!string.IsNullOrEmpty(_fu.url))
            {
                HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ImportPerson(context, _fu)));
            }
        }
        public void ImportPersonHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ImportPerson(context, null)));
        }
        /// <summary>
        /// Imports persons from an Excel file at the uploaded URL, first uploading from the request
        /// when no file is passed in. Every row is validated and converted before any insert, so
        /// one bad row means nothing is inserted. An insert failure stops the loop, and the rows
        /// inserted before it are kept.
        /// </summary>
        public Result ImportPerson(HttpContext context, FileURL fileURL)
        {
            Result r = new Result();
            try
            {
                if (fileURL == null)
                {
                    fileURL = _DocBIZ.Upload(context);
                }
                using (ExcelHelper _excelHelper = new ExcelHelper(context.Server.MapPath("~" + fileURL.url)))
                {
                    List<Person> _exceedPerson = new List<Person>();
                    DataTable _dt = _excelHelper.ExcelToDataTable(string.Empty, true);
                    // Row numbers in the error messages count data rows starting from 1.
                    int _rowIndex = 1;
                    foreach (DataRow _row in _dt.Rows)
                    {
                        Person _person = new Person();
                        _person.PERGUID = Guid.NewGuid().ToString();
                        _person.PERSONNAME = _row["姓名"].ToString();
                        string _rowSex = _row["性别"].ToString();
                        if (!string.IsNullOrEmpty(_rowSex))
                        {
                            // The value "男" maps to SEX 1 and any other non-empty text maps to 0.
                            // An empty cell leaves SEX unset.
                            _person.SEX = _rowSex == "男" ? 1 : 0;
                        }
                        _person.PHONE = _row["手机号"].ToString();
                        _person.EMAIL = _row["邮箱"].ToString();
                        _person.INTRO = _row["个人简介"].ToString();
                        string _rowPERSONTYPE = _row["人际分类"].ToString();
                        string _rowBirthday = _row["生日"].ToString();
                        if (string.IsNullOrEmpty(_person.PERSONNAME))
                        {
                            r.Success = false;
                            r.ErrorString = "第" + _rowIndex + "行人员姓名为空！";
                            return r;
                        }
                        if (!string.IsNullOrEmpty(_rowBirthday))
                        {
                            try
                            {
                                _person.BIRTHDAY = Convert.ToDateTime(_rowBirthday);
                            }
                            catch
                            {
                                r.Success = false;
                                r.ErrorString = "第" + _rowIndex + "行生日格式不对！";
                                return r;
                            }
                        }
                        if (!string.IsNullOrEmpty(_rowPERSONTYPE))
                        {
                            // The category column holds display text, which is turned back into a
                            // code through the RYFL dictionary. Text with no match rejects the
                            // whole file.
                            _person.PERSONTYPE = _DicBIZ.FetchDicVal("RYFL", _rowPERSONTYPE);
                            if (_person.PERSONTYPE == null)
                            {
                                r.Success = false;
                                r.ErrorString = "第" + _rowIndex + "行未匹配到人员分类文本！";
                                return r;
                            }
                        }

                        _exceedPerson.Add(_person);
                        _rowIndex++;
                    }

                    _rowIndex = 0;
                    foreach (Person personitem in _exceedPerson)
                    {
                        personitem.ADDTIME = DateTime.Now;
                        personitem.EDITTIME = DateTime.Now;
                        personitem.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                        ExecuteResult er = _Callano_DbContext.Person.Insert(personitem);
                        if (!er.Success)
                        {
                            r.Success = false;
                            r.ErrorString = er.ResultString;
                            return r;
                        }
                    }
                    r.Success = true;
                    return r;
                }
            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ErrorString = ex.ToString();
                return r;
            }
        }
        /// <summary>
        /// Writes the current user's persons to a timestamped .xlsx file under ~/Affix/file/ and
        /// sends it as a download. The optional RYFL filter is passed as a named parameter. The
        /// category text is produced in SQL by the database function fetchdic for the current user.
        /// </summary>
        public void PersonExportHND(HttpContext context)
        {
            try
            {
                string fileName = "人际导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx";
                string outputFile = context.Server.MapPath("~/Affix/file/") + fileName;

                ExcelHelper _excelHelper = new ExcelHelper(outputFile);
                string whereSql=string.Empty;
                NHashtable param = new NHashtable();
                string RYFL = context.Request["RYFL"];
                if (!string.IsNullOrEmpty(RYFL))
                {
                    whereSql = "persontype=@RYFL";
                    param.Add("RYFL", RYFL);
                }
                // The column aliases become the spreadsheet headers. Sex values 1 and 0 are turned
                // back into text and any other value becomes an empty string. BIRTHDAY is
                // formatted as year-month-day.
                string sqlCommand = "select personname as 姓名,"+
                    "(case when sex=1 THEN '男' when sex=0 THEN '女' else '' end) as 性别,"+
                    "phone as 手机号,"+
                    "email as 邮箱,"+
                    "fetchdic(" + SessionBIZ.FetchCurrUser().ID + ",persontype,'RYFL') as 人员分类,"+
                    "date_format(BIRTHDAY, '%Y-%m-%d') as 生日,"+
                    "INTRO as 个人简介 "+
                    "from person where " + 
                    (string.IsNullOrEmpty(whereSql)?"":(whereSql+" and "))+
                    "userid=" + SessionBIZ.FetchCurrUser().ID +" order by id asc";
                DataTable _dt = _Callano_DbContext.Person.FetchDataTable(sqlCommand, param);
                // The file is sent only when DataTableToExcel returns a positive value. Otherwise
                // the request ends with no output.
                if (_excelHelper.DataTableToExcel(_dt, "人员", true) > 0)
                {
                    HttpHelper.DownLoadFile(fileName, outputFile);
                }
            }
            catch (Exception ex)
            {
                // Errors are written to the response as plain text rather than JSON, because this
                // handler normally returns a file.
                context.Response.Write("对不起，导出异常：" + ex.ToString());
            }
        }

    }
}
