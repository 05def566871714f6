/*
 * Gives typed access to the main window's root layout: the background, the tab strip with four tab
 * buttons, the close button and the title text, each looked up by id on every read. MainForm casts
 * its document root to this type and hooks these buttons.
 */
using static BelsaVo.Wj.SuData;
using BelsaVo.Wf;
using static BelsaVo.Wj.ClientSocket;

namespace BelsaVo.Svg.Ds
{
  public class LayoutElm : RootElm
  {
    public ImageElm z背景
    {
      get
      {
        return (ImageElm)ById("背景");
      }
    }

    public GElm z选项卡
    {
      get
      {
        return (GElm)ById("选项卡");
      }
    }
    public FrameButtonElm z选项卡_首页
    {
      get
      {
        return (FrameButtonElm)ById("选项卡.首页");
      }
    }
    public FrameButtonElm z选项卡_围棋
    {
      get
      {
        return (FrameButtonElm)ById("选项卡.围棋");
      }
    }
    public FrameButtonElm z选项卡_中象
    {
      get
      {
        return (FrameButtonElm)ById("选项卡.中象");
      }
    }
    public FrameButtonElm z选项卡_国象
    {
      get
      {
        return (FrameButtonElm)ById("选项卡.国象");
      }
    }
    public FrameButtonElm z关闭
    {
      get
      {
        return (FrameButtonElm)ById("关闭");
      }
    }
    public TextElm z标题
    {
      get
      {
        return (TextElm)ById("标题");
      }
    }
  }
}
