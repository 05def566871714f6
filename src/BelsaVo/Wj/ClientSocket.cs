/*
 * A client connection to a TCP server. A connection is opened on a worker thread, which chooses
 * between a main host and weighted reserve hosts, and then sends a login packet. After that,
 * packets are sent and received asynchronously through SocketAsyncEventArgs. Incoming bytes are
 * rebuilt into TransferPacket objects and handed to the main thread, where query replies go to a
 * queue and other packets go to the PacketReceived event. Queries are sent one at a time by a
 * dedicated worker thread, which waits for each reply in 10-second slices and uses mutexes and a
 * monitor to hand off with the main thread. Sock, Status and CloseCalled are shared by all these
 * threads, and every new Sock assignment rebuilds the send and receive helpers.
 */
using System;
using System.Net.Sockets;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;

using BelsaVo.Net;
using BelsaVo.Wf;

namespace BelsaVo.Wj
{
    /// <summary>客户端访问SocketServer的多线程模式的一个实例</summary>
	[ToolboxItem(false)]
	public class ClientSocket : SocketBase
	{
		/// <summary>
		/// Offset added to 60000 to form Port; the constructor asserts it is below 10000, so for
		/// example 123 gives port 60123.
		/// </summary>
		int Port4位数;
		/// <summary>连接管理者</summary>
		protected ConnectUiManager ConnectManager;
		/// <summary>请求管理者</summary>
		protected QueryWorkerQueue QueryManager;
		/// <summary>
		/// 与服务器的通讯端口
		/// </summary>
		public virtual int Port { get { return 60000 + Port4位数; } }

        /// <summary>2位名字，是对类名的缩进，比如：Ld，或是Sv</summary>
		public string Name2 { get { return "(" + GetType().Name.Substring(0, 2) + ")"; } }

		/// <summary>客户端的套接字对象</summary>
		public Socket Sock
		{
			get{ return sock; }
			set
			{
				// Assigning null is ignored, so clearing a failed connection by assigning null
				// leaves the previous socket object in place.
				if(value == null) return;
				// The new socket is expected to be connected already, because the receive helper
				// created below starts reading from it at once.
				if(!value.Connected) Gbl.Error("给 Sock 赋值时，套接字必须处于连接的状态！");
				sock = value;
				// Resetting CloseCalled lets Close run again for this new connection; without it,
				// a second connection could never be closed.
				CloseCalled = 0;
				LastSessionTickCount = Environment.TickCount;
				SendManager = new SendArgManager(this);
				// The ReceiveEventArgs constructor issues the first ReceiveAsync, so receiving
				// starts as soon as the socket is assigned.
				ReceiveArgs = new ReceiveEventArgs(this);
			}
		}//Socket
		/// <summary>
		/// Backing field; CloseCore also locks on this object while shutting the socket down.
		/// </summary>
		Socket sock;

		/// <summary>最后一次会话的时间点，每一次从服务器收到数据或是向服务器发送数据时，都极新为最新时间点</summary>
		public int LastSessionTickCount { get; set; }
		/// <summary>表示目前是否正处于下载资源状态</summary>
		public bool Is正在下载资源 { get; private set; }
		/// <summary>资源下载允许在内嵌于界面内部的方式下载</summary>
		public bool Is内嵌方式下载资源 { get; set; }
		/// <summary>内嵌的界面</summary>
		public PageMngBase Page { get; set; }
		/// <summary>如果不为null，就是内嵌的界面中的图层</summary>
		protected ILoading Layer{ get { return Page == null ? null : Page.Loading; } }
		/// <summary>连接意外关闭时所发生的事件</summary>
		public event System.Action<string> AccidentClosed;
		
        /// <summary>构造</summary>
		public ClientSocket(PageMngBase page, int port4位数) : this(page)
		{
			// Keeps Port within 60000 to 69999.
			Gbl.Assert((port4位数 < 10000));
			this.Port4位数 = port4位数;
		}
        /// <summary>此值仅起临时调整克用的作用，而不应作用于其他情况</summary>
        public bool? 请求完成时自动关闭 = null;
		/// <summary>是否为实时连接，实时连接实时显示错误信息</summary>
		public bool Is实时连接 = false;
		/// <summary>空的DNS列表</summary>
		Dict<int> Empty_DnsList = new Dict<int>();
		/// <summary>构造</summary>
		protected ClientSocket(PageMngBase page)
		{
			// The page is optional; when given, this socket registers itself with it and reports
			// messages through the page's MessageUI.
			if (page != null)
			{
                Page = page; Page.Add(this);
                MessageUI = Page.MessageUI;
            }
			// The QueryWorkerQueue constructor starts its worker thread immediately, so each
			// instance has a running query thread from construction until Dispose.
			QueryManager = new QueryWorkerQueue(this);
			ConnectManager = new ConnectUiManager(this);
		}
		
		#region override
		/// <summary>清理所有正在使用的资源。多适合自定义类实现</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// A pending query is failed with a null reply, and an unfinished connect is ended
				// with a null socket, so their callbacks still run before the worker thread is
				// aborted. Both calls assert the main thread.
				if (QueryManager.IsQuerying) QueryManager.OnReceivedData(null);
				if (!ConnectManager.ConnectFinished) ConnectManager.OnConnectCallback(null);
				QueryManager.Dispose();

				if (SendManager != null) SendManager.Dispose();
				if (ReceiveArgs != null) ReceiveArgs.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>处理系统包：登录成功、退出等</summary>
		/// <param name="rv">应收到的包</param>
		public virtual void 处理系统包(TransferPacket rv)
		{
			// Only the exit packet is handled here, by closing; any other system packet is
			// reported as an error.
			if (rv.Is退出) Close();
			else Gbl.Error("无法处理系统包：" + rv);
		}

        /// <summary>处理一般数据包</summary>
		public virtual void 处理数据包(TransferPacket tp)
        {
            // A null packet means the connection was lost while a query was pending, and it fails
            // the front query. Query replies also go to QueryManager; any other packet is raised
            // through PacketReceived.
            if (tp == null || tp.Root.IsQuery)
            {
                QueryManager.OnReceivedData(tp);
            }
            else Gbl.Call(() => OnPacketReceived(tp.Root));
        }
        public event Action<PkElm> PacketReceived;
        /// <summary>处理一般数据包</summary>
		public virtual void OnPacketReceived(PkElm rv) { BelsaVo.Gbl.Call(PacketReceived, rv); }
		/// <summary>正在下载资源，需要请求端做处理</summary>
		protected virtual void On正在下载资源Async(TransferPacket tp) { }

