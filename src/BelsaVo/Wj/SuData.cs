/*
 * Acts as a client for one remote service. Each public Query method loads a named request template
 * and fills it with the caller's arguments as attributes, integers, binary blobs or inner markup.
 * It then sends the request through the inherited Query and hands the reply back through a
 * callback. Replies that carry data are converted into one of the nested Pk types, whose
 * properties read named fields out of the reply; the other replies are handed back as the raw
 * PkElm. 获取资源Core builds on Query获取资源8 to fetch a resource only when it is not already known
 * locally, then saves it to disk. A static host table is built once, shared by every instance and
 * exposed to the base class through Reserve_DnsList.
 */
using BelsaVo.Net;
using System;
using System.IO;
using System.Text;

namespace BelsaVo.Wj
{
    /// <summary>
    /// 数据服务类
    /// </summary>
    public class SuData : ClientSocket
    {
        /// <summary>
        /// Calls callbackIfSuccess once the resource is available locally, downloading and saving
        /// it if needed. If the save does not succeed, callbackIfFail gets a fixed message; if the
        /// request itself fails, Query passes callbackIfFail the failure directly. Both callbacks
        /// are invoked through Gbl.Call rather than directly.
        /// </summary>
        protected void 获取资源Core(string rid, Action callbackIfSuccess, Action<string> callbackIfFail)
        {
            // Returns without any network traffic when Res8 already reports the resource, so a
            // repeated call for the same rid only re-invokes the success callback.
            if (Res8.IsExists(rid))
            { BelsaVo.Gbl.Call(callbackIfSuccess); return; }

            // Everything inside this lambda runs later, when the reply arrives, so local state may
            // have changed since the IsExists check above.
            Query获取资源8(rid, rv =>
            {
                // 有文本，也有文件
                bool Is文件已存在 = File.Exists(Res8.GetPath(rid));

                // The file check is made after the reply arrives, not before the request. If a
                // file already sits at the resource's path by then, it counts as saved and the
                // downloaded content is not written.
                bool Is保存成功 = Is文件已存在;
                if (!Is保存成功)
                {
                    // Res8.Is文本 decides from the rid alone which reply field is used. Text
                    // resources save the Name of the r文本内容 value, other resources save the a字节内容
                    // bytes, and the other field is not read.
                    if (Res8.Is文本(rid))
                        Is保存成功 = Res8.SaveTextToAppData(rid, rv.文本内容.Name);
                    else
                        Is保存成功 = Res8.SaveFileToAppData(rid, rv.字节内容);
                }

                // Only the save result, or the file already existing, decides which callback runs;
                // the reply content is not otherwise checked.
                if (Is保存成功)
                    BelsaVo.Gbl.Call(callbackIfSuccess);
                else
                    Gbl.Call(callbackIfFail, "无法保存下载的内容！");
            }, callbackIfFail);
        }

        /// <summary>
        /// Shared by every SuData instance and filled once by the static constructor; the base
        /// class reaches it only through the Reserve_DnsList override.
        /// </summary>
        static Dict<int> Su_Reserve_DnsList;
        /// <summary>
        /// Runs once, before SuData is first used, so the table is populated before any instance
        /// can read it.
        /// </summary>
        static SuData()
        {
            Su_Reserve_DnsList = new Dict<int>();
            // Keys the table by whatever SocketBase.Host returns for the given host name and pairs
            // it with 160; nothing in this class interprets either value.
            Su_Reserve_DnsList.Add(SocketBase.Host("server01.example"), 160); // 路由服务器
        }
        /// <summary>
        /// Returns the same static dictionary on every call, so a change made through this property
        /// is seen by all instances.
        /// </summary>
        protected override Dict<int> Reserve_DnsList { get { return Su_Reserve_DnsList; } }

        /// <param name="page">页面管理器</param>
        public SuData(BelsaVo.Wf.PageMngBase page) : base(page, 4432)
        { }

        /// <summary>
        /// Empty by default; a subclass supplies the behaviour by overriding it.
        /// </summary>
        protected virtual void 显示下载进度信息() { }

