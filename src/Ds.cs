/*
 * Loads SVG markup from resources into a page, runs a dialog that sells and activates a product
 * through online payment QR codes, draws those QR codes, and downloads resources from Aliyun OSS
 * into local files. In the dialog, the activate-now click calls SetProduct, which opens a SrData
 * session and subscribes three handlers. The QR event draws a code through BarCode2D, payment
 * success marks the channel as activating, and activation success authenticates and starts the
 * software. Close unsubscribes those handlers and disposes the session; the downloader follows
 * references inside XML, SVG and SGF text recursively.
 */
using System;
using System.Collections.Generic;
using BelsaVo.Wf;

using BelsaVo.Wf.Svg;
using System.IO;
using PkElm;
 
using BelsaVo.Wj;
using System.Drawing;
using System.Xml;
using System.Drawing.Imaging;
using System.Windows.Forms;
using BelsaVo.Net;
using QRCoder;
using Aliyun.OSS;

namespace BelsaVo.Wf
{
	public static class JvgElmEx
	{
        /// <summary>
        /// The builder callback casts the document to JvgElm.JvgDoc, so a builder that supplies
        /// another document type throws InvalidCastException. The document is linked to the page
        /// and added to it before CreateRoot parses the markup.
        /// </summary>
        public static SvgElm ReadSvg(this PageMng page, String str)
        {
            return new RootBuilder(doc =>
            {
                var doc2 = (JvgElm.JvgDoc)doc;
                doc2.Page = page;
                page.Add(doc2);
                doc2.CreateRoot(str);
            }).BuildCore<SvgElm>();
        }

        /// <summary>
        /// Same steps as the non-generic overload, except that the optional creator is passed to
        /// Build to produce the typed root.
        /// </summary>
        public static ROOT ReadSvg<ROOT>(this PageMng page, String str, Func<RootBuilder, ROOT> creator = null)
            where ROOT : SvgElm
        {
            return new RootBuilder(doc =>
            {
                var doc2 = (JvgElm.JvgDoc)doc;
                doc2.Page = page;
                page.Add(doc2);
                doc2.CreateRoot(str);
            }).Build<ROOT>(creator);
        }

        public static SvgElm ReadSvgRk(this PageMng page, ResKey rk)
        {
            return ReadSvg(page, ReadRk(rk));
        }
         
        public static ROOT ReadSvgRk<ROOT>(this PageMng page, ResKey rk, Func<RootBuilder, ROOT> creator = null)
            where ROOT : SvgElm
        {
            return ReadSvg<ROOT>(page, ReadRk(rk), creator);
        }

        
        public static SvgElm ReadSvgR8(this PageMng page, Res8 r8)
        {
            return ReadSvg(page, ReadR8(r8));
        }
        

        /// <summary>
        /// Removes only the exact default SVG namespace declaration written with double quotes; any
        /// other spelling is left in the text.
        /// </summary>
        private static string ReadRk(ResKey rk)
        {
            return rk.Data.ReadText().Replace("xmlns=\"http://www.w3.org/2000/svg\"","");
        }
      
        private static string ReadR8(Res8 r8)
        {
            return r8.ReadText().Replace("xmlns=\"http://www.w3.org/2000/svg\"","");
        }


	}
}

namespace BelsaVo.Wf.Ds
{
	public class ActivateElm : GElm
	{
		/// <summary>
		/// Null until SetProduct first runs; Close only releases the session when it has been
		/// created.
		/// </summary>
		Net.SrData sr;

		public StateElm 试用 { get { return ById<StateElm>("操作状态.激活.试用"); } }
		public StateElm 免费试用 { get { return ById<StateElm>("操作状态.提示.免费试用"); } }
		public GElm 微信 { get { return ById<GElm>("操作状态.激活.微信"); } }
		public GElm 支付宝 { get { return ById<GElm>("操作状态.激活.支付宝"); } }

		public ProductHelper_Wj ProductHelper { get; set; }

		public ActivateElm(PkElm.Builder bb)
			: base(bb)
		{
			SetAttr("IsDialog", "T");

			ById<StateElm>("操作状态.提示.立即激活").Clicked += (btn) =>
			{
				ById<StateElm>("操作状态").Status = "激活";
				SetProduct();
			};
			试用.Clicked += (btn) => { ProductHelper.直接运行软件(); Close(); };
			免费试用.Clicked += (btn) => { ProductHelper.直接运行软件(); Close(); };
			ById<StateElm>("操作状态.激活.关闭").Clicked += (btn) => Close();
			ById<StateElm>("操作状态.提示.关闭").Clicked += (btn) => Close();

			ById<StateElm>("操作状态.激活.激活卡").Clicked += (btn) =>
			{
				ActivateForm dlg = new ActivateForm(ProductHelper);
				if (dlg.RunDialog())
				{
					ProductHelper.直接运行软件();
					Close();
				}
			};
		}

