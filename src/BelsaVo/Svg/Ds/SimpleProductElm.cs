/*
 * An IProductElm that holds only a settable product key. Every other member, including both Page
 * accessors, throws NotSupportedException. So it must not be given to code that reports progress,
 * cancel state, failure or activation.
 */
using static BelsaVo.Wj.SuData;
using BelsaVo.Wf;

namespace BelsaVo.Svg.Ds
{
  public class SimpleProductElm : IProductElm
  {
    public string ProductKey { get; set; }
    public SimpleProductElm(string productKey)
    {
      ProductKey = productKey;
    }

    public PageMng Page { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }

    public void Run安装失败()
    {
      throw new System.NotSupportedException();
    }

    public void SetCancel(bool allowCancel)
    {
      throw new System.NotSupportedException();
    }

    public void 创建快捷方式进度(int step, int allSetps)
    {
      throw new System.NotSupportedException();
    }

    public void 获取安装文件进度(int downloadedSize, int totalSize)
    {
      throw new System.NotSupportedException();
    }

    public void 获取资源文件进度(int downloadedSize, int totalSize)
    {
      throw new System.NotSupportedException();
    }

    public void Run激活()
    {
      throw new System.NotSupportedException();
    }
  }
}
