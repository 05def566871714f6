/*
 * Binds ids in a loaded SVG element tree to typed element classes for a tabbed main window, and
 * wires click handlers for some of its buttons. While the tree is built, each overridden BuildSub
 * receives a SubBuilder and returns a specialised element when bb.Id matches one of its cases; any
 * other id is built by the base class. That is how ContentElm gets its IndexElm, WqElm, XqElm and
 * YqElm pages, and how those pages get their ProductElm and WnElm children. Each typed property
 * calls ById with a dotted path of child ids every time it is read, and the classes here store
 * none of the results. WnElm keeps its progress bar and its 功能按钮 state in step with callbacks from
 * productHelper.
 */
using BelsaVo.Wf.Ds;
using BelsaVo.Wf.Svg;
using QRCoder;
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using Tvg = System.ValueTuple<int, string>;
namespace BelsaVo.Wf.Ds
{
	/// <summary>
	/// Root element of the window: it holds the background, the tab strip, the close button, the
	/// title text and the 激活 and 内容 children.
	/// </summary>
	public class MainElm : SvgElm
	{
		/// <summary>
		/// Only the 激活 and 内容 ids get custom element types at this level; every other top-level id
		/// falls through to the base builder.
		/// </summary>
		protected override PkElm BuildSub(SubBuilder bb)
		{
			switch (bb.Id)
			{
				case "激活" : return new ActivateElm(bb);
				case "内容" : return new ContentElm(bb);
			}
			return base.BuildSub(bb);
		}
		public MainElm(Builder bb) : base(bb) {}

		public ImageElm 背景 { get => ById<ImageElm>("背景"); }
		/// <summary>
		/// Each tab is a StateElm with a 选中 image child and a 正常 button child, reached through a
		/// dotted path such as "选项卡.首页.选中".
		/// </summary>
		public GElm 选项卡 { get => ById<GElm>("选项卡"); }
		public StateElm 选项卡_首页 { get => ById<StateElm>("选项卡.首页"); }
		public ImageElm 选项卡_首页_选中 { get => ById<ImageElm>("选项卡.首页.选中"); }
		public ButtonGElm 选项卡_首页_正常 { get => ById<ButtonGElm>("选项卡.首页.正常"); }
		public StateElm 选项卡_围棋 { get => ById<StateElm>("选项卡.围棋"); }
		public ImageElm 选项卡_围棋_选中 { get => ById<ImageElm>("选项卡.围棋.选中"); }
		public ButtonGElm 选项卡_围棋_正常 { get => ById<ButtonGElm>("选项卡.围棋.正常"); }
		public StateElm 选项卡_中象 { get => ById<StateElm>("选项卡.中象"); }
		public ImageElm 选项卡_中象_选中 { get => ById<ImageElm>("选项卡.中象.选中"); }
		public ButtonGElm 选项卡_中象_正常 { get => ById<ButtonGElm>("选项卡.中象.正常"); }
		public StateElm 选项卡_国象 { get => ById<StateElm>("选项卡.国象"); }
		public ImageElm 选项卡_国象_选中 { get => ById<ImageElm>("选项卡.国象.选中"); }
		public ButtonGElm 选项卡_国象_正常 { get => ById<ButtonGElm>("选项卡.国象.正常"); }
		public ButtonGElm 关闭 { get => ById<ButtonGElm>("关闭"); }
		public TextElm 标题 { get => ById<TextElm>("标题"); }

		/// <summary>
		/// Content area whose four children are the pages behind the four tabs; each page id
		/// selects its own element class.
		/// </summary>
		public class ContentElm : StateElm
		{
			protected override PkElm BuildSub(SubBuilder bb)
			{
				switch (bb.Id)
				{
					case "首页" : return new IndexElm(bb);
					case "围棋" : return new WqElm(bb);
					case "中象" : return new XqElm(bb);
					case "国象" : return new YqElm(bb);
				}
				return base.BuildSub(bb);
			}
			public ContentElm(Builder bb) : base(bb) {}
		}

