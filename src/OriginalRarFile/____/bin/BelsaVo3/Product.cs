/*
 * Shows one installable product as a card that reads its install state from the Windows Uninstall
 * registry key. It loads its picture and QR image from a local resource cache or the server, and
 * asks the server whether a newer version exists. The text of btn功能1 works as the card's state:
 * the Click handler dispatches on it, and the TextChanged handler picks the tooltip from it.
 * Install, update and cancel all go through an Installer, which reports progress back through
 * ShowCopyCount and SetCancel.
 */
using BelsaVo.Wf.DzSetup;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace BelsaVo.Wf.DzSetup
{
	/// <summary>
	/// Each instance has its own PageService, with itself as MessageUI. Display, DisplayError and
	/// DisplayOK only write to the console.
	/// </summary>
	public class Product : UserControl, IDisplayBox, IIntallerDisplayBox
	{
		private IContainer components;

		private Label lbl产品名称;

		private PictureBox pb图标;

		private Label lbl简介;

		public Button btn功能1;

		private ProgressBar pb进度;

		private PictureBox pb二维码;

		private Label lbl册号;

		private PkElm productElm;

		private string productName;

		private string productVersion;

		private string newVersion;

		private string installLocation;

		/// <summary>
		/// When present, this key is the Uninstall entry opened read-only in the constructor, and
		/// the product name is the subkey name.
		/// </summary>
		private RegistryKey productRegistryKey;

		private string r图片;

		private string r二维码;

		private Color focusColor = Color.FromArgb(240, 240, 240);

		private Installer installer;

		private Mutex mutex;

		private ToolTip toolTip;

		/// <summary>
		/// Starts as true and is cleared only in CreateMessages, for an installed "Wj" product
		/// whose Config.xml has both authentication codes.
		/// </summary>
		private bool is试用版 = true;

		public PageService Page
		{
			get;
			set;
		}

		public bool Is已安装软件
		{
			get;
			private set;
		}

		public string DisplayName
		{
			get;
			private set;
		}

		public string ProductKey
		{
			get;
			set;
		}

		/// <summary>
		/// The product counts as installed only when its Uninstall entry has an InstallLocation
		/// that contains "&lt;ProductKey&gt;.exe". "Dt" and "Wn" fall back to a second, fixed
		/// Uninstall entry when the one named after productName is missing.
		/// </summary>
		public Product(PkElm productElm)
		{
			InitializeComponent();
			this.Page = new PageService(this)
			{
				MessageUI = this
			};
			this.toolTip = new ToolTip()
			{
				IsBalloon = true,
				AutoPopDelay = 10000
			};
			this.productElm = productElm;
			this.ProductKey = productElm.NodeName;
			this.productName = productElm.Key;
			this.DisplayName = productElm.Attr("DisplayName");
			this.r图片 = productElm.Attr("产品图片");
			this.r二维码 = productElm.Attr("二维码");
			string str = string.Concat("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\", this.productName);
			this.productRegistryKey = Registry.LocalMachine.OpenSubKey(str, false);
			if (this.productRegistryKey != null)
			{
				this.productVersion = this.productRegistryKey.GetValue("DisplayVersion") as string;
				this.installLocation = this.productRegistryKey.GetValue("InstallLocation") as string;
				this.Is已安装软件 = (this.installLocation == null ? false : File.Exists(string.Format("{0}\\{1}.exe", this.installLocation, this.ProductKey)));
			}
			else if (this.ProductKey == "Dt")
			{
				str = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\丹朱棋艺教学系统";
				this.productRegistryKey = Registry.LocalMachine.OpenSubKey(str, false);
				if (this.productRegistryKey != null)
				{
					this.productVersion = this.productRegistryKey.GetValue("DisplayVersion") as string;
					this.installLocation = this.productRegistryKey.GetValue("InstallLocation") as string;
					this.Is已安装软件 = (this.installLocation == null ? false : File.Exists(string.Format("{0}\\{1}.exe", this.installLocation, this.ProductKey)));
				}
			}
			else if (this.ProductKey == "Wn")
			{
				str = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\丹朱围棋在线教学平台";
				this.productRegistryKey = Registry.LocalMachine.OpenSubKey(str, false);
				if (this.productRegistryKey != null)
				{
					this.productVersion = this.productRegistryKey.GetValue("DisplayVersion") as string;
					this.installLocation = this.productRegistryKey.GetValue("InstallLocation") as string;
					this.Is已安装软件 = (this.installLocation == null ? false : File.Exists(string.Format("{0}\\{1}.exe", this.installLocation, this.ProductKey)));
				}
			}
			// The handlers are attached before CreateMessages runs, because CreateMessages can
			// change the button text and the tooltip must follow that change.
			this.btn功能1.Click += new EventHandler(this.btn功能1_Click);
			this.btn功能1.TextChanged += new EventHandler(this.btn功能1_TextChanged);
			// Called directly so the tooltip matches the designer's initial text "立即安装".
			this.btn功能1_TextChanged(null, EventArgs.Empty);
			this.CreateMessages();
			// Without a QR image, the button is enabled only if this process could create the
			// named mutex, which means no other process currently holds it. On a failed first
			// attempt, the handle is closed and one retry is made after one second. The handle is
			// closed either way, so it is only a probe.
			if (string.IsNullOrEmpty(this.r二维码))
			{
				bool flag = false;
				this.mutex = new Mutex(false, string.Concat(BelsaVo.Gbl.ProductKey, "_Installer_", this.ProductKey), out flag);
				if (!flag)
				{
					this.mutex.Close();
					Thread.Sleep(1000);
					this.mutex = new Mutex(false, string.Concat(BelsaVo.Gbl.ProductKey, "_Installer_", this.ProductKey), out flag);
				}
				this.mutex.Close();
				this.btn功能1.Enabled = flag;
			}
			else
			{
				this.btn功能1.Visible = false;
				this.lbl册号.Visible = false;
			}
			// Child controls receive their own MouseEnter and MouseLeave events. The leave handler
			// therefore resets the colour only when the pointer has really left the card's client
			// area, not just moved onto a sibling control.
			EventHandler enterHandler = (object a, EventArgs b) => {
				this.BackColor = focusColor;
			};
			EventHandler leaveHandler = (object a, EventArgs b) => {
				Point point = base.PointToClient(Control.MousePosition);
				if (!base.ClientRectangle.Contains(point))
				{
					this.BackColor = Color.White;
				}
			};
			foreach (Control control in base.Controls)
			{
				control.MouseEnter += enterHandler;
				control.MouseLeave += leaveHandler;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Any text other than the four listed states does nothing.
		/// </summary>
		private void btn功能1_Click(object sender, EventArgs e)
		{
			string text = this.btn功能1.Text;
			if (text != null)
			{
				if (text == "立即安装")
				{
					this.Run立即安装();
					return;
				}
				if (text == "更新软件")
				{
					this.Run更新软件();
					return;
				}
				if (text == "运行软件")
				{
					this.Run运行软件();
					return;
				}
				if (text == "取消")
				{
					this.Run取消();
					return;
				}
			}
		}

		/// <summary>
		/// Handles the "立即安装" tooltip three ways: "Wn" gets one message, "Dt" another, and every
		/// other key a third. "运行软件" shows a tooltip only for a "Wj" trial, and otherwise the
		/// tooltip is cleared.
		/// </summary>
		private void btn功能1_TextChanged(object sender, EventArgs e)
		{
			string text = this.btn功能1.Text;
			if (text != null)
			{
				if (text == "立即安装")
				{
					if (this.ProductKey == "Wn")
					{
						this.toolTip.SetToolTip(this.btn功能1, "快来加入棋士大家庭吧，现在加入即送15天免费使用时间。");
					}
					else if (this.ProductKey != "Dt")
					{
						this.toolTip.SetToolTip(this.btn功能1, "此软件可免费使用部分内容，输入激活码成为正式版，没有时间限制。");
					}
					else
					{
						this.toolTip.SetToolTip(this.btn功能1, "此软件仅适合教师使用，如果是学生用户请勿安装此软件！");
					}
				}
				else if (text == "更新软件")
				{
					this.toolTip.SetToolTip(this.btn功能1, string.Concat("当前版本：", this.productVersion, "\r\n最新版本：", this.newVersion));
				}
				else if (text != "运行软件")
				{
					if (text == "取消")
					{
						this.toolTip.RemoveAll();
						return;
					}
				}
				else if (this.ProductKey.StartsWith("Wj") && this.is试用版)
				{
					this.toolTip.SetToolTip(this.btn功能1, "此版本为试用版，可试用软件部分内容。输入激活码成为正式版，没有时间限制。");
					return;
				}
				else
				{
					this.toolTip.RemoveAll();
				}
			}
		}

		/// <summary>
		/// For a "Wj" key the remainder after the first two characters becomes the volume label, so
		/// "Wj1B" shows "册号：1B". The assignment inside the if also sets lbl册号's visibility.
		/// </summary>
		private void CreateMessages()
		{
			PkElm pkElm;
			this.lbl产品名称.Text = this.DisplayName;
			this.lbl简介.Text = this.productElm.Attr("Introduce");
			if (this.Is已安装软件 && this.ProductKey.StartsWith("Wj"))
			{
				string str = string.Concat(Ad.CompanyPath, "\\", this.productName, "\\Config.xml");
				if (File.Exists(str))
				{
					pkElm = PkElm.LoadAsReadOnly(str)["Authentication"];
					this.is试用版 = pkElm == null || !pkElm.HasAttr("ProductCode") || !pkElm.HasAttr("RegistedCode");
				}
			}
			if (this.lbl册号.Visible = this.ProductKey.StartsWith("Wj"))
			{
				this.lbl册号.Text = string.Concat("册号：", this.ProductKey.Substring(2));
			}
			if (this.r二维码 != null)
			{
				this.pb二维码.Visible = true;
				this.btn功能1.Visible = false;
				// If the image is cached locally, it is loaded at once. Otherwise it is fetched,
				// saved to app data if still missing, and then loaded from the cache by key.
				if (Res8.IsExists(this.r二维码))
				{
					this.pb二维码.Image = ResItem.Create<ResBmpItem>((ResKey)this.r二维码);
				}
				else
				{
					SuData suDatum = new SuData(this.Page)
					{
						请求完成时自动关闭 = new bool?(true)
					};
					suDatum.Query获取资源8(this.r二维码, (SuData.Pk获取资源8 rv) => {
						if (!Res8.IsExists(this.r二维码))
						{
							Res8.SaveFileToAppData(this.r二维码, rv.字节内容);
						}
						this.pb二维码.Image = ResItem.Create<ResBmpItem>((ResKey)this.r二维码);
					}, null);
				}
			}
			else if (this.Is已安装软件)
			{
				// Sets the running state first. The asynchronous update check may switch the text
				// to "更新软件" later, and it sets newVersion before changing the text, so the update
				// tooltip can show that version.
				this.btn功能1.Text = "运行软件";
				SuData suDatum1 = new SuData(this.Page)
				{
					请求完成时自动关闭 = new bool?(true)
				};
				suDatum1.Query更新检测V2(this.ProductKey, this.productVersion, (SuData.Pk更新检测V2 rv) => {
					if (rv.类型 != null)
					{
						this.newVersion = rv.Version;
						this.btn功能1.Text = "更新软件";
					}
				}, null);
			}
			// The early return after starting the fetch only skips the synchronous load, because
			// the callback sets the image itself.
			if (this.r图片 != null)
			{
				if (!Res8.IsExists(this.r图片))
				{
					SuData suDatum2 = new SuData(this.Page)
					{
						请求完成时自动关闭 = new bool?(true)
					};
					suDatum2.Query获取资源8(this.r图片, (SuData.Pk获取资源8 rv) => {
						if (!Res8.IsExists(this.r图片))
						{
							Res8.SaveFileToAppData(this.r图片, rv.字节内容);
						}
						this.pb图标.Image = ResItem.Create<ResBmpItem>((ResKey)this.r图片);
					}, null);
					return;
				}
				this.pb图标.Image = ResItem.Create<ResBmpItem>((ResKey)this.r图片);
			}
		}

		public void Display(string msg)
		{
			Console.WriteLine(msg);
		}

		public void DisplayError(string msg)
		{
			Console.WriteLine(msg);
		}

		public void DisplayOK(string lastMsg)
		{
			Console.WriteLine(lastMsg);
		}

		private void InitializeComponent()
		{
			this.lbl产品名称 = new Label();
			this.pb图标 = new PictureBox();
			this.lbl简介 = new Label();
			this.btn功能1 = new Button();
			this.pb进度 = new ProgressBar();
			this.pb二维码 = new PictureBox();
			this.lbl册号 = new Label();
			((ISupportInitialize)this.pb图标).BeginInit();
			((ISupportInitialize)this.pb二维码).BeginInit();
			base.SuspendLayout();
			this.lbl产品名称.AutoSize = true;
			this.lbl产品名称.Font = new System.Drawing.Font("宋体", 14.25f, FontStyle.Bold, GraphicsUnit.Point, 134);
			this.lbl产品名称.Location = new System.Drawing.Point(137, 7);
			this.lbl产品名称.Name = "lbl产品名称";
			this.lbl产品名称.Size = new System.Drawing.Size(253, 19);
			this.lbl产品名称.TabIndex = 1;
			this.lbl产品名称.Text = "丹朱围棋教室III-启蒙篇下";
			this.pb图标.Location = new System.Drawing.Point(3, 2);
			this.pb图标.Name = "pb图标";
			this.pb图标.Size = new System.Drawing.Size(128, 80);
			this.pb图标.SizeMode = PictureBoxSizeMode.CenterImage;
			this.pb图标.TabIndex = 3;
			this.pb图标.TabStop = false;
			this.lbl简介.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.lbl简介.Font = new System.Drawing.Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.lbl简介.ForeColor = Color.Gray;
			this.lbl简介.Location = new System.Drawing.Point(137, 30);
			this.lbl简介.Name = "lbl简介";
			this.lbl简介.Size = new System.Drawing.Size(343, 38);
			this.lbl简介.TabIndex = 1;
			this.lbl简介.Text = "适合25级-20级学习围棋的小朋友\r\n包括围棋启蒙阶段的内容\r\n适合学习";
			this.lbl简介.TextAlign = ContentAlignment.MiddleLeft;
			this.btn功能1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btn功能1.BackColor = SystemColors.Control;
			this.btn功能1.FlatStyle = FlatStyle.System;
			this.btn功能1.Font = new System.Drawing.Font("宋体", 14.25f, FontStyle.Bold, GraphicsUnit.Point, 134);
			this.btn功能1.Location = new System.Drawing.Point(490, 47);
			this.btn功能1.Name = "btn功能1";
			this.btn功能1.Size = new System.Drawing.Size(106, 34);
			this.btn功能1.TabIndex = 4;
			this.btn功能1.Text = "立即安装";
			this.btn功能1.UseVisualStyleBackColor = false;
			this.pb进度.Location = new System.Drawing.Point(137, 71);
			this.pb进度.Name = "pb进度";
			this.pb进度.Size = new System.Drawing.Size(345, 10);
			this.pb进度.TabIndex = 7;
			this.pb进度.Visible = false;
			this.pb二维码.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right);
			this.pb二维码.Location = new System.Drawing.Point(505, 3);
			this.pb二维码.Name = "pb二维码";
			this.pb二维码.Size = new System.Drawing.Size(80, 80);
			this.pb二维码.TabIndex = 8;
			this.pb二维码.TabStop = false;
			this.pb二维码.Visible = false;
			this.lbl册号.BackColor = Color.Transparent;
			this.lbl册号.Font = new System.Drawing.Font("宋体", 12f, FontStyle.Bold);
			this.lbl册号.Location = new System.Drawing.Point(490, 23);
			this.lbl册号.Name = "lbl册号";
			this.lbl册号.Size = new System.Drawing.Size(105, 19);
			this.lbl册号.TabIndex = 1;
			this.lbl册号.Text = "册号：1B";
			this.lbl册号.TextAlign = ContentAlignment.MiddleCenter;
			base.AutoScaleDimensions = new SizeF(8f, 16f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.White;
			this.BorderStyle = BorderStyle.FixedSingle;
			base.Controls.Add(this.pb进度);
			base.Controls.Add(this.lbl简介);
			base.Controls.Add(this.lbl册号);
			base.Controls.Add(this.lbl产品名称);
			base.Controls.Add(this.pb图标);
			base.Controls.Add(this.btn功能1);
			base.Controls.Add(this.pb二维码);
			base.Font = new System.Drawing.Font("宋体", 12f);
			base.Margin = new System.Windows.Forms.Padding(4);
			base.Name = "Product";
			base.RightToLeft = RightToLeft.No;
			base.Size = new System.Drawing.Size(598, 84);
			((ISupportInitialize)this.pb图标).EndInit();
			((ISupportInitialize)this.pb二维码).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// Highlights the card while the pointer is over it. The leave handling below clears the
		/// highlight.
		/// </summary>
		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			this.BackColor = this.focusColor;
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			if (!base.ClientRectangle.Contains(base.PointToClient(Control.MousePosition)))
			{
				this.BackColor = Color.White;
				base.OnMouseLeave(e);
			}
		}

		/// <summary>
		/// Asks the user to confirm. On "Yes" it stops the installer and restores the button state
		/// that came before the operation: "更新软件" if the product is installed, otherwise "立即安装".
		/// </summary>
		private void Run取消()
		{
			string str = (this.Is已安装软件 ? "正在更新软件，是否取消？" : "正在安装软件，是否取消？");
			string str1 = (this.Is已安装软件 ? "正在更新软件..." : "正在安装软件...");
			if (MessageBox.Show(str, str1, MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				this.installer.Stop();
				this.btn功能1.Text = (this.Is已安装软件 ? "更新软件" : "立即安装");
				this.pb进度.Visible = false;
			}
		}

		/// <summary>
		/// If the Installer cannot start, as reported through its out flag, the button is disabled.
		/// Otherwise the text becomes "取消", so a second click cancels, and completion switches it
		/// to "运行软件".
		/// </summary>
		public void Run立即安装()
		{
			bool flag = false;
			if (this.ProductKey == "Dt" && MessageBox.Show("本软件为老师使用的围棋教学辅助工具。如果您是学生，请不要安装此软件。\r\n确定继续安装吗？", "安装提示", MessageBoxButtons.YesNo) == DialogResult.No)
			{
				return;
			}
			this.installer = new Installer(this, out flag);
			if (!flag)
			{
				this.btn功能1.Enabled = false;
				return;
			}
			this.btn功能1.Text = "取消";
			this.pb进度.Visible = true;
			this.installer.Start_Install(() => {
				this.btn功能1.Text = "运行软件";
				this.btn功能1.Enabled = true;
			});
		}

		/// <summary>
		/// Refuses to update while a process named after ProductKey is running, which is the same
		/// name as the exe checked in the constructor. For "Dt" and "Wn", the install is started
		/// from inside the UpgradeForm step rather than directly.
		/// </summary>
		private void Run更新软件()
		{
			Process[] processArray = Process.GetProcessesByName(this.ProductKey);
			if ((int)processArray.Length >= 1)
			{
				MessageBox.Show("程序正在运行，请退出程序后再运行更新！");
				this.btn功能1.Enabled = true;
				return;
			}
			bool flag = false;
			this.installer = new Installer(this, out flag);
			if (!flag)
			{
				this.btn功能1.Enabled = false;
				return;
			}
			this.btn功能1.Text = "取消";
			this.pb进度.Visible = true;
			if (this.ProductKey == "Dt")
			{
				UpgradeForm.RunDt2St(this, () => this.installer.Start_Install(() => {
					this.btn功能1.Text = "运行软件";
					this.btn功能1.Enabled = true;
				}));
				return;
			}
			if (this.ProductKey == "Wn")
			{
				UpgradeForm.RunWn2St(this, () => this.installer.Start_Install(() => {
					this.btn功能1.Text = "运行软件";
					this.btn功能1.Enabled = true;
				}));
				return;
			}
			this.installer.Start_Install(() => {
				this.btn功能1.Text = "运行软件";
				this.btn功能1.Enabled = true;
			});
		}

		/// <summary>
		/// Launches the product through its shortcut, named "&lt;productName&gt;.lnk", on the
		/// all-users desktop. It then waits half a second and minimizes this form, and any
		/// exception is ignored.
		/// </summary>
		public void Run运行软件()
		{
			try
			{
				string str = string.Concat(new string[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), "\\", this.productName, ".lnk" });
				Process.Start(str);
				Thread.Sleep(500);
				base.FindForm().WindowState = FormWindowState.Minimized;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Clamps the value because a ProgressBar throws when Value exceeds Maximum. For example, a
		/// total of 100 with 120 copied shows 100.
		/// </summary>
		public void ShowCopyCount(int 总数, int 已复制数)
		{
			this.pb进度.Maximum = 总数;
			this.pb进度.Value = (已复制数 < 总数 ? 已复制数 : 总数);
		}

		public void SetCancel(bool Is允许取消)
		{
			this.btn功能1.Enabled = Is允许取消;
		}

		public void ShowMsg(string msg)
		{
		}

		public void ShowError(string error)
		{
			Invoker.RunWorker(() => MessageBox.Show(error));
		}
	}
}
