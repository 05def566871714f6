/*
 * Installs, updates and runs one product, and reports progress to its IProductElm. Factory picks
 * the subclass from the key prefix, and the name and version come from the embedded Products.xml.
 * An install downloads and unzips the program and reads the Rids listed in its ResConfig.xml. It
 * then sends a redirect request and downloads the Rids one after another, and finally writes the
 * exe and a desktop shortcut. The field su holds the SuData of the running operation. Each
 * callback compares su with its own captured instance, so callbacks from a cancelled or replaced
 * run do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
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

    /// <summary>
    /// Keys starting with "Wj" or "Yj" get their own subclass; any other key uses this base class.
    /// </summary>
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
    /// <summary>
    /// Looked up on each access. With no matching Key entry it is null, so ProductName falls back
    /// to the key and ProductVersion is null.
    /// </summary>
    System.Xml.Linq.XElement 产品 => 产品表.FirstOrDefault(e => (string)e.Attribute("Key") == ProductKey);
    public string ProductName => (string)产品?.Attribute("Name") ?? ProductKey;
    public string ProductVersion => (string)产品?.Attribute("Version");

    public string 默认安装路径 => Path.Combine(Ad.CompanyPath, ProductName);
    public string ExeFile => Path.Combine(默认安装路径, ProductKey + ".exe");

    /// <summary>
    /// 已安装：程序文件存在（Yj产品看注册表中的安装路径）
    /// </summary>
    public bool Is已安装 => Get状态() == "运行软件";
    public virtual bool Is试用版 => false;

    /// <summary>
    /// 功能按钮应显示的状态：运行软件、立即下载
    /// </summary>
    public virtual string Get状态() => File.Exists(ExeFile) ? "运行软件" : "立即下载";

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
    /// <summary>
    /// SuData of the operation in progress, or null when there is none; its identity marks which
    /// run is current.
    /// </summary>
    SuData su;

    /// <summary>
    /// 停止正在进行的安装或更新；Yj产品由其下载循环调用取消成功Callback
    /// </summary>
    public void 取消安装(Action callback)
    {
      Is取消安装 = true;
      取消成功Callback = callback;
      // With no active SuData the callback is only stored in 取消成功Callback. Otherwise the download
      // is closed and the callback runs at once.
      if (su == null) return;
      su.Close(); su = null;
      Gbl.Call(取消成功Callback);
    }

    /// <summary>
    /// 下载安装文件（0-10%），下载程序所用的资源到Common8（10-90%），写程序文件和桌面快捷方式（90-100%）
    /// </summary>
    public virtual void 开始安装(Action callbackIfSuccess)
    {
      Is取消安装 = false;
      取消成功Callback = null;
      productElm.SetCancel(true);
      var my = su = new SuData(Page) { 安装文件下载进度 = productElm.获取安装文件进度 };
      // Failures from a run that has been cancelled or replaced are dropped.
      Action<string> 失败 = msg => { if (su == my) Run安装失败(msg); };
      my.Run获取安装文件(ProductKey, bytes =>
      {
        if (su != my) return;
        if (bytes == null) { 失败("没有找到" + ProductName + "的安装文件！"); return; }
        productElm.获取安装文件进度(1, 1);
        byte[] exe;
        try { exe = Gbl.UnZip(bytes); }
        catch (Exception ex) { 失败(ProductName + "的安装文件无法解压！" + ex.Message); return; }
        下载资源(my, 资源列表(exe), () =>
        {
          // The SuData is closed and su cleared before the files are written. A write error
          // therefore goes straight to Run安装失败 instead of through 失败.
          my.Close(); su = null;
          try { 写程序文件(exe); }
          catch (Exception ex) { Run安装失败(ex.Message); return; }
          Gbl.Call(callbackIfSuccess);
        }, 失败);
      }, 失败);
    }

    /// <summary>
    /// 程序所用的资源：程序内嵌的 ResConfig.xml 中的 Rid（程序运行时从 Common8 读取）
    /// </summary>
    static List<string> 资源列表(byte[] exe)
    {
      // A byte array that is not a .NET assembly gives an empty list, and the program file is then
      // written without any resource downloads.
      try
      {
        var asm = Assembly.Load(exe); // 按字节载入：每次都是新的程序集，不执行其代码
        // Reads each manifest resource named ResConfig.xml or ending in .ResConfig.xml and takes
        // the Rid of each Data element, dropping missing Rids and duplicates.
        return asm.GetManifestResourceNames().Where(n => n == "ResConfig.xml" || n.EndsWith(".ResConfig.xml"))
          .SelectMany(n => XDocument.Load(asm.GetManifestResourceStream(n)).Descendants("Data"))
          .Select(d => (string)d.Attribute("Rid")).Where(r => r != null).Distinct().ToList();
      }
      catch (BadImageFormatException) { return new List<string>(); }
    }

    /// <summary>
    /// 逐个下载Common8中还没有的资源，进度按Rid中的字节数计
    /// </summary>
    void 下载资源(SuData my, List<string> rids, Action callback, Action<string> 失败)
    {
      if (rids.Count == 0) { callback(); return; }
      // i is the index of the next Rid; after i++ the Rid being downloaded is rids[i - 1]. 总字节 is
      // the sum of each Rid's Bytes after conversion to Res8.
      int 总字节 = rids.Sum(r => ((Res8)r).Bytes), 完成字节 = 0, 本项字节 = 0, i = 0;
      my.资源下载进度 = n =>
      {
        if (su != my || i == 0) return;
        // Chunk sizes add up within the current item and are kept between 0 and that item's Bytes.
        // Example: with Rids of 300 and 700 bytes, the first finished and 250 bytes of the second
        // received, this reports 550 of 1000.
        本项字节 = Math.Min(本项字节 + Math.Max(n, 0), ((Res8)rids[i - 1]).Bytes);
        productElm.获取资源文件进度(完成字节 + 本项字节, 总字节);
      };
      // One redirect request covering the total size runs before the first download; if the server
      // refuses, the whole install fails.
      my.Run重定向(总字节, () =>
      {
        if (su != my) return;
        if (my.Is拒绝访问) { 失败("服务器拒绝下载" + ProductName + "的资源！"); return; }
        下一个();
      }, 失败);

      // Downloads one Rid at a time. Each completion adds that Rid's full size to 完成字节 and starts
      // the next, and reaching the end calls callback.
      void 下一个()
      {
        if (su != my) return;
        if (i == rids.Count) { callback(); return; }
        var rid = rids[i++];
        本项字节 = 0;
        my.StartDownload(rid, () =>
        {
          if (su != my) return;
          完成字节 += ((Res8)rid).Bytes;
          productElm.获取资源文件进度(完成字节, 总字节);
          下一个();
        }, 失败);
      }
    }

    /// <summary>
    /// 桌面快捷方式（Windows 为 .lnk，其他系统为 .desktop）
    /// </summary>
    public string 快捷方式 => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
      ProductName + (Environment.OSVersion.Platform == PlatformID.Win32NT ? ".lnk" : ".desktop"));

    void 写程序文件(byte[] exe)
    {
      Directory.CreateDirectory(默认安装路径);
      File.WriteAllBytes(ExeFile, exe);
      productElm.创建快捷方式进度(1, 2);
      Directory.CreateDirectory(Path.GetDirectoryName(快捷方式));
      // Windows gets a .lnk made through the WScript.Shell COM object by late-bound calls
      // (CreateShortcut, set TargetPath, Save). Other systems get a .desktop entry that runs the
      // exe with mono in the install folder.
      if (Environment.OSVersion.Platform == PlatformID.Win32NT)
      {
        var shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
        var lnk = shell.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { 快捷方式 });
        lnk.GetType().InvokeMember("TargetPath", BindingFlags.SetProperty, null, lnk, new object[] { ExeFile });
        lnk.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, lnk, null);
      }
      else
        File.WriteAllText(快捷方式, $"[Desktop Entry]\nType=Application\nName={ProductName}\nExec=mono \"{ExeFile}\"\nPath={默认安装路径}\n");
      productElm.创建快捷方式进度(2, 2);
    }

    string 已安装版本 => Is已安装 ? FileVersionInfo.GetVersionInfo(ExeFile).FileVersion : null;

    /// <summary>
    /// 已安装的产品在服务器上是否有新版本
    /// </summary>
    public void 更新检测(Action<bool> callback)
    {
      if (!Is已安装) return;
      var so = new SuData(Page);
      // The callback gets true when the reply has a 类型. On error the SuData is only closed and
      // callback is not called.
      so.Query更新检测V2(ProductKey, 已安装版本, rv => { so.Close(); Gbl.Call(callback, rv.类型 != null); }, err => so.Close());
    }

    /// <summary>
    /// 下载更新包并替换已安装的程序
    /// </summary>
    public void 更新软件(Action callbackIfSuccess)
    {
      Is取消安装 = false;
      取消成功Callback = null;
      var my = su = new SuData(Page);
      my.Query获取更新包(ProductKey, 已安装版本, rv =>
      {
        if (su != my) return;
        my.Close(); su = null;
        try { File.WriteAllBytes(ExeFile, Gbl.UnZip(rv.PacketData)); }
        catch (Exception ex) { Run安装失败(ex.Message); return; }
        productElm.创建快捷方式进度(1, 1);
        Gbl.Call(callbackIfSuccess);
      }, msg => { if (su == my) Run安装失败(msg); });
    }

    void Run安装失败(string msg)
    {
      // After 取消安装, failures are silent. Otherwise the SuData is closed, the element is told, and
      // the message is shown.
      if (Is取消安装) return;
      su?.Close(); su = null;
      productElm.Run安装失败();
      Page.Error(msg);
    }
  }
}