		/// <summary>
		/// Home page: a help button, a product-key button, two images and a Wk group with a button
		/// that opens a web page.
		/// </summary>
		public class IndexElm : GElm
		{
			public ButtonGElm 常见问题 { get => ById<ButtonGElm>("常见问题"); }
			public ButtonGElm 卡号安装 { get => ById<ButtonGElm>("卡号安装"); }
			public ImageElm 公众号 { get => ById<ImageElm>("公众号"); }
			public ImageElm 题目练习 { get => ById<ImageElm>("题目练习"); }
			public GElm Wk { get => ById<GElm>("Wk"); }
			public ImageElm Wk_背景 { get => ById<ImageElm>("Wk.背景"); }
			public ButtonGElm Wk_运行软件 { get => ById<ButtonGElm>("Wk.运行软件"); }
			/// <summary>
			/// Only the Wn child gets a WnElm, which carries the download and update logic; all
			/// other children are built by the base class.
			/// </summary>
			protected override PkElm BuildSub(SubBuilder bb)
			{
				switch (bb.Id)
				{
					case "Wn" : return new WnElm(bb);
				}
				return base.BuildSub(bb);
			}
			public IndexElm(Builder bb) : base(bb)
			{
				常见问题.Clicked += btn => { Gbl.Show("请关注“示例棋苑”公众号查看在线帮助。"); };
				// Product-key flow: ask for a key, build a helper for it, then offer to run the
				// product if it is installed, or to install it if not.
				卡号安装.Clicked += btn => {
					GetProductForm gpf = new GetProductForm();
					// RunDialog returning false ends the handler before any helper is created, so
					// nothing changes.
					if (gpf.RunDialog() == false) return;
					ProductHelper ph = ProductHelper.Factory(gpf.ProductKey);
					if (ph.Is已安装)
					{
						if (Gbl.ShowYesNo(ph.ProductName + "已安装，是否立即运行此软件？"))
						{
							// Only a trial build of a Wj product is routed through the main form's
							// page switch; any other installed product is started directly by its
							// helper.
							if (ph.IsWj产品 && ph.Is试用版)
							{
								((MainForm)Mts.MainForm).切换页面并运行Wj(ph.ProductKey);
							}
							else
							{
								ph.运行软件();
							}
						}
					}//已安装
					else
					{
						// Installation is never started here; the main form switches page and
						// starts it there with the same product key.
						if (Gbl.ShowYesNo(ph.ProductName + "尚未安装，是否立即安装此软件？"))
						{
							((MainForm)Mts.MainForm).切换页面并安装(ph.ProductKey);
						}
					}
				};//卡号安装
				Wk_运行软件.Clicked += btn =>
				{
					// Starts the browser executable with a fixed address; any exception from that
					// start falls back to opening the same address through explorer.exe. An
					// exception from the fallback is not caught and leaves the handler.
					try
					{
						Process.Start("chrome.exe", "https://learn.example/");
					}
					catch (Exception)
					{
						Process.Start("explorer.exe", "https://learn.example/");
					}
				};
			}
		}//IndexElm