		/// <summary>向服务器发送“请求退出”信息，并强制关闭和服务器的连接！</summary>
		public void Close()
        {
            // The compare-exchange lets only the first of Close, CloseAccidently and
            // CloseAccidentlyAsync reach CloseCore for the current socket; the Sock setter resets
            // the flag.
            if (Interlocked.CompareExchange(ref CloseCalled, 1, 0) != 0) return;
            CloseCore(null);
        }
        void CloseAccidently(string reason)
        {
            if (Interlocked.CompareExchange(ref CloseCalled, 1, 0) != 0) return;
            CloseCore(reason);
        }
        /// <summary>
        /// Claims the close flag on the calling I/O thread right away, so later errors are ignored,
        /// but runs CloseCore on the main thread.
        /// </summary>
        void CloseAccidentlyAsync(string reason)
        {
            if (Interlocked.CompareExchange(ref CloseCalled, 1, 0) != 0) return;
            Mts.Invoke(() => CloseCore(reason));
        }

        /// <summary>
        /// With no subscriber, the reason is shown through Error, so an accidental close is never
        /// silent.
        /// </summary>
        protected virtual void OnAccidentClosed(string errorMsg)
        {
            if (AccidentClosed != null) AccidentClosed(errorMsg);
            else Error(errorMsg);
        }
        /// <summary>
        /// The exit packet is sent whenever the socket is still connected, even if Status already
        /// says closed. A null reason means a requested close, which raises no AccidentClosed.
        /// </summary>
        protected override void CloseCore(string reason)
        {
            // 同步发送“退出”：Mono 的异步发送在下面的 Shutdown/Close 之后才执行，会以 OperationAborted/Shutdown 失败并提示
            if (Sock.Connected) try { Sock.Send(TransferPacket.退出.ToBuffer()); } catch (SocketException) { }
            // Already-closed sockets are not shut down twice.
            if (base.Status == SocketState.已关闭) return;
            lock (Sock)
            {
                try { Sock.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
                Sock.Close();
            }
            base.Status = SocketState.已关闭;
            // Only accidental closes carry a reason and notify listeners.
            if (reason != null) OnAccidentClosed(reason);
        }
		/// <summary>调试所用</summary>
		public override string ToString()
		{
			// Pending queries are appended only while the queue is non-empty.
			return "Port=" + Port + ",State=" + Status.ToString() +
                (QueryManager.IsQuerying ? "，" + QueryManager?.ToString() : null);
        }
        #endregion


		#region 连接
        /// <summary>预留的Dns列表，重连时将不投入DNS列表内的服务器</summary>
		protected virtual Dict<int> Reserve_DnsList { get { return Empty_DnsList; } }

		/// <summary>建立连接。已连接时执行 callbackIfSuccess，正在连接时不做处理</summary>
		public void ConnectCore(Action callbackIfSuccess, Action callbackIfFail = null)
		{
			// When already connected, the success callback is posted to the main thread. While a
			// connect is in progress the call is dropped and neither callback will ever run for
			// it.
			if (Is已连接) { Mts.Invoke(callbackIfSuccess); return; }
			if (Is正在连接) { return; }
			ConnectManager.StartConnect(callbackIfSuccess, callbackIfFail);
		}
		/// <summary>检测连接。如果当前连接已经建立，执行 callbackIfSuccess，如果连接没有建立，且当前为非实时连接，执行 ConnectCore(conn, callbackIfSeccuss)，
		/// 如果连接没有建立，且为实时连接，执行 callbackIfFail</summary>
		public void EnsureConnection(Action callbackIfSuccess, Action callbackIfFail = null)
		{
			// A real-time connection is never reconnected automatically; it goes straight to the
			// failure callback.
			if (Is已连接) Gbl.Call(callbackIfSuccess);
			else if (!Is实时连接) ConnectCore(callbackIfSuccess, callbackIfFail);
			else Gbl.Call(callbackIfFail);
		}

		/// <summary>连接管理者</summary>
		protected class ConnectUiManager
		{
			/// <summary>
			/// Holds one connect attempt's callbacks. ConnectFinished starts true, becomes false in
			/// StartConnect_Initialize and returns to true in OnConnectCallback.
			/// </summary>
			ClientSocket Client;
			/// <summary>是否已结束连接</summary>
			public bool ConnectFinished { get; private set; }
			public ILog QueryUI { get { return Client.MessageUI; } }
			
			Action ConnectCallbackIfSuccess;
			Action ConnectCallbackIfFail;
			/// <summary>构造</summary>
			public ConnectUiManager(ClientSocket so){ Client = so; ConnectFinished = true; }

			//------------------------------
			/// <summary>发生过一次连接。一旦发生连接，不需要做登录请求</summary>
			public bool IsReconnectted = false;

			/// <summary>开始连接。失败时执行 callbackIfFail，成功时执行 callbackIfSuccess</summary>
			public void StartConnect_Initialize(Action callbackIfSuccess, Action callbackIfFail)
			{
				ConnectCallbackIfSuccess = callbackIfSuccess;
				ConnectCallbackIfFail = callbackIfFail;
				ConnectFinished = false;
				// Is正在连接 now holds, so ConnectCore ignores further calls until this attempt ends.
				Client.Status = SocketState.正在连接;
			}
			/// <summary>开始连接。失败时执行 callbackIfFail，成功时执行 callbackIfSuccess</summary>
			public void StartConnect(Action callbackIfSuccess, Action callbackIfFail=null)
			{
				StartConnect_Initialize(callbackIfSuccess, callbackIfFail);
				// A timeout watcher left over from an earlier attempt is stopped before a new one
				// is started below.
				if (ControlWorking != null) { ControlWorking.Abort(); ControlWorking = null; }

				System.Net.Sockets.Socket so = null;
				// Connect thread: it keeps trying hosts until one accepts or the main host fails,
				// then reports the socket (or null) to the main thread.
				Mts.RunWorker(() => {
					while(true)
					{
						// Each round starts from the main host, and a reserve host is chosen only
						// if the reserve list still has entries.
						connectUrl = SocketBase.DzMainUrl; 
						Dict<int> dnsList = Client.Reserve_DnsList;
						if (Client.Reserve_DnsList.Count > 0)
						{
							// Weighted pick: s is the sum of the weights plus 100, and x comes
							// from Gbl.Rand(s). Keys are walked, subtracting weights, until one
							// weight exceeds x. With A=50 and B=30, s=180; x=60 picks B
							// (60-50=10<30), while x=120 passes both and keeps the main host.
							int s = 100;
							foreach (int h in dnsList) s += h;
							int x = Gbl.Rand(s);
							foreach (string h in dnsList.Keys)
							{ if (dnsList[h] > x) { connectUrl = h; break; } x -= dnsList[h]; }
						}//if 做权值计算
						try
						{
							// Only reserve hosts are probed first; a host that fails the probe is
							// removed and the loop picks again.
							if (connectUrl != SocketBase.DzMainUrl)
							{
								//较大权值的，有可能已经宕机（关机），所以，请总是请求连接
								if (!Wf.Gbl.Initialize_检测网络状态(connectUrl))
								{ dnsList.Remove(connectUrl); continue; }
							}//if 不用cash，每次检测都是有效的
							so = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
							so.Connect(connectUrl, Client.Port);
						}
						catch (SocketException e)
						{
							Console.WriteLine(connectUrl + "连接失败：" + e.Message);
							// Failure on the main host ends the attempt with a null socket; a
							// failing reserve host is removed and the loop retries, so the main
							// host is eventually tried.
							if (connectUrl == SocketBase.DzMainUrl) { so = null; break; }
							dnsList.Remove(connectUrl); continue;
						}
						catch (Exception e)
						{
							Console.WriteLine(connectUrl + "连接失败：" + e.Message);
							if (connectUrl == SocketBase.DzMainUrl) { so = null; break; }
							dnsList.Remove(connectUrl); continue;
						}
						// Reached only when Connect succeeded.
						break;
					}
					// The result is always delivered on the main thread, where OnConnectCallback
					// asserts it runs.
					Mts.Invoke(() => OnConnectCallback(so));
				});
				// ControlWorking is the timeout watcher for this attempt; OnConnectCallback and
				// OnUserCancel abort it.
				ControlWorking = Mts.RunWorker(Worker);
			}
			/// <summary>
			/// Written by the connect thread and read by the watcher to see whether the connect
			/// thread has moved on to another host.
			/// </summary>
			string connectUrl;
			/// <summary>工作线程</summary>
			void Worker()
			{
				// Watcher: each round sleeps 15 s in total, split as 1.2 s plus 13.8 s when a
				// message UI exists so that a quick finish is noticed early. If connectUrl is
				// unchanged after a round, the attempt is treated as stuck and failed with a null
				// socket; if it moved to another host, that host gets another round.
				try
				{
					string cachedUrl = null;
					while (true)
					{
						cachedUrl = connectUrl;
						if (QueryUI == null) Thread.Sleep(15000);
						else
						{
							Thread.Sleep(1200);
							if (ConnectFinished) { ControlWorking = null; return; }
							Thread.Sleep(13800);
						}
						if (ConnectFinished) { ControlWorking = null; return; }
						if (cachedUrl == connectUrl) break;
					}
					// ConnectFinished is checked again on the main thread, because the connect
					// thread may have finished while this call was queued.
					if (!ConnectFinished) { Mts.Invoke(()=>{if(!ConnectFinished) OnConnectCallback(null);}); }
					ControlWorking = null;
				}
				catch (ThreadAbortException) { }
			}
			/// <summary>
			/// The connect thread, the watcher, Dispose and OnUserCancel can all call this; only
			/// the first while ConnectFinished is false takes effect, and any socket that arrives
			/// later is closed.
			/// </summary>
			public void OnConnectCallback(System.Net.Sockets.Socket so)
			{
                Gbl.Assert(Mts.Is在主线程中运行);
				if (ConnectFinished) { if (so != null) so.Close(); }
				else
				{
					if (ControlWorking != null) { ControlWorking.Abort(); ControlWorking = null; }
					// A destroyed client returns here without finishing, so neither callback runs.
					if (Client.Is销毁) return;
					
					Client.Sock = so;
					if (so == null) Client.Status = SocketState.已关闭;
					else  // so != null
					{
						if (Client.Is关闭)
						{
							Client.Error("在成功连接后，服务器又复位失去连接了。如有需要，请联系我们的技术客服。");
							Gbl.Assert(!Client.Sock.Connected);
							Client.Sock = null;
						}
						else
						{
							// The login packet is queued right after connecting; Status becomes
							// connected once it is queued, not when the server answers.
							TransferPacket tp = GetTransferPacket();
							if (!Client.SendAsync(tp))
							{
								Client.Error("无法发送“登录请求”信息");
								// If the login cannot be sent, the new socket is shut down and the
								// attempt counts as failed.
								Client.Status = SocketState.已关闭;
								if (Client.Sock != null)
								{
									try { Client.Sock.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
									Client.Sock.Close();
								}
								Gbl.Assert(Client.Status == SocketState.已关闭);
							}
							else
                            {
                                Client.Status = SocketState.已连接;
                                Console.WriteLine("Send登录请求 成功(" + tp.SysMessage + ")");
                            }
						}//else 之：要登录请求信息
					}//else 之：so != null
					// Set before the callbacks run, so a callback that starts a new connect is not
					// then marked finished by this call.
					ConnectFinished = true;
					if (Client.Is已连接) Gbl.Call(ConnectCallbackIfSuccess);
					else
					{
						// Without a failure callback, a default network error is shown.
						if (ConnectCallbackIfFail == null) Client.Error("由于网络的原因，您目前未能通过网络连接到服务器，请稍后再重试。");
						else ConnectCallbackIfFail();
					}
					// Cleared so that a later call cannot run the same callbacks a second time.
					ConnectCallbackIfFail = null; ConnectCallbackIfSuccess = null;
				}//else 之：没有结束连接
			}//OnConnectCallback
			TransferPacket GetTransferPacket()
			{
				if (IsReconnectted) return TransferPacket.登录请求_Reconnect();
				else return TransferPacket.登录请求;
			}
			System.Threading.Thread ControlWorking;

			/// <summary>
			/// Ends the attempt at once as failed; if the connect thread later delivers a socket,
			/// OnConnectCallback closes it because ConnectFinished is already true.
			/// </summary>
			public void OnUserCancel() // 用户取消操作
			{
				if (ControlWorking != null) { ControlWorking.Abort(); ControlWorking = null; }
				OnConnectCallback(null);
			}
		}

		#endregion


		#region 发送与请求
		/// <summary>发送管理者</summary>
		protected SendArgManager SendManager { get; private set; }
		/// <summary>接收所用的事件参数</summary>
		public ReceiveEventArgs ReceiveArgs { get; private set; }

		/// <summary>向服务器发送错误反馈信息</summary>
		public void Send错误反馈(string msg)
		{
			// Sent directly through SendManager, without EnsureConnection, so it only works on an
			// existing connection.
			TransferPacket tp = TransferPacket.错误反馈(msg);
			SendManager.Send(tp);
		}
		/// <summary>确保连接后，向服务器发送数据包</summary>
		public void Send(PkElm pk)
		{
			Gbl.Assert(Mts.Is在主线程中运行);
			// Must run on the main thread. If no connection exists and the connection is not
			// real-time, one is opened first; with no failure callback, ConnectUiManager shows its
			// default error on failure.
			EnsureConnection(() =>
			{
				TransferPacket tp = new TransferPacket(pk.Convert<TransferElm>(null));
				SendAsync(tp);
			});
		}
		/// <summary>异步发送数据包</summary>
		/// <returns>是否发送成功</returns>
		public bool SendAsync(TransferPacket tp) { return SendManager.Send(tp); }
		/// <summary>是否正在请求</summary>
		public bool IsQuerying { get { return QueryManager.IsQuerying; } }
		/// <summary>资源下载是否失败</summary>
		public bool 资源下载失败 { get; private set; }

		/// <summary>请求数据。失败时执行 callbackIfFail，如果 callbackIfFail 为 null，则显示错误信息</summary>
		public void Query(string key, Action<PkElm> callback, Action<string> callbackIfFail = null)
		{
			// The key string is turned into a root element and sent as a query.
			Query_Core(PkElm.Load<TransferElm>((PkElm.RootBuilder)key), callback, callbackIfFail);
		}
		/// <summary>请求数据。失败时执行 callbackIfFail，如果 callbackIfFail 为 null，则显示错误信息</summary>
		public void Query(TransferElm pk, Action<PkElm> callback, Action<string> callbackIfFail = null)
		{
			Query_Core(pk, callback, callbackIfFail);
		}
		/// <summary>
		/// Ensures a connection, queues the query and maps its outcome. A null reply means a
		/// timeout or lost connection, a failed reply carries an Error attribute, and otherwise the
		/// callback gets the reply root.
		/// </summary>
		void Query_Core(TransferElm pk, Action<PkElm> callback, Action<string> callbackIfFail = null)
		{
			EnsureConnection(() =>
			{
				// The querying state is entered only from the connected state and left in the
				// reply callback.
				if (Status == SocketState.已连接) Status = SocketState.正在请求数据;
				TransferPacket tp = new TransferPacket(pk);
				QueryManager.BeginQuery(tp, rv =>
				{
					if (Status == SocketState.正在请求数据) Status = SocketState.已连接;
					string errorMsg = null;
					if (rv == null)
					{
						string cmd = pk.Attr("Cmd") ?? pk.NodeName;
						// The command's first character, its request-type prefix, is dropped from
						// the message; Cmd "qUser" shows as "User".
						errorMsg = string.Format("也许因为网络的原因，目前无法连接服务器请求{0}信息。\r\n我们建议您稍后再尝试。", cmd.Substring(1));
						if (callbackIfFail == null)
						{
							// Without a failure callback: nothing happens if already closed. Any
							// value of 请求完成时自动关闭, true or false, closes with the message;
							// otherwise the message is shown.
							if (Is关闭) return;
							if (请求完成时自动关闭.HasValue) CloseAccidently(errorMsg);
							else Error(errorMsg);
							return;
						}
					}
					else if (rv.Is失败)
					{
						// A request cancelled by the user ends silently; neither callback runs.
						if (rv.Attr("Error") == "用户取消") return;
						errorMsg = rv.Attr("Cmd").Substring(1) + "，" + rv.Attr("Error");
						if (callbackIfFail == null)
						{
							if (请求完成时自动关闭.HasValue) CloseAccidently(errorMsg);
							else Error(errorMsg);
							return;
						}
					}
					else
					{
						// Only an explicit true closes after success, and it does so before the
						// callback runs.
						if (请求完成时自动关闭 == true) Close();
						BelsaVo.Gbl.Call<PkElm>(callback, rv);
					}
					// Reached only when callbackIfFail is non-null, because the other error paths
					// have returned.
					if (errorMsg != null) callbackIfFail(errorMsg);
				});
			}, () =>
			{
				// Connection failure before the query was sent goes to callbackIfFail, or
				// otherwise to the AccidentClosed path.
				string msg = "由于网络的原因，您目前未能通过网络连接到服务器，请稍后再重试" + Name2;
				if (callbackIfFail != null) callbackIfFail(msg);
				else OnAccidentClosed(msg);
			});
		}
		#endregion

        /// <summary>全局方法</summary>
        public class Gbl : BelsaVo.Gbl
        {
            /// <summary>
            /// A missing callback is not an error: the value is logged unless its text starts with
            /// "&lt;q".
            /// </summary>
            public static void Call<T>(Action<T> callback, T t)
            {
                if (callback == null)
                {
                    string tc = t.ToString();
                    if (!tc.StartsWith("<q")) Console.WriteLine("没有处理的s事件信息：" + tc);
                }
                else callback(t);
            }
        }


        /// <summary>事件处理管理类</summary>
		protected class SendArgManager : SendArgManagerbase
		{
			ClientSocket Client;
			public SendArgManager(ClientSocket so) { Client = so; }

            /// <summary>异步发送数据。无论成功与否，sa.Key 都将被视为安全释放</summary>
            /// <returns>是否发送成功</returns>
            public bool Send(TransferPacket tp)
			{
                // The session time is updated before sending, even if the send then fails.
                Client.LastSessionTickCount = Environment.TickCount;
                // Argument objects come from the base class pool and go back through
                // AddFreeInstance in the completion handler.
                SocketAsyncEventArgs sa = GetFreeInstance();
				sa.UserToken = tp; 
				byte[] buffer = tp.ToBuffer(); sa.SetBuffer(buffer, 0, buffer.Length);
				// SendAsync returning false means it completed synchronously and no Completed
				// event will fire, so the handler is called directly.
				try { if (!Client.Sock.SendAsync(sa)) SendArgManager_Completed(Client.Sock, sa); }
                catch(Exception e)
                {
                    // Any exception, for example from a closed socket, makes Send report false to
                    // the caller.
                    Gbl.GetExceptionMsg(e);
                    return false;
                }
                return true;
            }

			/// <summary>
			/// Runs on an I/O thread; errors are shown through Mts.Wait rather than directly.
			/// </summary>
			protected override void SendArgManager_Completed(object sender, SocketAsyncEventArgs e)
			{
				if (e.LastOperation != SocketAsyncOperation.Send)
				{ Mts.Wait(()=> Gbl.Error("在 SocketAsyncEventArgs_Completed 中，不可识别的 LastOperation：" + e.LastOperation)); }
				else
				{
					TransferPacket tp = (TransferPacket)e.UserToken;
					if (e.SocketError != SocketError.Success)
					{
						string msg = "发送数据时发生 SocketError：" + e.SocketError;
						Mts.Wait(()=> Client.Prompt(msg));
					}
					else if (e.BytesTransferred <= 0)
					{
						string msg = "发送数据时，BytesTransferred=" + e.BytesTransferred;
						Mts.Wait(()=> Client.Prompt(msg));
					}
                    else Console.WriteLine("已发送：" + tp);
				}
				// Every completion, failed or not, returns the argument object to the pool.
				AddFreeInstance(e);
			}
		}

        /// <summary>接收异步发送的事件参数类</summary>
		public class ReceiveEventArgs : SocketAsyncEventArgs
		{
            /// <summary>要保存的数据。应该总是等于 Client.DataSave。但是，多线程对Buffer的并发性为考虑，所以，使用此变量，而不是 Client.DataSave</summary>
            byte[] TotalBuffer;
			/// <summary>
			/// The owning client; its Sock, close flag and query state decide whether receiving
			/// continues.
			/// </summary>
			ClientSocket Client;
			public ReceiveEventArgs(ClientSocket so)
			{
				Client = so;
				Gbl.Assert(Client.Sock.Connected);
				// One fixed buffer of BufferLength is reused for every receive; received bytes are
				// copied out into TotalBuffer.
				SetBuffer(new byte[SocketBase.BufferLength], 0, SocketBase.BufferLength);
				Completed += new EventHandler<SocketAsyncEventArgs>(ReceiveSocketAsyncEventArgs_Completed);
				RunReceiveData();
			}
            /// <summary>开始异步接收数据</summary>
            public void RunReceiveData()
            {
                if (!Client.Sock.Connected) { Gbl.Break(); return; }
                // The same synchronous-completion rule as sending applies, so the handler is
                // called directly when ReceiveAsync returns false.
                if (!Client.Sock.ReceiveAsync(this)) ReceiveSocketAsyncEventArgs_Completed(Client.Sock, this);
            }

            /// <summary>异步接收完成时的处理</summary>
            private void ReceiveSocketAsyncEventArgs_Completed(object sender, SocketAsyncEventArgs e)
			{
                // A destroyed client stops the receive loop here.
                if (Client.Is销毁) return;
				// A good chunk is appended and parsed. When an error leaves the socket
				// disconnected, a pending query is failed with a null packet on the main thread,
				// and IsQuerying is checked again there.
				if (CheckErrorAsync(e)) { if (CreateTotalBuffer(e)) OnDataReceivedAsync(); }
                else if (!Client.Sock.Connected)
                { if (Client.IsQuerying) Mts.Invoke(() => { if (Client.IsQuerying) Client.处理数据包(null); }); }
				// The next receive is issued only while connected and before any close has been
				// claimed.
				if (Client.Sock.Connected && Client.CloseCalled == 0) RunReceiveData(); // 正在关闭（Dispose 已释放本对象）时不再接收
			}


            /// <summary>数据块异步接收完成，处理接收的数据</summary>
            private void OnDataReceivedAsync()
			{
                // Parses as many packets as TotalBuffer holds. FromBuffer takes the buffer by ref
                // so it can hand back what remains, and parsing stops once fewer than 8 bytes are
                // left.
                Client.LastSessionTickCount = Environment.TickCount;

				while (true)
				{
					if (TotalBuffer == null || TotalBuffer.Length < 8) return;
					TransferPacket tp = TransferPacket.FromBuffer(ref TotalBuffer);
                    if(tp==null)
                    {
                        Mts.Wait(() => Gbl.Error("TransferPacket.FromBuffer 返回 null"));
                        return;
                    }
					// Cleared for every packet, so the downloading flag stays set only until the
					// next packet after a download notice.
					Client.Is正在下载资源 = false;
					if (tp.Is系统包)
					{
						// An incomplete packet stops parsing until the next chunk arrives.
						if (tp.Is数据长度不足) return;
						// Connection-test packets only keep the session alive and are skipped.
						if (tp.Is测试连接) continue;
                        if (tp.Is正在下载资源)
                        {
							Client.Is正在下载资源 = true;
							// The download hook runs on this receive thread, and the rest of the
							// chunk is not parsed now.
							Client.On正在下载资源Async(tp); return;
						}
						// A parse-error notice is answered by sending the server an error-feedback
						// packet.
						if (tp.Is解释数据错误) { On解释数据错误Async(tp); return; }
						else Mts.Invoke(()=> { Client.处理系统包(tp); });
					}
					else 
                    {
                        Console.WriteLine("接收到：" + tp.Root.ToString());
                        // Ordinary packets are logged and dispatched on the main thread.
                        Mts.Invoke(()=> { Client.处理数据包(tp); });
                    }
				}
			}//OnDataReceivedAsync
			protected virtual void On解释数据错误Async(TransferPacket tp)
			{ Mts.Wait(() =>{ Client.Send错误反馈(tp.SysMessage); }); }


            /// <summary>从异步接收的数据的列表中解码出数据，并复制到 TotalBuffer里</summary>
            private bool CreateTotalBuffer(SocketAsyncEventArgs e)
			{
				// A new packet must start with DefaultHead; a chunk with any other head is dropped
				// and nothing is buffered.
				if (TotalBuffer == null)
				{
					int h = Buffer.ToInt(0);
					if (h != TransferPacket.DefaultHead)
					{
						// 至少，总字节数能大于等于4才能判断头错误！
						Console.WriteLine("接收到非法标签头(Head=" + h.ToString("X8") + ",BufferLength=" + Buffer.Length + ")");
						return false;
					}
					TotalBuffer = new byte[e.BytesTransferred];
					Array.Copy(Buffer, TotalBuffer, e.BytesTransferred);
					// A first chunk shorter than 8 bytes is kept in TotalBuffer but not parsed;
					// the next chunk is appended to it.
					if (TotalBuffer.Length < 8) return false;
				}
				else
				{
					// Remaining bytes are kept and the new chunk is appended after them.
					byte[] old = TotalBuffer;
					TotalBuffer = new byte[old.Length + e.BytesTransferred];
					old.CopyTo(TotalBuffer, 0);
					Array.Copy(Buffer, 0, TotalBuffer, old.Length, e.BytesTransferred);
				}//else 之：之前有剩余
				return true;
			}


            /// <summary>检测异步请求是否发生了错误，并做不同的处理</summary>
            private bool CheckErrorAsync(SocketAsyncEventArgs e)
			{
				// Every failure returns false so the chunk is not parsed.
				if (LastOperation != SocketAsyncOperation.Receive)
				{ Mts.Invoke(() => Client.Error("接收失败: LastOperation!=Receive")); return false; }
				if (e.SocketError != SocketError.Success)
				{
					// A reset closes as accidental with a reason. OperationAborted comes from this
					// side closing the socket, so it closes quietly on the main thread. Any other
					// error closes with the error text.
					if (e.SocketError == SocketError.ConnectionReset)
					{ Client.CloseAccidentlyAsync("远程计算机已重置。" + Client.Name2); }
					else if (e.SocketError == SocketError.OperationAborted)
					{ if (!Client.Is关闭) Mts.Wait(()=> { Client.Close(); }); }
					else { Client.CloseAccidentlyAsync("接收数据时发生错误(将关闭连接)：" + Client.Name2 + e.SocketError); }
					return false;
				}
				// Zero bytes means the server closed the connection gracefully.
				if (e.BytesTransferred == 0) { Client.CloseAccidentlyAsync("服务器正在主动关闭了连接。" + Client.Name2); return false; }
				if (Buffer == null) { Mts.Invoke(() => Client.Prompt("接收过程中没有数据(Buffer==null)")); return false; }
				return true;
			}
		}//class ReceiveEventArgs



        #region 查询管理
        /// <summary>请求管理</summary>
        protected class QueryWorkerQueue
        {
            /// <summary>
            /// Runs queries one at a time: the main thread enqueues them, and the worker thread
            /// sends the front query and waits for the main thread to signal its completion.
            /// </summary>
            private ClientSocket Client;
            /// <summary>工作线程</summary>
            public Thread WorkerThread;
            ILog QueryUI { get { return Client.MessageUI; } }
            /// <summary>
            /// True while any query is queued; the front entry stays queued until the worker
            /// removes it after its wait ends.
            /// </summary>
            public bool IsQuerying { get { return Contents.Count > 0; } }
            public void Dispose()
            {
                // Aborting the worker ends the query thread; Dispose calls this after failing the
                // pending query.
                if (WorkerThread != null) { WorkerThread.Abort(); WorkerThread = null; }
            }

            /// <summary>请求通讯包：主线程将结果放入此队列</summary>
            Queue<QueryResult> Contents = new Queue<QueryResult>();
            /// <summary>
            /// Monitor object for the main-to-worker handshake; the worker holds it for its whole
            /// life except inside Monitor.Wait.
            /// </summary>
            object Locker = new object();
            /// <summary>工作线程入队列前等待</summary>
            Queue<System.Threading.Mutex> WorkerMutexes = new Queue<System.Threading.Mutex>();

            /// <summary>构造</summary>
            public QueryWorkerQueue(ClientSocket client)
            {
                Client = client;
                WorkerThread = Mts.RunWorker(Worker);
            }
            /// <summary>请求管理 - 收到结果</summary>
            public void OnReceivedData(TransferPacket tp)
            {
                // Main thread only. A reply is matched only against the front query and must have
                // a Cmd that starts with that query's Cmd; "qUserList" answers "qUser". Mismatches
                // are logged and dropped, and null fails the front query.
                Gbl.Assert(Mts.Is在主线程中运行);
                QueryResult queryResult;
                lock (Contents)
                {   //不为空列表时最前排的queryResult仍不会被删除
                    if (Contents.Count == 0) return;
                    queryResult = Contents.Peek();
                }
                if (tp == null) { On请求完成(queryResult, null); return; }
                if (!tp.Root.Cmd.StartsWith(queryResult.SourcePacket.Root.Cmd))
                {
                    Console.WriteLine("接收到的数据包：{0} 与请求包：{1} 协议不一致",
                        tp.Root.Cmd, queryResult.SourcePacket.Root.Cmd);
                    return;
                }
                On请求完成(queryResult, tp);
            }
            /// <summary>请求管理 - 开始请求</summary>
            public void BeginQuery(TransferPacket tp, Action<TransferElm> callback)
            {
                // No free mutex means the worker has not yet refilled its pool. The main thread
                // then pumps UI events at most 5 times: sc goes 5, 4, 3, 2, 1, 0, and at 0 the
                // query is dropped with a busy prompt and its callback never runs.
                Gbl.Assert(Mts.Is在主线程中运行);
                if (WorkerMutexes.Count == 0) //请求繁忙，临时互锁的情况
                {
                    // Requests whose node name starts with "q" wait without a busy prompt.
                    if (!tp.Root.NodeName.StartsWith("q"))
                        Client.Prompt("请求繁忙" + Client.Name2 + "，请稍候......");
                    PageMngBase page = Client.Page;
                    int sc = 5;
                    if (page != null) page.Cursor.SetWait();
                    while (WorkerMutexes.Count == 0)
                    {
                        if (Client.Is销毁) break;
                        System.Windows.Forms.Application.DoEvents(); if ((--sc) == 0) break;
                    }
                    if (page != null) page.Cursor.EndWait();
                    if (WorkerMutexes.Count == 0 && Client.Is销毁) return;
                    if (sc == 0) { Client.Prompt("网络繁忙，无法请求 " + tp.SysKey); return; }
                }
                Mutex mutex_MainToWorker;
                // Each query takes one mutex created by the worker thread; it becomes the query's
                // worker-to-main handle.
                lock (WorkerMutexes) { mutex_MainToWorker = WorkerMutexes.Dequeue(); }
                QueryResult newQr = new QueryResult(mutex_MainToWorker, tp, callback);

                //判定是否是串行数据
                QueryResult queryR, queryResult;
                queryResult = null;
                // With an empty queue the new query is the one to start. A front query marked slow
                // is taken out so it can be failed below, which lets the worker move on to the new
                // query.
                lock (Contents)
                {
                    if (Contents.Count > 0)
                    {
                        queryR = Contents.Peek();
                        if (queryR.Status == QueryResult.State.未发送) Gbl.Break();
                        //即使需要顺序请求，但前一个请求的结果仍然是会及时返回的
                        if (queryR.Status == QueryResult.State.缓慢) queryResult = Get之前缓慢的请求();
                    }
                    else { queryR = newQr; }
                    Contents.Enqueue(newQr);
                }
                // The worker is pulsed only when the queue was empty; otherwise it picks up the
                // next queued query itself after the current one ends.
                if (queryR.Status == QueryResult.State.未发送)
                {
                    queryR.Status = QueryResult.State.准备发送;
                    // Enter blocks until the worker sits in Monitor.Wait, so the pulse cannot be
                    // missed.
                    Monitor.Enter(Locker); // 向工作线程发送请求
                    Monitor.Pulse(Locker);
                    Monitor.Exit(Locker);
                }
                // The evicted slow query is failed with null outside the lock. This releases its
                // mutex and wakes the worker, which then finds the new query at the front.
                if (queryResult != null) On请求完成(queryResult, null);
            }
            /// <summary>转移出上一个请求</summary>
            private QueryResult Get之前缓慢的请求()
            {
                if (Contents.Count == 0) return null;
                QueryResult q = Contents.Peek();
                if (q.Status != QueryResult.State.缓慢) return null;
                return Contents.Dequeue();
            }
            /// <summary>请求完成，调试表明：必须在主线程中进行绘画操作，且此时可以绘画</summary>
            private void On请求完成(QueryResult qr, TransferPacket tp)
            {
                // Unless resources are downloading in embedded mode, the loading layer is hidden
                // and the cursor state set for this query is undone before its callback runs.
                PageMngBase pm = Client.Page;
                if (pm != null && !Client.Is内嵌方式下载资源)
                {
                    if (pm.Loading != null) pm.Loading.Visible = false;
                    if (qr.鼠标Status == QueryResult鼠标State.已显示Starting光标) { pm.Cursor.EndStarting(); }
                    else if (qr.鼠标Status == QueryResult鼠标State.已显示Wait光标) { pm.Cursor.EndWait(); }
                }
                qr.OnQueryCallback(tp);
            }
            /// <summary>请求管理 - 工作线程</summary>
            private void Worker()
            {
                // The worker keeps Locker and gives it up only inside Monitor.Wait, where it waits
                // for BeginQuery's pulse.
                lock (Locker)	// 初始化时进入线程锁
                {
                    Thread.CurrentThread.Name = "工作线程：" + typeof(QueryWorkerQueue);
                    while (true) //持续不断地进行请求
                    {
                        // The pool is refilled to 3 mutexes; new Mutex(true) makes this thread
                        // their owner, so only this thread can release them.
                        while (WorkerMutexes.Count < 3)//将自己由繁到闲
                        {
                            lock (WorkerMutexes) { WorkerMutexes.Enqueue(new Mutex(true)); }
                        }//while: 产生SocketQuery队列实例
                        // Pulse wakes a main thread waiting in Enter, and Wait sleeps until the
                        // next query is queued.
                        Monitor.Pulse(Locker); Monitor.Wait(Locker);
                        //至少 Contents.Count==1

                        while (true)//会存在多个QueryResult
                        {
                            QueryResult queryResult = null;
                            lock (Contents)
                            {
                                // The front query is marked sent and sent while the queue lock is
                                // held, so BeginQuery sees a consistent state.
                                queryResult = Contents.Peek();
                                Gbl.Assert(queryResult.Status == QueryResult.State.准备发送);
                                queryResult.Status = QueryResult.State.已发送;
                                Client.SendAsync(queryResult.SourcePacket);
                            }
                            Worker_WaitAndDisplayMsg(queryResult);		//发送请求
                            lock (Contents)
                            {
                                // The query is dequeued only if it is still at the front; an
                                // evicted slow query was already removed by BeginQuery.
                                if (Contents.Count > 0 && Contents.Peek() == queryResult) Contents.Dequeue();
                                // An empty queue returns to the outer loop, which refills mutexes
                                // and waits for a pulse.
                                if (Contents.Count == 0) break;  // 循环 while(true)

                                queryResult = Contents.Peek();
                                // Queued followers are still unsent; the next one is marked ready
                                // and sent on the next pass.
                                Gbl.Assert(queryResult.Status == QueryResult.State.未发送);
                                queryResult.Status = QueryResult.State.准备发送;
                            }//lock
                            if (WorkerMutexes.Count < 3)//将自己由繁到闲
                            {
                                lock (WorkerMutexes) { WorkerMutexes.Enqueue(new Mutex(true)); }
                            }
                        }//while:	收发一组
                    }//while
                }//lock
            }//Worker
            /// <summary>请求管理 - 等待事件，超时显示Msg，并重写 ViewState=true</summary>
            private void Worker_WaitAndDisplayMsg(QueryResult qr)
            {
                if (!Client.Is内嵌方式下载资源) Worker_开始时(qr);
                while (true)
                {
                    // Waits in 10 s slices. It returns on the main thread's signal, when the
                    // client is closed, or when the query has left the queue; while resources are
                    // downloading it just keeps waiting.
                    bool flag = qr.Mutex主线程通知工作线程.WaitOne(10000);
                    if (flag) return;	// 10s 之内主线程通知工作线程，返回
                    if (Client.Is关闭) return;	// 客户端关闭
                    if (!Contents.Contains(qr)) return;// 请求的结果被释放了
                    if (Client.Is正在下载资源)
                    { /* 正在下载资源时不提示，继续等待 */ }
                    else
                    {
                        if (!Client.Is内嵌方式下载资源) Worker_缓慢时(qr);
                        // After a timeout the connection is tested. If that send fails or the
                        // connection is down, the query is failed with null on the main thread;
                        // otherwise waiting continues.
                        if (!Client.SendAsync(TransferPacket.测试连接) || !Client.Is已连接)
                        { Mts.Invoke(() => On请求完成(qr, null)); return; }
                        Console.WriteLine("请求 " + qr.SourcePacket + " 超时(10s)，且测试连接正常，继续等待服务器回应。");
                    }
                }
            }
            /// <summary>请求管理 - 工作线程 -  等待时当SocketState为等待时的开始时处理</summary>
            private void Worker_开始时(QueryResult qr)
            {
                // Sets cursor and loading by Cmd prefix: "n" sets a wait cursor and shows loading,
                // "p" sets a starting cursor only, and others set a starting cursor and show
                // loading. The recorded 鼠标Status lets On请求完成 end the matching cursor.
                Mts.Invoke(() =>
                {
                    PageMngBase pm = Client.Page;
                    if (pm != null && !pm.IsDisposed)
                    {
                        if (qr.Is请求等待n) { pm.Cursor.SetWait(); qr.鼠标Status = QueryResult鼠标State.已显示Wait光标; if (pm.Loading != null) pm.Loading.Visible = true; }
                        else if (qr.Is频繁的请求p) { pm.Cursor.SetStarting(); qr.鼠标Status = QueryResult鼠标State.已显示Starting光标; }
                        else { pm.Cursor.SetStarting(); qr.鼠标Status = QueryResult鼠标State.已显示Starting光标; if (pm.Loading != null) pm.Loading.Visible = true; }
                    }
                });
            }
            /// <summary>请求管理 - 工作线程 -  等待时当SocketState为等待是的缓慢时处理</summary>
            private void Worker_缓慢时(QueryResult qr)
            {
                // An "m" query becomes slow after its first timeout, and a "q" query after its
                // second. Other prefixes never become slow, so BeginQuery never evicts them. "m"
                // queries only log the slowness; others prompt the user.
                if (qr.Is可忽略m)
                {
                    if (qr.Status == QueryResult.State.已发送) qr.Status = QueryResult.State.缓慢;
                }
                else if (qr.Is默认请求q)
                {
                    if (qr.Status == QueryResult.State.已发送) qr.Status = QueryResult.State.已发送测试连接;
                    else if (qr.Status == QueryResult.State.已发送测试连接) qr.Status = QueryResult.State.缓慢;
                }
                Mts.Invoke(() => {
                    if (qr.Is可忽略m) Console.WriteLine("网络缓慢，等待服务器回应......");
                    else Client.Prompt("网络缓慢，等待服务器回应......");
                });
            }

            public override string ToString()
            {
                // Lists the queued source packets for debugging.
                if (Contents.Count == 0) return "没有请求";
                else{
                    Str ret = "";
                    foreach (QueryResult q in Contents) ret.Join(q.SourcePacket.ToString());
                    return "正在请求：" + (string)ret;
                }
            }
            /// <summary>请求结果</summary>
            public class QueryResult : IAsyncResult
            {
                public State Status;
                public QueryResult鼠标State 鼠标Status;
                public QueryResult信息State 信息Status;
                /// <summary>
                /// Mutex主线程通知工作线程 is created owned by the main thread, which releases it to wake
                /// the worker's wait. Mutex工作线程通知主线程 comes from the worker's pool and is released
                /// when completion runs off the main thread.
                /// </summary>
                public Mutex Mutex主线程通知工作线程, Mutex工作线程通知主线程;
                private Action<TransferElm> Callback;
                public TransferPacket SourcePacket { get; private set; }
                /// <summary>
                /// The first letter of Cmd selects the waiting and slowness behaviour used by the
                /// worker.
                /// </summary>
                public bool Is可忽略m { get { return SourcePacket.Root.Cmd.StartsWith("m"); } }
                public bool Is请求等待n { get { return SourcePacket.Root.Cmd.StartsWith("n"); } }
                public bool Is频繁的请求p { get { return SourcePacket.Root.Cmd.StartsWith("p"); } }
                public bool Is默认请求q { get { return SourcePacket.Root.Cmd.StartsWith("q"); } }
                /// <summary>构造请求结果：此方法禁止多次调用</summary>
                public QueryResult(Mutex mutex工作线程通知主线程, TransferPacket srcPacket, Action<TransferElm> callback)
                {
                    // Construction must be on the main thread, because that thread becomes the
                    // owner of the new main-to-worker mutex.
                    Gbl.Assert(Mts.Is在主线程中运行);
                    SourcePacket = srcPacket; Callback = callback;
                    this.Mutex工作线程通知主线程 = mutex工作线程通知主线程;
                    Mutex主线程通知工作线程 = new Mutex(true);
                }
                public void OnQueryCallback(TransferPacket tp)
                {
                    // A reply's node name must extend the request's node name.
                    if (tp != null) Gbl.Assert(tp.Root.NodeName.StartsWith(SourcePacket.Root.NodeName));
                    // Only the first completion releases a mutex and calls back; a late reply
                    // after a timeout failure is ignored.
                    if (IsCompleted) return; IsCompleted = true;
                    if (Mts.Is在主线程中运行) Mutex主线程通知工作线程.ReleaseMutex();
                    else Mutex工作线程通知主线程.ReleaseMutex();

                    // The callback receives the reply root, or null on failure.
                    BelsaVo.Gbl.Call(Callback, tp == null ? null : tp.Root);
                }

                #region IAsyncResult 成员
                public object AsyncState { get { return SourcePacket; } }
                /// <summary>
                /// Waiters block on the worker-owned mutex from the pool.
                /// </summary>
                public System.Threading.WaitHandle AsyncWaitHandle { get { return Mutex工作线程通知主线程; } }
                public bool CompletedSynchronously { get { return false; } }
                public bool IsCompleted { get; set; }
                #endregion
                /// <summary>
                /// Normal progress is 未发送, 准备发送, 已发送, then 已发送测试连接 and 缓慢 after timeouts.
                /// </summary>
                public enum State { 未发送, 准备发送, 已发送, 已发送测试连接, 缓慢, 已完成 }
            }//QueryResult
            public enum QueryResult信息State { 默认, 已提示DEBUG信息, 已提示PROMPT信息 }
            public enum QueryResult鼠标State { 默认, 已显示Starting光标, 已显示Wait光标 }
        }//QueryWorkerQueue

        #endregion
    }
}
