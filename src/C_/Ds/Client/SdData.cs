/*
 * Acts as a client for a chat service, turning named queries into request packets and returning
 * typed reply wrappers. Each Query method builds a TransferElm with PkElm.LoadBuilder and sets
 * string attributes on it. It then sends the packet through the inherited Query. The success
 * lambda converts the reply to the matching nested Pk class and passes it to the caller through
 * Gbl.Call, while failures reach callbackIfFail as a string. Packets the server pushes arrive in
 * OnPacketReceived and are raised as events. SendMessage is a shortcut over Query发布新信息.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Management;
using Ds;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace BelsaVo
{
	public class SdData : ClientSocket
	{
		//消息通知类
		public void SendMessage(发送用户类型State 发送用户类型, string publisher, string user, string page, string data,
			Action callback)
		{
			// With 本机 no request is built or sent, and the method returns without invoking
			// callback.
			if (发送用户类型 == 发送用户类型State.本机)
				return;
			// user is a comma-separated list, and each piece becomes one User child. For example,
			// "a,b" yields two entries with 丹朱号 "a" and "b". Split keeps empty pieces, so "a,,b"
			// also adds an entry with an empty 丹朱号. A null or empty user leaves the list empty.
			PkElm l = PkElm.LoadBuilder("l接收列表");
			if (!string.IsNullOrEmpty(user))
			{
				string[] userArry = user.Split(',');
				foreach (string u in userArry)
					l.Append("User").SetAttr("丹朱号", u);
			}
			// page is sent as 标题 and data as 内容, always flagged as a system message. The reply is
			// discarded and only callback is run.
			Query发布新信息(publisher, Def.ProductKey, page, data, true, 发送用户类型, l.Clone<PkList>(null),
							 rv => Gbl.Call(callback), null);
		}

		#region 构造函数

		/// <summary>
		/// Passes the page manager and the fixed value 4431 to the ClientSocket constructor.
		/// </summary>
		public SdData(PageMngBase page)
			: base(page, 4431)
		{

		}

		#endregion

		#region 响应内部事件

		public override void OnPacketReceived(TransferElm rv)
		{
			// The base class sees every packet before the command dispatch below.
			base.OnPacketReceived(rv);
			switch (rv.Cmd)
			{
				case "s用户资料更新":
					Gbl.Call(On用户资料更新, rv.Convert<Pk用户资料更新>());
					break;
				case "s新信息":
					Gbl.Call(On新信息, rv.Convert<Pk新信息>());
					break;
				default:
					// Any Cmd other than the two listed throws, so each new pushed command needs
					// its own case here.
					throw Gbl.Exception();
			}
		}

		#endregion

		#region 定义事件

		public event Action<Pk用户资料更新> On用户资料更新;
		public event Action<Pk新信息> On新信息;

		#endregion

		#region Pk类

		//用户信息更新后下发
		public class Pk用户资料更新 : PkElm
		{

		}
		//接收消息
		public class Pk新信息 : PkElm
		{
			//发布人，昵称
			public string 发布人
			{
				get { return this.Attr("发布人"); }
			}
			//标题
			public string 标题
			{
				get { return this.Attr("标题"); }
			}
			//正文
			public string 内容
			{
				get { return this.Attr("内容"); }
			}
			//是否系统通知
			public bool Is系统信息
			{
				// Bool reads the flag that senders write as "T" (see Query发布新信息), so an absent
				// attribute reads as the flag being unset.
				get { return this.Bool("Is系统信息"); }
			}
		}
		#endregion

		#region Query查询方法

		/// <summary>
		/// Query发布新信息 sends the value with SetEnum, and SendMessage never sends a request for 本机.
		/// </summary>
		public enum 发送用户类型State
		{
			未定义 = 0,
			本机 = 1,
			指定用户 = 2,
			所有在线用户 = 3,
			除本机外在线用户 = 4,
		}


		public void Query账户登录(string 编号, string 丹朱号或邮箱, string 密码, Action<Pk账户登录> callback, Action<string> callbackIfFail = null)
		{
			TransferElm q = PkElm.LoadBuilder<TransferElm>("q账户登录");
			q.SetAttr("编号", 编号);
			q.SetAttr("丹朱号或邮箱", 丹朱号或邮箱);
			q.SetAttr("密码", 密码);
			Query(q, rv => Gbl.Call(callback, rv.Convert<Pk账户登录>()), callbackIfFail);
		}
		public class Pk账户登录 : PkElm
		{
			public PkElm 用户信息
			{
				get
				{
					// The user details come back as a nested object under the o用户信息 attribute, not
					// as flat attributes.
					return this.AttrObj("o用户信息");
				}
			}
		}

		public void Query账户登录T(string 编号, string 密码, Action<Pk账户登录T> callback, Action<string> callbackIfFail = null)
		{
			TransferElm q = PkElm.LoadBuilder<TransferElm>("q账户登录T");
			q.SetAttr("编号", 编号);
			q.SetAttr("密码", 密码);
			Query(q, rv => Gbl.Call(callback, rv.Convert<Pk账户登录T>()), callbackIfFail);
		}
		public class Pk账户登录T : PkElm
		{
		}

		public void Query获取用户资料(string 丹朱号, Action<Pk获取用户资料> callback, Action<string> callbackIfFail = null)
		{
			TransferElm q = PkElm.LoadBuilder<TransferElm>("q获取用户资料");
			q.SetAttr("丹朱号", 丹朱号);
			Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取用户资料>()), callbackIfFail);
		}
		public class Pk获取用户资料 : PkElm
		{
		}

		public void Query验证丹朱号和密码(string 丹朱号, string 密码, Action<Pk验证丹朱号和密码> callback, Action<string> callbackIfFail = null)
		{
			TransferElm q = PkElm.LoadBuilder<TransferElm>("q验证丹朱号和密码");
			q.SetAttr("丹朱号", 丹朱号);
			q.SetAttr("密码", 密码);
			Query(q, rv => Gbl.Call(callback, rv.Convert<Pk验证丹朱号和密码>()), callbackIfFail);
		}
		public class Pk验证丹朱号和密码 : PkElm
		{
		}

		//- q获取充值卡绑定丹朱号(密码)

		public void Query获取充值卡绑定丹朱号(string 密码, Action<Pk获取充值卡绑定丹朱号> callback, Action<string> callbackIfFail = null)
		{
			TransferElm q = PkElm.LoadBuilder<TransferElm>("q获取充值卡绑定丹朱号");
			q.SetAttr("密码", 密码);
			Query(q, rv => Gbl.Call(callback, rv.Convert<Pk获取充值卡绑定丹朱号>()), callbackIfFail);
		}
		public class Pk获取充值卡绑定丹朱号 : PkElm
		{
			public string 丹朱号
			{
				get
				{
					return this.Attr("丹朱号");
				}
			}

			public string 密码
			{
				get
				{
					return this.Attr("密码");
				}
			}


			public bool Is已使用
			{
				get { return this.Bool("Is已使用"); }
			}

		}
		//q发布新信息(发布人,ProductKey,标题,内容,Is系统信息,发送用户类型,接收列表)
		public void Query发布新信息(string 发布人, string ProductKey, string 标题, string 内容, bool Is系统信息, 发送用户类型State 发送用户类型, PkList l接收列表, Action<PkElm> callback, Action<string> callbackIfFail = null)
		{
			TransferElm q = PkElm.LoadBuilder<TransferElm>("q发布新信息");
			q.SetAttr("发布人", 发布人);
			q.SetAttr("ProductKey", ProductKey);
			q.SetAttr("标题", 标题);
			q.SetAttr("内容", 内容);
			// True is encoded as "T", and false passes null rather than a separate false marker.
			q.SetAttr("Is系统信息", Is系统信息 ? "T" : null);
			q.SetEnum("发送用户类型", 发送用户类型);
			// Copies only the children of l接收列表 into a fresh l接收列表 element. Reading InnerXml means
			// a null list throws NullReferenceException.
			q.Append("l接收列表").InnerXml = l接收列表.InnerXml;
			// The raw reply is handed back unconverted.
			Query(q, rv => Gbl.Call(callback, rv), callbackIfFail);
		}
		//q微信登录New(丹朱号，设备Id)
		public void Query微信登录New(string 丹朱号, string 设备Id, bool Is扫码登录, Action<Pk微信登录New> callback, Action<string> callbackIfFail = null)
		{
			TransferElm q = PkElm.LoadBuilder<TransferElm>("q微信登录New");
			q.SetAttr("丹朱号", 丹朱号);
			q.SetAttr("设备Id", 设备Id);
			// The flag is set only when true, using the same "T" convention as Is系统信息.
			if (Is扫码登录)
				q.SetAttr("Is扫码登录", "T");
			Query(q, rv => Gbl.Call(callback, rv.Convert<Pk微信登录New>()), callbackIfFail);
		}
		public class Pk微信登录New : PkElm
		{
		}
		//- q微信登录T(丹朱号，设备Id)
		public void Query微信登录T(string 丹朱号, string 设备Id, bool Is扫码登录, Action<Pk微信登录T> callback, Action<string> callbackIfFail = null)
		{
			TransferElm q = PkElm.LoadBuilder<TransferElm>("q微信登录T");
			q.SetAttr("丹朱号", 丹朱号);
			q.SetAttr("设备Id", 设备Id);
			if (Is扫码登录)
				q.SetAttr("Is扫码登录", "T");
			Query(q, rv => Gbl.Call(callback, rv.Convert<Pk微信登录T>()), callbackIfFail);
		}
		public class Pk微信登录T : PkElm
		{
		}

		#endregion



	}
}
