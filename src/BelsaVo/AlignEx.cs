/*
 * Provides alignment helpers for drawing: extension methods turn an AlignType into an anchor-point
 * string, either in pixels from a width and height or as percentages, and turn AlignType or
 * TextAlignType into a System.Drawing StringFormat built through GetStringFormat. The same file
 * holds an empty attribute, an ILog implementation whose methods discard every message, a
 * countdown callback (CB) that fires once after a set number of calls, and a generic struct that
 * wraps an enum value, compares it with bare values and reports changes through an event.
 */
using System;
using System.Linq;
using System.Drawing;

namespace BelsaVo
{
    /// <summary>
    /// Declares no members, so the attribute carries no data of its own.
    /// </summary>
    public class BelsaVoConfigAttribute : Attribute
    {

    }    /// <summary>
         /// 下面部分与对齐方式有关
         /// </summary>
    public static class AlignTypeEx
    {
        /// <summary>
        /// 在控件的形状中，获取对应的点
        /// </summary>
        public static string PointStr(this AlignType type, int width, int height)
        {
            // Returns the anchor as "x,y" in pixels. Half-way coordinates use 0.5F times the size,
            // so odd sizes give fractions: with width 80 and height 31, 中间 gives "40,15.5" and 右边
            // gives "80,15.5". A value outside the nine listed members throws the result of
            // Gbl.Exception(null).
            switch (type)
            {
                case AlignType.左上:
                    return "0,0";
                case AlignType.左边:
                    return string.Format("0,{0}", 0.5F * height);
                case AlignType.左下:
                    return $"0,{height}";
                case AlignType.上边:
                    return string.Format("{0},0", 0.5F * width);
                case AlignType.中间:
                    return string.Format("{0},{1}", 0.5F * width, 0.5F * height);
                case AlignType.下边:
                    return string.Format("{0},{1}", 0.5F * width, height);
                case AlignType.右上:
                    return string.Format("{0},0", width);
                case AlignType.右边:
                    return string.Format("{0},{1}", width, 0.5F * height);
                case AlignType.右下:
                    return string.Format("{0}, {1}", width, height);
                default:
                    throw Gbl.Exception(null);
            }
        }

        /// <summary>
        /// Percentage form of the same anchors, e.g. 下边 gives "50%,100%". 左上 returns null rather
        /// than a string, so callers get null for that anchor. Unknown values throw, as in
        /// PointStr.
        /// </summary>
        public static string PointStr百分比(this AlignType type)
        {
            switch (type)
            {
                case AlignType.左上:
                    return null;
                case AlignType.左边:
                    return "0%,50%";
                case AlignType.左下:
                    return $"0%,100%";
                case AlignType.上边:
                    return "50%,0%";
                case AlignType.中间:
                    return $"50%,50%";
                case AlignType.下边:
                    return $"50%,100%";
                case AlignType.右上:
                    return "100%,0%";
                case AlignType.右边:
                    return $"100%,50%";
                case AlignType.右下:
                    return $"100%,100%";
                default:
                    throw Gbl.Exception(null);
            }
        }

