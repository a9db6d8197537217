/*
 * Resolves the application's base folder, adding bin\ when code runs inside a web request. Write
 * uses that folder to save text files into subfolders. The class also finds files by name and
 * extension through a recursive folder walk, and reads UTF-8 text, returning an empty string on
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Dornelor
{
    /// <summary>
    /// 文件夹操作类
    /// </summary>
    public class DirectoryHelper
    {
        /// <summary>
        /// 取得工程路径
        /// </summary>
        /// <returns></returns>
        public static string GetBaseDirectory()
        {
            // Outside a web request the domain base directory is used as it is; inside one, the
            // bin folder under it is used.
            if (System.Web.HttpContext.Current == null)
            {
                 return AppDomain.CurrentDomain.BaseDirectory;
            }
            return AppDomain.CurrentDomain.BaseDirectory + @"bin\";
        }


        /// <summary>
        /// dir文件夹 寻找所有名字中包含key的文文件
        /// </summary>
        /// <param name="dir">文件夹</param>
        /// <param name="nameKey">Int32（...） 文件名的关键包含字母</param>
        /// <param name="extension">文件的扩展名 如：.sql</param>
        /// <returns></returns>
        public static List<FileInfo> GetAllFiles(DirectoryInfo dir, string nameKey, string extension)
        {
            List<FileInfo> listReturn = new List<FileInfo>();
            // The extension comparison is exact and case-sensitive and includes the dot, so ".sql"
            // does not match ".SQL". An empty nameKey matches every name.
            foreach (FileInfo f in dir.GetFiles())
            {//查找文件
                if (f.Extension.Equals(extension) && f.Name.Contains(nameKey))
                {
                    listReturn.Add(f);
                }
            }
            // Files in the current folder are listed first, then the matches of each subfolder,
            // found depth-first through the same method.
            foreach (DirectoryInfo d in dir.GetDirectories())
            {//查找子目录
                foreach (FileInfo f in GetAllFiles(d, nameKey, extension))
                    listReturn.Add(f);
            }
            return listReturn;
        }

        /// <summary>
        /// 写文件文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="folder"></param>
        /// <param name="content"></param>
        /// <param name="encoding">GB2312、utf-8</param>
        public static string Write(string fileName, string folder, string content, string encoding)
        {
            string path = string.Empty;
            // Chooses the base folder the same way as GetBaseDirectory. folder is appended
            // directly, so the base path must already end with a separator.
            if (System.Web.HttpContext.Current == null)
            {
                path = AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                path = AppDomain.CurrentDomain.BaseDirectory + @"bin\\";
            }
            path += folder;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // FileMode.Create replaces any existing file of that name. The content is encoded with
            // the named encoding, e.g. "utf-8", and GetEncoding throws for an unknown name.
            using (FileStream myfs = new FileStream(path + @"\" + fileName, FileMode.Create))
            {
                byte[] b = Encoding.GetEncoding(encoding).GetBytes(content);
                myfs.Write(b, 0, b.Length);
                myfs.Flush();
                myfs.Close();
            }

            // Returns the full path of the file just written.
            return path + @"\" + fileName;
        }


        public static string Read(string path)
        {
            try
            {
                // Any failure, such as a missing file, returns "", so an absent file cannot be
                // told apart from an empty one. The file is always read as UTF-8.
                StreamReader sr = new StreamReader(path, System.Text.Encoding.GetEncoding("utf-8"));

                string retStr = sr.ReadToEnd();
                sr.Close();

                return retStr;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 在程序根目录下创建文件夹并返回其路径
        /// </summary>
        public static string CreatePath(string folder)
        {
            // GetDirectoryName drops the base directory's trailing separator, so one is added back
            // before the folder name. The path is returned whether the folder was created now or
            // already existed.
            string wwwRoot = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            string path = wwwRoot + Path.DirectorySeparatorChar + folder;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }
}
