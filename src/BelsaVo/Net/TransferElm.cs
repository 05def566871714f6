/*
 * Builds and parses the binary frames exchanged over the network. TransferElm is an element whose
 * command comes from its Cmd attribute or its node name, and the command's first letter and
 * affixes classify it. A TransferPacket is either a system control packet, identified only by
 * SysKey and an optional message, or a wrapper around a TransferElm with optional binary data.
 * ToBuffer writes a 4-byte DefaultHead, a 4-byte length, the encrypted XML, and then the binary
 * data. FromBuffer reverses this on a receive buffer passed by ref. It returns placeholder system
 * packets when bytes are still missing and leaves any following bytes in the buffer for the next
 * call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

namespace BelsaVo.Net
{
    public class TransferElm : PkElm
    {
        public TransferElm(Builder bb) : base(bb)
        {

        }
        public string Cmd
        {
            get
            {
                // Falls back to the element name when no Cmd attribute is present.
                return Attr("Cmd") ?? NodeName;
            }
        }
        public bool IsQuery
        {
            get
            {
                // A first letter from m to q marks a query. An empty Cmd makes the indexer throw.
                switch (Cmd[0])
                {
                    case 'm':
                    case 'n':
                    case 'o':
                    case 'p':
                    case 'q':
                        return true;
                    default:
                        return false;
                }
            }
        }
        public bool Is成功
        {
            get
            {
                return Cmd.EndsWith("成功") || Cmd.StartsWith("=");
            }
        }
        public bool Is失败
        {
            get
            {
                return Cmd.EndsWith("失败") || Cmd.StartsWith("?");
            }
        }
    } //	end of class

    public class TransferPacket
    {
        public static string currentID;
        /// <summary>
        /// Written as the first four bytes of every frame. FromBuffer checks it at the start of the
        /// buffer and at the start of any leftover bytes.
        /// </summary>
        public static int DefaultHead = 0x47575856;

        public TransferElm Root;
        internal string SysKey;
        internal string SysMessage;

        public bool Is系统包
        {
            get
            {
                // Only the private constructor leaves Root null. Packets built around a
                // TransferElm get SysKey "Packet".
                return Root==null;
            }
        }
        public bool Is登录请求
        {
            get
            {
                return SysKey=="c登录请求";
            }
        }
        public bool Is错误反馈
        {
            get
            {
                return SysKey=="c错误反馈";
            }
        }
        public bool Is测试连接
        {
            get
            {
                return SysKey == "测试连接";
            }
        }
        public bool Is退出
        {
            get
            {
                return SysKey == "退出";
            }
        }
        public bool Is正在下载资源
        {
            get
            {
                return SysKey == "正在下载资源";
            }
        }
        public bool Is解释数据错误
        {
            get
            {
                return SysKey == "解释数据错误";
            }
        }
        public bool Is数据长度不足
        {
            get
            {
                return SysKey=="数据长度不足";
            }
        }

        // ================== static making

        public static TransferPacket 错误反馈(string msg)
        {
            return new TransferPacket("c错误反馈", msg);
        }

        public static TransferPacket 登录请求_Reconnect()
        {
            // 登录请求 builds a new packet on every read, so the prefix affects only this instance.
            var pkt = 登录请求; pkt.SysMessage = "(Reconnect)" + pkt.SysMessage; return pkt;
        }

        public static TransferPacket 登录请求附丹朱号(string dzid)
        {
            if (dzid==null) return 登录请求;
            // Sets the 编号 attribute to dzid only while the login token is built, then writes back
            // the value Wf.User.Code held before.
            var code = Wf.User.Code; Wf.User.Info.SetAttr("编号", dzid); var pkt=登录请求; Wf.User.Info.SetAttr("编号", code); return pkt;
        }

        public static TransferPacket 登录请求
        {
            get
            {
                // Token format is key|name|version, with |code appended when the user is logged
                // in.
                var token = Def.ProductKey + "|" + Def.ProductName + "|" + Def.ProductVersion;
                if (Wf.User.Is已登录) token += "|" + Wf.User.Code;
                return new TransferPacket("c登录请求", token);
            }
        }
        public static TransferPacket 测试连接
        {
            get 
            { 
                return new TransferPacket("测试连接", null); 
            }
        }
        public static TransferPacket 退出
        {
            get
            {
                return new TransferPacket("退出", null);
            }
        }
        public static TransferPacket 正在下载资源(int dataLength, int packetLen)
        {
            return new TransferPacket("正在下载资源", dataLength + "/" + packetLen);
        }
        public static TransferPacket 解释数据错误(string errorMsg)
        {
            return new TransferPacket("解释数据错误", errorMsg);
        }
        public static TransferPacket 数据长度不足(string sysMsg)
        {
            return new TransferPacket("数据长度不足",sysMsg);
        }

        public static TransferPacket 客户端已连接(string sysMsg)
        {
            return new TransferPacket("c客户端已连接", sysMsg);
        }
        public static TransferPacket 客户端已关闭(string socketID)
        {
            return new TransferPacket("c客户端已关闭", socketID);
        }

        private TransferPacket(string sysKey, string sysMsg)
        {
            SysKey = sysKey; SysMessage = sysMsg;
        }

        public TransferPacket(TransferElm root) : this("Packet", null)
        {
            Root = root;
        }

        public byte[] ToBuffer()
        {
            // The outer element is named after SysKey, and the wrapped element becomes its child.
            var xb = PkElm.Load(SysKey);
            if (SysMessage != null) xb.SetAttr("Message", SysMessage);

            if (Root != null)
            {
                int dataLength = 0;
                xb.Append(Root);
                xb.SetAttr("Cmd", Root.Cmd); // Root.NodeName 只能作用于本地,不能让服务器认识
                if (Root.Doc.BinaryData != null)
                {
                    dataLength = Root.Doc.BinaryData.Length;
                    xb.SetAttr("DataLen", dataLength.ToString());
                }

                var xbytes = Crypto2.EncryptToBytes(xb.OuterXml);
                // Example: 40 encrypted bytes and 10 data bytes give a 58-byte frame. Bytes 0–3
                // hold the head, 4–7 hold 40, 8–47 hold the text, and 48–57 hold the data.
                var buff = new byte[8 + xbytes.Length + dataLength];
                DefaultHead.ToBytes().CopyTo(buff, 0);
                xbytes.Length.ToBytes().CopyTo(buff, 4);
                xbytes.CopyTo(buff, 8);
                if (Root.Doc.BinaryData!=null) Root.Doc.BinaryData.CopyTo(buff, 8 + xbytes.Length);
                return buff;
            }
            else
            { // 系统控制包，其中没有Root节点
                var xbytes = Crypto2.EncryptToBytes(xb.OuterXml);
                var buff = new byte[8 + xbytes.Length];
                DefaultHead.ToBytes().CopyTo(buff, 0);
                xbytes.Length.ToBytes().CopyTo(buff, 4);
                xbytes.CopyTo(buff, 8);
                return buff;
            }
        }

        public static TransferPacket FromBuffer(ref byte[] data)
        {
            if (data != null && data.Length >= 8 && data.ToInt(0) == DefaultHead)
            {
                // ok
            }
            else 
            {
                throw Gbl.Exception("调用 TransferPacket.FromBuffer 非法！");
            }

            int textLength = data.ToInt(4);
            if (textLength < 0) throw Gbl.Exception("控制文本长度非法！textLength=" + textLength);
            // Text not fully received: data is left untouched and a placeholder reporting
            // received/needed bytes is returned.
            if (data.Length - 8 < textLength) return 数据长度不足(data.Length + "/" + textLength);

            string xText = Crypto2.DecryptFromBytes(data, 8, textLength);
            if (xText == null) throw Gbl.Exception("控制文本解码错！textLength=" + textLength);

            var xb = PkElm.Load(xText);
            int dataLength = xb.Int("DataLen");
            // Bounds DataLen so that computing 8 + textLength + dataLength cannot overflow int.
            if (dataLength < 0 || dataLength > int.MaxValue - 8 - textLength) throw Gbl.Exception("数据长度非法！DataLen=" + dataLength);
            int packetLen = 8 + textLength + dataLength;
            // Example: 100 bytes held of a 250-byte frame returns 正在下载资源 with message "100/250",
            // and data is unchanged.
            if (packetLen > data.Length) return 正在下载资源(data.Length, packetLen);

            TransferPacket packet = null;
            // An outer element without children is a system packet whose key is the element name.
            if (xb.Count==0)
            {
                packet = new TransferPacket(xb.NodeName, xb.Attr("Message"));
            }
            else
            {
                var xElm = PkElm.Load<TransferElm>(xb.FirstChild.OuterXml);
                packet = new TransferPacket(xElm);
                // The check runs only when the outer element carries a Cmd attribute.
                if (xElm.Cmd != xb.Attr("Cmd") && xb.HasAttr("Cmd"))
                {
                    // 以Root节点的名字为使用的Cmd. 这是HTML结构的特点.
                    throw Gbl.Exception("Cmd不匹配: " + xElm.Cmd + " 和 " + xb.Attr("Cmd"));
                }
                if (dataLength > 0)
                {
                    xElm.Doc.BinaryData = new byte[dataLength];
                    System.Array.Copy(data, 8 + textLength, xElm.Doc.BinaryData, 0, dataLength);
                }
            }

            // Message is copied for data packets as well as system packets.
            if (xb.HasAttr("Message")) packet.SysMessage = xb.Attr("Message");
            // The frame used the whole buffer, so nothing is left for the next call.
            if (data.Length == packetLen) 
            {
                data = null; // 小包
            } 
            else 
            { // 处理粘包的情况
                byte[] theRest = new byte[data.Length - packetLen];
                System.Array.Copy(data, packetLen, theRest, 0, theRest.Length);
                // With fewer than four leftover bytes the head cannot be read yet, so it is
                // treated as valid.
                int head = theRest.Length < 4 ? DefaultHead : theRest.ToInt(0);
                if (head != DefaultHead) 
                {
                    // The buffer is cleared before throwing, so bad bytes are not parsed again.
                    data = null;
                    throw Gbl.Exception("包后非法标签头(Head=" + head.ToString("X8") + ")");
                }
                data = theRest;
            }
            return packet;
        }
        public override string ToString()
        {
            if (Root == null)
            {
                // System packets print as key(message), for example 数据长度不足(100/250).
                return SysKey + (SysMessage==null ? null : "(" + SysMessage + ")");
            }
            return Root.ToString();
        }
    } // end of class

} // end of namespace
