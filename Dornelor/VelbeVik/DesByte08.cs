using System.Security.Cryptography;

namespace VelbeVik
{
    /// <summary>
    /// 单个8字节块的DES运算（ECB，无填充）
    /// </summary>
    public class DesByte08
    {
        public static bool Encrypt(byte[] key, byte[] bufS, byte[] bufD)
        {
            return Transform(key, bufS, bufD, true);
        }

        public static bool Decryptor(byte[] key, byte[] bufS, byte[] bufD)
        {
            return Transform(key, bufS, bufD, false);
        }

        /// <summary>
        /// Transforms only the first eight bytes of bufS into bufD. Both arrays need at least eight
        /// bytes, and key must suit DES.
        /// </summary>
        private static bool Transform(byte[] key, byte[] bufS, byte[] bufD, bool encrypt)
        {
            using (DES des = DES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                using (ICryptoTransform transform = encrypt ? des.CreateEncryptor(key, null) : des.CreateDecryptor(key, null))
                {
                    transform.TransformBlock(bufS, 0, 8, bufD, 0);
                }
            }
            // Never returns false; failures arrive as exceptions.
            return true;
        }
    }
}
