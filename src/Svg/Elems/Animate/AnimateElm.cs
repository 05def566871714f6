/*
 * Animates one numeric attribute of the parent element over a duration given in seconds.
 * OnKeyDataChanged parses the duration, writes the start value onto the parent and derives a
 * per-second rate. Each Update then adds rate times elapsed to the parent's current value until
 * the duration is used up. At that point the exact end value is written, and OnEnd either swaps
 * from and to for a loop or removes the element and releases any task returned by GetTask. Create
 * picks the concrete subclass from the attributeName attribute.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaVo.Wf.Svg
{
    /// <summary>
    /// 枝节动画元素。
    /// 当动画开始时，记录至目标元素的Attributes数组中；
    /// 当动画完成后，释放该数组并删除自身。
    /// 拟可通过如下例方法实现隐藏功能：
    /// 安置一个从1变到0的opacity效果
    /// 通过函数动画动画完成事件，将目标元素的opacity属性设为0，删除自身元素，并关闭目标元素的隐藏方法。
    /// </summary>
    public abstract class AnimateElm : MetaElm
    {
        /// <summary>
        /// Only attributeName "opacity" is recognised; any other value, including a missing one,
        /// throws.
        /// </summary>
        public static AnimateElm Create(SubBuilder bb)
        {
            var attrName = bb.XmlElement.GetAttribute("attributeName");
            switch (attrName)
            {
                case "opacity": return new OpacityElm(bb);
                default: throw Gbl.Exception(null);
            }
        }

        /// <summary>
        /// 动画变化的属性名
        /// </summary>
        protected string AttributeName => this.Attr("attributeName");
        /// <summary>
        /// 动画变化的属性的起始值
        /// </summary>
        protected string From => this.Attr("from");
        /// <summary>
        /// 动画变化的属性的终止值
        /// </summary>
        protected string To => this.Attr("to");
        /// <summary>
        /// 动画的时长
        /// </summary>
        protected string Dur => this.Attr("dur");
        /// <summary>
        /// 循环动画，自动交换From和To
        /// </summary>
        protected bool IsLoop => this.Bool("IsLoop");

        /// <summary>
        /// 动画的执行的总时间
        /// </summary>
        protected float EndTime;
        /// <summary>
        /// 动画的当前时间
        /// </summary>
        protected float CurrTime;
        /// <summary>
        /// 动画的加速度
        /// </summary>
        protected float akt;

        /// <summary>
        /// Set while a caller awaits GetTask, and signalled by OnEnd when a non-looping run
        /// finishes.
        /// </summary>
        private AutoResetEvent Are;

        /// <summary>
        /// Only one waiter is allowed: a second call before the animation ends throws because the
        /// event is still held. The wait blocks a thread-pool thread until OnEnd signals.
        /// </summary>
        public async Task GetTask()
        {
            if (Are != null) throw Gbl.Exception(null);
            Are = new AutoResetEvent(false);
            await Task.Run(Are.WaitOne);
        }

        public AnimateElm(Builder bb)
            : base(bb)
        {
        }

        protected override void OnKeyDataChanged()
        {
            var dur = this.Dur; // 循环的时间，如3s
            if (!dur.EndsWith("s")) throw Gbl.Exception(null);
            // The duration must end in "s"; the number before it becomes EndTime in seconds, so
            // "3s" gives 3.
            this.EndTime = float.Parse(dur.LeftMinus(-1));

            this.CurrTime = 0;
            this.Parent.SetAttr(this.AttributeName, this.From);
            var from = float.Parse(this.From);
            var to = float.Parse(this.To);
            // akt is units per second: from 1 to 0 over "2s" gives -0.5, so an Update of 0.1 s
            // lowers the value by 0.05.
            this.akt = (to - from) / this.EndTime;
        }

        /// <remarks>为提高速度，每个元素都自己读出val，而不是直接在元素的Keys上操作。</remarks>
        public override void Update(float elapsed)
        {
            this.CurrTime += elapsed;
            if (this.CurrTime < this.EndTime)
            {
                // The value is read back from the parent on every tick rather than computed from
                // CurrTime, so the step is added to whatever the parent holds now.
                var val = float.Parse(this.Parent.Attr(this.AttributeName));
                val += this.akt * elapsed;
                this.Parent.SetFloat(this.AttributeName, val);
            }
            else
            {
                // Once CurrTime reaches EndTime the target is set to To exactly, so accumulated
                // float steps do not leave it short of or past the end.
                this.Parent.SetAttr(this.AttributeName, this.To);
                this.OnEnd();
            }
        }

        public virtual void OnEnd()
        {
            // A looping animation reverses direction by exchanging its from and to attributes
            // instead of ending.
            if (this.IsLoop)
            {
                var to = this.To;
                this.SetAttr("to", this.From);
                this.SetAttr("from", to);
            }
            else
            {
                // A finished non-looping animation detaches itself, then wakes the GetTask waiter
                // once and clears the event so it is not signalled again.
                this.Remove();
                if (Are != null)
                {
                    Are.Set();
                    Are = null;
                }
            }
        }

        public class OpacityElm : AnimateElm
        {
            public OpacityElm(Builder bb)
                : base(bb)
            {
            }

            /// <remarks>为提高速度，每个元素都自己读出val，而不是直接在元素的Keys上操作。</remarks>
            public override void Update(float elapsed)
            {
                this.CurrTime += elapsed;
                if (this.CurrTime < this.EndTime)
                {
                    var val = float.Parse(this.Parent.Attr(this.AttributeName));
                    val += this.akt * elapsed;
                    this.Parent.SetFloat(this.AttributeName, val);
                }
                else
                {
                    this.Parent.SetAttr(this.AttributeName, this.To);
                    this.OnEnd();
                }
            }
        }
    }
}
