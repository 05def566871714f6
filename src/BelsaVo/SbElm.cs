/*
 * Builds T-SQL text from an element tree. A Sb node's attributes and its Select, Field, Table,
 * Where, Declare, With, Union and nested Sb children become a SELECT statement, while Si and Su
 * nodes become INSERT and UPDATE statements. Each select builder starts a fresh Results list, adds
 * clause fragments through AddResult, and joins them with FormatResults, which puts short
 * fragments on one line and breaks long ones onto new lines. Fields and conditions that start with
 * '#' are expanded into CONVERT, CASE or o杂项 XML expressions. The removal helpers rewrite
 * comma-separated attributes in place.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data.SqlClient;

namespace BelsaVo
{
  public class SbElm : RootElm<SbElm>
  {
    /// <summary>
    /// Adds the "Sb&amp;" prefix unless the text already starts with "Sb", then loads the element;
    /// for example "Orders" is loaded as "Sb&amp;Orders".
    /// </summary>
    public static implicit operator SbElm(string eb)
    {
      if (!eb.StartsWith("Sb"))
        eb = "Sb&" + eb;

      return PkElm.Load<SbElm>(eb);
    }
    bool IsTop
    {
      // Sql_Select emits ORDER BY unconditionally only for a top node, because SQL Server rejects
      // ORDER BY in a nested query unless TOP or FOR XML is present.
      get { return Parent == null ? true : Parent.NodeName != "Sb"; }
    }
    public bool HasChild
    {
      get
      {
        return Children.FirstOrDefault(sb => sb.NodeName == "Sb" && sb.Type == "Child") != null;
      }
    }
    public string[] Relations
    {
      get
      {
        var e = Children.FirstOrDefault(sb => sb.NodeName == "Sb" && sb.HasAttr("Relation"));
        // Returns null when no Sb child has a Relation attribute; otherwise returns that attribute
        // split on ':'.
        return e?.Attr("Relation").Split(':');
      }
    }
    /// <summary>
    /// Each builder replaces this list before adding to it, and every element has its own list, so
    /// calling Sql on child elements does not disturb the parent's fragments.
    /// </summary>
    List<string> Results;
    /// <summary>
    /// Besides the clause text, returns the raw field items through fields, which
    /// Sql_Select_RowId范围 reuses for the outer query.
    /// </summary>
    string GetSelectToken(out List<string> fields)
    {
      var select = Attr("Select") ?? ByPath("Select")?.Val;
      fields = new List<string>();
      if (select != null)
        fields.AddRange(select.Split(','));

      List<PkElm> SubFields = OfPath("Field").ToList();
      for (int i = 0; i < fields.Count; i++)
      {
        var field = fields[i];
        if (field.StartsWith("#"))
          fields[i] = FormatSharpField(field);
      }
      // A nameless Field must either have no value, in which case its own Sql becomes an indented
      // parenthesised subquery, or have a value starting with CONVERT(XML,, which is copied
      // verbatim; anything else throws.
      foreach (SbElm se in SubFields)
      {
        if (se.Name == null)
        {
          if (se.Val == null)
          {
            fields.Add("(" + se.Sql.Replace("\n", "\n  ") + ")"); continue;
          }
          if (se.Val.StartsWith("CONVERT(XML,"))
          {
            fields.Add(se.Val); continue;
          }
          throw Gbl.Exception("不支持的Field格式！\r\n" + se.OuterXml);
        }

        var fieldName = se.Attr("Caption") ?? se.Name;
        var field = se.Val ?? "(" + se.Sql.Replace("\n", "\n  ") + ")";
        var isNull = se.Attr("IsNull");
        // An empty IsNull attribute defaults to ''; for example IsNull="0" on expression Amt gives
        // ISNULL(Amt,0).
        if (isNull != null) field = "ISNULL(" + field + "," + (isNull == "" ? "''" : isNull) + ")";
        var item = fieldName + "=" + field;
        // Only a Select item exactly equal to the Name is replaced. With Select "A,B" and a Field
        // named B, the second item becomes "B=expr"; otherwise the item is appended.
        int j = fields.IndexOf(se.Name);
        if (j < 0)
          fields.Add(item);
        else
          fields[j] = item;
      }
      if (fields.Count == 0)
        return "SELECT " + (HasAttr("Table") || OfPath("Table").Any() ? "*" : "TempData=NULL");
      else
      {
        string txt = null;
        foreach (var f in fields)
        {
          if (txt != null)
          {
            // len counts only from the last newline, so only the current line is measured. A line
            // of 55 characters followed by a 10-character item starts a new line led by ",".
            int i = txt.LastIndexOf('\n');
            int len = i < 0 ? txt.Length : txt.Length - i;
            txt += len + f.Length > 60 ? "\n," : ", ";
          }
          txt += f;
        }
        return "SELECT " + txt;
      }
    }
    public bool Is后台运行 { get => Bool("Is后台运行"); set => SetBool("Is后台运行", value); }

    string HavingToken { get => Attr("Having").Fmt("HAVING #"); }
    string GroupToken { get => Attr("Group").Fmt("GROUP BY #"); }
    string OrderToken
    {
      get
      {
        var order = Attr("Order") ?? ByPath("Order")?.Val;
        return order.Fmt("ORDER BY #");
      }
    }
    string TableToken
    {
      get
      {
        // A Table child takes precedence over the Table attribute, and defining both throws. A
        // nameless child's value is used as-is. A named child becomes a derived table aliased by
        // its Name; for example Name "t" and Val "SELECT 1 X" give "FROM (SELECT 1 X) t".
        var table = (SbElm)ByPath("Table");
        if (table == null)
        {
          var sqlFrom = Attr("Table");
          return sqlFrom == null ? null : "FROM " + sqlFrom;
        }

        if (HasAttr("Table")) throw Gbl.Exception("不允许同时重复定义Table属性！");
        if (table.Name == null)
        {
          var tsql1 = table.Val;
          if (tsql1 != null)
            return "FROM " + tsql1;

          throw Gbl.Exception("源表Table必须定义别名！");
        }
        var tsql2 = table.Val;
        if (tsql2 != null)
          return "FROM (" + tsql2 + ") " + table.Name;

        return "FROM (" + table.Sql + ") " + table.Name;
      }
    }

    string WhereToken
    {
      get
      {
        WhereList a;
        a.list = new List<(string Join, string q)>();
        // Each source is split on " AND ". Only a source's first item uses its Join (null gives
        // AND, "OR" gives OR), and the very first item gets no connector. For example, Where="A=1
        // AND B=2" plus a child "C=3" with Join="OR" yields A=1 AND B=2 OR C=3.
        AddWhereItems(Attr("Where"), Attr("Join"), ref a);
        foreach (SbElm se in OfPath("Where")) AddWhereItems(se.Val, se.Attr("Join"), ref a);

        if (a.list.Count == 0) return null;
        // Expansion runs after every connector has been assigned, so rewriting a '#' item keeps
        // its Join.
        ExpandSharpConditions(ref a);
        return "WHERE " + a.list.Merge(i => i.Join + i.q);
      }
    }

    #region 生成查询语句
    string Sql_Select
    {
      get
      {
        // Clause order: DECLAREs, WITH expressions, SELECT, FROM/WHERE/GROUP/HAVING, ORDER BY, FOR
        // XML, UNION ALL branches, then nested Sb statements.
        Results = new List<string>();
        foreach (SbElm se in OfPath("Declare"))
        {
          if (se.Name?.StartsWith("@") == false) throw Gbl.Exception("Declare变量名称必须以@开头");
          var type = se.Type ?? "nvarchar(max)";
          if (se.Val == null)
          {
            // Without a value, the variable is assigned the Declare node's own SELECT as a scalar
            // subquery.
            AddResult("DECLARE " + se.Name + " " + type + ";\nSET " + se.Name + "=(" + se.Sql_Select + ");");
          }
          else
          {
            AddResult("DECLARE " + se.Name + " " + type + ";\nSET " + se.Name + "=" + se.Val + ";");
          }
        }

        foreach (SbElm se in OfPath("With"))
        {
          // Consecutive With siblings share one WITH keyword; two nodes a and b give "WITH a AS
          // (...)" followed by "    ,b AS (...)".
          var comma = se.PrevSibling?.NodeName == "With" ? "    ," : "WITH ";
          AddResult(comma + se.Name + " AS (" + se.Sql_Select + ")");
        }

        var select = GetSelectToken(out List<string> fields);
        AddResult(select);
        AddResult(TableAndWhereToken);
        var raw = Attr("Raw");
        var order = OrderToken;
        if (order != null && (IsTop || select.StartsWith("SELECT TOP ") || raw != null || order.Contains("FOR XML")))
          AddResult(order);
        if (raw != null)
          AddResult("FOR XML RAW('" + raw + "'),TYPE");
        foreach (SbElm se in OfPath("Union")) AddResult("\nUNION ALL\n" + se.Sql);
        foreach (SbElm sb in OfPath("Sb")) AddResult("\n" + sb.Sql);
        return FormatResults();
      }
    }
    /// <summary>
    /// Paging form: an inner query numbers rows with ROW_NUMBER over the required Order attribute,
    /// and an outer query keeps only the rows whose RowId falls within RowIdBetween.
    /// </summary>
    string Sql_Select_RowId范围()
    {
      Results = new List<string>();
      var order = Attr("Order") ?? throw Gbl.Exception("未定义Order属性！");
      var raw = Attr("Raw");

      var fields = new List<string>();
      // Substring(7) drops the seven characters of "SELECT " so the fields can follow the RowId
      // column.
      string rc = GetSelectToken(out fields).Substring(7); // remove SELECT.
      AddResult($"SELECT RowId=(ROW_NUMBER() OVER(ORDER BY {order})), {rc}");
      AddResult(TableAndWhereToken);
      foreach (SbElm se in OfPath("Union")) AddResult("\nUNION ALL\n" + se.Sql);
      var tp = FormatResults();

      tp = "  " + tp.Replace("\r\n", "\r\n  ");
      Results = new List<string>();
      AddResult($"SELECT {OuterSelectFields(fields)} FROM (");
      AddResult(tp);
      // RowIdBetween is inserted verbatim, so it must read like "1 AND 20".
      AddResult(")" + " TROWID WHERE RowId BETWEEN " + Attr("RowIdBetween") + " ORDER BY RowId");

      if (raw != null) AddResult("FOR XML RAW('" + raw + "'),TYPE");
      return FormatResults();
    }

    string FormatResults()
    {
      string rt = null; bool addCR = false;
      // addCR records whether the previous fragment spanned several lines, so the fragment after
      // it always starts on a new line.
      foreach (var s in Results)
      {
        FormatMerge(ref rt, s, addCR);
        addCR = s.Contains('\n');
      }
      return rt;
    }
    /// <summary>
    /// Null fragments are skipped. Otherwise a newline is used when either fragment spans lines, or
    /// when the widths (from GetWidth) call for it: a line of 100 plus a fragment of 30 breaks,
    /// because the total exceeds 120 and both exceed 20, while 110 plus 15 joins with a space.
    /// </summary>
    static void FormatMerge(ref string rt, string s, bool addCR = false)
    {
      if (s == null) return;
      if (rt == null)
        rt = s;
      else if (addCR || s.Contains('\n'))
        rt += "\n" + s;
      else
      {
        int iCR = rt.LastIndexOf('\n');
        int prevLen = iCR < 0 ? rt.GetWidth() : rt.GetWidth() - iCR;
        int thisLen = s.GetWidth();
        if (prevLen > 120 || thisLen > 120)  // 绝对超长（同行字符太多），另起一行。
          rt += "\n" + s;
        else if (prevLen + thisLen < 120)   // 总长不超起，加一空格连接。
          rt += " " + s;
        else if (Math.Min(prevLen, thisLen) > 20) // 前后都太长了，另起一行。
          rt += "\n" + s;
        else
          rt += " " + s;
      }
    }
    #endregion

    public override string ToString() { return Sql; }
    void AddResult(string txt)
    {
      if (txt != null)
        Results.Add(txt);
    }
    string ADebugSql { get => Sql; }

    public string Sql
    {
      get
      {
        switch (NodeName)
        {
          case "Si": return Sql_Insert;
          case "Su": return Sql_Update;
        }
        // Any node name other than Si or Su produces a select, using the paged form when
        // RowIdBetween is present.
        return HasAttr("RowIdBetween") ? Sql_Select_RowId范围() : Sql_Select;
      }
    }

    string Sql_Insert
    {
      get
      {
        Str values = Attr("Values");
        int i = 0;
        // Without a Values attribute, each field gets a placeholder: @T plus its index for XML
        // fields, a bare {i} for fields accepted by IsSql数值类型, and a quoted '{i}' otherwise.
        if (values == null)
          foreach (string field in Attr("Fields").Split(','))
          {
            string fv =
              field.IsXml() ? "@T" + i :
              field.IsSql数值类型() ? "{" + i + "}" : "'{" + i + "}'";
            values.Join(fv);
            i++;
          }
        return "INSERT " + Attr("Table") + " (" + Attr("Fields") + ") VALUES(" + values + ")";
      }
    }
    string Sql_Update
    {
      get
      {
        // Table, Sets and Where are inserted verbatim.
        return "UPDATE " + Attr("Table") + " SET " + Attr("Sets") + " WHERE " + Attr("Where");
      }
    }

    public void AddWhere(string val)
    {
      if (string.IsNullOrEmpty(val)) return;
      Append("Where").Val = val;
    }
    public void AddCondition(string val, params string[] fieldNames)
    {
      if (string.IsNullOrEmpty(val)) return;
      // Returns without removing anything when no names are given or when "LIKE" occurs after the
      // first character. The condition text itself is not stored.
      if (fieldNames == null || fieldNames.Length == 0 || val.IndexOf("LIKE") > 0) return;
      foreach (string fieldName in fieldNames)
      {
        RemoveField("Select", fieldName);
        ByName(fieldName)?.Remove();
        RemoveField("Group", fieldName);
        RemoveField("Having", fieldName);
        RemoveField("Order", fieldName);
      }
    }
    public void RemoveField(string fieldName)
    {
      if (string.IsNullOrEmpty(fieldName)) return;
      RemoveField("Select", fieldName);
      ByName(fieldName)?.Remove();
      RemoveField("Group", fieldName);
      RemoveField("Having", fieldName);
      RemoveField("Order", fieldName);
    }
    public void RemoveFieldList(params string[] fields)
    {
      foreach (string fld in fields) RemoveField(fld);
    }
    /// <summary>
    /// Removes the item equal to fieldName or, failing that, the single item starting with
    /// "fieldName=". If several aliased items match, nothing changes. For example Select
    /// "A,B=X+1,C" with field B becomes "A,C".
    /// </summary>
    public void RemoveField(string attrName, string fieldName)
    {
      if (string.IsNullOrEmpty(fieldName)) return;
      string val = Attr(attrName);
      if (string.IsNullOrEmpty(val)) return;

      string[] items = val.Split(',');
      int index = items.IndexOf(fieldName);
      if (index < 0)
      {
        var rls = items.Where(s => s.StartsWith(fieldName + "="));
        if (rls == null || rls.ToList().Count != 1) return;
        index = items.IndexOf(rls.ToList()[0]);
        if (index < 0) return;
      }

      Str NewVal = new Str(",");
      for (int i = 0; i < items.Length; i++)
        if (i != index)
          NewVal.Join(items[i]);

      SetAttr(attrName, NewVal);
    }
    #region 井号

    public SbElm(PkElm.Builder bb) : base(bb) { }
    /// <summary>
    /// Rules are tried in order: Is-prefixed flags, z/Z misc values, names starting with o or l,
    /// one-letter date prefixes, then 日期/时间 in the name. For example "#dCreated" gives
    /// "Created=CONVERT(varchar(10),Created,23)".
    /// </summary>
    string FormatSharpField(string field)
    {
      field = field.Substring(1); // 去掉开头的#号。
      var fieldName = SplitFieldName(ref field);
      var c0 = field[0];

      if (field.StartsWith("Is"))
        return fieldName + "=(CASE WHEN " + field + "=1 THEN 'T' END)";

      if (c0.In('z', 'Z'))
        return MiscField(ref field, ref fieldName, c0);

      if (fieldName[0].In('o', 'l'))
        if (HasAttr("RowIdBetween")) return field;
        else return "(SELECT " + field + ")";

      var convert = ConvertField(ref field, ref c0);
      if (convert != null)
      {
        // ConvertField does not shorten field, so a name derived from the whole text still carries
        // the prefix letter and drops it here.
        if (fieldName == field) fieldName = fieldName.Substring(1);
        return fieldName + "=" + convert;
      }

      if (field.Contains("日期")) return fieldName + "=CONVERT(varchar(10)," + field + ",23)";
      if (field.Contains("时间")) return fieldName + "=CONVERT(varchar(19)," + field + ",120)";
      throw Gbl.Exception("不可识别的#语法！");
    }
    static string StripPrefix(ref string vsq) => vsq.Substring(1);
    string MiscField(ref string rd, ref string fieldName, char c0)
    {
      int p = rd.LastIndexOf('/');
      if (p < 0)
      {
        if (fieldName == rd) fieldName = rd.Substring(1);
        rd = rd.Substring(1);
        string val5 = c0 == 'z' ? "@" + rd : rd + "/@Val";
        return fieldName + "=" + TableAlias() + "o杂项.value('(Misc/" + val5 + ")[1]','nvarchar(MAX)')";
      }
      else
      {
        if (fieldName == rd) fieldName = rd.Substring(p + 1);
        string nde = rd.Substring(p + 1), nccnt = rd.Left(p + 1).Substring(1);
        string val4 = c0 == 'z' ? "@" + nde : nde + "/@Val";
        return fieldName + "=" + TableAlias() + "o杂项.value('(Misc/" + nccnt + val4 + ")[1]','nvarchar(MAX)')";
      }
    }
    string TableAlias()
    {
      var table = Attr("Table") ?? ByPath("Table")?.Val;
      if (table == null) return null;
      string[] size3 = table.Split(' ');
      // An alias is returned only for "name X" with a one-character second word, so "Orders o"
      // yields "o."; otherwise null concatenates as nothing.
      return size3.Length == 1 || size3[1].Length != 1 ? null : size3[1] + ".";
    }
    static string ConvertField(ref string field, ref char c0)
    {
      // Styles 23 and 120 give yyyy-mm-dd and yyyy-mm-dd hh:mi:ss; varchar(16) truncates the
      // latter to minutes. Other letters return null.
      switch (c0)
      {
        case 'd': return "CONVERT(varchar(10)," + StripPrefix(ref field) + ",23)";
        case 't': return "CONVERT(varchar(19)," + StripPrefix(ref field) + ",120)";
        case 'm': return "CONVERT(varchar(16)," + StripPrefix(ref field) + ",120)";
        case 'D': return "dbo.Get中文日期(" + StripPrefix(ref field) + ")";
        case 'T': return "dbo.Get中文时间(" + StripPrefix(ref field) + ")";
        case 'M': return "dbo.Get中文分钟(" + StripPrefix(ref field) + ")";
      }
      return null;
    }
    static string SplitFieldName(ref string field)
    {
      // "Name=expr" returns Name and leaves expr in field. Otherwise the name is the part after
      // the last '.', so "t.Amount" gives "Amount".
      int i = field.IndexOf('=');
      if (i > 0)
      {
        string v = field.Left(i);
        field = field.Substring(i + 1);
        return v;
      }
      i = field.LastIndexOf('.');
      return i < 0 ? field : field.Substring(i + 1);
    }
    #endregion
    static void AddWhereItems(string s, string join, ref WhereList a)
    {
      if (string.IsNullOrWhiteSpace(s)) return;
      foreach (string t in s.Split(" AND "))
      {
        a.list.Add((GetJoin(ref a, ref join), t));
        join = null;
      }
    }
    static string GetJoin(ref WhereList a, ref string join)
    {
      if (a.list.Count == 0)
        return null;

      if (join == null)
        return " AND ";

      if (join == "OR")
        return " OR ";

      throw Gbl.Exception("不支持的Join内容！");
    }
    /// <summary>
    /// "#zKey=V" compares the Misc attribute Key with 'V', "#z!Key" tests that the attribute is
    /// absent, and "#zKey" tests that it exists. Any other '#' form throws.
    /// </summary>
    static void ExpandSharpConditions(ref WhereList a)
    {
      int i = 0;
      while (i < a.list.Count)
      {
        string q = a.list[i].q;
        if (q.StartsWith("#"))
        {
          if (q.StartsWith("#z"))
          {
            int p = q.IndexOf('=');
            if (p > 0)
            {
              string vp = "(Misc/@" + q.Substring(2).LeftPart('=') + ")[1]";
              a.list[i] = (a.list[i].Join, "o杂项.value('" + vp + "','nvarchar(max)')='" + q.Substring(p + 1) + "'");
            } else
              if (q.StartsWith("#z!"))
              a.list[i] = (a.list[i].Join, "o杂项.exist('Misc[@" + q.Substring(3) + "]')=0");
            else
              a.list[i] = (a.list[i].Join, "o杂项.exist('Misc[@" + q.Substring(2) + "]')=1");
          }
          else
            throw Gbl.Exception("不支持的井号语法！");
        }

        i++;
      }
    }

    static string OuterSelectFields(List<string> fields)
    {
      // When no field starts with o or l, the outer query selects *. Otherwise o/l fields are
      // wrapped as subqueries here, and other items are passed through LeftIndex('=').
      if (fields.All(s => !s[0].In('o', 'l')))
        return "*";
      return fields.Join(field => field[0].In('o', 'l') ? "(SELECT " + field + ")" : field.LeftIndex('='), ",");
    }

    struct WhereList
    {
      public List<(string Join, string q)> list;
    }

    string TableAndWhereToken
    {
      get
      {
        // Null pieces are dropped by FormatMerge, so clauses that are absent leave no gaps.
        var rt = TableToken;
        FormatMerge(ref rt, WhereToken);
        FormatMerge(ref rt, GroupToken);
        FormatMerge(ref rt, HavingToken);
        return rt;
      }
    }
  }
}
