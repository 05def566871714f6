/*
 * PageMngBase adds per-page services to RediMng: message output, a cache of bitmaps and sounds, a
 * list of items to dispose, and a database object that is created on demand. Subclasses supply
 * that object through OnCreateAndOpen. CursorManagerBase tracks the cursor type plus nested
 * "starting" and "wait" counters, and calls the subclass's Inva whenever the visible state may
 * change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace BelsaVo {
	public abstract class PageMngBase : RediMng {
		/// <summary>日志信息界面</summary>
		public IMessageUi MessageUI;

		public IQueryingLayer Layer;

		public CursorManagerBase Cursor;

		/// <summary>资源服务对象</summary>
		public ResService Res;

		/// <summary>声文件容器</summary>
		public SndDoc Snd;

		public Action<float> DisplayPercent;

		#region 消息

		[Conditional("DEBUG")]
		public void Debug(string msg) { (MessageUI ?? Gbl.Page.MessageUI).Debug(msg); }

		public void Prompt(string msg) {
			PromptOccur?.Invoke(msg);
			(MessageUI ?? Gbl.Page.MessageUI).Prompt(msg);
		}

		public void Error(string msg) {
			// Listeners see errors with an "[E]" prefix. With no MessageUI, the error is shown
			// through Gbl.Show.
			PromptOccur?.Invoke("[E]" + msg);
			if(MessageUI != null) MessageUI.Error(msg); else Gbl.Show(msg);
		}

		public void Error(Exception ex) { Error(Gbl.GetExceptionMsg(ex)); }

		public event Action<string> PromptOccur;

		#endregion

		#region 资源

		/// <summary>
		/// Caches resources by their "prefix.name" string, and disposes them when the page is
		/// disposed.
		/// </summary>
		NameCollection<object> ResItems = new NameCollection<object>();

		public Bitmap ReadBitmap(ResKey rk) {
			Gbl.Assert(GblRes2.Is使用新资源方式);
			// A cached entry of another type under the same key yields null here, so it is read
			// again and replaces the entry.
			var item = ResItems[rk.ToString()] as Bitmap;
			if(item != null) return item;
			return AddRes(rk.ToString(), GblRes2.ReadBitmap(rk));
		}

		public SoundItem ReadSnd(ResKey rk) {
			Gbl.Assert(GblRes2.Is使用新资源方式);
			var item = ResItems[rk.ToString()] as SoundItem;
			if(item != null) return item;
			return AddRes(rk.ToString(), GblRes2.ReadSnd(rk));
		}

		T AddRes<T>(string key, T item) where T : IDisposable {
			ResItems[key] = item;
			return item;
		}

		#endregion

		#region 释放

		public List<IDisposable> DisposableItems = new List<IDisposable>();

		public event Action<object> Disposed;

		public virtual void Dispose() {
			// Listeners are notified with Owner before anything is released. Then registered
			// items, cached resources and the database object are disposed, in that order.
			Disposed?.Invoke(Owner);
			foreach(IDisposable item in DisposableItems) item.Dispose();
			foreach(IDisposable item in ResItems) item.Dispose();
			asql?.Dispose();
		}

		public bool IsDisposed { get; private set; }

		public void Add(IDisposable item) { DisposableItems.Add(item); }

		#endregion

		#region 数据库

		private AsyncSql asql;
		public virtual AsyncSql Asql {
			get {
				// Outside run time no database object is made.
				if(!Gbl.RunTime) return null;
				// The backing field is passed by reference, so the subclass creates or reopens it
				// and the result is kept for later calls.
				OnCreateAndOpen(ref asql, this);
				return asql;
			}
		}

		protected abstract void OnCreateAndOpen(ref AsyncSql asql, PageMngBase page);

		#endregion

		protected PageMngBase(CsxElm orgRoot, object owner) : base(orgRoot, owner, null, null) {
		}
	}

	public abstract class CursorManagerBase {
		private CursorType current;

		public CursorType Current {
			get { return current; }
			set {
				// Inva is called only when the type actually changes.
				if(current == value) return;
				current = value;
				Inva();
			}
		}

		protected abstract void Inva();

		/// <summary>
		/// Default means no pending starting or wait requests and a plain Default type.
		/// </summary>
		public bool IsDefault {
			get { return StartingCount == 0 && WaitCount == 0 && Current == CursorType.Default; }
		}

		protected int StartingCount = 0;

		public bool IsWait {
			get { return WaitCount > 0; }
		}

		protected int WaitCount = 0;

		public void SetDefault() { Current = CursorType.Default; }
		public void SetHand() { Current = CursorType.Hand; }
		public void SetSpecial(CursorType type) { Current = type; }

		/// <summary>
		/// Calls nest, and Inva fires only on the 0 to 1 and 1 to 0 transitions. For example,
		/// SetWait twice then EndWait once leaves WaitCount at 1 with no redraw. End calls at zero
		/// are ignored.
		/// </summary>
		public void SetStarting() {
			StartingCount++;
			if(StartingCount == 1) Inva();
		}

		public void EndStarting() {
			if(StartingCount == 0) return;
			StartingCount--;
			if(StartingCount == 0) Inva();
		}

		public virtual void SetWait() {
			WaitCount++;
			if(WaitCount == 1) Inva();
		}

		public virtual void EndWait() {
			if(WaitCount == 0) return;
			WaitCount--;
			if(WaitCount == 0) Inva();
		}
	}
}
