/*
 * Validates and serializes properties that describe sprite pictures and animations. Picture holds
 * entries keyed as SpriteName.PropName and checks each value's format by property, rejecting data
 * that its notes flag as the old format. Animate is a list of Sprite entries, each a dictionary of
 * From, To, Dur, Origin and IsLoop values for one animated property. Its Line getter writes the
 * entries under an Animate header, and its setter rebuilds them through the owning Node. Format
 * problems are reported as YmlException.
 */
using BelsaVo.Dortatix.Wq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace BelsaVo.Dortatix
{
    /// <summary>
    /// 图像序列元素
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class Picture : DicProp<Picture.Sprite>
    {
        /// <summary>
        /// 图片
        /// </summary>
        public class Sprite : KvProp
        {
            /// <summary>
            /// 名称(SpriteName.PropName)
            /// </summary>
            [Obsolete]
            public string Key { get { return SpriteName; } }
            /// <summary>
            /// 完整名字
            /// </summary>
            public string FullName { get { return base.Key; } }
            /// <summary>
            /// 名称
            /// </summary>
            public string SpriteName { get { return FullName.Left(FullName.LastIndexOf('.')); } }
            /// <summary>
            /// 属性
            /// </summary>
            public string PropName { get { return FullName.Substring(FullName.LastIndexOf('.') + 1); } }
            /// <summary>
            /// 验证
            /// </summary>
            public override void CheckValid()
            {
                // Generic KvProp checks run first, then the value is checked by PropName, the text
                // after the last dot; for "hero.Scale" the PropName is "Scale" and the SpriteName
                // is "hero".
                base.CheckValid();

                switch (PropName)
                {
                    case "X":
                    case "Y":
                    // X, Y and Location are rejected outright, with a message pointing to
                    // Translate.
                    case "Location": throw new YmlException("Picture属性不再支持" + PropName + "，请修改为Translate(脱字符)！");
                    case "Translate":
                        {
                            // Needs exactly two comma-separated parts, each a float or "_" as a
                            // placeholder: "10,_" passes, while "10" and "10,20,30" fail.
                            var cs = Val.Split(',');
                            if (cs.Length != 2) throw new YmlException("无法解释的Translate内容：" + Val);
                            float f;
                            if (cs[0] != "_" && !float.TryParse(cs[0], out f)) throw new YmlException("无法解释的Translate内容：" + Val);
                            if (cs[1] != "_" && !float.TryParse(cs[1], out f)) throw new YmlException("无法解释的Translate内容：" + Val);
                        }
                        break;
                    case "Scale":
                        {
                            // Takes one value or two comma-separated values that must parse as
                            // floats: "1.5" and "1,2" pass, and an empty part fails parsing.
                            var cs = Val.Split(',');
                            if (cs.Length > 2) throw new YmlException("无法解释的Scale内容：" + Val);
                            float f;
                            if (!float.TryParse(cs[0], out f)) throw new YmlException("无法解释的Scale内容：" + Val);
                            if (cs.Length > 1 && !float.TryParse(cs[1], out f)) throw new YmlException("无法解释的Scale内容：" + Val);
                        }
                        break;
                    case "TransformOrigin":
                        {
                            // A single part must be an AlignType name; with two parts, each one
                            // that ends in % is passed through LeftMinus(-1), and both must then
                            // parse as floats.
                            var cs = Val.Split(',');
                            if (cs.Length > 2) throw new YmlException("无法解释的TransformOrigin内容：" + Val);
                            var v1 = cs[0];
                            if (cs.Length == 1)
                            {
                                if (!Enum.GetNames(typeof(AlignType)).Contains(v1)) throw new YmlException("无法解释的TransformOrigin内容：" + Val);
                            }
                            else
                            {
                                var v2 = cs[1];
                                if (v1.EndsWith("%")) v1 = v1.LeftMinus(-1);
                                if (v2.EndsWith("%")) v2 = v2.LeftMinus(-1);

                                float f;
                                if (!float.TryParse(v1, out f) || !float.TryParse(v2, out f))
                                    throw new YmlException("无法解释的TransformOrigin内容：" + Val);
                            }
                        }
                        break;
                    case "Rotate":
                        {
                            // The first part is the angle; a second part on its own must be an
                            // AlignType name, and three parts give an angle plus two numeric
                            // coordinates, so "90,10,20" passes.
                            var cs = Val.Split(',');
                            if (cs.Length > 3) throw new YmlException("无法解释的Rotate内容：" + Val);
                            float f;
                            if (!float.TryParse(cs[0], out f)) throw new YmlException("无法解释的Rotate内容：" + Val);
                            if (cs.Length == 2)
                            {
                                if (!Enum.GetNames(typeof(AlignType)).Contains(cs[1])) throw new YmlException("无法解释的Rotate内容：" + Val);
                            }
                            else if (cs.Length == 3)
                            {
                                if (!float.TryParse(cs[1], out f) || !float.TryParse(cs[2], out f)) throw new YmlException("无法解释的Rotate内容：" + Val);
                            }
                        }
                        break;
                    case "Pause":
                    case "Visible":
                        // Only the exact lowercase strings true and false are accepted.
                        if (Val.NotIn("true", "false"))
                            throw new YmlException(PropName + "属性仅支持值true或false！");
                        break;
                    case "Opacity":
                        {
                            float f;
                            // Accepts parsable floats from 0 through 1 inclusive: "0" and "1"
                            // pass, and "-0.1" and "1.5" throw.
                            if (!(float.TryParse(Val, out f) && !(f < 0)) || f > 1)
                                throw new YmlException("Opacity属性仅支持0至1范围的值！");
                        }
                        break;
                    // Status values get no format check.
                    case "Status":
                        break;
                    default:
                        // Any other property name is rejected, so a new Picture property needs its
                        // own case in this switch.
                        throw new YmlException("Picture不支持的属性：" + PropName);
                }
            }
        }
        /// <summary>
        /// 是否为旧格式
        /// </summary>
        public bool IsPic旧格式数据 { get { return Notes?.Contains("#PIC旧版本") ?? false; } }

        public override void CheckValid()
        {
            // The old-format flag is a marker in Notes, and null Notes counts as the current
            // format; flagged data fails until it is converted.
            base.CheckValid();
            if (IsPic旧格式数据) throw new YmlException("PIC旧版本数据需要转换！");
        }

        public override string ToString()
        {
            return "Picture" + this.Join(s => s.FullName, ",").Fmt(":(#)");
        }
    }
    /// <summary>
    /// Animate序列元素
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class Animate : List<Animate.Sprite>, IProp, IMultilineText
    {
        /// <summary>
        /// Animate-Sprite
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{ToString()}")]
        public class Sprite : KvDicProp
        {
            /// <summary>
            /// 属性顺序
            /// </summary>
            protected override string[] OrderKeys { get { return new[] { "From", "To", "Dur", "IsLoop" }; } }
            /// <summary>
            /// 名称(SpriteName.PropName)
            /// </summary>
            [Obsolete]
            public string Key { get { return SpriteName; } }
            /// <summary>
            /// 完整名字
            /// </summary>
            public string FullName { get { return base.Key; } }
            /// <summary>
            /// 名称
            /// </summary>
            public string SpriteName { get { return FullName.Left(FullName.LastIndexOf('.')); } }
            /// <summary>
            /// 属性
            /// </summary>
            public string PropName { get { return FullName.Substring(FullName.LastIndexOf('.') + 1); } }
            /// <summary>
            /// 动画开始值
            /// </summary>
            public string From { get { return Val("From"); } }
            /// <summary>
            /// 动画结束值
            /// </summary>
            public string To { get { return Val("To"); } }
            /// <summary>
            /// 持续时间(0.1秒)
            /// </summary>
            public float Dur { get { return Parser.ToFloat(Val("Dur"), 0f) / 10f; } }
            /// <summary>
            /// 旋转角度 变换中心点
            /// </summary>
            public string Origin { get { return Val("Origin"); } }
            /// <summary>
            /// 是否无限循环
            /// </summary>
            public bool IsLoop { get { return Val("IsLoop") == "true"; } }

            public override void CheckValid()
            {
                // The full name must contain a dot, so that SpriteName and PropName can be split
                // at the last one.
                if (!FullName.Contains('.')) throw new YmlException("Animate-" + FullName + "：不支持的命名方式！");
                // Only Translate, Scale, Rotate and Opacity can be animated, while Picture accepts
                // more properties.
                if (PropName.NotIn("Translate", "Scale", "Rotate", "Opacity"))
                    throw new YmlException("Animate不支持的属性：" + FullName);
                // Child keys are limited to From, To, Dur, Origin and IsLoop, and the first
                // unknown key is reported.
                var err = this.FirstOrDefault(p => p.Key.NotIn("From", "To", "Dur", "Origin", "IsLoop"));
                if (err != null)
                    throw new YmlException("Animate-" + FullName + "不支持的属性：" + err.Key);
                // At least one of From or To must exist; for example, a sprite with only Dur
                // throws.
                if (this.All(p => p.Key.NotIn("From", "To")))
                    throw new YmlException("Animate-" + FullName + "未定义From/To属性！");
            }

            public override string ToString()
            {
                return StrEx.JoinBracket(FullName, this.Join(k => k.Key, ","));
            }
        }
        /// <summary>
        /// Header text after the colon; it is written back by the Line getter and copied in by the
        /// setter.
        /// </summary>
        private string Notes;
        #region IProp 成员
        public Node Node { get; set; }
        public string Key { get; set; }
        public Line Line
        {
            get
            {
                // The header is always "Animate:" plus Notes, whatever Key holds; each sprite adds
                // its own Line as a child.
                var lin = (Line)("Animate" + ":" + Notes);
                lin.Prop = this;

                foreach (var p in this) lin.Add(p.Line);
                return lin;
            }
            set
            {
                Key = value.Key;
                Notes = value.Notes;
                Clear();
                foreach (var lin in value)
                {
                    // Each child line becomes a Sprite created through the owning node, with false
                    // passed to CreateEmptyProp, so Node must be set before Line.
                    var p = Node.CreateEmptyProp<Sprite>(false);
                    p.Line = lin;
                    Add(p);
                }
            }
        }
        #endregion

        public void CheckValid()
        {
            // Sprites are validated in list order, and the first YmlException stops the walk.
            this.ForEach(s => s.CheckValid());
        }

        public override string ToString()
        {
            return "Animate" + this.Join(s => s.FullName, ",").Fmt(":(#)");
        }

        string IMultilineText.MultilineText
        {
            get { return Line.YmlLines.JoinCR(); }
        }
    }
}
