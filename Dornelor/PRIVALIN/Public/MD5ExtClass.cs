/*
 * Gathers string hashing and byte-list helpers. They include a salted MD5 scheme, where two random
 * capital letters are hashed with the password and then embedded inside the hex digest, and plain
 * MD5 and SHA1 digests that differ in text encoding and letter case. They also convert between
 * byte arrays and comma-separated decimal text. Ext_CreateMD5 and Ext_MD5Compare must be used as a
 * pair, because the comparer recovers the salt letters from the positions A and B where CreateMD5
 * inserted them.
 */
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Web.Security;

namespace PRIVALIN.Public
{
    public static class MD5ExtClass
    {
        /// <summary>
        /// A and B are character positions shared by CreateMD5, which inserts at them, and
        /// Ext_MD5Compare, which reads from them; changing either makes every previously stored
        /// value fail to compare.
        /// </summary>
        private readonly static int A = 9;
        private readonly static int B = 20;

        public static bool Ext_MD5Compare(this string pwd, string oldPwd)
        {
            // A stored value shorter than 30 characters is rejected before Substring runs, so a
            // short value returns false instead of throwing; a null oldPwd throws here.
            if (oldPwd.Length < 30) return false;
            return CreateMD5(new string[] { oldPwd.Substring(A, 1), oldPwd.Substring(B, 1) }, pwd).Equals(oldPwd);
        }
        public static string Ext_CreateMD5(this string pwd)
        {
            return CreateMD5(RandomLetters(), pwd);
        }

        /// <summary>
        /// 生成MD5
        /// </summary>
        /// <param name="letters"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        private static string CreateMD5(string[] letters, string pwd)
        {
            // The digest from HashPasswordForStoringInConfigFile is 32 uppercase hex characters;
            // inserting letters[0] at 9 gives 33 characters, then letters[1] at 20 gives 34.
            // Because the second insert lies after index 9, the first letter stays at index 9,
            // which Ext_MD5Compare relies on.
            return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(letters[0] + letters[1] + pwd, "MD5").Insert(A, letters[0]).Insert(B, letters[1]);
        }
        public static string Ext_StandardMD5(this string pwd)
        {
            return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(pwd, "MD5");

        }
        /// <summary>
        /// 32位MD5加密
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string MD5Encrypt32(string password)
        {
            string pwd = "";
            // Hashes the ASCII bytes of the input, so any non-ASCII character becomes '?' before
            // hashing; X2 yields 32 uppercase hex characters.
            MD5 md5 = MD5.Create();//实例化一个md5对像
                                   // 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择　
            byte[] s = md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(password));
            for (int i = 0; i < s.Length; i++)
            {
                // 将得到的字符串使用十六进制类型格式。格式后的字符是小写的字母，如果使用大写（X）则格式后的字符是大写字符 
                pwd += s[i].ToString("X2");

            }
            return pwd;
        }
        public static string GetMD5Hash(this string input)
        {
            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            // Uses the platform's default encoding, so for non-ASCII input the digest can differ
            // from GetMD5 and GetMd5Hash, which hash UTF-8 bytes; output is lowercase hex.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(input);
            byte[] array2 = x.ComputeHash(bytes, 0, bytes.Length);
            return string.Concat(array2.Select(b => b.ToString("x2")));
        }

