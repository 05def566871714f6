/*
 * Turns a client socket into typed operations for a protocol whose packets are named elements with
 * string attributes and nested list or object children. The callback-style Query methods build a
 * TransferElm from a command name, fill its attributes and children, and hand it to Query. The
 * success lambda either converts the reply into one of the nested Pk types or passes it on as a
 * plain PkElm, and the failure callback is passed on unchanged. Send methods build packets the
 * same way but only call Send, with no reply handling. Incoming packets reach OnPacketReceived,
 * which runs the base handling first and then maps each known push command onto one of the public
 * events.
 */
namespace BelsaVo.Net
{
    using BelsaVo.Wf;
    using BelsaVo.Wj;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Threading.Tasks;

    /// <summary>
    /// SrData declares no fields beyond its events, so any connection state it relies on comes from
    /// ClientSocket. The events are raised only from OnPacketReceived, so a handler attached after
    /// a push has arrived does not see that push.
    /// </summary>
    public class SrData : ClientSocket
    {
        /// <summary>
        /// Unlike the other events, this one carries the raw PkElm, because its case in
        /// OnPacketReceived forwards the packet without converting it to a nested Pk type.
        /// </summary>
        public event System.Action<PkElm> On微信正在扫码;
        public event System.Action<Pk微信处理已完成> On微信处理已完成;
        public event System.Action<Pk扫码支付二维码> On扫码支付二维码;
        public event System.Action<Pk在线支付成功> On在线支付成功;
        public event System.Action<Pk在线激活成功> On在线激活成功;
        public event System.Action<Pk在线充值成功> On在线充值成功;
        /// <summary>
        /// A read-only view over a user record built from received data. It also serves as input:
        /// Query注册新账号 and Query注册老师账号 embed an instance's OuterXml into the outgoing packet.
        /// </summary>
        public class Pk用户信息 : PkElm
        {
            public Pk用户信息(PkElm.Builder bb) : base(bb)
            {
            }

            public string 编号
            {
                get
                {
                    // Each string property here is a direct Attr lookup whose key matches the
                    // property name, except 照片 and 脸部 below.
                    return Attr("编号");
                }
            }
            public string 姓名
            {
                get
                {
                    return Attr("姓名");
                }
            }
            public string 分类
            {
                get
                {
                    return Attr("分类");
                }
            }
            public string 所属棋院
            {
                get
                {
                    return Attr("所属棋院");
                }
            }
            public string 省份
            {
                get
                {
                    return Attr("省份");
                }
            }
            public string 地区
            {
                get
                {
                    return Attr("地区");
                }
            }
            public string 性别
            {
                get
                {
                    return Attr("性别");
                }
            }
            public string 照片
            {
                get 
                {
                    // The key carries an r prefix that the property name lacks, so renaming either
                    // the key or the property alone breaks the lookup.
                    return Attr("r照片");
                }
            }
            public string 脸部
            {
                get 
                {
                    // Same prefixed-key pattern as 照片: the property 脸部 reads the key r脸部.
                    return Attr("r脸部");
                }
            }
            public bool IsTeacher 
            {
                get
                {
                    // Read through Bool rather than Attr, so the attribute text is interpreted by
                    // the base class's boolean conversion instead of being returned as a string.
                    return Bool("IsTeacher");
                }
            }
            /// <summary>
            /// 棋院系统管理员密码
            ///  VJ棋院连接时认证使用(不显示)
            /// </summary>
            public string 密码
            {
                get
                {
                    return  Attr("密码");
                }
            }
        }

        /// <summary>
        /// Groups contact fields read as plain attributes. The Query methods that take an o杂项
        /// argument are typed as plain PkElm, not as this class.
        /// </summary>
        public class Pk杂项 : PkElm
        {
            public Pk杂项(PkElm.Builder bb) : base(bb) { }

            public string 生日
            {
                get
                {
                    return Attr("生日");
                }
            }
            public string 电话
            {
                get
                {
                    return Attr("电话");
                }
            }
            public string QQ
            {
                get
                {
                    return Attr("QQ");
                }
            }
            public string 邮箱
            {
                get
                {
                    return Attr("邮箱");
                }
            }
            public string 称呼
            {
                get
                {
                    return Attr("称呼");
                }
            }
            public string 备注
            {
                get
                {
                    return Attr("备注");
                }
            }
        }
        /// <summary>
        /// Payload of the s微信处理已完成 push. 处理结果 is the only field it reads.
        /// </summary>
        public class Pk微信处理已完成 : PkElm
        {
            public Pk微信处理已完成(PkElm.Builder bb) : base(bb) { }

            public string 处理结果
            {
                get
                {
                    return Attr("处理结果");
                }
            }
        }
        /// <summary>
        /// Payload of the s扫码支付二维码 push. It is a separate type from Pk获取扫码支付二维码, which is the reply
        /// to the matching request method.
        /// </summary>
        public class Pk扫码支付二维码 : PkElm
        {
            public Pk扫码支付二维码(PkElm.Builder bb) : base(bb) { }

            public string 支付方式
            {
                get
                {
                    return Attr("支付方式");
                }
            }
            public string Url
            {
                get
                {
                    return Attr("Url");
                }
            }
        }
        /// <summary>
        /// Payload of the s在线支付成功 push, exposing only the payment method attribute.
        /// </summary>
        public class Pk在线支付成功 : PkElm
        {
            public Pk在线支付成功(PkElm.Builder bb) : base(bb) { }

            public string 支付方式
            {
                get
                {
                    return Attr("支付方式");
                }
            }
        }
        /// <summary>
        /// Payload of the s在线激活成功 push. Handlers of On在线激活成功 read 激活码 from it.
        /// </summary>
        public class Pk在线激活成功 : PkElm
        {
            public Pk在线激活成功(PkElm.Builder bb) : base(bb) { }

