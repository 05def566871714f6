/*
 * Wraps a socket client (ClientSocket) in request helpers and a downloader for resources and the
 * resources they embed. Each Query method loads a named request element, fills in attributes or
 * binary data, sends it through the inherited Query and converts the reply to a typed PkElm
 * subclass. The async variants await that same callback flow through Mts.Cb2Task and turn a
 * reported failure into an exception. The nested DownloadItem builds a tree from a resource's
 * text. It first fetches and parses sgf/svg text, then fetches the missing leaf resources in one
 * request or in batches, and finally writes the text back. The whole tree shares one private
 * SuData, and only the root closes it. The static Load methods are the entry points, and they skip
 * network work when nothing is missing.
 */
namespace BelsaVo.Net {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;
    using BelsaVo.Wf;
    using static Gbl;
    using static Regex;
    /// <summary>
    /// Adds no socket handling of its own: Query, Call, Close, Page and the completion hook come
    /// from ClientSocket, and this class only builds requests and reads replies.
    /// </summary>
    public class SuData : ClientSocket {
        /// <summary>
        /// Receives a 0..1 fraction from On正在下载资源Async. LoadList分开多次 swaps in a wrapper that
        /// rescales it to progress across all batches.
        /// </summary>
        public Action<float> DisplayPercent;

        /// <summary>
        /// Static, so every instance hands the same single-entry table to the base class through
        /// the Reserve_DnsList override below.
        /// </summary>
        private static Dict<int> Su_Reserve_DnsList = new Dict<int>()
         {
            {"server01.example", 160},
         };

        protected override Dict<int> Reserve_DnsList
        {
            get { return Su_Reserve_DnsList; }
        }

        /// <summary>
        /// When true, each successful reply hides Page.Loading. DownloadItem sets it false on its
        /// shared client so the overlay stays up until Run列表 or RunRid hides it once at the end.
        /// </summary>
        private bool Is刷新Layer = true;
        /// <summary>
        /// The only extra state, DisplayPercent and Is刷新Layer, is set afterwards through object
        /// initializers, as DownloadItem and Load do.
        /// </summary>
        public SuData(PageMngBase page) : base(page, 4432)
        {
        }

        #region Notify

        /// <summary>
        /// SysMessage must be two integers split by '/'; int.Parse throws otherwise. For
        /// "30000/120000" the handler receives 0.25. The division is done in float, so a packet
        /// length of 0 yields infinity or NaN instead of throwing.
        /// </summary>
        public virtual void On正在下载资源Async(TransferPacket tp)
        {
            var a = tp.SysMessage.Split('/');
            var dataLength = int.Parse(a[0]);
            var packetLen = int.Parse(a[1]);
            if (DisplayPercent != null)
            {
                // The fraction is computed and reported inside Mts.Invoke, not on the calling
                // thread.
                Mts.Invoke(() =>
                {
                    float pc = dataLength / (float)packetLen;
                    DisplayPercent(pc);
                });
            }
        }

        /// <summary>
        /// A null packet or a failed root goes straight to base handling, with no UI reset and no
        /// callback here. On success the loading overlay and cursor are reset before the callback
        /// runs, so the callback can show new ones.
        /// </summary>
        protected override void On请求完成(ClientSocket.QueryWorkerQueue.QueryResult qr, TransferPacket tp)
        {
            if (tp == null || tp.Root.Is失败)
            {
                base.On请求完成(qr, tp);
                return;
            }
            if (Page != null)
            {
                if (Is刷新Layer && Page.Loading != null)
                    Page.Loading.Visible = false;
                // Ends only the cursor style recorded on the query result, Starting or Wait; any
                // other state leaves the cursor alone.
                if (qr.鼠标Status == ClientSocket.QueryWorkerQueue.QueryResult鼠标State.已显示Starting光标)
                    Page.Cursor.EndStarting();
                else if (qr.鼠标Status == ClientSocket.QueryWorkerQueue.QueryResult鼠标State.已显示Wait光标)
                    Page.Cursor.EndWait();
            }
            qr.OnQueryCallback(tp);
        }

        #endregion Notify

        #region Query

