/*
 * Frames and unframes client-server packets and wraps one client socket's typed queries. A
 * TransferPacket either carries a TransferElm tree (Root) with optional binary data, or is a
 * system packet known only by SysKey and SysMessage. ToBuffer writes a head value, the encrypted
 * header length, the header and the binary bytes, and FromBuffer reads one such frame from the
 * front of a receive buffer, reporting incomplete input as system packets. WpData builds a command
 * element for each query and hands it to the inherited Query with a callback that converts the
 * reply into a Pk wrapper class.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BelsaVo
{
    [Serializable]
    public class TransferElm : PkElm
    {
        /// <summary>
        /// The command is the Cmd attribute when present, otherwise the element's own node name.
        /// </summary>
        public string Cmd { get { return Attr("Cmd") ?? NodeName; } }
        public bool IsQuery { get { var s = Cmd[0]; return (('m' <= s && s <= 'q') || s != 's'); } }
        /// <summary>
        /// A reply counts as a success either by a trailing 成功 or by a leading "="; Is失败 uses 失败 or
        /// a leading "?".
        /// </summary>
        public bool Is成功 { get { return Cmd.EndsWith("成功") || Cmd.StartsWith("="); } }
        public bool Is失败 { get { return Cmd.EndsWith("失败") || Cmd.StartsWith("?"); } }
    }

    [Serializable]
    public sealed class TransferPacket
    {
        public static string currentID;
        /// <summary>
        /// Written as the first four bytes of every frame and checked by FromBuffer at the start of
        /// the buffer and after each consumed packet.
        /// </summary>
        public static int DefaultHead = 0x47575856;

        public TransferElm Root;
        internal string SysKey, SysMessage;

        /// <summary>
        /// Data packets also receive SysKey "Packet" from their constructor, so a null Root, not
        /// SysKey, is what marks a system packet.
        /// </summary>
        public bool Is系统包 { get { return Root == null; } }

        public bool Is登录请求 { get { return SysKey == "c登录请求"; } }
        public bool Is错误反馈 { get { return SysKey == "c错误反馈"; } }
        public bool Is测试连接 { get { return SysKey == "测试连接"; } }
        public bool Is退出 { get { return SysKey == "退出"; } }
        public bool Is正在下载资源 { get { return SysKey == "正在下载资源"; } }
        public bool Is解释数据错误 { get { return SysKey == "解释数据错误"; } }
        public bool Is数据长度不足 { get { return SysKey == "数据长度不足"; } }

        public static TransferPacket 错误反馈(string msg) { return new TransferPacket("c错误反馈", msg); }
        /// <summary>
        /// Takes a fresh login packet and puts "(Reconnect)" in front of its message, giving for
        /// example "(Reconnect)key|name|version".
        /// </summary>
        public static TransferPacket 登录请求_Reconnect() { var p = 登录请求; p.SysMessage = "(Reconnect)" + p.SysMessage; return p; }
        /// <summary>
        /// With a null dzid this is the plain login packet. Otherwise 编号 is set to dzid only while
        /// the packet is built, and then the value that Code held before is written back.
        /// </summary>
        public static TransferPacket 登录请求附丹朱号(string dzid)
        {
            if (dzid == null) return 登录请求;
            else
            {
                var oldCode = Wf.User.Code;
                Wf.User.Info.SetAttr("编号", dzid);

                var rs = 登录请求;

                Wf.User.Info.SetAttr("编号", oldCode);
                return rs;
            }
        }

        public static TransferPacket 登录请求
        {
            get
            {
                // The message is "ProductKey|ProductName|ProductVersion", with "|Code" appended
                // only when the user is logged in.
                var s = Def.ProductKey + "|" + Gbl.ProductName + "|" + Gbl.ProductVersion;
                if (Wf.User.Is已登录) s += "|" + Wf.User.Code;
                return new TransferPacket("c登录请求", s);
            }
        }

        public static TransferPacket 测试连接 { get { return new TransferPacket("测试连接", null); } }
        public static TransferPacket 退出 { get { return new TransferPacket("退出", null); } }
        public static TransferPacket 正在下载资源(int dataLength, int packetLen) { return new TransferPacket("正在下载资源", dataLength + "/" + packetLen); }
        public static TransferPacket 解释数据错误(string errorMsg) { return new TransferPacket("解释数据错误", errorMsg); }
        public static TransferPacket 数据长度不足(string sysMsg) { return new TransferPacket("数据长度不足", sysMsg); }
        public static TransferPacket 客户端已连接(string sysMsg) { return new TransferPacket("c客户端已连接", sysMsg); }
        public static TransferPacket 客户端已关闭(string socketID) { return new TransferPacket("c客户端已关闭", socketID); }

        private TransferPacket(string sysKey, string sysMsg)
        {
            SysKey = sysKey;
            SysMessage = sysMsg;
        }
        public TransferPacket(TransferElm root) : this("Packet", null) { this.Root = root; }

        /// <summary>
        /// Frame layout: head value, header length, encrypted XML header, then DataLen bytes of
        /// binary data. For example, a 100-byte header with 50 data bytes gives a 158-byte buffer
        /// with the data starting at offset 108.
        /// </summary>
        public byte[] ToBuffer()
        {
            //packet
            var o = PkElm.LoadBuilder(SysKey);
            if (SysMessage != null)
                o.SetAttr("Message", SysMessage);

            //data ======================================
            int dataLen = 0;
            byte[] buffer;
            if (Root != null)
            {
                // Nesting Root inside the SysKey element and copying its Cmd and DataLen onto the
                // outer element lets FromBuffer find the data length and check the command before
                // reading the child.
                o.Import(Root);
                o.SetAttr("Cmd", Root.Cmd);

                if (Root.Doc.BinaryData != null)
                {
                    dataLen = Root.Doc.BinaryData.Length;
                    o.SetAttr("DataLen", dataLen.ToString());
                }

                var headerMsg = Crypto2.EncryptToBytes(o.OuterXml);

                buffer = new byte[8 + headerMsg.Length + dataLen];
                Gbl.Int2Bytes(DefaultHead).CopyTo(buffer, 0);
                Gbl.Int2Bytes(headerMsg.Length).CopyTo(buffer, 4);
                headerMsg.CopyTo(buffer, 8);
                if (Root.Doc.BinaryData != null) Root.Doc.BinaryData.CopyTo(buffer, 8 + headerMsg.Length);
            }
            else
            {
                // A system packet has no child and no binary part, so its frame ends right after
                // the header.
                var headerMsg = Crypto2.EncryptToBytes(o.OuterXml);
                buffer = new byte[8 + headerMsg.Length];
                Gbl.Int2Bytes(DefaultHead).CopyTo(buffer, 0);
                Gbl.Int2Bytes(headerMsg.Length).CopyTo(buffer, 4);
                headerMsg.CopyTo(buffer, 8);
            }

            return buffer;
        }

        /// <summary>
        /// Reads one frame from the front of data. When the header or the binary part is still
        /// incomplete, it returns a 数据长度不足 or 正在下载资源 system packet and leaves data untouched, so
        /// the caller can wait for more bytes and retry. A bad head value throws.
        /// </summary>
        public static TransferPacket FromBuffer(ref byte[] data)
        {
            if (!(data != null && data.Length >= 8 && Gbl.Bytes2Int(data) == DefaultHead))
            {
                throw Gbl.Exception("调用 TransferPacket.FromBuffer 非法！");
            }

            int len = Gbl.Bytes2Int(data, 4);

            // Example: 120 bytes received with len 200 need 208 bytes, so the result is 数据长度不足
            // with message "120/200".
            if (data.Length < len + 8) return 数据长度不足(data.Length + "/" + len);

            string s = Crypto2.DecryptFromBytes(data, 8, len);
            if (s == null) throw Gbl.Exception("控制文本解码错！textLength=" + len);

            var o = PkElm.LoadXml(s);
            int dataLen = o.Int("DataLen");

            int tail = 8 + len + dataLen;
            // Example: len 100 and DataLen 30 give a tail of 138, so with 120 bytes received the
            // result is 正在下载资源 "120/138".
            if (tail > data.Length) return 正在下载资源(data.Length, tail);

            var rs = (TransferPacket)null;
            // A header element with no children is a system packet, and its node name becomes
            // SysKey.
            if (o.Count == 0)
            {
                rs = new TransferPacket(o.NodeName, o.Attr("Message"));
            }
            else
            {
                var r = PkElm.LoadXml<TransferElm>(o.FirstChild.OuterXml, null);
                rs = new TransferPacket(r);
                // The check applies only when the header carries Cmd, as frames written by
                // ToBuffer for data packets do.
                if (r.Cmd != o.Attr("Cmd") && o.HasAttr("Cmd"))
                {
                    throw Gbl.Exception("Cmd不匹配: " + r.Cmd + " 和 " + o.Attr("Cmd"));
                }

                if (dataLen > 0)
                {
                    r.Doc.BinaryData = new byte[dataLen];
                    Array.Copy(data, 8 + len, r.Doc.BinaryData, 0, dataLen);
                }
            }

            // This restores the message for data packets, whose constructor leaves SysMessage
            // null.
            if (o.HasAttr("Message")) rs.SysMessage = o.Attr("Message");

            // Consumed bytes are cut off. data becomes null when exactly one frame was present;
            // otherwise the rest must begin with the head value. A remainder shorter than four
            // bytes is kept without that check.
            if (data.Length == tail) data = null;
            else
            {
                var newData = new byte[data.Length - tail];
                Array.Copy(data, tail, newData, 0, newData.Length);

                int head = newData.Length >= 4 ? Gbl.Bytes2Int(newData) : DefaultHead;
                if (head != DefaultHead)
                {
                    data = null;
                    throw Gbl.Exception("包后非法标签头(Head=" + head.ToString("X8") + ")");
                }
                data = newData;
            }

            return rs;
        }


        public override string ToString()
        {
            // Data packets show their Root. System packets show SysKey, with the message in
            // parentheses when there is one.
            return Root != null ? Root.ToString() : (SysKey + (SysMessage == null ? null : "(" + (SysMessage) + ")"));
        }
    }


    public class WpData : ClientSocket
    {
        public event Action<PkElm> On账号重复登录;

        public WpData(PageMngBase page)
            : base(page, 4463)
        {
        }

        void Run账号重复登录(PkElm rv)
        {
        }

        /// <summary>
        /// The base handler runs first. After that, every Cmd other than s账号重复登录 throws.
        /// </summary>
        public override void OnPacketReceived(TransferElm rv)
        {
            base.OnPacketReceived(rv);
            switch (rv.Cmd)
            {
                case "s账号重复登录":
                    Gbl.Call(On账号重复登录, rv);
                    break;
                default:
                    throw Gbl.Exception();
            }
        }

        public class YpContent : IPacketData
        {
            public int ID;
            public string 所属课程;
            public Res8 r内容;
            public string 名称;
            public int 题目数量;
            public bool Is认证;
            public bool Is只读 = false;
            public int 水平;
            public string Sgf;
            public DateTime 时间;

            /// <summary>
            /// The display name comes from the 备注 attribute here, while YcContent reads 名称.
            /// DateTime.Parse throws when 时间 is missing or not parseable.
            /// </summary>
            void IPacketData.GetFromPacket(PkElm rv)
            {
                ID = rv.Int("ID");
                所属课程 = rv.Attr("所属课程");
                r内容 = (Res8)rv.Attr("r内容");
                名称 = rv.Attr("备注");
                题目数量 = rv.Int("数量");
                Is认证 = rv.Bool("Is认证");
                水平 = rv.Int("i水平");
                时间 = DateTime.Parse(rv.Attr("时间"));

                // Runs after r内容 has been cast from its attribute text, so the Sgf text is read
                // from that resource.
                Sgf = r内容.ReadText();
            }
        }

        public class YcSchool : IPacketData
        {
            public GsList<YcContent> 课件List;
            public bool Is只读;

            void IPacketData.GetFromPacket(PkElm rv)
            {
            }
        }
        public class YcContent : IPacketData, IPacketSource
        {
            public int ID;
            public string 所属课程;
            public Res8 r内容;
            public string Sgf;
            public string 名称;
            public int 水平;
            public bool Is认证;
            public DateTime 时间;

            public List<ResUploadByte> Mp3List = new List<ResUploadByte>();

            void IPacketData.GetFromPacket(PkElm rv)
            {
                ID = rv.Int("ID");
                名称 = rv.Attr("名称");
                所属课程 = rv.Attr("所属课程");
                r内容 = (Res8)rv.Attr("r内容");
                Sgf = r内容.ReadText();
                // Uses the overload with a default of 0 for 水平, unlike YpContent.
                水平 = rv.Int("i水平", 0);
                Is认证 = rv.Bool("Is认证");
                时间 = DateTime.Parse(rv.Attr("时间"));
            }
            public void SetToPacket(PkElm pk)
            {
            }

            public void Save(WpData wp, Action callbackIfSuccess, Action<string> callbackIfFail = null)
            {
            }

            public void 修改课件(WpData wp, Action callbackIfSuccess, Action<string> callbackIfFail = null)
            {
            }

            private void 上传内嵌资源(string 需上传的内嵌资源, Action callbackIfSuccess, Action<string> callbackIfFail)
            {
            }
            private void 上传内嵌资源_Core(List<ResUploadByte> list, int count, Action callbackIfSuccess, Action<string> callbackIfFail)
            {
            }

            public override string ToString()
            {
                // Appends the course only when 所属课程 is not null, for example "名称,所属课程=X".
                return 名称 + (所属课程 == null ? null : ",所属课程=" + 所属课程);
            }
        }

        public class Pk校验课件资源 : PkElm
        {
            public string 需上传的内嵌资源
            {
                get { return Attr("需上传的内嵌资源"); }
            }
        }

        public class Pk获取指定的对局 : PkElm
        {
            public Res8 r内容
            {
                get { return (Res8)Attr("r内容"); }
            }
        }

        public class Pk获取缓存评测结果 : PkElm
        {
        }

        public class Pk随机装载评测题目 : PkElm
        {
            public PkElm 课件
            {
                // Returns the element found at path "Ware" within the reply.
                get { return ByPath("Ware"); }
            }
        }

        public class Pk装载签到题目 : PkElm
        {
            public string Sgf { get { return Attr("Sgf"); } }
        }

        //====================================================================

        //BeginQuery接口 ------------------------------------------------------------------------------

        public void Query提交答题结果(string r题目, string 序号, bool Is答对, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            // Each query's node name is its command: Cmd falls back to it, and ToBuffer copies it
            // to the header.
            TransferElm q = PkElm.LoadBuilder<TransferElm>("q提交答题结果");
            q.SetAttr("r题目", r题目);
            q.SetAttr("序号", 序号);
            // False passes null rather than a value, so only a correct answer is sent as "T".
            q.SetAttr("Is答对", Is答对 ? "T" : null);

            // The success lambda forwards the raw reply. Failures go to callbackIfFail, which
            // callers may leave null.
            Query(q, (rv) => Gbl.Call(callback, rv), callbackIfFail);
        }

        public void Query校验课件资源(string 内嵌资源, Action<Pk校验课件资源> callback, Action<string> callbackIfFail = null)
        {
            TransferElm q = PkElm.LoadBuilder<TransferElm>("q校验课件资源");
            q.SetAttr("内嵌资源", 内嵌资源);
            // The reply is converted into the Pk校验课件资源 wrapper so the callback can read 需上传的内嵌资源
            // directly.
            Query(q, (rv) => Gbl.Call(callback, rv.Convert<Pk校验课件资源>()), callbackIfFail);
        }


        public void Query获取指定的对局(string 对局号, Action<Pk获取指定的对局> callback, Action<string> callbackIfFail = null)
        {
            // Unlike the other queries, this command name starts with "n".
            TransferElm q = PkElm.LoadBuilder<TransferElm>("n获取指定的对局");

            q.SetAttr("对局号", 对局号);
            Query(q, (rv) => Gbl.Call(callback, rv.Convert<Pk获取指定的对局>()), callbackIfFail);
        }


        public void Query提交错题反馈意见(string 题目Rid, int i位置, string 答题结果, string 反馈意见, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm q = PkElm.LoadBuilder<TransferElm>("q提交错题反馈意见");
            q.SetAttr("题目Rid", 题目Rid);
            q.SetInt("i位置", i位置);
            q.SetAttr("答题结果", 答题结果);
            q.SetAttr("反馈意见", 反馈意见);

            Query(q, (rv) => Gbl.Call(callback, rv), callbackIfFail);
        }



        public void Query缓存评测结果(PkElm o评测结果, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm q = PkElm.LoadBuilder<TransferElm>("q缓存评测结果");
            // The complete XML of o评测结果, including its own root, is placed inside a new o评测结果
            // child.
            q.Append("o评测结果").InnerXml = o评测结果.OuterXml;
            Query(q, (rv) => Gbl.Call(callback, rv), callbackIfFail);
        }


        public void Query获取缓存评测结果(Action<Pk获取缓存评测结果> callback, Action<string> callbackIfFail = null)
        {
            TransferElm q = PkElm.LoadBuilder<TransferElm>("q获取缓存评测结果");
            Query(q, (rv) => Gbl.Call(callback, rv.Convert<Pk获取缓存评测结果>()), callbackIfFail);
        }



        public void Query随机装载评测题目(string 当前等级, Action<Pk随机装载评测题目> callback, Action<string> callbackIfFail = null)
        {
            TransferElm q = PkElm.LoadBuilder<TransferElm>("q随机装载评测题目");

            q.SetAttr("当前等级", 当前等级);
            // The callback receives the reply as Pk随机装载评测题目, whose 课件 property reads the Ware
            // element.
            Query(q, (rv) => Gbl.Call(callback, rv.Convert<Pk随机装载评测题目>()), callbackIfFail);
        }



        public void Query装载签到题目(string 题目等级, Action<Pk装载签到题目> callback, Action<string> callbackIfFail = null)
        {
            TransferElm q = PkElm.LoadBuilder<TransferElm>("q装载签到题目");
            q.SetAttr("题目等级", 题目等级);

            // The callback receives the reply as Pk装载签到题目, which exposes its Sgf attribute.
            Query(q, (rv) => Gbl.Call(callback, rv.Convert<Pk装载签到题目>()), callbackIfFail);
        }
    }
}
