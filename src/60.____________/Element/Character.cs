/*
 * Declares ready-made scene elements that fill themselves from stored SVG resources when they are
 * constructed. The two character classes import every child of a named resource tree, copy
 * ViewSize into Size, and start in the Idle status. Each character then registers itself in
 * Page.Snd.Charactors under a fixed key if that slot is empty. The four navigation buttons copy
 * their position and size, plus the Size, Href and Effect attributes of a template button found by
 * id in a shared button library. LogoWithoutBackground draws a logo that depends on hover state
 * and the signed-in user, and opens a web address when clicked.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using BelsaVo.Wf;

namespace BelsaVo.Svg
{
    public class Rat : CharacterElm
    {
        public Rat()
        {
            // An element that already has children was filled before, so the import is skipped and
            // nothing is registered a second time.
            if (Count != 0)
                return;
            JvgElm root = Page.ReadSvgRk("Character.Rat");
            foreach (JvgElm elm in root)
                Import(elm);
            SetAttr("Size", Attr("ViewSize"));
            this.Status = "Idle";

            // Only the first instance claims the key; later instances leave the registered one in
            // place.
            if (Page.Snd.Charactors["智慧鼠"] == null)
                Page.Snd.Charactors["智慧鼠"] = this;
        }
    }

    public class Danzhu : CharacterElm
    {
        public Danzhu()
        {
            if (Count != 0)
                return;
            JvgElm root = Page.ReadSvgRk("Character.Danzhu");
            foreach (JvgElm elm in root)
                Import(elm);
            SetAttr("Size", Attr("ViewSize"));
            Status = "Idle";

            if (Page.Snd.Charactors["丹朱"] == null)
                Page.Snd.Charactors["丹朱"] = this;
        }
    }
    public class QuitButton : ButtonElm
    {
        public QuitButton()
        {
            // Href is written last in this constructor, so its presence marks a button that is
            // already set up and keeps the template values from being copied twice.
            if (HasAttr("Href"))
                return;
            JvgElm 按钮库 = Page.ReadSvgRk("Misc.公共按钮");
            JvgElm 退出按钮 = 按钮库.ById("退出按钮");
            // Position comes from the element's current translation and width and height from its
            // own ViewSize, while Size, Href and Effect are taken from the template button.
            SetAttr("x", TransformHelper.TranslateX(this).ToString());
            SetAttr("y", TransformHelper.TranslateY(this).ToString());
            SizeF size = Parser.ToSizeF(Attr("ViewSize"));
            SetAttr("width", size.Width.ToString());
            SetAttr("height", size.Height.ToString());
            SetAttr("Size", 退出按钮.Attr("Size"));
            SetAttr("Href", 退出按钮.Attr("Href"));
            SetAttr("Effect", 退出按钮.Attr("Effect"));
        }
    }

    public class SkipButton : ButtonElm
    {
        public SkipButton()
        {
            if (HasAttr("Href"))
                return;
            JvgElm 按钮库 = Page.ReadSvgRk("Misc.公共按钮");
            // Same setup as QuitButton, with the template looked up by its own id.
            JvgElm 跳过按钮 = 按钮库.ById("跳过按钮");
            SetAttr("x", TransformHelper.TranslateX(this).ToString());
            SetAttr("y", TransformHelper.TranslateY(this).ToString());
            SizeF size = Parser.ToSizeF(Attr("ViewSize"));
            SetAttr("width", size.Width.ToString());
            SetAttr("height", size.Height.ToString());
            SetAttr("Size", 跳过按钮.Attr("Size"));
            SetAttr("Href", 跳过按钮.Attr("Href"));
            SetAttr("Effect", 跳过按钮.Attr("Effect"));
        }
    }

    public class NextButton : ButtonElm
    {
        public NextButton()
        {
            if (HasAttr("Href"))
                return;
            JvgElm 按钮库 = Page.ReadSvgRk("Misc.公共按钮");
            JvgElm 下一篇按钮 = 按钮库.ById("下一篇");
            SetAttr("x", TransformHelper.TranslateX(this).ToString());
            SetAttr("y", TransformHelper.TranslateY(this).ToString());
            SizeF size = Parser.ToSizeF(Attr("ViewSize"));
            SetAttr("width", size.Width.ToString());
            SetAttr("height", size.Height.ToString());
            SetAttr("Size", 下一篇按钮.Attr("Size"));
            SetAttr("Href", 下一篇按钮.Attr("Href"));
            SetAttr("Effect", 下一篇按钮.Attr("Effect"));
        }
    }

    public class PrevButton : ButtonElm
    {
        public PrevButton()
        {
            if (HasAttr("Href"))
                return;
            JvgElm 按钮库 = Page.ReadSvgRk("Misc.公共按钮");
            JvgElm 上一篇按钮 = 按钮库.ById("上一篇");
            SetAttr("x", TransformHelper.TranslateX(this).ToString());
            SetAttr("y", TransformHelper.TranslateY(this).ToString());
            SizeF size = Parser.ToSizeF(Attr("ViewSize"));
            SetAttr("width", size.Width.ToString());
            SetAttr("height", size.Height.ToString());
            SetAttr("Size", 上一篇按钮.Attr("Size"));
            SetAttr("Href", 上一篇按钮.Attr("Href"));
            SetAttr("Effect", 上一篇按钮.Attr("Effect"));
        }
    }

    public class LogoWithoutBackground : ButtonElm
    {
        /// <summary>
        /// The translated origin plus ViewSize times the element's scale, e.g. ViewSize 100x40 at
        /// scale 0.5 gives a 50x20 rectangle.
        /// </summary>
        public override RectangleF ParentBounds
        {
            get
            {
                float x = TransformHelper.TranslateX(this);
                float y = TransformHelper.TranslateY(this);
                float scaleX = TransformHelper.ScaleX(this);
                float scaleY = TransformHelper.ScaleY(this);
                SizeF size = Parser.ToSizeF(Attr("ViewSize"));
                return new RectangleF(x, y, size.Width * scaleX, size.Height * scaleY);
            }
        }

        public override void Draw()
        {
            // The translate and scale go onto the shared Graphics and are undone by Restore at the
            // end, so elements drawn later are not affected.
            GraphicsState state = Gr.Save();
            Gr.TranslateTransform(TransformHelper.TranslateX(this), TransformHelper.TranslateY(this));
            Gr.ScaleTransform(TransformHelper.ScaleX(this), TransformHelper.ScaleY(this));
            if (MouseOn)
            {
                Bmp = Page.Res.ReadBmp("Global.进入网站");
            }
            else
            {
                Bmp = Page.Res.ReadBmp("Global.丹朱棋艺教室");
                // With a signed-in user the default logo is replaced: a teacher gets the school's
                // r图标T icon, anyone else the r图标 icon of User.Info.所属棋院.
                if (User.Info != null)
                    Bmp = (Bitmap)Page.Res.Read8<ResBmpItem>(User.Info.Is老师 ? User.School.r图标T : User.Info.所属棋院.r图标);
            }
            // Source and destination are the same pixel rectangle, so the bitmap keeps its natural
            // size inside the scaled space.
            Rectangle rectSource = new Rectangle(0, 0, Bmp.Width, Bmp.Height);
            Gr.DrawImage(Bmp, rectSource, rectSource, GraphicsUnit.Pixel);
            if (state != null) Gr.Restore(state);
        }

        public override void OnClick()
        {
            base.OnClick();
            // The address comes from the school's Misc 网站 attribute, falling back to
            // DzData.Url棋战队.
            string url = User.School.Misc.Attr("网站") ?? DzData.Url棋战队;
            if (url == null)
                url =User.Info.Is学生 ? DzData.Url棋战队 : DzData.Url棋友会;
            // Only the two DzData addresses get a trailing slash added; any other address is
            // passed on unchanged.
            if ((url == DzData.Url棋战队 || url == DzData.Url棋友会) && !url.EndsWith("/"))
                url = url + "/";
            Gbl.ConnectUrl(url);
        }
    }
}
