using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelsaVo.Wf;

namespace BelsaVo.Svg.Ds
{
  /// <summary>
  /// 产品的状态、安装与运行（Wj、Yj产品各有派生类）
  /// </summary>
  public class ProductHelper
  {
    protected IProductElm productElm;

    public static ProductHelper Factory(IProductElm productElm)
    {
      var key = productElm.ProductKey;
      if (key.StartsWith("Wj")) return new ProductHelper_Wj(productElm);
      if (key.StartsWith("Yj")) return new ProductHelper_Yj(productElm);
      return new ProductHelper(productElm);
    }
    public static ProductHelper Factory(string productKey) => Factory(new SimpleProductElm(productKey));

    protected ProductHelper(IProductElm productElm) { this.productElm = productElm; }
    protected ProductHelper(string productKey) : this(new SimpleProductElm(productKey)) { }

    protected PageMng Page => productElm.Page;

    public string ProductKey => productElm.ProductKey;
    public bool IsWj产品 => ProductKey.StartsWith("Wj");
    public bool IsYj产品 => ProductKey.StartsWith("Yj");

    /// <summary>
    /// 产品键与名称、版本的对照表（Products.xml）
    /// </summary>
    static readonly System.Xml.Linq.XElement[] 产品表 = System.Xml.Linq.XDocument
      .Load(typeof(ProductHelper).Assembly.GetManifestResourceStream("Products.xml")).Root.Elements().ToArray();
    System.Xml.Linq.XElement 产品 => 产品表.FirstOrDefault(e => (string)e.Attribute("Key") == ProductKey);
    public string ProductName => (string)产品?.Attribute("Name") ?? ProductKey;
    public string ProductVersion => (string)产品?.Attribute("Version");

    public string 默认安装路径 => Path.Combine(Ad.CompanyPath, ProductName);
    public string ExeFile => Path.Combine(默认安装路径, ProductKey + ".exe");

    public bool Is已安装 { get; private set; }
    public virtual bool Is试用版 => false;

    /// <summary>
    /// 功能按钮应显示的状态：运行软件、立即下载
    /// </summary>
    public virtual string Get状态()
    {
      Is已安装 = File.Exists(ExeFile);
      return Is已安装 ? "运行软件" : "立即下载";
    }

    public virtual void 运行软件()
    {
      try
      {
        Process.Start(ExeFile);
        System.Threading.Thread.Sleep(500);
        Mts.MainForm.WindowState = FormWindowState.Minimized;
      }
      catch (Exception ex)
      {
        Page.Error(ex);
      }
    }

    protected bool Is取消安装;
    protected Action 取消成功Callback;
    SuData su;

    public void 取消安装(Action callback)
    {
      Is取消安装 = true;
      取消成功Callback = callback;
      if (su != null) { su.Close(); su = null; Gbl.Call(取消成功Callback); }
    }

    /// <summary>
    /// 下载安装文件（0-10%），解压到默认安装路径（90-100%）
    /// </summary>
    public virtual void 开始安装(Action callbackIfSuccess)
    {
      Is取消安装 = false;
      取消成功Callback = null;
      productElm.SetCancel(true);
      su = new SuData(Page) { 安装文件下载进度 = productElm.获取安装文件进度 };
      su.Run获取安装文件(ProductKey, bytes =>
      {
        if (Is取消安装) return;
        su.Close(); su = null;
        if (bytes == null) { Run安装失败("没有找到" + ProductName + "的安装文件！"); return; }
        Directory.CreateDirectory(默认安装路径);
        File.WriteAllBytes(ExeFile, Gbl.UnZip(bytes));
        productElm.创建快捷方式进度(1, 1);
        Gbl.Call(callbackIfSuccess);
      }, Run安装失败);
    }

    string 已安装版本 => Is已安装 ? FileVersionInfo.GetVersionInfo(ExeFile).FileVersion : null;

    /// <summary>
    /// 已安装的产品在服务器上是否有新版本
    /// </summary>
    public void 更新检测(Action<bool> callback)
    {
      if (Get状态() != "运行软件") return;
      var so = new SuData(Page);
      so.Query更新检测V2(ProductKey, 已安装版本, rv => { so.Close(); Gbl.Call(callback, rv.类型 != null); }, err => so.Close());
    }

    /// <summary>
    /// 下载更新包并替换已安装的程序
    /// </summary>
    public void 更新软件(Action callbackIfSuccess)
    {
      Is取消安装 = false;
      su = new SuData(Page);
      su.Query获取更新包(ProductKey, 已安装版本, rv =>
      {
        su.Close(); su = null;
        File.WriteAllBytes(ExeFile, Gbl.UnZip(rv.PacketData));
        productElm.创建快捷方式进度(1, 1);
        Gbl.Call(callbackIfSuccess);
      }, Run安装失败);
    }

    void Run安装失败(string msg)
    {
      if (Is取消安装) return;
      su?.Close(); su = null;
      productElm.Run安装失败();
      Page.Error(msg);
    }
  }
}
