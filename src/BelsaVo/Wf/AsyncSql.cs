/*
 * Runs SQL for one page over a single SqlConnection, in two styles: awaitable Run methods that
 * each build a RunningContext subclass, and blocking Exe methods that go through Execute. The
 * constructor builds the connection string from the static config fields, with the page's
 * InitialCatalog attribute taking priority. The connection's StateChange event keeps Status in
 * step. An async run calls Open first, which opens the connection the first time and later either
 * waits for it or reopens it, then RunCore reads the result, usually FOR XML text that is parsed
 * into PkElm types. Resources named in returned XML that are missing locally are fetched from
 * HtRes.dbo.Data before the parsed result is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using BelsaVo;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BelsaVo.Wf
{
  // 对于一个数据库连接池，会自动根据连接字符串的特征确定是否可以重用
  [ToolboxItem(false)]
  public class AsyncSql : Component
  {
    /// <summary>
    /// Static defaults that the public constructor reads, so they must be set before any AsyncSql
    /// is created.
    /// </summary>
    [BelsaVoConfig]
    public static string DataSource = ".";

    [BelsaVoConfig]
    public static string ApplicationName = null;

    [BelsaVoConfig]
    public static string InitialCatalog = null;

    [BelsaVoConfig]
    public static string ConnectionUserID;

    [BelsaVoConfig]
    public static string ConnectionPassword;

    /// <summary>
    /// Page that receives the delegated Debug/Prompt/Error calls; running contexts reach this
    /// object again through Page.Asql.
    /// </summary>
    public PageMng Page { get; private set; }

    // 以下方法全部代理给PageMng方法
    [Conditional("DEBUG")]
    public void Debug(string msg)
    {
      Page.Debug(msg);
    }

    public void Prompt(string msg)
    {
      Page.Prompt(msg);
    }

    public void Error(string msg)
    {
      Page.Error(msg);
    }

    public void Error(Exception ex)
    {
      Page.Error(ex);
    }

    public string Name
    { get { return Page?.Name; } }

    public SqlConnection Cnn { get; set; }

    /// <summary>
    /// Relies on the declaration order of SqlState: every state up to and including 正在连接 counts as
    /// closed, and Open uses the matching test Status &gt;= 就绪.
    /// </summary>
    public bool Is关闭 { get { return Status <= SqlState.正在连接; } }
    public bool Is销毁 { get { return Status == SqlState.已销毁; } }

    /// <summary>
    /// Written by the StateChange handler and by Dispose; once 已销毁 is set, a later Closed event
    /// does not overwrite it.
    /// </summary>
    public SqlState Status = SqlState.已关闭;

    public int LastResult { get; private set; }

    /// <summary>
    /// Base.Run adds each context here before it starts and removes it in finally, so the list
    /// holds only requests still in flight.
    /// </summary>
    public List<RunningContext> RunningContexts = new List<RunningContext>();

    protected override void Dispose(bool disposing)
    {
      if (disposing)  //如果正在释放
      {
        // Set before the connection closes so that the Closed event raised by Close keeps the 已销毁
        // state.
        Status = SqlState.已销毁;
        if (Cnn != null)
        {
          // Cnn is nulled inside the action, so any later StateChange event returns early in the
          // handler.
          Action c = () => { Cnn.Close(); Cnn.Dispose(); Cnn = null; };
          // When Mts reports that another thread is required, the close runs there and this call
          // waits for it.
          if (Mts.InvokeRequired) Mts.Wait(c);
          else c();
        }
      }
      base.Dispose(disposing);
    }


    #region 构造函数和销毁函数 ==============================
    /// <summary>
    /// The page attribute InitialCatalog is passed first; when it is null the private constructor
    /// falls back to the static InitialCatalog.
    /// </summary>
    public AsyncSql(PageMng page) : this(
          page,
          ApplicationName,
          DataSource,
          page.Attr("InitialCatalog"),
          ConnectionUserID,
          ConnectionPassword
          )
    {
    }

    private AsyncSql(
      PageMng page,
      string applicationName,
      string dataSource,
      string initialCatalog,
      string userID,
      string pwd
      )
    {
      Page = page;
      if (initialCatalog == null) initialCatalog = InitialCatalog;
      string cnnString;
      // Async=true enables the *Async ADO methods used by the running contexts, and
      // MultipleActiveResultSets lets more than one reader be open on this single connection; when
      // pwd is null the password is built from a fixed prefix plus the user ID.
      cnnString = "Async=true;MultipleActiveResultSets=true;Connect Timeout=15;Persist Security Info=True;" +
                  "UID=" + userID + ";PWD=" + (pwd ?? ("<pwd-prefix>" + userID)) + ";";
      // Each optional part is prepended, so with dataSource ".", catalog "Db1" and no application
      // name the result begins "Data Source=.;Initial Catalog=Db1;Async=true;...".
      if (applicationName != null) cnnString = "Application Name=" + applicationName + ";" + cnnString;
      if (initialCatalog != null) cnnString = "Initial Catalog=" + initialCatalog + ";" + cnnString;
      cnnString = "Data Source=" + dataSource + ";" + cnnString;

      Cnn = new SqlConnection(cnnString);
      // Maps ADO connection states onto SqlState; opening and closing the connection drives
      // Status, so no other code needs to set it by hand.
      Cnn.StateChange += (c, b) =>
      {
        if (Cnn == null) return;
        switch (Cnn.State)
        {
          case ConnectionState.Closed: if (!Is销毁) Status = SqlState.已关闭; break;
          case ConnectionState.Connecting: Status = SqlState.正在连接; break;
          case ConnectionState.Open: Status = SqlState.就绪; break;
          // Any other state, such as Broken, stops in Gbl.Break instead of changing Status.
          default: Gbl.Break(); break;
        }
      };
    }
    #endregion

    #region 高级加载方法 ==================================
    /// <summary>
    /// 加载资源清单中的未存在资源（GDP模式）
    /// </summary>
    public async Task LoadR8(Res8 rid)
    {
      // If the resource is already present, only the resources its text references and that are
      // missing get requested; otherwise the resource id itself is selected, and the returned XML
      // goes through the Xml.RunCore download step.
      if (rid.IsExist)
      {
        List<Res8> list = 取未存在的资源(rid);
        if (list.Count > 0)
        {
          // Each id is quoted with its quotes doubled, so ids a and b'c become 'a','b''c'.
          var ids = ExtendedMethods.Join(list, s => string.Format("'{0}'", SqlStr(s.ToString())), ",");
          var sql = "SELECT rid=Id FROM HtRes.dbo.Data WHERE Id IN (" + ids + ") FOR XML RAW";
          await RunPkList(sql);
        }
      }
      else
      {
        await RunPk(string.Format("SELECT rid='{0}' FOR XML RAW", SqlStr(rid.ToString())));
      }
    }

    /// <summary>
    /// Only yml, sgf and xml-class resources are scanned; any other kind gives an empty list, so
    /// LoadR8 sends no query.
    /// </summary>
    private static List<Res8> 取未存在的资源(Res8 rid)
    {
      if (rid.IsYml) return Regex.MatchYml资源(rid.ReadText()).Where(r => !r.IsExist).ToList();
      if (rid.IsSgf) return Regex.MatchSgf资源(rid.ReadText()).Where(r => !r.IsExist).ToList();
      if (rid.IsXml类) return Regex.MatchXml资源(rid.ReadText()).Where(r => !r.IsExist).ToList();
      return new List<Res8>();
    }

    /// <summary>
    /// Doubles single quotes for use inside a quoted SQL literal; null comes back as null.
    /// </summary>
    private static string SqlStr(string s)
    {
      return s?.Replace("'", "''");
    }
    #endregion

    #region 异步方法 ------------------------------------------
    /// <summary>
    /// Fire-and-forget wrapper: Base.Run catches query errors and returns 0, so cb still runs after
    /// a failed update unless the abort path itself throws.
    /// </summary>
    public async void RunNonQuery(SqlAdapterU sa, Action cb)
    {
      await RunNonQuery(sa);
      cb?.Invoke();
    }

    /// <summary>
    /// With the default false, zero rows affected is treated as an error in NonQuery.RunCore.
    /// </summary>
    public async Task RunNonQuery(SqlAdapterU sa, bool is允许0个记录 = false)
    {
      await new RunningContext.NonQuery(this, sa, is允许0个记录).Run();
    }

    public async Task<PkElm> RunPk(SqlSelecter sa, bool is允许返回空 = false)
    {
      return await new RunningContext.Pk(this, sa, is允许返回空).Run();
    }

    public async Task<PkList> RunPkList(SqlSelecter sa)
    {
      return await new RunningContext.PkList(this, sa).Run();
    }

    public async Task<ELM> RunElm<ELM>(SqlSelecter sa, bool is允许返回空 = false) where ELM : PkElm
    {
      return await new RunningContext.Elm<ELM>(this, sa, is允许返回空).Run();
    }

    public async Task<ElmList<ELM>> RunElmList<ELM>(SqlSelecter sa) where ELM : PkElm
    {
      return await new RunningContext.ElmList<ELM>(this, sa).Run();
    }

    /// <summary>
    /// With no func, Scalar returns the first column of the first row; both null and DBNull become
    /// a null string.
    /// </summary>
    public async Task<string> RunString(SqlSelecter sa)
    {
      var o = await RunScalar<object>(sa, null);
      if (o == null || o == DBNull.Value) return null;
      return o.ToString();
    }

    /// <summary>
    /// func, when given, reads the open reader through the Scalar helpers instead of the default
    /// single-value path.
    /// </summary>
    public async Task<T> RunScalar<T>(SqlSelecter sa,
           Func<RunningContext.Scalar<T>, Task<T>> func = null)
    {
      return await new RunningContext.Scalar<T>(this, sa, func).Run();
    }

    /// <summary>
    /// Called by every async run before it runs its command; returns at once when the connection is
    /// ready.
    /// </summary>
    internal async Task Open(RunningContext rc)
    {
      if (Status >= SqlState.就绪) return;
      // The first caller opens the connection and stores the task, so callers arriving while it is
      // still Connecting await the same task instead of opening it a second time.
      if (Is第一次)
      {
        Is第一次 = false;
        ConnectingTask = Cnn.OpenAsync(rc.Token);
        await ConnectingTask;
        ConnectingTask = null;
      }
      else if (ConnectingTask != null && Cnn.State == ConnectionState.Connecting)
      {
        await ConnectingTask;
      }
      else if (Cnn.State == ConnectionState.Closed)
      {
        // Reached when an earlier connection has dropped: the user is told, and the connection is
        // reopened with the current context's token.
        Prompt("数据连接异常断开，正在尝试重新连接...");
        ConnectingTask = Cnn.OpenAsync(rc.Token);
        await ConnectingTask;
      }
      else throw Gbl.Exception(string.Format("非法连接状态：{0}", Cnn.State));
    }

    private Task ConnectingTask = null;
    private bool Is第一次 = true;
    #endregion ------------------------------------------------

    #region 同步方法 ------------------------------------------
    /// <summary>
    /// Execute returns -1 on a handled error, so n == 0 here means the statement ran and matched no
    /// rows.
    /// </summary>
    public int ExeNonQuery(SqlAdapterU sa)
    {
      SqlCommand cmd = sa.CreateCommand(Cnn);
      int n = Execute(cmd, () => cmd.ExecuteNonQuery());
      if (n == 0) Error("未能更新数据，请咨询系统管理员。");
      return n;
    }

    public int ExeNonQuery允许0个记录(SqlAdapterU sa)
    {
      SqlCommand cmd = sa.CreateCommand(Cnn);
      return Execute(cmd, () => cmd.ExecuteNonQuery());
    }

    [DebuggerNonUserCode]
    public T ExeReader<T>(SqlSelecter sa, Func<SqlDataReader, T> func)
    {
      // Opens the connection if closed. For each result set, func is applied to its first row, and
      // the value from the last result set is returned; an empty result set gives default(T).
      // Exceptions are reported through Error and also give default(T).
      SqlDataReader dr = null;
      try
      {
        if (Cnn.State == ConnectionState.Closed) Cnn.Open();
        var cmd = sa.CreateCommand(Cnn);
        dr = cmd.ExecuteReader();
        while (dr.Read())
        {
          T ret = func(dr);
          if (!dr.NextResult()) return ret;
        }
        return default(T);
      }
      catch (Exception ex)
      {
        Error(ex);
        return default(T);
      }
      finally
      { if (dr != null) dr.Close(); }
    }

    /// <summary>
    /// Value types are converted from the column's text with Parser and a zero fallback; other
    /// types are returned only when the column already is a T, otherwise default(T).
    /// </summary>
    [DebuggerNonUserCode]
    public T ExeScalar<T>(SqlSelecter sa)
    {
      return ExeReader(sa, dr =>
      {
        Type t = typeof(T);
        object o = dr[0];
        if (t.IsValueType)
        {
          string s = o.ToString();
          if (t == typeof(int)) return (T)(object)Parser.ToInt(s, 0);
          if (t == typeof(decimal)) return (T)(object)Parser.ToDecimal(s, 0m);
          if (t == typeof(float)) return (T)(object)Parser.ToFloat(s, 0f);
          if (t == typeof(double)) return (T)(object)Parser.ToDouble(s);
        }
        return o is T ? (T)o : default(T);
      });
    }

    [DebuggerNonUserCode]
    public string ExeString(SqlSelecter sa)
    {
      // The column is cast directly to string; a value of another type throws inside ExeReader and
      // is reported through Error.
      return ExeReader(sa, dr => dr[0] == DBNull.Value ? null : (string)dr[0]);
    }

    [DebuggerNonUserCode]
    public ELM ExeElm<ELM>(SqlSelecter sa) where ELM : PkElm
    {
      var xml = ExecuteToXmlString(sa.CreateCommand(Cnn));
      var name = typeof(ELM).Name;
      // List types get the row XML wrapped in a root of their own name: for a type named
      // OrderList, "<row a='1'/><row a='2'/>" becomes "<OrderList><row a='1'/><row
      // a='2'/></OrderList>", and null XML becomes an empty OrderList instead of null.
      if (name.EndsWith("List"))
      {
        xml = "<" + name + ">" + xml + "</" + name + ">";
      }
      else if (xml == null) return null;

      return PkElm.Load<ELM>(xml);
    }

    [DebuggerNonUserCode]
    public ElmList<ELM> ExeElmList<ELM>(SqlSelecter sa) where ELM : PkElm
    {
      var xml = ExecuteToXmlString(sa.CreateCommand(Cnn));
      return PkElm.LoadList<ELM>(xml);
    }

    [DebuggerNonUserCode]
    public PkElm ExePk(SqlSelecter sa)
    {
      return ExeElm<PkElm>(sa);
    }

    [DebuggerNonUserCode]
    public PkList ExePkList(SqlSelecter sa)
    {
      var xml = ExecuteToXmlString(sa.CreateCommand(Cnn));
      return PkList.LoadInner(xml);
    }

    /// <summary>
    /// Opens the connection if closed. A SqlException of severity 20 or above (a connection-level
    /// error in SQL Server) or any InvalidOperationException gets one retry after reopening.
    /// Handled failures are reported through Error and return -1 for int or default(T) otherwise;
    /// other exceptions are rethrown.
    /// </summary>
    [DebuggerNonUserCode]
    private T Execute<T>(SqlCommand cmd, Func<T> func)
    {
      try
      {
        if (Cnn.State == ConnectionState.Closed) Cnn.Open();
        return func();
      }
      catch (SqlException ex)
      {
        var err = Gbl.GetExceptionMsg(ex);
        Console.WriteLine("Asql.Execute发生错误：" + err);
        if (ex.Class >= 20)
          try
          {
            cmd.Connection.Open();
            return func();
          }
          catch (Exception ex2)
          {
            err = string.Format("SqlServer 因为以下原因发生错误(Number={0})：{1}\r\n\r\n在重新打开连接时：再次发生如下错误：{2}",
                                ex.Number, err, Gbl.GetExceptionMsg(ex2));
          }
        Error(err);
        // -1 lets int callers tell a failed command from one that affected zero rows.
        return typeof(T) == typeof(int) ? (T)(object)-1 : default(T);
      }
      catch (InvalidOperationException ex)
      {
        var err = Gbl.GetExceptionMsg(ex);
        Console.WriteLine("Asql.Execute发生错误：" + err);
        try
        {
          cmd.Connection.Open();
          return func();
        }
        catch (Exception ex2)
        {
          err = string.Format("SqlServer 因为以下原因发生错误：{0}\r\n\r\n在重新打开连接时：再次发生如下错误：{1}",
                              err, Gbl.GetExceptionMsg(ex2));
        }
        Error(err);
        return typeof(T) == typeof(int) ? (T)(object)-1 : default(T);
      }
      catch (Exception exc) { throw exc; }
    }

    /// <summary>
    /// Returns null when Execute failed, DBNull when no row came back, and otherwise the first
    /// column of the first row.
    /// </summary>
    [DebuggerNonUserCode]
    private object ExecuteScaler(string sql)
    {
      var cmd = new SqlCommand(sql, Cnn);
      SqlDataReader dr = Execute(cmd, cmd.ExecuteReader);
      if (dr == null) return null;
      object ret = DBNull.Value;
      if (dr.Read()) ret = dr[0];
      dr.Close();
      dr.Dispose();
      return ret;
    }

    /// <summary>
    /// FOR XML output can arrive split across several rows, so the first column of each row is
    /// appended in order; reading stops at the first DBNull.
    /// </summary>
    private string ExecuteToXmlString(SqlCommand cmd)
    {
      SqlDataReader dr = Execute(cmd, cmd.ExecuteReader);
      // A null reader means Execute already reported the failure.
      if (dr == null) throw Gbl.Exception(null);
      StringBuilder sb = new StringBuilder();
      while (dr.Read())
      {
        object obj = dr[0];
        if (obj == DBNull.Value) break;
        sb.Append(obj.ToString());
      }
      dr.Close();
      var xml = sb.ToString();
      if (!string.IsNullOrEmpty(xml))
      {
        // Text not starting with '<' means the query lacked a FOR XML RAW clause; this is reported
        // and the debugger break is hit, but processing continues.
        if (!xml.StartsWith("<"))
        {
          Gbl.Error("运行的Sql语句缺少XmlRaw子句");
          Gbl.Break("运行的Sql语句缺少XmlRaw子句：" + cmd.CommandText);
        }
        // Referenced resources are downloaded before the XML is returned, so callers that load it
        // find them stored locally.
        if (!同步下载嵌入的资源_Xml(xml))
        {
          Gbl.Error("获取数据包嵌入资源失败！");
          return null;
        }
      }
      // An empty string is returned as null, which ExeElm and the list loaders treat as no data.
      return xml == "" ? null : xml;
    }

    /// <summary>
    /// Text resources are read from the 文本 column and scanned recursively when they are SGF or XML,
    /// so nested references are fetched first; binary ones come from the 内容 column. Video and
    /// existing resources are skipped. Missing data throws here, while the Sgf variant returns
    /// false instead.
    /// </summary>
    private bool 同步下载嵌入的资源_Xml(string rt)
    {
      foreach (var rid in Regex.MatchXml资源(rt))
      {
        if (rid.IsExist) continue;
        if (rid.Is视频) continue;

        if (rid.Is文本)
        {
          object obj = ExecuteScaler("SELECT 文本 FROM HtRes.dbo.Data WHERE Id='" + SqlStr((string)rid) + "'");
          if (obj == null || obj == DBNull.Value) throw Gbl.Exception(string.Format("未能下载资源：{0}", rid));
          string s = obj.ToString();
          if (rid.IsSgf)
          {
            if (!同步下载嵌入的资源_Sgf(s)) return false;
          }
          else
          {
            if (Str.IsXml文本(s))
            {
              if (!同步下载嵌入的资源_Xml(s)) return false;
            }
          }
          // Reached only after the nested downloads succeed; a false from the recursion returns
          // before this write, so the resource is not stored.
          rid.WriteText(s);
        }
        else
        {
          var bt = this.ExeScalar<byte[]>("SELECT 内容 FROM HtRes.dbo.Data WHERE Id='" + SqlStr((string)rid) + "'");
          if (bt == null) throw Gbl.Exception(string.Format("未能下载资源：{0}", rid));
          rid.WriteBytes(bt);
        }
      }

      return true;
    }

    /// <summary>
    /// Same steps as the Xml variant, but missing data hits Gbl.Break and returns false, which the
    /// callers pass upward.
    /// </summary>
    private bool 同步下载嵌入的资源_Sgf(string sgf)
    {
      foreach (var rid in Regex.MatchSgf资源(sgf))
      {
        if (rid.IsExist) continue;
        if (rid.Is视频) continue;

        if (rid.Is文本)
        {
          object obj = ExecuteScaler("SELECT 文本 FROM HtRes.dbo.Data WHERE Id='" + SqlStr((string)rid) + "'");
          if (obj == null || obj == DBNull.Value)
          {
            Gbl.Break(string.Format("未能下载资源：{0}", rid));
            return false;
          }
          string s = obj.ToString();
          if (rid.IsSgf)
          {
            if (!同步下载嵌入的资源_Sgf(s)) return false;
          }
          else
          {
            if (Str.IsXml文本(s))
            {
              if (!同步下载嵌入的资源_Xml(s)) return false;
            }
          }
          rid.WriteText(s);
        }
        else
        {
          var bt = this.ExeScalar<byte[]>("SELECT 内容 FROM HtRes.dbo.Data WHERE Id='" + SqlStr((string)rid) + "'");
          if (bt == null)
          {
            Gbl.Break(string.Format("未能下载资源：{0}", rid));
            return false;
          }
          rid.WriteBytes(bt);
        }
      }

      return true;
    }
    #endregion

    #region 嵌套类 ==============
    /// <summary>
    /// One instance per request. It is the CancellationTokenSource whose Token goes to every async
    /// ADO call, and it is disposed when Run ends. The Ui flags record which UI changes Run made,
    /// so completion and abort undo only those.
    /// </summary>
    public abstract class RunningContext : CancellationTokenSource, IRunningContext
    {
      private PageMng Page;
      private SqlAdapter Sa;

      /// <summary>
      /// Both properties go through Page.Asql, not through the AsyncSql passed to the constructor.
      /// </summary>
      AsyncSql Asql { get { return Page.Asql; } }
      SqlConnection Cnn { get { return Page.Asql.Cnn; } }

      private void Debug(string msg)
      {
        Page.Debug(msg);
      }

      private void Prompt(string msg)
      {
        Page.Prompt(msg);
      }

      private void Error(string msg)
      {
        Page.Error(msg);
      }

      private UiState Ui;

      /// <summary>
      /// The constructor is private, so only the nested types can derive from RunningContext.
      /// </summary>
      private RunningContext(AsyncSql asql, SqlAdapter sa)
      {
        Page = asql.Page;
        Sa = sa;
      }

      protected abstract Task<object> RunCore();

      /// <summary>
      /// Logs an OK debug line only if the constructor chose the debug-message style, then ends the
      /// wait cursor and hides the loading layer if Run turned them on.
      /// </summary>
      public void On请求完成()
      {
        var ss = Sa as SqlSelecter;
        if (ss != null)
        {
          if (Ui.HasFlag(UiState.DebugMsg)) Page.Debug("[OK]正在装载" + (ss.Builder?.Name ?? "数据") + "...");
        }
        else if (Sa is SqlAdapterU)
        {
          if (Ui.HasFlag(UiState.DebugMsg)) Page.Debug("[OK]正在更新数据...");
        }

        if (Ui.HasFlag(UiState.CursorWait)) Page.Cursor.EndWait();
        if (Ui.HasFlag(UiState.Layer)) Page.Loading.Visible = false;
      }

      /// <summary>
      /// Restores the UI as On请求完成 does, wraps the error so OnError can change Is提示信息 and Is中断任务,
      /// then shows the message and aborts the task through Mts if those flags ask for it.
      /// </summary>
      public async Task On请求完成_Abort(Exception ex)
      {
        if (Ui.HasFlag(UiState.CursorWait)) Page.Cursor.EndWait();
        if (Ui.HasFlag(UiState.Layer)) Page.Loading.Visible = false;

        var Ex = new Ex(ex, this);
        OnError(Ex);
        if (Ex.Is提示信息) Page.Error(Ex.Message);
        if (Ex.Is中断任务) await Mts.TaskAbort();
      }

      protected virtual void OnError(Ex ex) { }

      public abstract class Base<T> : RunningContext
      {
        public Base(AsyncSql asql, SqlAdapter ss) : base(asql, ss) { }

        /// <summary>
        /// Order: refuse when disposed, show the loading layer and wait cursor, register the
        /// context, open the connection, run the subclass query, convert the result, then always
        /// unregister and dispose.
        /// </summary>
        public async Task<T> Run()
        {
          if (Asql.Is销毁) throw Gbl.Exception(null);
          if (Page.Loading != null)
          {
            Page.Loading.Visible = true;
            Ui |= UiState.Layer;
          }
          Page.Cursor.SetWait();
          Ui |= UiState.CursorWait;
          Asql.RunningContexts.Add(this);
          Sa.RunningContext = this;
          try
          {
            await Asql.Open(this);
            object rt = await RunCore();
            On请求完成();
            return ToResult(rt);
          }
          catch (Exception ex)
          {
            await On请求完成_Abort(ex);
            // Failures do not reach the caller: it gets default(T), such as null or 0, after the
            // abort handling has run.
            return default(T);
          }
          finally
          {
            Asql.RunningContexts.Remove(this);
            Sa.RunningContext = null;
            // Disposes the token source, so a context cannot run a second time.
            Dispose();
          }
        }

        /// <summary>
        /// Null and DBNull become default(T). A value already of type T is passed through. Numeric
        /// value types are parsed from text with a zero fallback, so a long 5 for Scalar&lt;int&gt;
        /// becomes "5" and then 5. Anything else throws, and Run's catch turns that into the abort
        /// path.
        /// </summary>
        private static T ToResult(object obj)
        {
          if (obj == null || obj == DBNull.Value) return default(T);
          if (obj is T) return (T)obj;
          Type t = typeof(T);
          if (t.IsValueType)
          {
            string s = obj.ToString();
            if (t == typeof(int)) return (T)(object)Parser.ToInt(s, 0);
            if (t == typeof(decimal)) return (T)(object)Parser.ToDecimal(s, 0m);
            if (t == typeof(float)) return (T)(object)Parser.ToFloat(s, 0f);
            if (t == typeof(double)) return (T)(object)Parser.ToDouble(s);
          }
          throw Gbl.Exception(string.Format("无法将 {0} 转换为 {1}！", obj, typeof(T)));
        }
      }

      public class NonQuery : Base<int>
      {
        public bool Is允许0个记录;
        public NonQuery(AsyncSql asql, SqlAdapterU su, bool is允许0个记录 = false) : base(asql, su)
        {
          Is允许0个记录 = is允许0个记录;
          // Commands with a timeout of 65 seconds or less get a quiet debug line and the DebugMsg
          // flag; longer ones show a prompt to the user instead.
          if (su.CmdTimeout <= 65)
          {
            Debug("正在更新数据...");
            Ui |= UiState.DebugMsg;
          }
          else
          {
            Prompt("正在更新大量数据...请耐心等待");
          }
        }

        protected override async Task<object> RunCore()
        {
          SqlCommand cmd = Sa.CreateCommand(Cnn);
          int LastResult = await cmd.ExecuteNonQueryAsync(Token);
          // Zero or negative rows affected throws unless allowed; Run catches it, shows the error
          // and returns 0.
          if (LastResult <= 0 && !Is允许0个记录) throw Gbl.Exception("未能更新数据，请咨询系统管理员。\r\n" + cmd.CommandText);
          return LastResult;
        }
      }

      public abstract class Xml<ELM> : Base<ELM> where ELM : PkElm
      {
        public bool Is允许返回空;
        public Xml(AsyncSql asql, SqlSelecter ss, bool is允许返回空) : base(asql, ss)
        {
          Is允许返回空 = is允许返回空;
          if (ss.CmdTimeout <= 65)
          {
            Debug("正在装载" + (ss.Builder?.Name ?? "数据") + "...");
            Ui |= UiState.DebugMsg;
          }
          else
          {
            Prompt("正在读取大量数据...请耐心等待");
          }
        }

        protected override async Task<object> RunCore()
        {
          string xml = await 取xml();
          // Empty output is an error unless the constructor allowed it, in which case RunCore
          // returns null.
          if (string.IsNullOrEmpty(xml))
          {
            if (!Is允许返回空) throw Gbl.Exception("返回了空数据！");
            else return null;
          }
          if (!xml.StartsWith("<"))
          {
            Error("运行的Sql语句缺少Raw子句！");
            Gbl.Break("运行的Sql语句缺少Raw子句：" + Sa.Sql);
          }

          // In the async path, missing resources are downloaded through Page.Download one at a
          // time, in order, before the XML is returned.
          var list = Regex.MatchXml资源(xml).Where(r => !r.IsExist).ToList();
          foreach (var r8 in list) await Page.Download(r8);
          return xml;
        }

        /// <summary>
        /// Walks every result set, appending the first column of each row until a DBNull, so
        /// multi-statement FOR XML batches become one string.
        /// </summary>
        private async Task<string> 取xml()
        {
          SqlDataReader dr = null;
          try
          {
            SqlCommand cmd = Sa.CreateCommand(Cnn);
            dr = await cmd.ExecuteReaderAsync(Token);
            var sb = new StringBuilder();
            while (true)
            {
              while (await dr.ReadAsync(Token))
              {
                object obj = await dr.GetFieldValueAsync<object>(0, Token);
                if (obj == DBNull.Value) break;
                sb.Append(obj);
              }
              if (!dr.NextResult()) break;
            }

            return sb.ToString();
          }
          finally { dr?.Close(); }
        }
      }

      public class Pk : Xml<PkElm>
      {
        public Pk(AsyncSql asql, SqlSelecter ss, bool is允许返回空) : base(asql, ss, is允许返回空) { }

        protected override async Task<object> RunCore()
        {
          string xml = (string)await base.RunCore();
          if (xml == null) return null;
          // Warns when the leading tag text ends with List, because a list should go through
          // RunPkList.
          if (StrEx.LeftIndex(xml, new[] { ' ' }).EndsWith("List")) Error("列表内容应调用RunPkList！");
          return PkElm.Load(xml);
        }
      }

      public class PkList : Xml<BelsaVo.PkList>
      {
        /// <summary>
        /// Always allows empty output, so null XML reaches LoadInner instead of throwing.
        /// </summary>
        public PkList(AsyncSql asql, SqlSelecter ss) : base(asql, ss, true) { }

        protected override async Task<object> RunCore()
        {
          string xml = (string)await base.RunCore();
          return BelsaVo.PkList.LoadInner(xml);
        }
      }

      public class Elm<ELM> : Xml<ELM> where ELM : PkElm
      {
        public Elm(AsyncSql asql, SqlSelecter ss, bool is允许返回空) : base(asql, ss, is允许返回空) { }

        protected override async Task<object> RunCore()
        {
          var xml = (string)await base.RunCore();
          var name = typeof(ELM).Name;
          // Same root wrapping as ExeElm: list types never return null here, and other types
          // return null for empty output.
          if (name.EndsWith("List")) xml = "<" + name + ">" + xml + "</" + name + ">";
          else if (xml == null) return null;
          return PkElm.Load<ELM>(xml);
        }
      }

      public class ElmList<ELM> : Xml<BelsaVo.ElmList<ELM>> where ELM : PkElm
      {
        public ElmList(AsyncSql asql, SqlSelecter ss) : base(asql, ss, true) { }

        protected override async Task<object> RunCore()
        {
          string xml = (string)await base.RunCore();
          return PkElm.LoadList<ELM>(xml);
        }
      }

      /// <summary>
      /// With no Func, reads the first column of the first row: one result set returns that value,
      /// two return a tuple of both first values, and more throw. With a Func, the Func reads and
      /// must consume all result sets.
      /// </summary>
      public class Scalar<T> : Base<T>
      {
        private Func<Scalar<T>, Task<T>> Func;

        public Scalar(AsyncSql asql, SqlSelecter ss, Func<Scalar<T>, Task<T>> func) : base(asql, ss)
        {
          Func = func;
        }

        protected override async Task<object> RunCore()
        {
          try
          {
            SqlCommand cmd = Sa.CreateCommand(Cnn);
            DataReader = await cmd.ExecuteReaderAsync(Token);
            // A first result set with no rows returns null before Func is called.
            if (!await DataReader.ReadAsync(Token)) return null;
            if (Func != null)
            {
              T ret = await Func(this);
              if (!await DataReader.NextResultAsync(Token)) return ret;
            }
            else
            {
              object obj1 = await DataReader.GetFieldValueAsync<object>(0, Token);
              if (!await DataReader.NextResultAsync(Token)) return obj1;
              if (!await DataReader.ReadAsync()) throw Gbl.Exception("不存在下一个结果集");
              object obj2 = await DataReader.GetFieldValueAsync<object>(0, Token);
              if (!await DataReader.NextResultAsync(Token)) return (obj1, obj2);
            }
            throw Gbl.Exception("未处理的多语句查询！");
          }
          finally
          {
            DataReader?.Close();
          }
        }

        /// <summary>
        /// Valid only while RunCore runs and closed in its finally, so GetValue, GetXml, Read and
        /// NextResult are meant to be called only from inside Func.
        /// </summary>
        private SqlDataReader DataReader;

        public async Task<TT> GetValue<TT>()
        {
          return await DataReader.GetFieldValueAsync<TT>(0, Token);
        }

        /// <summary>
        /// Starts from the current row, which RunCore has already read, and appends the first
        /// column of each later row in the current result set.
        /// </summary>
        public async Task<string> GetXml()
        {
          var sb = new StringBuilder();
          do
          {
            string s = await DataReader.GetFieldValueAsync<string>(0, Token);
            sb.Append(s);
          }
          while (await DataReader.ReadAsync());
          return sb.ToString();
        }

        public async Task<bool> Read()
        {
          return await DataReader.ReadAsync(Token);
        }

        public async Task NextResult()
        {
          if (!await DataReader.NextResultAsync(Token)) throw Gbl.Exception("不存在下一个结果集！");
        }
      }

      /// <summary>
      /// Wraps the failure so its message names the table or the UPDATE target; Is中断任务 starts from
      /// the page's Is错误时中断任务 setting.
      /// </summary>
      protected class Ex : Exception
      {
        RunningContext Rc;
        SqlAdapter Sa { get { return Rc.Sa; } }

        public Ex(Exception ex, RunningContext rc) : base(null, ex)
        {
          Rc = rc;
          Is中断任务 = rc.Page.Is错误时中断任务;
        }

        public bool Is中断任务;
        public bool Is提示信息 = true;

        public override string Message
        {
          get
          {
            // For aborts and cancellations, the message is the prefix plus the inner message only,
            // without the full exception text.
            if (_Is中断任务())
            {
              return _消息前缀() + InnerException.Message;
            }
            return Str.JoinsCR(
              _消息前缀(),
              Gbl.GetExceptionMsg(InnerException)
              );
          }
        }

        private bool _Is中断任务()
        {
          if (InnerException is System.Threading.ThreadAbortException) return true;
          if (InnerException is System.Threading.Tasks.TaskCanceledException) return true;
          // Matches the localized SQL Server text for a user-cancelled operation.
          if (InnerException is SqlException && InnerException.Message.Contains("操作已被用户取消")) return true;
          return false;
        }

        private string _消息前缀()
        {
          string tableName = (Sa as SqlSelecter)?.Builder?.Name;
          if (tableName != null) return "装载[" + tableName + "]时发生错误：";
          var sau = Sa as SqlAdapterU;
          if (sau != null)
          {
            string s = sau.Sql;
            // The text after "UPDATE " is cut at its first space, so "UPDATE Orders SET x=1" gives
            // a prefix naming Orders.
            if (s.StartsWith("UPDATE ")) return "更新[" + StrEx.LeftIndex(s.Substring(7), new[] { ' ' }) + "]时发生错误：";
            return "更新数据时发生错误：";
          }
          return null;
        }
      }


      /// <summary>
      /// Bit flags combined with |= in Run and the constructors, so several UI changes can be
      /// recorded on one context.
      /// </summary>
      private enum UiState
      {
        默认 = 0,
        Layer = 1,
        CursorWait = 2,
        DebugMsg = 4,
        Error = 0x10,
      }
    }
    #endregion ================
  }
}
