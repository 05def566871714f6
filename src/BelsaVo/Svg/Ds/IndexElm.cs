/*
 * Wraps the home-page SVG group. Typed getters fetch child elements by their dotted ids, and the
 * constructor wires the click handlers. The 卡号安装 handler reads a product key through
 * GetProductForm and builds a ProductHelper for it. It then offers to run the product if it is
 * installed, or hands it to MainForm.切换页面并安装 if it is not. Last, the Wn group is set to WnElm.
 */
using static BelsaVo.Wj.SuData;
using BelsaVo.Wf;
using static BelsaVo.Wj.ClientSocket;
using BelsaVo.Wj;

namespace BelsaVo.Svg.Ds
{
  public class IndexElm : GElm
  {
    // 实体节点
    public FrameButtonElm z常见问题
    {
      get
      {
        // Every getter looks the element up again on each read and uses a direct cast, so an
        // element of another type throws InvalidCastException at access time rather than at
        // construction.
        return (FrameButtonElm)ById("常见问题");
      }
    }

    public FrameButtonElm z卡号安装
    {
      get
      {
        return (FrameButtonElm)ById("卡号安装");
      }
    }

    public ImageElm z公众号
    {
      get
      {
        return (ImageElm)ById("公众号");
      }
    }

    public ImageElm z题目练习
    {
      get
      {
        return (ImageElm)ById("题目练习");
      }
    }

    public GElm zWn
    {
      get
      {
        return (GElm)ById("Wn");
      }
    }

    public ImageElm zWn_背景
    {
      get
      {
        return (ImageElm)ById("Wn.背景");
      }
    }

    public GElm zWn_进度条
    {
      get
      {
        return (GElm)ById("Wn.进度条");
      }
    }

    public ImageElm zWn_进度条_背景
    {
      get
      {
        return (ImageElm)ById("Wn.进度条.背景");
      }
    }

    public ImageElm zWn_进度条_进度
    {
      get
      {
        return (ImageElm)ById("Wn.进度条.进度");
      }
    }

    public TextElm zWn_进度条_进度文本
    {
      get
      {
        return (TextElm)ById("Wn.进度条.进度文本");
      }
    }

    public StateElm zWn_功能按钮
    {
      get
      {
        return (StateElm)ById("Wn.功能按钮");
      }
    }

    public FrameButtonElm zWn_功能按钮_运行软件
    {
      get
      {
        return (FrameButtonElm)ById("Wn.功能按钮.运行软件");
      }
    }

    public FrameButtonElm zWn_功能按钮_更新软件
    {
      get
      {
        return (FrameButtonElm)ById("Wn.功能按钮.更新软件");
      }
    }

    public FrameButtonElm zWn_功能按钮_取消下载
    {
      get
      {
        return (FrameButtonElm)ById("Wn.功能按钮.取消下载");
      }
    }

    public FrameButtonElm zWn_功能按钮_立即下载
    {
      get
      {
        return (FrameButtonElm)ById("Wn.功能按钮.立即下载");
      }
    }

    public IndexElm()
    {
      ById("常见问题").Clicked += btn =>
      {
        BelsaVo.Wf.Gbl.Show("请关注“弈友园地”公众号查看在线帮助。");
      };
      ById("卡号安装").Clicked += btn =>
      {
        var form = new GetProductForm();
        // If the dialog is cancelled, the handler ends with nothing changed.
        if (!form.RunDialog()) return;

        var productHelper = ProductHelper.Factory(form.ProductKey);

        if (productHelper.Is已安装)
        {
          if (BelsaVo.Wf.Gbl.ShowYesNo(productHelper.ProductName + "已安装，是否立即运行此软件？"))
          {
            // Installed trial Wj products go through MainForm, which switches to the 围棋 tab and
            // calls that tab's ProductElm.Do运行软件. Every other installed product runs straight from
            // the helper.
            if (productHelper.IsWj产品 && productHelper.Is试用版)
            {
              ((MainForm)Mts.MainForm).切换页面并运行Wj(productHelper.ProductKey);
            }
            else
            {
              productHelper.运行软件();
            }
          }
        }
        else
        {
          // Declining does nothing. Accepting switches MainForm to the product's tab and starts
          // the download on its ProductElm.
          if (BelsaVo.Wf.Gbl.ShowYesNo(productHelper.ProductName + "尚未安装，是否立即安装此软件？"))
          {
            ((MainForm)Mts.MainForm).切换页面并安装(productHelper.ProductKey);
          }
        }
      };
      ById("Wn").SetType<WnElm>();
    }
  }
}