		/// <summary>
		/// Product tile that can also update itself, with a progress bar drawn by scaling a fill
		/// image against the width of a background image.
		/// </summary>
		public class WnElm : ProductElm
		{
			/// <summary>
			/// Private accessor for the same 进度条 group that the public property below returns; the
			/// download and progress code uses this one.
			/// </summary>
			GElm g进度条 { get => ById<GElm>("进度条"); }
			public WnElm(Builder bb) : base(bb)
			{
				// The update button is looked up as a StateElm here, and its click starts the same
				// sequence as Do立即下载 but through 更新软件.
				ById<StateElm>("功能按钮.更新软件").Clicked += (btn) => Do更新软件();
				// The bar and its text stay hidden until a download or update starts.
				g进度条.Visible = false;
				进度条_进度文本.Visible = false;
				// ParType.none lets ScaleX stretch the fill horizontally without keeping its
				// aspect ratio, which DrawProcess depends on.
				g进度条.ById<ImageElm>("进度").PreserveAspectRatio = ParType.none;
				// The update check reports back through a callback; only a true result switches
				// the button to its 更新软件 child, and false leaves the state set by the base class.
				productHelper.更新检测((b) => { if (b) 功能按钮.Status = "更新软件"; });
			}
			#region 五牛+下载
			/// <summary>
			/// Switches the button to its 取消下载 child, shows the bar at zero, then starts
			/// installation; the callback hides the bar and resets the button from the helper's
			/// current status.
			/// </summary>
			public override void Do立即下载()
			{
				功能按钮.Status = "取消下载";
				g进度条.Visible = true;
				g进度条.ById<VisElm>("进度").Visible = false;
				// DrawProcess sets the fill visible again, so after this line the bar shows at
				// near-zero width instead of staying hidden.
				DrawProcess(0);
				productHelper.开始安装(() => {
					g进度条.Visible = false;
					功能按钮.Status = productHelper.Get状态();
				});
			}
			/// <summary>
			/// Same steps as Do立即下载, with the helper's update call in place of its install call.
			/// </summary>
			public void Do更新软件()
			{
				功能按钮.Status = "取消下载";
				g进度条.Visible = true;
				g进度条.ById<VisElm>("进度").Visible = false;
				DrawProcess(0);
				productHelper.更新软件(() => {
					g进度条.Visible = false;
					功能按钮.Status = productHelper.Get状态();
				});
			}
			/// <summary>
			/// percent is a fraction of the full bar width. For example, with a background width of
			/// 200, percent 0.25 and an OrgWidth of 400 for the fill, w is 50 and ScaleX is 0.125.
			/// </summary>
			protected override void DrawProcess(float percent)
			{
				ImageElm ie = g进度条.ById<ImageElm>("进度");
				ie.Visible = true;
				float w = g进度条.ById<ImageElm>("背景").Width * percent;
				// A zero width is replaced by a scale of 1/10000, so the scale is never exactly
				// zero.
				ie.ScaleX = (w == 0 ? 1F / 10000 : w / ie.OrgWidth);
			}
			#endregion

			public ImageElm 背景 { get => ById<ImageElm>("背景"); }
			public GElm 进度条 { get => ById<GElm>("进度条"); }
			public ImageElm 进度条_背景 { get => ById<ImageElm>("进度条.背景"); }
			public ImageElm 进度条_进度 { get => ById<ImageElm>("进度条.进度"); }
			public TextElm 进度条_进度文本 { get => ById<TextElm>("进度条.进度文本"); }
			public StateElm 功能按钮 { get => ById<StateElm>("功能按钮"); }
			public ButtonGElm 功能按钮_运行软件 { get => ById<ButtonGElm>("功能按钮.运行软件"); }
			public ButtonGElm 功能按钮_更新软件 { get => ById<ButtonGElm>("功能按钮.更新软件"); }
			public ButtonGElm 功能按钮_取消下载 { get => ById<ButtonGElm>("功能按钮.取消下载"); }
			public ButtonGElm 功能按钮_立即下载 { get => ById<ButtonGElm>("功能按钮.立即下载"); }
		}//WnElm

		/// <summary>
		/// Go page holding eight product tiles. Each tile has a background, a 功能按钮 state with run,
		/// cancel and download buttons, and a 下载样式 metadata element.
		/// </summary>
		public class WqElm : GElm
		{
			public ImageElm 背景 { get => ById<ImageElm>("背景"); }

			public GElm Wj1 { get => ById<GElm>("Wj1"); }
			public ImageElm Wj1_背景 { get => ById<ImageElm>("Wj1.背景"); }
			public StateElm Wj1_功能按钮 { get => ById<StateElm>("Wj1.功能按钮"); }
			public ButtonGElm Wj1_功能按钮_运行软件 { get => ById<ButtonGElm>("Wj1.功能按钮.运行软件"); }
			public ButtonGElm Wj1_功能按钮_取消下载 { get => ById<ButtonGElm>("Wj1.功能按钮.取消下载"); }
			public ButtonGElm Wj1_功能按钮_立即下载 { get => ById<ButtonGElm>("Wj1.功能按钮.立即下载"); }
			public MetadataElm Wj1_下载样式 { get => ById<MetadataElm>("Wj1.下载样式"); }

			public GElm Wj2 { get => ById<GElm>("Wj2"); }
			public ImageElm Wj2_背景 { get => ById<ImageElm>("Wj2.背景"); }
			public StateElm Wj2_功能按钮 { get => ById<StateElm>("Wj2.功能按钮"); }
			public ButtonGElm Wj2_功能按钮_运行软件 { get => ById<ButtonGElm>("Wj2.功能按钮.运行软件"); }
			public ButtonGElm Wj2_功能按钮_取消下载 { get => ById<ButtonGElm>("Wj2.功能按钮.取消下载"); }
			public ButtonGElm Wj2_功能按钮_立即下载 { get => ById<ButtonGElm>("Wj2.功能按钮.立即下载"); }
			public MetadataElm Wj2_下载样式 { get => ById<MetadataElm>("Wj2.下载样式"); }

