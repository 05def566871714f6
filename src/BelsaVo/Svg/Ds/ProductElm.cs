/*
 * A product tile inside a tab page. Its 功能按钮 state element switches between the run, download and
 * cancel buttons, while a ProductHelper built from the tile does the running, installing and
 * cancelling. Do立即下载 builds a pie-shaped progress image from the 下载样式 metadata and starts the
 * install. The helper reports back through the progress methods, SetCancel, Run安装失败 and Run激活.
 */
using static BelsaVo.Wj.SuData;
using BelsaVo.Wf;
using static BelsaVo.Wj.ClientSocket;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing;

namespace BelsaVo.Svg.Ds
{
  public class ProductElm : GElm, IProductElm
  {
    protected ProductHelper productHelper;
    public ImageElm 背景
    {
      get => this.ById<ImageElm>("背景");
    }

    public StateElm 功能按钮
    {
      get => this.ById<StateElm>("功能按钮");
    }
    /// <summary>
    /// True while the status is 取消下载, which Do立即下载 and SetCancel set. MainForm uses this to block
    /// tab changes.
    /// </summary>
    public bool Is正在安装
    {
      get => 功能按钮.Status == "取消下载";
    }
    public FrameButtonElm 运行软件
    {
      get
      {
        return (FrameButtonElm)ById("功能按钮.运行软件");
      }
    }
    public FrameButtonElm 取消下载
    {
      get
      {
        return (FrameButtonElm)ById("功能按钮.取消下载");
      }
    }
    public FrameButtonElm 立即下载
    {
      get
      {
        return (FrameButtonElm)ById("功能按钮.立即下载");
      }
    }

    /// <summary>
    /// The key is the SVG element id, so id "Wj3" means product Wj3. Setting the key or Page
    /// throws.
    /// </summary>
    public string ProductKey { get => Id; set => throw new System.NotSupportedException(); }

    public new PageMng Page { get => base.Page; set => throw new System.NotSupportedException(); }

    public ProductElm()
    {
      // The helper is built first because the initial button status comes from it.
      productHelper = ProductHelper.Factory(this);

      运行软件.Clicked += btn => Do运行软件();
      取消下载.Clicked += btn => Do取消下载();
      立即下载.Clicked += btn => Do立即下载();

      功能按钮.Status = productHelper.Get状态();
    }

    public virtual void Do运行软件()
    {
      productHelper.运行软件();
    }

    protected virtual void Do取消下载()
    {
      productHelper.取消安装(() =>
      {
        ById("进度条").Visible = false;
        功能按钮.Status = productHelper.Get状态();
      });
    }

    /// <summary>
    /// The progress image is appended only on the first download; later calls just make it visible
    /// again. It copies the metadata's attributes, turning a transform into x and y translations,
    /// then takes the id 进度条 and the metadata's view size as width, height and Size. The completion
    /// callback and Run安装失败 both hide it and reset the status from the helper.
    /// </summary>
    public virtual void Do立即下载()
    {
      功能按钮.Status = "取消下载";

      var metadataElm = ById("下载样式") as MetadataElm;
      var width = (int)metadataElm.ViewSize.Width;
      var height = (int)metadataElm.ViewSize.Height;
      if (ById("进度条") == null)
      {
        // 进度条
        var imageElm = Append<ImageElm>("image");
        foreach (var attrName in metadataElm.AttrNames)
        {
          if (attrName == "transform")
          {
            imageElm.SetAttr("x", JvgElm.TransformHelper.TranslateX(metadataElm).ToString());
            imageElm.SetAttr("y", JvgElm.TransformHelper.TranslateY(metadataElm).ToString());
          }
          else
          {
            imageElm.SetAttr(attrName, metadataElm.Attr(attrName));
          }
        }
        imageElm.SetAttr("id", "进度条");
        imageElm.SetAttr("width", width.ToString());
        imageElm.SetAttr("height", height.ToString());
        imageElm.SetAttr("Size", string.Format("{0},{1}", width, height));
      }
      else
      {
        ById("进度条").Visible = true;
      }
      DrawProcess(0);
      productHelper.开始安装(() =>
        {
          ById("进度条").Visible = false;
          功能按钮.Status = productHelper.Get状态();
        });
    }

    /// <summary>
    /// Draws a new bitmap each time, with a half-transparent black pie covering the part not yet
    /// done. For example, percent 0.25 starts at 270+90=360 degrees and sweeps 270, leaving the
    /// top-right quarter clear. The old bitmap is disposed only after the new one is assigned.
    /// </summary>
    protected virtual void DrawProcess(float percent)
    {
      var imageElm = this.ById<ImageElm>("进度条");
      var width = (int)imageElm.Width;
      var height = (int)imageElm.Height;
      var bmp2 = new Bitmap(width, height);
      using (var graphics = Graphics.FromImage(bmp2))
      {
        graphics.SmoothingMode = SmoothingMode.AntiAlias; // 填充仍然有毛刺
        graphics.FillPie(new SolidBrush(Color.FromArgb(128, 0, 0, 0)), new Rectangle(0, 0, width, height), 270 + 360 * percent, 360 * (1 - percent));
        var tmp = imageElm.Bmp;
        imageElm.Bmp = bmp2;
        imageElm.SetAttr("Percent", percent.ToString());
        if (tmp != null) tmp.Dispose();
      }
    }

    public void 获取安装文件进度(int downloadedSize, int totalSize)
    {
      // The three progress methods share one 0–1 scale. Installer download fills 0–0.1 (the full
      // range for Yj products), resources fill 0.1–0.9 and shortcuts fill 0.9–1. For example, 40
      // of 80 resource units gives 0.5*0.8+0.1 = 0.5.
      if (productHelper.IsYj产品)
        DrawProcess((float)downloadedSize / totalSize);
      else
        DrawProcess((float)downloadedSize / totalSize * 0.1f);  // Ds的进度条
    }

    public void 获取资源文件进度(int downloadedSize, int totalSize)
    {
      DrawProcess((float)downloadedSize / totalSize * 0.8f + 0.1f);  // Ds的进度条
    }

    public void 创建快捷方式进度(int step, int allSetps)
    {
      DrawProcess((float)step / allSetps * 0.1f + 0.9f); // Ds的进度条
    }

    public void SetCancel(bool allowCancel)
    {
      功能按钮.Status = "取消下载";
      // Forces the cancel state, and disables the cancel button when cancelling is not allowed.
      取消下载.BtnStatus = allowCancel ? BtnState.Normal : BtnState.Disabled;
    }

    public void Run安装失败()
    {
      ById("进度条").Visible = false;
      功能按钮.Status = productHelper.Get状态();
    }

    public void Run激活()
    {
      // Fills the 激活 element with the activation UI, passing this tile's helper through an
      // as-cast. The helper is therefore null unless it is a ProductHelper_Wj.
      var activateElm = Doc.Root.ById("激活").ReplaceRk<ActivateElm>(RK.UI.Activate, () =>
      {
        var elm = new ActivateElm();
        elm.ProductHelper = productHelper as ProductHelper_Wj;
        return elm;
      });
    }
  }
}
