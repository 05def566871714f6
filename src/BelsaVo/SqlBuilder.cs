/*
 * Wraps a SQL text, given directly or produced by an SbElm builder, and turns it into a
 * SqlCommand. The Sql property assembles the final batch from a preceding adapter's SQL, this text
 * with system parameters replaced, a following part and an optional transaction wrapper.
 * CreateCommand then binds the text and binary lists as parameters named @T and @B plus their list
 * index. SqlTmpTable puts a statement containing INTO ##TMP first, keeps the inner query's result
 * in an xml variable, drops the table and selects the xml.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace BelsaVo {
    //带表达式的SQL
    public class SqlAdapter {
        public static implicit operator SqlAdapter(string sql) {
            return new SqlAdapter { SqlDirect = sql };
        }

        public static implicit operator SqlAdapter(SbElm sb) {
            return new SqlAdapter { Builder = sb };
        }

        public IRunningContext RunningContext { get; set; }
        //命名参数：@T0... 文本，@B0... 二进制
        public List<string> CommandPars = new List<string>();
        public List<byte[]> BinaryPars = new List<byte[]>();
        public void AddCommandPar(string text) => CommandPars.Add(text);
        public void AddBinaryPar(byte[] data) => BinaryPars.Add(data);

        bool useTransaction;
        public bool UseTransaction {
            get { return useTransaction; }
            set {
                // The assignment inside the condition stores the value, and each set to true
                // triples the current CmdTimeout, so a 30 second default becomes 90.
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
                // With a builder, the timeout lives in its Timeout attribute and defaults to 30
                // when absent; the local field is used only without a builder.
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
            // Direct text wins over the builder when both are set; with neither, it throws.
            if (null != SqlDirect)
                return SqlDirect;
            else if (null != Builder)
                return Builder.Sql;
            else
                throw Gbl.Exception();
        }

        public virtual string Sql {
            get {
                string prevSql = null != PrevSql ? PrevSql.Sql + "\n" : null;
                string sql = GetSql();
                // Concatenating null adds nothing, so a missing previous or next part leaves no
                // blank line.
                string res = prevSql + StrEx.替换系统参数(sql) + (NextSql == null ? null : "\n" + NextSql);
                if (UseTransaction)
                    res = "SET XACT_ABORT ON;\nBEGIN TRANSACTION;\n" + res + "\nCOMMIT TRANSACTION;";
                return res;
            }
        }
        
        public virtual SqlCommand CreateCommand(SqlConnection cnn) {
            var sql = Sql;
            var cmd = new SqlCommand(Sql, cnn) { CommandTimeout = CmdTimeout, };
            // The list position becomes the name, so the second text added is @T1; a length of -1
            // means max.
            for (int i = 0; i < CommandPars.Count; i++) cmd.Parameters.Add("@T" + i, SqlDbType.NVarChar, -1).Value = CommandPars[i];
            for (int i = 0; i < BinaryPars.Count; i++) cmd.Parameters.Add("@B" + i, SqlDbType.VarBinary, -1).Value = BinaryPars[i];
            return cmd;
        }
    }

    public class SqlSelecter : SqlAdapter {
        public static implicit operator SqlSelecter(string sql) => new SqlSelecter { SqlDirect = sql };
        public static implicit operator SqlSelecter(SbElm sb) => new SqlSelecter { Builder = sb };
    }

    public interface IRunningContext { }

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
            // Lines are joined in order: the INTO statement, the inner SQL stored in @xml, then
            // the drop, so the batch returns one xml value.
            return Str.JoinsCR(IntoToken, "DECLARE @xml xml", "SET @xml=(" + base.GetSql() + ")", "DROP TABLE ##TMP", "SELECT @xml");
        }
    }
}