			public GElm Wj3 { get => ById<GElm>("Wj3"); }
			public ImageElm Wj3_背景 { get => ById<ImageElm>("Wj3.背景"); }
			public StateElm Wj3_功能按钮 { get => ById<StateElm>("Wj3.功能按钮"); }
			public ButtonGElm Wj3_功能按钮_运行软件 { get => ById<ButtonGElm>("Wj3.功能按钮.运行软件"); }
			public ButtonGElm Wj3_功能按钮_取消下载 { get => ById<ButtonGElm>("Wj3.功能按钮.取消下载"); }
			public ButtonGElm Wj3_功能按钮_立即下载 { get => ById<ButtonGElm>("Wj3.功能按钮.立即下载"); }
			public MetadataElm Wj3_下载样式 { get => ById<MetadataElm>("Wj3.下载样式"); }

			public GElm Wj4 { get => ById<GElm>("Wj4"); }
			public ImageElm Wj4_背景 { get => ById<ImageElm>("Wj4.背景"); }
			public StateElm Wj4_功能按钮 { get => ById<StateElm>("Wj4.功能按钮"); }
			public ButtonGElm Wj4_功能按钮_运行软件 { get => ById<ButtonGElm>("Wj4.功能按钮.运行软件"); }
			public ButtonGElm Wj4_功能按钮_取消下载 { get => ById<ButtonGElm>("Wj4.功能按钮.取消下载"); }
			public ButtonGElm Wj4_功能按钮_立即下载 { get => ById<ButtonGElm>("Wj4.功能按钮.立即下载"); }
			public MetadataElm Wj4_下载样式 { get => ById<MetadataElm>("Wj4.下载样式"); }

			public GElm Wj5 { get => ById<GElm>("Wj5"); }
			public ImageElm Wj5_背景 { get => ById<ImageElm>("Wj5.背景"); }
			public StateElm Wj5_功能按钮 { get => ById<StateElm>("Wj5.功能按钮"); }
			public ButtonGElm Wj5_功能按钮_运行软件 { get => ById<ButtonGElm>("Wj5.功能按钮.运行软件"); }
			public ButtonGElm Wj5_功能按钮_取消下载 { get => ById<ButtonGElm>("Wj5.功能按钮.取消下载"); }
			public ButtonGElm Wj5_功能按钮_立即下载 { get => ById<ButtonGElm>("Wj5.功能按钮.立即下载"); }
			public MetadataElm Wj5_下载样式 { get => ById<MetadataElm>("Wj5.下载样式"); }

			public GElm Wj6 { get => ById<GElm>("Wj6"); }
			public ImageElm Wj6_背景 { get => ById<ImageElm>("Wj6.背景"); }
			public StateElm Wj6_功能按钮 { get => ById<StateElm>("Wj6.功能按钮"); }
			public ButtonGElm Wj6_功能按钮_运行软件 { get => ById<ButtonGElm>("Wj6.功能按钮.运行软件"); }
			public ButtonGElm Wj6_功能按钮_取消下载 { get => ById<ButtonGElm>("Wj6.功能按钮.取消下载"); }
			public ButtonGElm Wj6_功能按钮_立即下载 { get => ById<ButtonGElm>("Wj6.功能按钮.立即下载"); }
			public MetadataElm Wj6_下载样式 { get => ById<MetadataElm>("Wj6.下载样式"); }

			public GElm Wj1A { get => ById<GElm>("Wj1A"); }
			public ImageElm Wj1A_背景 { get => ById<ImageElm>("Wj1A.背景"); }
			public StateElm Wj1A_功能按钮 { get => ById<StateElm>("Wj1A.功能按钮"); }
			public ButtonGElm Wj1A_功能按钮_运行软件 { get => ById<ButtonGElm>("Wj1A.功能按钮.运行软件"); }
			public ButtonGElm Wj1A_功能按钮_取消下载 { get => ById<ButtonGElm>("Wj1A.功能按钮.取消下载"); }
			public ButtonGElm Wj1A_功能按钮_立即下载 { get => ById<ButtonGElm>("Wj1A.功能按钮.立即下载"); }
			public MetadataElm Wj1A_下载样式 { get => ById<MetadataElm>("Wj1A.下载样式"); }

