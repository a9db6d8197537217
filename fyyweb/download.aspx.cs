/*
 * Sends a file to the client, chosen in one of two ways. A vertype parameter picks a release file
 * under /version/. Without vertype, an id parameter looks up an attachment record, whose stored
 * name locates the file under /Affix/file/ and whose original name becomes the download name. Both
 * paths meet at one existence check before HttpHelper.DownLoadFile writes the file.
 */
using System;
using System.Web;

using System.IO;

using Dornelor;

using Model;
using Business;

namespace fyyweb
{
    public partial class download : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string DISPLAYNAME = string.Empty;

            string PATH = string.Empty;

            string VERTYPE = Request["vertype"]; //win、and、desk

            if (!string.IsNullOrEmpty(VERTYPE))
            {
                // The three known values build a name from a SettingBIZ version. If ANDVER were
                // 3.1, vertype=and gives FYYAND3.1.apk.
                if (VERTYPE.Equals("win")  || VERTYPE.Equals("and") || VERTYPE .Equals ("desk"))
                {
                    if (VERTYPE.Equals("win"))
                    {
                        DISPLAYNAME = "CALLANO" + Business.SettingBIZ.WINVER + ".exe";
                    }
                    else if (VERTYPE.Equals("and"))
                    {
                        DISPLAYNAME = "FYYAND" + Business.SettingBIZ.ANDVER + ".apk";
                    }
                    else if (VERTYPE.Equals("desk"))
                    {
                        DISPLAYNAME = "FYYSYNC" + Business.SettingBIZ.DESKVER + ".exe";
                    }
                }
                else
                {
                    // Any other value is cut to its last path segment, so "a/b.zip" maps to
                    // /version/b.zip.
                    DISPLAYNAME = Path.GetFileName(VERTYPE);
                }
                              

                PATH = this.Server.MapPath ("/version/" + DISPLAYNAME);
            }
            else
            {
                DocBIZ _docbiz = new DocBIZ ();
                
                string Id = Request["id"]; 
                if (string.IsNullOrEmpty(Id))
                {
                    Response.Write("参数空！");
                    return;
                }

                Model.Affix _file = _docbiz.GetAffix(Id);
                                
                // A null record gets one message that covers both not-found and no-access.
                if (_file == null)
                {
                    Response.Write("不存在或无权访问！");
                    return;
                }

                PATH = this.Server.MapPath ("/Affix/file/" + _file.CURNAME);
                DISPLAYNAME = _file.ORINAME;
            }

            FileInfo _fileinfo = new FileInfo(PATH);

            // Both branches can name a file that isn't on disk, so this check guards both.
            if (!_fileinfo.Exists)
            {
                Response.Write("文件不存在！");
                return;
            }

            HttpHelper.DownLoadFile(DISPLAYNAME, _fileinfo.FullName);

            
        }
    }
}
