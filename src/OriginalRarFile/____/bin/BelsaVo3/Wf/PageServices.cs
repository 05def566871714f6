/*
 * Gives a WinForms control its PageService by resolving the control's PageConfigElm and by
 * supplying a timer and a tooltip that belong to the service's container. Config lookup takes the
 * first source that exists, in this order: the control itself as IConfigElm, then an embedded
 * resource named after its type, then a matching node under GblRes.GeneralRoot, and finally an
 * empty config. Cursor and Res are created even when GeneralRoot is null and no config is
 * resolved.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelsaVo;

namespace BelsaVo.Wf
{
	public class PageService : PageServiceBase
	{
		private ToolTip toolTip;

		public Control Owner
		{
			get;
			private set;
		}

		/// <summary>
		/// Falls back in order: an explicitly set name, then Config.Key, then the owner's control
		/// name, then its type name.
		/// </summary>
		public override string Name
		{
			get
			{
				if (base.Name != null)
				{
					return base.Name;
				}
				if (this.Config != null)
				{
					return this.Config.Key;
				}
				if (!string.IsNullOrEmpty(this.Owner.Name))
				{
					return this.Owner.Name;
				}
				return BelsaVo.Gbl.GetTypeName(this.Owner);
			}
			protected set
			{
				base.Name = value;
			}
		}

		public PageService(Control owner)
		{
			this.Owner = owner;
			if (BelsaVo.GblRes.GeneralRoot != null)
			{
				string name = this.Owner.GetType().Name;
				if (this.Owner is IConfigElm)
				{
					this.Config = ((IConfigElm)this.Owner).ConfigElm;
				}
				else
				{
					string str = this.Owner.GetType().FullName;
					string fullName = str;
					// Drops the default namespace and its dot. For example, with default namespace
					// "BelsaVo", "BelsaVo.Wf.Foo" becomes "Wf.Foo", and the prefix becomes "Wf". A
					// type directly in that namespace has a fullName equal to its name, so the
					// prefix is "Global".
					if (fullName.StartsWith(BelsaVo.Gbl.DefaultNamespace))
					{
						fullName = fullName.Substring(BelsaVo.Gbl.DefaultNamespace.Length + 1);
					}
					Assembly module = BelsaVo.Gbl.MainForm.GetType().Module.Assembly;
					Stream manifestResourceStream = module.GetManifestResourceStream(str);
					if (manifestResourceStream != null)
					{
						this.Config = PageConfigElm.FromStream(manifestResourceStream);
						this.Config.SetAttr("FullName", fullName);
					}
					else
					{
						PageConfigElm genConfigs = BelsaVo.GblRes.GeneralRoot;
						string prefix = (fullName.Length > name.Length ? fullName.Substring(0, fullName.Length - name.Length - 1) : "Global");
						if (prefix != null)
						{
							// SingleOrDefault throws when more than one group has the same Prefix,
							// and when more than one node matches below.
							genConfigs = genConfigs.SingleOrDefault<PageConfigElm>((PageConfigElm p) => p.Attr("Prefix") == prefix);
						}
						if (genConfigs != null)
						{
							// A node matches on an exact FullName or as a dotted suffix, so node
							// "Foo" matches "Wf.Foo" but not "Wf.XFoo".
							this.Config = genConfigs.SingleOrDefault<PageConfigElm>((PageConfigElm p) => {
								if (p.FullName == fullName)
								{
									return true;
								}
								return fullName.EndsWith("." + p.FullName);
							});
						}
						if (this.Config == null && prefix != "Global")
						{
							Console.WriteLine(string.Concat("警告：创建页面 ", name, " 时没有找到 Config 的配置节点"));
						}
					}
				}
				if (this.Config == null)
				{
					this.Config = PageConfigElm.CreateAsEmpty(name);
				}
				// A nameless config is named after the owner type when its node is the generic
				// "PageConfig", and otherwise after its node name.
				if (this.Config.Key == null)
				{
					this.Config.SetAttr("Name", (object.Equals(this.Config.NodeName, "PageConfig") ? owner.GetType().Name : this.Config.NodeName));
				}
				this.Name = this.Config.Key;
			}
			this.Cursor = new CursorManager(this);
			this.Res = new ResService(this);
		}

		/// <summary>
		/// The timer is created with this service as its container, so it is disposed along with
		/// the page. Each tick is passed to the callback through Gbl.Call.
		/// </summary>
		public Timer CreateTimer(int interval, Action<Timer> tick)
		{
			Timer timer = new Timer(this);
			timer.Tick += (object s, EventArgs e) => BelsaVo.Gbl.Call<Timer>(tick, (Timer)s);
			timer.Interval = interval;
			return timer;
		}

		public void SetToolTip(Control ctrl, string caption)
		{
			if (this.toolTip == null)
			{
				this.toolTip = new ToolTip(this);
			}
			// Skips SetToolTip when the caption is already the one shown.
			if (this.toolTip.GetToolTip(ctrl) != caption)
			{
				this.toolTip.SetToolTip(ctrl, caption);
			}
		}

		/// <summary>
		/// Records the current Environment.TickCount as the start mark in the "UseFrequenceTC"
		/// attribute, and only for configs that track usage.
		/// </summary>
		public void Start计算使用频率()
		{
			if (!this.Config.Is统计使用频率)
			{
				return;
			}
			this.Config.SetAttr("UseFrequenceTC", Environment.TickCount.ToString());
		}
	}
}