            public string 激活码
            {
                get
                {
                    return Attr("激活码");
                }
            }
        }
        /// <summary>
        /// Declares no accessors of its own. Handlers of On在线充值成功 get only what the PkElm base
        /// exposes.
        /// </summary>
        public class Pk在线充值成功 : PkElm
        {
            public Pk在线充值成功(PkElm.Builder bb) : base(bb) { }
        }
        /// <summary>
        /// Reply to Query激活产品. The Xj and Vj variants below read the same two attributes, and they
        /// exist as separate types so each activation method hands its callback a distinct type.
        /// </summary>
        public class Pk激活产品 : PkElm
        {
            public Pk激活产品(PkElm.Builder bb) : base(bb) { }

            public string ProductCode
            {
                get
                {
                    return Attr("ProductCode");
                }
            }
            public string RegistedCode
            {
                get
                {
                    return Attr("RegistedCode");
                }
            }
        }
        /// <summary>
        /// Reply type for Query激活产品Xj. It has the same accessors as Pk激活产品.
        /// </summary>
        public class Pk激活产品Xj : PkElm
        {
            public Pk激活产品Xj(PkElm.Builder bb) : base(bb) { }

            public string ProductCode
            {
                get
                {
                    return Attr("ProductCode");
                }
            }
            public string RegistedCode
            {
                get
                {
                    return Attr("RegistedCode");
                }
            }
        }
        /// <summary>
        /// Reply type for Query激活产品Vj. It has the same accessors as Pk激活产品.
        /// </summary>
        public class Pk激活产品Vj : PkElm
        {
            public Pk激活产品Vj(PkElm.Builder bb) : base(bb) { }

            public string ProductCode
            {
                get
                {
                    return Attr("ProductCode");
                }
            }
            public string RegistedCode
            {
                get
                {
                    return Attr("RegistedCode");
                }
            }
        }
        /// <summary>
        /// Reply to Query配置变动重新激活. Only RegistedCode is read here; there is no ProductCode
        /// accessor, unlike the activation replies.
        /// </summary>
        public class Pk配置变动重新激活 : PkElm
        {
            public Pk配置变动重新激活(PkElm.Builder bb) : base(bb) { }

            public string RegistedCode
            {
                get
                {
                    return Attr("RegistedCode");
                }
            }
        }
        /// <summary>
        /// Reply to QueryIP2地区. It carries both the Chinese-named 省份/地区 attributes and the separate
        /// Area and Provider attributes.
        /// </summary>
        public class PkIP2地区 : PkElm
        {
            public PkIP2地区(PkElm.Builder bb) : base(bb) { }

            public string 省份
            {
                get
                {
                    return Attr("省份");
                }
            }
            public string 地区
            {
                get
                {
                    return Attr("地区");
                }
            }
            public string Area
            {
                get
                {
                    return Attr("Area");
                }
            }
            public string Provider
            {
                get
                {
                    return Attr("Provider");
                }
            }
        }
        /// <summary>
        /// Unlike the other l-prefixed accessors in this file, which are typed
        /// IEnumerable&lt;PkElm&gt;, 棋院List is typed as a single PkElm. Callers therefore receive
        /// the AttrList result through that type.
        /// </summary>
        public class Pk地区棋院列表 : PkElm
        {
            public Pk地区棋院列表(PkElm.Builder bb) : base(bb) { }

            public PkElm 棋院List
            {
                get
                {
                    return AttrList("l棋院List");
                }
            }
        }
        /// <summary>
        /// Reply to Query注册新账号. The o-prefixed key is read with AttrObj, so 用户信息 is a nested
        /// element rather than a string.
        /// </summary>
        public class Pk注册新账号 : PkElm
        {
            public Pk注册新账号(PkElm.Builder bb) : base(bb) { }

            public PkElm 用户信息
            {
                get
                {
                    return AttrObj("o用户信息");
                }
            }
        }
        /// <summary>
        /// This reply type and the several that follow declare only a constructor. They give each
        /// Query method's callback its own type while exposing nothing beyond PkElm.
        /// </summary>
        public class Pk注册老师账号 : PkElm
        {
            public Pk注册老师账号(PkElm.Builder bb) : base(bb) { }
        }
        public class Pk迁移用户信息 : PkElm
        {
            public Pk迁移用户信息(PkElm.Builder bb) : base(bb) { }
        }
        public class Pk修改用户资料New : PkElm
        {
            public Pk修改用户资料New(PkElm.Builder bb) : base(bb) { }
        }
        public class Pk修改用户资料T : PkElm
        {
            public Pk修改用户资料T(PkElm.Builder bb) : base(bb) { }
        }
        public class Pk修改用户资料 : PkElm
        {
            public Pk修改用户资料(PkElm.Builder bb) : base(bb) { }
        }
        public class Pk获取用户信息 : PkElm
        {
            public Pk获取用户信息(PkElm.Builder bb) : base(bb) { }
        }
        /// <summary>
        /// Reply to Query获取棋院信息. Pk获取定制棋院信息 below reads the same o棋院信息 child.
        /// </summary>
        public class Pk获取棋院信息 : PkElm
        {
            public Pk获取棋院信息(PkElm.Builder bb) : base(bb) { }

            public PkElm 棋院信息
            {
                get
                {
                    return AttrObj("o棋院信息");
                }
            }
        }
        /// <summary>
        /// Reply to Query获取定制棋院信息, which is keyed by Uid rather than by 丹朱号.
        /// </summary>
        public class Pk获取定制棋院信息 : PkElm
        {
            public Pk获取定制棋院信息(PkElm.Builder bb) : base(bb) { }