        /// <summary>
        /// Shows the pattern every callback-style method below follows: load the named template,
        /// set attributes, then Query with a success lambda that converts the reply and passes it
        /// through Call. callbackIfFail goes through unchanged.
        /// </summary>
        public void Query获取资源8(string ResKey, Action<Pk获取资源8> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q获取资源8");
            elm.SetAttr("ResKey", ResKey);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk获取资源8>());
            }, callbackIfFail);
        }

        /// <summary>
        /// Cb2Task completes with the converted reply, or with null when the failure callback
        /// fires. Only then is the recorded message thrown.
        /// </summary>
        public async Task<Pk获取资源Ht> Query获取资源Ht(string ResKey)
        {
            string fail = null;
            Pk获取资源Ht result = await Mts.Cb2Task<Pk获取资源Ht>(cb =>
            {
                var elm = PkElm.Load<TransferElm>("q获取资源Ht");
                elm.SetAttr("ResKey", ResKey);
                Query(elm, rv =>
                {
                    cb(rv.Convert<Pk获取资源Ht>());
                }, err => { fail = err ?? string.Empty; cb(null); });
            });
            if (fail != null)
                throw new Exception(fail);
            return result;
        }

        /// <summary>
        /// 资源list is a comma-joined list of resource keys; LoadList一次 builds it with
        /// list.Join(null, ","). Failure handling matches Query获取资源Ht.
        /// </summary>
        public async Task<Pk获取资源列表Ht> Query获取资源列表Ht(string 资源list)
        {
            string fail = null;
            Pk获取资源列表Ht result = await Mts.Cb2Task<Pk获取资源列表Ht>(cb =>
            {
                var elm = PkElm.Load<TransferElm>("q获取资源列表Ht");
                elm.SetAttr("资源list", 资源list);
                Query(elm, rv =>
                {
                    cb(rv.Convert<Pk获取资源列表Ht>());
                }, err => { fail = err ?? string.Empty; cb(null); });
            });
            if (fail != null)
                throw new Exception(fail);
            return result;
        }

        public void Query同步系统资源(PkList l系统资源, Action<Pk同步系统资源> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q同步系统资源");
            // The request body is the list's inner XML rather than attributes.
            elm.InnerXml = l系统资源.InnerXml;
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk同步系统资源>());
            }, callbackIfFail);
        }

        public void Query校验需上传的资源(string 资源列表, Action<Pk校验需上传的资源> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q校验需上传的资源");
            elm.SetAttr("资源列表", 资源列表);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk校验需上传的资源>());
            }, callbackIfFail);
        }

        /// <summary>
        /// Same payload as Query校验需上传的资源; only the template name and reply type differ.
        /// </summary>
        public void Query校验需上传的资源New(string 资源列表, Action<Pk校验需上传的资源New> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q校验需上传的资源New");
            elm.SetAttr("资源列表", 资源列表);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk校验需上传的资源New>());
            }, callbackIfFail);
        }

        /// <summary>
        /// The raw reply PkElm goes to the callback with no conversion, as in the other upload
        /// methods.
        /// </summary>
        public void Query上传文本资源(string Rid, string 内容, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q上传文本资源");
            elm.SetAttr("Rid", Rid);
            elm.SetAttr("内容", 内容);
            Query(elm, rv =>
            {
                Call(callback, rv);
            }, callbackIfFail);
        }

        public void Query上传字节资源(string Rid, byte[] a内容, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q上传字节资源");
            elm.SetAttr("Rid", Rid);
            // Byte content goes through SetBinary instead of a string attribute.
            elm.SetBinary("a内容", a内容);
            Query(elm, rv =>
            {
                Call(callback, rv);
            }, callbackIfFail);
        }

        /// <summary>
        /// Same payload as Query上传字节资源, sent under a different template name.
        /// </summary>
        public void Query上传字节资源_云服务器(string Rid, byte[] a内容, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q上传字节资源_云服务器");
            elm.SetAttr("Rid", Rid);
            elm.SetBinary("a内容", a内容);
            Query(elm, rv =>
            {
                Call(callback, rv);
            }, callbackIfFail);
        }

        public void Query上传文本资源New(string Rid, string 内容, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q上传文本资源New");
            elm.SetAttr("Rid", Rid);
            elm.SetAttr("内容", 内容);
            Query(elm, rv =>
            {
                Call(callback, rv);
            }, callbackIfFail);
        }

        /// <summary>
        /// Passes cb as the only callback and no failure callback. A failure is therefore left to
        /// the two-argument Query overload, and this method does not throw one itself as
        /// Query获取资源Ht does.
        /// </summary>
        public async Task<PkElm> Query上传文本资源New(string Rid, string 内容)
        {
            return await Mts.Cb2Task<PkElm>(cb =>
            {
                var elm = PkElm.Load<TransferElm>("q上传文本资源New");
                elm.SetAttr("Rid", Rid);
                elm.SetAttr("内容", 内容);
                Query(elm, cb);
            });
        }

        public void Query上传字节资源New(string Rid, byte[] a内容, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q上传字节资源New");
            elm.SetAttr("Rid", Rid);
            elm.SetBinary("a内容", a内容);
            Query(elm, rv =>
            {
                Call(callback, rv);
            }, callbackIfFail);
        }

        /// <summary>
        /// Awaitable form of the callback overload above, with the same single-callback behaviour
        /// as the text variant.
        /// </summary>
        public async Task<PkElm> Query上传字节资源New(string Rid, byte[] a内容)
        {
            return await Mts.Cb2Task<PkElm>(cb =>
            {
                var elm = PkElm.Load<TransferElm>("q上传字节资源New");
                elm.SetAttr("Rid", Rid);
                elm.SetBinary("a内容", a内容);
                Query(elm, cb);
            });
        }

        public void Query上传字节资源_云服务器New(string Rid, byte[] a内容, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q上传字节资源_云服务器New");
            elm.SetAttr("Rid", Rid);
            elm.SetBinary("a内容", a内容);
            Query(elm, rv =>
            {
                Call(callback, rv);
            }, callbackIfFail);
        }

        /// <summary>
        /// Awaitable form of Query上传字节资源_云服务器New, with no failure callback.
        /// </summary>
        public async Task<PkElm> Query上传字节资源_云服务器New(string Rid, byte[] a内容)
        {
            return await Mts.Cb2Task<PkElm>(cb =>
            {
                var elm = PkElm.Load<TransferElm>("q上传字节资源_云服务器New");
                elm.SetAttr("Rid", Rid);
                elm.SetBinary("a内容", a内容);
                Query(elm, cb);
            });
        }

        public void Query更新检测(string ProductKey, string ProductVersion, Action<Pk更新检测> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q更新检测");
            elm.SetAttr("ProductKey", ProductKey);
            elm.SetAttr("ProductVersion", ProductVersion);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk更新检测>());
            }, callbackIfFail);
        }

        /// <summary>
        /// Sends the same attributes as Query更新检测; only the template name and reply wrapper differ.
        /// </summary>
        public void Query更新检测V2(string ProductKey, string ProductVersion, Action<Pk更新检测V2> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q更新检测V2");
            elm.SetAttr("ProductKey", ProductKey);
            elm.SetAttr("ProductVersion", ProductVersion);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk更新检测V2>());
            }, callbackIfFail);
        }

        /// <summary>
        /// The request carries no attributes; the template name alone selects it.
        /// </summary>
        public void Query获取Ds文件(Action<Pk获取Ds文件> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q获取Ds文件");
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk获取Ds文件>());
            }, callbackIfFail);
        }

        public void Query获取更新包(string ProductKey, string ProductVersion, Action<Pk获取更新包> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q获取更新包");
            elm.SetAttr("ProductKey", ProductKey);
            elm.SetAttr("ProductVersion", ProductVersion);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk获取更新包>());
            }, callbackIfFail);
        }

        public void Query获取产品列表(string HashCode, Action<Pk获取产品列表> callback, Action<string> callbackIfFail = null)
        {
            // The template name here begins with "m", not "q"; it is used as it stands.
            var elm = PkElm.Load<TransferElm>("m获取产品列表");
            elm.SetAttr("HashCode", HashCode);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk获取产品列表>());
            }, callbackIfFail);
        }

        public void Query获取安装文件大小(string ProductKey, Action<Pk获取安装文件大小> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q获取安装文件大小");
            elm.SetAttr("ProductKey", ProductKey);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk获取安装文件大小>());
            }, callbackIfFail);
        }

        public void Query获取安装文件(string ProductKey, Action<Pk获取安装文件> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q获取安装文件");
            elm.SetAttr("ProductKey", ProductKey);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk获取安装文件>());
            }, callbackIfFail);
        }

        public void Query问题反馈(string 产品名称, string 套账, string 相关页面, string 问题文本, string 提交人, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            // This method and the three question methods after it use templates beginning with
            // "n".
            var elm = PkElm.Load<TransferElm>("n问题反馈");
            elm.SetAttr("产品名称", 产品名称);
            elm.SetAttr("套账", 套账);
            elm.SetAttr("相关页面", 相关页面);
            elm.SetAttr("问题文本", 问题文本);
            elm.SetAttr("提交人", 提交人);
            Query(elm, rv =>
            {
                Call(callback, rv);
            }, callbackIfFail);
        }

        public void Query获取问题数(string 产品名称, string 套账, string 提交人, Action<Pk获取问题数> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("n获取问题数");
            elm.SetAttr("产品名称", 产品名称);
            elm.SetAttr("套账", 套账);
            elm.SetAttr("提交人", 提交人);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk获取问题数>());
            }, callbackIfFail);
        }

        public void Query获取问题列表(string 产品名称, string 套账, bool Is获取所有问题, Action<Pk获取问题列表> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("n获取问题列表");
            elm.SetAttr("产品名称", 产品名称);
            elm.SetAttr("套账", 套账);
            // The flag is sent as "T" only when true. When false the attribute is left off
            // entirely rather than sent as another value.
            if (Is获取所有问题)
                elm.SetAttr("Is获取所有问题", "T");
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk获取问题列表>());
            }, callbackIfFail);
        }

        public void Query获取已提交问题列表(string 产品名称, string 提交人, string 套账, Action<Pk获取已提交问题列表> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("n获取已提交问题列表");
            elm.SetAttr("产品名称", 产品名称);
            elm.SetAttr("提交人", 提交人);
            elm.SetAttr("套账", 套账);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk获取已提交问题列表>());
            }, callbackIfFail);
        }

        public void Query解答问题(int 问题ID, string 处理方式, string 解答内容, string 操作员, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("n解答问题");
            // The id is written with SetInt, not as a string attribute.
            elm.SetInt("问题ID", 问题ID);
            elm.SetAttr("处理方式", 处理方式);
            elm.SetAttr("解答内容", 解答内容);
            elm.SetAttr("操作员", 操作员);
            Query(elm, rv =>
            {
                Call(callback, rv);
            }, callbackIfFail);
        }

        public void Query获取资源下载方式(int i资源总大小, Action<Pk获取资源下载方式> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q获取资源下载方式");
            elm.SetInt("i资源总大小", i资源总大小);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk获取资源下载方式>());
            }, callbackIfFail);
        }

        public void Query获取卡号或密码对应产品(string 卡号或密码, Action<Pk获取卡号或密码对应产品> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q获取卡号或密码对应产品");
            elm.SetAttr("卡号或密码", 卡号或密码);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk获取卡号或密码对应产品>());
            }, callbackIfFail);
        }

        public void Query获取资源ID(string Rk, Action<Pk获取资源ID> callback, Action<string> callbackIfFail = null)
        {
            var elm = PkElm.Load<TransferElm>("q获取资源ID");
            elm.SetAttr("Rk", Rk);
            Query(elm, rv =>
            {
                Call(callback, rv.Convert<Pk获取资源ID>());
            }, callbackIfFail);
        }

        #region Query Reply
        /// <summary>
        /// Reply wrappers read their values lazily from the underlying element. The keys carry a
        /// prefix the property names drop: r for text, a for binary, i for integers, l for lists.
        /// </summary>
        public class Pk获取资源8 : PkElm
        {
            public Pk获取资源8(PkElm.Builder bb) : base(bb) { }
            public string Rid { get { return Attr("Rid"); } }
            public string Rk { get { return Attr("Rk"); } }
            public string 文本内容 { get { return Attr("r文本内容"); } }
            public byte[] 字节内容 { get { return GetBinary("a字节内容"); } }
        }

        public class Pk获取资源Ht : PkElm
        {
            public Pk获取资源Ht(PkElm.Builder bb) : base(bb) { }
            /// <summary>
            /// Casts the attribute string to Res8 through that type's explicit conversion.
            /// </summary>
            public Res8 Rid { get { return (Res8)Attr("Rid"); } }
            public string Rk { get { return Attr("Rk"); } }
            public string 文本内容 { get { return Attr("r文本内容"); } }
            public byte[] 字节内容 { get { return GetBinary("a字节内容"); } }
        }

        public class Pk获取资源列表Ht : PkElm
        {
            public Pk获取资源列表Ht(PkElm.Builder bb) : base(bb) { }
            /// <summary>
            /// Each child under l列表 carries a Rid and, for text resources, a 文本 attribute. Binary
            /// content sits on this reply itself, keyed by the rid's string.
            /// </summary>
            public PkElm 列表 { get { return ByPath("l列表"); } }
            public byte[] 字节内容 { get { return GetBinary("a字节内容"); } }
        }

        /// <summary>
        /// Exposes no accessors, so callers read its content through the PkElm base.
        /// </summary>
        public class Pk同步系统资源 : PkElm
        {
            public Pk同步系统资源(PkElm.Builder bb) : base(bb) { }
        }

        public class Pk校验需上传的资源 : PkElm
        {
            public Pk校验需上传的资源(PkElm.Builder bb) : base(bb) { }
        }

        public class Pk校验需上传的资源New : PkElm
        {
            public Pk校验需上传的资源New(PkElm.Builder bb) : base(bb) { }
        }

        public class Pk更新检测 : PkElm
        {
            public Pk更新检测(PkElm.Builder bb) : base(bb) { }
            public string Version { get { return Attr("Version"); } }
            public string 类型 { get { return Attr("类型"); } }
            /// <summary>
            /// Read as an integer from iPacketSize, whereas Pk获取安装文件大小.PacketSize below is the raw
            /// string attribute.
            /// </summary>
            public int PacketSize { get { return Int("iPacketSize"); } }
            public string Notes { get { return Attr("Notes"); } }
        }

        public class Pk更新检测V2 : PkElm
        {
            public Pk更新检测V2(PkElm.Builder bb) : base(bb) { }
            public string Version { get { return Attr("Version"); } }
            public string 类型 { get { return Attr("类型"); } }
            public int PacketSize { get { return Int("iPacketSize"); } }
            public string Notes { get { return Attr("Notes"); } }
        }

        public class Pk获取Ds文件 : PkElm
        {
            public Pk获取Ds文件(PkElm.Builder bb) : base(bb) { }
            public byte[] PacketData { get { return GetBinary("aPacketData"); } }
        }

        public class Pk获取更新包 : PkElm
        {
            public Pk获取更新包(PkElm.Builder bb) : base(bb) { }
            public string Version { get { return Attr("Version"); } }
            public string FileName { get { return Attr("FileName"); } }
            public string 类型 { get { return Attr("类型"); } }
            public byte[] PacketData { get { return GetBinary("aPacketData"); } }
        }

        public class Pk获取产品列表 : PkElm
        {
            public Pk获取产品列表(PkElm.Builder bb) : base(bb) { }
        }

        public class Pk获取安装文件大小 : PkElm
        {
            public Pk获取安装文件大小(PkElm.Builder bb) : base(bb) { }
            public string PacketSize { get { return Attr("PacketSize"); } }
        }

        public class Pk获取安装文件 : PkElm
        {
            public Pk获取安装文件(PkElm.Builder bb) : base(bb) { }
            public byte[] PacketData { get { return GetBinary("aPacketData"); } }
        }

        public class Pk获取问题数 : PkElm
        {
            public Pk获取问题数(PkElm.Builder bb) : base(bb) { }
            public int 已提交 { get { return Int("i已提交"); } }
            public int 未解决 { get { return Int("i未解决"); } }
            public int 所有问题 { get { return Int("i所有问题"); } }
        }

        public class Pk获取问题列表 : PkElm
        {
            public Pk获取问题列表(PkElm.Builder bb) : base(bb) { }
        }

        public class Pk获取已提交问题列表 : PkElm
        {
            public Pk获取已提交问题列表(PkElm.Builder bb) : base(bb) { }
        }

        public class Pk获取资源下载方式 : PkElm
        {
            public Pk获取资源下载方式(PkElm.Builder bb) : base(bb) { }
            public string 下载方式 { get { return Attr("下载方式"); } }
            public string Endpoint { get { return Attr("Endpoint"); } }
            public string AccessId { get { return Attr("AccessId"); } }
            public string AccessKey { get { return Attr("AccessKey"); } }
            public string Token { get { return Attr("Token"); } }
        }

        public class Pk获取卡号或密码对应产品 : PkElm
        {
            public Pk获取卡号或密码对应产品(PkElm.Builder bb) : base(bb) { }
            public string 产品键 { get { return Attr("产品键"); } }
        }

        public class Pk获取资源ID : PkElm
        {
            public Pk获取资源ID(PkElm.Builder bb) : base(bb) { }
            public string 内容 { get { return Attr("r内容"); } }
        }

        #endregion Query Reply

        #endregion Query

        #region Do任务

        /// <summary>
        /// One node in a resource tree: a resource's Rid, its fetched text and the missing
        /// resources that text references. The public constructor makes the root and a fresh
        /// client. The private one makes children that reuse the parent's Page and client.
        /// </summary>
        private class DownloadItem
        {
            private PageMngBase Page;
            private SuData Su;
            public Res8 Rid { get; private set; }
            /// <summary>
            /// Set by LoadSgf关键资源/LoadSvg关键资源 after fetching, or by the static loaders for a root
            /// whose Rid is null.
            /// </summary>
            public string 文本内容;
            public List<DownloadItem> Embeds = new List<DownloadItem>();
            public DownloadItem(PageMngBase page, Res8 rid)
            {
                Page = page;
                Rid = rid;
                // The root owns this client; children share it, and Run列表/RunRid close it once the
                // whole tree is done.
                Su = new SuData(Page) { Is刷新Layer = false };
            }
            private DownloadItem(DownloadItem parent, Res8 rid)
            {
                Page = parent.Page;
                Rid = rid;
                Su = parent.Su;
            }
            /// <summary>
            /// Order matters: the text of sgf/svg children must be fetched and parsed first, or
            /// Load字节资源 cannot know which leaves are missing.
            /// </summary>
            public async Task Run列表(List<Res8> list)
            {
                foreach (var el in list)
                    Embeds.Add(new DownloadItem(this, el));

                await LoadEmbeds关键资源(0);

                await Load字节资源();

                if (Page?.Loading != null)
                    Page.Loading.Visible = false;
                Su.Close();
            }
            /// <summary>
            /// Only sgf or svg rids are accepted; any other Rid throws before anything is fetched.
            /// </summary>
            public async Task RunRid()
            {
                if (Rid.IsSgf)
                {
                    await LoadSgf关键资源();
                    await Load字节资源();
                }
                else if (Rid.IsSvg)
                {
                    await LoadSvg关键资源();
                    await Load字节资源();
                }
                else
                {
                    throw Gbl.Exception("内部错误：\r\nSuData.Run");
                }

                if (Page?.Loading != null)
                    Page.Loading.Visible = false;
                Su.Close();
            }
            /// <summary>
            /// With no leaves to fetch, the already-fetched text is still written, so an sgf/svg
            /// resource with no missing references is saved.
            /// </summary>
            private async Task Load字节资源()
            {
                var 未下载list = new List<Res8>();
                Get未下载资源(未下载list);
                if (未下载list.Count == 0)
                {
                    Write文本内容();
                    return;
                }
                await Load字节资源2(未下载list);
            }
            /// <summary>
            /// For sizes 250000, 250000 and 300000 the total of 800000 is not under 600000, so it
            /// goes to batches. Smaller totals use one request, with the page's progress handler
            /// attached directly.
            /// </summary>
            private async Task Load字节资源2(List<Res8> list)
            {
                int total = list.Sum(r => r.Bytes);

                if (total < 600000)
                {
                    Su.DisplayPercent = Page?.DisplayPercent;
                    await LoadList一次(list);
                }
                else
                {
                    await LoadList分开多次(list, total, 0);
                }
                Write文本内容();
            }
            /// <summary>
            /// Children that have text are written before this node's own text. A root with a null
            /// Rid writes nothing itself, and leaves are skipped because their content was written
            /// in LoadList一次.
            /// </summary>
            private void Write文本内容()
            {
                foreach (var i in Embeds.Where(i => i.文本内容 != null))
                    i.Write文本内容();
                if (Rid != null)
                    Rid.WriteText(文本内容);
            }
            /// <summary>
            /// Descends depth-first. A child whose Rid IsSgf or IsXml is walked into rather than
            /// queued, because its text was already fetched, so only leaf rids end up in the list.
            /// </summary>
            private void Get未下载资源(List<Res8> 未下载list)
            {
                foreach (var i in Embeds)
                    if (i.Rid.IsSgf || i.Rid.IsXml)
                        i.Get未下载资源(未下载list);
                    else
                    {
                        未下载list.Add(i.Rid);
                    }
            }
            /// <summary>
            /// The fetch throws on failure through Query获取资源Ht. References that already exist
            /// locally are not added as children.
            /// </summary>
            private async Task LoadSgf关键资源()
            {
                var rv = await Su.Query获取资源Ht((string)Rid);
                文本内容 = rv.文本内容;
                foreach (var rid in MatchSgf资源(文本内容).Where(r => !r.IsExist))
                    Embeds.Add(new DownloadItem(this, rid));
                await LoadEmbeds关键资源(0);
            }
            private async Task LoadSvg关键资源()
            {
                var rv = await Su.Query获取资源Ht((string)Rid);
                文本内容 = rv.文本内容;
                foreach (var rid in MatchXml资源(文本内容).Where(r => !r.IsExist))
                    Embeds.Add(new DownloadItem(this, rid));
                await LoadEmbeds关键资源(0);
            }
            /// <summary>
            /// Works through Embeds one index at a time by recursion, awaiting each child before
            /// the next. Requests on the shared client are therefore never concurrent, and the
            /// recursion depth equals the child count.
            /// </summary>
            private async Task LoadEmbeds关键资源(int ptr)
            {
                if (ptr == Embeds.Count)
                    return;
                var item = Embeds[ptr++];
                if (item.Rid.IsSgf)
                {
                    await item.LoadSgf关键资源();
                    await LoadEmbeds关键资源(ptr);
                }
                else if (item.Rid.IsSvg)
                {
                    await item.LoadSvg关键资源();
                    await LoadEmbeds关键资源(ptr);
                }
                else
                {
                    await LoadEmbeds关键资源(ptr);
                }
            }

            /// <summary>
            /// Takes items until the running size reaches 400000. The item that crosses the limit
            /// is included, so a batch always holds at least one item. For 250000, 250000 and
            /// 300000 the first batch is two items (500000) and the second is the last item.
            /// </summary>
            private async Task LoadList分开多次(List<Res8> list, int 总字节, int 已完成字节)
            {
                int 本次字节 = 0;
                int ptr = 0;
                for (; ptr < list.Count && 本次字节 < 400000; ptr++)
                    本次字节 += list[ptr].Bytes;

                if (Page != null)
                    Su.DisplayPercent = pc =>
                    {
                        Page.DisplayPercent?.Invoke((已完成字节 + pc * 本次字节) / 总字节);
                    };
                Console.WriteLine($"下载{ptr}个内嵌资源({本次字节}字节)：" + list.Take(ptr).Join(null, ","));
                await LoadList一次(list.Take(ptr));
                // Recurses with the rest and the bytes done so far, until nothing remains.
                List<Res8> 剩余项 = list.Skip(ptr).ToList();
                if (剩余项.Count == 0)
                    return;
                await LoadList分开多次(剩余项, 总字节, 已完成字节 + 本次字节);
            }
            /// <summary>
            /// Never receives an empty list from the callers here: Load字节资源 returns early when
            /// nothing is missing, and batches always hold at least one item.
            /// </summary>
            private async Task LoadList一次(IEnumerable<Res8> list)
            {
                // A single rid uses the plain request, which returns text or bytes directly rather
                // than a list.
                if (list.Count() == 1)
                {
                    var rid = list.First();
                    var rv = await Su.Query获取资源Ht((string)rid);
                    if (!rid.Is文本)
                    {
                        rid.WriteBytes(rv.字节内容);
                    }
                    else
                    {
                        rid.WriteText(rv.文本内容);
                    }
                }
                else
                {
                    // The list request returns one child per rid. Bytes are looked up on the reply
                    // under the rid's string and text on the child's 文本 attribute.
                    var rv = await Su.Query获取资源列表Ht(list.Join(null, ","));
                    foreach (PkElm pk in rv.列表)
                    {
                        var rid = (Res8)pk.Attr("Rid");
                        if (!rid.Is文本)
                        {
                            var bytes = rv.GetBinary(rid.ToString());
                            rid.WriteBytes(bytes);
                        }
                        else
                        {
                            rid.WriteText(pk.Attr("文本"));
                        }
                    }
                }
            }
            /// <summary>
            /// With three children this appends "(3个嵌入资源)"; with none it appends null, which adds
            /// nothing.
            /// </summary>
            public override string ToString() => (string)Rid + (Embeds.Count == 0 ? null : $"({Embeds.Count}个嵌入资源)");

        }


        #endregion Do任务
        private const int 每次下载字节数 = 500000;

        #region Load

        /// <summary>
        /// Returns without any request when every referenced resource exists. The root has no Rid,
        /// so the given xml text itself is never written back.
        /// </summary>
        public static async Task LoadXml不存在的内嵌资源列表(PageMngBase page, string xml)
        {
            var list = MatchXml资源(xml).Where(r => !r.IsExist).ToList();
            if (list.Count == 0)
                return;
            var item = new DownloadItem(page, null) { 文本内容 = xml };
            await item.Run列表(list);
        }

        /// <summary>
        /// Same flow as the xml variant, with references found by MatchSgf资源.
        /// </summary>
        public static async Task LoadSgf不存在的内嵌资源列表(PageMngBase page, string sgf)
        {
            var list = MatchSgf资源(sgf).Where(r => !r.IsExist).ToList();
            if (list.Count == 0)
                return;
            var item = new DownloadItem(page, null) { 文本内容 = sgf };
            await item.Run列表(list);
        }

        /// <summary>
        /// An existing sgf/xml resource is re-parsed from local text, and RunRid runs only if a
        /// reference is missing. RunRid then fetches the main text again too. An existing resource
        /// of any other kind needs nothing.
        /// </summary>
        public static async Task Load(PageMngBase page, Res8 rid)
        {
            if (rid.IsExist)
            {
                if (rid.IsSgf)
                {
                    var list = MatchSgf资源(rid.ReadText()).Where(r => !r.IsExist).ToList();
                    if (list.Count != 0)
                    {
                        await new DownloadItem(page, rid).RunRid();
                    }
                }
                else if (rid.IsXml)
                {
                    var list = MatchXml资源(rid.ReadText()).Where(r => !r.IsExist).ToList();
                    if (list.Count != 0)
                    {
                        await new DownloadItem(page, rid).RunRid();
                    }
                }
            }
            else
            {
                if (rid.IsSgf || rid.IsXml)
                {
                    await new DownloadItem(page, rid).RunRid();
                }
                else
                {
                    // This branch reads page.DisplayPercent, so it needs a non-null page, unlike
                    // the DownloadItem paths, which check Page for null.
                    var su = new SuData(page) { DisplayPercent = page.DisplayPercent, 请求完成时自动关闭 = true };
                    var rv = await su.Query获取资源Ht((string)rid);
                    if (rid.Is文本)
                        rid.WriteText(rv.文本内容);
                    else
                        rid.WriteBytes(rv.字节内容);
                    su.Dispose();
                }
            }
        }

        /// <summary>
        /// Rejects non-text rids before any fetch, then reads the result from local storage after
        /// Load returns.
        /// </summary>
        public static async Task<string> LoadText(PageMngBase page, Res8 rid)
        {
            if (!rid.Is文本)
                throw Gbl.Exception("内部错误：\r\nLoadText");
            await Load(page, rid);
            return rid.ReadText();
        }
        /// <summary>
        /// No IsExist filtering happens here, so every entry in the list that is not sgf/xml is
        /// requested. An empty list makes no request but still hides the overlay and closes the
        /// client.
        /// </summary>
        public static async Task LoadList(PageMngBase page, List<Res8> list)
        {
            var item = new DownloadItem(page, null);
            await item.Run列表(list);
        }

        #endregion Load

    }
}
