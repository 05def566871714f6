/*
 * Runs one background worker thread that executes queued delegates in order, for hosts with no
 * Windows Forms message loop. Other threads enqueue work with Async, which returns at once, or
 * with Wait, which blocks until the worker has drained the queue. The handoff uses Monitor.Pulse
 * and Monitor.Wait on MainServiceLocker, and the list has its own lock. Producers also take
 * InvokeSyncObject first, so they go in one at a time. The lock order is InvokeSyncObject, then
 * MainServiceLocker, then InvokeDelegates.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace BelsaVo {
	public class MtsWeb {
		#region 托管代码

		public Thread MainThread;

		public MtsWeb() {
			try {
				MainThread = new Thread(MainServiceWorking);
				MainThread.Name = "MainServiceWorking";
				MainThread.IsBackground = true;
				MainThread.Start();
			} catch(Exception ex) {
				Gbl.WriteErrorMsg(null, Gbl.GetExceptionMsg(ex));
				throw;
			}
		}

		private List<DelegateData> InvokeDelegates = new List<DelegateData>();

		private object MainServiceLocker = new object();

		/// <remarks>主调用线程</remarks>
		private void MainServiceWorking() {
			try {
				lock(MainServiceLocker) {
					while(true) {
						// The pulse comes before waiting, so a caller blocked in WaitCore is
						// released once the previous batch has finished. The wait then gives up
						// the lock until a producer pulses.
						Monitor.Pulse(MainServiceLocker);
						Monitor.Wait(MainServiceLocker);
						if(InvokeDelegates.Count == 0) continue;

						while(InvokeDelegates.Count > 0) {
							DelegateData cls;
							// Items are taken out under the list's own lock, one at a time.
							lock(InvokeDelegates) {
								cls = InvokeDelegates[0];
								InvokeDelegates.RemoveAt(0);
							}

							try {
								cls.DynamicInvoke();
							} catch(Exception ex) {
								// A failing delegate is reported and the rest of the queue still
								// runs.
								Gbl.Error(ex);
							}
						}
					}
				}
			} catch {
			}

			MainThread = null;
		}

		#endregion

		#region 异步调用

		private object InvokeSyncObject = new object();

		public void Async(Action cb) {
			if(cb == null) return;
			if(Thread.CurrentThread==MainThread) throw Gbl.Exception("不允许在主线程中使用！");

			var cls = new DelegateData { D = cb };
			lock(InvokeSyncObject) {
				lock(MainServiceLocker) {
					lock(InvokeDelegates) {
						InvokeDelegates.Add(cls);
					}
					// The worker is pulsed only if it is seen waiting. If it is not, Check主线程状态
					// has already pulsed and logged.
					if(Check主线程状态()) Monitor.Pulse(MainServiceLocker);
				}
			}
		}

		public void Async<T>(Action<T> cb, T t) {
			if(cb == null) return;
			if(Thread.CurrentThread==MainThread) throw Gbl.Exception("不允许在主线程中使用！");

			var cls = new DelegateData { D = cb, Pars = new object[] { t } };
			lock(InvokeSyncObject) {
				lock(MainServiceLocker) {
					lock(InvokeDelegates) {
						InvokeDelegates.Add(cls);
					}
					if(Check主线程状态()) Monitor.Pulse(MainServiceLocker);
				}
			}
		}

		public void Wait(Action callback) {
			if(callback == null) return;
			if(Thread.CurrentThread==MainThread) throw Gbl.Exception("不允许在主线程中使用！");

			WaitCore(new DelegateData { D = callback });
		}

		void WaitCore(DelegateData cls) {
			lock(InvokeSyncObject) {
				lock(MainServiceLocker) {
					lock(InvokeDelegates) {
						InvokeDelegates.Add(cls);
					}
					if(Check主线程状态()) {
						Monitor.Pulse(MainServiceLocker);
						// The caller gives up the lock here and resumes when the worker pulses at
						// the top of its loop, after running the queued delegates.
						Monitor.Wait(MainServiceLocker);
					}
				}
			}
		}

		/// <summary>
		/// Polls the worker up to 5 more times at 20 ms, about 100 ms in all, for WaitSleepJoin. On
		/// failure it logs, pulses anyway and returns false, so WaitCore does not block.
		/// </summary>
		private bool Check主线程状态() {
			if((MainThread.ThreadState & ThreadState.WaitSleepJoin) != 0) return true;

			for(int i = 0;i < 5;i++) {
				Thread.Sleep(20);
				if((MainThread.ThreadState & ThreadState.WaitSleepJoin) != 0) return true;
			}

			Gbl.WriteErrorMsg(null, "Invoke: MainThread not WaitSleepJoin, In: " + MainThread.ThreadState.ToString()
				+ ",InvokeDelegates.Count=" + InvokeDelegates.Count.ToString());

			Monitor.Pulse(MainServiceLocker);
			return false;
		}

		#endregion

		/// <summary>
		/// Holds one queued call. A null Pars means the delegate is invoked with no arguments.
		/// </summary>
		class DelegateData {
			public Delegate D;

			public object[] Pars;

			public void DynamicInvoke() {
				if(Pars == null) {
					D.DynamicInvoke(new object[]{});
				} else {
					D.DynamicInvoke(Pars);
				}
			}
		}
	}
}
