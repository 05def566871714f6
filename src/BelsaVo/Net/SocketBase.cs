/*
 * Abstract socket component that sends prompts and errors to an attached ILog, or to Gbl when none
 * is set, and derives connection checks from the ordering of SocketState values. Dispose calls the
 * subclass's CloseCore only when CloseCalled has been reset to 0, and then marks the object
 * destroyed. The nested class keeps a locked queue of reusable SocketAsyncEventArgs for sending.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Diagnostics;

namespace BelsaVo.Net
{
    public abstract class SocketBase : Component
    {
        /// <summary>服务器主机：程序 .config 的 appSettings["DzMainUrl"]（一处设置），没有设置时为代码中的主机名</summary>
        public static string Host(string name) => System.Configuration.ConfigurationManager.AppSettings["DzMainUrl"] ?? name;
        /// <summary>
        /// The appSettings "DzMainUrl" value wins whenever it exists; the literal host is used only
        /// when that key is absent.
        /// </summary>
        public static string DzMainUrl { get; set; } = Host("server03.example");

        ILog messageUI;
        public ILog MessageUI
        {
            get
            {
                return messageUI;
            }
            set
            {
                // Assigning the same instance again returns here, so the component is not added to
                // a container twice.
                if (messageUI == value)
                    return;

                messageUI = value;

                var ic = messageUI as IContainer;
                if (ic == null)
                    return;


                // If the new log is a container and this component already belongs to a different
                // one, Gbl.Break is called instead of moving it.
                if (Container == null)//使用Container.Add后，Container才会有值；
                    ic.Add(this);//此语句将本类的对象纳入由 ic 把控，从而保证其生存周期
                else if (Container != ic)
                    Gbl.Break("不能重复指定容器。");
            }
        }

        public void Prompt(string msg)
        {
            if (MessageUI != null)
                MessageUI.Prompt(msg);
            else
                Gbl.Prompt(msg);
        }

        public void Error(string msg)
        {
            if (MessageUI == null)
                Gbl.Error(msg);
            else
                MessageUI.Error(msg);
        }

        public static int BufferLength = 8192;

        /// <summary>
        /// The call, including building its argument string, is dropped from non-DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        public void Debug(string msg)
        {
            Console.WriteLine("[Debug]" + msg);
        }

        [Conditional("DEBUG")]
        public void DebugOK(string lastMsg)
        {
            Console.WriteLine("[Debug]" + lastMsg + "OK");
        }



        public bool Is已连接
        {
            // These checks rely on the declared order of SocketState members, not only on exact
            // values.
            get { return Status >= SocketState.已连接; }
        }

        public bool Is正在连接
        {
            get { return Status == SocketState.正在连接; }
        }

        public bool Is已登录
        {
            get { return Status >= SocketState.已登录; }
        }

        public bool Is关闭
        {
            get { return Status <= SocketState.已关闭; }
        }

        public bool Is销毁
        {
            get { return Status == SocketState.已销毁; }
        }


        public SocketState Status = SocketState.已关闭;
        /// <summary>
        /// A value of 1 means there is nothing to close; a subclass sets it to 0 so that Dispose
        /// will close once.
        /// </summary>
        protected int CloseCalled = 1;


        protected abstract void CloseCore(string reason);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The exchange sets the flag back to 1, so a second Dispose does not call
                // CloseCore again.
                if (Interlocked.CompareExchange(ref CloseCalled, 1, 0) == 0)
                {
                    if (Wf.Mts.InvokeRequired)
                        Wf.Mts.Wait(() =>
                        {
                            CloseCore(null);
                        });
                    else
                        CloseCore(null);
                }
                // The status becomes 已销毁 even when CloseCore was skipped.
                Status = SocketState.已销毁;
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// GetFreeInstance hands out a queued instance or a new one, and AddFreeInstance takes it
        /// back; Dispose frees only the instances still in the queue.
        /// </summary>
        protected abstract class SendArgManagerbase
        {
            protected Queue<SocketAsyncEventArgs> UsableInstances = new Queue<SocketAsyncEventArgs>();

            protected abstract void SendArgManager_Completed(object sender, SocketAsyncEventArgs e);

            public void Dispose()
            {
                lock (UsableInstances)
                {
                    while (UsableInstances.Count > 0)
                    {
                        var e = UsableInstances.Dequeue();
                        e.Dispose();
                    }
                }
            }

            protected void AddFreeInstance(SocketAsyncEventArgs item)
            {
                lock (UsableInstances)
                {
                    // A duplicate is reported through Gbl.Error, and the item is then queued
                    // anyway.
                    if (UsableInstances.Contains(item))
                        Gbl.Error("重用 SocketAsyncEventArgs 时，item已存在于列表中！");

                    item.UserToken = null;//确保参数能够被GC掉
                    UsableInstances.Enqueue(item);
                }
            }

            protected SocketAsyncEventArgs GetFreeInstance()
            {
                lock (UsableInstances)
                {
                    if (UsableInstances.Count > 0)
                        return UsableInstances.Dequeue();

                    var e = new SocketAsyncEventArgs();
                    // The handler is attached only at creation, so a reused instance keeps a
                    // single subscription.
                    e.Completed += SendArgManager_Completed;
                    return e;
                }
            }
        }
    }
}
