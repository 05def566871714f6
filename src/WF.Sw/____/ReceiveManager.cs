/*
 * Keeps one receive pending on the client socket and turns the byte stream into TransferPackets.
 * Each completion is checked, appended to TotalBuffer and parsed in a loop; system packets are
 * handled here or posted to 处理系统包, and data packets are posted to 处理数据包 on the main thread.
 * Receiving starts in the constructor and is re-armed after each completion while the socket stays
 * connected and data arrived.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelsaVo
{
    partial class ClientSocket
    {
        /// <summary>
        /// 接收参数事件：由于不可预料接收到的长度与次数，因此接收数据时必须交错进行
        /// </summary>
        public class ReceiveEventArgs : SocketAsyncEventArgs
        {
            byte[] TotalBuffer;
            ClientSocket Client;

            public ReceiveEventArgs(ClientSocket so)
            {
                Client = so;
                Gbl.Assert(Client.Sock.Connected);
                // One fixed buffer of SocketBase.BufferLength bytes is reused for every receive;
                // its data is copied into TotalBuffer before the next receive.
                SetBuffer(new byte[SocketBase.BufferLength], 0, SocketBase.BufferLength);

                Completed += new EventHandler<SocketAsyncEventArgs>(ReceiveSocketAsyncEventArgs_Completed);
                RunReceiveData();
            }

            private void RunReceiveData()
            {
                bool Is挂起;
                try
                {
                    // An exception here is reported and ends the receive loop.
                    Is挂起 = Client.Sock.ReceiveAsync(this);
                }
                catch (Exception ex)
                {
                    Client.Error(Gbl.GetExceptionMsg(ex));
                    return;
                }
                // A receive that completed synchronously raises no Completed event, so the handler
                // is run directly.
                if (!Is挂起) ReceiveSocketAsyncEventArgs_Completed(Client.Sock, this);
            }

            private void ReceiveSocketAsyncEventArgs_Completed(object sender, SocketAsyncEventArgs e)
            {
                // Nothing more is read after the client is destroyed.
                if (Client.Is销毁) return;

                if (CheckErrorAsync(e))
                {
                    if (CreateTotalBuffer(e)) OnDataReceivedAsync();
                }
                else if (!Client.Sock.Connected) // 服务器忽然强行中断了连接
                {
                    // After the server drops the connection a pending query is failed with a null
                    // packet; IsQuerying is checked again on the main thread because the query may
                    // have finished meanwhile.
                    if (Client.IsQuerying)
                        Mts.Async(() => { if (Client.IsQuerying) Client.处理数据包(null); }); // 如果正在询问，那么就应该给询问一个答复
                }
                // Re-arms only while connected and the last receive carried data; a zero-byte or
                // error completion ends the loop.
                if (Client.Sock.Connected && e.BytesTransferred > 0) RunReceiveData();
            }

            private void OnDataReceivedAsync()
            {
                Client.LastSessionTickCount = Environment.TickCount;
                while (true)
                {
                    // Fewer than 8 bytes are kept until more data arrives.
                    if (TotalBuffer == null || TotalBuffer.Length < 8) return;
                    // FromBuffer takes TotalBuffer by ref, and the loop goes on while bytes
                    // remain.
                    TransferPacket tp = TransferPacket.FromBuffer(ref TotalBuffer);
                    if (tp == null)
                    {
                        Mts.Wait(() => Gbl.Error("TransferPacket.FromBuffer 返回 null"));
                        return;
                    }

                    if (tp.Is系统包)
                    {
                        // An incomplete packet waits for the next receive.
                        if (tp.Is数据长度不足) return;
                        if (tp.Is测试连接)
                        {
                            continue; // 忽略
                        }
                        else if (tp.Is正在下载资源)
                        {
                            // Only SuData clients handle the resource download notice.
                            Client.IsType<SuData>((SuData su) => su.On正在下载资源Async(tp));
                            return;
                        }
                        else if (tp.Is解释数据错误)
                        {
                            On解释数据错误Async(tp);
                            return;
                        }
                        else
                        {
                            Mts.Async(() => // 需要异步，不能堵塞
                            {
                                Client.处理系统包(tp);
                            });
                        }
                    }
                    else
                    {
                        Console.WriteLine("接收到：" + tp.Root.ToString());
                        // Data packets are posted so the receive thread never runs page code.
                        Mts.Async(() => Client.处理数据包(tp)); // 需要异步，不能堵塞
                    }
                }
            }

            protected virtual void On解释数据错误Async(TransferPacket tp)
            {
                Mts.Wait(() =>
                {
                    // Answers a parse error by sending an error feedback packet with the received
                    // message, through Mts.Wait.
                    Client.Send错误反馈(tp.SysMessage);
                });
            }

            private bool CreateTotalBuffer(SocketAsyncEventArgs e)
            {
                if (TotalBuffer == null) // 第一批数据
                {
                    // The first chunk must start with TransferPacket.DefaultHead; otherwise it is
                    // rejected and TotalBuffer stays null.
                    int head = Gbl.Bytes2Int(Buffer);
                    if (head != TransferPacket.DefaultHead)
                    {
                        Console.WriteLine("接收到非法标签头(Head=" + head.ToString("X8") + ",BufferLength=" + Buffer.Length + ")");
                        return false;
                    }

                    TotalBuffer = new byte[e.BytesTransferred];
                    Array.Copy(Buffer, TotalBuffer, e.BytesTransferred);
                    // A first chunk under 8 bytes is kept in TotalBuffer but not parsed, and the
                    // next chunk is appended to it.
                    if (TotalBuffer.Length < 8) return false; //长度可能不够
                }
                else // 追加后续数据
                {
                    // Grows by copying: 5 held bytes plus a 20-byte receive give a 25-byte buffer.
                    var nb = new byte[TotalBuffer.Length + e.BytesTransferred];
                    TotalBuffer.CopyTo(nb, 0);
                    Array.Copy(Buffer, 0, nb, TotalBuffer.Length, e.BytesTransferred);
                    TotalBuffer = nb;
                }
                return true;
            }

            private bool CheckErrorAsync(SocketAsyncEventArgs e)
            {
                //异常处理
                if (LastOperation != SocketAsyncOperation.Receive)
                {
                    Mts.Async(() => Client.Prompt("接收失败: LastOperation!=Receive"));
                    return false;
                }
                else if (e.SocketError != SocketError.Success)
                {
                    if (e.SocketError == SocketError.ConnectionReset) //如果服务器中断连接
                    {
                        // A reset by the server ends in an accidental close, reported through
                        // AccidentClosed or Error.
                        Client.CloseAccidentlyAsync("远程计算机已重置。" + Client.Name2);
                        // 由于连接的执行在主线程中运行，因此必须异步执行关闭操作以避免死锁
                    }
                    else if (e.SocketError == SocketError.OperationAborted) //用户或本段调用了连接关闭操作
                    {
                        // An abort comes from a local close, so only a normal Close is done, on
                        // the main thread, if the client is not already closed.
                        if (!Client.Is关闭) Mts.Wait(() => Client.Close());
                    }
                    else //异常状态，应切断连接
                    {
                        Client.CloseAccidentlyAsync("接收数据时发生错误(将关闭连接)：" + Client.Name2 + e.SocketError);
                    }
                    return false;
                }
                else if (e.BytesTransferred == 0) //客户端或服务器端发出关闭标志
                {
                    // Zero bytes means the peer closed the connection.
                    Client.CloseAccidentlyAsync("服务器正在主动关闭了连接。" + Client.Name2); // 远程终端主动关闭，因此不用同步Wait
                    return false;
                }
                else if (Buffer == null) //异常状态，切断连接
                {
                    Mts.Async(() => Client.Prompt("接收过程中没有数据(Buffer==null)"));
                    return false;
                }
                else return true;
            }
        }
    }
}
