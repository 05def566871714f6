using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace BelsaVo {
    //带表达式的SQL
    public class SqlAdapterS {
        public static implicit operator SqlAdapterS(string sql) {
            return new SqlAdapterS { SqlDirect = sql };
        }

        public static implicit operator SqlAdapterS(SbElm sb) {
            return new SqlAdapterS { Builder = sb };
        }

        bool useTransaction;
        public bool UseTransaction {
            get { return useTransaction; }
            set {
                if (useTransaction=value)
                    CmdTimeout *= 3;
            }
        }

        public SbElm Builder;
        protected string SqlDirect;

        public SqlAdapterU PrevSql;
        public SqlAdapterU NextSql;

        int cmdTimeout = 30;
        public int CmdTimeout {
            get {
                return null != Builder
                    ? (null == Builder.Attr("Timeout") ? 30 : Builder.Int("Timeout"))
                    : cmdTimeout;
            }
            set {
                if (null == Builder)
                    cmdTimeout = value;
                else
                    Builder.SetInt("Timeout", value);
            }
        }

        public bool Is后台运行 {
            get { return null != Builder && Builder.Is后台运行 || _Is后台运行; }
            set { _Is后台运行 = value; }
        }

        bool _Is后台运行;

        protected virtual string GetSql() {
            if (null != SqlDirect)
                return SqlDirect;
            else if (null != Builder)
                return Builder.Sql;
            else
                throw Gbl.Exception();
        }

        public string Sql {
            get {
                string prevSql = null != PrevSql ? PrevSql.Sql + "\n" : null;
                string sql = GetSql();
                string res = prevSql + StrEx.替换系统参数(sql) + (NextSql == null ? null : "\n" + NextSql);
                if (UseTransaction)
                    res = "SET XACT_ABORT ON;\nBEGIN TRANSACTION;\n" + res + "\nCOMMIT TRANSACTION;";
                return res;
            }
        }
        
        public virtual SqlCommand CreateCommand(SqlConnection cnn) {
            var sql = Sql;
            return new SqlCommand(Sql, cnn) { CommandTimeout = CmdTimeout, };
        }
    }

    public class SqlTmpTable : SqlAdapterU {
        public string IntoToken { get; private set; }

        SqlTmpTable(string into) {
            Gbl.Assert(into.Contains("INTO ##TMP"));
            IntoToken = into;
            UseTransaction = true;
        }

        public SqlTmpTable(string into, string sql)
            : this(into) {
            SqlDirect = sql;
        }

        public SqlTmpTable(string into, SbElm sb)
            : this(into) {
            Builder = sb;
        }

        protected override string GetSql() {
            return Str.JoinsCR(IntoToken, "DECLARE @xml xml", "SET @xml=(" + base.GetSql() + ")", "DROP TABLE ##TMP", "SELECT @xml");
        }
    }
}
