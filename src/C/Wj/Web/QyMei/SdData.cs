/*
 * Client connection on port 4431 tied to a page. Server-pushed packets are raised as typed events,
 * and requests are sent as command packets whose replies arrive through callbacks. Each Query
 * method builds a packet from a "q…" command, sets its attributes, and converts the reply to a
 * nested typed packet before calling back. The optional failure callback receives a string.
 */
using BelsaVo;
using Welbenex;
using System;
using System.Text;

namespace BelsaVo.Web.QyMei
{
    public class SdData : ClientSocket
    {
        public SdData(PageServiceBase page)
            : base(page, 4431)
        {
        }

        #region 接收到服务器端发送过来的数据包

        /// <summary>
        /// Typed view of a pushed "s用户资料更新" packet. Its user data is the nested "o用户信息" object.
        /// </summary>
        public class Pk用户资料更新 : PkElm
        {
            public PkElm 用户信息 { get { return this.AttrObj("o用户信息"); } }
        }

        public event Action<Pk用户资料更新> On用户资料更新;

        public class Pk新信息 : PkElm
        {
            public string 发布人 { get { return Attr("发布人"); } }

            public string 标题 { get { return Attr("标题"); } }

            public string 内容 { get { return Attr("内容"); } }

            public bool Is系统信息 { get { return Bool("Is系统信息"); } }
        }

        public event Action<Pk新信息> On新信息;

        #endregion

        #region 处理收到服务器端发送过来的数据包

        public override void OnPacketReceived(PkElm rv)
        {
            // The base class handles the packet first. Dispatch then uses the document's Cmd, and
            // any command other than the two handled here throws.
            base.OnPacketReceived(rv);

            switch (rv.Doc.Cmd)
            {
                case "s用户资料更新":
                    On用户资料更新.Call(rv.Convert<Pk用户资料更新>());
                    break;
                case "s新信息":
                    On新信息.Call(rv.Convert<Pk新信息>());
                    break;
                default:
                    throw Gbl.Exception();
            }
        }
        #endregion

        #region 向服务器端发送请求数据包

        /// <summary>
        /// 账户登录(q账户登录)
        /// </summary>
        public void Query账户登录(string 编号, string 丹朱号或邮箱, string 密码, Action<Pk账户登录> callback, Action<string> callbackIfFail = null)
        {
            var rq = PkElm.FromCommand("q账户登录");
            rq.SetAttr("编号", 编号);
            rq.SetAttr("丹朱号或邮箱", 丹朱号或邮箱);
            rq.SetAttr("密码", 密码);
            // On success the reply is converted to Pk账户登录 before callback is called.
            // callbackIfFail is passed on to Query unchanged.
            this.Query(rq,
                rv =>
                {
                    callback.Call(rv.Convert<Pk账户登录>());
                },
                callbackIfFail);
        }
        /// <summary>
        /// 获取帐户
        /// </summary>
        public void Query获取用户资料(string 丹朱号, Action<Pk获取用户资料> callback, Action<string> callbackIfFail = null)
        {
            var rq = PkElm.FromCommand("q获取用户资料");
            rq.SetAttr("丹朱号", 丹朱号);
            this.Query(rq,
                rv =>
                {
                    callback.Call(rv.Convert<Pk获取用户资料>());
                },
                callbackIfFail);
        }

        /// <summary>
        /// Sent with SetEnum as "发送用户类型" by Query发布新信息.
        /// </summary>
        public enum 发送用户类型State
        {
            未定义, 本机, 指定用户, 所有在线用户, 除本机外在线用户
        }

        /// <summary>
        /// 验证丹朱号和密码(q验证丹朱号和密码)
        /// </summary>
        public void Query验证丹朱号和密码(string 丹朱号, string 密码, Action<Pk验证丹朱号和密码> callback, Action<string> callbackIfFail = null)
        {
            var rq = PkElm.FromCommand("q验证丹朱号和密码");
            rq.SetAttr("丹朱号", 丹朱号);
            rq.SetAttr("密码", 密码);
            this.Query(rq,
                rv =>
                {
                    callback.Call(rv.Convert<Pk验证丹朱号和密码>());
                },
                callbackIfFail);
        }

