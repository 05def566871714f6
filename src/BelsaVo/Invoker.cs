/*
 * Starts background threads and marshals callbacks onto the main form's UI thread, either queued
 * with Async or blocking with Wait.
 */
using System;
using System.Threading;

namespace BelsaVo
{
    /// <summary>
    /// 后台线程
    /// </summary>
    public class Invoker
    {
        public static Thread RunWorker(Action worker)
        {
            // The thread is a background thread, so it does not keep the process alive on exit.
            // Sleep(0) yields the rest of the caller's time slice after Start.
            var thread = new Thread(worker.Invoke);
            thread.IsBackground = true;
            thread.Start(); Thread.Sleep(0);

            return thread;
        }

        /// <summary>
        /// Shared lock for every Wait overload, so only one background thread at a time blocks on a
        /// synchronous UI call.
        /// </summary>
        static object InvokeAsyncObject = new object();

        public static void Async(Action callback)
        {
            if (callback == null) return;

            // On the main thread the callback runs at once and synchronously. Otherwise it is
            // queued with BeginInvoke.
            if (Gbl.Is在主线程中运行)
            {
                callback.Invoke();
            }
            else
            {
                try
                {
                    // If the form's handle is not yet created, or the form is disposed, the
                    // callback is dropped without error.
                    if (Gbl.MainForm.IsHandleCreated) Gbl.MainForm.BeginInvoke(callback);
                }
                catch (ObjectDisposedException)
                { }
            }
        }

        public static void Async<T>(Action<T> callback, T t)
        {
            if (callback == null) return;

            if (Gbl.Is在主线程中运行)
                callback.Invoke(t);
            else
            {
                try
                {
                    if (Gbl.MainForm.IsHandleCreated) Gbl.MainForm.BeginInvoke(callback, t);
                }
                catch (ObjectDisposedException)
                { }
            }
        }


        public static void Wait(Action callback)
        {
            if (callback == null) return;

            if (Gbl.Is在主线程中运行)
                callback.Invoke();
            else
            {
                lock (InvokeAsyncObject)
                {
                    try
                    {
                        // Invoke blocks until the UI thread has run the callback. A disposed form
                        // or missing handle makes the call return without running it.
                        Gbl.MainForm.Invoke(callback);
                    }
                    catch (ObjectDisposedException)
                    { }
                    catch (InvalidOperationException)
                    { }
                }
            }
        }

        public static void Wait<T>(Action<T> callback, T t)
        {
            if (callback == null) return;

            if (Gbl.Is在主线程中运行)
                callback.Invoke(t);
            else
            {
                lock (InvokeAsyncObject)
                {
                    try
                    {
                        Gbl.MainForm.Invoke(callback, t);
                    }
                    catch (ObjectDisposedException)
                    { }
                    catch (InvalidOperationException)
                    { }
                }
            }
        }

        public static void Wait<T1, T2>(Action<T1, T2> callback, T1 t1, T2 t2)
        {
            if (callback == null) return;

            if (Gbl.Is在主线程中运行)
                callback.Invoke(t1, t2);
            else
            {
                lock (InvokeAsyncObject)
                {
                    try
                    {
                        Gbl.MainForm.Invoke(callback, t1, t2);
                    }
                    catch (ObjectDisposedException)
                    { }
                    catch (InvalidOperationException)
                    { }
                }
            }
        }
    }
}
