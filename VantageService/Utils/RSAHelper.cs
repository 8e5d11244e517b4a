/*
 * Encrypts a UTF-8 string with an RSA public key given as XML and returns the ciphertext as
 * Base64. Input too long for a single RSA operation is split into blocks, and the encrypted blocks
 * are joined in order.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    public class RSAHelper
    {
		/// <summary>
        /// 公钥分段加密
        /// </summary>
        public static string SubRSAEncrypt(string xmlPublicKey, string enptStr)
        {
            //声明一个RSACryptoServiceProvider类对象
            using RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.FromXmlString(xmlPublicKey);//从一个XML字符串中初始化RSA对象
            byte[] MI;                              //密文
            byte[] enptByte = Encoding.UTF8.GetBytes(enptStr);
            // PKCS#1 v1.5 padding (the false argument to Encrypt) uses 11 bytes of each block, so
            // a 2048-bit key fits 256 - 11 = 245 plaintext bytes.
            int MaxBlockSize = RSA.KeySize / 8 - 11;    //加密块最大长度
            if (enptByte.Length <= MaxBlockSize)
            {
                MI = RSA.Encrypt(enptByte, false);
            }
            else
            {
                using (MemoryStream PlainStream = new MemoryStream(enptByte))
                using (MemoryStream CrypStream = new MemoryStream())
                {
                    Byte[] Buffer = new Byte[MaxBlockSize];
                    int BlockSize = PlainStream.Read(Buffer, 0, MaxBlockSize);

                    // Each block encrypts to one key-sized chunk. With that key, 600 bytes split
                    // into 245, 245 and 110 and produce 768 bytes of ciphertext.
                    while (BlockSize > 0)
                    {
                        Byte[] ToEncrypt = new Byte[BlockSize];
                        Array.Copy(Buffer, 0, ToEncrypt, 0, BlockSize);

                        Byte[] Cryptograph = RSA.Encrypt(ToEncrypt, false);
                        CrypStream.Write(Cryptograph, 0, Cryptograph.Length);

                        BlockSize = PlainStream.Read(Buffer, 0, MaxBlockSize);
                    }

                    MI = CrypStream.ToArray();
                }
            }
            return Convert.ToBase64String(MI);		//把加了密的信息转换为Base64格式
        }
    }
}
