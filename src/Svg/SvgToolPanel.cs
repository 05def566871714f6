/*
 * Turns a jvg document into a toolbar: every root element not named as a separator becomes a tool
 * button whose clicks are raised as ButtonClicked. The root is sized to its view box and pinned
 * top-left, and on enlarge it is scaled by the enlarger ratio.
 */
using System;
using System.Linq;
using BelsaVo.Wf;
using static BelsaVo.Wf.Ad;

namespace BelsaVo.Svg
{
    public class SvgToolPanel : SvgPanel
    {
        public event Action<ButtonElm> ButtonClicked;

        protected void OnButtonClicked(JvgElm btn)
        {
            if(ButtonClicked != null) ButtonClicked((ButtonElm)btn);
        }

        /// <summary>
        /// Throws an invalid cast if the Id names an element that is not a button.
        /// </summary>
        public ButtonElm this[string name]
        {
            get { return (ButtonElm)Doc.Root.ById(name); }
        }

        public override void DoEnlarge()
        {
            base.DoEnlarge();
            if(AllowEnlarge)
            {
                Doc.Root.Width *= Enlarger.Ratio;
                Doc.Root.Height *= Enlarger.Ratio;
            }
        }

        protected override JvgDoc OnCreateDoc(ResKey rk)
        {
            var ret = base.OnCreateDoc(rk);
            var map = ret.Root;
            map.Width = map.ViewBox.Width;
            map.Height = map.ViewBox.Height;

            map.PreserveAspectRatio = PreserveAspectRatioType.xMinYMin;

            // Elements whose Id starts with 分隔条 stay plain; all other root elements become
            // buttons.
            foreach (var btn in map.Where(e => !e.Id.StartsWith("分隔条")).ToArray())
            {
                btn.SetAttr("Effect", "Tool");
                btn.SetType<ButtonElm>();
                btn.Clicked += OnButtonClicked;
            }
            return ret;
        }

        /// <summary>
        /// Detaches the same handlers, chosen by the same Id filter, that OnCreateDoc attached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if(disposing && Doc != null)
            {
                foreach (var btn in Doc.Root.Where(e => !e.Id.StartsWith("分隔条")))
                    btn.Clicked -= OnButtonClicked;
            }
        }
    }
}