        /// <summary>
        /// 获取资源
        /// </summary>
        public void Query获取资源8(string ResKey, Action<Pk获取资源8> callback, Action<string> callbackIfFail = null)
        {
            // Every Query method follows this shape: load a template by name, set fields on it,
            // send it with Query, and convert the reply before invoking the callback. Here the
            // ResKey argument becomes the ResKey attribute of the request.
            var q = PkElm.Load<TransferElm>("q获取资源8");
            q.SetAttr("ResKey", ResKey);
            // Convert runs inside the success lambda, so a failed request never builds a Pk获取资源8;
            // callbackIfFail, which may be null, is passed through as given.
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取资源8>()), callbackIfFail);
        }

        /// <summary>
        /// 获取资源Ht
        /// </summary>
        public void Query获取资源Ht(string ResKey, Action<Pk获取资源Ht> callback, Action<string> callbackIfFail = null)
        {
            // Same request shape as Query获取资源8, but with its own template name and reply type; the
            // two reply types expose identical fields.
            var q = PkElm.Load<TransferElm>("q获取资源Ht");
            q.SetAttr("ResKey", ResKey);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取资源Ht>()), callbackIfFail);
        }

        /// <summary>
        /// 同步系统资源
        /// </summary>
        public void Query同步系统资源(PkList l系统资源, Action<Pk同步系统资源> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("q同步系统资源");
            // Copies the list's inner markup wholesale into the request. This replaces whatever
            // children the loaded template had, so the request carries exactly the entries of
            // l系统资源.
            q.InnerXml = l系统资源.InnerXml;
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk同步系统资源>()), callbackIfFail);
        }

        /// <summary>
        /// 校验需上传的资源
        /// </summary>
        public void Query校验需上传的资源(string 资源列表, Action<Pk校验需上传的资源> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("q校验需上传的资源");
            // The list is sent as one string attribute; any structure inside it must already be
            // encoded by the caller.
            q.SetAttr("资源列表", 资源列表);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk校验需上传的资源>()), callbackIfFail);
        }

        /// <summary>
        /// 校验需上传的资源
        /// </summary>
        public void Query校验需上传的资源New(string 资源列表, Action<Pk校验需上传的资源New> callback, Action<string> callbackIfFail = null)
        {
            // Differs from Query校验需上传的资源 only in template name and reply type.
            var q = PkElm.Load<TransferElm>("q校验需上传的资源New");
            q.SetAttr("资源列表", 资源列表);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk校验需上传的资源New>()), callbackIfFail);
        }

        /// <summary>
        /// 上传文本资源
        /// </summary>
        public void Query上传文本资源(string Rid, string 内容, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("q上传文本资源");
            // Both the id and the text body travel as string attributes of the request.
            q.SetAttr("Rid", Rid);
            q.SetAttr("内容", 内容);
            // No typed reply: the callback receives the raw PkElm.
            Query(q, rv => Gbl.Call(callback, rv), callbackIfFail);
        }

        /// <summary>
        /// 上传字节资源
        /// </summary>
        public void Query上传字节资源(string Rid, byte[] a内容, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("q上传字节资源");
            q.SetAttr("Rid", Rid);
            // The bytes go through SetBinary rather than SetAttr, matching the a prefix the reply
            // types use for binary fields.
            q.SetBinary("a内容", a内容);
            Query(q, rv => Gbl.Call(callback, rv), callbackIfFail);
        }

        /// <summary>
        /// 上传字节资源_云服务器
        /// </summary>
        public void Query上传字节资源_云服务器(string Rid, byte[] a内容, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            // Same fields as Query上传字节资源; only the template name differs.
            var q = PkElm.Load<TransferElm>("q上传字节资源_云服务器");
            q.SetAttr("Rid", Rid);
            q.SetBinary("a内容", a内容);
            Query(q, rv => Gbl.Call(callback, rv), callbackIfFail);
        }

        /// <summary>
        /// 上传文本资源New
        /// </summary>
        public void Query上传文本资源New(string Rid, string 内容, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            // Same fields as Query上传文本资源, loaded from the New template.
            var q = PkElm.Load<TransferElm>("q上传文本资源New");
            q.SetAttr("Rid", Rid);
            q.SetAttr("内容", 内容);
            Query(q, rv => Gbl.Call(callback, rv), callbackIfFail);
        }

        /// <summary>
        /// 上传字节资源New
        /// </summary>
        public void Query上传字节资源New(string Rid, byte[] a内容, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            // Same fields as Query上传字节资源, loaded from the New template.
            var q = PkElm.Load<TransferElm>("q上传字节资源New");
            q.SetAttr("Rid", Rid);
            q.SetBinary("a内容", a内容);
            Query(q, rv => Gbl.Call(callback, rv), callbackIfFail);
        }

        /// <summary>
        /// 上传字节资源_云服务器New
        /// </summary>
        public void Query上传字节资源_云服务器New(string Rid, byte[] a内容, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            // Same fields as Query上传字节资源_云服务器, loaded from the New template.
            var q = PkElm.Load<TransferElm>("q上传字节资源_云服务器New");
            q.SetAttr("Rid", Rid);
            q.SetBinary("a内容", a内容);
            Query(q, rv => Gbl.Call(callback, rv), callbackIfFail);
        }

        /// <summary>
        /// 获取更新检测
        /// </summary>
        public void Query更新检测(string ProductKey, string ProductVersion, Action<Pk更新检测> callback, Action<string> callbackIfFail = null)
        {
            // ProductKey and ProductVersion are sent as plain string attributes; no format check
            // is made here.
            var q = PkElm.Load<TransferElm>("q更新检测");
            q.SetAttr("ProductKey", ProductKey);
            q.SetAttr("ProductVersion", ProductVersion);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk更新检测>()), callbackIfFail);
        }

        /// <summary>
        /// 获取更新检测V2
        /// </summary>
        public void Query更新检测V2(string ProductKey, string ProductVersion, Action<Pk更新检测V2> callback, Action<string> callbackIfFail = null)
        {
            // Same inputs as Query更新检测, with its own template name and the Pk更新检测V2 reply type.
            var q = PkElm.Load<TransferElm>("q更新检测V2");
            q.SetAttr("ProductKey", ProductKey);
            q.SetAttr("ProductVersion", ProductVersion);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk更新检测V2>()), callbackIfFail);
        }

        public void Query获取Ds文件(Action<Pk获取Ds文件> callback, Action<string> callbackIfFail = null)
        {
            // Takes no arguments: the template is sent exactly as loaded.
            var q = PkElm.Load<TransferElm>("q获取Ds文件");
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取Ds文件>()), callbackIfFail);
        }

        /// <summary>
        /// 获取更新包
        /// </summary>
        public void Query获取更新包(string ProductKey, string ProductVersion, Action<Pk获取更新包> callback, Action<string> callbackIfFail = null)
        {
            // Sends the same two attributes as the update check; the reply carries the package
            // bytes in aPacketData.
            var q = PkElm.Load<TransferElm>("q获取更新包");
            q.SetAttr("ProductKey", ProductKey);
            q.SetAttr("ProductVersion", ProductVersion);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取更新包>()), callbackIfFail);
        }

        /// <summary>
        /// 获取产品列表
        /// </summary>
        public void Query获取产品列表(string HashCode, Action<Pk获取产品列表> callback, Action<string> callbackIfFail = null)
        {
            // The template name is passed to Load verbatim and starts with m rather than the q
            // used by most queries here.
            var q = PkElm.Load<TransferElm>("m获取产品列表");
            q.SetAttr("HashCode", HashCode);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取产品列表>()), callbackIfFail);
        }

        /// <summary>
        /// 获取安装文件大小
        /// </summary>
        public void Query获取安装文件大小(string ProductKey, Action<Pk获取安装文件大小> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("q获取安装文件大小");
            q.SetAttr("ProductKey", ProductKey);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取安装文件大小>()), callbackIfFail);
        }

        /// <summary>
        /// 获取安装文件
        /// </summary>
        public void Query获取安装文件(string ProductKey, Action<Pk获取安装文件> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("q获取安装文件");
            q.SetAttr("ProductKey", ProductKey);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取安装文件>()), callbackIfFail);
        }



        /// <summary>
        /// 反馈问题
        /// </summary>
        public void Query问题反馈(string 产品名称, string 套账, string 相关页面, string 问题文本, string 提交人, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            // The templates for the 问题 queries have names starting with n. All five text fields
            // are sent as attributes.
            var q = PkElm.Load<TransferElm>("n问题反馈");
            q.SetAttr("产品名称", 产品名称);
            q.SetAttr("套账", 套账);
            q.SetAttr("相关页面", 相关页面);
            q.SetAttr("问题文本", 问题文本);
            q.SetAttr("提交人", 提交人);
            Query(q, rv => Gbl.Call(callback, rv), callbackIfFail);
        }

        /// <summary>
        /// 获取问题数
        /// </summary>
        public void Query获取问题数(string 产品名称, string 套账, string 提交人, Action<Pk获取问题数> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("n获取问题数");
            q.SetAttr("产品名称", 产品名称);
            q.SetAttr("套账", 套账);
            q.SetAttr("提交人", 提交人);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取问题数>()), callbackIfFail);
        }

        /// <summary>
        /// 获取问题列表
        /// </summary>
        public void Query获取问题列表(string 产品名称, string 套账, bool Is获取所有问题, Action<Pk获取问题列表> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("n获取问题列表");
            q.SetAttr("产品名称", 产品名称);
            q.SetAttr("套账", 套账);
            // When the flag is false, the attribute is left off entirely rather than set to
            // another value, so the request carries only 产品名称 and 套账.
            if (Is获取所有问题) q.SetAttr("Is获取所有问题", "T");
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取问题列表>()), callbackIfFail);
        }

        /// <summary>
        /// 获取已提交问题列表
        /// </summary>
        public void Query获取已提交问题列表(string 产品名称, string 提交人, string 套账, Action<Pk获取已提交问题列表> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("n获取已提交问题列表");
            q.SetAttr("产品名称", 产品名称);
            q.SetAttr("提交人", 提交人);
            q.SetAttr("套账", 套账);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取已提交问题列表>()), callbackIfFail);
        }

        /// <summary>
        /// 解答问题
        /// </summary>
        public void Query解答问题(int 问题ID, string 处理方式, string 解答内容, string 操作员, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("n解答问题");
            // The id goes through SetInt rather than SetAttr, like the size in Query获取资源下载方式.
            q.SetInt("问题ID", 问题ID);
            q.SetAttr("处理方式", 处理方式);
            q.SetAttr("解答内容", 解答内容);
            q.SetAttr("操作员", 操作员);
            Query(q, rv => Gbl.Call(callback, rv), callbackIfFail);
        }

        /// <summary>
        /// 获取资源下载方式
        /// </summary>
        public void Query获取资源下载方式(int i资源总大小, Action<Pk获取资源下载方式> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("q获取资源下载方式");
            // The total size is an int, so the value passed here cannot exceed int.MaxValue.
            q.SetInt("i资源总大小", i资源总大小);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取资源下载方式>()), callbackIfFail);
        }

        /// <summary>
        /// 获取卡号或密码对应产品
        /// </summary>
        public void Query获取卡号或密码对应产品(string 卡号或密码, Action<Pk获取卡号或密码对应产品> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("q获取卡号或密码对应产品");
            // The single string is sent unchanged; the reply returns the matching product in 产品键.
            q.SetAttr("卡号或密码", 卡号或密码);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取卡号或密码对应产品>()), callbackIfFail);
        }

        /// <summary>
        /// 获取资源ID
        /// </summary>
        public void Query获取资源ID(string Rk, Action<Pk获取资源ID> callback, Action<string> callbackIfFail = null)
        {
            var q = PkElm.Load<TransferElm>("q获取资源ID");
            // The reply's content comes back as a ResKey read from r内容.
            q.SetAttr("Rk", Rk);
            Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取资源ID>()), callbackIfFail);
        }

        #region 应答内容

        /// <summary>
        /// 获取资源8返回的数据
        /// </summary>
        public class Pk获取资源8 : PkElm
        {
            /// <summary>
            /// Convert builds each Pk type from a PkElm.Builder. The properties read their field
            /// from the reply on every access, and nothing is cached. Field names in these replies
            /// follow a prefix pattern: r for values cast to ResKey, a for binary, l for lists, i
            /// for integers.
            /// </summary>
            public Pk获取资源8(PkElm.Builder bb) : base(bb) { }
            /// <summary>资源的键</summary>
            public string Rid { get { return this.Attr("Rid"); } }
            /// <summary>客户端保存的键</summary>
            public string Rk { get { return Attr("Rk"); } }
            /// <summary>资源的文本内容</summary>
            public ResKey 文本内容 { get { return (ResKey)Attr("r文本内容"); } }
            /// <summary>资源的字节内容</summary>
            public byte[] 字节内容 { get { return GetBinary("a字节内容"); } }
        }

        /// <summary>
        /// 获取资源Ht返回的数据
        /// </summary>
        public class Pk获取资源Ht : PkElm
        {
            /// <summary>
            /// Same fields and attribute names as Pk获取资源8.
            /// </summary>
            public Pk获取资源Ht(PkElm.Builder bb) : base(bb) { }
            /// <summary>资源的键</summary>
            public string Rid { get { return this.Attr("Rid"); } }
            /// <summary>客户端保存的键</summary>
            public string Rk { get { return Attr("Rk"); } }
            /// <summary>资源的文本内容</summary>
            public ResKey 文本内容 { get { return (ResKey)Attr("r文本内容"); } }
            /// <summary>资源的字节内容</summary>
            public byte[] 字节内容 { get { return GetBinary("a字节内容"); } }
        }

        /// <summary>
        /// 更新系统资源
        /// </summary>
        public class Pk同步系统资源 : PkElm
        {
            /// <summary>
            /// The changed resources are read from l已更改的系统资源 and cast to PkList.
            /// </summary>
            public Pk同步系统资源(PkElm.Builder bb) : base(bb) { }
            /// <summary>已更改的系统资源</summary>
            public PkList 已更改的系统资源 { get { return (PkList)AttrList("l已更改的系统资源"); } }
        }

        /// <summary>
        /// 校验需上传的资源
        /// </summary>
        public class Pk校验需上传的资源 : PkElm
        {
            /// <summary>
            /// The list is read from l资源列表, although the request sent it as a plain string
            /// attribute.
            /// </summary>
            public Pk校验需上传的资源(PkElm.Builder bb) : base(bb) { }
            /// <summary>资源列表</summary>
            public PkList 资源列表 { get { return (PkList)AttrList("l资源列表"); } }
        }

        /// <summary>
        /// 校验需上传的资源New
        /// </summary>
        public class Pk校验需上传的资源New : PkElm
        {
            /// <summary>
            /// Same field and attribute name as Pk校验需上传的资源.
            /// </summary>
            public Pk校验需上传的资源New(PkElm.Builder bb) : base(bb) { }
            /// <summary>资源列表</summary>
            public PkList 资源列表 { get { return (PkList)AttrList("l资源列表"); } }
        }

        /// <summary>
        /// 某软件的全量更新版本信息
        /// </summary>
        public class Pk更新检测 : PkElm
        {
            /// <summary>
            /// PacketSize comes from the integer field iPacketSize. Pk获取安装文件大小 instead reads a
            /// string from PacketSize.
            /// </summary>
            public Pk更新检测(PkElm.Builder bb) : base(bb) { }
            /// <summary>版本号</summary>
            public string Version { get { return this.Attr("Version"); } }
            /// <summary>类型</summary>
            public string 类型 { get { return this.Attr("类型"); } }
            /// <summary>文件大小</summary>
            public int PacketSize { get { return this.Int("iPacketSize"); } }
            /// <summary>更新内容简介</summary>
            public string Notes { get { return this.Attr("Notes"); } }
        }

        /// <summary>
        /// 某软件的全量更新版本信息V2
        /// </summary>
        public class Pk更新检测V2 : PkElm
        {
            /// <summary>
            /// Field-for-field identical to Pk更新检测, reading the same attribute names.
            /// </summary>
            public Pk更新检测V2(PkElm.Builder bb) : base(bb) { }
            /// <summary>版本号</summary>
            public string Version { get { return this.Attr("Version"); } }
            /// <summary>类型</summary>
            public string 类型 { get { return this.Attr("类型"); } }
            /// <summary>文件大小</summary>
            public int PacketSize { get { return this.Int("iPacketSize"); } }
            /// <summary>更新内容简介</summary>
            public string Notes { get { return this.Attr("Notes"); } }
        }

        /// <summary>
        /// 获取Ds文件
        /// </summary>
        public class Pk获取Ds文件 : PkElm
        {
            /// <summary>
            /// Holds only the binary payload, read from aPacketData.
            /// </summary>
            public Pk获取Ds文件(PkElm.Builder bb) : base(bb) { }
            /// <summary>数据</summary>
            public byte[] PacketData { get { return this.GetBinary("aPacketData"); } }
        }

        /// <summary>
        /// 获取更新包
        /// </summary>
        public class Pk获取更新包 : PkElm
        {
            /// <summary>
            /// Carries the whole update package in aPacketData, together with its version, file
            /// name and 类型.
            /// </summary>
            public Pk获取更新包(PkElm.Builder bb) : base(bb) { }
            /// <summary>版本号</summary>
            public string Version { get { return this.Attr("Version"); } }
            /// <summary>包名</summary>
            public string FileName { get { return this.Attr("FileName"); } }
            /// <summary>类型</summary>
            public string 类型 { get { return this.Attr("类型"); } }
            /// <summary>数据</summary>
            public byte[] PacketData { get { return this.GetBinary("aPacketData"); } }
        }

        /// <summary>
        /// 获取产品列表
        /// </summary>
        public class Pk获取产品列表 : PkElm
        {
            /// <summary>
            /// The product list is read from l产品列表 and cast to PkList.
            /// </summary>
            public Pk获取产品列表(PkElm.Builder bb) : base(bb) { }
            /// <summary>产品列表</summary>
            public PkList 产品列表 { get { return (PkList)this.AttrList("l产品列表"); } }
        }

        /// <summary>
        /// 获取安装文件大小
        /// </summary>
        public class Pk获取安装文件大小 : PkElm
        {
            /// <summary>
            /// PacketSize here is a string, so callers must parse it themselves. Unlike Pk更新检测, it
            /// is read from PacketSize without the i prefix.
            /// </summary>
            public Pk获取安装文件大小(PkElm.Builder bb) : base(bb) { }
            /// <summary>数据包大小</summary>
            public string PacketSize { get { return this.Attr("PacketSize"); } }
        }

        /// <summary>
        /// 获取安装文件
        /// </summary>
        public class Pk获取安装文件 : PkElm
        {
            /// <summary>
            /// The installer bytes come from aPacketData, the same field name used by the update
            /// package reply.
            /// </summary>
            public Pk获取安装文件(PkElm.Builder bb) : base(bb) { }
            /// <summary>数据</summary>
            public byte[] PacketData { get { return this.GetBinary("aPacketData"); } }
        }

        /// <summary>
        /// Reply for Query获取问题数: three counts read as integers from i已提交, i未解决 and i所有问题.
        /// </summary>
        public class Pk获取问题数 : PkElm
        {
            public Pk获取问题数(PkElm.Builder bb) : base(bb) { }
            /// <summary>已提交</summary>
            public int 已提交 { get { return this.Int("i已提交"); } }
            /// <summary>未解决</summary>
            public int 未解决 { get { return this.Int("i未解决"); } }
            /// <summary>所有</summary>
            public int 所有问题 { get { return this.Int("i所有问题"); } }
        }


        /// <summary>
        /// 获取问题列表
        /// </summary>
        public class Pk获取问题列表 : PkElm
        {
            /// <summary>
            /// The problem list is read from l问题列表.
            /// </summary>
            public Pk获取问题列表(PkElm.Builder bb) : base(bb) { }
            /// <summary>问题列表</summary>
            public PkList 问题列表 { get { return (PkList)this.AttrList("l问题列表"); } }
        }

        /// <summary>
        /// 获取已提交问题列表
        /// </summary>
        public class Pk获取已提交问题列表 : PkElm
        {
            /// <summary>
            /// Reads the same l问题列表 field as Pk获取问题列表.
            /// </summary>
            public Pk获取已提交问题列表(PkElm.Builder bb) : base(bb) { }
            /// <summary>问题列表</summary>
            public PkList 问题列表 { get { return (PkList)this.AttrList("l问题列表"); } }
        }

        /// <summary>
        /// 获取资源下载方式
        /// </summary>
        public class Pk获取资源下载方式 : PkElm
        {
            /// <summary>
            /// Every property returns its attribute text unchanged, with no parsing or validation
            /// in this type.
            /// </summary>
            public Pk获取资源下载方式(PkElm.Builder bb) : base(bb) { }
            /// <summary>下载方式</summary>
            public string 下载方式 { get { return this.Attr("下载方式"); } }
            /// <summary>Endpoint</summary>
            public string Endpoint { get { return this.Attr("Endpoint"); } }
            /// <summary>AccessId</summary>
            public string AccessId { get { return this.Attr("AccessId"); } }
            /// <summary>AccessKey</summary>
            public string AccessKey { get { return this.Attr("AccessKey"); } }
            /// <summary>Token</summary>
            public string Token { get { return this.Attr("Token"); } }
        }

        /// <summary>
        /// 获取卡号或密码对应产品
        /// </summary>
        public class Pk获取卡号或密码对应产品 : PkElm
        {
            /// <summary>
            /// The product key is read from the 产品键 attribute as plain text.
            /// </summary>
            public Pk获取卡号或密码对应产品(PkElm.Builder bb) : base(bb) { }
            /// <summary>产品键</summary>
            public string 产品键 { get { return this.Attr("产品键"); } }
        }

        /// <summary>
        /// 获取当前资源ID
        /// </summary>
        public class Pk获取资源ID :PkElm
        {
            /// <summary>
            /// 内容 is read from r内容 and cast to ResKey, the same way the resource replies read 文本内容.
            /// </summary>
            public Pk获取资源ID(PkElm.Builder bb) : base(bb) { }
            /// <summary>内容</summary>
            public ResKey 内容 { get { return (ResKey)Attr("r内容"); } }
        }

        #endregion
    }
}
