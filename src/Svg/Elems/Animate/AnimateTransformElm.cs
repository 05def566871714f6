/*
 * Animates the parent's transform rather than a plain attribute. Translate moves Parent.V2, scale
 * changes Parent.Scale, and rotate rewrites the parent's rotation through
 * JvgElm.TransformHelper.Rotate. Each variant reparses the "s"-suffixed duration in
 * OnKeyDataChanged, puts the parent at the start value and computes a per-second step. Update adds
 * step times elapsed until CurrTime reaches EndTime, then sets the exact To value and hands over
 * to the shared OnEnd for looping or removal.
 */
using System;
using System.Drawing;
using System.Linq;

namespace BelsaVo.Wf.Svg
{
    public abstract class AnimateTransformElm : AnimateElm
    {
        /// <summary>
        /// The lowercase type attribute chooses the variant; any value other than translate, scale
        /// or rotate throws.
        /// </summary>
        public static AnimateTransformElm Create(SubBuilder bb)
        {
            var type = bb.XmlElement.GetAttribute("type");
            switch (type)
            {
                case "translate": return new TranslateElm(bb);
                case "scale": return new ScaleElm(bb);
                case "rotate": return new RotateElm(bb);
                default: throw Gbl.Exception(null);
            }
        }
        protected string type => this.Attr("type");
        protected AnimateTransformElm(Builder bb)
            : base(bb)
        {
        }

        public class TranslateElm : AnimateTransformElm
        {
            public TranslateElm(Builder bb)
                : base(bb)
            {
            }

            /// <summary>
            /// 每秒每个维度各走多少单位
            /// </summary>
            private SizeF StepPerSecond;

            protected override void OnKeyDataChanged()
            {
                var dur = this.Dur; // 循环的时间，如3s
                if (!dur.EndsWith("s")) throw Gbl.Exception(null);
                this.EndTime = float.Parse(dur.LeftMinus(-1));

                this.CurrTime = 0;

                var from = Parser.ToPointF(this.From);
                var to = Parser.ToPointF(this.To);
                // Each axis gets its own rate: from "0,0" to "30,60" over "3s" gives a step of
                // (10, 20) units per second.
                this.StepPerSecond = new SizeF((to.X - from.X) / this.EndTime, (to.Y - from.Y) / this.EndTime);

                // Parent.V2 is reset to the start point, so the run begins from From whatever
                // position the parent had.
                this.Parent.V2 = from;
            }

            public override void Update(float elapsed)
            {
                this.CurrTime += elapsed;
                if (this.CurrTime < this.EndTime)
                {
                    // V2 is copied, adjusted and assigned back, since changing the copy alone
                    // would not move the parent.
                    var v2 = Parent.V2;
                    v2.X += this.StepPerSecond.Width * elapsed;
                    v2.Y += this.StepPerSecond.Height * elapsed;
                    Parent.V2 = v2;
                }
                else
                {
                    // The final position is parsed from To again, so float drift from the steps is
                    // discarded.
                    this.Parent.V2 = Parser.ToPointF(this.To);
                    this.OnEnd();
                }
            }
        }

        public class ScaleElm : AnimateTransformElm
        {
            public ScaleElm(Builder bb)
                : base(bb)
            {
            }

            protected override void OnKeyDataChanged()
            {
                var dur = this.Dur; // 循环的时间，如3s
                if (!dur.EndsWith("s")) throw Gbl.Exception(null);
                this.EndTime = float.Parse(dur.LeftMinus(-1));

                this.CurrTime = 0;
                var from = float.Parse(this.From);
                var to = float.Parse(this.To);
                // Scale changes linearly: from 1 to 2 over "4s" gives 0.25 per second.
                this.akt = (to - from) / this.EndTime;

                this.Parent.Scale = from;
            }

            /// <remarks>为提高速度，每个元素都自己读出val，而不是直接在元素的Keys上操作。</remarks>
            public override void Update(float elapsed)
            {
                this.CurrTime += elapsed;
                if (this.CurrTime < this.EndTime)
                {
                    // The step is added to the parent's current Scale, so other changes to Scale
                    // during the run carry through.
                    Parent.Scale += this.akt * elapsed;
                }
                else
                {
                    this.Parent.Scale = float.Parse(this.To);
                    this.OnEnd();
                }
            }
        }

        public class RotateElm : AnimateTransformElm
        {
            public RotateElm(Builder bb)
                : base(bb)
            {
            }

            /// <summary>
            /// 每秒每个维度各转多少度
            /// </summary>
            private float[] StepPerSecond;

            protected override void OnKeyDataChanged()
            {
                var dur = this.Dur; // 循环的时间，如3s
                if (!dur.EndsWith("s")) throw Gbl.Exception(null);
                this.EndTime = float.Parse(dur.LeftMinus(-1));
                this.CurrTime = 0;

                // Rotation From and To must each hold exactly three comma-separated numbers; any
                // other count throws with the offending text.
                var from = this.From.Split(',').Select(float.Parse).ToArray();
                if (from.Length != 3) throw Gbl.Exception("不支持的From参数：" + From);
                var to = this.To.Split(',').Select(float.Parse).ToArray();
                if (to.Length != 3) throw Gbl.Exception("不支持的To参数：" + To);

                this.StepPerSecond = 0.Range(2).Select(i => (to[i] - from[i]) / this.EndTime).ToArray();

                // The start rotation is applied by joining the parsed numbers back into a
                // comma-separated string.
                JvgElm.TransformHelper.Rotate(Parent, from.Join(f => f.ToString(), ","));
            }

            public override void Update(float elapsed)
            {
                this.CurrTime += elapsed;
                if (this.CurrTime < this.EndTime)
                {
                    // The parent's current rotation is parsed back from its Rotate string on each
                    // tick, advanced per component and written back through
                    // TransformHelper.Rotate.
                    var arr = Parent.Rotate.Split(',').Select(float.Parse).ToArray();
                    for (int i = 0; i < 3; i++)
                        arr[i] += this.StepPerSecond[i] * elapsed;

                    JvgElm.TransformHelper.Rotate(Parent, arr.Join(f => f.ToString(), ","));
                }
                else
                {
                    // At the end the To string is applied unchanged.
                    JvgElm.TransformHelper.Rotate(Parent, this.To);
                    this.OnEnd();
                }
            }
        }
    }
}
