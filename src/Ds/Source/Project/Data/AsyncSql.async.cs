/*
 * Runs SQL Server work for one page through a single SqlConnection, either queued on background
 * threads with callbacks or synchronously on the calling thread. Each queued request is a BaseData
 * subclass. Run opens the connection first when needed, then enqueues the request. The Worker
 * thread executes the head of ExecuteList and hands the result to On请求完成 or OnError through
 * Mts.Async. The Backgrounder thread watches each running request through its WorkerMutex and
 * updates the cursor and prompts. The synchronous Exe* methods go through Execute, which retries
 * once after reopening. XML results are scanned for embedded resource ids, which are fetched by id
 * and written out through the match objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

#pragma warning disable 0219

namespace BelsaVo
{
    /// <summary>
    /// Component owning one connection, its Status and the request queue. Build it against a
    /// PageMngBase, queue requests with the Run* and ExecuteTo* methods, and call Dispose to stop
    /// the threads and close the connection.
    /// </summary>
    [ToolboxItem(false)]
    public class AsyncSql: Component
    {
        /// <summary>
        /// Shared by every instance: the public constructor reads it at construction time and
        /// passes it as the UID of the connection string.
        /// </summary>
        [BelsaVoConfig]public static string ConnectionUserID;
        /// <summary>
        /// When this is null, the constructor uses a fixed prefix followed by the user ID as the
        /// PWD value.
        /// </summary>
        [BelsaVoConfig]public static string ConnectionPassword;

        /// <summary>
        /// Target of Prompt, Error, cursor and Layer changes. The request UI paths check it for
        /// null, but Prompt and Error call it directly, so those need it set.
        /// </summary>
        public PageMngBase Page;

        /// <summary>
        /// Created in Initialize. Every queued request is built against this instance, and it owns
        /// the Worker and Backgrounder threads.
        /// </summary>
        protected ExecuteWorkerQueue ExecuteManager;
        
        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are compiled only in builds that
        /// define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public void Debug(string msg)
        {
        }

        /// <summary>
        /// Used by OpenAsync, which runs on a thread started by Mts.RunWorker. The Error call is
        /// deferred through Mts.Async instead of reaching Page from that thread.
        /// </summary>
        public void ErrorAsync(string msg)
        {
            Mts.Async(() => Error(msg));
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

        /// <summary>
        /// Null when Page is null. It is folded into the worker and background thread names.
        /// </summary>
        public string Name
        {
            get { return Page?.Name; }
        }

        /// <summary>
        /// Dispose sets this back to null, and the StateChange handler returns early once it is
        /// null.
        /// </summary>
        public SqlConnection Cnn { get; set; }
        ////////////////////////////////////////////////////////////////////////
        ///
        public SqlState Status = SqlState.已关闭;

        /// <summary> 是正处于关闭状态</summary>
        public bool Is关闭 { get { return Status <= SqlState.完成; } }
        /// <summary>
        /// Only Dispose sets 已销毁. The StateChange handler will not overwrite it with 已关闭, so
        /// completions that check Is销毁 stay silent after disposal.
        /// </summary>
        public bool Is销毁 { get { return Status == SqlState.已销毁; } }

        /// <summary>
        /// Reports the database of the live connection. After Dispose clears Cnn, it falls back to
        /// the static InitialCatalog.
        /// </summary>
        public string PageInitialCatalog
        {
            get { return Cnn == null? InitialCatalog : Cnn.Database;  }
        }
        /// <summary>
        /// Sets Status to 已销毁 before anything else, so completions still queued through Mts.Async
        /// see Is销毁 and skip their callbacks. It then aborts both queue threads and closes the
        /// connection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Status = SqlState.已销毁;

                ExecuteManager.Dispose();

                if (Cnn != null)
                {
                    // Close raises StateChange while Cnn is still set. The handler sees Closed but
                    // keeps 已销毁 because of the Is销毁 check. Cnn is cleared last.
                    Action action = () =>
                                        {
                                            Cnn.Close();
                                            Cnn.Dispose();
                                            Cnn = null;
                                        }
                        ;
                    // When Mts.InvokeRequired is true, the close action goes through Mts.Wait;
                    // otherwise it runs inline.
                    if (Mts.InvokeRequired)
                        Mts.Wait(action);
                    else action();
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// The default data source "." names the local server. Like ApplicationName, it is read
        /// only when an instance is constructed.
        /// </summary>
        [BelsaVoConfig] public static string DataSource = ".";
        /// <summary>
        /// When null, the Application Name key is left out of the connection string.
        /// </summary>
        [BelsaVoConfig] public static string ApplicationName = null;
        /// <summary>
        /// Fallback catalog for constructors that receive null. When this is also null, no Initial
        /// Catalog key is written.
        /// </summary>
        public static string InitialCatalog = null;
        /// <summary>
        /// Reads the static configuration at this moment, so later changes to the statics affect
        /// only instances created afterwards.
        /// </summary>
        public AsyncSql(PageMngBase page, string initialCatalog = null)
            : this(page, ApplicationName, DataSource, initialCatalog, ConnectionUserID, ConnectionPassword)
        {

        }

        /// <summary>
        /// Assembles the connection string by prepending optional keys in reverse order. For
        /// example, data source ".", catalog "Db", application "App", user "u" and password "p"
        /// give "Data Source=.;Initial Catalog=Db;Application
        /// Name=App;Async=true;...;UID=u;PWD=p;".
        /// </summary>
        private AsyncSql(PageMngBase page, string applicationName, string dataSource, string initialCatalog,
                        string userID, string pwd)
        {
            Page = page;

            // A null argument falls back to the static InitialCatalog. An empty string is kept and
            // written as an empty catalog.
            if (initialCatalog == null)
                initialCatalog = InitialCatalog;

            // Asynchronous processing and MultipleActiveResultSets are enabled, and the connect
            // timeout is 15 seconds. The credential keys come last.
            string cnnString =
                "Async=true;MultipleActiveResultSets=true;Connect Timeout=15;Persist Security Info=True;UID=" + userID +
                (";PWD=" + (pwd ?? "PWD_PREFIX" + userID) + ";");

            if (applicationName != null)
                cnnString = "Application Name=" + applicationName + ";" + cnnString;
            if (initialCatalog != null)
                cnnString = "Initial Catalog=" + initialCatalog + ";" + cnnString;

            // Data Source is prepended after every other key, so it always ends up first.
            cnnString = "Data Source=" + dataSource + ";" + cnnString;

            Initialize(cnnString);
        }

        /////////////////////////////////////////////////////////////////////////
        void Initialize(string cnnString)
        {
            // Creates the connection without opening it. It is opened later by Open or by the
            // first Run when Status reports Is关闭.
            Cnn = new SqlConnection(cnnString);
            // Maps ConnectionState to Status. States other than Closed, Connecting and Open fall
            // to the default branch and leave Status unchanged.
            Cnn.StateChange += (a, b) =>
                                {
                                    if (Cnn == null) return;
                                    switch (Cnn.State)
                                    {
                                        case ConnectionState.Closed:
                                            // Once Status is 已销毁 it stays that way, even though
                                            // Dispose closes the connection afterwards.
                                            if (!Is销毁) Status = SqlState.已关闭;
                                            break;
                                        case ConnectionState.Connecting:
                                            Status = SqlState.正在连接;
                                            break;
                                        case ConnectionState.Open:
                                            Status = SqlState.就绪;
                                            break;
                                        default:
                                            Gbl.Break();
                                            break;
                                    }
                                };
            // Created after Cnn because requests read Asql.Cnn in their constructors. Creating the
            // queue starts its two threads immediately.
            ExecuteManager = new ExecuteWorkerQueue(this);
        }

        #region ExecuteWorkerManager
        /// <summary>
        /// FIFO of requests whose head is the request currently executing. A request leaves the
        /// queue only after it finishes, so a count of 1 right after an enqueue means the worker
        /// was idle.
        /// </summary>
        protected class ExecuteWorkerQueue
        {
            private readonly AsyncSql Asql;
            /// <summary>
            /// Assigned by Worker itself once it holds WorkerLocker, not from the RunWorker return
            /// value. RunCore spins until it is set, which proves the worker is inside its lock.
            /// </summary>
            public Thread WorkerThread;
            public Thread BackgroundThread;

            /// <summary>
            /// Starts both threads right away. The worker's thread field appears only when Worker
            /// runs, while the background thread is stored from RunWorker.
            /// </summary>
            public ExecuteWorkerQueue(AsyncSql asql)
            {
                Asql = asql;
                Mts.RunWorker(Worker);
                BackgroundThread = Mts.RunWorker(Backgrounder);
            }

            /// <summary>
            /// Enqueue and Dequeue happen under lock(ExecuteList). The head stays in place while it
            /// executes, so the worker and the BaseData constructors both treat Peek as the running
            /// request.
            /// </summary>
            public Queue<BaseData> ExecuteList = new Queue<BaseData>();
            /// <summary>
            /// Worker holds this monitor for its whole life except while inside Monitor.Wait. This
            /// is why RunCore's Monitor.Enter succeeds only when the worker is actually waiting.
            /// </summary>
            private object WorkerLocker = new object();
            #region PlaceholderText

            /// <summary>
            /// Guards the one-slot handoff of CurrentData from Worker to Backgrounder.
            /// </summary>
            private object BackgroundLocker = new object();


            /// <summary>
            /// Records which message was shown at request start. On请求开始时Async sets 已提示DEBUG信息.
            /// On请求完成 adds the "[OK]" prompt only for 已提示PROMPT信息 and writes a console line for 默认.
            /// </summary>
            public enum ExecuteData信息State
            {
                默认 = 0,
                已提示DEBUG信息,
                已提示PROMPT信息
            }

            /// <summary>
            /// Records which cursor On请求开始时Async set, so On请求完成_恢复界面状态 can call the matching End
            /// method. For 默认 it calls neither.
            /// </summary>
            public enum ExecuteData鼠标State
            {
                默认 = 0,
                已显示Starting光标,
                已显示Wait光标
            }


            /// <summary>
            /// One queued request. Construct it on the main thread, then call Run. The worker calls
            /// WorkerExecuteAsync, and the outcome reaches On请求完成 or OnError. IsCompleted lets only
            /// the first of those two have any effect.
            /// </summary>
            public abstract class BaseData
            {

                /// <summary>
                /// Only one of SaS and SaU is set, depending on which constructor ran. Requests
                /// built from SqlAdapterU have a null SaS, and the code reading SaS uses ?. or null
                /// checks for that reason.
                /// </summary>
                public SqlAdapterS SaS;
                public SqlAdapterU SaU;

                public ExecuteData鼠标State 鼠标Status = ExecuteData鼠标State.默认;
                public ExecuteData信息State 信息Status = ExecuteData信息State.默认;
                public ExecuteWorkerQueue Queue;
                /// <summary>
                /// Created by the worker already owned, right before execution, and released by the
                /// worker afterwards. Backgrounder waits on it to learn when execution has ended.
                /// </summary>
                public Mutex WorkerMutex;

                public AsyncSql Asql
                {
                    get { return Queue.Asql; }
                }

                public SqlConnection Cnn { get { return Asql.Cnn; } }
                /// <summary>
                /// Receives the boxed result from On请求完成. Each subclass casts it back: rows
                /// affected, reader, table, set, or true for OpenData.
                /// </summary>
                public Action<object> Callback { get; protected set; }
                public Action<string> CallbackIfFail { get; protected set; }
                /// <summary>
                /// A slow request taken off the head of the queue when this one was constructed.
                /// RunCore fails it with OnError once this request has been enqueued.
                /// </summary>
                public BaseData Last缓慢的请求;
                public abstract void WorkerExecuteAsync();

                /// <summary>
                /// Text used in the "[OK]" prompt. The base version reads SaS.Builder, so the
                /// subclasses built on SaU override it.
                /// </summary>
                public virtual string 请求信息
                {
                    get { return "正在装载" + (SaS.Builder?.Name ?? "数据") + "..."; }
                }

                public bool IsCompleted { get; set; }
                public bool Is缓慢 = false;

                /// <summary>
                /// Must run on the main thread, as the assertion requires. If the current head is
                /// marked Is缓慢, it is dequeued under the list lock and kept in Last缓慢的请求.
                /// </summary>
                public BaseData(ExecuteWorkerQueue queue, SqlAdapterS sa)
                {
                    Gbl.Assert(Mts.Is在主线程中运行);
                    Queue = queue;
                    SaS = sa;
                    if (queue.ExecuteList.Count > 0 && queue.ExecuteList.Peek().Is缓慢)
                        lock (queue.ExecuteList) { Last缓慢的请求 = queue.ExecuteList.Dequeue(); }
                }

                /// <summary>
                /// Same as the SqlAdapterS constructor, including the removal of a slow head
                /// request, but it stores the update adapter in SaU.
                /// </summary>
                public BaseData(ExecuteWorkerQueue queue, SqlAdapterU sa)
                {
                    Gbl.Assert(Mts.Is在主线程中运行);
                    Queue = queue;
                    SaU = sa;
                    if (queue.ExecuteList.Count > 0 && queue.ExecuteList.Peek().Is缓慢)
                        lock (queue.ExecuteList) { Last缓慢的请求 = queue.ExecuteList.Dequeue(); }
                }

                /// <summary>
                /// Drops the request without any callback once the component is disposed. When Is关闭
                /// holds, it prompts and opens the connection first, running RunCore as the success
                /// callback. With no fail callback, Open reports the failure itself.
                /// </summary>
                public void Run()
                {
                    if (Asql.Is销毁)
                        return;

                    if (Asql.Is关闭)
                    {
                        Asql.Prompt("数据连接异常断开，正在尝试重新连接...");
                        Asql.Open(() => RunCore(), null);

                    } else RunCore();
                }

                /// <summary>
                /// Enqueues the request and wakes the worker only when the queue went from empty to
                /// one item. When items are already queued, the worker reaches this one after
                /// finishing its predecessors, without a new signal.
                /// </summary>
                private void RunCore()
                {
                    // Spins until Worker has registered its thread, which guarantees the worker
                    // holds WorkerLocker and will reach Monitor.Wait.
                    while (Queue.WorkerThread == null) { }

                    lock (Queue.ExecuteList)
                    {
                        Queue.ExecuteList.Enqueue(this);
                        if (Queue.ExecuteList.Count == 1)
                        {
                            // Enter blocks until the worker is inside Wait, because that is the
                            // only point where the worker releases WorkerLocker. This ordering
                            // means the Pulse cannot arrive before the worker waits.
                            Monitor.Enter(Queue.WorkerLocker);
                            Monitor.Pulse(Queue.WorkerLocker);
                            Monitor.Exit(Queue.WorkerLocker);
                        }
                    }

                    // The displaced slow request fails only after its replacement is in the queue.
                    if (Last缓慢的请求 != null)
                        Last缓慢的请求.OnError("系统数据异常缓慢，请稍后再试或咨询管理员");
                }

                /// <summary>
                /// Posts the start-of-request UI changes through Mts.Async and returns at once.
                /// Without a Page it does nothing, which leaves 信息Status at 默认.
                /// </summary>
                public void On请求开始时Async()
                {
                    if (Asql.Page == null)
                        return;

                    Mts.Async(() =>
                                  {
                                      // If the request already finished before this posted action
                                      // ran, setting the cursor now would never be undone, so the
                                      // action stops here.
                                      if (IsCompleted)
                                      {
                                          Gbl.Break();
                                          return;
                                      }

                                      PageMngBase pm = Asql.Page;
                                      // 如果Page被dispose后,刷数据推迟过来，忽略
                                      if (pm.IsDisposed) return;

                                      // A null SaS (non-query requests) yields false through ??,
                                      // so those requests always take the wait-cursor branch with
                                      // Layer shown.
                                      if (SaS?.Is后台运行 ?? false)
                                      {
                                          pm.Cursor.SetStarting();
                                          鼠标Status = ExecuteData鼠标State.已显示Starting光标;
                                      }
                                      else
                                      {
                                          if (pm.Layer != null) pm.Layer.Visible = true;
                                          
                                          pm.Cursor.SetWait();
                                          鼠标Status = ExecuteData鼠标State.已显示Wait光标;
                                      }

                                      // A command timeout above 35 adds the heavy-load prompt. A
                                      // null SaS compares as false and adds nothing.
                                      if (SaS?.CmdTimeout > 35) pm.Prompt("正在处理大量数据...请耐心等待");

                                      信息Status = ExecuteData信息State.已提示DEBUG信息;
                                  });
                }

                /// <summary>
                /// Runs once per request, because the IsCompleted guard also blocks a later
                /// OnError. The UI is restored before the Is销毁 check, so the cursor and Layer are
                /// reset even after disposal. Only then are the status and Callback handled.
                /// </summary>
                public void On请求完成(object result)
                {
                    if (IsCompleted) return;
                    IsCompleted = true;
                    // Asserts that the result is neither null nor a boxed int -1, the value
                    // Execute returns for failed int calls.
                    Gbl.Assert(!(-1).Equals(result) && result!=null);

                    On请求完成_恢复界面状态();
                    if (Asql.Is销毁) return;

                    switch (信息Status)
                    {
                        case ExecuteData信息State.已提示DEBUG信息:
                            break;
                        case ExecuteData信息State.已提示PROMPT信息:
                            Asql.Prompt("[OK]" + 请求信息);
                            break;
                        default:
                            Console.WriteLine("信息Status为ExecuteData信息State.默认");
                            break;
                    }

                    // Returns Status to 就绪 unless the connection closed while the request ran.
                    if (!Asql.Is关闭) Asql.Status = SqlState.就绪;
                    Gbl.Call(Callback, result);
                }

                /// <summary>
                /// Shares the IsCompleted guard with On请求完成. Without a CallbackIfFail, the message
                /// goes to the page's Error before the status is reset.
                /// </summary>
                public void OnError(string err)
                {
                    if (IsCompleted) return;
                    IsCompleted = true;
                    Console.WriteLine("Asql.OnError: " + err);
                    
                    On请求完成_恢复界面状态();
                    if (Asql.Is销毁) return;
                    
                    if (CallbackIfFail == null)
                        Asql.Error(err);
                    if (!Asql.Is关闭) Asql.Status = SqlState.就绪;

                    Gbl.Break(err);
                    
                    CallbackIfFail.Call(err);
                }

                /// <summary>
                /// Hides the page Layer and ends whichever cursor On请求开始时Async recorded. It can run
                /// on requests that never started any UI, in which case it only hides Layer.
                /// </summary>
                internal void On请求完成_恢复界面状态()
                {
                    if (Asql.Page != null)
                    {
                        if (Asql.Page.Layer != null) Asql.Page.Layer.Visible = false;
                        if (鼠标Status == ExecuteData鼠标State.已显示Starting光标) Asql.Page.Cursor.EndStarting();
                        else if (鼠标Status == ExecuteData鼠标State.已显示Wait光标) Asql.Page.Cursor.EndWait();
                    }
                }
            }

            /// <summary>
            /// Update request whose result is the affected row count. The Callback treats any count
            /// above zero as success. Zero or a negative count goes down the failure path with the
            /// command text appended.
            /// </summary>
            public class NonQueryData : BaseData
            {
                public SqlCommand Cmd;

                public override string 请求信息 { get { return SqlState.正在提交数据 + "..."; } }

                public override void WorkerExecuteAsync()
                {
                    int rowsAffected = Cmd.ExecuteNonQuery();
                    Mts.Async<object>(On请求完成, rowsAffected);
                }

                /// <summary>
                /// The SqlCommand is created here on the constructing thread and bound to the
                /// current Cnn, before the request is queued.
                /// </summary>
                public NonQueryData(ExecuteWorkerQueue q, SqlAdapterU sa, Action callbackIfSuccess, Action<string> callbackIfFail): base(q, sa)
                {
                    Cmd = SaU.CreateCommand(Cnn);

                    Callback = obj =>
                                    {
                                        var rowsAffected = (int)obj;
                                        // For example, an UPDATE matching no rows returns 0 and
                                        // reaches callbackIfFail, or the page Error. Success needs
                                        // at least one affected row.
                                        if (rowsAffected > 0)
                                        {
                                            callbackIfSuccess.Call();
                                        } else
                                        {
                                            if (rowsAffected < 0)
                                                Gbl.Break("调用Select语句的情况");
                                            // 未能更新
                                            if (callbackIfFail == null)
                                            {
                                                q.Asql.Error("未能更新数据，请咨询系统管理员。\r\n" + Cmd.CommandText);
                                            }
                                            else
                                            {
                                                callbackIfFail("未能更新数据，请咨询系统管理员。\r\n" + Cmd.CommandText);
                                            }
                                        }
                                    };
                    CallbackIfFail = callbackIfFail;
                }
            }

            /// <summary>
            /// Variant of NonQueryData that calls the success callback for any row count, including
            /// zero.
            /// </summary>
            public class NonQueryData_Select : BaseData
            {
                public SqlCommand Cmd;

                public override string 请求信息 { get { return SqlState.正在提交数据 + "..."; } }

                public override void WorkerExecuteAsync()
                {
                    int rowsAffected = Cmd.ExecuteNonQuery();
                    // ExecuteNonQuery gives -1 for statements that affect no rows, such as SELECT.
                    // Mapping it to 0 keeps the result clear of the -1 assertion in On请求完成.
                    if (rowsAffected == -1) rowsAffected = 0;
                    Mts.Async<object>(On请求完成, rowsAffected);
                }

                public NonQueryData_Select(ExecuteWorkerQueue q, SqlAdapterU sa, Action callbackIfSuccess, Action<string> callbackIfFail): base(q, sa)
                {
                    Cmd = SaU.CreateCommand(Cnn);

                    this.Callback = obj => callbackIfSuccess();
                    CallbackIfFail = callbackIfFail;
                }
            }

            /// <summary>
            /// Hands the open SqlDataReader to the callback, which then owns it. RunScalar,
            /// RunString and RunXml close it themselves.
            /// </summary>
            public class ReaderData : BaseData
            {
                public SqlCommand Cmd { get; set; }

                public override void WorkerExecuteAsync()
                {
                    SqlDataReader data = Cmd.ExecuteReader();
                    Mts.Async(On请求完成, data);
                }


                public ReaderData(ExecuteWorkerQueue q, SqlAdapterS sa, Action<SqlDataReader> callback, Action<string> callbackIfFail): base(q, sa)
                {
                    Cmd = SaS.CreateCommand(Cnn);
                    Callback = obj => Gbl.Call(callback, (SqlDataReader)obj);
                    CallbackIfFail = callbackIfFail;
                }
            }

            //////////////////////////////////////////////////////////////
            //
            //          TABLE DATA
            // 
            //////////////////////////////////////////////////////////////
            public class TableData : BaseData
            {
                /// <summary>
                /// Builds the adapter on the worker thread at execution time. It reads the schema
                /// first and adds key information through AddWithKey, so the filled table carries
                /// primary keys.
                /// </summary>
                public override void WorkerExecuteAsync()
                {
                    DataTable dt = new DataTable();
                    SqlDataAdapter da = new SqlDataAdapter(SaS.Sql, Asql.Cnn);

                    da.FillSchema(dt, SchemaType.Mapped);
                    da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    // Fill is serialized with any other code that locks the same connection
                    // object. In this class that is TableData and SetData.
                    lock (Asql.Cnn)
                    {
                        da.Fill(dt);
                    }

                    Mts.Async(On请求完成, dt);
                }


                /// <summary>
                /// Unlike the reader and non-query requests, no command is created at construction.
                /// The SQL text in SaS is read only when the request executes.
                /// </summary>
                public TableData(ExecuteWorkerQueue q, SqlAdapterS sa, Action<DataTable> callback, Action<string> callbackIfFail): base(q, sa)
                {
                    Callback = obj => Gbl.Call(callback, (DataTable)obj);
                    CallbackIfFail = callbackIfFail;
                }
            }

            //////////////////////////////////////////////////////////////
            //
            //          SET DATA
            // 
            //////////////////////////////////////////////////////////////
            public class SetData : BaseData
            {
                /// <summary>
                /// Same steps as TableData, but it fills a DataSet, so each result set of the batch
                /// becomes its own table.
                /// </summary>
                public override void WorkerExecuteAsync()
                {
                    DataSet ds = new DataSet();
                    SqlDataAdapter da = new SqlDataAdapter(SaS.Sql, Asql.Cnn);

                    da.FillSchema(ds, SchemaType.Mapped);
                    da.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                    lock (Asql.Cnn)
                    {
                        da.Fill(ds);
                    }

                    Mts.Async(On请求完成, ds);
                }

                public SetData(ExecuteWorkerQueue q, SqlAdapterS sa, Action<DataSet> callback, Action<string> callbackIfFail): base(q, sa)
                {
                    Callback = obj => Gbl.Call(callback, (DataSet)obj);
                    CallbackIfFail = callbackIfFail;
                }
            }


            //////////////////////////////////////////////////////////////
            //
            //          OPEN DATA
            // 
            //////////////////////////////////////////////////////////////
            public class OpenData : BaseData
            {

                /// <summary>
                /// Request whose work is opening the connection. Its base constructor gets an empty
                /// SqlAdapterS, so SaS is never null for it.
                /// </summary>
                public override string 请求信息 { get { return SqlState.正在连接 + "..."; } }

                public override void WorkerExecuteAsync()
                {
                    // Completes with a boxed true. The Callback ignores the value.
                    Queue.Asql.Cnn.Open();
                    
                    Mts.Async<object>(On请求完成, true);
                }

                /// <summary>
                /// Open(Action, Action&lt;string&gt;) builds one with null callbacks purely for the
                /// cursor marker and handles completion itself.
                /// </summary>
                public OpenData(ExecuteWorkerQueue q, Action callback, Action<string> callbackIfFail): base(q, new SqlAdapterS())
                {
                    Callback = obj => Gbl.Call(callback);
                    CallbackIfFail = callbackIfFail;
                }
            }
            #endregion




            /// <summary>
            /// Body of the worker thread. After each wake-up it drains the queue head by head:
            /// create the owned mutex, hand the request to Backgrounder, execute, release, dequeue.
            /// When the queue is empty it returns to the outer Wait.
            /// </summary>
            void Worker()
            {
                lock (WorkerLocker)
                {
                    // Publishing the thread here, while WorkerLocker is held, is what releases the
                    // spin in RunCore.
                    WorkerThread = Thread.CurrentThread;

                    Thread.CurrentThread.Name = "工作线程：Asql-Worker" + Asql.Name + "：" +
                                                DateTime.Now.ToString();

                    while(true)
                    {
                        // A Pulse with no waiter is harmless. Wait then releases WorkerLocker,
                        // which lets RunCore's Monitor.Enter through.
                        Monitor.Pulse(WorkerLocker); //开始前先通知，第一次时千万不能少。
                        Monitor.Wait(WorkerLocker); //等到有内容再开始运行..触发条件下面Enqueue的地方
                        while(true)
                        {
                            //Thread.MemoryBarrier not necessary, as Monitor.Wait() has implicit barrier.
                            BaseData bd = ExecuteList.Peek();
                            // A Mutex must be released by the thread that owns it. That is why
                            // every ReleaseMutex for the current request happens in this loop and
                            // not in the completion callbacks.
                            bd.WorkerMutex = new Mutex(true);

                            // Entering BackgroundLocker succeeds only while Backgrounder is inside
                            // Wait, which means it has finished with the previous request. The
                            // next request never starts while the previous one is still being
                            // watched.
                            Monitor.Enter(BackgroundLocker);
                            CurrentData = bd;
                            Monitor.Pulse(BackgroundLocker);
                            Monitor.Exit(BackgroundLocker);

                            bool ok = false;
                            try
                            {
                                // Runs the request synchronously on this thread. Only the
                                // completion is posted through Mts.Async.
                                bd.WorkerExecuteAsync();
                                ok = true;
                            }
                            catch (SqlException ex)
                            {
                                // If StateChange moved Status to 已关闭 during the failed call, every
                                // queued request fails with one message. The request count is
                                // appended when more than one is queued, for example "(3)" for
                                // three. The loop then goes back to waiting.
                                if (Asql.Status == SqlState.已关闭) //说明中途改变连接状态
                                {
                                    var err = "数据连接意外关闭，你的部分操作已被取消。" + (ExecuteList.Count == 1? null : ("(" + ExecuteList.Count + ")"));
                                    lock (ExecuteList)
                                    {
                                        while (ExecuteList.Count > 0)
                                        {
                                            bd = ExecuteList.Dequeue();
                                            // Only the head request has been given a mutex, so the
                                            // requests queued behind it have a null WorkerMutex
                                            // here.
                                            if (bd.WorkerMutex != null)
                                                bd.WorkerMutex.ReleaseMutex();

                                            // bd is reassigned on each pass of this loop. Copying
                                            // it gives each posted lambda its own request instead
                                            // of the last one dequeued.
                                            var failedData = bd;
                                            Mts.Async(() => { failedData.OnError(err); });
                                        }
                                    }

                                    break;
                                }
                                {
                                    // A timeout gets the timeout message. Any other SQL error gets
                                    // the text from Gbl.GetExceptionMsg. Only this request fails,
                                    // and the loop goes on with the next one.
                                    var errorMsg = SqlEx.IsTimeout(ex) ? "获取数据时已超时！建议稍后重试。" : Gbl.GetExceptionMsg(ex);
                                    Mts.Async(() => bd.OnError(errorMsg));
                                }

                                // Release comes before Dequeue, so Backgrounder stops waiting
                                // before the head changes.
                                bd.WorkerMutex.ReleaseMutex();

                                lock (ExecuteList)
                                {
                                    ExecuteList.Dequeue();
                                    if (ExecuteList.Count == 0)
                                        break; //外层的while(true)，回去等待... Monitor.Wait()
                                }
                            }

                            // Success path with the same release-then-dequeue order. Breaking out
                            // on an empty queue returns to the outer Wait.
                            if (ok)
                            {
                                bd.WorkerMutex.ReleaseMutex();
                                lock (ExecuteList)
                                {
                                    ExecuteList.Dequeue();
                                    if (ExecuteList.Count == 0)
                                        break; //外层的while(true)，回去等待... Monitor.Wait()
                                }
                            }
                        }
                    }
                } // END Monitor
            }

            /// <summary>
            /// One-slot handoff written by Worker under BackgroundLocker and cleared by
            /// Backgrounder after it reads it.
            /// </summary>
            BaseData CurrentData = null;

            /// <summary>
            /// Body of the background thread. It holds BackgroundLocker except while waiting, takes
            /// the handed-off request, and watches it synchronously. Because it stays outside Wait
            /// until the request's mutex is signaled, it also holds back the worker's next handoff.
            /// </summary>
            void Backgrounder()
            {
                lock (BackgroundLocker)
                {
                    Thread.CurrentThread.Name = "工作线程：Asql-Background" + Asql.Name + "：" +
                                                DateTime.Now.ToString();

                    while(true)
                    {
                        Monitor.Pulse(BackgroundLocker);//开始前先通知，第一次时千万不能少。
                        Monitor.Wait(BackgroundLocker);//等到信号，
                        // A wake-up without a handed-off request ends the loop with the exception
                        // from Gbl.Exception.
                        if (CurrentData == null) throw Gbl.Exception("CurrentData为空");
                        var c = CurrentData;
                        CurrentData = null;

                        Backgrounder_WaitAndDisplayMsg(c);
                    }
                } // END Monitor
            }

            /// <summary>
            /// Starts the request UI, then waits on the request's mutex in 12-second slices. It
            /// returns when the wait succeeds, throws, or finds Status at 已关闭. Once the waited time
            /// reaches a third of the command timeout, each further slice posts a slow-network
            /// prompt.
            /// </summary>
            void Backgrounder_WaitAndDisplayMsg(BaseData bd)
            {
                if (bd == null) throw Gbl.Exception("CurrentData为空");

                bd.On请求开始时Async();
                
                
                int seconds = 0;
                while(true)
                {
                    // Length of one wait slice in milliseconds. Each timed-out slice adds 12 to
                    // seconds.
                    const int waitBarTimeout = 12000;
                    try
                    {
                        // Waiting on a mutex whose owner ended without releasing it throws, and
                        // that case lands in the catch below.
                        if (bd.WorkerMutex.WaitOne(waitBarTimeout))
                            return; //正确的退出
                    }
                    catch (System.Exception)
                    {
                        return; //在等待时，由于内部异常退出。
                    }

                    if (Asql.Status == SqlState.已关闭)
                        return;

                    seconds += waitBarTimeout / 1000;

                    //等待时间超过命令超时的1/3时提示
                    if (bd.SaS == null || seconds < bd.SaS.CmdTimeout / 3) continue;

                    // The prompt goes through Mts.Async, while the console line is written on this
                    // thread.
                    Mts.Async(() => Asql.Prompt("网络缓慢，等待数据服务回应......"));
                    Console.WriteLine("请求数据超时(" + seconds + "s)，继续等待数据服务回应。");
                }// end loop

            }

            /// <summary>
            /// Aborts both threads and clears their fields, so a second call does nothing.
            /// </summary>
            public void Dispose()
            {
                if (WorkerThread != null)
                {
                    WorkerThread.Abort();
                    WorkerThread = null;
                }
                if (BackgroundThread != null)
                {
                    BackgroundThread.Abort();
                    BackgroundThread = null;
                }
            }
        }
        #endregion


        /// <summary>
        /// 当出现问题时，调用ErrorMessage()。
        /// </summary>
        /// <returns></returns>
        public bool Open() 
        {
            // Synchronous open on the calling thread, allowed only from 已关闭. Any exception goes to
            // Error, and the result is false.
            Gbl.Assert(Status == SqlState.已关闭);
            try
            {
                Cnn.Open();
                return true; 
            }
            catch (SqlException ex)
            {
                Error(ex);
                return false;
            }
            catch (Exception ex)
            {
                Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Asynchronous open, started from the main thread. OpenAsync runs on a thread from
        /// Mts.RunWorker, and the outcome is posted back through Mts.Async. The result goes to
        /// callbackIfSuccess, callbackIfFail or the page Error, and is ignored once Is销毁 holds.
        /// </summary>
        public void Open(Action callbackIfSuccess, Action<string> callbackIfFail = null)
        {
            Gbl.Assert(Mts.Is在主线程中运行);

            // Any Status other than 已关闭, including 正在连接, fails through callbackIfFail instead of
            // opening a second time.
            if (Status != SqlState.已关闭)
            {
                Gbl.Break();
                // 打开实际上存在问题，不可以直接报错，应回调。
                callbackIfFail.Call("Open Error!");
                return;
            }

            // This OpenData is never queued. It only carries the cursor state and the IsCompleted
            // flag for the lambdas below.
            var od = new ExecuteWorkerQueue.OpenData(ExecuteManager, null, null);
            Mts.RunWorker(() =>
                              {
                                  od.On请求开始时Async();//本处用于显示标记。
                                  var rt = OpenAsync();
                                  Mts.Async(() =>
                                                {
                                                    // The IsCompleted guard gives this posted completion
                                                    // the same run-once rule as queued requests.
                                                    if (od.IsCompleted) return;
                                                    od.IsCompleted = true;
                                                    od.On请求完成_恢复界面状态();

                                                    if (Is销毁) return; //如果界面已经销毁，则忽略事后调用。

                                                    if (rt)
                                                    {
                                                        Gbl.Call(callbackIfSuccess);
                                                    }
                                                    else
                                                    {
                                                        // On failure, OpenAsync has already posted its
                                                        // detailed message through ErrorAsync, so without a
                                                        // fail callback the page can show both messages.
                                                        if (callbackIfFail == null)
                                                        {
                                                            Error("无法连接到数据服务器，请检查你的网络设置。");
                                                        }
                                                        else
                                                        {
                                                            callbackIfFail("无法连接到数据服务器，请检查你的网络设置。");
                                                        }
                                                    }
                                                });
                              });
        }

        /// <summary>
        /// Same steps as Open(), but run off the calling thread, so errors go through ErrorAsync as
        /// message text.
        /// </summary>
        private bool OpenAsync()
        {
            Gbl.Assert(Status == SqlState.已关闭);
            try
            {
                Cnn.Open();
                return true;
            }
            catch (SqlException ex)
            {
                ErrorAsync(Gbl.GetExceptionMsg(ex));
                return false;
            }
            catch (Exception ex)
            {
                ErrorAsync(Gbl.GetExceptionMsg(ex));
                return false;
            }
        }

        #region Run(SqlAdapterX)
        /// <summary>
        /// Converts one database value to T. Null and DBNull give default(T). int, decimal, float
        /// and double are parsed from the value's string form, so a long 42 becomes int 42. Other
        /// types must already be a T or default(T) is returned, so an int for T bool gives false.
        /// </summary>
        private T GetVal<T>(object obj)
        {
            if (obj == null || obj == DBNull.Value)
                return default(T);

            Type t = typeof (T);
            if (t.IsValueType)
            {
                string s = obj.ToString();
                if (t == typeof(int)) return (T)(object)Parser.ToInt(s, 0);
                if (t == typeof(decimal)) return (T)(object)Parser.ToDecimal(s, 0m);
                if (t == typeof(float)) return (T)(object)Parser.ToFloat(s, 0f);//如果是,(float)(T)(object)Parser.ToFloat(s, 0f),会造成一个转换异常
                if (t == typeof(double)) return (T)(object)Parser.ToDouble(s);
            }
            if (!(obj is T))
                return default(T);
            return (T)obj; //转换成功或失败，均直接返回
        }
        /// <summary>
        /// Queued update that succeeds only when at least one row is affected. The wrapped fail
        /// callback sends the message to the page Error when callbackIfFail is null.
        /// </summary>
        [DebuggerNonUserCode]
        public void RunNonQuery(SqlAdapterU sa, Action callbackIfSuccess, Action<string> callbackIfFail = null)
        {
            Action<string> cbIfFail = (msg =>
                                           {
                                               if (callbackIfFail == null) Error(msg);
                                               else callbackIfFail(msg);
                                           });
            // The variable holds the request object itself. Run puts it in the queue or opens the
            // connection first.
            var mutex = new ExecuteWorkerQueue.NonQueryData(ExecuteManager, sa, callbackIfSuccess, cbIfFail);
            mutex.Run();
        }
        /// <summary>
        /// Queued update whose success callback runs for any row count, including zero.
        /// </summary>
        [DebuggerNonUserCode]
        public void RunNonQuery允许0个记录(SqlAdapterU sa, Action callbackIfSuccess, Action<string> callbackIfFail = null)
        {
            Action<string> cbIfFail = (msg =>
                                           {
                                               if (callbackIfFail == null) Error(msg);
                                               else callbackIfFail(msg);
                                           });
            var mutex = new ExecuteWorkerQueue.NonQueryData_Select(ExecuteManager, sa, callbackIfSuccess, cbIfFail);
            mutex.Run();
        }

        /// <summary>
        /// Reads column 0 of the first row only, closes the reader, then converts with GetVal. No
        /// rows gives default(T).
        /// </summary>
        [DebuggerNonUserCode]
        public void RunScalar<T>(SqlAdapterS sa, Action<T> callback, Action<string> callbackIfFail = null)
        {
            RunReader(sa, dr =>
                              {
                                  object obj = null;
                                  if (dr.Read()) obj = dr[0];
                                  dr.Close();
                                  dr.Dispose();
                                  callback.Call(GetVal<T>(obj));
                              }, callbackIfFail);
        }
        /// <summary>
        /// Gives null for no row or DBNull, and otherwise the value's ToString.
        /// </summary>
        [DebuggerNonUserCode]
        public void RunString(SqlAdapterS sa, Action<string> callback, Action<string> callbackIfFail = null)
        {
            RunReader(sa, dr =>
                              {
                                  object obj = null;
                                  if (dr.Read()) obj = dr[0];
                                  dr.Close();
                                  dr.Dispose();
                                  Gbl.Call(callback, obj == null || obj == DBNull.Value ? null : obj.ToString());
                              }, callbackIfFail);
        }

        /// <summary>
        /// For a type whose name ends in "List", the XML is wrapped in an element of that name,
        /// even when it is null. A FooList with "&lt;a/&gt;&lt;b/&gt;" becomes
        /// "&lt;FooList&gt;&lt;a/&gt;&lt;b/&gt;&lt;/FooList&gt;". Other types get null for empty
        /// XML.
        /// </summary>
        [DebuggerNonUserCode]
        public void RunElm<ELM>(SqlAdapterS sa, Action<ELM> callback, Action<string> callbackIfFail = null)
            where ELM : PkElm, new()
        {
            RunXml(sa, xml =>
                           {
                               var typeName = typeof (ELM).Name;
                               if (typeName.EndsWith("List"))
                               {
                                   xml = "<" + typeName + ">" + xml + "</" + typeName + ">";
                               }else
                                   if(xml == null)
                                   {
                                       callback.Call(null);
                                       return;
                                   }

                               callback.Call(RootElm<ELM>.LoadXml(xml));
                           }, callbackIfFail);
        }
        /// <summary>
        /// Null XML from RunXml is passed on unchanged to FromXmlList.
        /// </summary>
        [DebuggerNonUserCode]
        public void RunElmList<ELM>(SqlAdapterS sa, Action<ElmList<ELM>> cb, Action<string> cbIfFail = null) 
            where ELM : PkElm, new()
        {
            RunXml(sa, xml =>
                           {
                               cb.Call(RootElm<ELM>.FromXmlList(xml));
                           }, cbIfFail);
            
        }
        /// <summary>
        /// Null XML gives a null PkElm. Otherwise it asserts that the text up to the space found by
        /// LeftIndex does not end with "List", then loads it.
        /// </summary>
        [DebuggerNonUserCode]
        public void RunPk(SqlAdapterS sa, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            RunXml(sa, xml =>
            {
                if(xml==null)
                {
                    callback.Call(null);
                }else
                {
                    Gbl.Assert(!xml.LeftIndex(' ').EndsWith("List"), "列表内容应调用RunPkList！");
                    callback.Call(PkElm.LoadXml(xml));
                }
            }, callbackIfFail);
        }


        /// <summary>
        /// Passes the XML, which may be null, straight to PkList.LoadXml.
        /// </summary>
        [DebuggerNonUserCode]
        public void RunPkList(SqlAdapterS sa, Action<PkList> callback, Action<string> callbackIfFail = null)
        {
            RunXml(sa, xml =>
            {
                callback.Call(PkList.LoadXml(xml));
            }, callbackIfFail);
        }

        /// <summary>
        /// Synchronous update on the calling thread. Zero affected rows also reports through Error
        /// and returns 0. Execute failures return -1.
        /// </summary>
        public int ExeNonQuery(SqlAdapterU sa)
        {
            SqlCommand cmd = sa.CreateCommand(Cnn);
            int rowsAffected = Execute(cmd, cmd.ExecuteNonQuery);
            if (rowsAffected == 0)
                Error("未能更新数据，请咨询系统管理员。");
            return rowsAffected;
        }

        /// <summary>
        /// Synchronous update that returns the row count or -1 without treating 0 as an error.
        /// </summary>
        public int ExeNonQuery允许0个记录(SqlAdapterU sa)
        {
            SqlCommand cmd = sa.CreateCommand(Cnn);
            return Execute(cmd, cmd.ExecuteNonQuery);
        }

        /// <summary>
        /// Synchronous scalar. A failed execution returns a null reader, which gives default(T).
        /// </summary>
        [DebuggerNonUserCode]
        public T ExeScalar<T>(SqlAdapterS sa)
        {
            SqlDataReader dr = ExecuteReader(sa.CreateCommand(Cnn));
            if (dr == null) return default(T);
            object obj = null;
            if (dr.Read()) obj = dr[0];
            dr.Close();
            dr.Dispose();
            return GetVal<T>(obj);
        }

        /// <summary>
        /// Synchronous string read. It gives null for a failed execution, no row, or DBNull.
        /// </summary>
        [DebuggerNonUserCode]
        public string ExeString(SqlAdapterS sa)
        {
            SqlDataReader dr = ExecuteReader(sa.CreateCommand(Cnn));
            if (dr == null) return null;
            object obj = null;
            if (dr.Read()) obj = dr[0];
            dr.Close();
            dr.Dispose();

            return obj == null || obj == DBNull.Value ? null : obj.ToString();
        }

        /// <summary>
        /// Synchronous form of RunElm. ExecuteToXmlString also downloads embedded resources and
        /// returns null when that fails.
        /// </summary>
        [DebuggerNonUserCode]
        public ELM ExeElm<ELM>(SqlAdapterS sa) where ELM : PkElm, new()
        {
            string xml = ExecuteToXmlString(sa.CreateCommand(Cnn));

            var typeName = typeof (ELM).Name;
            if (typeName.EndsWith("List"))
            {
                xml = "<" + typeName + ">" + xml + "</" + typeName + ">";
            }
            else
                if (xml == null)
                {
                    return null;
                }
            return RootElm<ELM>.LoadXml(xml);
        }

        [DebuggerNonUserCode]
        public ElmList<ELM> ExeElmList<ELM>(SqlAdapterS sa)
            where ELM : PkElm, new()
        {
            var xml = ExecuteToXmlString(sa.CreateCommand(Cnn));
            return RootElm<ELM>.FromXmlList(xml);
        }

        /// <summary>
        /// PkElm's name does not end in "List", so no wrapping happens and empty XML gives null.
        /// </summary>
        [DebuggerNonUserCode]
        public PkElm ExePk(SqlAdapterS sa)
        {
            return ExeElm<PkElm>(sa);
        }

        /// <summary>
        /// Synchronous form of RunPkList. Null XML from ExecuteToXmlString is passed on to
        /// PkList.LoadXml.
        /// </summary>
        [DebuggerNonUserCode]
        public PkList ExePkList(SqlAdapterS sa)
        {
            var xml = ExecuteToXmlString(sa.CreateCommand(Cnn));
            return PkList.LoadXml(xml);
        }

        /// <summary>
        /// Queued reader request that the other Run* read methods build on. The callback receives
        /// the reader still open.
        /// </summary>
        public void RunReader(SqlAdapterS sa, Action<SqlDataReader> callbackIfSuccess, Action<string> callbackIfFail = null)
        {
            var mutex = new ExecuteWorkerQueue.ReaderData(ExecuteManager, sa, callbackIfSuccess, callbackIfFail);
            mutex.Run();
        }

        /// <summary>
        /// Joins column 0 of every row across all result sets, so XML split over several rows is
        /// rebuilt in order. Empty output calls back with null. Otherwise the text goes through
        /// SuData.LoadXml不存在的内嵌资源列表, whose continuation delivers it.
        /// </summary>
        [DebuggerNonUserCode]
        void RunXml(SqlAdapterS sa, Action<string> callback, Action<string> callbackIfFail = null)
        {
            RunReader(sa, dr =>
                              {
                                  string strRt = null;
                                  try
                                  {
                                      while (true)
                                      {
                                          while (dr.Read())
                                          {
                                              object obj = dr[0];
                                              if (obj == DBNull.Value)
                                              {
                                                  // A DBNull ends reading of the current result set,
                                                  // but the outer loop still moves on to the next one.
                                                  break; //Empty xml
                                              }
                                              else
                                              {
                                                  strRt += obj.ToString();
                                              }
                                          }
                                          if (!dr.NextResult())
                                              break;
                                      }
                                      dr.Close();
                                  }
                                  catch (Exception ex)
                                  {
                                      // Read errors close the reader and go to callbackIfFail, or
                                      // the page Error. The success callback is then skipped.
                                      if (dr != null) dr.Close();
                                      var errorMsg = Gbl.GetExceptionMsg(ex);

                                      if (callbackIfFail == null)
                                      {
                                          Error(errorMsg);
                                          Gbl.Break(errorMsg);
                                      }
                                      else
                                      {
                                          callbackIfFail(errorMsg);
                                      }
                                      return;
                                  }

                                  if (string.IsNullOrEmpty(strRt))
                                  {
                                      callback?.Invoke(null);
                                  }
                                  else
                                  {
                                      // Text that does not start with "<" is reported, but
                                      // processing still continues with it.
                                      if (!strRt.StartsWith("<"))
                                      {
                                          Error("运行的Sql语句缺少Raw子句！");
                                          Gbl.Break("运行的Sql语句缺少Raw子句：" + sa.Sql);
                                      }

                                      SuData.LoadXml不存在的内嵌资源列表(Page, strRt, () =>
                                                                                        {
                                                                                            callback?.Invoke(strRt);
                                                                                        }, callbackIfFail);
                                  }
                              }, callbackIfFail);

        }

        #endregion

        #region Execute

        /// <summary>
        /// Runs a synchronous ADO.NET call. A SqlException with severity Class 20 or higher, or any
        /// InvalidOperationException, triggers one reopen and retry. Failures go to Error and
        /// return -1 for int or default(T) otherwise. Other exceptions are rethrown.
        /// </summary>
        private T Execute<T>(SqlCommand cmd, Func<T> callback)
        {
            try
            {
                return callback();
            }
            catch (SqlException ex)
            {
                string str = Gbl.GetExceptionMsg(ex) + ("\r\nSql语句:" + cmd.CommandText);
                Console.WriteLine("Asql.Execute发生错误：" + str);

                // Severity 20 and above is the SQL Server range that ends the connection, so only
                // those errors retry. A severity 16 error such as a constraint violation reports
                // at once.
                if (ex.Class >= 20)
                {
                    try
                    {
                        // If the connection is still open, Open throws. That second error is
                        // folded into the reported message.
                        cmd.Connection.Open();
                        return callback();
                    }
                    catch (Exception ex2)
                    {
                        str = "SqlServer 因为以下原因发生错误(Number=" + ex.Number + ")：" + str + "\r\n\r\n" + "在重新打开连接时：再次发生如下错误：" + Gbl.GetExceptionMsg(ex2);
                    }
                }
                Error(str);
                return typeof (T) == typeof (int) ? (T) (object) (-1) : default(T);
            }
            catch (InvalidOperationException ex)
            {
                string str = Gbl.GetExceptionMsg(ex) + ("\r\nSql语句:" + cmd.CommandText);
                Console.WriteLine("Asql.Execute发生错误：" + str);
                try
                {
                    cmd.Connection.Open();
                    return callback();
                }
                catch (Exception ex2)
                {
                    str = "SqlServer 因为以下原因发生错误：" + str + "\r\n\r\n" + "在重新打开连接时：再次发生如下错误：" + Gbl.GetExceptionMsg(ex2);
                }
                Error(str);

                return typeof (T) == typeof (int) ? (T) (object) (-1) : default(T);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Calls a stored procedure synchronously. The SqlDbType of each parameter comes from
        /// TypeEx.GetSqlDbType given the parameter name. Output values come back into outputParam
        /// as strings, or null for DBNull. The return value is the row count, or -1 on failure.
        /// </summary>
        public int ExecuteProcedure(string procedureName, NameCollection<string> inputParam,
                                    NameCollection<string> outputParam)
        {
            SqlCommand c = new SqlCommand(procedureName, Cnn);
            c.CommandType = CommandType.StoredProcedure;

            if (inputParam != null)
            {
                foreach (string key in inputParam.AllKeys)
                    c.Parameters.Add(key, TypeEx.GetSqlDbType(key)).Value = inputParam[key];
            }
            if (outputParam != null)
            {
                foreach (string key in outputParam.AllKeys)
                    c.Parameters.Add(key, TypeEx.GetSqlDbType(key)).Direction = ParameterDirection.Output;
            }

            // Output parameters are read after execution even when Execute failed.
            int ret = Execute(c, c.ExecuteNonQuery);
            if (outputParam != null)
            {
                foreach (string key in outputParam.AllKeys)
                    outputParam[key] = c.Parameters[key].Value == null || c.Parameters[key].Value == DBNull.Value
                                           ? null
                                           : c.Parameters[key].Value.ToString();
            }
            return ret;
        }

        /// <summary>
        /// Synchronous reader that returns null when execution failed. The caller must close it.
        /// </summary>
        public SqlDataReader ExecuteReader(string sql)
        {
            SqlCommand c = new SqlCommand(sql, Cnn);
            return Execute(c, c.ExecuteReader);
        }

        private SqlDataReader ExecuteReader(SqlCommand cmd)
        {
            return Execute(cmd, cmd.ExecuteReader);
        }

        /// <summary>
        /// No row gives DBNull.Value, while a failed execution gives null. The resource downloads
        /// test for both.
        /// </summary>
        [DebuggerNonUserCode]
        private object ExecuteScaler(string sql)
        {
            SqlDataReader dr = ExecuteReader(sql);
            if (dr == null) return null;

            object obj = DBNull.Value;
            if (dr.Read()) obj = dr[0];
            dr.Close();
            dr.Dispose();
            return obj;
        }

        /// <summary>
        /// Reads only the first result set, unlike RunXml, and stops at the first DBNull. It
        /// downloads embedded resources synchronously. Empty output or a failed download gives
        /// null.
        /// </summary>
        private string ExecuteToXmlString(SqlCommand cmd)
        {
            SqlDataReader dr = ExecuteReader(cmd);
            if (dr == null)
            {
                Gbl.Break();
                return null;
            }
            var sb = new StringBuilder();
            while(dr.Read())
            {
                object obj = dr[0];
                if (obj == DBNull.Value)
                {
                    break;
                }

                sb.Append(obj.ToString());
            }
            dr.Close();
            string strRt = sb.ToString();
            
            //没有找到数据，返回空串。
            if (!string.IsNullOrEmpty(strRt))
            {
                // A result not starting with "<" is reported but still passed to the resource
                // download.
                if (!strRt.StartsWith("<"))
                {
                    Gbl.Error("运行的Sql语句缺少XmlRaw子句");
                    Gbl.Break("运行的Sql语句缺少XmlRaw子句：" + cmd.CommandText);
                }
                if (!同步下载嵌入的资源_Xml(strRt))
                {
                    Gbl.Error("获取数据包嵌入资源失败！");
                    return null;
                }
            }

            // An empty result becomes null, so callers see a single "no data" value.
            return strRt == "" ? null : strRt;
        }

        /// <summary>
        /// Downloads each resource reference found by Regex.MatchXml资源, skipping matches that
        /// already exist or are video. Text resources are scanned recursively when they are SGF or
        /// XML, and then written. The first missing resource stops the scan and returns false.
        /// </summary>
        private bool 同步下载嵌入的资源_Xml(string rt)
        {
            var matchs = Regex.MatchXml资源(rt);

            foreach (var matchsEx in matchs)
            {
                //检现是否存在，如果存在，可能已经保存成文件格式。而不能按照Base64格式识别。
                //因此提前检现，以免出错。该函数可能很慢，不过此处的规模大概会很小。
                if (matchsEx.IsExist)
                {
                    continue;
                }

                if (matchsEx.Is视频)
                {
                    //视频资源需要单独实现，因为可能比较大。
                    continue;
                }

                if (matchsEx.Is文本)
                {
                    // Doubling each single quote keeps the id inside the quoted SQL literal.
                    var id = ((string)matchsEx).Replace("'", "''");
                    // Gbl.Is内部测试版 picks one of two table locations. Text resources read the 文本
                    // column.
                    string sqlR = Gbl.Is内部测试版 ? "SELECT 文本 FROM GS03.HtRes.dbo.Data WHERE Id='" + id + "'" : "SELECT 文本 FROM HtRes.dbo.Data WHERE Id='" + id + "'";
                    var data = ExecuteScaler(sqlR);
                    // DBNull means no matching row, and null means execution failed. Both abort
                    // the whole download.
                    if (data == DBNull.Value || data == null)
                    {
                        Gbl.Break($"未能下载资源：{matchsEx}");
                        return false;
                    }

                    var val = data.ToString();
                    if (matchsEx.IsSgf)
                    {
                        // Nested resources are fetched before this one is written, so a failure
                        // deeper down leaves this match unwritten.
                        if (!同步下载嵌入的资源_Sgf(val)) return false;
                    }else if(Str.IsXml文本(val))
                    {
                        if (!同步下载嵌入的资源_Xml(val)) return false;
                    }
                    matchsEx.WriteText(val);
                } else
                {
                    var id = ((string)matchsEx).Replace("'", "''");
                    string sqlR = Gbl.Is内部测试版 ? "SELECT 内容 FROM GS03.HtRes.dbo.Data WHERE Id='" + id + "'" : "SELECT 内容 FROM HtRes.dbo.Data WHERE Id='" + id + "'";
                    // Binary content is read through ExeScalar, where a byte[] passes GetVal
                    // unchanged and DBNull becomes null.
                    var data = ExeScalar<byte[]>((SqlAdapterS)sqlR);
                    if (data == null)
                    {
                        Gbl.Break($"未能下载资源：{matchsEx}");
                        return false;
                    }

                    matchsEx.WriteBytes(data);
                }
            }
            return true;
        }
        
        /// <summary>
        /// SGF counterpart of the XML scan, finding references with Regex.MatchSgf资源. The two
        /// methods call each other for nested text resources, so recursion follows how deeply
        /// resources are nested.
        /// </summary>
        private bool 同步下载嵌入的资源_Sgf(string sgf)
        {
            var matchs = Regex.MatchSgf资源(sgf);

            foreach (var matchsEx in matchs)
            {
                //检现是否存在，如果存在，可能已经保存成文件格式。而不能按照Base64格式识别。
                //因此提前检现，以免出错。该函数可能很慢，不过此处的规模大概会很小。
                if (matchsEx.IsExist)
                {
                    continue;

                }

                if (matchsEx.Is视频)
                {
                    //视频资源需要单独实现，因为可能比较大。
                    continue;
                }

                if (matchsEx.Is文本)
                {
                    var id = ((string)matchsEx).Replace("'", "''");
                    string sqlR = Gbl.Is内部测试版 ? "SELECT 文本 FROM GS03.HtRes.dbo.Data WHERE Id='" + id + "'" : "SELECT 文本 FROM HtRes.dbo.Data WHERE Id='" + id + "'";
                    var data = ExecuteScaler(sqlR);
                    if (data == DBNull.Value || data == null)
                    {
                        Gbl.Break($"未能下载资源：{matchsEx}");
                        return false;
                    }

                    var val = data.ToString();
                    if (matchsEx.IsSgf)
                    {
                        if (!同步下载嵌入的资源_Sgf(val)) return false;
                    }
                    else if(Str.IsXml文本(val))
                    {
                        if (!同步下载嵌入的资源_Xml(val)) return false;
                    }
                    matchsEx.WriteText(val);
                } else
                {
                    var id = ((string)matchsEx).Replace("'", "''");
                    string sqlR = Gbl.Is内部测试版 ? "SELECT 内容 FROM GS03.HtRes.dbo.Data WHERE Id='" + id + "'" : "SELECT 内容 FROM HtRes.dbo.Data WHERE Id='" + id + "'";
                    var data = ExeScalar<byte[]>((SqlAdapterS)sqlR);
                    if (data == null)
                    {
                        Gbl.Break($"未能下载资源：{matchsEx}");
                        return false;
                    }

                    matchsEx.WriteBytes(data);
                }
            }
            return true;
        }

        #endregion

        #region Extra Execute Method

        /// <summary>
        /// Queued form that fills a DataTable. The SQL string is converted explicitly to
        /// SqlAdapterS.
        /// </summary>
        public void ExecuteToTable(string sql, Action<DataTable> callbackIfSuccess, Action<string> callbackIfFail = null)
        {
            var mutex = new ExecuteWorkerQueue.TableData(ExecuteManager, (SqlAdapterS)sql, callbackIfSuccess, callbackIfFail);
            mutex.Run();
        }

        /// <summary>
        /// Queued form that fills a DataSet, one table per result set, with the same conversion of
        /// the SQL string.
        /// </summary>
        public void ExecuteToDataSet(string sql, Action<DataSet> callbackIfSuccess, Action<string> callbackIfFail = null)
        {
            var mutex = new ExecuteWorkerQueue.SetData(ExecuteManager, (SqlAdapterS)sql, callbackIfSuccess, callbackIfFail);
            mutex.Run();
        }
        #endregion Extra Execute Method
    }
}
