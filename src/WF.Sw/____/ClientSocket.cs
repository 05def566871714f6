/*
 * Holds one TCP connection to a server for a page, derives its port, and owns the query queue,
 * connect manager, sender and receiver that the other parts of ClientSocket drive. Assigning Sock
 * resets the close guard and creates a fresh SendArgManager and ReceiveEventArgs, so every new
 * socket gets its own send pool and receive loop. Incoming replies reach 处理数据包, which loads
 * embedded resources first and then hands query replies to QueryManager and other packets to
 * PacketReceived. Close, CloseAccidently and CloseAccidentlyAsync share the CloseCalled flag, so
 * only the first of them runs CloseCore for each assigned socket.
 */
using System;
using System.Net.Sockets;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics.Contracts;
using System.Windows.Forms;

namespace BelsaVo
{
    /// <summary>
    /// 服务器响应客户端，并断开
    /// </summary>
    [ToolboxItem(false)]
    public partial class ClientSocket : SocketBase
    {
        #region 属性

        int Port4位数;
        /// <summary>
        /// 端口
        /// </summary>
        public virtual int Port
        {
            get
            {
                // Adds the four-digit offset to a base of 50000 when Gbl.Is内部测试版 is set and Name2
                // is not "(Su)", and to 60000 otherwise; for example an offset of 1234 gives 51234
                // or 61234.
                return ((Gbl.Is内部测试版 && Name2 != "(Su)") ? 50000 : 60000) + Port4位数;
            }
        }

        public string Name2
        {
            get
            {
                // Takes the first two characters of the runtime type name, so a type named SuData
                // yields "(Su)"; used in messages and in the Port rule.
                return "(" + GetType().Name.Substring(0, 2) + ")";
            }
        }

        /// <summary>
        /// 连接或接受到的套接字
        /// </summary>
        Socket sock;
        public Socket Sock
        {
            get
            {
                return sock;
            }

            set
            {
                // A null value is ignored, so the current socket and its managers are kept.
                if (value == null) return;
                if (!value.Connected) Gbl.Error("给 Sock 赋值时，套接字必须处于连接的状态！");
                sock = value;
                // Resetting CloseCalled lets Close run again for the new socket; the new
                // ReceiveEventArgs starts receiving in its constructor, which is why the socket is
                // expected to be connected.
                CloseCalled = 0;
                this.LastSessionTickCount = Environment.TickCount;
                SendManager = new SendArgManager(this);
                ReceiveArgs = new ReceiveEventArgs(this);
            }
        }

        /// <summary>
        /// 上一次会话开始的时间
        /// </summary>
        public int LastSessionTickCount { get; set; }

        /// <summary>
        /// 相关联的页面
        /// </summary>
        public PageMngBase Page { get; set; }
        protected IQueryingLayer Layer { get { return Page == null ? null : Page.Layer; } }

        protected ConnectUiManager ConnectManager;
        protected QueryWorkerQueue QueryManager;

        /// <summary>
        /// 事故性关闭后的处理
        /// </summary>
        public event Action<string> AccidentClosed;

        /// <summary>
        /// 当收到PK包, 且Client不实现 IClientSocket 时，提供支持
        /// </summary>
        public event Action<PkElm> PacketReceived;
        #endregion
        public ClientSocket(PageMngBase page, int port4位数)
            : this(page)
        {
            // The offset must stay below 10000 so it fits under the base added in Port.
            Gbl.Assert(port4位数 < 10000);
            this.Port4位数 = port4位数;
        }

        /// <summary>
        /// 是否请求完成就立即关闭（造成不可恢复的问题！）
        /// </summary>
        public bool? 请求完成时自动关闭 = null;

        /// <summary>
        /// When set, EnsureConnection fails at once instead of starting a new connection.
        /// </summary>
        public bool Is实时连接;// 是指聊天等长时间保持连接的需要

        /// <summary>
        /// Default backing list for Reserve_DnsList; it is empty, so connects use only the main url
        /// unless a subclass overrides the property.
        /// </summary>
        NameCollection<int> Empty_DnsList = new NameCollection<int>();