            public PkElm 棋院信息
            {
                get
                {
                    return AttrObj("o棋院信息");
                }
            }
        }
        public class Pk修改棋院资料 : PkElm
        {
            public Pk修改棋院资料(PkElm.Builder bb) : base(bb) { }
        }
        /// <summary>
        /// Reply to the n-prefixed Query获取老师棋院列表. Its list is read from the l棋院列表 child via
        /// AttrList.
        /// </summary>
        public class Pk获取老师棋院列表 : PkElm
        {
            public Pk获取老师棋院列表(PkElm.Builder bb) : base(bb) { }

            public IEnumerable<PkElm> 棋院列表
            {
                get
                {
                    return AttrList("l棋院列表");
                }
            }
        }
        /// <summary>
        /// Reply to Query获取老师列表. Its list is read from the l老师列表 child.
        /// </summary>
        public class Pk获取老师列表 : PkElm
        {
            public Pk获取老师列表(PkElm.Builder bb) : base(bb) { }

            public IEnumerable<PkElm> 老师列表
            {
                get
                {
                    return AttrList("l老师列表");
                }
            }
        }

        public class Pk充值卡绑定丹朱号 : PkElm
        {
            public Pk充值卡绑定丹朱号(PkElm.Builder bb) : base(bb) { }
        }
        /// <summary>
        /// Reply to Query购买产品. It exposes the 回执号 attribute, a value of the kind Send用户登录 also
        /// takes.
        /// </summary>
        public class Pk购买产品 : PkElm
        {
            public Pk购买产品(PkElm.Builder bb) : base(bb) { }
            
            public string 回执号
            {
                get
                {
                    return Attr("回执号");
                }
            }  
        }
        /// <summary>
        /// Reply to Query获取公告. Its announcement entries come from the l公告列表 child.
        /// </summary>
        public class Pk获取公告 : PkElm
        {
            public Pk获取公告(PkElm.Builder bb) : base(bb) { }
   
            public IEnumerable<PkElm> 公告列表
            {
                get
                {
                    return AttrList("l公告列表");
                }
            }
        }
        /// <summary>
        /// Reply to Query用户登录IA. It exposes the l课程 child as a sequence of elements.
        /// </summary>
        public class Pk用户登录IA : PkElm
        {
            public Pk用户登录IA(PkElm.Builder bb) : base(bb) { }

            public IEnumerable<PkElm> 课程
            {
                get
                {
                    return AttrList("l课程");
                }
            }
        }
        /// <summary>
        /// Reply to Query获取订单MP, exposing the order number and the order information as plain
        /// strings.
        /// </summary>
        public class Pk获取订单MP : PkElm
        {
            public Pk获取订单MP(PkElm.Builder bb) : base(bb) { }

            public string 订单号
            {
                get
                {
                    return Attr("订单号");
                }
            }
            public string 订单信息
            {
                get
                {
                    return Attr("订单信息");
                }
            }
        }
        /// <summary>
        /// Reply to Query注册VE编号. Pk注册VF编号 below has the identical shape for the VF request.
        /// </summary>
        public class Pk注册VE编号 : PkElm
        {
            public Pk注册VE编号(PkElm.Builder bb) : base(bb) { }

            public IEnumerable<PkElm> 用户信息
            {
                get
                {
                    return AttrList("l用户信息");
                }
            }
        }
        public class Pk注册VF编号 : PkElm
        {
            public Pk注册VF编号(PkElm.Builder bb) : base(bb) { }

            public IEnumerable<PkElm> 用户信息
            {
                get
                {
                    return AttrList("l用户信息");
                }
            }
        }
        /// <summary>
        /// The three token replies here and below each expose only Access_token. They differ only
        /// in which request produces them.
        /// </summary>
        public class Pk获取微信Token : PkElm
        {
            public Pk获取微信Token(PkElm.Builder bb) : base(bb) { }

            public string Access_token
            {
                get
                {
                    return Attr("Access_token");
                }
            }
        }
        public class Pk获取微信Token_OpenId : PkElm
        {
            public Pk获取微信Token_OpenId(PkElm.Builder bb) : base(bb) { }

            public string Access_token
            {
                get
                {
                    return Attr("Access_token");
                }
            }
        }
        /// <summary>
        /// Reply to Query获取二维码Url. The _New variant below reads the same Url attribute for its own
        /// command.
        /// </summary>
        public class Pk获取二维码Url : PkElm
        {
            public Pk获取二维码Url(PkElm.Builder bb) : base(bb) { }

            public string Url
            {
                get
                {
                    return Attr("Url");
                }
            }
        }
        public class Pk获取二维码Url_New : PkElm
        {
            public Pk获取二维码Url_New(PkElm.Builder bb) : base(bb) { }

            public string Url
            {
                get
                {
                    return Attr("Url");
                }
            }
        }
        public class Pk获取企业号Token : PkElm
        {
            public Pk获取企业号Token(PkElm.Builder bb) : base(bb) { }

            public string Access_token
            {
                get
                {
                    return Attr("Access_token");
                }
            }
        }
        /// <summary>
        /// Reply to QueryUserIdToOpenId, exposing the resulting OpenId.
        /// </summary>
        public class PkUserIdToOpenId : PkElm
        {
            public PkUserIdToOpenId(PkElm.Builder bb) : base(bb) { }

            public string OpenId
            {
                get
                {
                    return Attr("OpenId");
                }
            }
        }
        /// <summary>
        /// Reply to Query获取扫码支付二维码, carrying the payment QR URL.
        /// </summary>
        public class Pk获取扫码支付二维码 : PkElm
        {
            public Pk获取扫码支付二维码(PkElm.Builder bb) : base(bb) { }

