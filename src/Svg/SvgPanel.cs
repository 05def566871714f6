/*
 * Panels that show a jvg document chosen by a resource key. At run time, setting SvgResKey builds
 * the document through the virtual OnCreateDoc and binds it to the page's animator. In the
 * designer, the key locates a .jvg file on disk whose images OnPaint draws as a preview.
 * SvgScreenPanel wraps a prebuilt document and disposes its page with the panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelsaVo.Wf;
using static BelsaVo.Wf.Ad;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BelsaVo.Svg
{
    public class SvgPanel : NoBackgroundPanel, IEnlarge
    {
        private RootElm DesignTimeRootElm = null;

        public bool AllowEnlarge { get;set; }
        public virtual void DoEnlarge()
        {
            if (AllowEnlarge)
                ControlEx.DoDefaultEnlarge(this, true);
        }

        public JvgDoc Doc { get; protected set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The preview runs only at design time and only after a design-time root was loaded;
            // each image element is read from a PNG named after its href.
            if (!Gbl.RunTime && DesignTimeRootElm != null)
            {
                foreach (var item in DesignTimeRootElm.OfType<ImageElm>())
                {
                    var name = item.Href;
                    if (name == null) continue;
                    var imgPath = @"Z:\EmbedL\" + name + ".png";
                    
                    using (var img = Image.FromFile(imgPath))
                    {
                        e.Graphics.DrawImage(img, item.V2);
                    }
                }
            }
        }

        private string svgResKey;
        public string SvgResKey
        {
            get { return svgResKey; }
            set
            {
                // Setting the same key again does nothing, so the document is not rebuilt.
                if (svgResKey == value) return;
                svgResKey = value;
                if (!Gbl.RunTime)
                {
                    SetResKey_DesignTime();
                }
                else
                {
                    // At run time a null key drops the document, and any other key builds a new
                    // one and binds it to this panel.
                    if (value == null)
                    {
                        Doc = null;
                    }
                    else
                    {
                        Doc = OnCreateDoc((ResKey)SvgResKey);
                        ControlEx.GetPage(this).Animator.Bind(this, Doc);
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses override this to adjust the document before it is bound.
        /// </summary>
        protected virtual JvgDoc OnCreateDoc(ResKey rk)
        {
            return ControlEx.GetPage(this).ReadSvgRk(rk).Doc;
        }

        private void SetResKey_DesignTime()
        {
            string msg = SvgResKey?.ToString();
            if (string.IsNullOrEmpty(msg)) return;

            // Drops the first dotted segment to get the file name, e.g. "A.B.Map" searches for
            // "B.Map.jvg"; a key without a dot keeps the whole string.
            string svgFileName = msg.Substring(msg.IndexOf('.') + 1);
            string path = null;
            var paths = System.IO.Directory.GetFiles(@"Z:\Sys\", svgFileName + ".jvg", System.IO.SearchOption.AllDirectories);
            if (paths == null || paths.Length == 0)
                throw new Exception("未能找到设计时资源：" + SvgResKey);

            if (paths.Length == 1)
            {
                path = paths[0];
            }
            else
            {
                // When several files match, the first path that contains the key with dots turned
                // into backslashes wins, e.g. "A\B\Map".
                var find = msg.Replace('.', '\\');

                foreach (var kp in paths)
                    if (kp.Contains(find))
                    {
                        path = kp;
                        break;
                    }

                if (path == null)
                    throw new Exception("未能找到设计时资源：" + SvgResKey);
            }

            try
            {
                var doc = new JvgDoc(null);

                doc.Load(path);
                DesignTimeRootElm = JvgElm.Creator.NewRoot(doc);

            }
            catch (Exception exc)
            {
                // Load failures are rethrown with the key and the full original error text.
                throw new Exception("未能创建设计时资源：" + SvgResKey + " ## " + exc.ToString());
            }
        }
    }


    /// <summary>
    /// Panel for a whole screen whose page is reached through its document.
    /// </summary>
    public class SvgScreenPanel : SvgPanel, IPage
    {
        public PageMng Page
        {
            get { return Doc.Page; }
            set { Doc.Page = value; }
        }

        public SvgScreenPanel(JvgDoc doc)
        {
            Doc = doc;
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The page is disposed after the panel's own resources, and only on explicit disposal.
            if (disposing) Page.Dispose();
        }
    }
}
