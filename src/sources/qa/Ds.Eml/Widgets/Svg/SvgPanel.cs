/*
 * Loads an SVG tree for a resource key once the control exists and binds its document to the page
 * animator; subclasses change how the tree is built through OnCreateRoot.
 */
using System;

namespace BelsaVo.Wf.Svg
{
    public class SvgPanel : NoBackgroundPanel, ILayout
    {
        public SvgElm Root { get; protected set; }
        public string SvgResKey { get; private set; }

        public void SetResKey(string value)
        {
            if (SvgResKey == value) return;
            SvgResKey = value;

            if (value == null)
            {
                Root = null;
                return;
            }

            BindRes();
        }

        async void BindRes()
        {
            // SvgResKey is read after this wait, so keys set in quick succession each load the
            // latest key.
            await this.UntilCreated();
            Root = OnCreateRoot(SvgResKey);
            this.GetPage().Animator.BindDoc(this, Root.Doc);
        }

        protected virtual SvgElm OnCreateRoot(ResKey rk)
        {
            return this.GetPage().ReadSvgRk(rk);
        }

        public bool AllowEnlarge { get; set; } = true;

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            this.Invalidate();
        }
    }
    
}