		private void SetProduct()
		{
			// The product state name is "P" followed by the key, so key 12 selects state "P12".
			ById<StateElm>("操作状态.激活.产品").Status = "P" + ProductHelper.ProductKey;
			微信.ById<StateElm>("状态").Status = "正在获取";
			支付宝.ById<StateElm>("状态").Status = "正在获取";

			sr = new SrData(Page);
			sr.On扫码支付二维码 += sr_On扫码支付二维码;
			sr.On在线支付成功 += sr_On在线支付成功;
			sr.On在线激活成功 += sr_On在线激活成功;
			// On query failure, both payment channels show the fetch-failed state, since one query
			// serves both.
			sr.Query生成预付单("DZ", ProductHelper.ProductKey, 1, null, null, err =>
			{
				微信.ById<StateElm>("状态").Status = "获取失败";
				支付宝.ById<StateElm>("状态").Status = "获取失败";
			});
		}

		void sr_On扫码支付二维码(BelsaVo.Net.SrData.Pk扫码支付二维码 rv)
		{
			创建支付二维码(rv.支付方式, rv.Url);
		}

		void sr_On在线激活成功(BelsaVo.Net.SrData.Pk在线激活成功 rv)
		{
			AuthenService3.RunAuthentication(Page, ProductHelper, rv.激活码, () =>
			{
				// The activation code is shown with a dash after its sixth character, so
				// "ABCDEF1234" becomes "ABCDEF-1234"; Substring(6) throws if the code is shorter
				// than six characters.
				Gbl.Show("激活成功！\r\n请记录以下激活码：" + rv.激活码.Substring(0, 6) + "-" + rv.激活码.Substring(6));
				ProductHelper.直接运行软件();
				Close();
			}, (str) =>
			{
				Gbl.Show(str);
				Close();
			});
		}

		void sr_On在线支付成功(BelsaVo.Net.SrData.Pk在线支付成功 rv)
		{
			// Any payment method other than "微信" is treated as the 支付宝 channel.
			GElm g = rv.支付方式 == "微信" ? 微信 : 支付宝;
			g.ById<StateElm>("状态").Status = "正在激活";
			g.ById<StateElm>("状态").Visible = true;
			// The QR image added by 创建支付二维码 is disposed so the channel shows only its status.
			g.ById("二维码图片").Dispose();
		}

		private void 创建支付二维码(string 支付方式, string url)
		{
			var qrEncoder = new BarCode2D(url);
			Image im = qrEncoder.Get_Image();

			GElm g = 支付方式 == "微信" ? 微信 : 支付宝;
			g.ById<VisElm>("状态").Visible = false;
			MetadataElm me = g.ById<MetadataElm>("二维码");
			// Builds the image element's attribute string from the placeholder's geometry. For
			// example, origin (10,20) and size 100×100 give
			// "image&id=二维码图片&transform=translate(10,20)&width=100&height=100&Bounds=…", so the
			// code covers the placeholder.
			string s = string.Format("image&id=二维码图片&transform=translate({0},{1})", me.OrgX, me.OrgY) + string.Format("&width={0}&height={1}&Bounds={2}", me.OrgWidth, me.OrgHeight, me.Attr("Bounds"));
			ImageElm ie = g.Append<ImageElm>(s);
			ie.Add自定义图片((Bitmap)im);
		}
		/// <summary>
		/// Removes QR images left from an earlier session, so images appended by a new session are
		/// not stacked on old ones.
		/// </summary>
		public void Show()
		{
			Visible = true;
			ById<StateElm>("操作状态").Status = "提示";
			if (微信 != null && 微信.ById<ImageElm>("二维码图片") != null)
				微信.ById<ImageElm>("二维码图片").Remove();
			if (支付宝 != null && 支付宝.ById<ImageElm>("二维码图片") != null)
				支付宝.ById<ImageElm>("二维码图片").Remove();
		}

		public void Close()
		{
			SetAttr("IsDialog", "F");
			Visible = false;
			if (sr != null)
			{
				sr.On扫码支付二维码 -= sr_On扫码支付二维码;
				sr.On在线支付成功 -= sr_On在线支付成功;
				sr.On在线激活成功 -= sr_On在线激活成功;
				sr.Close();
				sr.Dispose();
			}
		}

	}

	public class BarCode2D
	{
		String strTm;

		/// <summary>
		/// 构造方法
		/// </summary>
		/// <param name="tiaoMaText">二维码需要编码的字符串</param>
		public BarCode2D(String tiaoMaText)
		{
			strTm = tiaoMaText;
		}
		/// <summary>
		/// 生成二维码
		/// </summary>
		/// <returns></returns>
		public Image Get_Image()
		{
			// Uses error correction level M and UTF-8 ECI mode. GetGraphic(3) draws each QR module
			// as 3 pixels.
			var ecc = QRCodeGenerator.ECCLevel.M;
			var q = new QRCodeGenerator();
			var data = q.CreateQrCode(strTm, ecc, false, false, QRCodeGenerator.EciMode.Utf8);
			var code = new QRCode(data);
			var img = code.GetGraphic(3);
			return img;
		}
	}

