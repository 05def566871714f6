/*
 * Gives each page a shared service object that owns its disposable helpers, its UI messaging and
 * its lazily opened async SQL connection. Every message helper sends its text to MessageUI when
 * one is set, and otherwise falls back to the console, Gbl or a message box. Disposal runs once,
 * and only when Gbl.RunTime is set. It is deferred through Invoker.Async to OnDispose, which
 * releases the owned items. Asql and GetSelecter give pages their data access, and outside runtime
 * Asql returns null.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Security;
using System.Windows.Forms;

namespace BelsaVo
{
	public abstract class PageServiceBase : Container
	{
		/// <summary>
		/// Holds the disposables that are not IComponent. Add puts those here, because the
		/// Container base only accepts components.
		/// </summary>
		private GsListBase<IDisposable> DisposableItems = new GsListBase<IDisposable>();

		public NameCollection<ICharactor> Charactors = new NameCollection<ICharactor>();

		public IDisplayBox MessageUI;

		public PageConfigElm Config;

		public MenuElm Menu;

		public CursorManagerBase Cursor;

		public ResService Res;

		public IQueryingLayer Layer;

		private AsyncSql asql;

		public SndDocBase Snd;

		/// <summary>
		/// Creates the connection on first use and tries to reopen it whenever it is closed. If
		/// Open fails, an error is shown but the same closed object is still returned, so callers
		/// get a non-null value at runtime.
		/// </summary>
		public AsyncSql Asql
		{
			get
			{
				if (!Gbl.RunTime)
				{
					return null;
				}
				if (this.asql == null)
				{
					this.asql = new AsyncSql(this, null);
				}
				if (this.asql.Status == AsyncSql.ConnStatus.Close && !this.asql.Open())
				{
					this.Error("暂时无法通过网络连接数据，请稍后重试！");
				}
				return this.asql;
			}
		}

		public bool IsDisposed
		{
			get;
			set;
		}

		public virtual string Name
		{
			get;
			protected set;
		}

		public PageServiceBase()
		{
		}

		public void Add(IDisposable disposableItem)
		{
			IComponent disposableItem1 = disposableItem as IComponent;
			if (disposableItem1 != null)
			{
				base.Add(disposableItem1);
				return;
			}
			this.DisposableItems.AddCore(disposableItem);
		}

		/// <summary>
		/// Because of Conditional("DEBUG"), calls to this method are removed from any caller that
		/// is compiled without DEBUG.
		/// </summary>
		[Conditional("DEBUG")]
		public void Debug(string msg)
		{
			if (this.MessageUI != null)
			{
				this.MessageUI.Display(string.Concat("[Debug]", msg));
				return;
			}
			Console.WriteLine(string.Concat("[Debug]", msg));
		}

		[Conditional("DEBUG")]
		public void DebugOK(string lastMsg)
		{
			if (this.MessageUI != null)
			{
				this.MessageUI.DisplayOK(lastMsg);
			}
		}

		/// <summary>
		/// The IsDisposed flag stops a second call from scheduling OnDispose again. The real
		/// cleanup runs later through Invoker.Async, while base.Dispose runs immediately.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!this.IsDisposed && Gbl.RunTime)
			{
				this.IsDisposed = true;
				Invoker.Async(() => {
					this.OnDispose();
					GC.Collect();
				});
			}
			base.Dispose(disposing);
		}

		public void Error(string msg)
		{
			Gbl.Beep_Error错误时();
			if (this.MessageUI != null)
			{
				this.MessageUI.DisplayError(msg);
			}
			else
			{
				MessageBox.Show(Gbl.MainForm, msg, "错误提示");
			}
		}

		public event EventHandler Disposed;

		/// <summary>
		/// Subscribers to Disposed are notified before anything is released. After that come the
		/// container's components, then the non-component items, then Layer if it is disposable,
		/// and finally the Res items, disposed from last to first before the list is cleared.
		/// </summary>
		protected virtual void OnDispose()
		{
			if (this.Disposed != null)
			{
				this.Disposed(this, EventArgs.Empty);
			}
			base.Dispose();
			foreach (IDisposable disposableItem in this.DisposableItems)
			{
				disposableItem.Dispose();
			}
			if (this.Layer != null && this.Layer is IDisposable)
			{
				((IDisposable)this.Layer).Dispose();
			}
			if (this.Res != null)
			{
				for (int i = this.Res.Items.Count - 1; i >= 0; i--)
				{
					ResItem item = this.Res.Items[i];
					item.Dispose();
				}
				this.Res.Items.Clear();
			}
		}

		public void InvokeError(string msg)
		{
			Invoker.Async(() => this.Error(msg));
		}

		public void Prompt(string msg)
		{
			if (this.MessageUI != null)
			{
				this.MessageUI.Display(msg);
				return;
			}
			Gbl.Prompt(msg);
		}

		public void PromptOK(string lastMsg)
		{
			if (this.MessageUI != null)
			{
				this.MessageUI.DisplayOK(lastMsg);
				return;
			}
			Gbl.PromptOK(lastMsg);
		}

		/// <summary>
		/// A null name selects the "Sb" entry of Config, and any other name selects
		/// Config.Child(name). The result is built on Asql, which is null outside runtime.
		/// </summary>
		public SqlSelecter GetSelecter(string name = null)
		{
			return new SqlSelecter(this.Asql, (name == null ? this.Config["Sb"] : this.Config.Child(name)));
		}
	}
}