            public string Url
            {
                get
                {
                    return Attr("Url");
                }
            }
        }
        /// <summary>
        /// Reply to Query生成预付单Vj. The non-Vj Query生成预付单 has no typed reply and passes back a plain
        /// PkElm instead.
        /// </summary>
        public class Pk生成预付单Vj : PkElm
        {
            public Pk生成预付单Vj(PkElm.Builder bb) : base(bb) { }

            public string 订单号
            {
                get
                {
                    return Attr("订单号");
                }
            }
            public string Url
            {
                get
                {
                    return Attr("Url");
                }
            }
        }
        /// <summary>
        /// Reply to Query查询订单Vj, returning the order number together with an 激活码.
        /// </summary>
        public class Pk查询订单Vj : PkElm
        {
            public Pk查询订单Vj(PkElm.Builder bb) : base(bb) { }

            public string 订单号
            {
                get
                {
                    return Attr("订单号");
                }
            }
            public string 激活码
            {
                get
                {
                    return Attr("激活码");
                }
            }
        }

        /// <summary>
        /// Forwards the page and the fixed value 4435 to the ClientSocket constructor; nothing else
        /// is set up here.
        /// </summary>
        public SrData(PageMngBase page)
            : base(page, 4435)
        {
        }
        
        /// <summary>
        /// Push handling for commands with the s prefix. Adding a new push type means adding an
        /// event, a payload class and a case below; otherwise the default branch throws for it.
        /// </summary>
        public override void OnPacketReceived(PkElm rv)
        {
            // The base handling runs before the switch, so it sees every packet, including those
            // the switch then rejects.
            base.OnPacketReceived(rv);

            // The cast assumes the received packet is a TransferElm. Any other PkElm subtype
            // raises InvalidCastException before the switch is reached.
            switch (((TransferElm)rv).Cmd)
            {
                #region 推送消息

                case "s微信正在扫码":
                    // Forwards rv unconverted, matching the PkElm-typed event.
                    Gbl.Call<PkElm>(On微信正在扫码, (PkElm)rv);
                    break;
                case "s微信处理已完成":
                    // Convert wraps the received packet in the typed class. For example, an
                    // s微信处理已完成 packet becomes a Pk微信处理已完成 whose 处理结果 reads the packet's attribute
                    // of that name.
                    Gbl.Call<Pk微信处理已完成>(On微信处理已完成, rv.Convert<Pk微信处理已完成>());
                    break;
                case "s扫码支付二维码":
                    Gbl.Call<Pk扫码支付二维码>(On扫码支付二维码, rv.Convert<Pk扫码支付二维码>());
                    break;
                case "s在线支付成功":
                    Gbl.Call<Pk在线支付成功>(On在线支付成功, rv.Convert<Pk在线支付成功>());
                    break;
                case "s在线激活成功":
                    Gbl.Call<Pk在线激活成功>(On在线激活成功, rv.Convert<Pk在线激活成功>());
                    break;
                case "s在线充值成功":
                    Gbl.Call<Pk在线充值成功>(On在线充值成功, rv.Convert<Pk在线充值成功>());
                    break;

                #endregion
                default:
                    // A Cmd not listed above is treated as an error rather than ignored, so
                    // unknown push commands surface as exceptions in the receive path.
                    throw Gbl.Exception();
            }
        }

        #region 请求类消息

