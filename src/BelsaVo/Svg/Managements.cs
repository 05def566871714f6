/*
 * Animates SVG elements over time. Each ActionManagement subclass keeps a start, an end and a
 * per-unit-time rate; OnUpdate advances the element by the elapsed time, and OnActionReached
 * either reverses the rate for looping or hands off to the base. The ISetDuration implementations
 * can also jump to an absolute time point given in tenths, where a looping action treats
 * 2*TotalSecond as one out-and-back period. The Loop helpers chain single actions by passing their
 * own Run as the completion callback. Scrn tracks the window scale and offset and turns element
 * coordinates into absolute ones through the parent chain.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace BelsaVo.Svg
{
    /// <summary>
    /// 线段动画
    /// </summary>
    public class MoveManager : ActionManagement, ISetDuration
    {
        /// <summary>
        /// 是否循环往复
        /// </summary>
        public bool IsLoop;
        /// <summary>
        /// 连线终点
        /// </summary>
        public PointF objPoint;

        /// <summary>
        /// 连线起点
        /// </summary>
        PointF srcPoint;

        /// <summary>
        /// 当前方向的步长：
        /// 一次移动的点数（小数），用浮点数计算
        /// </summary>
        float stepX;
        float stepY;
        void ISetDuration.SetDuration(int timePoint)
        {
            // The time point is in tenths, so 35 seeks to 3.5; Duration is used here as the
            // elapsed time of the action.
            Duration = timePoint / 10f;
            if (IsLoop)
            {
                // Folds the time into one out-and-back period: with TotalSecond 2, time 5.5
                // becomes 1.5 on the way out, and time 3 gives Elapsed 1 on the way back.
                while (Duration >= 2*TotalSecond)
                    Duration -= 2*TotalSecond;
                float Elapsed = Duration < TotalSecond ? Duration : 2*TotalSecond - Duration;
                if (Duration < TotalSecond)
                {
                    stepX = (objPoint.X - srcPoint.X) / TotalSecond;
                    stepY = (objPoint.Y - srcPoint.Y) / TotalSecond;
                    Comp.V2 = new PointF(srcPoint.X + stepX * Elapsed, srcPoint.Y + stepY * Elapsed);
                }
                else
                {
                    // On the way back the step points at the source, so later OnUpdate calls keep
                    // moving back; src - step*Elapsed equals src + (obj-src)/TotalSecond*Elapsed,
                    // the same point the outward leg passes at that Elapsed.
                    stepX = (srcPoint.X - objPoint.X) / TotalSecond;
                    stepY = (srcPoint.Y - objPoint.Y) / TotalSecond;
                    Comp.V2 = new PointF(srcPoint.X - stepX * Elapsed, srcPoint.Y - stepY * Elapsed);
                }
                return;
            }

            // Without looping, a time past the end is clamped and the element snaps to the target;
            // otherwise it is placed linearly with the step set by the constructor.
            if (Duration >= TotalSecond)
            {
                Duration = TotalSecond;
                Comp.V2 = objPoint;
            }
            else
                Comp.V2 = new PointF(srcPoint.X + stepX * Duration, srcPoint.Y + stepY * Duration);
        }
        /// <summary>
        /// Starts from the element's current V2; steps are distance per unit of duration, so (0,0)
        /// to (100,50) over 2 gives stepX 50 and stepY 25.
        /// </summary>
        public MoveManager(JvgElm comp, PointF obj, float duration, Action callback = null) : base(comp, duration, callback)
        {
            srcPoint = comp.V2;
            objPoint = obj;

            stepX = (objPoint.X - srcPoint.X) / duration;
            stepY = (objPoint.Y - srcPoint.Y) / duration;
        }

        public MoveManager(JvgElm comp, PointF from,PointF to, float duration, Action callback) : base(comp, duration, callback)
        {
           // Moves the element to the start first, so srcPoint is read back from it.
           comp.V2 = from;

            srcPoint = comp.V2;
            objPoint = to;

            stepX = (objPoint.X - srcPoint.X) / duration;
            stepY = (objPoint.Y - srcPoint.Y) / duration;
        }

        protected override void OnUpdate(float elapsed)
        {
            if (IsActionReached)
            {
                // Once reached, each target coordinate is cast to int, so 10.7 becomes 10.
                Comp.V2 = new PointF((int)objPoint.X, (int)objPoint.Y);
                return;
            }
            
            // Moves relative to the current position rather than recomputing from srcPoint.
            Comp.X = Comp.X + stepX * elapsed;
            Comp.Y = Comp.Y + stepY * elapsed;
        }
        public override void OnActionReached()
        {
            if (IsActionReached)
                return;

            // A looping move reverses its steps and wraps Duration below TotalSecond without
            // calling the base, so it is not marked as reached and keeps going back and forth.
            if (IsLoop)
            {
                stepX *= -1;
                stepY *= -1;

                while (Duration >= TotalSecond)
                    Duration -= TotalSecond;
            }
            else
                base.OnActionReached();
        }
    }

    /// <summary>
    /// 含加速度的移动
    /// </summary>
    public class MoveManagerAcce : ActionManagement
    {
        /// <summary>
        /// 终点
        /// </summary>
        public PointF objPoint;

        /// <summary>
        /// 起点
        /// </summary>
        PointF fromPoint;

        /// <summary>
        /// 每秒 移动的速度：起始速度
        /// </summary>
        PointF stepPerSecond;

        /// <summary>
        /// 加速度
        /// </summary>
        PointF Accelerator;

        /// <summary>
        /// Splits velocity and acceleration into X and Y along the line to obj, then solves for the
        /// travel time; the base gets float.MaxValue and TotalSecond is overwritten at the end.
        /// </summary>
        public MoveManagerAcce(JvgElm comp, PointF from,PointF obj, float velocity, float accelerator, Action callback)
            : base(comp, float.MaxValue,callback)
        {
            comp.V2=from;
            objPoint = obj;
            fromPoint = from;

            // Horizontal path: only X moves, and both rate and acceleration take the sign of the
            // direction.
            if (obj.Y == from.Y)
            {
                stepPerSecond.X = velocity;

                Accelerator.X = obj.X < from.X ? -accelerator : accelerator;

                if (obj.X < from.X)
                    stepPerSecond.X = -stepPerSecond.X;
            }
            else
            {
                // For other paths this is the ratio dx/dy; from (0,0) to (30,40) at velocity 10
                // the ratio is 0.75, giving Y speed sqrt(100/1.5625) = 8 and X speed 6, so the
                // speed along the line stays 10.
                float angle = (obj.X - from.X) / (obj.Y - from.Y);
                stepPerSecond.Y = (float)Math.Sqrt(velocity * velocity / (angle * angle + 1));
                stepPerSecond.X = (float)Math.Sqrt(velocity * velocity - stepPerSecond.Y * stepPerSecond.Y);
                // The components are computed as magnitudes and only here given the direction of
                // the target.
                if (obj.X < from.X)
                    stepPerSecond.X = -stepPerSecond.X;
                if (obj.Y < from.Y)
                    stepPerSecond.Y = -stepPerSecond.Y;

                Accelerator.Y= (float)Math.Sqrt(accelerator * accelerator / (angle * angle + 1));
                Accelerator.X = (float)Math.Sqrt(accelerator * accelerator - Accelerator.Y * Accelerator.Y);

                // A positive accelerator points toward the target on each axis and a negative one
                // points away and slows the motion; positive with obj.X < from.X yields a negative
                // X acceleration.
                if (!((accelerator < 0) == (obj.X < from.X)))
                    Accelerator.X=-Accelerator.X;
                if (!((accelerator < 0) == (obj.Y < from.Y)))
                    Accelerator.Y = -Accelerator.Y;
            }
            // Straight-line distance; with zero acceleration the time is distance over speed, e.g.
            // 50/10 = 5.
            float Line = (float)Math.Sqrt((obj.X - from.X) * (obj.X - from.X) + (obj.Y - from.Y) * (obj.Y - from.Y));
            if (accelerator == 0)
                TotalSecond = Line / velocity;
            else
            {
                //(v0 + a0 T) T + 1/2 a0 T^2 = L;	把T看成未知量！解一元二次方程,求出根；
                //T = [-2 v0 + sqrt(4 v0^2 + 8 a0 d)] / (2a0);
                float i = 4 * velocity * velocity + 8 * accelerator * Line;
                // A negative value means the motion would stop before covering the distance, and
                // an exception without a message is thrown. With v 10, a 2 and L 50, i is 1200,
                // its root about 34.64 and T about 3.66.
                if (i < 0) throw new Exception();
                float t = (float)Math.Sqrt(i);
                TotalSecond = (t - 2 * velocity) / (2 * accelerator);
            }

        }
        /// <summary>
        /// Uses the element's current V2 as the start.
        /// </summary>
        public MoveManagerAcce(JvgElm comp, PointF obj, float velocity, float accelerator, Action callback)
            :this(comp,comp.V2,obj,velocity,accelerator,callback)
        {}

        protected override void OnUpdate(float elapsed)
        {
            if (IsActionReached)
            {
                Comp.X = objPoint.X;
                Comp.Y = objPoint.Y;
                return;
            }
            // Advances by v*dt + a*dt²/2 and only then adds a*dt to v, which matches constant
            // acceleration whatever the frame length.
            Comp.X = Comp.X + stepPerSecond.X * elapsed + Accelerator.X * elapsed * elapsed / 2;
            Comp.Y = Comp.Y + stepPerSecond.Y * elapsed + Accelerator.Y * elapsed * elapsed / 2;
            stepPerSecond.X += Accelerator.X * elapsed;
            stepPerSecond.Y += Accelerator.Y * elapsed;
        }
        public override string ToString()
        {
            return base.ToString() + ",duration=" + Gbl.ToStr2(Duration) + ",objPoint=" + Gbl.ToString2(objPoint);
        }
    }

    /// <summary>
    /// 自由落体
    /// </summary>
    public class MoveManager自由落体 : ActionManagement
    {
        /// <summary>
        /// 终点
        /// </summary>
        public PointF objPoint;

        /// <summary>
        /// 起点
        /// </summary>
        public PointF fromPoint;

        /// <summary>
        /// 每秒 移动的速度：起始速度
        /// </summary>
        PointF stepPerSecond;

        /// <summary>
        /// 加速度
        /// </summary>
        PointF Accelerator;

        /// <summary>
        /// Only Y accelerates; X moves at a constant rate chosen so X reaches obj.X when Y reaches
        /// obj.Y.
        /// </summary>
        public MoveManager自由落体(JvgElm comp, PointF from,PointF obj, float startVelY, float acceleratorY, Action callback)
            : base(comp, float.MaxValue, callback)
        {
            Comp.V2=from;
            fromPoint = from;
            objPoint = obj;
            Accelerator = new PointF(0, acceleratorY);
            stepPerSecond = new PointF(0, startVelY);

            // Signed distance; the time solves L = v*T + a*T²/2.
            float L = obj.Y - from.Y;
            //正解：
            //S=（-b+sqrt（b^2-4ac））/2a=（-b+sqrt（b^2-4ac））/（2a）=【-b+sgrt（b^2-4ac）】/2a
            float i = 4 * startVelY * startVelY + 4 * acceleratorY * 2 * L;
            if (i < 0)
                throw new Exception("非法初速度！");
            if (i != 0)
                i = (float)Math.Sqrt(i);
            // A target at smaller Y takes the negated root; y 100 to 0 with start velocity -200
            // and acceleration 200 gives i 0 and T = 400/400 = 1, ending exactly at 0.
            if(obj.Y<from.Y)
                i=-i;
            TotalSecond = (-2 * startVelY + i) / (2 * acceleratorY);
            // An X distance of 50 with T 1 gives 50 per unit time.
            stepPerSecond.X = (obj.X - from.X) / TotalSecond;
        }

        protected override void OnUpdate(float elapsed)
        {
            if (IsActionReached)
            {
                Comp.V2=objPoint;
                return;
            }
            Comp.X = Comp.X + stepPerSecond.X * elapsed + Accelerator.X * elapsed * elapsed / 2;
            Comp.Y = Comp.Y + stepPerSecond.Y * elapsed + Accelerator.Y * elapsed * elapsed / 2;
            stepPerSecond.X += Accelerator.X * elapsed;
            stepPerSecond.Y += Accelerator.Y * elapsed;
        }
    }

    /// <summary>
    /// 复合移动  - 来回往复
    /// </summary>
    public class LoopMoveManagerHorizental
    {
        JvgElm Comp;
        float Delta;
        float Duration;
        public LoopMoveManagerHorizental(JvgElm comp, float deltaX,float duration,Action callback)
        {
            Comp = comp;
            Delta = deltaX;

            Duration = duration;
            Run();
        }

        /// <summary>
        /// Toggled before each leg; starting at "向右" makes the first leg "向左", to X - Delta.
        /// </summary>
        string Action="向右";
        void Run()
        {
            Action = Action == "向左" ? "向右" : "向左";
            // The target is taken from the current X when each leg begins, and Run passes itself
            // to MoveTo as the callback so the legs chain.
            PointF obj = new PointF(Action == "向左" ? Comp.X - Delta : Comp.X + Delta, Comp.Y);
            Comp.MoveTo(obj, Duration, Run);
        }
    }
    /// <summary>
    /// 复合移动  - 来回往复
    /// </summary>
    public class LoopMoveManagerVertical
    {
        JvgElm Comp;
        public float Delta;
        public float Duration;
        public LoopMoveManagerVertical(JvgElm comp, float deltaY,float duration)
        {
            Comp = comp;
            Delta = deltaY;

            Duration = duration;
            Run();
        }

        /// <summary>
        /// Starting at "向下" makes the first leg "向上", to Y + Delta; the next goes to Y - Delta.
        /// </summary>
        string Action = "向下";
        void Run()
        {
            Action = Action == "向上" ? "向下" : "向上";
            PointF obj = new PointF( Comp.X, Action == "向上" ? Comp.Y + Delta : Comp.Y - Delta);
            Comp.MoveTo(obj, Duration, Run);
        }
    }
    /// <summary>
    /// 旋转
    /// </summary>
    public class RotateManager : ActionManagement, ISetDuration
    {
        /// <summary>
        /// 旋转一次，循环往复！
        /// </summary>
        public bool IsLoop { get; set; }

        float Step;         //Duration时间内 旋转角度
       public float CurrAngle;  //当前角度
        public float ObjAngle;      //最终角度

        float startAngle;

        /// <summary>
        /// 根据 配置信息 解析出
        /// </summary>
        /// <param name="comp"></param>
        /// <param name="e"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static RotateManager Create(JvgElm comp, PkElm e, Action callback)
        {
            // StartAngle is optional and falls back to the element's current rotation; RunAngle
            // and Duration are read from the element's attributes.
            float startAngle = e.HasAttr("StartAngle") ? e.Float("StartAngle"):comp.GetRotate();
            return new RotateManager(comp, startAngle, e.Float("RunAngle"), e.Float("Duration"), callback);
        }

        void ISetDuration.SetDuration(int timePoint)
        {
            Duration = timePoint/10f;
            if (IsLoop)
            {
                while (Duration >= 2 * TotalSecond)
                    Duration -= 2 * TotalSecond;
                float Elapsed = Duration < TotalSecond ? Duration : 2 * TotalSecond - Duration;
                if (Duration < TotalSecond)
                {
                    Step = (ObjAngle - startAngle) / TotalSecond;
                    CurrAngle = startAngle + Step * Elapsed;
                    Comp.Rotate = CurrAngle.ToString();
                }
                else
                {
                    // Example of the return half: start 0, target 90, TotalSecond 2 and time point
                    // 30 give Duration 3, Elapsed 1, Step -45 and angle 45; Step stays negative
                    // for later updates.
                    Step = (startAngle - ObjAngle) / TotalSecond;
                    CurrAngle = startAngle - Step * Elapsed ;
                    Comp.Rotate = CurrAngle.ToString();
                }
                return;
            }
            // A non-looping seek past the end sets ObjAngle but leaves Duration as given; before
            // the end it uses the constructor's Step.
            if (Duration >= TotalSecond)
            {
                CurrAngle = ObjAngle;
                Comp.Rotate = CurrAngle.ToString();
            }
            else
            {
                CurrAngle = startAngle + Step * Duration;
                Comp.Rotate = CurrAngle.ToString();
            }
        }

        /// <summary>
        /// 硬旋转
        /// </summary>
        /// <param name="comp"></param>
        /// <param name="runAngle"></param>
        /// <param name="duration"></param>
        /// <param name="callback"></param>
        public RotateManager(JvgElm comp, float runAngle, float duration, Action callback = null)
            : this(comp, comp.GetRotate(), runAngle, duration,callback)
        {}
        /// <summary>
        /// Start 30, run 90 and duration 3 give ObjAngle 120 and Step 30 per unit time; Rotate
        /// receives the angle as a string.
        /// </summary>
        public RotateManager(JvgElm comp, float startAngle , float runAngle, float duration, Action callback)
            : base(comp, duration, callback)
        {
            CurrAngle = startAngle;
            ObjAngle = CurrAngle + runAngle;
            this.startAngle = startAngle;
            Step = runAngle / duration;
        }
        protected override void OnUpdate(float elapsed)
        {
            if (IsActionReached)
            {
                Comp.Rotate = ObjAngle.ToString();
                CurrAngle = ObjAngle;
                return;
            }

            CurrAngle += Step * elapsed;
            Comp.Rotate = CurrAngle.ToString();
        }
        public override void OnActionReached()
        {
            if (IsActionReached) return;
            // Looping reverses direction and wraps Duration, so the rotation swings between
            // startAngle and ObjAngle instead of ending.
            if (IsLoop)
            {
                Step *= -1;
                while (Duration >= TotalSecond)
                    Duration -= TotalSecond;
            }
            else
                base.OnActionReached();
        }
        public override string ToString()
        {
            return base.ToString() + ",Angle=" + Gbl.ToStr2(CurrAngle);
        }
    }

    //一个闪烁周期
    public class LoopDisplay旋转Manager
    {
        JvgElm Comp;
        float Angle;
        float Duration;
        public LoopDisplay旋转Manager(JvgElm comp, float angle, float duration)
        {
            Comp=comp;
            Angle=angle;

            Duration = duration;

            // The first rotation covers half the angle in half the time, so the later full swings
            // of Angle either way center on the start: with Angle 20 the element goes 0, 10, -10,
            // 10 and so on.
            new RotateManager(comp,comp.GetRotate(), angle / 2, duration / 2, Run);
        }
        string notify="顺时";
        bool Loopped = true;
        void Run()
        {
            if (!Loopped) return;
            // Each callback flips the direction and starts a new RotateManager from the current
            // rotation.
            notify = notify == "顺时" ? "逆时" : "顺时";
             float angle=notify=="逆时"?-Angle:Angle;
             new RotateManager(Comp, angle, Duration,Run);
        }
        public void Stop()
        {
            // With Loopped cleared Run returns without starting another rotation; then only the
            // first RotateManager found in Comp.Managements is told it has reached its end.
            Loopped = false;
            foreach (var v in Comp.Managements)
            {
                if (v is RotateManager)
                {
                    v.OnActionReached();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// 缩放
    /// </summary>
    public class ScaleManager : ActionManagement, ISetDuration
    {
        public bool IsLoop;
        /// <summary>
        /// Scale is uniform: the end is objScale on both axes and Step is the change of Comp.Scale
        /// per unit time, e.g. 1 to 2 over 4 gives 0.25.
        /// </summary>
        public ScaleManager(JvgElm comp, float objScale, float duration, Action callback = null)
            : base(comp, duration, callback)
        {
            beginScale = new PointF(Comp.ScaleX, Comp.ScaleY);
            endScale = new PointF(objScale, objScale);
            Step = (objScale - Comp.Scale) / duration;
        }

        float Step;
        public PointF beginScale;
        public PointF endScale;

        void ISetDuration.SetDuration(int timePoint)
        {
            Duration = timePoint / 10f;
            if (IsLoop)
            {
                while (Duration >= 2 * TotalSecond)
                    Duration -= 2 * TotalSecond;
                float Elapsed = Duration < TotalSecond ? Duration : 2 * TotalSecond - Duration;
                if (Duration < TotalSecond)
                {
                    Step = (endScale.X - beginScale.X) / TotalSecond;
                    Comp.ScaleX = Step * Elapsed + beginScale.X;
                    Comp.ScaleY = Step * Elapsed+ beginScale.Y;
                }
                else
                {
                    // In the return half Step points back at beginScale for later updates, while
                    // the placed scale begin + (end-begin)/TotalSecond*Elapsed equals the outward
                    // value at that Elapsed.
                    Step = (beginScale.X - endScale.X) / TotalSecond;
                    Comp.ScaleX = beginScale.X + (endScale.X - beginScale.X) / TotalSecond * Elapsed;
                    Comp.ScaleY = beginScale.Y + (endScale.Y - beginScale.Y) / TotalSecond * Elapsed;
                }
                return;
            }
            if (Duration >= TotalSecond)
            {
                Duration = TotalSecond;
                Comp.ScaleX = endScale.X;
                Comp.ScaleY = endScale.Y;
            }
            else
            {
                Comp.ScaleX = Step * Duration + beginScale.X;
                Comp.ScaleY = Step * Duration + beginScale.Y;
            }
        }

        protected override void OnUpdate(float elapsed)
        {
            if (IsActionReached)
            {
                Comp.ScaleX = endScale.X;
                Comp.ScaleY = endScale.Y;
                return;
            }
            Comp.Scale += Step * elapsed;
        }
        public override void OnActionReached()
        {
            if (IsActionReached) return;

            // Nothing happens once the page is disposed.
            if (Comp.Page.IsDisposed)
                return;

            if (IsLoop)
            {
                // After reversing, the scale snaps to the bound the new direction starts from, the
                // smaller one when growing and the larger one when shrinking; with begin 1 and end
                // 2 the first reversal makes Step negative and sets Scale 2.
                Step *= -1;
                if (Step > 0)
                {
                    if (endScale.X > beginScale.X)
                        Comp.Scale = beginScale.X;
                    else
                        Comp.Scale = endScale.X;
                }
                else
                {
                    if (endScale.X > beginScale.X)
                        Comp.Scale = endScale.X;
                    else
                        Comp.Scale = beginScale.X;
                }
                while (Duration >= TotalSecond)
                    Duration -= TotalSecond;
            }
            else
                base.OnActionReached();
        }
        public override string ToString()
        {
            string str = ",Scale=" + (Comp.ScaleX == Comp.ScaleY ? Gbl.ToStr2(Comp.Scale) : "(" + Comp.ScaleX + "," + Comp.ScaleY + ")");
            if (Comp.ScaleCenter != null)
                str += "(ScaleCenter=" + Comp.ScaleCenter + ")";

            return base.ToString() + str;
        }
    }

    /// <summary>
    /// Like ScaleManager, but X and Y have their own targets and steps.
    /// </summary>
    public class ScaleManager2 : ActionManagement, ISetDuration
    {
        public bool IsLoop;

        PointF Step;
        public PointF beginScale;
        public PointF endScale;

        void ISetDuration.SetDuration(int timePoint)
        {
            Duration = timePoint / 10f;
            if (IsLoop)
            {
                while (Duration >= 2 * TotalSecond)
                    Duration -= 2 * TotalSecond;
                float Elapsed = Duration < TotalSecond ? Duration : 2 * TotalSecond - Duration;
                if (Duration < TotalSecond)
                {
                    Step = new PointF((endScale.X - beginScale.X) / TotalSecond, (endScale.Y - beginScale.Y) / TotalSecond);
                    Comp.ScaleX = Step.X * Elapsed + beginScale.X;
                    Comp.ScaleY = Step.Y * Elapsed + beginScale.Y;
                }
                else
                {
                    Step = new PointF((beginScale.X - endScale.X) / TotalSecond, (beginScale.Y - endScale.Y) / TotalSecond);
                    Comp.ScaleX = beginScale.X + (endScale.X - beginScale.X) / TotalSecond * Elapsed;
                    Comp.ScaleY = beginScale.Y + (endScale.Y - beginScale.Y) / TotalSecond * Elapsed;
                }
                return;
            }
            if (Duration >= TotalSecond)
            {
                Duration = TotalSecond;
                Comp.ScaleX = endScale.X;
                Comp.ScaleY = endScale.Y;
            }
            else
            {
                Comp.ScaleX = Step.X * Duration + beginScale.X;
                Comp.ScaleY = Step.Y * Duration + beginScale.Y;
            }
        }
        public ScaleManager2(JvgElm comp, PointF objScale, float duration, Action callback)
            : base(comp, duration, callback)
        {
            beginScale = new PointF(Comp.ScaleX, Comp.ScaleY);
            endScale = objScale;
            // From (1,1) to (2,3) over 2 gives Step (0.5, 1).
            Step = new PointF((objScale.X - Comp.ScaleX) / duration, (objScale.Y - Comp.ScaleY) / duration);
        }

        protected override void OnUpdate(float elapsed)
        {
            if (IsActionReached)
            {
                Comp.ScaleX = endScale.X;
                Comp.ScaleY = endScale.Y;
                return;
            }
            Comp.ScaleX += Step.X * elapsed;
            Comp.ScaleY += Step.Y * elapsed;
        }
        public override void OnActionReached()
        {
            if (IsActionReached) return;

            if (Comp.Page.IsDisposed)
                return;

            if (IsLoop)
            {
                Step.X *= -1;
                Step.Y *= -1;
                // The snap after reversal compares only the X components and writes the single
                // Comp.Scale value.
                if (Step.X > 0)
                {
                    if (endScale.X > beginScale.X)
                        Comp.Scale = beginScale.X;
                    else
                        Comp.Scale = endScale.X;
                }
                else
                {
                    if (endScale.X > beginScale.X)
                        Comp.Scale = endScale.X;
                    else
                        Comp.Scale = beginScale.X;
                }
                while (Duration >= TotalSecond)
                    Duration -= TotalSecond;
            }
            else
                base.OnActionReached();
        }
        public override string ToString()
        {
            string str = ",Scale=" + (Comp.ScaleX == Comp.ScaleY ? Gbl.ToStr2(Comp.Scale) : "(" + Comp.ScaleX + "," + Comp.ScaleY + ")");
            if (Comp.ScaleCenter != null)
                str += "(ScaleCenter=" + Comp.ScaleCenter + ")";

            return base.ToString() + str;
        }
    }
    /// <summary>
    /// 睡一会
    /// </summary>
    public class SleepManager : ActionManagement
    {
        /// <summary>
        /// Milliseconds become seconds, so 1500 gives 1.5; OnUpdate changes nothing, so the action
        /// only waits for its time to run out.
        /// </summary>
        public SleepManager(JvgElm comp, int ms, Action callback)
            : base(comp, ms / 1000f, callback)
        {
        }
        protected override void OnUpdate(float elapsed)
        { }
        public override string ToString()
        {
            return base.ToString() + ",Duration=" + Duration;
        }
    }

    public class Scrn : BelsaVo.Wf.Scrn
    {
        #region 获取参数
        //新模式初始化
        public Control Ctrl;
        /// <summary>
        /// Offset of the shown area, set on each resize from the best-fit calculation and reset to
        /// the origin by ResetParams.
        /// </summary>
        public PointF Loc { get; protected set; }
        public int ViewLeft
        {
            get
            {
                // Loc in standard units: Loc.X -60 at scale 1.5 gives -40.
                return Gbl.Round(Loc.X / ScaleX);
            }
        }
        public int ViewRight
        {
            get
            {
                // Only a negative ViewLeft narrows the view: with Width_Std 1280 and ViewLeft -40,
                // ViewRight is 1240 and ViewWidth 1200, while a positive ViewLeft leaves both at
                // Width_Std.
                return Width_Std + Math.Min(0, ViewLeft);
            }
        }
        public int ViewWidth
        {
            get
            {
                return Width_Std + Math.Min(0, ViewLeft) * 2;
            }
        }

        public int Width
        {
            get
            {
                return Width_Std;
            }
        }
        public int Height
        {
            get
            {
                return Height_Std;
            }
        }
        public int Right
        {
            get
            {
                // Unlike ViewRight, this also grows with a positive ViewLeft: 40 gives 1320.
                return Width_Std + ViewLeft;
            }
        }
        public PointF CenterPoint
        {
            get
            {
                // Integer division, so an odd width rounds down.
                return new PointF(Width / 2, Height / 2);
            }
        }
        #endregion
        #region 获取比例
        public bool NoScale
        {
            get
            {
                return ScaleX == 1 && ScaleY == 1;
            }
        }
        public bool IsScale
        {
            get
            {
                return ScaleX != 1 || ScaleY != 1;
            }
        }
        /// <summary>
        /// OnClientSizeChanged copies ScaleX into ScaleY, so after a resize this holds and neither
        /// 窄 nor 胖 does, unless the public fields are set directly.
        /// </summary>
        public bool Is等比模式
        {
            get
            {
                return ScaleX == ScaleY;
            }
        }
        public bool Is窄模式
        {
            get
            {
                return ScaleX < ScaleY;
            }
        }
        public bool Is胖模式
        {
            get
            {
                return ScaleX > ScaleY;
            }
        }

        public float ScaleX = 1, ScaleY = 1;
        #endregion
        /// <summary>
        /// Keeps OnClientSizeChanged from running again while it is still working.
        /// </summary>
        bool IsClientSizeChanging = false;
        public Scrn(Control ctrl)
        {
            Ctrl = ctrl;
            // Recomputes on every resize and once right away, so the scale is set before the first
            // resize.
            Ctrl.SizeChanged += (s, e) => OnClientSizeChanged(((Control)s).Size);
            OnClientSizeChanged(ctrl.Size);
        }
        /// <summary>
        /// Returns the standard size when the reduced working area holds it, otherwise shrinks both
        /// sides by the smaller ratio: with a standard 1280x720 and 960x700 available the ratios
        /// are 0.75 and about 0.97, giving 960x540.
        /// </summary>
        public static Size 根据模式创建ClientSize()
        {
            //获取当前屏幕大小
            Rectangle ScreenRect = GetWorkingArea();
            //减去窗口标题栏和边框
            int minWidth = ScreenRect.Width - 窗体模式ExtraWidth, minHeight = ScreenRect.Height - 窗体模式ExtraHeight;
            //小于标准工作区 特殊模式
            if (minWidth >= Width_Std && minHeight >= Height_Std)
                return new Size(Width_Std, Height_Std);

            float ScaleX = Math.Min(minWidth / (float)Width_Std, minHeight / (float)Height_Std);

            return new Size(Gbl.Round(ScaleX * Width_Std), Gbl.Round(ScaleX * Height_Std));
        }
        public void ResetParams()
        {
            ScaleX = ScaleY = 1;
            Loc = new PointF();
        }
        void OnClientSizeChanged(Size size)
        {
            if (IsClientSizeChanging)
                return;
            // A zero width or height is skipped, keeping the previous scale and Loc.
            if (size.Width == 0 || size.Height == 0)
                return;
            IsClientSizeChanging = true;

            // 获取最合适的显示区域_等比方式 fills ScaleX and returns the offset; ScaleY is copied from it so
            // both axes scale alike.
            Loc = 获取最合适的显示区域_等比方式(out ScaleX, size);

            ScaleY = ScaleX;
            IsClientSizeChanging = false;
        }

        /// <summary>
        /// Absolute X: the element's X is scaled by the product of all ancestors' scales and added
        /// to the parent's absolute X, so a parent at X 100 with scale 2 puts a child at X 10 at
        /// 120.
        /// </summary>
        public static float GetX(JvgElm sp)
        {
            return sp.Parent == null ? sp.X : sp.X * GetTotalScaleX(sp.Parent) + GetX(sp.Parent);
        }
        public static float GetY(JvgElm sp)
        {
            return sp.Parent == null ? sp.Y : sp.Y * GetTotalScaleY(sp.Parent) + GetY(sp.Parent);
        }

        public static PointF GetLocation(JvgElm sp)
        {
            return new PointF(GetX(sp), GetY(sp));
        }

        /// <summary>
        /// Product of ScaleX from this element up to the root.
        /// </summary>
        public static float GetTotalScaleX(JvgElm sp)
        {
            return sp.Parent == null ? sp.ScaleX : sp.ScaleX * GetTotalScaleX(sp.Parent);
        }
        public static float GetTotalScaleY(JvgElm sp)
        {
            return sp.Parent == null ? sp.ScaleY : sp.ScaleY * GetTotalScaleY(sp.Parent);
        }
    }
}
