/*
 * Public connect, send and query entry points of ClientSocket. Each send or query passes through
 * EnsureConnection, which calls back at once when connected, fails for 实时连接 clients, and otherwise
 * goes through ConnectCore to ConnectUiManager. Queries are wrapped in a TransferPacket and handed
 * to QueryManager.BeginQuery; the reply callback maps a null or failed result to the caller's
 * failure callback or, without one, to Error or an accidental close. On请求完成 is where
 * QueryWorkerQueue completes a query, restoring the page cursor before the query's callback runs.
 */
using System;
using System.Net.Sockets;
using System.Diagnostics.Contracts;
using System.Windows.Forms;
using System.Net.NetworkInformation;

namespace BelsaVo
{
    partial class ClientSocket
    {
        #region 属性
        public override string ToString()
        {
            // Appends the pending query list only while a query is in progress.
            return "Port=" + Port + ",State=" + Status +
                (QueryManager.IsQuerying ? "，" + QueryManager : null);
        }
        #endregion

        protected virtual NameCollection<int> Reserve_DnsList
        {
            get { return Empty_DnsList; }
        }

        public string AssociatedDzID { get; set; }

        /// <summary>
        /// 更好的重连服务器
        /// </summary>
        public void ConnectCore(Action callbackIfSuccess, Action callbackIfFail = null)
        {
            // Even when already connected, the success callback is posted asynchronously rather
            // than called inline.
            if (Is已连接)
            {
                Mts.Async(callbackIfSuccess);
                return;
            }
            if (Is正在连接)
            {
                // A connect already in progress takes the extra callbacks, so all waiters are
                // answered by that one attempt.
                ConnectManager.AddCallback(callbackIfSuccess, callbackIfFail);
                return;
            }
            ConnectManager.StartConnect(callbackIfSuccess, callbackIfFail);
        }
        /// <summary>
        /// 重新连接时调用
        /// </summary>
        public void ReConnect(Action callbackIfSuccess, Action callbackIfFail = null)
        {
            if (Is已连接)
            {
                Mts.Async(callbackIfSuccess);
                return;
            }
            if (Is正在连接)
            {
                Gbl.Break("应通过So的状态控制是否应该再次连接服务！");
                return;
            }

            // A fresh manager marked as reconnect makes the login step send the reconnect variant
            // of the login packet.
            ConnectManager = new ConnectUiManager(this);
            ConnectManager.IsReconnectted = true;
            ConnectManager.StartConnect(callbackIfSuccess, callbackIfFail);
        }

        public void EnsureConnection(Action callbackIfSuccess, Action callbackIfFail = null)
        {
            if (Is已连接)
            {
                // Unlike ConnectCore, the connected case calls back synchronously here.
                Gbl.Call(callbackIfSuccess);
            }
            else if (Is实时连接)
            {
                Gbl.Call(callbackIfFail); // 我们既不知道是什么在保持连接，也不知道我们具体该如何响应。
            }
            else
            {
                ConnectCore(callbackIfSuccess, callbackIfFail);
            }
        }
        #region 发送

        protected SendArgManager SendManager { get; private set; }

        public ReceiveEventArgs ReceiveArgs { get; private set; }

        public void Send错误反馈(string msg)
        {
            var tp = TransferPacket.错误反馈(msg);
            SendManager.Send(tp);
        }

        /// <summary>
        /// 以连接为必要条件，例如 请求状态信息
        /// </summary>
        public void Send(TransferElm pk)
        {
            // Must be called on the main thread; no failure callback is given, so a failed connect
            // ends in ConnectUiManager's default error message.
            Gbl.Assert(Mts.Is在主线程中运行);
            EnsureConnection(() =>
            {
                var tp = new TransferPacket(pk);
                SendAsync(tp);
            }, null);
        }

        public bool SendAsync(TransferPacket tp)
        {
            return SendManager.Send(tp);
        }
        #endregion

        #region 询问

        public bool IsQuerying
        {
            get { return QueryManager.IsQuerying; }
        }

        public bool 资源下载失败 { get; private set; }

