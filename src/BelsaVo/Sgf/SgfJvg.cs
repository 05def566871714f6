/*
 * Treats its value as an 8-character Res8 id and rejects other lengths or kinds.
 */
namespace BelsaVo.Sgf
{
    public class SgfJvg : SgfInfo
    {
        public Res8 Rid
        {
            get { return (Res8)this.Val; }
        }

        public override void CheckValid()
        {
            if (this.Val.Length != 8 || !this.Rid.Is图像或Svg) throw new SgfException("不可识别的JVG内容！");
        }
    }
}
