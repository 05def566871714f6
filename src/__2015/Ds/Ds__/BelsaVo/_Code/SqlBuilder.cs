/*
 * Renders values as SQL literal text for statements built by string concatenation. Text picks a
 * form by runtime type, and the other helpers join or compare with its output.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Windows.Forms;

namespace BelsaVo {
    public class Sql {
        public static char[] WildChars = new char[] { '%', '_' };

        ///<summary>
        ///判断是否包含通配符
        ///</summary>
        public static Boolean ContainsWildChar(String cond) {
            return cond.IndexOfAny(WildChars) >= 0;
        }

        ///<summary>
        ///获取值转换为Sql用的字符串表达，如果为空，则返回NULL
        ///</summary>
        public static string Text(object o) {
            if (o == null || o == DBNull.Value) {
                return "NULL";
            }
            string a;
            // A name such as @p1 passes through unquoted as a parameter; other strings are quoted
            // with single quotes doubled, so O'Neil becomes 'O''Neil'.
            if (o.IsType<String>(out a, s => IsParamName(s) ? s : "'" + s.Replace("'", "''") + "'"))
                // 适配参数别名
                return a;
            // Matched by type name only, and quoted without escaping.
            if (o.GetType().Name == "ResKey") {
                return "'" + o.ToString() + "'";
            }
            if (o.IsType<DateTime>(out a, Text)) {
                return a;
            } else if (o.IsType<bool>(out a, b => b ? "1" : "0")) {
                return a;
            } else return o.ToString();
        }

        private static bool IsParamName(string s) {
            return s.Length > 1 && s[0] == '@'
                && s.Skip(1).All(c => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$');
        }

        ///<summary>
        ///返回 val1,val2,val3...
        ///</summary>
        public static string Texts(params object[] objs) {
            return objs.Join(Text, ",");
        }

        ///<summary>
        ///返回 (val1,val2,val3...)
        ///</summary>
        public static string TextsBracket(params object[] objs) {
            return "(" + Texts(objs) + ")";
        }

        ///<summary>
        ///DateTime转为Sql的格式
        ///</summary>
        public static string Text(DateTime dt) {
            return "'" + dt.Str_yyyyMMdd() + "'";
        }
        
        ///<summary>
        ///获取条件表达式
        ///</summary>
        public static String ConditionText(object val, String fieldName) {
            if (val is Control)
                throw Gbl.Exception();
            string sql = Sql.Text(val);
            // The operator comes from the rendered text: null gives Name IS NULL, a % or _ gives
            // LIKE, so ab% becomes Name LIKE 'ab%', and anything else gives Name='ab'.
            return fieldName + (sql == "NULL" ? " IS " : ContainsWildChar(sql) ? " LIKE " : "=") + sql;
        }
    }
}
