/*
 * Animates an element's Opacity over time. FadeManager fades in from 0 to 1 or out from the
 * current opacity to 0, and can loop by reversing direction. FadeManagerEx moves from one given
 * opacity to another and clamps each step. Both can jump to a time point through ISetDuration, and
 * both snap to their target in the final update.
 */
using System;

namespace BelsaVo.Svg
{
    /// <summary>
    /// 透明渐显、淡入、淡出
    /// </summary>
    public class FadeManager : ActionManagement, ISetDuration
    {
        public FadeType Type;
        float SpeedA;
        float CurrA;
        float fromA;
        float objOpacity;

        void ISetDuration.SetDuration(int timePoint)
        {
            // timePoint is in tenths of a second, so 5 means 0.5 s; opacity is computed directly
            // from it and clamped to 0 to 1.
            Duration = timePoint / 10f;
            CurrA = SpeedA * Duration + fromA;
            if (CurrA < 0)
                CurrA = 0;
            else if (CurrA > 1)
                CurrA = 1;
            Comp.Opacity = CurrA;
        }

        public static FadeManager Create(JvgElm comp, PkElm e, Action callback)
        {
            FadeType type = e.Attr("DisplayType").ToEnum<FadeType>(FadeType.透明渐显);
            float duration = e.Float("Duration");
            return new FadeManager(comp, type, duration, callback);
        }

        public bool IsLoop { get; set; }

        public FadeManager(JvgElm comp, FadeType type, float duration, Action callback = null)
            : base(comp, duration, callback)
        {
            Type = type;

            float opacity = Comp.Opacity;
            fromA = opacity;

            switch (Type)
            {
                case FadeType.透明渐显:
                    CurrA = fromA = 0;
                    objOpacity = 1;
                    // With duration 2 the speed is 0.5 per second, so opacity reaches 0.25 after
                    // 0.5 s.
                    SpeedA = objOpacity / duration;
                    break;
                case FadeType.透明渐隐:
                    objOpacity = 0;
                    CurrA = opacity;
                    SpeedA = -opacity / duration;
                    break;
                default:
                    throw new Exception();
            }
        }

        protected override void OnUpdate(float elapsed)
        {
            // base.OnActionReached sets IsActionReached before its final OnUpdate, so this branch
            // sets the exact target instead of taking one more step.
            if (IsActionReached)
            {
                Comp.Opacity = objOpacity;  //hack解决显现问题
                return;
            }
            CurrA += SpeedA * elapsed;
            Comp.Opacity = CurrA;
        }

        public override void OnActionReached()
        {
            if (IsActionReached)
                return;
            if (IsLoop)
            {
                SpeedA *= -1;
                // A loop reverses direction and rewinds Duration by whole periods, e.g.
                // TotalSecond 2 and Duration 2.05 become 0.05; the base is never called, so a
                // looping fade stays attached and runs no callback.
                while (Duration >= TotalSecond)
                    Duration -= TotalSecond;
            }
            else
            {
                base.OnActionReached();
            }
        }

        public override string ToString()
        {
            return base.ToString() + ",Curr=" + CurrA;
        }
    }

    /// <summary>
    /// 设置当前透明度，Duration时间到达设置的透明度
    /// </summary>
    public class FadeManagerEx : ActionManagement, ISetDuration
    {
        float SpeedA;
        float CurrA;
        float From;
        float To;

        void ISetDuration.SetDuration(int timePoint)
        {
            Duration = timePoint / 10f;
            CurrA = SpeedA * Duration + From;
            if (CurrA < 0)
                CurrA = 0;
            else if (CurrA > 1)
                CurrA = 1;
            Comp.Opacity = CurrA;
        }

        public FadeManagerEx(JvgElm comp, float obj, float duration, Action callback = null)
            : this(comp, comp.Opacity, obj, duration, callback)
        {
        }

        public FadeManagerEx(JvgElm comp, float from, float to, float duration, Action callback = null)
            : base(comp, duration, callback)
        {
            // The element takes the start opacity at once, before any update.
            comp.Opacity = From = from;
            To = to;
            CurrA = comp.Opacity;
            //计算出透明度的变化量，根据时间和变化量实时调整透明度
            SpeedA = (to - from) / duration;
        }

        protected override void OnUpdate(float elapsed)
        {
            if (IsActionReached)
            {
                Comp.Opacity = To;
                return;
            }
            // Each step is clamped to 0 to 1; e.g. 0.2 to 0.8 over 3 s moves by 0.2 per second.
            CurrA += SpeedA * elapsed;
            if (CurrA < 0)
                CurrA = 0;
            else if (CurrA > 1)
                CurrA = 1;
            Comp.Opacity = CurrA;
        }

        public override string ToString()
        {
            return base.ToString() + ",Curr=" + CurrA;
        }
    }
}
