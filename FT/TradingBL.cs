using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace FT.TradingBL
{
    public static class CommonMethods
    {
        /// <summary>
        /// Decrypts base64 Triple DES data (ECB, PKCS7) whose key is the MD5 hash of the given key
        /// </summary>
        public static string DecryptTDES(string data, string key)
        {
            using (MD5 md5 = MD5.Create())
            using (TripleDES tdes = TripleDES.Create())
            {
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                byte[] buffer = Convert.FromBase64String(data);
                return Encoding.UTF8.GetString(tdes.CreateDecryptor().TransformFinalBlock(buffer, 0, buffer.Length));
            }
        }
    }

    public static class MsgManager
    {
        /// <summary>
        /// Message text for a code, from the site's messages section; empty for an unknown code
        /// </summary>
        public static string GetMsgCodeValue(string code)
        {
            NameValueCollection messages = (NameValueCollection)ConfigurationManager.GetSection("messages");
            return messages[code] ?? string.Empty;
        }
    }
}