	public class AliyunDownload
	{
		OssClient ossClient;
		public event Action<int> ReceiveData;
		public AliyunDownload(string endpoint, string accessId, string accessKey, string securityToken)
		{
			ossClient = new OssClient(endpoint, accessId, accessKey, securityToken);
		}

		/// <summary>
		/// Runs GetObj on a worker thread and passes the result back through Mts.Wait. Failures
		/// report only a fixed message, and the details go to the log file.
		/// </summary>
		public void StartDownload(Res8 rid, Action callbackIfSuccess, Action<string> callbackIfFail)
		{
			Mts.RunWorker(() =>
			{
				bool suc = GetObj(rid,false);
				if (suc)
				{
					Mts.Wait(callbackIfSuccess);
				}
				else
				{
					Mts.Wait(() =>
					{
						if (callbackIfFail != null)
						{
							callbackIfFail("资源下载失败！");
						}
					});
				}
			});
		}

		private bool GetObj(Res8 rid, bool isEmbed)
		{
			bool o = false;
			try
			{
				// The object key is the type folder, the resource string and its extension: a PNG
				// resource "abc" maps to "Pic/abc.png" in bucket "res-gs".
				string fn = GetObjType(rid) + "/" + (string)rid + "." + rid.FileExt;
				var ret = ossClient.GetObject("res-gs", fn);
				int m = 4096;
				byte[] arr = new byte[m];
				int cnt = 0;

				using (ret)
				using (var ms = new MemoryStream())
				{
					do
					{
						// The loop ends on the read that returns 0, which writes nothing. Progress
						// is raised once at least 51200 bytes (5*1024*10) have accumulated, and
						// nested downloads with isEmbed set report no progress.
						m = ret.Content.Read(arr, 0, m);
						ms.Write(arr, 0, m);
						if (isEmbed)
						{
						}
						else
						{
							cnt += m;
							if (cnt >= 5 * 1024 * 10)
							{
								if (ReceiveData != null) ReceiveData(cnt);
								cnt = 0;
							}
						}
					} while (m != 0);
					arr = ms.ToArray();
				}
				// Reports the remainder below the 51200-byte threshold, so the sum of reports
				// equals the bytes read.
				if (cnt != 0)
				{
					if (ReceiveData != null) ReceiveData(cnt);
					cnt = 0;
				}
				// On a length mismatch, the negated byte count is reported, the error is logged to
				// DsError.txt in the temp folder, and nothing is written.
				if (arr.Length != ret.ContentLength)
				{
					if (ReceiveData != null) ReceiveData(-arr.Length);
					Mts.Invoke(() =>
					{
						File.AppendAllText(Path.GetTempPath() + "\\DsError.txt", "[" + DateTime.Now.ToString() + "]获取资源失败（" + rid + "）！资源大小不一致\r\n");
					});
					return false;
				}
				// An existing local file is not overwritten and still counts as success.
				// References found in the text are fetched recursively when missing, and one
				// failed reference fails the whole download.
				if (rid.Is文本)
				{
					var str = System.Text.Encoding.UTF8.GetString(arr);
					if (!File.Exists(rid.FullPath))
					{
						o = rid.WriteText(str);
					}
					else
					{
						o = true;
					}
					if (rid.IsXml || rid.IsSvg)
					{
						foreach (Res8 res8 in Regex.MatchXml资源(str))
						{
							string st = res8;
							if (!((Res8)st).IsExist)
								if (!GetObj(st, true))
									return false;
						}
					}
					else if (rid.IsSgf)
					{
						foreach (Res8 res8 in Regex.MatchSgf资源(str))
						{
							string st = res8;
							if (!((Res8)st).IsExist)
								if (!GetObj(st, true))
									return false;
						}
					}
				}
				else
				{
					if (!File.Exists(rid.FullPath))
						o = rid.WriteBytes(arr);
					else
						o = true;
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged, not rethrown; the result is whatever o held, false unless
				// the write had already succeeded.
				Mts.Invoke(() =>
				{
					File.AppendAllText(Path.GetTempPath() + "\\DsError.txt", "[" + DateTime.Now.ToString() + "]获取资源失败（" + rid + "）！" + ex.Message + "\r\n");
				});
			}
			return o;
		}
		/// <summary>
		/// Maps a resource type to its bucket folder; types not listed fall back to "Misc".
		/// </summary>
		static string GetObjType(Res8 rid)
		{
			switch (rid.ResType)
			{
				case Res8.Type.Png图像:
				case Res8.Type.Png图像L:
				case Res8.Type.Bmp图像:
				case Res8.Type.Jpg图像:
				case Res8.Type.Gif图像:
					return "Pic";
				case Res8.Type.Pnx图像:
					return "Pnx";
				case Res8.Type.Sgf故事:
				case Res8.Type.Sgf围棋:
				case Res8.Type.Sgf中象:
				case Res8.Type.Sgf国象:
					return "Sgf";
				case Res8.Type.Mp3声音R:
				case Res8.Type.Mp3声音:
					return "Snd";
				case Res8.Type.Xml配置:
					return "Xml";
				case Res8.Type.Jvg图像:
					return "Jvg";
				default:
					return "Misc";
			}
		}

	}
}
