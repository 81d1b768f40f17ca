/*
 * Shared helpers for the imports. The Check methods throw a plain Exception whose message names
 * the problem, and CheckDataType parses cell text into a typed value. DoPost and Post both send
 * JSON through PostJson: DoPost turns any failure into a T with IsError set, Post turns it into an
 * empty string, and both log the failure first.
 */
using CallaRa.Import.Model;
using CallaRa.Import.Model.Enumeration;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CallaRa.Import.Utils
{
    /// <summary>
    /// 导入公共方法
    /// </summary>
    public static class ImportUtils
    {
        /// <summary>
        /// 文件名中不能出现的字符（Windows的规则）
        /// </summary>
        private static readonly char[] invalidNameChars = "\\/:*?\"<>|".ToCharArray().Concat(Path.GetInvalidFileNameChars()).ToArray();

        /// <summary>
        /// 检查必填参数
        /// </summary>
        public static void CheckMustParam(string value, string name)
        {
            // Whitespace-only text counts as empty. name is used only in the message.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new Exception(string.Format("{0}不能为空", name));
            }
        }

        /// <summary>
        /// 检查数据文件
        /// </summary>
        public static void CheckFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new Exception("请选择数据文件");
            }
            if (!File.Exists(path))
            {
                throw new Exception(string.Format("文件“{0}”不存在", path));
            }
        }

        /// <summary>
        /// 检查名称能否作为文件名
        /// </summary>
        public static void CheckClearParam(string value, string name)
        {
            // Null or empty values pass. The fixed characters matter on Unix, where
            // GetInvalidFileNameChars returns only '\0' and '/'.
            if (!string.IsNullOrEmpty(value) && value.IndexOfAny(invalidNameChars) >= 0)
            {
                throw new Exception(string.Format("{0}名称不能包含特殊字符", name));
            }
        }

        /// <summary>
        /// 文件被其他程序占用时抛出异常
        /// </summary>
        public static void IsFileInUse(string path)
        {
            if (CheckUsed(path))
            {
                throw new Exception(string.Format("文件“{0}”正在被其他程序使用，请关闭后重试", path));
            }
        }

        /// <summary>
        /// 文件是否被其他程序占用
        /// </summary>
        public static bool CheckUsed(string path)
        {
            try
            {
                // An exclusive read-write open throws IOException while another process holds the
                // file. When it succeeds, the stream is closed at once.
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException) when (File.Exists(path))
            {
                // The filter treats an IOException as "in use" only when the file exists. A
                // missing file, and other errors such as UnauthorizedAccessException, reach the
                // caller.
                return true;
            }
        }

        /// <summary>
        /// 检查并转换数据类型，None和String不转换
        /// </summary>
        public static bool CheckDataType(this string value, DataType dataType, ref object result)
        {
            switch (dataType)
            {
                case DataType.Int:
                    int i;
                    return Set(int.TryParse(value, out i), i, ref result);
                case DataType.Long:
                    long l;
                    return Set(long.TryParse(value, out l), l, ref result);
                case DataType.Decimal:
                    decimal d;
                    // Decimal uses the invariant culture and allows thousands separators and
                    // exponents; for example, "1,234.5" gives 1234.5 and "1.5E3" gives 1500. Int,
                    // Long and DateTime use the current culture.
                    return Set(decimal.TryParse(value, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out d), d, ref result);
                case DataType.DateTime:
                    DateTime t;
                    return Set(DateTime.TryParse(value, out t), t, ref result);
                case DataType.Bool:
                    // For example, " TRUE " gives true, " 否 " gives false, and "yes" fails.
                    var text = (value ?? string.Empty).Trim().ToLower();
                    bool isTrue = text == "true" || text == "1" || text == "是";
                    return Set(isTrue || text == "false" || text == "0" || text == "否", isTrue, ref result);
                default:
                    return true;
            }
        }

        /// <summary>
        /// result changes only on success, so a failed check leaves the caller's previous value in
        /// place.
        /// </summary>
        private static bool Set(bool ok, object value, ref object result)
        {
            if (ok)
            {
                result = value;
            }
            return ok;
        }

        /// <summary>
        /// 四舍五入
        /// </summary>
        public static decimal Round(decimal value, int decimals)
        {
            // Halves round away from zero; for example, Round(2.345m, 2) gives 2.35 and
            // Round(-2.5m, 0) gives -3, where the default banker's rounding would give 2.34 and
            // -2.
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 发送到后台服务 http://{Host}:{port}/{method}?isForce={isForce}，失败时返回IsError的结果
        /// </summary>
        public static T DoPost<T>(string json, QqdImportMethod method, int port, int isForce) where T : ResultBase, new()
        {
            try
            {
                // The enum member's name becomes the path segment.
                string url = string.Format("http://{0}:{1}/{2}?isForce={3}", DefaultSetting.Host, port, method, isForce);
                var result = JsonConvert.DeserializeObject<T>(PostJson(url, null, json));
                // Json.NET returns null for an empty body.
                if (result == null)
                {
                    throw new Exception("服务没有返回数据");
                }
                return result;
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                // Callers learn of the failure through IsError and Message, not through an
                // exception.
                return new T { IsError = true, Message = ex.Message };
            }
        }

        /// <summary>
        /// 带Cookie发送，失败时返回空
        /// </summary>
        public static string Post(string url, string cookie, string json)
        {
            try
            {
                // A null cookie becomes an empty one, so this path always sends a Cookie header,
                // possibly empty.
                return PostJson(url, cookie ?? string.Empty, json);
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// 以UTF-8发送Json，cookie不为null时带上Cookie头；失败时抛出异常
        /// </summary>
        private static string PostJson(string url, string cookie, string json)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                if (cookie != null)
                {
                    client.Headers[HttpRequestHeader.Cookie] = cookie;
                }
                // UploadString sends a POST and throws WebException on a network error or a
                // non-success status.
                return client.UploadString(url, json);
            }
        }
    }
}