        protected ClientSocket(PageMngBase page)
        {
            if (page != null)
            {
                Page = page;
                Page.Add(this);// 即使在 UiPage 不存在的情况下 Page 仍然可以使用
                MessageUI = Page.MessageUI;
            }

            // Both managers are built here; QueryWorkerQueue starts its worker thread in its own
            // constructor.
            QueryManager = new QueryWorkerQueue(this);
            ConnectManager = new ConnectUiManager(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A pending query and a pending connect are first completed with null so their
                // failure callbacks run before the worker thread is stopped; SendManager and
                // ReceiveArgs stay null if no socket was ever assigned.
                if (QueryManager.IsQuerying) QueryManager.OnReceivedData(null); // 如果正在请求中，就返回Fail
                if (!ConnectManager.ConnectFinished) ConnectManager.OnConnectCallback(null); // 如果正在连接之中，就返回Fail

                QueryManager.Dispose();
                if (SendManager != null) SendManager.Dispose();
                if (ReceiveArgs != null) ReceiveArgs.Dispose();
            }

            base.Dispose(disposing);
        }

        public virtual void 处理系统包(TransferPacket rv)
        {
            // Only the quit packet is handled here, and it closes the connection normally.
            if (rv.Is退出) Close();
            else Gbl.Error("无法处理系统包：" + rv);
        }

        /// <summary>
        /// 接收到发送回的结果
        /// </summary>
        public virtual void 处理数据包(TransferPacket tp)
        {
            // A null packet stands for a lost connection and fails the current query.
            if (tp == null)
            {
                QueryManager.OnReceivedData(tp);
            }
            else if (tp.Root.IsQuery)
            {
                // Embedded resources named in the packet XML are loaded first; the reply reaches
                // the query queue only after that, or a 解释数据错误 packet reaches it if loading fails.
                下载嵌入资源(tp, () => QueryManager.OnReceivedData(tp), On下载嵌入资源失败);
            }
            else
            {
                下载嵌入资源(tp, () => OnPacketReceived(tp.Root), On下载嵌入资源失败);
            }
        }

        void 下载嵌入资源(TransferPacket tp, Action callback, Action<string> callbackIfFail)
        {
            SuData.LoadXml不存在的内嵌资源列表(Page, tp.Root.OuterXml, callback, callbackIfFail);
        }

        void On下载嵌入资源失败(string err)
        {
            QueryManager.OnReceivedData(TransferPacket.解释数据错误(err));
        }

        public virtual void OnPacketReceived(TransferElm rv)
        {
            Gbl.Call(PacketReceived, (PkElm)rv);
        }

        /// <summary>
        /// 正常关闭时调用
        /// </summary>
        public void Close()
        {
            // Only the first call that moves CloseCalled from 0 to 1 goes on to CloseCore.
            if (Interlocked.CompareExchange(ref CloseCalled, 1, 0) != 0) return;
            CloseCore(null);
        }

        /// <summary>
        /// 非正常关闭时调用
        /// </summary>
        void CloseAccidently(string reason)
        {
            if (Interlocked.CompareExchange(ref CloseCalled, 1, 0) != 0) return;
            CloseCore(reason);
        }
        void CloseAccidentlyAsync(string reason)
        {
            if (Interlocked.CompareExchange(ref CloseCalled, 1, 0) != 0) return;
            // CloseCore runs later through Mts.Async; this variant is the one used from the
            // receive callback.
            Mts.Async(() => CloseCore(reason));
        }

        protected virtual void OnAccidentClosed(string errorMsg)
        {
            // Without a subscriber the reason is shown through Error.
            if (AccidentClosed != null)
            {
                AccidentClosed(errorMsg);
            }
            else
            {
                Error(errorMsg);
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        protected override void CloseCore(string reason)
        {
            // The quit packet is queued before the status check, so it goes out whenever the
            // socket is still connected.
            if (Sock != null && Sock.Connected) SendAsync(TransferPacket.退出);
            if (Status == SocketState.已关闭) return;

            if (Sock != null)
            lock (Sock)
            {
                // A SocketException from Shutdown is ignored so that Close still releases the
                // socket.
                try { Sock.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
                Sock.Close();
            }

            Status = SocketState.已关闭;
            // A non-null reason marks an accidental close and is reported after the status has
            // changed.
            if (reason != null) OnAccidentClosed(reason);
        }
    }
}