        /// <summary>
        /// Maps each anchor to a pair of (horizontal Alignment, vertical LineAlignment), e.g. 下边 is
        /// Center horizontally and Far vertically. Unlike the point methods, an unknown value does
        /// not throw but falls back to Center on both axes. Every result has NoWrap set.
        /// </summary>
        public static StringFormat StringFormat(this AlignType type)
        {
            switch (type)
            {
                case AlignType.左上:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Near, global::System.Drawing.StringAlignment.Near);
                case AlignType.左边:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Near, global::System.Drawing.StringAlignment.Center);
                case AlignType.左下:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Near, global::System.Drawing.StringAlignment.Far);
                case AlignType.上边:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Center, global::System.Drawing.StringAlignment.Near);
                case AlignType.中间:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Center, global::System.Drawing.StringAlignment.Center);
                case AlignType.下边:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Center, global::System.Drawing.StringAlignment.Far);
                case AlignType.右上:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Far, global::System.Drawing.StringAlignment.Near);
                case AlignType.右边:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Far, global::System.Drawing.StringAlignment.Center);
                case AlignType.右下:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Far, global::System.Drawing.StringAlignment.Far);
                default:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Center, global::System.Drawing.StringAlignment.Center);
            }
        }

        /// <summary>
        /// The 自动缩小 and 自动截断 members get the same format as their base member, so this method sets
        /// only alignment and wrapping, not shrinking or truncation. Only the 自动换行 members leave
        /// wrapping allowed.
        /// </summary>
        public static StringFormat StringFormat(this TextAlignType type)
        {
            switch (type)
            {
                case TextAlignType.左上:
                case TextAlignType.左上自动缩小:
                    // A new StringFormat already aligns Near on both axes, so the 左上 cases only
                    // add NoWrap, and 左上自动换行 keeps the plain default with wrapping allowed.
                    return new StringFormat { FormatFlags = global::System.Drawing.StringFormatFlags.NoWrap };
                case TextAlignType.左上自动换行:
                    return new StringFormat { };
                case TextAlignType.左边:
                case TextAlignType.左边自动缩小:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Near, global::System.Drawing.StringAlignment.Center);
                case TextAlignType.左边自动换行:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Near, global::System.Drawing.StringAlignment.Center, is允许换行: true);
                case TextAlignType.左下:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Near, global::System.Drawing.StringAlignment.Far);
                case TextAlignType.上边:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Center, global::System.Drawing.StringAlignment.Near);
                case TextAlignType.中间:
                case TextAlignType.中间自动截断:
                case TextAlignType.中间自动缩小:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Center, global::System.Drawing.StringAlignment.Center);
                case TextAlignType.中间自动换行:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Center, global::System.Drawing.StringAlignment.Center, is允许换行: true);
                case TextAlignType.下边:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Center, global::System.Drawing.StringAlignment.Far);
                case TextAlignType.右上:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Far, global::System.Drawing.StringAlignment.Near);
                case TextAlignType.右边:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Far, global::System.Drawing.StringAlignment.Center);
                case TextAlignType.右下:
                    return GetStringFormat(global::System.Drawing.StringAlignment.Far, global::System.Drawing.StringAlignment.Far);
                default:
                    // Unlisted values fall back to Near on both axes with NoWrap, not to Center as
                    // in the AlignType overload.
                    return new StringFormat { FormatFlags = global::System.Drawing.StringFormatFlags.NoWrap };
            }
        }

        /// <summary>
        /// Builds a fresh StringFormat on each call: hor sets Alignment, line sets LineAlignment,
        /// and NoWrap is added unless is允许换行 is true. The returned object is disposable and belongs
        /// to the caller.
        /// </summary>
        public static StringFormat GetStringFormat(StringAlignment hor, StringAlignment line, bool is允许换行 = false)
        {
            var result = new StringFormat();
            result.Alignment = hor;
            result.LineAlignment = line;
            if (!is允许换行)
                result.FormatFlags = StringFormatFlags.NoWrap;
            return result;
        }
    }

    /// <summary>
    /// All three ILog methods have empty bodies, so every Debug, Prompt and Error message is
    /// dropped and nothing is written anywhere.
    /// </summary>
    public class ConsoleMessageUi : ILog
    {
        void ILog.Debug(string msg)
        {
        }

        void ILog.Prompt(string msg)
        {
        }

        void ILog.Error(string msg)
        {
        }
    }

    /// <summary>
    /// 回调计数
    /// </summary>
    public class CB
    {
        /// <summary>
        /// Number of calls still needed before the callback fires; it is decremented atomically.
        /// </summary>
        int Times;
        /// <summary>
        /// Swapped to null when taken, so the callback can run at most once.
        /// </summary>
        Action Callback;
        /// <summary>
        /// Each invocation of the converted Action counts one call on this same instance, so the
        /// delegate can be passed wherever a plain callback is expected.
        /// </summary>
        public static implicit operator Action(CB cb) => new Action(() => cb.计数并尝试回调());

        public CB(int times = 1, Action cb = null)
        {
            this.Times = times;
            this.Callback = cb;
        }

        /// <summary>
        /// Returns false while calls remain. The call that brings the count to exactly 0 takes the
        /// callback out with Interlocked.Exchange, so only that caller invokes it, and then returns
        /// true. Example: new CB(3, cb) returns false, then false, then runs cb and returns true; a
        /// fourth call sees -1 and throws. A count of 0 or less at construction throws on the first
        /// call.
        /// </summary>
        public bool 计数并尝试回调()
        {
            if (System.Threading.Interlocked.Decrement(ref Times) > 0)
                return false;
            else
            {
                if (Times != 0)
                    throw Gbl.Exception(null);
                var local = System.Threading.Interlocked.Exchange<Action>(ref Callback, null);
                local?.Invoke();
                return true;
            }
        }
    }

    /// <summary>
    /// Wraps an enum value so it can be compared with bare ENUM values through ==, converted to and
    /// from ENUM implicitly, stepped to the next value, and queried by the text of its name.
    /// </summary>
    public struct StateMechine<ENUM>
    {
        public static bool operator ==(StateMechine<ENUM> sm, ENUM txt)
        {
            // object.Equals compares the boxed values, so two equal enum values match even though
            // they are separate boxes.
            return object.Equals(sm.Value, txt);
        }

        public static bool operator !=(StateMechine<ENUM> sm, ENUM txt)
        {
            return !object.Equals(sm.Value, txt);
        }

        public override bool Equals(object obj)
        {
            // Only a bare ENUM can count as equal; another StateMechine passed as object returns
            // false.
            return (obj is ENUM && this == (ENUM)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static implicit operator ENUM(StateMechine<ENUM> sm)
        {
            return sm.Value;
        }

        public static implicit operator StateMechine<ENUM>(ENUM e)
        {
            // Sets the backing field directly and bypasses the Value setter, so converting an ENUM
            // creates a new struct with no Changed handlers and raises no event.
            return new StateMechine<ENUM>() { val = e };
        }

        ENUM val;
        ENUM Value
        {
            get
            {
                return val;
            }
            set
            {
                // Uses the == operator above, so assigning the current value again does nothing:
                // no log line and no event.
                if (value != this)
                {
                    var old = val;
                    val = value;
                    System.Console.WriteLine("状态将从 " + old + " 改为 " + val);
                    // Handlers receive (new value, old value) in that order, after the field has
                    // already been updated.
                    Changed?.Invoke(val, old);
                }
            }
        }

        public event Action<ENUM, ENUM> Changed;

        public bool IsWait
        {
            get
            {
                // True when the value's name starts with 正在; the null check only matters if ENUM
                // is a reference type.
                return Value != null && Value.ToString().StartsWith("正在");
            }
        }

        /// <summary>
        /// 检查是否是以某个前置状态打头
        /// </summary>
        /// <param name="baseVal"></param>
        /// <returns></returns>
        public bool IsBelong(ENUM baseVal)
        {
            // Prefix test on names: any value whose name starts with baseVal's name belongs to it,
            // and so does baseVal itself.
            return Value.ToString().StartsWith(baseVal.ToString());
        }

        public bool Is(ENUM val)
        {
            return this == val;
        }

        public ENUM SetNext()
        {
            // Steps by numeric value: the value is converted to int and incremented, and
            // Enum.ToObject turns the number back into ENUM even when no member has that number.
            // The Enum.ToObject call throws if ENUM is not an enum type.
            var next = Convert.ToInt32(Value) + 1;
            var nextEnm = (ENUM)(Enum.ToObject(typeof(ENUM), next));
            // Assigned through the setter, so the change is logged and Changed fires.
            Value = nextEnm;
            return nextEnm;
        }

        public bool Contained(string txt)
        {
            // Substring test on the current value's name.
            return Value.ToString().Contains(txt);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

}
