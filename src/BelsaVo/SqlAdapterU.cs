/*
 * Wraps GetSql's text in a transaction when UseTransaction is set; XACT_ABORT makes a runtime
 * error roll back the whole batch.
 */
using System.Data.SqlClient;

namespace BelsaVo
{
  public class SqlAdapterU : SqlAdapter
  {
    public static implicit operator SqlAdapterU(string sql) => new SqlAdapterU { SqlDirect = sql };
    public override string Sql
    {
      get
      {
        var sql = GetSql();
        var rt = sql;
        if (UseTransaction)
          rt = "SET XACT_ABORT ON;\nBEGIN TRANSACTION;\n" + rt + "\nCOMMIT TRANSACTION;";
        return rt;
      }
    }
  }
}
