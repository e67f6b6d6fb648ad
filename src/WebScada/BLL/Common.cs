/*
 * Static helpers used by the BLL and the pages: reading the first CPU's identifier through WMI,
 * DES-decrypting Base64 text with fixed key material, wrapping an exception for display, hashing a
 * password with SHA1 through forms authentication, and naming roles. The methods do not call each
 * other and share only read-only fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Web.Configuration;
using System.Web.Security;

namespace webSCADA.BLL
{
    internal static class Common
    {
        /// <summary>
        /// DES initialisation vector, which must be exactly 8 bytes.
        /// </summary>
        static readonly byte[] Keys = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        /// <summary>
        /// Its UTF-8 bytes form the DES key, so they must total 8 bytes or CreateDecryptor throws
        /// and DecryptDES reports failure.
        /// </summary>
        static readonly string token = "CHANGEME";

        /// <summary>
        /// 获取CPU唯一标识
        /// </summary>
        internal static string GetProcessorId()
        {
            ManagementClass managementClass = new ManagementClass("win32_processor");//声明CPU管理对象
            ManagementObjectCollection managementObject = managementClass.GetInstances();//声明一个CPU元素的管理对象集合
            string str = string.Empty;
            // Only the first processor is read; with no instances the empty string is returned.
            foreach (ManagementObject mo in managementObject)
            {//枚举本机上CPU.这里只取一个CPU
                str = mo.Properties["processorID"].Value.ToString();
                break;
            }
            return str;
        }

        /// <summary>
        /// Uses the provider's default CBC mode with PKCS7 padding; status tells a real result from
        /// the empty string returned on any failure, such as invalid Base64 or bad padding.
        /// </summary>
        internal static string DecryptDES(string decryptString, out bool status)
        {
            status = true;
            try
            {
                byte[] desKey = Encoding.UTF8.GetBytes(token);
                byte[] desIV = Keys;
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider dp = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dp.CreateDecryptor(desKey, desIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // Finishes the last block and strips the padding; without it the tail of the
                // plaintext would be missing.
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                status = false;
                return string.Empty;
            }
        }
        /// <summary>
        /// 获取错误类型信息字符串
        /// </summary>
        internal static string GetErrorMessage(Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException("ex");
            // The message sits inside an HTML comment, so a page shows only the generic text while
            // the detail stays in its source.
            return string.Format("发生错误。<!--{0}-->", ex.Message);
        }

        /// <summary>
        /// 获取SHA1密码
        /// </summary>
        internal static string GetSHA1Password(string password)
        {
            return FormsAuthentication.HashPasswordForStoringInConfigFile(password, FormsAuthPasswordFormat.SHA1.ToString());
        }

        internal static readonly Dictionary<string, string> Roles = new Dictionary<string, string>()
        {
            { "Administrator","管理员"},
            { "User","用户"}
        };
    }
}
