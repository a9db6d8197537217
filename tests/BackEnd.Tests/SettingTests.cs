using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Every test in the "server" collection shares one Server fixture. Each test starts with
    /// NewUser() so that it does not depend on state left by another test.
    /// </summary>
    [Collection("server")]
    public class SettingTests
    {
        readonly Server _server;

        public SettingTests(Server server)
        {
            _server = server;
        }

        [Fact]
        public void UserInfoIsUpdatedAndCheckedForClashes()
        {
            // The first user exists only so that its login name can be used to trigger the clash
            // check below.
            string other = _server.NewUser();
            string email = _server.NewUser();
            // The new login name is built from characters 1 to 8 of the email, so it differs from
            // every other user's name. The email must be at least 9 characters long.
            string login = "n" + email.Substring(1, 8);
            Assert.True((bool)_server.Post("userinfo_update", "USERNAME=新昵称", "LOGINNAME=" + login, "EMAIL=" + email)["Success"]);
            Assert.Equal("新昵称", (string)_server.PostJson("api_login", "{\"Name\":\"" + login + "\",\"Password\":\"abc123\"}")["CnUserName"]);
            // Empty LOGINNAME and EMAIL leave both unchanged. The next login still works with the
            // old name.
            Assert.True((bool)_server.Post("userinfo_update", "USERNAME=又改了", "LOGINNAME=", "EMAIL=")["Success"]);
            Assert.Equal("又改了", (string)_server.PostJson("api_login", "{\"Name\":\"" + login + "\",\"Password\":\"abc123\"}")["CnUserName"]);
            // This fails because the login name belongs to the other user.
            Assert.Equal("用户名或邮箱已被使用！", (string)_server.Post("userinfo_update", "USERNAME=x", "LOGINNAME=" + other, "EMAIL=" + email)["ErrorString"]);
            Assert.Equal("邮箱格式不正确！", (string)_server.Post("userinfo_update", "USERNAME=x", "EMAIL=bad")["ErrorString"]);
        }

        [Fact]
        public void DiyCodeIsSavedAndReadBack()
        {
            _server.NewUser();
            // This is a 72-character code: 66 ones followed by "000001". It must come back
            // unchanged.
            string code = new string('1', 66) + "000001";
            Assert.True((bool)_server.Post("save_diy", "DIYCODE=" + code)["Success"]);
            Assert.Equal(code, (string)_server.Post("view_diy")["OBJ"]);
            Assert.Equal("个性化设置格式不对！", (string)_server.Post("save_diy", "DIYCODE=12ab")["ErrorString"]);
        }

        [Fact]
        public void PasswordChangeNeedsTheOldOne()
        {
            string email = _server.NewUser();
            // Each check is made before the password changes. A wrong old password and a
            // mismatched repeat are both rejected while "abc123" is still valid.
            Assert.Equal("原密码不正确！", (string)_server.Post("pwdupdate", "OLDPWD=wrong", "PWD=xyz789", "PWD2=xyz789")["ErrorString"]);
            Assert.Equal("两次密码输入不一致！", (string)_server.Post("pwdupdate", "OLDPWD=abc123", "PWD=xyz789", "PWD2=xyz788")["ErrorString"]);
            Assert.True((bool)_server.Post("pwdupdate", "OLDPWD=abc123", "PWD=xyz789", "PWD2=xyz789")["Success"]);
            // Logging in with the new password proves the change took effect.
            _server.Login(email, "xyz789");
        }

        [Fact]
        public void AccessLogListsTheRequestsJustMade()
        {
            _server.NewUser();
            _server.Post("diaryadd", "DATE=2026-01-01", "CONTENT=x", "AUTHTYPE=1", "AFFIXGUID=");
            _server.Post("dicadd", "DICTYPE=doc", "FLMC=日志测试");
            JObject log = _server.Post("search_log");
            // The log lists newest first, so the dicadd entry ("分类") comes before the diaryadd
            // entry ("日记").
            Assert.Equal(new[] { "分类", "日记" }, log["Data"].Select(l => (string)l["PAGENAME"]));
            Assert.Equal(1, (int)_server.Post("search_log", "MKFL=1")["Total"]);
            // Data[0] is the newest entry, the dicadd request, as the URL check confirms.
            int id = (int)log["Data"][0]["ID"];
            Assert.Contains("optype=dicadd", (string)_server.Post("logview", "ID=" + id)["Data"][0]["URL"]);
            Assert.Equal(id, (int)_server.Post("fetch_lastest_access")["Data"][0]["ID"]);
            // A different user must not be able to read this user's log entry.
            _server.NewUser();
            Assert.Equal("未找到！", (string)_server.Post("logview", "ID=" + id)["ErrorString"]);
        }

        [Fact]
        public void MessagesAreTheOnesReceived()
        {
            string receiver = _server.NewUser();
            // This USERCODE is read while logged in as the receiver, so the later friend request
            // is addressed to the receiver.
            string code = (string)_server.Post("search_person")["Data"][0]["USERCODE"];
            _server.NewUser();
            _server.Post("personadd", "XM=收件人", "YHID=" + code);
            _server.Post("join_friend", "FRIEND_ID=" + code);
            // The sender's own message list stays empty. The message goes only to the receiver.
            Assert.Empty(_server.Post("search_message")["Data"]);
            _server.Login(receiver);
            // This filters by the current year, the same year the message was sent in.
            JObject messages = _server.Post("search_message", "YEAR=" + System.DateTime.Now.Year);
            Assert.Equal(1, (int)messages["Total"]);
            Assert.Equal("添加朋友", (string)messages["Data"][0]["CONTENT"]);
            Assert.Equal(new[] { System.DateTime.Now.Year }, _server.Post("fetch_message_year")["Data"].Select(y => (int)y["value"]));
            Assert.Equal(1, (int)_server.Post("fetch_portalobj")["Data"][0]["MsgCount"]);
        }
    }
}
