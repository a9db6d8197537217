/*
 * Builds one database context that holds a Logic<T> for each of nineteen entity types and gives
 * them all the same connection string and database type. The constructor that takes a string
 * chooses between SQL Server and SQLite. It copies both values onto the context itself and onto
 * every Logic field, and only then, for SQLite, checks the schema: it adds the ISCHECKIN column to
 * Events and creates the RequestData table when they are missing. Callers reach each table through
 * the public readonly fields.
 */
namespace Model
{
    using Fdb;
    using Fdb.Common;
    using System.Configuration;

    public class Callano_DbContext : BaseDbContext
    {
        /// <summary>
        /// Each field is created when the context is built and never reassigned, so the constructor
        /// below configures these same instances.
        /// </summary>
        public readonly Logic<Accesslog> Accesslog = new Logic<Accesslog>();
        public readonly Logic<Model.Account> Account = new Logic<Model.Account>();
        public readonly Logic<Model.Affix> Affix = new Logic<Model.Affix>();
        public readonly Logic<Model.Diary> Diary = new Logic<Model.Diary>();
        public readonly Logic<Model.Dic> Dic = new Logic<Model.Dic>();
        public readonly Logic<Model.Dictype> Dictype = new Logic<Model.Dictype>();
        public readonly Logic<Model.Doc> Doc = new Logic<Model.Doc>();
        public readonly Logic<Model.Events> Events = new Logic<Model.Events>();
        public readonly Logic<Model.Person> Person = new Logic<Model.Person>();
        public readonly Logic<Model.Plan> Plan = new Logic<Model.Plan>();
        public readonly Logic<Users> Users = new Logic<Users>();
        public readonly Logic<UserToken> UserToken = new Logic<UserToken>();
        public readonly Logic<Suggestion> Suggestion = new Logic<Suggestion>();
        public readonly Logic<Team> Team = new Logic<Team>();
        public readonly Logic<Friend> Friend = new Logic<Friend>();
        public readonly Logic<Message> Message = new Logic<Message>();
        public readonly Logic<Auth> Auth = new Logic<Auth>();
        public readonly Logic<PlanMember> PlanMember = new Logic<PlanMember>();
        public readonly Logic<RequestData> RequestData = new Logic<RequestData>();

        /// <summary>
        /// Sets no connection string or database type on the context or on any Logic field; only
        /// the other constructor configures them.
        /// </summary>
        public Callano_DbContext() { }
         
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectionString">连接数据库</param>
        public Callano_DbContext(string connectionString)
        {
            // SQL Server is the default; SQLite is chosen only by the test below.
            DatabaseType dataType = DatabaseType.SqlServer;
            // Because && binds tighter than ||, either test alone selects SQLite: the fyydbtype
            // app setting equal to "sqlite", or a connection string containing "sqlite". Both
            // comparisons are case-sensitive, so "Data Source=app.sqlite" selects SQLite but
            // "SQLite" in the setting does not. A null connection string with no setting stays on
            // SQL Server.
            if (ConfigurationManager.AppSettings["fyydbtype"] != null
                && ConfigurationManager.AppSettings["fyydbtype"].Equals("sqlite")
                || (connectionString != null && connectionString.Contains("sqlite")))
            {
                dataType = DatabaseType.Sqlite;
            }

            this.ConnectionString = connectionString;
            this.DatabaseType = dataType;
            // Every Logic field needs both values copied by hand; a field added above but left out
            // of this list is not configured by this constructor.
            this.Accesslog.ConnectionString = connectionString;
            this.Accesslog.DatabaseType = dataType;
            this.Account.ConnectionString = connectionString;
            this.Account.DatabaseType = dataType;
            this.Affix.ConnectionString = connectionString;
            this.Affix.DatabaseType = dataType;
            this.Diary.ConnectionString = connectionString;
            this.Diary.DatabaseType = dataType;
            this.Dic.ConnectionString = connectionString;
            this.Dic.DatabaseType = dataType;
            this.Dictype.ConnectionString = connectionString;
            this.Dictype.DatabaseType = dataType;
            this.Doc.ConnectionString = connectionString;
            this.Doc.DatabaseType = dataType;
            this.Events.ConnectionString = connectionString;
            this.Events.DatabaseType = dataType;
            this.Person.ConnectionString = connectionString;
            this.Person.DatabaseType = dataType;
            this.Plan.ConnectionString = connectionString;
            this.Plan.DatabaseType = dataType;
            this.Users.ConnectionString = connectionString;
            this.Users.DatabaseType = dataType;
            this.UserToken.ConnectionString = connectionString;
            this.UserToken.DatabaseType = dataType;
            this.Suggestion.ConnectionString = connectionString;
            this.Suggestion.DatabaseType = dataType;
            this.Team.ConnectionString = connectionString;
            this.Team.DatabaseType = dataType;
            this.Friend.ConnectionString = connectionString;
            this.Friend.DatabaseType = dataType;
            this.Message.ConnectionString = connectionString;
            this.Message.DatabaseType = dataType;
            this.Auth.ConnectionString = connectionString;
            this.Auth.DatabaseType = dataType;
            this.PlanMember.ConnectionString = connectionString;
            this.PlanMember.DatabaseType = dataType;
            this.RequestData.ConnectionString = connectionString;
            this.RequestData.DatabaseType = dataType;

            // The schema checks come after the fields are configured, because Events and
            // RequestData use the connection set above.
            if (dataType == DatabaseType.Sqlite)
            {
                // Describes an INTEGER column ISCHECKIN on table Events, matching the nullable
                // ISCHECKIN property of the Events model.
                FieldClass fc = new FieldClass();
                fc.FieldName = "ISCHECKIN";
                fc.TableName = "Events";
                fc.FieldTypeName = "INTEGER";

                // Guarded so CreateField is called only when IsFieldExists reports false for this
                // column.
                if (!Events.IsFieldExists(fc))
                {
                    Events.CreateField(fc);
                }

                // The table check goes through the base class's logic object, and
                // RequestData.CreateTable runs only when it reports the table absent. SQL Server
                // databases get neither step.
                if (!FetchBaseDbLogic().IsTableExist("RequestData"))
                {
                    RequestData.CreateTable();
                }
            }
        }
    }
}
