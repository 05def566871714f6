/*
 * Sends TransferPackets over the client socket with pooled SocketAsyncEventArgs taken from and
 * returned to the base class.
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
        /// <summary>
        /// 发送参数事件：由于只需要异步的方式发送，因此同一时间只需要有一个 SendArg，但不知是否可行？
        /// </summary>
        protected class SendArgManager : SocketBase.SendArgManagerbase
        {
            ClientSocket Client;

            public SendArgManager(ClientSocket so)
            {
                Client = so;
            }

            /// <summary>
            /// 用指定的执行器发送信息
            /// </summary>
            public bool Send(TransferPacket tp)
            {
                // Each send counts as session activity.
                Client.LastSessionTickCount = Environment.TickCount;

                SocketAsyncEventArgs e = GetFreeInstance();
                // The packet is kept on the args so the completion handler can log it.
                e.UserToken = tp;

                var buf = tp.ToBuffer();
                e.SetBuffer(buf, 0, buf.Length);

                try
                {
                    // SendAsync returns false when it completed synchronously and then raises no
                    // Completed event, so the handler is called directly; any exception makes Send
                    // return false.
                    if (!Client.Sock.SendAsync(e)) SendArgManager_Completed(Client.Sock, e);
                }
                catch (Exception ex)
                {
                    Gbl.GetExceptionMsg(ex);
                    return false;
                }
                return true;
            }

            protected override void SendArgManager_Completed(object sender, SocketAsyncEventArgs e)
            {
                if (e.LastOperation != SocketAsyncOperation.Send)
                {
                    Mts.Wait(() => Gbl.Error("在 SocketAsyncEventArgs_Completed 中，不可识别的 LastOperation：" + e.LastOperation));
                }
                else
                {
                    var tp = (TransferPacket)e.UserToken;
                    // Errors and empty sends are only reported through Prompt; the connection is
                    // not closed here.
                    if (e.SocketError != SocketError.Success)
                    {
                        var msg = "发送数据时发生 SocketError：" + e.SocketError;
                        Mts.AsyncIfRequired(() => Client.Prompt(msg));
                    }
                    else if (e.BytesTransferred <= 0)
                    {
                        var msg = "发送数据时，BytesTransferred=" + e.BytesTransferred;
                        Mts.AsyncIfRequired(() => Client.Prompt(msg));
                    }
                    else
                    {
                        Console.WriteLine("已发送：" + tp);
                    }
                }
                // The args go back to the pool in every case.
                AddFreeInstance(e);
            }
        }
    }
}