        public class Pk验证丹朱号和密码 : PkElm
        {
            public PkElm 用户信息 { get { return this.AttrObj("o用户信息"); } }
        }

        /// <summary>
        /// 获取充值卡绑定丹朱号
        /// </summary>
        public void Query获取充值卡绑定丹朱号(string 密码, Action<Pk获取充值卡绑定丹朱号> callback, Action<string> callbackIfFail = null)
        {
            var rq = PkElm.FromCommand("q获取充值卡绑定丹朱号");
            rq.SetAttr("密码", 密码);
            this.Query(rq,
                rv =>
                {
                    callback.Call(rv.Convert<Pk获取充值卡绑定丹朱号>());
                },
                callbackIfFail);
        }

        /// <summary>
        /// Reply to q获取充值卡绑定丹朱号: the bound number, the password, whether the card is used, and the
        /// nested "o所属棋院" object.
        /// </summary>
        public class Pk获取充值卡绑定丹朱号 : PkElm
        {
            public string 丹朱号 { get { return Attr("丹朱号"); } }

            public string 密码 { get { return Attr("密码"); } }

            public bool Is已使用 { get { return Bool("Is已使用"); } }

            public PkElm 所属棋院 { get { return this.AttrObj("o所属棋院"); } }
        }
        /// <summary>
        /// 发布新信息
        /// </summary>
        public void Query发布新信息(string 发布人, string ProductKey, string 标题, string 内容, bool Is系统信息, 发送用户类型State 发送用户类型, PkList l接收列表, Action<PkElm> callback, Action<string> callbackIfFail = null)
        {
            var rq = PkElm.FromCommand("q发布新信息");
            rq.SetAttr("发布人", 发布人);
            rq.SetAttr("ProductKey", ProductKey);
            rq.SetAttr("标题", 标题);
            rq.SetAttr("内容", 内容);
            rq.SetBool("Is系统信息", Is系统信息);
            rq.SetEnum("发送用户类型", 发送用户类型);
            // The receiver list travels as a nested packet under "l接收列表". The reply is handed to
            // callback as a plain PkElm, with no conversion.
            rq.SetPacket("l接收列表", l接收列表);
            this.Query(rq,
                rv =>
                {
                    callback.Call(rv);
                },
                callbackIfFail);
        }
        /// <summary>
        /// 微信登录
        /// </summary>
        public void Query微信登录New(string 丹朱号, string 设备Id, bool Is扫码登录, Action<Pk微信登录New> callback, Action<string> callbackIfFail = null)
        {
            var rq = PkElm.FromCommand("q微信登录New");
            rq.SetAttr("丹朱号", 丹朱号);
            rq.SetAttr("设备Id", 设备Id);
            // The flag is only written when true, so a false value is sent as an absent attribute.
            if (Is扫码登录)
            {
                rq.SetBool("Is扫码登录", Is扫码登录);
            }
            this.Query(rq,
                rv =>
                {
                    callback.Call(rv.Convert<Pk微信登录New>());
                },
                callbackIfFail);
        }

        /// <summary>
        /// Typed views of replies whose only exposed content is the nested "o用户信息" object. Pk账户登录
        /// and Pk微信登录New have the same shape.
        /// </summary>
        public class Pk获取用户资料 : PkElm
        {
            public PkElm 用户信息 { get { return this.AttrObj("o用户信息"); } }
        }

        public class Pk账户登录 : PkElm
        {
            public PkElm 用户信息 { get { return this.AttrObj("o用户信息"); } }
        }

        public class Pk微信登录New : PkElm
        {
            public PkElm 用户信息 { get { return this.AttrObj("o用户信息"); } }
        }

        #endregion
    }
}
