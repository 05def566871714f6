/*
 * Infers a column's data type from its name. A lowercase first letter followed by a non-lowercase
 * character is a type prefix (i int, m decimal, d and t DateTime, b bool, a byte[], s, l, o and r
 * string). Without a prefix, an "Is" start or a listed ending decides, and any other name is a
 * string. GetTypeChar classifies a name and strips its prefix, and GetType turns the char into a
 * CLR type. 设置所有属性值到对象 uses the char to copy a PkElm's attributes onto an object's same-named
 * members by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BelsaVo
{
    /// <summary>
    /// 资料类型判断及处理函数
    /// </summary>
    public static class TypeEx
    {
        /// <summary>
        /// Maps a type char to the name endings that imply that type when the name has no prefix;
        /// IsType and GetTypeChar read it. Through the 'n' entry, names ending in Depend or Prize
        /// yield 'n', which GetType does not map.
        /// </summary>
        static Dictionary<char, string[]> 特殊字段List = new Dictionary<char, string[]>();
        static TypeEx()
        {
            特殊字段List.Add('b', new string[] { "Visible", "Enable" });
            特殊字段List.Add('n', new string[] { "Depend", "Prize" });
            特殊字段List.Add('t', new string[] { "时间" });
            特殊字段List.Add('d', new string[] { "日期", "生日" });
            特殊字段List.Add('m', new string[] { "重量", "公斤", "单价", "金额", "Elo", "等级分" });
            特殊字段List.Add('i', new string[] { "数量", "条数", "匹数", "次数", "ID", "钻石", "金币", "积分" });
        }

        // 20090521 加入 columnName' 特殊字段名称，如字段名称以日期 结尾 == 日期
        // 20090921 加入 可顺带识别 Visible 与 Enabled
        static private bool IsType(char c, string columnName)
        {
            // Matches when the name starts with c followed by a non-lowercase character
            // ("iCount"), or is exactly "rid" when c is 'r'. It also matches a name ending in one
            // of c's listed endings ("订单数量" for 'i'), or, for 'b' only, a name starting with "Is".
            // Names need at least two characters because index 1 is read.
            if (columnName[0] == c && (!char.IsLower(columnName, 1) || columnName == "rid"))
                return true;
            else if (特殊字段List.ContainsKey(c) && 特殊字段List[c].Any(columnName.EndsWith)) 
                return true;
            else if (c == 'b')
                return columnName.StartsWith("Is");
            else
                return false;
        }

        /// <summary>
        /// 资料字段为XML类型时返回true
        /// </summary>
        static public bool IsXml(string columnName)
        {
            // List ('l') and object ('o') prefixes both count as XML here.
            char i = columnName[0];
            return (i == 'l' || i == 'o') && !char.IsLower(columnName, 1);
        }

        /// <summary>
        /// 资料字段为json结构时返回true
        /// </summary>
        static public bool IsObj(string columnName)
        {
            return columnName.StartsWith("o") && !char.IsLower(columnName, 1);
        }

        /// <summary>
        /// 列表 string[]
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static bool IsList(string columnName)
        {
            return columnName.StartsWith("l") && !char.IsLower(columnName, 1);
        }

        /// <summary>
        /// 以n开头的 Name 
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static bool IsNameList(string columnName)
        {
            // Checks only the 'n' prefix, not the Depend and Prize endings that IsType('n') also
            // accepts.
            return columnName.StartsWith("n") && !char.IsLower(columnName, 1);
        }

        static public bool IsBool(string columnName) { return IsType('b', columnName); }
        static public bool IsInt(string columnName) { return IsType('i', columnName); }
        static public bool IsDecimal(string columnName) { return IsType('m', columnName); }
        /// <summary>
        /// 'r' has no ending list, so only an 'r' prefix or the name "rid" matches.
        /// </summary>
        static public bool IsRes(string columnName) { return IsType('r', columnName); }  // 20121211 新增
        static public bool IsSql数值类型(string columnName)
        {
            return IsBool(columnName) || IsInt(columnName) || IsDecimal(columnName);
        }
        /// <summary>
        /// Removes a one-letter prefix from the caller's variable only when one is present; other
        /// names come back unchanged.
        /// </summary>
        public static char GetTypeChar(ref string columnName)
        {
            Gbl.Assert(!string.IsNullOrEmpty(columnName));
            // One-character names are plain strings; the checks below read index 1.
            if (columnName.Length < 2) return 's';
            // Any lowercase letter followed by a non-lowercase character is taken as the prefix,
            // even a letter GetType does not know. Example: "mPrice" returns 'm' and leaves
            // "Price".
            if (char.IsLower(columnName, 0) && !char.IsLower(columnName, 1))
            {
                char r = columnName[0];
                columnName = columnName.Substring(1);
                return r;
            }
            // The "Is" start is checked before the endings, so it wins over them.
            if (columnName.StartsWith("Is")) return 'b';
            foreach (char c in 特殊字段List.Keys)
                foreach (string item in 特殊字段List[c])
                    if (columnName.EndsWith(item)) return c;
            // "rid" falls through to string here, although IsRes accepts it.
            return 's';
        }


        /// <summary>
        /// Strips a prefix the same way GetTypeChar does, then maps the char to the CLR type used
        /// for the column.
        /// </summary>
        static public Type GetType(ref string columnName)
        {
            char c = GetTypeChar(ref columnName);
            switch (c)
            {
                case 'i':
                    return typeof(int);
                case 'd':
                case 't':
                    return typeof(DateTime);
                case 'a':
                    return typeof(Byte[]);
                case 'b':
                    return typeof(bool);
                case 'm':
                    return typeof(decimal);
                case 's':
                    return typeof(string);
                case 'l':
                case 'o':
                case 'r':  // 20121211 新增
                    return typeof(string);
            }
            // Reached for a prefix letter outside the cases above, such as "xValue", or for an
            // ending-derived 'n'.
            throw Gbl.Exception("无法识别的字段类型前缀:" + c);
        }

        // columnName 必须为确定类型的值
        /// <summary>
        /// 设置所有的属性到指定的对象中
        /// </summary>
        public static void 设置所有属性值到对象(PkElm source, object obj)
        {
            // Copies each attribute of source onto obj: the stripped name selects the member, and
            // the prefix char decides how the text is converted.
            foreach (string n in source.AttrNames)
            {
                // Works on a copy because GetTypeChar rewrites its argument, while n must stay
                // intact to read the attribute back from source.
                string pn = n;
                char tc = TypeEx.GetTypeChar(ref pn);
                // A public property with the stripped name is preferred; the field is looked up
                // only when no such property exists.
                PropertyInfo pi = obj.GetType().GetProperty(pn);
                if (pi == null)
                {
                    FieldInfo fi = obj.GetType().GetField(pn);
                    switch (tc)
                    {
                        // Unprefixed names fill string members directly, or fill enum members
                        // through Enum.Parse of the attribute text, for example "Red" for a value
                        // named Red.
                        case 's':
                            if (fi.FieldType == typeof(string))
                            {
                                fi.SetValue(obj, source.Attr(n));
                            }
                            else if (fi.FieldType.IsEnum)
                            {
                                fi.SetValue(obj, Enum.Parse(fi.FieldType, source.Attr(n)));
                            }
                            else
                            {
                                Gbl.Break("属性 " + fi.Name + " 无法与字符串类型的数据匹配。");
                            }
                            break;
                        case 'i':
                            // Each typed case asserts that the member's declared type matches its
                            // prefix, then reads through the matching PkElm accessor.
                            Gbl.Assert(fi.FieldType == typeof(int));
                            fi.SetValue(obj, source.Int(n));
                            break;
                        case 'a':
                            Gbl.Assert(fi.FieldType == typeof(byte[]));
                            fi.SetValue(obj, source.GetBinary(n));
                            break;
                        case 'b':
                            Gbl.Assert(fi.FieldType == typeof(bool));
                            fi.SetValue(obj, source.Bool(n));
                            break;
                        case 'd':
                        case 't':
                            Gbl.Assert(fi.FieldType == typeof(DateTime));
                            // DateTime.Parse and decimal.Parse use the current culture, so the
                            // stored text must follow its format.
                            fi.SetValue(obj, DateTime.Parse(source.Attr(n)));
                            break;
                        case 'm':
                            Gbl.Assert(fi.FieldType == typeof(decimal));
                            fi.SetValue(obj, decimal.Parse(source.Attr(n)));
                            break;
                        case 'r': // 20121211
                            // 'r' and 'n' columns end the copy with an exception, and members set
                            // earlier in the loop keep their new values.
                            throw Gbl.Exception();
                        case 'n':
                            throw Gbl.Exception();
                        default:
                            throw Gbl.Exception("无法识别的字段类型前缀：" + tc);
                    }
                }
                else
                {
                    // Applies the same mapping as the field branch, through the property setter
                    // with no index arguments.
                    switch (tc)
                    {
                        case 's':
                            if (pi.PropertyType == typeof(string))
                            {
                                pi.SetValue(obj, source.Attr(n), null);
                            }
                            else if (pi.PropertyType.IsEnum)
                            {
                                pi.SetValue(obj, Enum.Parse(pi.PropertyType, source.Attr(n)), null);
                            }
                            else
                            {
                                Gbl.Break("属性 " + pi.Name + " 无法与字符串类型的数据匹配。");
                            }
                            break;
                        case 'i':
                            Gbl.Assert(pi.PropertyType == typeof(int));
                            pi.SetValue(obj, source.Int(n), null);
                            break;
                        case 'a':
                            Gbl.Assert(pi.PropertyType == typeof(byte[]));
                            pi.SetValue(obj, source.GetBinary(n), null);
                            break;
                        case 'b':
                            Gbl.Assert(pi.PropertyType == typeof(bool));
                            pi.SetValue(obj, source.Bool(n), null);
                            break;
                        case 'd':
                        case 't':
                            Gbl.Assert(pi.PropertyType == typeof(DateTime));
                            pi.SetValue(obj, DateTime.Parse(source.Attr(n)), null);
                            break;
                        case 'm':
                            Gbl.Assert(pi.PropertyType == typeof(decimal));
                            pi.SetValue(obj, decimal.Parse(source.Attr(n)), null);
                            break;
                        case 'r': // 20121211
                            throw Gbl.Exception();
                        case 'n':
                            throw Gbl.Exception();
                        default:
                            throw Gbl.Exception("无法识别的字段类型前缀：" + tc);
                    }
                }
            }
        }
    }
}