			public GElm Wj1B { get => ById<GElm>("Wj1B"); }
			public ImageElm Wj1B_背景 { get => ById<ImageElm>("Wj1B.背景"); }
			public StateElm Wj1B_功能按钮 { get => ById<StateElm>("Wj1B.功能按钮"); }
			public ButtonGElm Wj1B_功能按钮_运行软件 { get => ById<ButtonGElm>("Wj1B.功能按钮.运行软件"); }
			public ButtonGElm Wj1B_功能按钮_取消下载 { get => ById<ButtonGElm>("Wj1B.功能按钮.取消下载"); }
			public ButtonGElm Wj1B_功能按钮_立即下载 { get => ById<ButtonGElm>("Wj1B.功能按钮.立即下载"); }
			public MetadataElm Wj1B_下载样式 { get => ById<MetadataElm>("Wj1B.下载样式"); }

			/// <summary>
			/// All eight Wj ids, including Wj1A and Wj1B, get a plain ProductElm. The per-tile
			/// properties above reach into those elements by dotted path.
			/// </summary>
			protected override PkElm BuildSub(SubBuilder bb)
			{
				switch (bb.Id)
				{
					case "Wj1" : return new ProductElm(bb);
					case "Wj2" : return new ProductElm(bb);
					case "Wj3" : return new ProductElm(bb);
					case "Wj4" : return new ProductElm(bb);
					case "Wj5" : return new ProductElm(bb);
					case "Wj6" : return new ProductElm(bb);
					case "Wj1A" : return new ProductElm(bb);
					case "Wj1B" : return new ProductElm(bb);
				}
				return base.BuildSub(bb);
			}
			public WqElm(SubBuilder bb) : base(bb) {}
		}//WqElm

		/// <summary>
		/// Page with two product tiles, Xj1 and Xj2, laid out the same way as the Wj tiles.
		/// </summary>
		public class XqElm : GElm
		{
			public ImageElm 背景 { get => ById<ImageElm>("背景"); }

			public GElm Xj1 { get => ById<GElm>("Xj1"); }
			public ImageElm Xj1_背景 { get => ById<ImageElm>("Xj1.背景"); }
			public StateElm Xj1_功能按钮 { get => ById<StateElm>("Xj1.功能按钮"); }
			public ButtonGElm Xj1_功能按钮_运行软件 { get => ById<ButtonGElm>("Xj1.功能按钮.运行软件"); }
			public ButtonGElm Xj1_功能按钮_取消下载 { get => ById<ButtonGElm>("Xj1.功能按钮.取消下载"); }
			public ButtonGElm Xj1_功能按钮_立即下载 { get => ById<ButtonGElm>("Xj1.功能按钮.立即下载"); }
			public MetadataElm Xj1_下载样式 { get => ById<MetadataElm>("Xj1.下载样式"); }

			public GElm Xj2 { get => ById<GElm>("Xj2"); }
			public ImageElm Xj2_背景 { get => ById<ImageElm>("Xj2.背景"); }
			public StateElm Xj2_功能按钮 { get => ById<StateElm>("Xj2.功能按钮"); }
			public ButtonGElm Xj2_功能按钮_运行软件 { get => ById<ButtonGElm>("Xj2.功能按钮.运行软件"); }
			public ButtonGElm Xj2_功能按钮_取消下载 { get => ById<ButtonGElm>("Xj2.功能按钮.取消下载"); }
			public ButtonGElm Xj2_功能按钮_立即下载 { get => ById<ButtonGElm>("Xj2.功能按钮.立即下载"); }
			public MetadataElm Xj2_下载样式 { get => ById<MetadataElm>("Xj2.下载样式"); }

			/// <summary>
			/// Both Xj tiles are built as ProductElm. Any other id under this page uses the base
			/// builder.
			/// </summary>
			protected override PkElm BuildSub(SubBuilder bb)
			{
				switch (bb.Id)
				{
					case "Xj1" : return new ProductElm(bb);
					case "Xj2" : return new ProductElm(bb);
				}
				return base.BuildSub(bb);
			}
			public XqElm(SubBuilder bb) : base(bb) {}
		}//XqElm