        /// <summary> 
        /// 生成随机字母 
        /// </summary> 
        /// <returns></returns> 
        private static string[] RandomLetters()
        {
            string[] strs = new string[2];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] bytes = new byte[2];
                rng.GetBytes(bytes);
                // byte % 26 + 97 maps each random byte to 'a'..'z' before upper-casing; for
                // example 200 % 26 = 18, and 18 + 97 = 115, which is 's', stored as "S".
                strs[0] = Convert.ToChar(bytes[0] % 26 + 97).ToString().ToUpper();
                strs[1] = Convert.ToChar(bytes[1] % 26 + 97).ToString().ToUpper();
            }
            return strs;
        }

        /// <summary>
        /// 获取小写的MD5签名结果
        /// </summary>
        /// <param name="sDataIn">传入要加密的字符串</param>
        /// <returns></returns>
        public static string GetMD5(string sDataIn)
        {
            MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
            byte[] inputBye;
            byte[] outputBye;

            //create byte array of unencrypted password
            inputBye = System.Text.Encoding.UTF8.GetBytes(sDataIn);
            //now encrpt the byte array
            outputBye = md5CSP.ComputeHash(inputBye);
            md5CSP.Clear();

            //now convert the encrpted array back to a string
            string sDataOut = "";
            for (int i = 0; i < outputBye.Length; i++)
            {
                // X with PadLeft(2, '0') keeps a leading zero, so byte 0x0A becomes "0A"; the
                // final ToLower makes the result match GetMd5Hash for the same input.
                sDataOut += outputBye[i].ToString("X").PadLeft(2, '0');
            }

            return sDataOut.ToLower();
        }

        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="input">加密字符串</param>
        /// <returns>加密后字符串</returns>
        public static string GetMd5Hash(string input)
        {
            // Null input returns null instead of throwing.
            if (input == null)
            {
                return null;
            }

            //创建MD5实例           
            MD5 md5Hasher = System.Security.Cryptography.MD5.Create();

            // 将输入字符串转换为数组 

            byte[] data = md5Hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
            // 创建一个 Stringbuilder 来收集字节并创建字符串 
            StringBuilder sBuilder = new StringBuilder();

            // 循环遍历哈希数据的每一个字节并格式化为十六进制字符串

            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // 返回十六进制字符串 
            return sBuilder.ToString();
        }



        /// <summary>
        /// 16位MD5加密
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string MD5Encrypt16(string password)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // Takes 8 of the 16 hash bytes, starting at offset 4, as hyphenated uppercase pairs
            // like "AB-CD-..."; removing the hyphens leaves 16 hex characters.
            string t2 = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.Default.GetBytes(password)), 4, 8);
            t2 = t2.Replace("-", "");
            return t2;
        }

        /// <summary>
        /// 字符串转byte
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] StringToByteArray(string str)
        {
            // Null becomes an empty string. Fewer than two comma-separated parts returns null, so
            // a single value such as "5" is rejected, and any part that is not a number in 0..255
            // also returns null; "1,2,255" yields {1, 2, 255}.
            string[] tStr = (str ?? "").Split(',');
            if (tStr.Length < 2)
                return null;
            byte[] bList = new byte[tStr.Length];
            for (int i = 0; i < tStr.Length; i++)
            {
                try
                {
                    bList[i] = byte.Parse(tStr[i]);
                }
                catch (Exception)
                {

                    return null;
                }
            }
            return bList;

        }
        /// <summary>
        /// byte转字符串
        /// </summary>
        /// <param name="bList"></param>
        /// <returns></returns>
        public static string ByteArrayToString(byte[] bList)
        {

            // Inverse of StringToByteArray: an empty array gives "", and {1, 2, 255} gives
            // "1,2,255" once the trailing comma is cut off.
            if (bList.Length < 1)
                return "";
            string s = "";
            foreach (byte b in bList)
            {
                s = s + b + ",";
            }

            return s.Substring(0, s.Length - 1);
        }
        /// <summary>
        /// byte转字符
        /// </summary>
        /// <param name="blist"></param>
        /// <returns></returns>
        public static string GetString(byte[] blist)
        {
            return System.Text.Encoding.UTF8.GetString(blist);
        }
        /// <summary>
        /// 进行SHA1签名，用于验证挂起请求的有效性
        /// </summary>
        /// <param name="strSource">需要签名的字符串</param>
        /// <returns></returns>
        public static string GetSHA1(string strSource)
        {
            SHA1CryptoServiceProvider tSHA1 = new SHA1CryptoServiceProvider();
            // Hashes the default-encoding bytes and returns 40 uppercase hex characters with
            // BitConverter's hyphens removed.
            string strSHA1 = BitConverter.ToString(tSHA1.ComputeHash(System.Text.Encoding.Default.GetBytes(strSource))).Replace("-", "");
            return strSHA1;
        }
    }
}
