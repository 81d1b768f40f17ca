/*
 * Extension helpers. ToJson serializes with Json.NET's default settings. DataTableToList builds
 * one new T per row, using column-to-property pairs that are resolved once per table and then
 * reused for every row.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace CallaRa.Import.Utils
{
    /// <summary>
    /// 转换
    /// </summary>
    public static class ConvertUtils
    {
        /// <summary>
        /// 转为Json
        /// </summary>
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 按列名（不区分大小写）填充对象的属性，空值跳过，值转为属性的类型
        /// </summary>
        public static List<T> DataTableToList<T>(this DataTable dt) where T : new()
        {
            // A null table gives an empty list, not an exception.
            var list = new List<T>();
            if (dt == null)
            {
                return list;
            }
            // Columns without a matching writable public instance property are ignored, and
            // properties without a column keep the value new T() gave them.
            var props = new List<KeyValuePair<DataColumn, PropertyInfo>>();
            foreach (DataColumn col in dt.Columns)
            {
                var prop = typeof(T).GetProperty(col.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (prop != null && prop.CanWrite)
                {
                    props.Add(new KeyValuePair<DataColumn, PropertyInfo>(col, prop));
                }
            }
            foreach (DataRow row in dt.Rows)
            {
                var item = new T();
                foreach (var pair in props)
                {
                    var value = row[pair.Key];
                    if (value == null || value == DBNull.Value)
                    {
                        continue;
                    }
                    // ChangeType can't target Nullable<T>, so nullable properties convert to their
                    // underlying type; for example, a "12" cell for an int? property becomes 12.
                    var type = Nullable.GetUnderlyingType(pair.Value.PropertyType) ?? pair.Value.PropertyType;
                    // Enum.Parse matches names case-sensitively and also accepts numeric text. Any
                    // conversion that fails throws and ends the whole call.
                    pair.Value.SetValue(item, type == typeof(string) ? Convert.ToString(value, CultureInfo.InvariantCulture)
                        : type.IsEnum ? Enum.Parse(type, value.ToString())
                        : Convert.ChangeType(value, type, CultureInfo.InvariantCulture), null);
                }
                list.Add(item);
            }
            return list;
        }
    }
}
