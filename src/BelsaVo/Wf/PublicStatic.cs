/*
 * Shared static helpers for the WinForms app. Fonts holds the default font. Mts records the main
 * form and its thread in InitAsForm, which has to run first because the marshalling helpers rely
 * on both. Invoke posts work to the UI thread without waiting, Wait blocks until the work has run,
 * and RunWorker starts background threads. TaskAbort aborts a pool thread, and Cb2Task and Await
 * convert between callbacks and tasks. Invoke, Wait and Abort throw when called on the main
 * thread.
 */
namespace BelsaVo.Wf
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Threading;
	using System.Threading.Tasks;
	public static class Fonts
	{
		public static float Ratio => 1;
		public static string Name = "微软雅黑";
		public static Font StandardDefault = new Font(Name, 9f);
	}

	/// <summary>
	/// 多线程：MainForm, MainThread, RunWorker..., TaskAbort...
	/// </summary>
	public static class Mts
	{
		/// <summary>
		/// 主窗体
		/// </summary>
		public static Form MainForm { get; private set; }
		/// <summary>
		/// 主线程
		/// </summary>
		public static System.Threading.Thread MainThread { get; private set; }

		public static bool Is在主线程中运行 {
			get { return MainThread == System.Threading.Thread.CurrentThread; }
		}

		/// <summary>
		/// 是否需要跨线程访问控件
		/// </summary>
		public static bool InvokeRequired {
			get { return MainThread != System.Threading.Thread.CurrentThread; }
		}

		/// <summary>
		/// 以窗体的形式初始化
		/// </summary>
		/// <param name="mainForm"></param>
		public static void InitAsForm(Form mainForm) {
			MainForm = mainForm;
			MainThread = System.Threading.Thread.CurrentThread;
		}

		public static void RegisterExitEvent(Action callback) {
			MainForm.FormClosed += (a, b) => {
				callback?.Invoke();
			};
		}

		/// <summary>
		/// 在工作线程中通知主线程执行，不等待
		/// </summary>
		/// <param name="cb"></param>
		public static void Invoke(Action cb) {
			if (System.Threading.Thread.CurrentThread == MainThread) throw Gbl.Exception("不允许在主线程中使用！");
			// When the form is disposed, the callback is dropped.
			if (!MainForm.IsDisposed) MainForm.BeginInvoke(cb);
		}

		public static void Invoke<T>(Action<T> cb, T t) {
			if (System.Threading.Thread.CurrentThread == MainThread) throw Gbl.Exception("不允许在主线程中使用！");
			if (!MainForm.IsDisposed) MainForm.BeginInvoke(cb, t);
		}
		/// <summary>
		/// 仅供程序内部使用
		/// </summary>
		/// <param name="cb"></param>
		public static void InvokeIfRequired(Action cb) {
			// On the main thread the callback runs inline; on other threads it is posted without
			// waiting.
			if (InvokeRequired) Invoke(cb);
			else cb.Invoke();
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static void If(bool condition, Action<Action> method, Action cb) {
			if (condition) method(cb);
			else cb?.Invoke();
		}
		private static object InternalWaitObject = new object();
		/// <summary>
		/// 在非窗线程中，通知窗线程，并阻塞等待
		/// 线程使用规则：强制使用规则
		/// </summary>
		/// <param name="cb"></param>
		public static void Wait(Action cb) {
			if (cb == null) return;
			if (Is在主线程中运行) throw Gbl.Exception("不允许在主线程中使用！");
			// The lock serialises Wait calls, so only one worker at a time is blocked in
			// MainForm.Invoke.
			lock (InternalWaitObject) {
				try {
					// 执行以后才返回
					MainForm.Invoke(cb);
				}
				catch (System.ObjectDisposedException) { }
				catch (System.InvalidOperationException) {
					// 外部抛出的未知异常
				}
			}
		}


		public static Thread RunWorker(Action worker) {
			var rt = new Thread(worker.Invoke);
			// A background thread does not keep the process alive after the main thread ends.
			rt.IsBackground = true;
			rt.Start();
			// Sleep(0) yields the current time slice so the new thread can begin.
			Thread.Sleep(0);
			return rt;
		}

		public static Thread RunWorker(Action worker, Action cb, Action<string> cbIfException) {
			return RunWorker(() => {
				try {
					worker?.Invoke();
				}
				catch (Exception ex) {
					var cs = Gbl.GetExceptionMsg(ex);
					// On an exception, cb is skipped and the message is posted to cbIfException on
					// the UI thread.
					Mts.Invoke(cbIfException, cs);
					return;
				}
				Mts.Invoke(cb);
			});
		}

		/// <summary>
		/// 线程睡眠，不阻塞界面
		/// </summary>
		/// <param name="ms"></param>
		/// <param name="callback"></param>
		public static void Sleep(int ms, Action callback) {
			RunWorker(() => {
				System.Threading.Thread.Sleep(ms);
				Invoke(callback);
			});
		}
		/// <summary>
		/// 立即终止线程
		/// </summary>
		/// <exception cref="Exception">msg</exception>
		internal static void Abort() {
			if (System.Threading.Thread.CurrentThread == MainThread) throw Gbl.Exception("不允许在主线程中使用！");
			//尝试日志输出，如果有异常也没关系，已经无所谓了。因为异常的访问被限制的异常已经抛出了
			Console.WriteLine($"线程 {System.Threading.Thread.CurrentThread.Name} 已被终止");
			System.Threading.Thread.CurrentThread.Abort();
		}
		public static async Task TaskAbort() {
			// Abort runs on a pool thread because it throws on the main thread.
			await Task.Run(() => Abort());
		}
		public static async Task<T> TaskAbort<T>() {
			await Task.Run(() => Abort());
			throw Gbl.Exception(null);
		}

		public static async void AbortCore() {
			await Task.Run(() => Abort());
		}


		public static async Task Cb2Task(Action<Action> run) {
			AutoResetEvent are = new AutoResetEvent(false);
			// If run calls back synchronously, the event is already set, so WaitOne returns at
			// once.
			run(() => are.Set());
			await Task.Run(() => are.WaitOne());
		}
		public static async Task<T> Cb2Task<T>(Action<Action<T>> run) {
			System.Threading.CancellationTokenSource cts = new CancellationTokenSource();
			// 后面也用
			T rt = default;
			// The callback stores the result and cancels the token, which ends the endless delay.
			// A synchronous callback cancels the token first, and the resulting
			// TaskCanceledException is caught below.
			run(t => {
				rt = t;
				cts.Cancel();
			});
			try {
				await Task.Delay(int.MaxValue, cts.Token);
			}
			catch (TaskCanceledException) { }
			return await Task.FromResult(rt);
		}
		public static async void Await(Task task, Action method) {
			// As async void, the caller gets nothing to await, and method runs only after the task
			// completes.
			await task;
			method();
		}
		public static async void Await<T>(Task<T> task, Action<T> method) {
			var t = await task;
			method(t);
		}
	}
}
