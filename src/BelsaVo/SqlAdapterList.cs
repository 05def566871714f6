/*
 * Collects non-empty SQL statements into one batch. A single statement is returned unchanged;
 * several are joined line by line and wrapped in an XACT_ABORT transaction, with UseTransaction
 * set.
 */
using System.Data.SqlClient;
using System.Collections.Generic;

namespace BelsaVo
{
  public class SqlAdapterList : SqlAdapterU
  {
    public static SqlAdapterList operator +(SqlAdapterList me, string sql) { if (sql != null) me.Add(sql); return me; }
    public static SqlAdapterList operator +(SqlAdapterList me, SqlAdapter su) { me.Add(su.Sql); return me; }
    public static SqlAdapterList operator +(SqlAdapterList me, SqlAdapterList sal) { sal.Items.ForEach(me.Add); return me; }
    public int Count { get => Items.Count; }
    /// <summary>
    /// Also clears the inherited command and binary parameters, so the list can be reused.
    /// </summary>
    public void Clear() { Items.Clear(); CommandPars.Clear(); BinaryPars.Clear(); }
    void Add(string sa) { if (!string.IsNullOrEmpty(sa)) Items.Add(sa); }
    public bool IsEmpty { get => Items.Count == 0; }
    List<string> Items = new List<string>();

    public SqlAdapterList(params string[] sqlList) { sqlList.ForEach(Add); }
    public override string Sql
    {
      get
      {
        if (Items.Count == 0) return null;
        if (Items.Count == 1) return Items[0];
        // Reading Sql sets this flag as a side effect.
        UseTransaction = true;
        string tsql = Items.JoinCR();
        return "SET XACT_ABORT ON;\nBEGIN TRANSACTION;\n" + tsql + "\nCOMMIT TRANSACTION;";
      }
    }
  }
}
