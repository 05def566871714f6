/*
 * Base for time-driven behaviours attached to a JvgElm. Each instance adds itself to the element's
 * Managements list and accumulates elapsed time in OnUpdateCore until Duration reaches
 * TotalSecond. Finishing removes it from the list, runs one last OnUpdate with TotalSecond as the
 * elapsed value, then invokes the callback. UpdateAction and AnimationUsingKeyFrames pass
 * float.MaxValue as TotalSecond, so they run until OnActionReached is called some other way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaVo.Wf;

namespace BelsaVo.Svg
{
	public abstract class ActionManagement
	{
		abstract protected void OnUpdate(float elapsed);


		public JvgElm Comp;

		public PageMngBase Page
		{
			get
			{
				return Comp.Page;
			}
		}

		public bool IsActionReached { get; protected set; }

		public float TotalSecond { get; protected set; }

        public ActionManagement(JvgElm comp, float totalSecond, Action callback)
		{
            Gbl.Assert(comp != null);

            Comp = comp;
            Callback = callback;
            // A display management of exactly the same type already on the element is finished
            // first, which keeps at most one of each display type per element; SingleOrDefault
            // throws if two are present.
            if (this is DisplayManagement)
            {
                ActionManagement oldm = Comp.Managements.SingleOrDefault(m => m.GetType() == this.GetType());
                if (oldm != null)
                    oldm.OnActionReached();
            }
            Comp.Managements.Add(this);
            TotalSecond = totalSecond;
		}

        private event Action Callback;

        public float Duration { get; protected set; }

		protected internal void OnUpdateCore(float elapsed)
		{
            Duration += elapsed;  //Display应显示最后一帧
			if (Duration >= TotalSecond)
				OnActionReached();
			else
				OnUpdate(elapsed); 
		}

        //为后继检测当前动作“真正”播放结束
		virtual public void OnActionReached()
		{
            // Finishing runs once, even when an OnUpdate re-enters here during the final update.
            if (IsActionReached)
                return;
            IsActionReached = true;
			Comp.Managements.Remove(this);

            if (Comp.IsDisposed)
                return;

			// Subclasses built with float.MaxValue as TotalSecond receive float.MaxValue here; the
			// button effects use this to recognise the final call.
			OnUpdate(TotalSecond);
            Gbl.Call(Callback);
		}
	}

	public class UpdateAction : ActionManagement
	{
		Func<float, bool> UpdateFunc;

        public UpdateAction(JvgElm comp, Func<float, bool> updateFunc, Action callback)
            : base(comp, float.MaxValue, callback)
		{
			UpdateFunc = updateFunc;
		}

		protected override void OnUpdate(float elapsed)
		{
			// Returning true finishes the action; the final update then calls UpdateFunc once more
			// with float.MaxValue, and a second true is stopped by the guard in OnActionReached.
			if (UpdateFunc(elapsed))
				OnActionReached();
		}
	} //end UpdateAction

	public class AnimationUsingKeyFrames : ActionManagement
	{
		float Elapsed;  //已持续，normal：0，reached：FrameTime

		public float FrameTime;

		public event Action<JvgElm> FrameCountReached;

		public AnimationUsingKeyFrames(JvgElm comp)
			: base(comp, float.MaxValue,null)
		{
			FrameTime = Comp.Float("FrameTime", 0.2f); ;
		}

		protected override void OnUpdate(float elapsed)
		{
			Elapsed += elapsed;
			if (Elapsed > FrameTime)
			{
				// The remainder is dropped, so with FrameTime 0.2 and 0.15 s ticks the frame
				// advances every second tick; three frames run 0, 1, 2, 0, with FrameCountReached
				// raised on each wrap to 0.
				Elapsed = 0;
				int curr = Comp.VisibleFrame;
				if (curr < Comp.Count - 1)
				{
					Comp.VisibleFrame = curr + 1;
				}
				else
				{
					Comp.VisibleFrame = 0;
					if (FrameCountReached != null) FrameCountReached(Comp);
				}
			}
		}

		public void Pause()
		{
			// Only the flag is set, so a later OnActionReached returns at once without removing
			// this management or running a callback.
			IsActionReached = true;
		}
	}
}