        public void Query(string key, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            // The key is cast to ElmBuilder and loaded as a TransferElm request.
            Query_Core(PkElm.LoadBuilder<TransferElm>((ElmBuilder)key), callback, callbackIfFail);
        }

        public void Query(TransferElm pk, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            Query_Core(pk, callback, callbackIfFail);
        }

        public void Query<PK>(TransferElm pk, Action<PK> cb) where PK : PkElm, new()
        {
            // The reply is converted to PK; with no failure callback, failures take Query_Core's
            // default path.
            Query_Core(pk,
                (PkElm rv) => cb.Call(rv.Convert<PK>()), null
                );
        }

        /// <summary>
        /// 询问服务器
        /// </summary>
        /// <param name="pk">请求信息</param>
        /// <param name="callback">请求后的回馈</param>
        /// <param name="callbackIfFail">请求失败时的处置方式</param>
        void Query_Core(TransferElm pk, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            EnsureConnection(() =>
            {
                // 正在请求数据 is set only from 已连接 and put back when the reply arrives, so other states
                // are left alone.
                if (Status == SocketState.已连接) Status = SocketState.正在请求数据;
                TransferPacket tp = new TransferPacket(pk);
                QueryManager.BeginQuery(tp, (TransferElm rv) =>
                {
                    if (Status == SocketState.正在请求数据) Status = SocketState.已连接;

                    string failMsg = null;
                    if (rv == null)
                    {
                        // Cmd.Substring(1) drops the first character, the prefix letter that
                        // QueryWorkerQueue reads; for a Cmd of "qUser" the message names "User".
                        failMsg = string.Format("也许因为网络的原因，目前无法连接服务器请求{0}信息。\r\n我们建议您稍后再尝试。", pk.Cmd.Substring(1));
                        if (callbackIfFail == null)
                        {
                            // With no failure callback and the client already closed, a null reply
                            // is dropped silently.
                            if (Is关闭) return;
                            // Only an explicit false keeps the connection open; null or true
                            // closes it as an accidental close.
                            if (请求完成时自动关闭 == false) Error(failMsg); else CloseAccidently(failMsg);
                            return;
                        }
                    }
                    else if (rv.Is失败)
                    {
                        // A reply whose Error is "用户取消" ends the query with no callback at all.
                        if (rv.Attr("Error") == "用户取消") return; // 如果用户取消，就不再有别的异常了
                        failMsg = rv.Cmd.Substring(1) + "，" + rv.Attr("Error");
                        if (callbackIfFail == null)
                        {
                            if (请求完成时自动关闭 == false) Error(failMsg); else CloseAccidently(failMsg);
                            return;
                        }
                    }
                    else
                    {
                        // With auto close set to true, the socket is closed before the success
                        // callback runs.
                        if (请求完成时自动关闭 == true) Close();
                        Gbl.Call(callback, (PkElm)rv);
                    }

                    // Reached with a message only for failures that have a caller-supplied
                    // callback, since the other failure paths return earlier.
                    if (failMsg != null) callbackIfFail(failMsg);
                });
            }, () =>
            {
                // Name2 is appended so the message shows which client type failed to connect.
                var failMsg = "由于网络的原因，您目前未能通过网络连接到服务器，请稍后再重试" + Name2;
                if (callbackIfFail != null) callbackIfFail(failMsg);
                else OnAccidentClosed(failMsg);
            });
        }
        protected virtual void On请求完成(QueryWorkerQueue.QueryResult qr, TransferPacket tp)
        {
            if (Page != null)
            {
                // Hides the layer and ends whichever cursor Worker_开始时 recorded in 鼠标Status before
                // completing the query, so each cursor start gets its matching end.
                if (Page.Layer != null) Page.Layer.Visible = false;
                if (qr.鼠标Status == QueryWorkerQueue.QueryResult鼠标State.已显示Starting光标)
                {
                    Page.Cursor.EndStarting();
                }
                else if (qr.鼠标Status == QueryWorkerQueue.QueryResult鼠标State.已显示Wait光标)
                {
                    Page.Cursor.EndWait();
                }
            }
            qr.OnQueryCallback(tp);
        }

        #endregion
    }
}
