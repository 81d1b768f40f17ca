/*
 * Attaches display, caption, assist and extend texts and a sort rank to enum members, and offers
 * static lookups between enum values, member names and display texts. Every value-based lookup
 * goes through GetAllFields. It reflects over an enum type once, stores the attributed fields'
 * EnumDescription instances in a shared synchronized Hashtable keyed by the type's full name, and
 * gives each caller a cloned, optionally sorted array. A value is matched by comparing its
 * ToString() text with each cached field name. GetDropdownList uses the same array to build a
 * comma-separated value=text string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace CallaRa.Import.Model.Enumeration
{
    /// <summary>
    /// 枚举扩展属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum
        | AttributeTargets.Field
        | AttributeTargets.Property)]
    public class EnumDescription : Attribute
    {
        /// <summary>
        /// 枚举提示文本
        /// </summary>
        private string enumCaption;

        /// <summary>
        /// 枚举显示文本
        /// </summary>
        private string enumDisplayText;

        /// <summary>
        /// 枚举辅助文本（用于提示、通知等扩展说明文本枚举值对应的业务说明）
        /// </summary>
        private string enumAssistText;

        /// <summary>
        /// 枚举使用文本（用于扩展使用，例如聊天记录中、打印的商品条码上、快递面单、自定义报表中等地方，扩展枚举相关的文本）
        /// </summary>
        private string enumExtendText;

        /// <summary>
        /// 排序
        /// </summary>
        private int enumRank;

        /// <summary>
        ///  Enum
        /// </summary>
        private FieldInfo fieldInfo;

        /// <summary>
        /// 枚举显示文本
        /// </summary>
        public string EnumDisplayText
        {
            get { return this.enumDisplayText; }
        }

        /// <summary>
        /// 枚举提示文本
        /// </summary>
        public string EnumCaption
        {
            get { return this.enumCaption; }
        }

        /// <summary>
        /// 辅助提示内容
        /// </summary>
        public string EnumAssistText
        {
            get { return this.enumAssistText; }
        }

        /// <summary>
        /// 扩展内容
        /// </summary>
        public string EnumExtendText
        {
            get { return this.enumExtendText; }
        }

        /// <summary>
        /// 排序
        /// </summary>
        public int EnumRank
        {
            get { return this.enumRank; }
        }

        /// <summary>
        /// 枚举值
        /// </summary>
        public int EnumValue
        {
            // Unboxes the static field's value straight to int, so this works only for enums whose
            // underlying type is int. It also needs fieldInfo, which is assigned only inside
            // GetAllFields; on an instance without it, this throws.
            get { return (int)fieldInfo.GetValue(null); }
        }

        public string FieldName
        {
            // Like EnumValue, this depends on fieldInfo. It is usable on instances that came
            // through GetAllFields or the GetField overloads built on it, but not on the result of
            // GetField(MemberInfo).
            get { return this.fieldInfo.Name; }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public EnumDescription()
        {
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="enumDisplayText">描述文本</param>
        public EnumDescription(string enumDisplayText)
            : this(enumDisplayText, string.Empty)
        {
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="enumRank">排序 </param>
        public EnumDescription(int enumRank)
            : this(string.Empty, string.Empty, enumRank)
        {
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="enumDisplayText">描述文本</param>
        /// <param name="enumCaption">提示文本</param>
        public EnumDescription(string enumDisplayText, string enumCaption)
            : this(enumDisplayText, enumCaption, 5)
        {
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="enumDisplayText">描述文本</param>
        /// <param name="enumCaption">提示文本</param>
        /// <param name="enumRank">排序</param>
        public EnumDescription(string enumDisplayText, string enumCaption, int enumRank)
            : this(enumDisplayText, enumCaption, string.Empty, string.Empty, enumRank)
        {
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="enumDisplayText">描述文本</param>
        /// <param name="enumCaption">提示文本</param>
        /// <param name="enumAssistText">辅助文本</param>
        public EnumDescription(string enumDisplayText, string enumCaption, string enumAssistText)
            : this(enumDisplayText, enumCaption, enumAssistText, string.Empty, 5)
        {
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="enumDisplayText">描述文本</param>
        /// <param name="enumCaption">提示文本</param>
        /// <param name="enumAssistText">辅助文本</param>
        /// <param name="enumExtendText">扩展文本</param>
        /// <param name="enumRank">排序</param>
        public EnumDescription(string enumDisplayText, string enumCaption, string enumAssistText, string enumExtendText, int enumRank)
        {
            // Every other constructor chains here. The shorter ones fill missing texts with
            // string.Empty and the rank with 5, except the int-only one, which passes its own
            // rank. For example, [EnumDescription("Paid")] gives caption, assist and extend "" and
            // rank 5. The parameterless constructor leaves all texts null and the rank 0.
            this.enumDisplayText = enumDisplayText;
            this.enumCaption = enumCaption;
            this.enumAssistText = enumAssistText;
            this.enumExtendText = enumExtendText;
            this.enumRank = enumRank;
        }


        public static string GetFieldDisplay(Type enumType)
        {


            EnumDescription[] att = (EnumDescription[])enumType.GetCustomAttributes(typeof(EnumDescription), false);
            // Reads the attribute placed on the enum type itself. Since AttributeUsage does not
            // allow multiples, Length is 0 or 1, and a missing attribute yields string.Empty.
            if (att.Length != 1) { return string.Empty; }
            return att[0].EnumDisplayText;
        }

        public static string GetFieldDisplay(MemberInfo field)
        {


            EnumDescription[] att = (EnumDescription[])field.GetCustomAttributes(typeof(EnumDescription), false);
            if (att.Length != 1) { return string.Empty; }
            return att[0].EnumDisplayText;
        }

        public static string GetFieldDisplay(Object enumValue)
        {
            // Matches by name: enumValue.ToString() is compared with each attributed field's name.
            // A value that formats as digits or as a comma-separated list matches nothing and
            // returns string.Empty. A null enumValue throws on GetType.
            foreach (var item in GetAllFields(enumValue.GetType(), SortType.Default))
            {
                if (item.fieldInfo.Name == enumValue.ToString())
                {
                    return item.EnumDisplayText;
                }
            }
            return string.Empty;
        }

        public static string GetFieldCaption(MemberInfo field)
        {


            EnumDescription[] att = (EnumDescription[])field.GetCustomAttributes(typeof(EnumDescription), false);
            if (att.Length != 1) { return string.Empty; }
            return att[0].EnumCaption;
        }

        public static string GetFieldCaption(Object enumValue)
        {
            foreach (var item in GetAllFields(enumValue.GetType(), SortType.Default))
            {
                if (item.fieldInfo.Name == enumValue.ToString())
                {
                    return item.EnumCaption;
                }
            }
            return string.Empty;
        }

        public static string GetFieldAssist(Object enumValue)
        {
            foreach (var item in GetAllFields(enumValue.GetType(), SortType.Default))
            {
                if (item.fieldInfo.Name == enumValue.ToString())
                {
                    return item.EnumAssistText;
                }
            }
            return string.Empty;
        }

        public static string GetFieldExtend(Object enumValue)
        {
            foreach (var item in GetAllFields(enumValue.GetType(), SortType.Default))
            {
                if (item.fieldInfo.Name == enumValue.ToString())
                {
                    return item.EnumExtendText;
                }
            }
            return string.Empty;
        }

        public static EnumDescription GetField(string enumDisplayText, Type enumType)
        {
            foreach (var item in GetAllFields(enumType))
            {
                // Both sides are trimmed, so " Paid " matches "Paid". A field whose display text
                // is null never matches, and a null enumDisplayText argument throws. The first
                // match in the cached order wins.
                if (item.EnumDisplayText?.Trim() == enumDisplayText.Trim())
                {
                    return item;
                }
            }
            return null;
        }

        public static EnumDescription GetField(Object enumValue)
        {
            foreach (var item in GetAllFields(enumValue.GetType(), SortType.Default))
            {
                if (item.fieldInfo.Name == enumValue.ToString())
                {
                    return item;
                }
            }
            return null;
        }

        public static EnumDescription GetField(Object enumValue, Type enumType)
        {
            // Looks up in the given enumType instead of enumValue's own type. So enumValue can be
            // any object whose ToString() equals a field name, such as the name string itself.
            foreach (var item in GetAllFields(enumType))
            {
                if (item.fieldInfo.Name == enumValue.ToString())
                {
                    return item;
                }
            }
            return null;
        }

        public static EnumDescription GetField(MemberInfo field)
        {


            EnumDescription[] att = (EnumDescription[])field.GetCustomAttributes(typeof(EnumDescription), false);
            if (att.Length != 1) { return null; }
            return att[0];
        }

        public static T GetEnumByDescription<T>(string desc)
        {
            if (!typeof(T).IsEnum)
            {
                return default(T);
            }

            foreach (T val in Enum.GetValues(typeof(T)))
            {
                // Compares the exact display text with Equals, without the trimming done by
                // GetField(string, Type). When nothing matches, or T is not an enum, default(T) is
                // returned, which for an enum is the value 0 whether or not 0 is defined.
                if (EnumDescription.GetFieldDisplay((object)val).Equals(desc))
                {
                    return val;
                }
            }

            return default(T);
        }

        public static T GetEnumByName<T>(string name)
        {
            if (!typeof(T).IsEnum)
            {
                return default(T);
            }

            foreach (T val in Enum.GetValues(typeof(T)))
            {
                // GetField returns null for a value whose field has no EnumDescription. So every
                // value of T visited before the match must carry the attribute, or FieldName
                // throws.
                if (EnumDescription.GetField((object)val).FieldName.Equals(name))
                {
                    return val;
                }
            }

            return default(T);
        }

        /// <summary>
        /// 创建枚举缓存锁对象
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// 定义枚举属性缓存集合
        /// </summary>
        private static Hashtable cachedEnum = Hashtable.Synchronized(new Hashtable());

        public static EnumDescription[] GetAllFields(Type enumType)
        {
            return GetAllFields(enumType, SortType.Default);
        }

        public static EnumDescription[] GetAllFields(Type enumType, SortType sortType)
        {
            EnumDescription[] descriptions = null;
            // Double-checked locking: the unlocked Contains skips the lock once the type is
            // cached. The second check inside the lock stops two threads that both missed from
            // adding the same key, which Hashtable.Add would reject.
            if (!cachedEnum.Contains(enumType.FullName))
            {
                lock (lockObj)
                {
                    if (!cachedEnum.Contains(enumType.FullName))
                    {


                        FieldInfo[] fieldInfos = enumType.GetFields();
                        ArrayList arrayList = new ArrayList();
                        foreach (FieldInfo item in fieldInfos)
                        {
                            // Only fields with exactly one EnumDescription are kept. This drops
                            // the enum's instance value field and any unattributed members, so
                            // values without the attribute are invisible to every lookup here.
                            object[] atts = item.GetCustomAttributes(typeof(EnumDescription), false);
                            if (atts.Length == 1)
                            {
                                (atts[0] as EnumDescription).fieldInfo = item;
                                arrayList.Add(atts[0]);
                            }
                        }
                        cachedEnum.Add(enumType.FullName, arrayList.ToArray(typeof(EnumDescription)));
                    }
                }
            }
            // Each call sorts its own copy, so the cached array keeps declaration order for
            // SortType.Default and concurrent calls do not share one array.
            descriptions = (EnumDescription[])((EnumDescription[])cachedEnum[enumType.FullName]).Clone();
            if (descriptions.Length == 0) { return new EnumDescription[0]; }
            for (int i = 0; i < descriptions.Length; i++)
            {
                // Default returns the clone unsorted, in the order GetFields produced when the
                // cache was filled.
                if (sortType == SortType.Default) { break; }
                // Swap sort: each i is compared with every later j and swapped whenever
                // descriptions[i] is larger, leaving the smallest remaining item at i. Ranks
                // [5,1,3] go like this: at i=0, 5 swaps with 1, giving [1,5,3]; at i=1, 5 swaps
                // with 3, giving [1,3,5]. Items with equal keys have no guaranteed order.
                for (int j = i; j < descriptions.Length; j++)
                {
                    EnumDescription temp;
                    bool isNeedSort = false;
                    switch (sortType)
                    {
                        case SortType.DisplayText:
                            // string.Compare uses the current culture, and a null display text
                            // sorts before any string.
                            if (string.Compare(descriptions[i].EnumDisplayText, descriptions[j].EnumDisplayText) > 0) { isNeedSort = true; }
                            break;
                        case SortType.Rank:
                            if (descriptions[i].EnumRank > descriptions[j].EnumRank) { isNeedSort = true; }
                            break;
                        default:
                            break;
                    }
                    if (isNeedSort)
                    {
                        temp = descriptions[i];
                        descriptions[i] = descriptions[j];
                        descriptions[j] = temp;
                    }
                }
            }
            return descriptions;
        }

        public static string GetDropdownList(Type enumType, bool isShowAll = false, Func<EnumDescription, bool> handleFunc = null)
        {
            var enumDes = GetAllFields(enumType);
            var items = new List<string>();
            if (isShowAll)
            {
                // The "全部" entry is always written with value 0, whether or not the enum defines
                // 0.
                items.Add(string.Format("{0}={1}", 0, "全部"));
            }
            if (enumDes != null)
            {
                foreach (var item in enumDes)
                {
                    if (handleFunc == null)
                    {
                        items.Add(string.Format("{0}={1}", item.EnumValue, item.EnumDisplayText));
                    }
                    else if (handleFunc(item))//Func<EnumDescription, bool> 根据条件过滤 符合返回真 不符合返回假
                    {
                        items.Add(string.Format("{0}={1}", item.EnumValue, item.EnumDisplayText));
                    }
                }
            }

            // Each entry is value=text, joined by commas. For an enum with A=1 "X" and B=2 "Y" and
            // isShowAll true, the result is "0=全部,1=X,2=Y".
            return String.Join(",", items);
        }
    }
}
