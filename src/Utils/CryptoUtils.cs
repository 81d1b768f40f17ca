/*
 * Turns text into UTF-8 Base64 and back; a null input becomes an empty string in both directions.
 */
using System;
using System.Text;

namespace CallaRa.Import.Utils
{
    /// <summary>
    /// 模板配置文件（.cfg）的Base64编码
    /// </summary>
    public static class CryptoUtils
    {
        /// <summary>
        /// 转为Base64
        /// </summary>
        public static string ConvertToBase64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        /// <summary>
        /// Base64解码，内容不是Base64时返回空
        /// </summary>
        public static string DecodeBase64(string base64)
        {
            try
            {
                // Trim drops surrounding whitespace, such as a trailing newline from a file. Bytes
                // that are not valid UTF-8 become replacement characters rather than an error.
                return Encoding.UTF8.GetString(Convert.FromBase64String((base64 ?? string.Empty).Trim()));
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }
    }
}
