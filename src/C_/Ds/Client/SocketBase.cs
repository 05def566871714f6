/*
 * Serves as the base component for socket clients, holding connection status and routing prompts
 * and errors to an optional MessageUI or else to Gbl. The status properties compare SocketState
 * values by their order. Dispose uses CloseCalled so that CloseCore runs at most once from
 * disposal. A nested base class pools SocketAsyncEventArgs for sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;

namespace BelsaVo
{
	public abstract class SocketBase : Component
	{
		#region 常量

		/// <summary>
		/// The host is picked once from Gbl.Is内部测试版 when the type initializes, and the setter can
		/// replace it later.
		/// </summary>
		private static string _DzMainUrl = Gbl.Is内部测试版 ? "chatsrv01.example" : "chatsrv03.example";
		public static string DzMainUrl { get { return _DzMainUrl; } set { _DzMainUrl = value; } }

		#endregion

		#region 字段

		public SocketState Status = SocketState.已关闭;

		/// <summary>
		/// Starts at 1, so Dispose calls CloseCore only if other code has set this to 0. The
		/// CompareExchange then sets it back to 1.
		/// </summary>
		protected int CloseCalled = 1;

		protected abstract void CloseCore(string reason);

		private IMessageUi messageUI;

		#endregion

		#region 属性

		public IMessageUi MessageUI
		{
			get { return messageUI; }
			set
			{
				if (messageUI == value) return;
				messageUI = value;
				// A MessageUI that is also an IContainer adopts this component, and joining a
				// second, different container breaks instead.
				IContainer c = messageUI as IContainer;
				if (c != null)
				{
					if (this.Container == null)
						c.Add(this);
					else if (this.Container != c)
						Gbl.Break("不能重复指定容器。");
				}
			}
		}

		//可以被MessageUI替换成Form实例来改变打印方式。
		public void Prompt(string msg)
		{
			if (MessageUI != null)
				MessageUI.Prompt(msg);
			else
				Gbl.Prompt(msg);
		}

		public void Error(string msg)
		{
			if (MessageUI == null)
				Gbl.Error(msg);
			else MessageUI.Error(msg);
		}

		/// <summary>
		/// Calls and their argument evaluation are removed from builds without DEBUG.
		/// </summary>
		[Conditional("DEBUG")]
		public void Debug(string msg)
		{
			Console.WriteLine("[Debug]" + msg);
		}

		[Conditional("DEBUG")]
		public void DebugOK(string lastMsg)
		{
			Console.WriteLine("[Debug]" + lastMsg + "OK");
		}

		public bool Is已连接
		{
			get
			{
				// True for 已连接 and every state ordered after it, so SocketState order decides all
				// these checks.
				return Status >= SocketState.已连接;
			}
		}

		public bool Is正在连接
		{
			get { return Status == SocketState.正在连接; }
		}

		public bool Is已登录
		{
			get
			{
				return Status >= SocketState.已登录;
			}
		}

		public bool Is关闭
		{
			get
			{
				return Status <= SocketState.已关闭;
			}
		}

		public bool Is销毁
		{
			get { return Status == SocketState.已销毁; }
		}

		#endregion

		#region 构造析构

		public SocketBase()
		{

		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				//确保能被关闭。
				if (Interlocked.CompareExchange(ref CloseCalled, 1, 0) == 0)
				{
					// When Mts.InvokeRequired is true, the close runs through Mts.Wait instead of
					// on the disposing thread.
					if (Mts.InvokeRequired)
						Mts.Wait(delegate() { CloseCore(null); });
					else
						CloseCore(null);
				}
				// Marked 已销毁 whether or not CloseCore ran here.
				Status = SocketState.已销毁;
			}

			base.Dispose(disposing);
		}

		#endregion

		#region 接收数据包
		/// <summary>
		/// Static, so a change affects every instance.
		/// </summary>
		public static int BufferLength = 8192;

		#endregion

		#region 发送数据包

		//本类采取了回收的方式来发送pk
		protected abstract class SendArgManagerbase
		{
			protected Queue<SocketAsyncEventArgs> UsableInstances = new Queue<SocketAsyncEventArgs>();

			protected abstract void SendArgManager_Completed(object sender, SocketAsyncEventArgs e);

			/// <summary>
			/// Disposes only instances currently in the pool, not those out on a send.
			/// </summary>
			public void Dispose()
			{
				lock (UsableInstances)
				{
					while (UsableInstances.Count > 0)
					{
						SocketAsyncEventArgs a = UsableInstances.Dequeue();
						a.Dispose();
					}
				}
			}

			protected void AddFreeInstance(SocketAsyncEventArgs item)
			{
				lock (UsableInstances)
				{
					if (UsableInstances.Contains(item))
						Gbl.Error("重用 SocketAsyncEventArgs 时，item已存在于列表中！");
					// The token is cleared so that a reused instance carries nothing from its last
					// send.
					item.UserToken = null;
					UsableInstances.Enqueue(item);
				}
			}

			protected SocketAsyncEventArgs GetFreeInstance()
			{
				lock (UsableInstances)
				{
					if (UsableInstances.Count > 0)
						return UsableInstances.Dequeue();
					else
					{
						SocketAsyncEventArgs s = new SocketAsyncEventArgs();
						// The Completed handler is attached only at creation, and pooled instances
						// keep it.
						s.Completed += new EventHandler<SocketAsyncEventArgs>(SendArgManager_Completed);
						return s;
					}
				}
			}
		}
		#endregion
	}
}
