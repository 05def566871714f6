/*
 * A panel that paints itself with double buffering and docks to fill its parent. Its background
 * paint only calls the base.
 */
using System.Windows.Forms;
namespace BelsaVo.Wf
{
    /// <summary>
    /// 非背景面板
    /// </summary>
    public class NoBackgroundPanel:Panel
    {
        public NoBackgroundPanel()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            DoubleBuffered = true;
            Dock= DockStyle.Fill;
        }
        protected  override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }
    }
}