        /// <summary>
        /// Builds a q激活产品 packet. The l机器配置 argument contributes only its children, copied through
        /// InnerXml under a new l机器配置 element, so the argument's own tag name is not sent. A null
        /// list throws before anything is sent.
        /// </summary>
        public void Query激活产品(string 产品键, string 激活码, PkList l机器配置,
            string 旧机器码, string 软件版本, string 操作系统, string 主机名, string Ip地址,
            Action<Pk激活产品> callback, Action<string> callbackIfFail = null)
        {
            // The name given to Load is the command the packet carries. In this file requests use
            // q or n prefixes and the one-way notifications use c.
            TransferElm pk = PkElm.Load<TransferElm>("q激活产品");
            pk.SetAttr("产品键", 产品键);
            pk.SetAttr("激活码", 激活码);
            pk.Append("l机器配置").InnerXml = l机器配置.InnerXml;
            pk.SetAttr("旧机器码", 旧机器码);
            pk.SetAttr("软件版本", 软件版本);
            pk.SetAttr("操作系统", 操作系统);
            pk.SetAttr("主机名", 主机名);
            pk.SetAttr("Ip地址", Ip地址);
            // On success the reply is converted to Pk激活产品 before the caller sees it.
            // callbackIfFail goes to Query as given and may be null.
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk激活产品>()), callbackIfFail);
        }
        /// <summary>
        /// Same packet layout as Query激活产品, but under q激活产品Xj and with the reply typed as Pk激活产品Xj.
        /// </summary>
        public void Query激活产品Xj(string 产品键, string 激活码, PkList l机器配置,
            string 旧机器码, string 软件版本, string 操作系统, string 主机名, string Ip地址,
            Action<Pk激活产品Xj> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q激活产品Xj");
            pk.SetAttr("产品键", 产品键);
            pk.SetAttr("激活码", 激活码);
            pk.Append("l机器配置").InnerXml = l机器配置.InnerXml;
            pk.SetAttr("旧机器码", 旧机器码);
            pk.SetAttr("软件版本", 软件版本);
            pk.SetAttr("操作系统", 操作系统);
            pk.SetAttr("主机名", 主机名);
            pk.SetAttr("Ip地址", Ip地址);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk激活产品Xj>()), callbackIfFail);
        }
        /// <summary>
        /// Same packet layout as Query激活产品, but under q激活产品Vj and with the reply typed as Pk激活产品Vj.
        /// </summary>
        public void Query激活产品Vj(string 产品键, string 激活码, PkList l机器配置,
            string 旧机器码, string 软件版本, string 操作系统, string 主机名, string Ip地址,
            Action<Pk激活产品Vj> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q激活产品Vj");
            pk.SetAttr("产品键", 产品键);
            pk.SetAttr("激活码", 激活码);
            pk.Append("l机器配置").InnerXml = l机器配置.InnerXml;
            pk.SetAttr("旧机器码", 旧机器码);
            pk.SetAttr("软件版本", 软件版本);
            pk.SetAttr("操作系统", 操作系统);
            pk.SetAttr("主机名", 主机名);
            pk.SetAttr("Ip地址", Ip地址);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk激活产品Vj>()), callbackIfFail);
        }
        /// <summary>
        /// Follows the activation layout but sends 产品码 instead of 激活码 and has no 旧机器码 attribute.
        /// </summary>
        public void Query配置变动重新激活(string 产品键, string 产品码, PkList l机器配置,
            string 软件版本, string 操作系统, string 主机名, string Ip地址,
            Action<Pk配置变动重新激活> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q配置变动重新激活");
            pk.SetAttr("产品键", 产品键);
            pk.SetAttr("产品码", 产品码);
            pk.Append("l机器配置").InnerXml = l机器配置.InnerXml;
            pk.SetAttr("软件版本", 软件版本);
            pk.SetAttr("操作系统", 操作系统);
            pk.SetAttr("主机名", 主机名);
            pk.SetAttr("Ip地址", Ip地址);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk配置变动重新激活>()), callbackIfFail);
        }
        /// <summary>
        /// Sends a single IP attribute. The province, region, area and provider come back on
        /// PkIP2地区.
        /// </summary>
        public void QueryIP2地区(string IP,
            Action<PkIP2地区> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("qIP2地区");
            pk.SetAttr("IP", IP);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<PkIP2地区>()), callbackIfFail);
        }
        /// <summary>
        /// Asks for the list keyed by the province and region strings, as PkIP2地区 also returns
        /// them.
        /// </summary>
        public void Query地区棋院列表(string 省份, string 地区,
            Action<Pk地区棋院列表> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q地区棋院列表");
            pk.SetAttr("省份", 省份);
            pk.SetAttr("地区", 地区);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk地区棋院列表>()), callbackIfFail);
        }
        /// <summary>
        /// Copies OuterXml rather than InnerXml, so the whole 用户信息 element, tag included, is nested
        /// one level down inside the new o用户信息 child. The list arguments elsewhere copy only their
        /// children.
        /// </summary>
        public void Query注册新账号(Pk用户信息 o用户信息,
            Action<Pk注册新账号> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q注册新账号");
            pk.Append("o用户信息").InnerXml = o用户信息.OuterXml;
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk注册新账号>()), callbackIfFail);
        }
        /// <summary>
        /// Same packet shape as Query注册新账号, sent under q注册老师账号.
        /// </summary>
        public void Query注册老师账号(Pk用户信息 o用户信息,
            Action<Pk注册老师账号> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q注册老师账号");
            pk.Append("o用户信息").InnerXml = o用户信息.OuterXml;
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk注册老师账号>()), callbackIfFail);
        }
        /// <summary>
        /// Sends the 玩家信息 text as a single attribute. Its content is passed through unchanged.
        /// </summary>
        public void Query迁移用户信息(string 玩家信息,
            Action<Pk迁移用户信息> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q迁移用户信息");
            pk.SetAttr("玩家信息", 玩家信息);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk迁移用户信息>()), callbackIfFail);
        }
        /// <summary>
        /// No typed reply class exists for this command, so the raw reply is handed to the callback
        /// unconverted.
        /// </summary>
        public void Query修改用户密码(string 丹朱号, string 旧密码, string 新密码,
            Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q修改用户密码");
            pk.SetAttr("丹朱号", 丹朱号);
            pk.SetAttr("旧密码", 旧密码);
            pk.SetAttr("新密码", 新密码);
            Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        /// <summary>
        /// Identifies the account by 丹朱号 plus 手机. The reply reaches the callback as a plain PkElm.
        /// </summary>
        public void Query找回用户密码(string 丹朱号, string 手机,
            Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q找回用户密码");
            pk.SetAttr("丹朱号", 丹朱号);
            pk.SetAttr("手机", 手机);
            Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        /// <summary>
        /// The extra fields travel as a nested element: o杂项 is embedded whole via OuterXml, so a
        /// null argument throws before the request is sent.
        /// </summary>
        public void Query修改用户资料New(string 丹朱号, string 姓名,
            string 省份, string 地区, string 性别, PkElm o杂项,
            Action<Pk修改用户资料New> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q修改用户资料New");
            pk.SetAttr("丹朱号", 丹朱号);
            pk.SetAttr("姓名", 姓名);
            pk.SetAttr("省份", 省份);
            pk.SetAttr("地区", 地区);
            pk.SetAttr("性别", 性别);
            pk.Append("o杂项").InnerXml = o杂项.OuterXml;
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk修改用户资料New>()), callbackIfFail);
        }
        /// <summary>
        /// t 代码示例
        /// </summary>
        public async Task<Pk修改用户资料T> Query修改用户资料T(string 丹朱号, string 姓名,
            string 省份, string 地区, string 性别, PkElm o杂项)
        {
            // Builds the same packet layout as Query修改用户资料New under its own command name, but
            // returns a Task instead of taking callbacks.
            TransferElm pk = PkElm.Load<TransferElm>("q修改用户资料T");
            pk.SetAttr("丹朱号", 丹朱号);
            pk.SetAttr("姓名", 姓名);
            pk.SetAttr("省份", 省份);
            pk.SetAttr("地区", 地区);
            pk.SetAttr("性别", 性别);
            pk.Append("o杂项").InnerXml = o杂项.OuterXml;
            // fail stays null on success. The failure lambda stores the error text, substituting
            // an empty string for a null message, so even a failure without text is caught by the
            // null check below.
            string fail = null;
            // Mts.Cb2Task adapts the callback-style Query to an awaitable. The failure path also
            // calls cb, with null, so the wrapped callback receives a value on failure as well as
            // on success.
            Pk修改用户资料T result = await Mts.Cb2Task<Pk修改用户资料T>(cb =>
            {
                Query(pk, rv => Gbl.Call(cb, rv.Convert<Pk修改用户资料T>()),
                    err => { fail = err ?? string.Empty; cb(null); });
            });
            // Example: a failure reported with err = null sets fail to an empty string, so this
            // check still fires and an Exception with an empty message is thrown, rather than the
            // method returning null.
            if (fail != null)
                throw new Exception(fail);
            return result;
        }
        /// <summary>
        /// The flat layout: birthday, email, QQ and phone go out as attributes on the packet
        /// itself, not inside an o杂项 child.
        /// </summary>
        public void Query修改用户资料(string 丹朱号, string 姓名,
            string 省份, string 地区, string 性别, DateTime d生日, string 邮箱, string QQ, string 电话,
            Action<Pk修改用户资料> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q修改用户资料");
            pk.SetAttr("丹朱号", 丹朱号);
            pk.SetAttr("姓名", 姓名);
            pk.SetAttr("省份", 省份);
            pk.SetAttr("地区", 地区);
            pk.SetAttr("性别", 性别);
            // default(DateTime) stands for no birthday. In that case the d生日 attribute is left out
            // of the packet entirely rather than sent as a formatted date.
            if (default(DateTime) != d生日)
                pk.SetAttr("d生日", d生日.yyyyMMdd());
            pk.SetAttr("邮箱", 邮箱);
            pk.SetAttr("QQ", QQ);
            pk.SetAttr("电话", 电话);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk修改用户资料>()), callbackIfFail);
        }
        /// <summary>
        /// Looks the user up by 丹朱号 alone. The reply class declares no accessors, so callers read
        /// fields through PkElm.
        /// </summary>
        public void Query获取用户信息(string 丹朱号,
            Action<Pk获取用户信息> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q获取用户信息");
            pk.SetAttr("丹朱号", 丹朱号);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取用户信息>()), callbackIfFail);
        }
        /// <summary>
        /// Looks up by 丹朱号. The result's o棋院信息 child is read through Pk获取棋院信息.棋院信息.
        /// </summary>
        public void Query获取棋院信息(string 丹朱号,
            Action<Pk获取棋院信息> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q获取棋院信息");
            pk.SetAttr("丹朱号", 丹朱号);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取棋院信息>()), callbackIfFail);
        }
        /// <summary>
        /// Same kind of lookup as Query获取棋院信息, but keyed by Uid instead of 丹朱号.
        /// </summary>
        public void Query获取定制棋院信息(string Uid,
            Action<Pk获取定制棋院信息> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q获取定制棋院信息");
            pk.SetAttr("Uid", Uid);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取定制棋院信息>()), callbackIfFail);
        }
        /// <summary>
        /// Every field is sent as a plain attribute. There is no nested child in this packet.
        /// </summary>
        public void Query修改棋院资料(string 丹朱号, string 名称, string 全称,
            string 省份, string 地区, string 电话,
            Action<Pk修改棋院资料> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q修改棋院资料");
            pk.SetAttr("丹朱号", 丹朱号);
            pk.SetAttr("名称", 名称);
            pk.SetAttr("全称", 全称);
            pk.SetAttr("省份", 省份);
            pk.SetAttr("地区", 地区);
            pk.SetAttr("电话", 电话);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk修改棋院资料>()), callbackIfFail);
        }
        /// <summary>
        /// Uses an n-prefixed command. Is系统管理员 is written as T only when the flag is true; for
        /// false the attribute is absent rather than set to a false value.
        /// </summary>
        public void Query获取老师棋院列表(bool Is系统管理员,
            Action<Pk获取老师棋院列表> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("n获取老师棋院列表");
            if (Is系统管理员) pk.SetAttr("Is系统管理员", "T");
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取老师棋院列表>()), callbackIfFail);
        }
        /// <summary>
        /// Uses an n-prefixed command with the 分校 attribute as its only input.
        /// </summary>
        public void Query获取老师列表(string 分校,
            Action<Pk获取老师列表> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("n获取老师列表");
            pk.SetAttr("分校", 分校);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取老师列表>()), callbackIfFail);
        }

        /// <summary>
        /// QxLevel is sent as a string attribute. o杂项 is embedded whole via OuterXml, so it must
        /// not be null.
        /// </summary>
        public void Query添加老师(string 分校, string 编号, string QxLevel, PkElm o杂项,
            Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q添加老师");
            pk.SetAttr("分校", 分校);
            pk.SetAttr("编号", 编号);
            pk.SetAttr("QxLevel", QxLevel);
            pk.Append("o杂项").InnerXml = o杂项.OuterXml;
            Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
        }

        /// <summary>
        /// Sends the three identifiers as attributes, and the typed reply exposes nothing beyond
        /// PkElm.
        /// </summary>
        public void Query充值卡绑定丹朱号(string 卡号, string 激活棋院, string 丹朱号,
            Action<Pk充值卡绑定丹朱号> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q充值卡绑定丹朱号");
            pk.SetAttr("卡号", 卡号);
            pk.SetAttr("激活棋院", 激活棋院);
            pk.SetAttr("丹朱号", 丹朱号);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk充值卡绑定丹朱号>()), callbackIfFail);
        }
        /// <summary>
        /// i起始号 and 数量 are written with SetInt rather than SetAttr, so these two values keep their
        /// integer form when set.
        /// </summary>
        public void Query验证充值卡绑定棋院(string 棋院号, int i起始号, int 数量,
            Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q验证充值卡绑定棋院");
            pk.SetAttr("棋院号", 棋院号);
            pk.SetInt("i起始号", i起始号);
            pk.SetInt("数量", 数量);
            Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        /// <summary>
        /// Uses an n-prefixed command. The reply is passed to the callback unconverted.
        /// </summary>
        public void Query发送短信(string 手机号码, string 内容,
            Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("n发送短信");
            pk.SetAttr("手机号码", 手机号码);
            pk.SetAttr("内容", 内容);
            Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        /// <summary>
        /// The 收据数据 text goes out as one attribute. The resulting 回执号 is read from Pk购买产品.
        /// </summary>
        public void Query购买产品(string 收据数据,
            Action<Pk购买产品> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q购买产品");
            pk.SetAttr("收据数据", 收据数据);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk购买产品>()), callbackIfFail);
        }
        /// <summary>
        /// Filters announcements by 棋院号 and 姓名. The entries come back as the l公告列表 sequence.
        /// </summary>
        public void Query获取公告(string 棋院号, string 姓名,
            Action<Pk获取公告> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q获取公告");
            pk.SetAttr("棋院号", 棋院号);
            pk.SetAttr("姓名", 姓名);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取公告>()), callbackIfFail);
        }
        /// <summary>
        /// Identified only by 设备Id. The course list is read from the reply's l课程 child.
        /// </summary>
        public void Query用户登录IA(string 设备Id,
            Action<Pk用户登录IA> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q用户登录IA");
            pk.SetAttr("设备Id", 设备Id);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk用户登录IA>()), callbackIfFail);
        }
        /// <summary>
        /// l商品列表 contributes only its children under a new l商品列表 element; a null list throws before
        /// sending.
        /// </summary>
        public void Query获取订单MP(string 设备Id, string 支付方式, string 用户, PkList l商品列表, bool Is不允许重复购买,
            Action<Pk获取订单MP> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q获取订单MP");
            pk.SetAttr("设备Id", 设备Id);
            pk.SetAttr("支付方式", 支付方式);
            pk.SetAttr("用户", 用户);
            pk.Append("l商品列表").InnerXml = l商品列表.InnerXml;
            // The attribute is written only when the flag is true, and then as T. A false flag
            // leaves Is不允许重复购买 out of the packet.
            if (Is不允许重复购买)
                pk.SetAttr("Is不允许重复购买", Is不允许重复购买 ? "T" : "F");
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取订单MP>()), callbackIfFail);
        }
        /// <summary>
        /// Sends the device and order number. The reply arrives untyped.
        /// </summary>
        public void Query确认支付MP(string 设备Id, string 订单号,
            Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q确认支付MP");
            pk.SetAttr("设备Id", 设备Id);
            pk.SetAttr("订单号", 订单号);
            Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        /// <summary>
        /// The registration list's children are copied under l注册信息, and 项目 is added as an
        /// attribute.
        /// </summary>
        public void Query注册VE编号(PkList l注册信息, string 项目,
            Action<Pk注册VE编号> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q注册VE编号");
            pk.Append("l注册信息").InnerXml = l注册信息.InnerXml;
            pk.SetAttr("项目", 项目);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk注册VE编号>()), callbackIfFail);
        }
        /// <summary>
        /// Same as Query注册VE编号 but without the 项目 attribute, and the reply is typed as Pk注册VF编号.
        /// </summary>
        public void Query注册VF编号(PkList l注册信息,
            Action<Pk注册VF编号> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q注册VF编号");
            pk.Append("l注册信息").InnerXml = l注册信息.InnerXml;
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk注册VF编号>()), callbackIfFail);
        }
        /// <summary>
        /// Keyed by 棋院号 and 类别. The token is read from Pk获取微信Token.Access_token.
        /// </summary>
        public void Query获取微信Token(string 棋院号, string 类别,
            Action<Pk获取微信Token> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q获取微信Token");
            pk.SetAttr("棋院号", 棋院号);
            pk.SetAttr("类别", 类别);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取微信Token>()), callbackIfFail);
        }
        /// <summary>
        /// Keyed by OpenId alone. It uses its own reply type even though that type has the same
        /// accessor as Pk获取微信Token.
        /// </summary>
        public void Query获取微信Token_OpenId(string OpenId,
            Action<Pk获取微信Token_OpenId> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q获取微信Token_OpenId");
            pk.SetAttr("OpenId", OpenId);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取微信Token_OpenId>()), callbackIfFail);
        }
        /// <summary>
        /// o参数 is embedded whole via OuterXml under a new o参数 child.
        /// </summary>
        public void Query获取二维码Url(PkElm o参数,
            Action<Pk获取二维码Url> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q获取二维码Url");
            pk.Append("o参数").InnerXml = o参数.OuterXml;
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取二维码Url>()), callbackIfFail);
        }
        /// <summary>
        /// Identical packet construction to Query获取二维码Url, under the _New command.
        /// </summary>
        public void Query获取二维码Url_New(PkElm o参数,
            Action<Pk获取二维码Url_New> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q获取二维码Url_New");
            pk.Append("o参数").InnerXml = o参数.OuterXml;
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取二维码Url_New>()), callbackIfFail);
        }
        /// <summary>
        /// Sends only 终端Id. The reply reaches the callback as a plain PkElm.
        /// </summary>
        public void Query客户端扫码(string 终端Id,
            Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q客户端扫码");
            pk.SetAttr("终端Id", 终端Id);
            Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        /// <summary>
        /// Sends 丹朱号 and LastBranch. The callback receives the reply untyped.
        /// </summary>
        public void Query微信登录请求(string 丹朱号, string LastBranch,
            Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q微信登录请求");
            pk.SetAttr("丹朱号", 丹朱号);
            pk.SetAttr("LastBranch", LastBranch);
            Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        /// <summary>
        /// Reports 处理结果 for a 终端Id. This is the same attribute name the s微信处理已完成 push payload
        /// exposes.
        /// </summary>
        public void Query二维码已处理(string 终端Id, string 处理结果,
            Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q二维码已处理");
            pk.SetAttr("终端Id", 终端Id);
            pk.SetAttr("处理结果", 处理结果);
            Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
        }

        /// <summary>
        /// Keyed by CorpId and 消息类别. The token is read from Pk获取企业号Token.Access_token.
        /// </summary>
        public void Query获取企业号Token(string CorpId, string 消息类别,
            Action<Pk获取企业号Token> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q获取企业号Token");
            pk.SetAttr("CorpId", CorpId);
            pk.SetAttr("消息类别", 消息类别);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取企业号Token>()), callbackIfFail);
        }
        /// <summary>
        /// Maps a UserId within a CorpId. The result is read from PkUserIdToOpenId.OpenId.
        /// </summary>
        public void QueryUserIdToOpenId(string CorpId, string UserId,
            Action<PkUserIdToOpenId> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("qUserIdToOpenId");
            pk.SetAttr("CorpId", CorpId);
            pk.SetAttr("UserId", UserId);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<PkUserIdToOpenId>()), callbackIfFail);
        }


        /// <summary>
        /// 数量 is written with SetInt. The QR URL comes back on Pk获取扫码支付二维码.Url.
        /// </summary>
        public void Query获取扫码支付二维码(string 丹朱号, string 棋院, string 商品名称,
            int 数量, string 支付方式,
            Action<Pk获取扫码支付二维码> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q获取扫码支付二维码");
            pk.SetAttr("丹朱号", 丹朱号);
            pk.SetAttr("棋院", 棋院);
            pk.SetAttr("商品名称", 商品名称);
            pk.SetInt("数量", 数量);
            pk.SetAttr("支付方式", 支付方式);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取扫码支付二维码>()), callbackIfFail);
        }
        /// <summary>
        /// Same fields as Query生成预付单Vj minus nothing, but the reply is passed untyped, so callers
        /// read its attributes through PkElm.
        /// </summary>
        public void Query生成预付单(string 棋院, string 商品名称,
            int 数量, string 支付方式,
            Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q生成预付单");
            pk.SetAttr("棋院", 棋院);
            pk.SetAttr("商品名称", 商品名称);
            pk.SetInt("数量", 数量);
            pk.SetAttr("支付方式", 支付方式);
            Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        /// <summary>
        /// Sends 订单号 and 支付方式. The reply reaches the callback unconverted.
        /// </summary>
        public void Query已成功支付(string 订单号, string 支付方式,
            Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q已成功支付");
            pk.SetAttr("订单号", 订单号);
            pk.SetAttr("支付方式", 支付方式);
            Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
        }
        /// <summary>
        /// Same packet as Query生成预付单 under q生成预付单Vj, with the reply typed to expose 订单号 and Url.
        /// </summary>
        public void Query生成预付单Vj(string 棋院, string 商品名称,
            int 数量, string 支付方式,
            Action<Pk生成预付单Vj> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q生成预付单Vj");
            pk.SetAttr("棋院", 棋院);
            pk.SetAttr("商品名称", 商品名称);
            pk.SetInt("数量", 数量);
            pk.SetAttr("支付方式", 支付方式);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk生成预付单Vj>()), callbackIfFail);
        }
        /// <summary>
        /// Looks up by 订单号. The reply is typed to expose the order number and 激活码.
        /// </summary>
        public void Query查询订单Vj(string 订单号,
           Action<Pk查询订单Vj> callback, Action<string> callbackIfFail = null)
        {
            TransferElm pk = PkElm.Load<TransferElm>("q查询订单Vj");
            pk.SetAttr("订单号", 订单号);
            Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk查询订单Vj>()), callbackIfFail);
        }

        #endregion

        #region 警告/通知类消息

        /// <summary>
        /// One-way notification under c用户登录. The packet goes through Send, so there is no callback,
        /// no failure path and no reply conversion.
        /// </summary>
        public void Send用户登录(string 棋院号, string 姓名, string 省份, string 地区, int i积分, string 电话, string 设备型号,
            string IOS, string IDFV, bool Is已付费, string 回执号)
        {
            TransferElm pk = PkElm.Load<TransferElm>("c用户登录");
            pk.SetAttr("棋院号", 棋院号);
            pk.SetAttr("姓名", 姓名);
            pk.SetAttr("省份", 省份);
            pk.SetAttr("地区", 地区);
            pk.SetInt("i积分", i积分);
            pk.SetAttr("电话", 电话);
            pk.SetAttr("设备型号", 设备型号);
            pk.SetAttr("IOS", IOS);
            pk.SetAttr("IDFV", IDFV);
            // Is已付费 is written as T only when true. Unpaid logins omit the attribute instead of
            // sending a false value.
            if (Is已付费)
                pk.SetAttr("Is已付费", "T");
            pk.SetAttr("回执号", 回执号);
            Send(pk);
        }
        /// <summary>
        /// One-way update of the score. i积分 is written with SetInt, as in Send用户登录.
        /// </summary>
        public void Send用户积分更新(string 棋院号, string 姓名, int i积分, string IDFV)
        {
            TransferElm pk = PkElm.Load<TransferElm>("c用户积分更新");
            pk.SetAttr("棋院号", 棋院号);
            pk.SetAttr("姓名", 姓名);
            pk.SetInt("i积分", i积分);
            pk.SetAttr("IDFV", IDFV);
            Send(pk);
        }
        #endregion
    }
}
