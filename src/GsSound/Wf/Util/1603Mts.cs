/*
 * Marshals work onto a single main thread. That thread is either the Windows Forms UI thread, set
 * by InitAsForm, or an MtsWeb worker, set by InitAsWeb, and one of the two must run before the
 * rest is used. Async posts without waiting, Wait blocks until the delegate has run, and the
 * RunWorker helpers start background threads that report back through Async. Posting from the main
 * thread itself is rejected, so code that may be on either thread should use AsyncIfRequired.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace BelsaVo {
	/// <remarks>多线程控制类,主要用于解决子线程安全问题</remarks>
	public class Mts {
		#region 调用

		static object InternalWaitObject = new object();
		public static bool InsideWait = false;

		static MtsWeb Web;

		public static bool Is在主线程中运行 {
			get { return MainThread == Thread.CurrentThread; }
		}

		/// <summary>调用者是否在子线程中使用</summary>
		public static bool InvokeRequired {
			get { return(MainThread != Thread.CurrentThread); }
		}

		public static void InitAsForm(Form mainForm) {
			MainForm = mainForm;
			// Must be called on the UI thread, since the calling thread becomes MainThread.
			MainThread = Thread.CurrentThread;
		}

		public static void InitAsWeb(MtsWeb mts = null) {
			Web = mts ?? new MtsWeb();
			// MainThread becomes the MtsWeb worker thread.
			MainThread = Web.MainThread;
		}

		public static Form MainForm { get; private set; }
		public static Thread MainThread { get; private set; }

		#endregion

		public static void RegisterExitEvent(Action callback) {
			MainForm.FormClosed += delegate {
				Gbl.Call(callback);
			};
		}

		#region 异步调用

		/// <remarks>
		///    注意：委托方法因该尽量少一些exe-config文件的读取(因为暂未对其进行优化缓存)</remarks>
		public static void Async(Action cb) {
			if(Thread.CurrentThread==MainThread) throw Gbl.Exception("不允许在主线程中使用！");
			if(MainForm != null) {
				// Once the form is disposed, posted calls are silently dropped.
				if(!MainForm.IsDisposed) MainForm.BeginInvoke(cb);
			} else {
				Web.Async(cb);
			}
		}

		public static void Async<T>(Action<T> cb, T t) {
			if(Thread.CurrentThread==MainThread) throw Gbl.Exception("不允许在主线程中使用！");
			if(MainForm != null) {
				if(!MainForm.IsDisposed) MainForm.BeginInvoke(cb, t);
			} else {
				Web.Async(cb, t);
			}
		}

		/// <summary>
		/// 如果当前线程是调用线程则调用cb，否则使用异步调用的方式调用cb
		/// </summary>
		/// <param name="cb">上下为同步全局变量或者同步方法</param>
		public static void AsyncIfRequired(Action cb) { if(InvokeRequired) Async(cb); else cb.Invoke(); }

		public static Action ShowDialogAction;

		[DebuggerStepThrough]
		public static void If(bool condition, Action<Action> method, Action cb) {
			if(condition) method.Invoke(cb);
			else {
				if(cb == null) return;
				cb.Invoke();
			}
		}

		public static void Wait(Action cb) {
			if(cb == null) return;
			if(Is在主线程中运行) throw Gbl.Exception("不允许在主线程中使用！");
			if(MainForm != null) {
				// InsideWait is true only while the blocking Invoke runs. Failures caused by a
				// disposed or closing form are swallowed, so Wait just returns.
				lock(InternalWaitObject) {
					InsideWait = true;
					try {
						try {
							MainForm.Invoke(cb);
						} catch(ObjectDisposedException) {
						} catch(InvalidOperationException) {
						}

					} finally {
						InsideWait = false;
					}
				}

				lock(InternalWaitObject) {
					// A ShowDialogAction set during the wait is taken exactly once and posted
					// asynchronously after Invoke has returned.
					if(ShowDialogAction != null) {
						Action a = ShowDialogAction;
						ShowDialogAction = null;
						Async(a);
					}
				}
			} else {
				Web.Wait(cb);
			}
		}

		#endregion

		#region 创建工作线程

		/// <remarks>创建工作线程</remarks>
		/// <param name="worker">工作线程</param>
		public static Thread RunWorker(Action worker) {
			var t = new Thread(worker.Invoke);
			t.IsBackground = true;
			t.Start();
			Thread.Sleep(0); //激活线程，防止在切换线程时，新线程没有立即执行
			return t;
		}

		public static Thread RunWorker(Action worker, Action cb, Action<string> cbIfException) {
			return RunWorker(() => {
				try {
					// If worker throws, only cbIfException runs, with the exception message.
					// Otherwise cb runs. Either runs on the main thread.
					worker.Call();
				} catch(Exception ex) {
					string msg = Gbl.GetExceptionMsg(ex);
					Async(cbIfException, msg);
					return;
				}
				Async(cb);
			});
		}

		#endregion

		#region 常用

		public static void Sleep(int ms, Action callback) {
			// Does not block the caller. The callback runs on the main thread after about ms
			// milliseconds.
			RunWorker(() => {
				Thread.Sleep(ms);
				Async(callback);
			});
		}

		/// <remarks>不阻塞</remarks>
		public static void WaitCondition(Func<bool> cond, Action callback) {
			// If the condition already holds, the callback runs at once on the current thread.
			// Otherwise a worker polls every 10 ms, then re-checks on the main thread and polls
			// again if the condition has turned false meanwhile.
			if(cond.Invoke()) {
				callback.Invoke();
				return;
			}
			RunWorker(delegate {
				Console.WriteLine("Wait...");
				while(!cond.Invoke()) Thread.Sleep(10);
				Console.WriteLine("Wait......");
				Async(() => WaitCondition(cond, callback));
			});
		}

		#endregion
	}
}
