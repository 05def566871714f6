/*
 * Sends requests to one server connection and turns replies and server-pushed packets into typed
 * wrappers. Each Query method loads a TransferElm builder under a fixed command name and writes
 * its arguments as attributes or nested child elements. It then hands the builder to the base
 * Query together with a success lambda that converts the reply to the matching nested Pk type
 * before calling the caller's callback; the optional failure callback is passed through untouched.
 * The two Send methods build packets the same way but pass no callback. Packets the server pushes
 * arrive in OnPacketReceived, which routes them by Cmd to one of six events. The nested Pk classes
 * hold no fields; each property re-reads a packet attribute on every access.
 */
using System;
using Gan;

namespace BelsaVo {
    public class SrData : ClientSocket {
        /// <summary>
        /// Passes the page and the fixed value 4435 to ClientSocket; every SrData instance hands
        /// the base class the same number, and what it selects is decided there.
        /// </summary>
        public SrData(PageMngBase page): base(page, 4435) {}
        /// <summary>
        /// Handles packets pushed by the server. The base handler runs first, then the command name
        /// picks one event. Every case but the first converts the packet to its Pk wrapper so
        /// subscribers read typed properties; the first passes the packet on as a plain PkElm
        /// because its event takes nothing richer.
        /// </summary>
        public override void OnPacketReceived(TransferElm rv) {
            base.OnPacketReceived(rv);
            // Cmd strings must match exactly, including the leading s; a new pushed command needs
            // both a case here and an event, or it falls to the default.
            switch (rv.Cmd) {
                case "s微信正在扫码":
                    Gbl.Call(On微信正在扫码, (PkElm)rv);
                    break;
                case "s微信处理已完成":
                    Gbl.Call(On微信处理已完成, rv.Convert<Pk微信处理已完成>());
                    break;
                case "s扫码支付二维码":
                    Gbl.Call(On扫码支付二维码, rv.Convert<Pk扫码支付二维码>());
                    break;
                case "s在线支付成功":
                    Gbl.Call(On在线支付成功, rv.Convert<Pk在线支付成功>());
                    break;
                case "s在线激活成功":
                    Gbl.Call(On在线激活成功, rv.Convert<Pk在线激活成功>());
                    break;
                case "s在线充值成功":
                    Gbl.Call(On在线充值成功, rv.Convert<Pk在线充值成功>());
                    break;
                // Any Cmd not listed raises the exception built by Gbl.Exception, so an unexpected
                // push surfaces as an error instead of being ignored.
                default: throw Gbl.Exception();
            }
        }
        /// <summary>
        /// Wraps a user record; the two registration queries embed it by OuterXml. Most properties
        /// read attributes of the same name, but 照片 and 脸部 read keys carrying an extra r prefix
        /// (r照片, r脸部), and IsTeacher is read through Bool rather than as text, so renaming a
        /// property does not change the key it reads.
        /// </summary>
        public class Pk用户信息: PkElm {
            public string 编号 { get { return Attr("编号"); } }
            public string 姓名 { get { return Attr("姓名"); } }
            public string 分类 { get { return Attr("分类"); } }
            public string 所属棋院 { get { return Attr("所属棋院"); } }
            public string 省份 { get { return Attr("省份"); } }
            public string 地区 { get { return Attr("地区"); } }
            public string 性别 { get { return Attr("性别"); } }
            public string 照片 { get { return Attr("r照片"); } }
            public string 脸部 { get { return Attr("r脸部"); } }
            public bool IsTeacher { get { return Bool("IsTeacher"); } }
            public string 密码 { get { return Attr("密码"); } }
        }
        /// <summary>
        /// Being a PkElm, it can be passed as the o杂项 argument that several update queries nest as
        /// a child element; each property reads the attribute of its own name.
        /// </summary>
        public class Pk杂项: PkElm {
            public string 生日 { get { return Attr("生日"); } }
            public string 电话 { get { return Attr("电话"); } }
            public string QQ { get { return Attr("QQ"); } }
            public string 邮箱 { get { return Attr("邮箱"); } }
            public string 称呼 { get { return Attr("称呼"); } }
            public string 备注 { get { return Attr("备注"); } }
        }
        /// <summary>
        /// Typed view of the pushed s微信处理已完成 packet, exposing the single 处理结果 attribute.
        /// </summary>
        public class Pk微信处理已完成 : PkElm {
            public string 处理结果 { get { return Attr("处理结果"); } }
        }
        /// <summary>
        /// Typed view of the pushed s扫码支付二维码 packet; 支付方式 and Url are read independently, and
        /// either may be absent.
        /// </summary>
        public class Pk扫码支付二维码 : PkElm {
            public string 支付方式 { get { return Attr("支付方式"); } }
            public string Url { get { return Attr("Url"); } }
        }
        public class Pk在线支付成功 : PkElm {
            public string 支付方式 { get { return Attr("支付方式"); } }
        }
        public class Pk在线激活成功 : PkElm {
            public string 激活码 { get { return Attr("激活码"); } }
        }
        /// <summary>
        /// Has no properties of its own; subscribers of On在线充值成功 get only the base PkElm members.
        /// </summary>
        public class Pk在线充值成功 : PkElm {
        }
        /// <summary>
        /// Each event is raised only from OnPacketReceived, one per handled command, and receives
        /// the wrapper built there.
        /// </summary>
        public event Action<PkElm> On微信正在扫码;
        public event Action<Pk微信处理已完成> On微信处理已完成;
        public event Action<Pk扫码支付二维码> On扫码支付二维码;
        public event Action<Pk在线支付成功> On在线支付成功;
        public event Action<Pk在线激活成功> On在线激活成功;
        public event Action<Pk在线充值成功> On在线充值成功;
        /// <summary>
        /// Reply wrapper for q激活产品; the Xj and Vj wrappers below expose the same two attributes,
        /// ProductCode and RegistedCode.
        /// </summary>
        public class Pk激活产品 : PkElm {
            public string ProductCode { get { return Attr("ProductCode"); } }
            public string RegistedCode { get { return Attr("RegistedCode"); } }
        }
        /// <summary>
        /// Scalar arguments become attributes, and the machine-configuration list is nested as a
        /// child named l机器配置. On success the reply is converted to Pk激活产品; callbackIfFail, which
        /// may be left null, goes straight to the base Query.
        /// </summary>
        public void Query激活产品(string 产品键, string 激活码, PkList l机器配置, string 旧机器码, string 软件版本, string 操作系统, string 主机名, string Ip地址, Action<Pk激活产品> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q激活产品");
            b.SetAttr("产品键", 产品键);
            b.SetAttr("激活码", 激活码);
            // InnerXml on both sides, so the list's own outer tag is not sent: a list holding two
            // item elements yields an l机器配置 child containing just those two items.
            b.Append("l机器配置").InnerXml = l机器配置.InnerXml;
            b.SetAttr("旧机器码", 旧机器码);
            b.SetAttr("软件版本", 软件版本);
            b.SetAttr("操作系统", 操作系统);
            b.SetAttr("主机名", 主机名);
            b.SetAttr("Ip地址", Ip地址);
            // Convert runs inside the lambda, so it applies to the reply only when the base Query
            // takes the success path.
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk激活产品>()), callbackIfFail);
        }
        public class Pk激活产品Xj : PkElm {
            public string ProductCode { get { return Attr("ProductCode"); } }
            public string RegistedCode { get { return Attr("RegistedCode"); } }
        }
        /// <summary>
        /// Same attributes and nesting as Query激活产品; only the command name and reply type differ,
        /// so a change to the request shape must be made in all three activation methods.
        /// </summary>
        public void Query激活产品Xj(string 产品键, string 激活码, PkList l机器配置, string 旧机器码, string 软件版本, string 操作系统, string 主机名, string Ip地址, Action<Pk激活产品Xj> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q激活产品Xj");
            b.SetAttr("产品键", 产品键);
            b.SetAttr("激活码", 激活码);
            b.Append("l机器配置").InnerXml = l机器配置.InnerXml;
            b.SetAttr("旧机器码", 旧机器码);
            b.SetAttr("软件版本", 软件版本);
            b.SetAttr("操作系统", 操作系统);
            b.SetAttr("主机名", 主机名);
            b.SetAttr("Ip地址", Ip地址);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk激活产品Xj>()), callbackIfFail);
        }
        public class Pk激活产品Vj : PkElm {
            public string ProductCode { get { return Attr("ProductCode"); } }
            public string RegistedCode { get { return Attr("RegistedCode"); } }
        }
        /// <summary>
        /// Third copy of the activation request, sent as q激活产品Vj and converted to Pk激活产品Vj.
        /// </summary>
        public void Query激活产品Vj(string 产品键, string 激活码, PkList l机器配置, string 旧机器码, string 软件版本, string 操作系统, string 主机名, string Ip地址, Action<Pk激活产品Vj> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q激活产品Vj");
            b.SetAttr("产品键", 产品键);
            b.SetAttr("激活码", 激活码);
            b.Append("l机器配置").InnerXml = l机器配置.InnerXml;
            b.SetAttr("旧机器码", 旧机器码);
            b.SetAttr("软件版本", 软件版本);
            b.SetAttr("操作系统", 操作系统);
            b.SetAttr("主机名", 主机名);
            b.SetAttr("Ip地址", Ip地址);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk激活产品Vj>()), callbackIfFail);
        }
        public class Pk配置变动重新激活 : PkElm {
            public string RegistedCode { get { return Attr("RegistedCode"); } }
        }
        /// <summary>
        /// Unlike the activation requests, this sends 产品码 instead of 激活码 and has no 旧机器码 attribute;
        /// its reply exposes only RegistedCode.
        /// </summary>
        public void Query配置变动重新激活(string 产品键, string 产品码, PkList l机器配置, string 软件版本, string 操作系统, string 主机名, string Ip地址, Action<Pk配置变动重新激活> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q配置变动重新激活");
            b.SetAttr("产品键", 产品键);
            b.SetAttr("产品码", 产品码);
            b.Append("l机器配置").InnerXml = l机器配置.InnerXml;
            b.SetAttr("软件版本", 软件版本);
            b.SetAttr("操作系统", 操作系统);
            b.SetAttr("主机名", 主机名);
            b.SetAttr("Ip地址", Ip地址);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk配置变动重新激活>()), callbackIfFail);
        }
        /// <summary>
        /// Reply carries 省份 and 地区 alongside Area and Provider; each property reads its own
        /// attribute, so any of them may come back empty independently.
        /// </summary>
        public class PkIP2地区 : PkElm {
            public string 省份 { get { return Attr("省份"); } }
            public string 地区 { get { return Attr("地区"); } }
            public string Area { get { return Attr("Area"); } }
            public string Provider { get { return Attr("Provider"); } }
        }
        /// <summary>
        /// Sends the address as one IP attribute exactly as passed; no parsing or validation
        /// happens here.
        /// </summary>
        public void QueryIP2地区(string IP, Action<PkIP2地区> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("qIP2地区");
            b.SetAttr("IP", IP);
            Query(b, rv => Gbl.Call(callback, rv.Convert<PkIP2地区>()), callbackIfFail);
        }
        public class Pk地区棋院列表 : PkElm {
            /// <summary>
            /// Reads the list attribute l棋院List through AttrList but is typed as a single PkElm,
            /// unlike the IEnumerable&lt;PkElm&gt; list properties further down.
            /// </summary>
            public PkElm 棋院List { get { return AttrList("l棋院List"); } }
        }
        public void Query地区棋院列表(string 省份, string 地区, Action<Pk地区棋院列表> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q地区棋院列表");
            b.SetAttr("省份", 省份);
            b.SetAttr("地区", 地区);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk地区棋院列表>()), callbackIfFail);
        }
        public class Pk注册新账号 : PkElm {
            /// <summary>
            /// Returns the nested o用户信息 child through AttrObj as a plain PkElm, not as Pk用户信息;
            /// callers needing typed access must convert it themselves.
            /// </summary>
            public PkElm 用户信息 { get { return AttrObj("o用户信息"); } }
        }
        /// <summary>
        /// Unlike list arguments, the record is embedded by OuterXml, so the o用户信息 child wraps the
        /// whole element including its own tag, giving two nested levels in the request.
        /// </summary>
        public void Query注册新账号(Pk用户信息 o用户信息, Action<Pk注册新账号> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q注册新账号");
            b.Append("o用户信息").InnerXml = o用户信息.OuterXml;
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk注册新账号>()), callbackIfFail);
        }
        public class Pk注册老师账号 : PkElm {
        }
        /// <summary>
        /// Same nesting as Query注册新账号 under the command q注册老师账号; the reply type has no properties.
        /// </summary>
        public void Query注册老师账号(Pk用户信息 o用户信息, Action<Pk注册老师账号> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q注册老师账号");
            b.Append("o用户信息").InnerXml = o用户信息.OuterXml;
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk注册老师账号>()), callbackIfFail);
        }
        public class Pk迁移用户信息 : PkElm {
        }
        /// <summary>
        /// 玩家信息 is sent as a single attribute string, so any structure inside it must be encoded by
        /// the caller.
        /// </summary>
        public void Query迁移用户信息(string 玩家信息, Action<Pk迁移用户信息> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q迁移用户信息");
            b.SetAttr("玩家信息", 玩家信息);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk迁移用户信息>()), callbackIfFail);
        }
        public class Pk修改用户头像 : PkElm {
        }
        public void Query修改用户头像(string 丹朱号, ResUploadByte o照片资源, ResUploadByte o脸部资源, Action<Pk修改用户头像> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q修改用户头像");
            b.SetAttr("丹朱号", 丹朱号);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk修改用户头像>()), callbackIfFail);
        }
        /// <summary>
        /// The callback takes PkElm, so the reply is handed over with no Convert; the same holds
        /// for every method below whose callback is typed Action&lt;PkElm&gt;.
        /// </summary>
        public void Query修改用户密码(string 丹朱号, string 旧密码, string 新密码, Action<PkElm> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q修改用户密码");
            b.SetAttr("丹朱号", 丹朱号);
            b.SetAttr("旧密码", 旧密码);
            b.SetAttr("新密码", 新密码);
            Query(b, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        public void Query找回用户密码(string 丹朱号, string 手机, Action<PkElm> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q找回用户密码");
            b.SetAttr("丹朱号", 丹朱号);
            b.SetAttr("手机", 手机);
            Query(b, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        public class Pk修改用户资料New : PkElm {
        }
        /// <summary>
        /// Identity fields go in as attributes and o杂项 is nested by OuterXml, like the user record
        /// in registration; Query修改用户资料T sends the same request under a different command name.
        /// </summary>
        public void Query修改用户资料New(string 丹朱号, string 姓名, string 省份, string 地区, string 性别, PkElm o杂项, Action<Pk修改用户资料New> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q修改用户资料New");
            b.SetAttr("丹朱号", 丹朱号);
            b.SetAttr("姓名", 姓名);
            b.SetAttr("省份", 省份);
            b.SetAttr("地区", 地区);
            b.SetAttr("性别", 性别);
            b.Append("o杂项").InnerXml = o杂项.OuterXml;
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk修改用户资料New>()), callbackIfFail);
        }
        public class Pk修改用户资料T : PkElm {
        }
        public void Query修改用户资料T(string 丹朱号, string 姓名, string 省份, string 地区, string 性别, PkElm o杂项, Action<Pk修改用户资料T> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q修改用户资料T");
            b.SetAttr("丹朱号", 丹朱号);
            b.SetAttr("姓名", 姓名);
            b.SetAttr("省份", 省份);
            b.SetAttr("地区", 地区);
            b.SetAttr("性别", 性别);
            b.Append("o杂项").InnerXml = o杂项.OuterXml;
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk修改用户资料T>()), callbackIfFail);
        }
        public class Pk修改用户资料 : PkElm {
        }
        /// <summary>
        /// Sends the extra contact fields as separate attributes instead of a nested o杂项. The
        /// birthday is the one optional field: DateTime.MinValue means none.
        /// </summary>
        public void Query修改用户资料(string 丹朱号, string 姓名, string 省份, string 地区, string 性别, DateTime d生日, string 邮箱, string QQ, string 电话, Action<Pk修改用户资料> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q修改用户资料");
            b.SetAttr("丹朱号", 丹朱号);
            b.SetAttr("姓名", 姓名);
            b.SetAttr("省份", 省份);
            b.SetAttr("地区", 地区);
            b.SetAttr("性别", 性别);
            // default(DateTime) equals DateTime.MinValue, so passing it skips this block and the
            // packet carries no d生日 attribute at all; any other date is written as Str_yyyyMMdd
            // renders it.
            if (DateTime.MinValue != d生日)
                b.SetAttr("d生日", d生日.Str_yyyyMMdd());
            b.SetAttr("邮箱", 邮箱);
            b.SetAttr("QQ", QQ);
            b.SetAttr("电话", 电话);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk修改用户资料>()), callbackIfFail);
        }
        public class Pk获取用户信息 : PkElm {
        }
        public void Query获取用户信息(string 丹朱号, Action<Pk获取用户信息> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q获取用户信息");
            b.SetAttr("丹朱号", 丹朱号);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取用户信息>()), callbackIfFail);
        }
        public class Pk获取棋院信息 : PkElm {
            /// <summary>
            /// Reads the nested o棋院信息 through AttrObj; the 定制 variant below reads the same child
            /// but is looked up by Uid instead of 丹朱号.
            /// </summary>
            public PkElm 棋院信息 { get { return AttrObj("o棋院信息"); } }
        }
        public void Query获取棋院信息(string 丹朱号, Action<Pk获取棋院信息> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q获取棋院信息");
            b.SetAttr("丹朱号", 丹朱号);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取棋院信息>()), callbackIfFail);
        }
        public class Pk获取定制棋院信息 : PkElm {
            public PkElm 棋院信息 { get { return AttrObj("o棋院信息"); } }
        }
        public void Query获取定制棋院信息(string Uid, Action<Pk获取定制棋院信息> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q获取定制棋院信息");
            b.SetAttr("Uid", Uid);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取定制棋院信息>()), callbackIfFail);
        }
        public class Pk修改棋院资料 : PkElm {
        }
        /// <summary>
        /// Six flat attributes and no nested element; empty strings are sent as given rather than
        /// omitted.
        /// </summary>
        public void Query修改棋院资料(string 丹朱号, string 名称, string 全称, string 省份, string 地区, string 电话, Action<Pk修改棋院资料> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q修改棋院资料");
            b.SetAttr("丹朱号", 丹朱号);
            b.SetAttr("名称", 名称);
            b.SetAttr("全称", 全称);
            b.SetAttr("省份", 省份);
            b.SetAttr("地区", 地区);
            b.SetAttr("电话", 电话);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk修改棋院资料>()), callbackIfFail);
        }
        public class Pk获取老师棋院列表 : PkElm {
            /// <summary>
            /// Reads l棋院列表 as a sequence of PkElm, one per entry.
            /// </summary>
            public System.Collections.Generic.IEnumerable<PkElm> 棋院列表 { get { return AttrList("l棋院列表"); } }
        }
        public void Query获取老师棋院列表(bool Is系统管理员, Action<Pk获取老师棋院列表> callback, Action<string> callbackIfFail = null) {
            // Command name starts with n rather than q, as in Query获取老师列表 and Query发送短信; the base
            // Query receives it like any other builder.
            var b = PkElm.LoadBuilder<TransferElm>("n获取老师棋院列表");
            // The flag is sent only when true, as T; false leaves the attribute out rather than
            // sending F.
            if (Is系统管理员)
                b.SetAttr("Is系统管理员", "T");
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取老师棋院列表>()), callbackIfFail);
        }
        public class Pk获取老师列表 : PkElm {
            public System.Collections.Generic.IEnumerable<PkElm> 老师列表 { get { return AttrList("l老师列表"); } }
        }
        public void Query获取老师列表(string 分校, Action<Pk获取老师列表> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("n获取老师列表");
            b.SetAttr("分校", 分校);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取老师列表>()), callbackIfFail);
        }
        /// <summary>
        /// Combines four attributes with the o杂项 child nested by OuterXml; the reply reaches the
        /// callback unconverted.
        /// </summary>
        public void Query添加老师(string 分校, string 编号, string QxLevel, PkElm o杂项, Action<PkElm> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q添加老师");
            b.SetAttr("分校", 分校);
            b.SetAttr("编号", 编号);
            b.SetAttr("QxLevel", QxLevel);
            b.Append("o杂项").InnerXml = o杂项.OuterXml;
            Query(b, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        public class Pk充值卡绑定丹朱号 : PkElm {
        }
        /// <summary>
        /// Three flat attributes; the reply wrapper has no properties, so success is signalled only
        /// by the callback being reached.
        /// </summary>
        public void Query充值卡绑定丹朱号(string 卡号, string 激活棋院, string 丹朱号, Action<Pk充值卡绑定丹朱号> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q充值卡绑定丹朱号");
            b.SetAttr("卡号", 卡号);
            b.SetAttr("激活棋院", 激活棋院);
            b.SetAttr("丹朱号", 丹朱号);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk充值卡绑定丹朱号>()), callbackIfFail);
        }
        /// <summary>
        /// Numeric arguments go through SetInt rather than SetAttr; i起始号 and 数量 are sent as given
        /// with no range check here.
        /// </summary>
        public void Query验证充值卡绑定棋院(string 棋院号, int i起始号, int 数量, Action<PkElm> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q验证充值卡绑定棋院");
            b.SetAttr("棋院号", 棋院号);
            b.SetInt("i起始号", i起始号);
            b.SetInt("数量", 数量);
            Query(b, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        public void Query发送短信(string 手机号码, string 内容, Action<PkElm> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("n发送短信");
            b.SetAttr("手机号码", 手机号码);
            b.SetAttr("内容", 内容);
            Query(b, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        public class Pk购买产品 : PkElm {
            public string 回执号 { get { return Attr("回执号"); } }
        }
        /// <summary>
        /// 收据数据 travels as one attribute; the reply exposes 回执号, the same name Send用户登录 takes as an
        /// argument.
        /// </summary>
        public void Query购买产品(string 收据数据, Action<Pk购买产品> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q购买产品");
            b.SetAttr("收据数据", 收据数据);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk购买产品>()), callbackIfFail);
        }
        public class Pk获取公告 : PkElm {
            public System.Collections.Generic.IEnumerable<PkElm> 公告列表 { get { return AttrList("l公告列表"); } }
        }
        public void Query获取公告(string 棋院号, string 姓名, Action<Pk获取公告> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q获取公告");
            b.SetAttr("棋院号", 棋院号);
            b.SetAttr("姓名", 姓名);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取公告>()), callbackIfFail);
        }
        public class Pk用户登录IA : PkElm {
            /// <summary>
            /// The login reply is read as a sequence of l课程 entries.
            /// </summary>
            public System.Collections.Generic.IEnumerable<PkElm> 课程 { get { return AttrList("l课程"); } }
        }
        public void Query用户登录IA(string 设备Id, Action<Pk用户登录IA> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q用户登录IA");
            b.SetAttr("设备Id", 设备Id);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk用户登录IA>()), callbackIfFail);
        }
        public class Pk获取订单MP : PkElm {
            public string 订单号 { get { return Attr("订单号"); } }
            public string 订单信息 { get { return Attr("订单信息"); } }
        }
        /// <summary>
        /// Mixes attributes, the l商品列表 child built from the list's InnerXml, and an optional flag.
        /// </summary>
        public void Query获取订单MP(string 设备Id, string 支付方式, string 用户, PkList l商品列表, bool Is不允许重复购买, Action<Pk获取订单MP> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q获取订单MP");
            b.SetAttr("设备Id", 设备Id);
            b.SetAttr("支付方式", 支付方式);
            b.SetAttr("用户", 用户);
            b.Append("l商品列表").InnerXml = l商品列表.InnerXml;
            // The attribute is written only inside the if, so whenever present it is T; a false
            // flag leaves it out, matching the other flags in this class.
            if (Is不允许重复购买) b.SetAttr("Is不允许重复购买", Is不允许重复购买 ? "T" : "F"); 
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取订单MP>()), callbackIfFail);
        }
        public void Query确认支付MP(string 设备Id, string 订单号, Action<PkElm> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q确认支付MP");
            b.SetAttr("设备Id", 设备Id);
            b.SetAttr("订单号", 订单号);
            Query(b, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        public class Pk注册VE编号 : PkElm {
            public System.Collections.Generic.IEnumerable<PkElm> 用户信息 { get { return AttrList("l用户信息"); } }
        }
        /// <summary>
        /// The registration list is nested by InnerXml alongside 项目; Query注册VF编号 sends the same
        /// list without 项目. Both replies read l用户信息 as a sequence of PkElm.
        /// </summary>
        public void Query注册VE编号(PkList l注册信息, string 项目, Action<Pk注册VE编号> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q注册VE编号");
            b.Append("l注册信息").InnerXml = l注册信息.InnerXml;
            b.SetAttr("项目", 项目);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk注册VE编号>()), callbackIfFail);
        }
        public class Pk注册VF编号 : PkElm {
            public System.Collections.Generic.IEnumerable<PkElm> 用户信息 { get { return AttrList("l用户信息"); } }
        }
        public void Query注册VF编号(PkList l注册信息, Action<Pk注册VF编号> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q注册VF编号");
            b.Append("l注册信息").InnerXml = l注册信息.InnerXml;
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk注册VF编号>()), callbackIfFail);
        }
        public class Pk获取微信Token : PkElm {
            public string Access_token { get { return Attr("Access_token"); } }
        }
        /// <summary>
        /// Token lookup keyed by 棋院号 and 类别; the _OpenId variant below keys on OpenId alone and
        /// reads the same Access_token attribute.
        /// </summary>
        public void Query获取微信Token(string 棋院号, string 类别, Action<Pk获取微信Token> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q获取微信Token");
            b.SetAttr("棋院号", 棋院号);
            b.SetAttr("类别", 类别);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取微信Token>()), callbackIfFail);
        }
        public class Pk获取微信Token_OpenId : PkElm {
            public string Access_token { get { return Attr("Access_token"); } }
        }
        public void Query获取微信Token_OpenId(string OpenId, Action<Pk获取微信Token_OpenId> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q获取微信Token_OpenId");
            b.SetAttr("OpenId", OpenId);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取微信Token_OpenId>()), callbackIfFail);
        }
        public class Pk获取二维码Url : PkElm {
            public string Url { get { return Attr("Url"); } }
        }
        /// <summary>
        /// o参数 is nested by OuterXml, so the parameter element keeps its own tag inside the o参数
        /// child; the _New variant differs only in command name and reply type.
        /// </summary>
        public void Query获取二维码Url(PkElm o参数, Action<Pk获取二维码Url> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q获取二维码Url");
            b.Append("o参数").InnerXml = o参数.OuterXml;
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取二维码Url>()), callbackIfFail);
        }
        public class Pk获取二维码Url_New : PkElm {
            public string Url { get { return Attr("Url"); } }
        }
        public void Query获取二维码Url_New(PkElm o参数, Action<Pk获取二维码Url_New> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q获取二维码Url_New");
            b.Append("o参数").InnerXml = o参数.OuterXml;
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取二维码Url_New>()), callbackIfFail);
        }
        /// <summary>
        /// 终端Id is the only attribute; Query二维码已处理 below sends the same key.
        /// </summary>
        public void Query客户端扫码(string 终端Id, Action<PkElm> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q客户端扫码");
            b.SetAttr("终端Id", 终端Id);
            Query(b, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        public void Query微信登录请求(string 丹朱号, string LastBranch, Action<PkElm> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q微信登录请求");
            b.SetAttr("丹朱号", 丹朱号);
            b.SetAttr("LastBranch", LastBranch);
            Query(b, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        /// <summary>
        /// Sends 处理结果 under the same attribute name that the pushed s微信处理已完成 packet exposes through
        /// Pk微信处理已完成.
        /// </summary>
        public void Query二维码已处理(string 终端Id, string 处理结果, Action<PkElm> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q二维码已处理");
            b.SetAttr("终端Id", 终端Id);
            b.SetAttr("处理结果", 处理结果);
            Query(b, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        public class Pk获取企业号Token : PkElm {
            public string Access_token { get { return Attr("Access_token"); } }
        }
        /// <summary>
        /// Keyed by CorpId plus 消息类别; QueryUserIdToOpenId below shares the CorpId attribute name.
        /// </summary>
        public void Query获取企业号Token(string CorpId, string 消息类别, Action<Pk获取企业号Token> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q获取企业号Token");
            b.SetAttr("CorpId", CorpId);
            b.SetAttr("消息类别", 消息类别);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取企业号Token>()), callbackIfFail);
        }
        public class PkUserIdToOpenId : PkElm {
            public string OpenId { get { return Attr("OpenId"); } }
        }
        public void QueryUserIdToOpenId(string CorpId, string UserId, Action<PkUserIdToOpenId> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("qUserIdToOpenId");
            b.SetAttr("CorpId", CorpId);
            b.SetAttr("UserId", UserId);
            Query(b, rv => Gbl.Call(callback, rv.Convert<PkUserIdToOpenId>()), callbackIfFail);
        }
        public class Pk获取扫码支付二维码 : PkElm {
            public string Url { get { return Attr("Url"); } }
        }
        /// <summary>
        /// Sends the same item fields as Query生成预付单 plus 丹朱号, and 数量 through SetInt; the reply's
        /// Url uses the same attribute name as the pushed Pk扫码支付二维码.
        /// </summary>
        public void Query获取扫码支付二维码(string 丹朱号, string 棋院, string 商品名称, int 数量, string 支付方式, Action<Pk获取扫码支付二维码> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q获取扫码支付二维码");
            b.SetAttr("丹朱号", 丹朱号);
            b.SetAttr("棋院", 棋院);
            b.SetAttr("商品名称", 商品名称);
            b.SetInt("数量", 数量);
            b.SetAttr("支付方式", 支付方式);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk获取扫码支付二维码>()), callbackIfFail);
        }
        /// <summary>
        /// The reply is passed raw; Query生成预付单Vj sends identical fields and converts its reply to
        /// expose 订单号 and Url.
        /// </summary>
        public void Query生成预付单(string 棋院, string 商品名称, int 数量, string 支付方式, Action<PkElm> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q生成预付单");
            b.SetAttr("棋院", 棋院);
            b.SetAttr("商品名称", 商品名称);
            b.SetInt("数量", 数量);
            b.SetAttr("支付方式", 支付方式);
            Query(b, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        /// <summary>
        /// Two flat attributes, 订单号 and 支付方式; the reply reaches the callback unconverted.
        /// </summary>
        public void Query已成功支付(string 订单号, string 支付方式, Action<PkElm> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q已成功支付");
            b.SetAttr("订单号", 订单号);
            b.SetAttr("支付方式", 支付方式);
            Query(b, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        public class Pk生成预付单Vj : PkElm {
            public string 订单号 { get { return Attr("订单号"); } }
            public string Url { get { return Attr("Url"); } }
        }
        public void Query生成预付单Vj(string 棋院, string 商品名称, int 数量, string 支付方式, Action<Pk生成预付单Vj> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q生成预付单Vj");
            b.SetAttr("棋院", 棋院);
            b.SetAttr("商品名称", 商品名称);
            b.SetInt("数量", 数量);
            b.SetAttr("支付方式", 支付方式);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk生成预付单Vj>()), callbackIfFail);
        }
        public class Pk查询订单Vj : PkElm {
            public string 订单号 { get { return Attr("订单号"); } }
            public string 激活码 { get { return Attr("激活码"); } }
        }
        /// <summary>
        /// Looks up by 订单号 alone; the reply exposes both 订单号 and 激活码.
        /// </summary>
        public void Query查询订单Vj(string 订单号, Action<Pk查询订单Vj> callback, Action<string> callbackIfFail = null) {
            var b = PkElm.LoadBuilder<TransferElm>("q查询订单Vj");
            b.SetAttr("订单号", 订单号);
            Query(b, rv => Gbl.Call(callback, rv.Convert<Pk查询订单Vj>()), callbackIfFail);
        }
        /// <summary>
        /// Built like a query but handed to Send with no callbacks, so no reply reaches the caller
        /// through this method. i积分 is written by SetInt, and Is已付费 appears only when true, as T.
        /// </summary>
        public void Send用户登录(string 棋院号, string 姓名, string 省份, string 地区, int i积分, string 电话, string 设备型号, string IOS, string IDFV, bool Is已付费, string 回执号) {
            var a = PkElm.LoadBuilder<TransferElm>("c用户登录");
            a.SetAttr("棋院号", 棋院号);
            a.SetAttr("姓名", 姓名);
            a.SetAttr("省份", 省份);
            a.SetAttr("地区", 地区);
            a.SetInt("i积分", i积分);
            a.SetAttr("电话", 电话);
            a.SetAttr("设备型号", 设备型号);
            a.SetAttr("IOS", IOS);
            a.SetAttr("IDFV", IDFV);
            if (Is已付费)
                a.SetAttr("Is已付费", "T");
            a.SetAttr("回执号", 回执号);
            Send(a);
        }
        /// <summary>
        /// Sends a subset of the login fields under c用户积分更新, also through Send with no callback.
        /// </summary>
        public void Send用户积分更新(string 棋院号, string 姓名, int i积分, string IDFV) {
            var a = PkElm.LoadBuilder<TransferElm>("c用户积分更新");
            a.SetAttr("棋院号", 棋院号);
            a.SetAttr("姓名", 姓名);
            a.SetInt("i积分", i积分);
            a.SetAttr("IDFV", IDFV);
            Send(a);
        }
    }
}
