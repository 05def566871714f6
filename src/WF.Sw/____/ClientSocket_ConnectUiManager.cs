/*
 * Runs one connect attempt on a background worker while a second watchdog thread ends it after a
 * timeout, and delivers the result on the main thread through OnConnectCallback. The worker picks
 * between the main url and weighted backup hosts, dropping each backup that fails and drawing
 * again until one connects or the main url fails. OnConnectCallback assigns Client.Sock, sends the
 * login packet and fires the stored success or failure callbacks once. ConnectFinished is the
 * shared guard that the watchdog, user cancel and the worker's result each check before finishing
 * the attempt.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics.Contracts;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Net.NetworkInformation;

namespace BelsaVo
{
    partial class ClientSocket
    {
        /// <summary>
        /// 连接控制管理器, 并根据控制情况控制 ClientSocket 的状态
        /// </summary>
        protected class ConnectUiManager
        {
            ClientSocket Client;
            System.Threading.Thread ControlWorking;
            Action ConnectCallbackIfSuccess;
            Action ConnectCallbackIfFail;

            public ConnectUiManager(ClientSocket so)
            {
                Client = so;
                // A new manager starts as finished, so Dispose sees no pending connect until
                // StartConnect runs.
                ConnectFinished = true;
            }

            /// <summary>
            /// 仅当过程由很多步骤组成时采用
            /// </summary>
            public void StartConnect_Initialize(Action callbackIfSuccess, Action callbackIfFail)
            {
                // Replaces any callbacks left from a previous attempt and marks the connect as
                // pending.
                this.ConnectCallbackIfSuccess = callbackIfSuccess;
                this.ConnectCallbackIfFail = callbackIfFail;
                ConnectFinished = false;
                Client.Status = SocketState.正在连接;
            }

            /// <summary>
            /// 正在连接时，追加连接结束后的回调
            /// </summary>
            public void AddCallback(Action callbackIfSuccess, Action callbackIfFail)
            {
                // Callbacks are combined, so every caller that joined a pending connect is called
                // when it ends, in the order they were added.
                this.ConnectCallbackIfSuccess += callbackIfSuccess;
                this.ConnectCallbackIfFail += callbackIfFail;
            }

            public void StartConnect(Action callbackIfSuccess, Action callbackIfFail = null)
            {
                StartConnect_Initialize(callbackIfSuccess, callbackIfFail);

                if (ControlWorking != null)
                {
                    // A watchdog left from an earlier attempt is stopped before a new one starts.
                    ControlWorking.Abort();
                    ControlWorking = null;
                }

                Socket so = null;
                Mts.RunWorker(() =>
                {
                    while (true)
                    {
                        // Each pass starts from the main url and may switch to a backup.
                        connectUrl = DzMainUrl;
                        var DnsList = Client.Reserve_DnsList;
                        // 按权重在备用的 Dns 之间随机选择
                        if (Client.Reserve_DnsList.Count > 0)
                        {
                            // The main url keeps a weight of 100 against the summed backup
                            // weights. With backups weighted 50 and 30 the total is 180: a draw of
                            // 40 picks the first, 60 drops to 10 and picks the second, and 120
                            // drops through both and keeps the main url.
                            int total = 100;
                            foreach (int num in DnsList)
                            {
                                total += num;
                            }
                            int rnd = Gbl.Rand(total);

                            foreach (var url in DnsList.Keys)
                            {
                                if (DnsList[url] > rnd)
                                {
                                    connectUrl = url;
                                    break;
                                }
                                else rnd -= DnsList[url];
                            }
                        }

                        try
                        {
                            if (connectUrl != DzMainUrl)
                            {
                                // A backup that fails the network check is removed and the loop
                                // draws again; the main url is not checked here.
                                if (!Gbl.Initialize_检测网络状态(connectUrl)) //一般是超时导致的连接不上
                                {
                                    DnsList.Remove(connectUrl);
                                    continue;
                                }
                            }

                            so = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            // Connect blocks this worker thread; the watchdog thread is what
                            // limits how long the attempt may take.
                            so.Connect(connectUrl, Client.Port);
                        }
                        catch (SocketException ex)
                        {
                            Console.WriteLine(connectUrl + "连接失败：" + ex.Message);
                            // Failure on the main url ends the search with no socket; a failing
                            // backup is removed and the loop draws again, so the list shrinks
                            // until the main url is used.
                            if (connectUrl == DzMainUrl)
                            {
                                so = null;
                                break;
                            }
                            DnsList.Remove(connectUrl);
                            continue;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(connectUrl + "连接失败：" + ex.Message);
                            if (connectUrl == DzMainUrl)
                            {
                                so = null;
                                break;
                            }
                            DnsList.Remove(connectUrl);
                            continue;
                        }
                        break;
                    }

                    // The result, possibly null, is handed back through Mts.Async, since
                    // OnConnectCallback asserts it runs on the main thread.
                    Mts.Async(() =>
                    {
                        OnConnectCallback(so);
                    });

                });
                // The watchdog starts right after the worker, and its thread is kept so later
                // calls can abort it.
                ControlWorking = Mts.RunWorker(Worker);
            }

            string connectUrl;
            private void Worker()
            {
                string preUrl = null;
                // 连接超时的监控：超时后以失败结束连接过程
                while (true)
                {
                    // Records the url at the start of each 15 second period; if it is still the
                    // same at the end the attempt counts as timed out, while a change means the
                    // worker moved to another host and the wait starts over.
                    preUrl = connectUrl;// 上次执行时的Url
                    if (QueryUI == null)
                    {
                        // With no message UI the full 15 seconds are slept at once; otherwise an
                        // early check after 1.2 seconds lets a quick connect end the watchdog
                        // sooner.
                        Thread.Sleep(15000);
                    }
                    else
                    {
                        Thread.Sleep(1200);
                        if (ConnectFinished)
                        {
                            ControlWorking = null;
                            return;
                        }
                        Thread.Sleep(13800);
                    }

                    if (ConnectFinished)
                    {
                        ControlWorking = null;
                        return;
                    }
                    if (preUrl == connectUrl) break;//如果 Url没有变化，就认为连接超时
                }

                if (!ConnectFinished)
                {
                    Mts.Async(() =>
                    {
                        // ConnectFinished is checked again on the main thread because the worker's
                        // result may have arrived since this was posted.
                        if (!ConnectFinished) OnConnectCallback(null);
                    });
                }
                ControlWorking = null;
            }

            /// <summary>
            /// 在实现该语句时，so 可以为 null
            /// </summary>
            /// <param name="so"></param>
            public void OnConnectCallback(Socket so)
            {
                Gbl.Assert(Mts.Is在主线程中运行);

                // A socket that arrives after the attempt already finished, for example after a
                // timeout or a cancel, is closed and dropped.
                if (ConnectFinished) // 可能连接时间过长后，已经在 OnUserCancel里触发了缺省动作
                {
                    if (so != null) so.Close(); // 切断当前连接
                    return;
                }

                if (ControlWorking != null)
                {
                    ControlWorking.Abort();
                    ControlWorking = null;
                }

                // If the client was destroyed meanwhile, nothing is assigned and no callback runs.
                if (Client.Is销毁) return; // 如果运行过程中页面关闭了，就让 so 断开，不收任何信息了。

                // Assigning a live socket builds the send and receive managers and starts
                // receiving; a null is ignored by the setter.
                Client.Sock = so;
                if (so == null)
                {
                    Client.Status = SocketState.已关闭; // 此时并不是不能试着和主服务器重连。
                }
                else
                {
                    // The receive loop may already have closed the client between the assignment
                    // and this check.
                    if (Client.Is关闭) // 可能下一条pk包已经紧接着发过来了!!! 但是服务器不同意服务
                    {
                        Client.Error("在成功连接后，服务器又复位失去连接了。如有需要，请联系我们的技术客服。");
                        Gbl.Assert(!Client.Sock.Connected);
                        Client.Sock = null;
                    }
                    else
                    {
                        TransferPacket tp = GetTransferPacket();

                        // The login packet is the first thing sent; if it cannot be queued the
                        // socket is shut down and the attempt counts as failed.
                        if (!Client.SendAsync(tp))
                        {
                            Client.Error("无法发送“登录请求”信息");
                            // 应该试着重新连接？但如果登录后：就会重定向到其他服务器上。那样哪去找活着的服务器呢？
                            Client.Status = SocketState.已关闭;
                            if (Client.Sock != null)
                            {
                                try { Client.Sock.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
                                Client.Sock.Close();
                            }
                            Gbl.Assert(Client.Status == SocketState.已关闭);
                            // 要遵守本类中的文档，应该在 SendAsync 中自行处理
                            // 不放在SendArgManager[i]_Completed 里的原因是：连接发送不一定经由那个类（同时也不够方便）
                        }
                        else
                        {
                            Client.Status = SocketState.已连接;
                            Console.WriteLine("Send登录请求 成功(" + tp.SysMessage + ")");
                        }
                    }
                }

                // Marked finished before the callbacks, so late sockets and the watchdog treat
                // this attempt as done.
                ConnectFinished = true;
                if (Client.Is已连接)
                {
                    Gbl.Call(ConnectCallbackIfSuccess);
                }
                else
                {
                    if (ConnectCallbackIfFail == null)
                    {
                        // Without a failure callback a default network error is shown.
                        Client.Error("由于网络的原因，您目前未能通过网络连接到服务器，请稍后再重试。");
                    }
                    else ConnectCallbackIfFail();
                }
                // Cleared so callbacks never fire twice or carry over into the next attempt.
                ConnectCallbackIfFail = null;
                ConnectCallbackIfSuccess = null;
            }
            private TransferPacket GetTransferPacket()
            {
                if (IsReconnectted)
                {
                    return TransferPacket.登录请求_Reconnect();
                }
                else
                {
                    // An explicit AssociatedDzID wins; otherwise the logged-in user's code is
                    // used, and with neither the plain login packet is sent.
                    var dzid = Client.AssociatedDzID ?? (Wf.User.Is已登录 ? Wf.User.Code : null);
                    if (dzid != null) return TransferPacket.登录请求附丹朱号(dzid);
                    else return TransferPacket.登录请求;
                }
            }

            // 客户点击取消按钮时触发的事件
            public void OnUserCancel()
            {
                // Cancel stops the watchdog and finishes the attempt as a failure; a socket the
                // worker delivers later is closed by the ConnectFinished check.
                if (ControlWorking != null)
                {
                    ControlWorking.Abort();
                    ControlWorking = null;
                }
                OnConnectCallback(null);
            }

            public bool ConnectFinished { get; private set; }

            public IMessageUi QueryUI { get { return Client.MessageUI; } }

            /// <summary>
            /// Set by ReConnect to select the reconnect login packet.
            /// </summary>
            public bool IsReconnectted = false;
        }
    }
}
