using System;
using System.Text;
using VelbeVik;

namespace Dornelor
{
    public class EncryptHelper
    {
        /// <summary>
        /// 3DES（Des3Byte08）加密，结果转base64
        /// </summary>
        public static string Encrypt(string str)
        {
            byte[] source = Encoding.UTF8.GetBytes(str);
            // Rounds the UTF-8 length up to a multiple of 8: 13 bytes gives 16, and 16 stays 16.
            byte[] buffer = new byte[(source.Length + 7) / 8 * 8];
            int length = 0;
            Des3Byte08.EncryptStr(source, buffer, ref length);
            return Convert.ToBase64String(buffer, 0, length);
        }
    }
}
