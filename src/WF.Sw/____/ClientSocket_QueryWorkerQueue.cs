/*
 * Runs queries one at a time over the client connection. BeginQuery, on the main thread, takes a
 * pre-created Mutex from a small pool, wraps the request in a QueryResult and appends it to
 * Contents, pulsing the worker when the queue was empty. The worker thread sends the head item and
 * blocks on that item's Mutex until the main thread completes it through OnReceivedData and
 * Client.On请求完成, then dequeues it and goes on to the next. Every 10 seconds without a reply the
 * worker sends a test packet and may mark the item slow, and a later BeginQuery replaces a slow
 * head by failing it.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Net.NetworkInformation;

namespace BelsaVo
{
    partial class ClientSocket
    {
        /// <summary>
        /// 工作线程管理器，使得QueryBy能够重复调用
        /// </summary>
        protected class QueryWorkerQueue
        {
            ClientSocket Client;
            public Thread WorkerThread;

            private IMessageUi QueryUI { get { return Client.MessageUI; } }


            #region 请求管理
            public bool IsQuerying
            {
                get
                {
                    // A query counts as in progress while its item sits in Contents, which
                    // includes items waiting behind the head.
                    return Contents.Count > 0;
                }
            }

            public void Dispose()
            {
                if (WorkerThread != null)
                {
                    // Aborting the worker ends its wait on the current item; items still queued
                    // are not completed here.
                    WorkerThread.Abort();
                    WorkerThread = null;
                }
            }

            #region 枚举
            public enum QueryResult鼠标State
            {
                默认,
                已显示Starting光标,
                已显示Wait光标
            }
            public enum QueryResult信息State
            {
                默认, // 如果没有请求过，或者已经关闭了光标
                已提示DEBUG信息,
                已提示PROMPT信息
            }
            #endregion
            /// <summary>
            /// 用于存储条目
            /// </summary>
            public class QueryResult : IAsyncResult
            {
                public enum State
                {
                    未发送,
                    准备发送,
                    已发送,
                    已发送测试连接,
                    缓慢,
                    已完成
                }
                public State Status;
                public TransferPacket SourcePacket { get; private set; }
                /// <summary>
                /// These four checks read the first letter of the request Cmd, which picks the
                /// cursor shown and how a timeout is handled.
                /// </summary>
                public bool Is可忽略m { get { return SourcePacket.Root.Cmd.StartsWith("m"); } }
                public bool Is请求等待n { get { return SourcePacket.Root.Cmd.StartsWith("n"); } }
                public bool Is频繁的请求p { get { return SourcePacket.Root.Cmd.StartsWith("p"); } }
                public bool Is默认请求q { get { return SourcePacket.Root.Cmd.StartsWith("q"); } }
                public QueryResult鼠标State 鼠标Status;
                public QueryResult信息State 信息Status;
                public Mutex Mutex主线程通知工作线程;
                public Mutex Mutex工作线程通知主线程;

                Action<TransferElm> Callback;
                public QueryResult(Mutex mutex工作线程通知主线程, TransferPacket srcPacket, Action<TransferElm> callback)
                {
                    Gbl.Assert(Mts.Is在主线程中运行);

                    this.SourcePacket = srcPacket;
                    this.Callback = callback;
                    // This Mutex came from the pool, was created owned by the worker thread, and
                    // also serves as AsyncWaitHandle.
                    this.Mutex工作线程通知主线程 = mutex工作线程通知主线程;
                    // Created owned by the main thread; the worker waits on it, and releasing it
                    // in OnQueryCallback is what wakes the worker.
                    this.Mutex主线程通知工作线程 = new Mutex(true);
                }
                /// <summary>
                /// 请求完成时，调用此函数
                /// </summary>
                public void OnQueryCallback(TransferPacket tp)
                {
                    Gbl.Assert(tp == null || tp.Root.NodeName.StartsWith(SourcePacket.Root.NodeName));

                    // Only the first completion counts; a late reply after a timeout failure, or a
                    // timeout after a reply, is ignored.
                    if (this.IsCompleted) return;
                    IsCompleted = true; // 设置无效应答时用
                    // A Mutex can be released only by the thread that owns it, so which one is
                    // released depends on the thread completing the item.
                    if (Mts.Is在主线程中运行) Mutex主线程通知工作线程.ReleaseMutex();
                    else Mutex工作线程通知主线程.ReleaseMutex();
                    // The callback gets the reply root, or null for a failure.
                    Gbl.Call(Callback, tp == null ? null : tp.Root);
                }

                #region 接口
                public object AsyncState
                {
                    get { return SourcePacket; }
                }
                public System.Threading.WaitHandle AsyncWaitHandle
                {
                    get { return Mutex工作线程通知主线程; }
                }
                public bool CompletedSynchronously
                {
                    get { return false; }
                }

                public bool IsCompleted
                {
                    get;
                    set;
                }
                #endregion
            }
            #endregion
            /// <summary>
            /// The head is the item being sent or awaited; the rest wait their turn in order.
            /// </summary>
            Queue<QueryResult> Contents = new Queue<QueryResult>();
            /// <summary>
            /// 等待线程互斥
            /// </summary>
            object Locker = new object();
            /// <summary>
            /// 预先分配的互斥量
            /// </summary>
            Queue<Mutex> WorkerMutexes = new Queue<Mutex>();

            public QueryWorkerQueue(ClientSocket client)
            {
                Client = client;
                WorkerThread = Mts.RunWorker(Worker);
            }

            #region 接收
            /// <summary>
            /// 接收数据经由此过程返回服务器的数据信息
            /// </summary>
            /// <param name="tp">来自服务器的数据，应该允许为 null</param>
            public void OnReceivedData(TransferPacket tp)
            {
                Gbl.Assert(Mts.Is在主线程中运行);

                QueryResult queryItem;
                lock (Contents)
                {
                    // With no pending query the reply is dropped.
                    if (Contents.Count == 0) return;
                    queryItem = Contents.Peek();
                }

                // The item is not removed here; the worker dequeues it once its wait ends.
                if (tp == null)
                {
                    Client.On请求完成(queryItem, null);
                }
                else if (!tp.Root.Cmd.StartsWith(queryItem.SourcePacket.Root.Cmd))
                {
                    // A reply whose Cmd does not start with the request Cmd leaves the head
                    // pending.
                    Gbl.Break("接收到的数据包：" + tp.Root.Cmd + " 与请求包：" + queryItem.SourcePacket.Root.Cmd + " 协议不一致");
                }
                else Client.On请求完成(queryItem, tp);
            }
            #endregion

            /// <summary>
            /// 把请求放入询问队列，并在需要时唤醒工作线程
            /// </summary>
            public void BeginQuery(TransferPacket tp, Action<TransferElm> callback)
            {
                Gbl.Assert(Mts.Is在主线程中运行);
                #region 阻塞
                if (WorkerMutexes.Count == 0)
                {
                    // Requests whose node name starts with q wait without the busy prompt.
                    if (!tp.Root.NodeName.StartsWith("q")) Client.Prompt("请求繁忙" + Client.Name2 + "，请稍候......");
                    int iMax = 5; // 等待次数
                    //客户端等待阶段
                    PageMngBase page = Client.Page;
                    if (page != null) page.Cursor.SetWait();
                    // Pumps UI messages so the main thread can complete the current query and the
                    // worker can refill the pool; it stops after five passes, or at once if the
                    // client is destroyed.
                    while (WorkerMutexes.Count == 0)
                    {
                        if (Client.Is销毁)
                        {
                            break; // 关闭了就再也不用等了
                        }
                        Application.DoEvents();
                        if (--iMax == 0)
                        {
                            break;
                        }
                    }
                    if (page != null) page.Cursor.EndWait();
                    if (WorkerMutexes.Count == 0 && Client.Is销毁) return;

                    // When the passes run out the query is dropped with a prompt and its callback
                    // never runs.
                    if (iMax == 0)
                    {
                        Client.Prompt("网络繁忙，无法请求 " + tp.SysKey);
                        return;
                    }
                }
                #endregion

                Mutex mu;
                #region 获取互斥
                lock (WorkerMutexes)
                {
                    mu = WorkerMutexes.Dequeue();
                }
                #endregion

                var queryItem = new QueryResult(mu, tp, callback);


                QueryResult question;
                QueryResult queryItem2 = null;
                #region 放入询问队列
                lock (Contents)
                {
                    // A new item only waits behind an existing head; if that head is marked 缓慢 it
                    // is pulled out here and failed below, so the new request takes its place.
                    if (Contents.Count > 0) // 如果上一次询问还未结束, 则等待上一个过程结束
                    {
                        question = Contents.Peek();
                        if (question.Status == QueryResult.State.未发送) Gbl.Break();
                        if (question.Status == QueryResult.State.缓慢) queryItem2 = Get之前缓慢的请求();
                    }
                    else
                    {
                        // With an empty queue the new item is itself the one to send, which
                        // triggers the pulse below.
                        question = queryItem;
                    }
                    Contents.Enqueue(queryItem);// 放下需要的数据
                }
                #endregion

                #region 唤醒工作线程
                if (question.Status == QueryResult.State.未发送)
                {
                    question.Status = QueryResult.State.准备发送;
                    // The pulse is sent under Locker, which the worker gives up only while inside
                    // Monitor.Wait.
                    Monitor.Enter(Locker);
                    Monitor.Pulse(Locker); // 惊醒 Worker
                    Monitor.Exit(Locker);
                }
                #endregion

                // Failing the slow item releases its Mutex, so the worker's wait ends, it finds
                // the item already gone, and it moves on to the new head.
                if (queryItem2 != null) Client.On请求完成(queryItem2, null);
            }

            private QueryResult Get之前缓慢的请求()
            {
                if (Contents.Count == 0) return null;
                var q = Contents.Peek();
                // Only a head in state 缓慢 is removed; any other head stays.
                if (q.Status == QueryResult.State.缓慢) return Contents.Dequeue(); else return null;
            }
            /// <summary>
            /// 询问管理器：多个询问间的同步
            /// <para>该同步过程会锁定整个函数，因此这是独立的线程与主线程：一旦一个请求在询问中等待，则后面的请求必须等待他结束。</para>
            /// <para>也即该线程只要运行，则一直处于等待状态，这样做的作用就是能够给 BeginQuery 提供等待规则。</para>
            /// <para>注意：多个请求同时过来时，只有第一个请求会被唤醒处理，因此不会错乱</para>
            /// </summary>
            private void Worker()
            {
                // The worker keeps Locker for its whole life; Monitor.Wait lets BeginQuery in
                // while the worker sleeps.
                lock (Locker) //只有全局资源，因此基本上作为唯一线程在调用
                {
                    Thread.CurrentThread.Name = "工作线程：" + typeof(QueryWorkerQueue);
                    while (true)
                    {
                        //此部分是预分配互斥量，避免调用的时间发生阻塞
                        while (WorkerMutexes.Count < 3)
                        {
                            lock (WorkerMutexes)
                            {
                                // New Mutexes are created owned by this worker thread.
                                WorkerMutexes.Enqueue(new Mutex(true));
                            }
                        }
                        //继续等待，直到请求过来
                        Monitor.Pulse(Locker);
                        Monitor.Wait(Locker);


                        //一旦 Worker 从 Wait 中被唤醒（过来信号），则依次处理队列中的请求
                        while (true)
                        {
                            QueryResult q = null;
                            lock (Contents)
                            {
                                q = Contents.Peek();
                                Gbl.Assert(q.Status == QueryResult.State.准备发送);
                                q.Status = QueryResult.State.已发送;
                                // Sent under the Contents lock so the head cannot change between
                                // the peek and the send.
                                Client.SendAsync(q.SourcePacket);
                            }
                            Worker_WaitAndDisplayMsg(q);

                            lock (Contents)
                            {
                                // The head may already have been removed by BeginQuery as a slow
                                // item, so it is dequeued only if still first.
                                if (Contents.IndexOf(q) == 0) Contents.Dequeue();//它可能被弄走了
                                if (Contents.Count == 0) break;
                                // The next item is read from the queue after the dequeue so a
                                // newly added one is not missed; the loop then sends it without
                                // another pulse.
                                q = Contents.Peek(); //必须从队列中获得，而不是直接进行判断
                                Gbl.Assert(q.Status == QueryResult.State.未发送);
                                q.Status = QueryResult.State.准备发送;
                                //不需要 Monitor.Pulse(); 因为是在循环中
                            }

                            //此部分是预分配互斥量，避免调用的时间发生阻塞
                            if (WorkerMutexes.Count < 3)
                            {
                                // One Mutex is added per handled item while the pool is below
                                // three.
                                lock (WorkerMutexes)
                                {
                                    WorkerMutexes.Enqueue(new Mutex(true));
                                }
                            }
                        }
                    }
                }
            }
            private void Worker_WaitAndDisplayMsg(QueryResult qr)
            {
                Worker_开始时(qr);

                while (true)
                {
                    // Returns when the main thread releases the item Mutex; otherwise wakes every
                    // 10 seconds.
                    bool is正常结束 = qr.Mutex主线程通知工作线程.WaitOne(10000); // 10 秒超时
                    if (is正常结束) return;
                    else
                    {
                        // Stops waiting if the client closed or the item has left the queue.
                        if (Client.Is关闭) return;
                        if (!Contents.Contains(qr)) return;
                        Worker_缓慢时(qr);
                        // A test packet checks the connection; if it cannot be sent or the client
                        // is no longer connected the item is failed on the main thread, otherwise
                        // the wait repeats with no overall limit.
                        if (!Client.SendAsync(TransferPacket.测试连接) || !Client.Is已连接)
                        {
                            Mts.Async(() =>
                            {
                                Client.On请求完成(qr, null);
                            });
                            return;
                        }
                        // else 继续等待
                        Console.WriteLine("请求 " + qr.SourcePacket + " 超时(10s)，且测试连接正常，继续等待服务器回应。");
                    }
                }
            }

            void Worker_开始时(QueryResult qr)
            {
                Mts.Async(() =>
                {
                    PageMngBase page = Client.Page;
                    if (page != null && !page.IsDisposed)
                    {
                        // n requests show the wait cursor and the layer, p requests only the
                        // starting cursor, and all others the starting cursor and the layer; the
                        // choice is recorded for On请求完成.
                        if (qr.Is请求等待n)
                        {
                            page.Cursor.SetWait();
                            qr.鼠标Status = QueryResult鼠标State.已显示Wait光标;
                            if (page.Layer != null) page.Layer.Visible = true;
                        }
                        else if (qr.Is频繁的请求p)
                        {
                            page.Cursor.SetStarting();
                            qr.鼠标Status = QueryResult鼠标State.已显示Starting光标;
                        }
                        else
                        {
                            page.Cursor.SetStarting();
                            qr.鼠标Status = QueryResult鼠标State.已显示Starting光标;
                            if (page.Layer != null) page.Layer.Visible = true;
                        }
                    }
                });
            }

            void Worker_缓慢时(QueryResult qr)
            {
                // m requests become 缓慢 after the first timeout and q requests after the second,
                // with 已发送测试连接 in between; other prefixes stay 已发送 and so are never replaced by
                // BeginQuery.
                if (qr.Is可忽略m)
                {
                    if (qr.Status == QueryResult.State.已发送) qr.Status = QueryResult.State.缓慢;
                }
                else if (qr.Is默认请求q)
                {
                    if (qr.Status == QueryResult.State.已发送) qr.Status = QueryResult.State.已发送测试连接;
                    else if (qr.Status == QueryResult.State.已发送测试连接) qr.Status = QueryResult.State.缓慢;
                }

                // SuData clients show no slow message, and m requests only write it to the
                // console.
                if (!(Client is SuData))
                {
                    // !!!!有死锁的可能性（当Show时，程序已经准备关闭）！！！！
                    Mts.Async(() =>
                    {
                        if (qr.Is可忽略m)
                            Console.WriteLine("网络缓慢，等待服务器回应......");
                        else
                            Client.Prompt("网络缓慢，等待服务器回应......");
                    });
                }
            }

            public override string ToString()
            {
                // Lists the source packets of all queued items, head first.
                if (Contents.Count == 0) return "没有请求";
                else return "正在请求：" + Contents.Select(qr => qr.SourcePacket).Join(null, ",");
            }
        }
    }
}
