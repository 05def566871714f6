/*
 * Adds setup downloads on top of SuData_Wj. Run获取安装文件 fetches an installer package, and Run重定向
 * asks the server how resources should be fetched and records the answer. StartDownload then takes
 * each resource from the local Res8 store, from aliyunDownload or through 获取资源Core. Server
 * progress goes to 安装文件下载进度 while an installer is downloading and to 资源下载进度 otherwise;
 * aliyunDownload progress always goes to 资源下载进度.
 */
using System;
using BelsaVo.Wf;
using BelsaVo.Wj;
using BelsaVo.Wj.ClientSocket;
using BelsaVo.Wj.SuData;

namespace BelsaVo.Svg.Ds
{
  public class SuDataSetup_Wj : SuData_Wj, ISuData
  {
    public bool Is拒绝访问
    {
      get;
      set;
    }

    private bool Is使用Aliyun获取资源 = false;
    private AliyunDownload aliyunDownload = null;
    /// <summary>
    /// Raised for the length of Run获取安装文件 so server progress packets reach the installer callback
    /// instead of the resource one.
    /// </summary>
    private bool Is下载安装文件 = false;

    public Action<int, int> 安装文件下载进度; // downloadedSize,totalSize
    public Action<int> 资源下载进度; // count Ds进度条不需要总字节数
    public SuDataSetup_Wj(PageMngBase page)
      : base(page)
    {
    }

    /// <summary>
    /// A "没有找到安装文件" reply passes null to callback, and any other reply passes its packet data.
    /// Query failures go to callbackIfFail.
    /// </summary>
    public void Run获取安装文件(string productKey, Action<byte[]> callback, Action<string> callbackIfFail)
    {
      Is下载安装文件 = true;
      Query获取安装文件(productKey, (Pk获取安装文件 rv) =>
      {
        Is下载安装文件 = false;
        if (rv.Type == "没有找到安装文件")
        {
          callback.Call(null);
        }
        else
        {
          callback.Call(rv.PacketData);
        }
      }, callbackIfFail);
    }

    protected override void On正在下载资源Async(TransferPacket tp)
    {
      Mts.Async(() =>
      {
        // SysMessage carries "downloaded/total", so "2048/8192" gives 2048 and 8192. The resource
        // callback receives only the downloaded count.
        var _t = tp.SysMessage.Split('/');
        var _downloadedSize = int.Parse(_t[0]);
        var _totalSize = int.Parse(_t[1]);
        if (Is下载安装文件)
          安装文件下载进度.Call(_downloadedSize, _totalSize);
        else
          资源下载进度.Call(_downloadedSize);
      });
    }

    private void aliyunDownload_ReceiveData(int count)
    {
      Mts.Async(() => 资源下载进度.Call(count));
    }

    public void Run重定向(int resSize, Action callback, Action<string> callbackIfFail)
    {
      // There are three answers. 拒绝访问 sets Is拒绝访问. OSS方式 decrypts the endpoint and credentials
      // with Crypto2 and creates aliyunDownload with its progress hooked. Any other reply stores
      // its 下载方式 in Reserve_DnsList with value 1000, overwriting an existing entry. callback runs
      // in all three cases, so callers must check Is拒绝访问 themselves.
      Query获取资源下载方式(resSize, (Pk获取资源下载方式 rv) =>
      {
        if (rv.Type == "拒绝访问")
        {
          Is拒绝访问 = true;
        }
        else if (rv.Type == "OSS方式")
        {
          Is使用Aliyun获取资源 = true;
          var endpoint = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY_PLACEHOLDER", rv.Endpoint);
          var accessId = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY_PLACEHOLDER", rv.AccessId);
          var accessKey = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY_PLACEHOLDER", rv.AccessKey);
          var token = Crypto2.DecryptFromBase64("OSS_DECRYPT_KEY_PLACEHOLDER", rv.Token);

          aliyunDownload = new AliyunDownload(endpoint, accessId, accessKey, token);
          aliyunDownload.ReceiveData += aliyunDownload_ReceiveData;
        }
        else
        {
          if (Reserve_DnsList.ContainsKey(rv.下载方式))
            Reserve_DnsList[rv.下载方式] = 1000;
          else
            Reserve_DnsList.Add(rv.下载方式, 1000);
        }
        callback.Call();
      }, callbackIfFail);
    }

    public void StartDownload(string rid, Action callbackIfSuccess, Action<string> callbackIfFail)
    {
      // A resource already in Res8 reports its full length as progress and succeeds at once.
      if (Res8.IsExists(rid))
      {
        资源下载进度.Call(Res8.GetLength(rid));
        callbackIfSuccess.Call();
      }
      else if (Is使用Aliyun获取资源)
      {
        // In OSS mode, a failed aliyunDownload falls back to the same 获取资源Core path used below.
        aliyunDownload.StartDownload(rid, callbackIfSuccess, str =>
        {
          获取资源Core(rid, () =>
          {
            if (Res8.Is文本(rid))
            {
              var downloadResList = new DownloadResList();
              downloadResList.AddItem_考虑内嵌的资源((ResKey)rid);

              downloadResList.StartDownload(Page, callbackIfSuccess, () =>
              {
                if (Res8.IsExists(rid))
                {
                  try
                  {
                    System.IO.File.Delete(Res8.GetPath(rid));
                  }
                  catch
                  {
                  }
                }
                callbackIfFail.Call(null);
              });
            }
            else
            {
              callbackIfSuccess.Call();
            }
          }, callbackIfFail);
        });
      }
      else
      {
        // After 获取资源Core, a text resource also fetches the resources it references through
        // DownloadResList. If that fails, the downloaded file is deleted (delete errors are
        // ignored) so the Res8 check above will not treat it as present next time, and
        // callbackIfFail receives null.
        获取资源Core(rid, () =>
        {
          if (Res8.Is文本(rid))
          {
            var downloadResList = new DownloadResList();
            downloadResList.AddItem_考虑内嵌的资源((ResKey)rid);

            downloadResList.StartDownload(Page, callbackIfSuccess, () =>
            {
              if (Res8.IsExists(rid))
              {
                try
                {
                  System.IO.File.Delete(Res8.GetPath(rid));
                }
                catch
                {
                }
              }
              callbackIfFail.Call(null);
            });
          }
          else
          {
            callbackIfSuccess.Call();
          }
        }, callbackIfFail);
      }
    }
  }
}