		/// <summary>
		/// Page with three product tiles, Yj1 to Yj3, laid out the same way as the Wj tiles.
		/// </summary>
		public class YqElm : GElm
		{
			public ImageElm 背景 { get => ById<ImageElm>("背景"); }

			public GElm Yj1 { get => ById<GElm>("Yj1"); }
			public ImageElm Yj1_背景 { get => ById<ImageElm>("Yj1.背景"); }
			public StateElm Yj1_功能按钮 { get => ById<StateElm>("Yj1.功能按钮"); }
			public ButtonGElm Yj1_功能按钮_运行软件 { get => ById<ButtonGElm>("Yj1.功能按钮.运行软件"); }
			public ButtonGElm Yj1_功能按钮_取消下载 { get => ById<ButtonGElm>("Yj1.功能按钮.取消下载"); }
			public ButtonGElm Yj1_功能按钮_立即下载 { get => ById<ButtonGElm>("Yj1.功能按钮.立即下载"); }
			public MetadataElm Yj1_下载样式 { get => ById<MetadataElm>("Yj1.下载样式"); }

			public GElm Yj2 { get => ById<GElm>("Yj2"); }
			public ImageElm Yj2_背景 { get => ById<ImageElm>("Yj2.背景"); }
			public StateElm Yj2_功能按钮 { get => ById<StateElm>("Yj2.功能按钮"); }
			public ButtonGElm Yj2_功能按钮_运行软件 { get => ById<ButtonGElm>("Yj2.功能按钮.运行软件"); }
			public ButtonGElm Yj2_功能按钮_取消下载 { get => ById<ButtonGElm>("Yj2.功能按钮.取消下载"); }
			public ButtonGElm Yj2_功能按钮_立即下载 { get => ById<ButtonGElm>("Yj2.功能按钮.立即下载"); }
			public MetadataElm Yj2_下载样式 { get => ById<MetadataElm>("Yj2.下载样式"); }

			public GElm Yj3 { get => ById<GElm>("Yj3"); }
			public ImageElm Yj3_背景 { get => ById<ImageElm>("Yj3.背景"); }
			public StateElm Yj3_功能按钮 { get => ById<StateElm>("Yj3.功能按钮"); }
			public ButtonGElm Yj3_功能按钮_运行软件 { get => ById<ButtonGElm>("Yj3.功能按钮.运行软件"); }
			public ButtonGElm Yj3_功能按钮_取消下载 { get => ById<ButtonGElm>("Yj3.功能按钮.取消下载"); }
			public ButtonGElm Yj3_功能按钮_立即下载 { get => ById<ButtonGElm>("Yj3.功能按钮.立即下载"); }
			public MetadataElm Yj3_下载样式 { get => ById<MetadataElm>("Yj3.下载样式"); }

			/// <summary>
			/// Each of the three Yj tiles is built as ProductElm. Unmatched ids use the base
			/// builder.
			/// </summary>
			protected override PkElm BuildSub(SubBuilder bb)
			{
				switch (bb.Id)
				{
					case "Yj1" : return new ProductElm(bb);
					case "Yj2" : return new ProductElm(bb);
					case "Yj3" : return new ProductElm(bb);
				}
				return base.BuildSub(bb);
			}
			public YqElm(SubBuilder bb) : base(bb) {}
		}//YqElm

		/// <summary>
		/// Typed accessors for an overlay made of a 遮罩 image and an 操作状态 state with two groups, 激活
		/// and 提示. The class adds no behaviour of its own.
		/// </summary>
		public class Activate : GElm
		{
			public ImageElm 遮罩 { get => ById<ImageElm>("遮罩"); }
			public StateElm 操作状态 { get => ById<StateElm>("操作状态"); }

