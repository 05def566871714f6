/*
 * Measures and waits on elapsed time using Stopwatch timestamps divided by Stopwatch.Frequency.
 * Kernel32-style QueryPerformance* names are kept as wrappers. Instances come only from Create,
 * which seeds LastTick. ElapsedSecond, Wait and WaitUntilXX each return seconds since LastTick and
 * then reset it, so each call measures from where the previous one ended.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace BelsaVo.Wf
{
	public class HiPerformenceCounter
	{
		// 用 Stopwatch 代替 Kernel32 的计数器（Mono 下没有 Kernel32.dll）
		static bool QueryPerformanceCounter(out long lpPerformanceCount) { lpPerformanceCount = System.Diagnostics.Stopwatch.GetTimestamp(); return true; }

		public static void Sleep(uint ms) => System.Threading.Thread.Sleep((int)ms);

		static double freqDouble;
		static HiPerformenceCounter()
		{
			long i;
			if (QueryPerformanceFrequency(out i) == false)
			{
				throw new Win32Exception("不支持高性能计数器");
			}
			//封装好运行，所以这个数一定不是0，可以直接除。
			freqDouble = i;
		}

		public static HiPerformenceCounter Create()
		{
			HiPerformenceCounter hi = new HiPerformenceCounter();
			hi.LastTick = 0;
			QueryPerformanceCounter(out hi.LastTick);
			return hi;
		}

		long LastTick = 0;

		static bool QueryPerformanceFrequency(out long lpFrequency) { lpFrequency = System.Diagnostics.Stopwatch.Frequency; return true; }

		private HiPerformenceCounter()
		{
		}

		/// <summary>
		/// 距离上次执行此方法
		/// </summary>
		/// <returns></returns>
		public double ElapsedSecond()
		{
			long tick;
			QueryPerformanceCounter(out tick);
			long tick2 = tick - LastTick;

			LastTick = tick;
			// For example, 5,000,000 ticks at 10,000,000 ticks per second gives 0.5 seconds.
			return tick2 / freqDouble;
		}

		/// <summary>
		/// 等待一定的时间，此方法不保证精确
		/// </summary>
		/// <param name="second"></param>
		public double Wait(double second)
		{
			long tick;
			QueryPerformanceCounter(out tick);
			// The deadline is fixed before sleeping, so any oversleep does not push it later.
			long waitTick = tick + (long)(second * freqDouble);
			var ms = second - 0.005; // 争取少睡一会
			// The thread sleeps 5 ms less than asked and then spins on the timestamp until the
			// deadline. For example, 0.02 s sleeps 15 ms and spins the rest, and 0.005 s or less
			// only spins.
			if (ms > 0) Sleep((uint)(ms * 1000)); // 先睡眠
			do
			{
				QueryPerformanceCounter(out tick);
			} while (tick < waitTick);
			// The result counts from LastTick, not from the start of this call.
			long tick2 = tick - LastTick;
			LastTick = tick;
			return tick2 / freqDouble;
		}

		/// <summary>
		/// 至少等待一定的时间，此方法不保证精确
		/// </summary>
		/// <param name="minWaitSecond"></param>
		public double WaitUntilXX(double minWaitSecond)
		{
			// The loop sleeps the shortfall and adds each new interval until the total reaches
			// minWaitSecond. For example, 0.3 s already passed with a 1 s minimum sleeps about 700
			// ms.
			var ds = ElapsedSecond();
			while (ds < minWaitSecond)
			{
				Sleep((uint)((minWaitSecond - ds) * 1000));
				ds += ElapsedSecond();
			}
			return ds;
		}
	}
}
