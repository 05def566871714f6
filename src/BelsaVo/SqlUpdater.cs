/*
 * Builds an UPDATE statement: each Add字段 call stores one "[name]=@Tn" assignment and adds its
 * value as a command parameter, and GetSql puts the joined assignments between the table and the
 * WHERE text.
 */
using System.Collections.Generic;

namespace BelsaVo
{
  /// <summary>
  /// UPDATE语句：按字段加入命名参数
  /// </summary>
  public class SqlUpdater : SqlAdapterU
  {
    readonly string Table, Where;
    readonly List<string> Sets = new List<string>();
    public SqlUpdater(string table, string where) { Table = table; Where = where; }
    public void Add字段(string name, string value)
    {
      // n is the number of parameters already added, so the first field becomes "@T0".
      Sets.Add("[" + name + "]=@T" + CommandPars.Count);
      AddCommandPar(value);
    }
    protected override string GetSql() => "UPDATE " + Table + " SET " + Sets.Join() + " WHERE " + Where;
  }
}