			/// <summary>
			/// The 激活 group has two payment groups, each with a three-image 状态 state and a 二维码
			/// metadata element, plus product images and trial, card and close buttons.
			/// </summary>
			public GElm 操作状态_激活 { get => ById<GElm>("操作状态.激活"); }
			public ImageElm 操作状态_激活_背景 { get => ById<ImageElm>("操作状态.激活.背景"); }
			public GElm 操作状态_激活_支付宝 { get => ById<GElm>("操作状态.激活.支付宝"); }
			public StateElm 操作状态_激活_支付宝_状态 { get => ById<StateElm>("操作状态.激活.支付宝.状态"); }
			public ImageElm 操作状态_激活_支付宝_状态_获取失败 { get => ById<ImageElm>("操作状态.激活.支付宝.状态.获取失败"); }
			public ImageElm 操作状态_激活_支付宝_状态_正在获取 { get => ById<ImageElm>("操作状态.激活.支付宝.状态.正在获取"); }
			public ImageElm 操作状态_激活_支付宝_状态_正在激活 { get => ById<ImageElm>("操作状态.激活.支付宝.状态.正在激活"); }
			public MetadataElm 操作状态_激活_支付宝_二维码 { get => ById<MetadataElm>("操作状态.激活.支付宝.二维码"); }
			public GElm 操作状态_激活_微信 { get => ById<GElm>("操作状态.激活.微信"); }
			public StateElm 操作状态_激活_微信_状态 { get => ById<StateElm>("操作状态.激活.微信.状态"); }
			public ImageElm 操作状态_激活_微信_状态_获取失败 { get => ById<ImageElm>("操作状态.激活.微信.状态.获取失败"); }
			public ImageElm 操作状态_激活_微信_状态_正在获取 { get => ById<ImageElm>("操作状态.激活.微信.状态.正在获取"); }
			public ImageElm 操作状态_激活_微信_状态_正在激活 { get => ById<ImageElm>("操作状态.激活.微信.状态.正在激活"); }
			public MetadataElm 操作状态_激活_微信_二维码 { get => ById<MetadataElm>("操作状态.激活.微信.二维码"); }
			/// <summary>
			/// 产品 is a state element with one image per product id: PWj1 to PWj6, plus PWj1A and
			/// PWj1B.
			/// </summary>
			public StateElm 操作状态_激活_产品 { get => ById<StateElm>("操作状态.激活.产品"); }
			public ImageElm 操作状态_激活_产品_PWj1 { get => ById<ImageElm>("操作状态.激活.产品.PWj1"); }
			public ImageElm 操作状态_激活_产品_PWj1A { get => ById<ImageElm>("操作状态.激活.产品.PWj1A"); }
			public ImageElm 操作状态_激活_产品_PWj1B { get => ById<ImageElm>("操作状态.激活.产品.PWj1B"); }
			public ImageElm 操作状态_激活_产品_PWj2 { get => ById<ImageElm>("操作状态.激活.产品.PWj2"); }
			public ImageElm 操作状态_激活_产品_PWj3 { get => ById<ImageElm>("操作状态.激活.产品.PWj3"); }
			public ImageElm 操作状态_激活_产品_PWj4 { get => ById<ImageElm>("操作状态.激活.产品.PWj4"); }
			public ImageElm 操作状态_激活_产品_PWj5 { get => ById<ImageElm>("操作状态.激活.产品.PWj5"); }
			public ImageElm 操作状态_激活_产品_PWj6 { get => ById<ImageElm>("操作状态.激活.产品.PWj6"); }
			public ButtonGElm 操作状态_激活_试用 { get => ById<ButtonGElm>("操作状态.激活.试用"); }
			public ButtonGElm 操作状态_激活_激活卡 { get => ById<ButtonGElm>("操作状态.激活.激活卡"); }
			public ButtonGElm 操作状态_激活_关闭 { get => ById<ButtonGElm>("操作状态.激活.关闭"); }

			/// <summary>
			/// The 提示 group offers activate, free-trial and close buttons over its own background.
			/// </summary>
			public GElm 操作状态_提示 { get => ById<GElm>("操作状态.提示"); }
			public ImageElm 操作状态_提示_背景 { get => ById<ImageElm>("操作状态.提示.背景"); }
			public ButtonGElm 操作状态_提示_立即激活 { get => ById<ButtonGElm>("操作状态.提示.立即激活"); }
			public ButtonGElm 操作状态_提示_免费试用 { get => ById<ButtonGElm>("操作状态.提示.免费试用"); }
			public ButtonGElm 操作状态_提示_关闭 { get => ById<ButtonGElm>("操作状态.提示.关闭"); }

			public Activate(SubBuilder bb) : base(bb) {}
		}
	}//MainElm
}
