/*
 * Runs a three-key encrypt-decrypt-encrypt sequence of DesByte08 calls on single 8-byte blocks.
 * Block-by-block routines wrap it for whole buffers, using one fixed key made from a literal
 * string for all three keys.
 */
using System;
using System.Text;

namespace VelbeVik
{
    public  class Des3Byte08
    {
        //密钥1，密钥2，密钥3
        public static bool Decryptor(byte[] key1, byte[] key2, byte[] key3, byte[] bufS, byte[] bufD)
        {
            // Undoes Encrypt by running its steps in reverse: decrypt with key3, encrypt with
            // key2, then decrypt with key1; Temp1 and Temp2 hold the intermediate blocks.
            byte[] Temp1 = new byte[8], Temp2 = new byte[8];
            DesByte08.Decryptor(key3, bufS, Temp1);
            DesByte08.Encrypt(key2, Temp1, Temp2);
            DesByte08.Decryptor(key1, Temp2, bufD);
            return true;
        }

        public static bool Encrypt(byte[] key1, byte[] key2, byte[] key3, byte[] bufS, byte[] bufD)
        {
            byte[] Temp1 = new byte[8], Temp2 = new byte[8];

            DesByte08.Encrypt(key1, bufS, Temp1);
            DesByte08.Decryptor(key2, Temp1, Temp2);
            DesByte08.Encrypt(key3, Temp2, bufD);
            return true;
        }


        //密码
        public static bool DeccryptStr(byte[] bufS, byte[] bufD, ref int bufDlen)
        {
            byte[] Temp1 = new byte[8], Temp2 = new byte[8];
            byte[] Tkey1 = System.Text.Encoding.UTF8.GetBytes("11111111");
            byte[] Tkey2 = Tkey1;
            byte[] Tkey3 = Tkey1;
            // Only whole 8-byte blocks are processed: 20 input bytes give Len 2 and bufDlen 16,
            // and the last 4 bytes are ignored; zero padding added by EncryptStr is not removed.
            int Len = bufS.Length / 8;
            int len2 = Len * 8;

            bufDlen = len2;
            for (int i = 0; i < Len; i++)
            {
                Array.Copy(bufS, i * 8, Temp2, 0, 8);
                Decryptor(Tkey1, Tkey2, Tkey3, Temp2, Temp1);

                Array.Copy(Temp1, 0, bufD, i * 8, 8);
            }
            return true;
        }

        public static bool EncryptStr(byte[] bufS, byte[] bufD, ref int bufDlen)
        {
            byte[] Temp1 = new byte[8], Temp2 = new byte[8];
            byte[] Tkey1 = System.Text.Encoding.UTF8.GetBytes("11111111");
            byte[] Tkey2 = Tkey1;
            byte[] Tkey3 = Tkey1;
            int Len = bufS.Length / 8;
            int len1 = Len * 8;
            // Rounds the length up to a multiple of 8: 13 bytes give Len 1 and len1 8, which
            // become len1 16 and Len 2. bufS1 is zero-filled, so bytes 13 to 15 are zeros, and
            // bufD must hold at least len1 bytes.
            if (len1 < bufS.Length)
            {
                len1 += 8;
                Len++;
            }
            byte[] bufS1 = new byte[len1];
            Array.Copy(bufS, bufS1, bufS.Length);

            bufDlen = len1;
            for (int i = 0; i < Len; i++)
            {
                Array.Copy(bufS1, i * 8, Temp2, 0, 8);
                Encrypt(Tkey1, Tkey2, Tkey3, Temp2, Temp1);
                Array.Copy(Temp1, 0, bufD, i * 8, 8);
            }
            return true;
        }
    }
}
