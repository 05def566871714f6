/*
 * Combines two adapters into a T-SQL IF/ELSE block. When building the command, it reuses the
 * branch adapter whose SQL contains every @T/@B parameter name, so that branch's bound parameters
 * travel with the combined text.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data.SqlClient;

namespace BelsaVo
{
  public class SqlCondition : SqlAdapterU
  {
    public string IfToken;
    public SqlAdapterU IfSql;
    public SqlAdapterU ElseSql;

    protected override string GetSql()
    {
      return "IF (" + IfToken + ")\nBEGIN\n  " + IfSql.Sql + "\nEND" +
        (ElseSql == null ? null : " ELSE BEGIN\n  " + ElseSql.Sql + "\nEND");
    }

    public SqlCondition(string ifToken, SqlAdapterU ifSql, SqlAdapterU elseSql = null)
    {
      IfToken = ifToken;
      IfSql = ifSql;
      ElseSql = elseSql;
    }
    public override SqlCommand CreateCommand(SqlConnection cnn)
    {
      var sql = Sql;
      // The pattern matches @T or @B followed by one digit, such as @T0. When no branch contains
      // every key, or no key appears, the base command is used.
      var ms = Regex.Matches(sql, @"(?<Key>@(T|B)\d)");
      if (ms.Count > 0)
      {
        var keys = ms.OfType<Match>().Select(m => m.Groups["Key"].Value).ToArray();
        var isql = IfSql.Sql;
        if (keys.All(k => isql.Contains(k)))
        {
          var cmd = IfSql.CreateCommand(cnn);
          cmd.CommandText = sql;
          return cmd;
        }
        if (ElseSql != null)
        {
          var esql = ElseSql.Sql;
          if (keys.All(k => esql.Contains(k)))
          {
            var cmd = ElseSql.CreateCommand(cnn);
            cmd.CommandText = sql;
            return cmd;
          }
        }
      }
      return base.CreateCommand(cnn);
    }
  }
}
