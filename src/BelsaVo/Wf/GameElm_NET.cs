/*
 * Scales and positions a fixed design canvas inside a client area, and holds the signed-in
 * teacher's session: profile, school and branch records, permission level and the menu tree.
 * LoginT checks the password against the database, loads the profile into Info and caches it in
 * app data. Init棋院参数 then loads the school and branch and builds the menu by layering overrides
 * from each ancestor school and then from the teacher. After that, items the permission level or
 * branch does not allow are pruned. QyElm, QlElm and TermElm wrap element records with typed
 * accessors, and TermElm derives two-letter term codes from today's date. Most User members
 * dereference Info or Branch directly, so they need a completed login and Init棋院参数 first.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Drawing;
using BelsaVo;
using BelsaVo.Wf;

namespace BelsaVo.Wf
{
	using static ExtendedMethods;

	/// <summary>
	/// Layout helpers for a 1280x800 standard canvas whose visible width may shrink to 1160; the
	/// two fit methods return the canvas origin and give its scale through out parameters.
	/// </summary>
	public class Scrn_Wn {
		public const int Width_Min = 1160;
		public const int Width_Std = 1280;
		public const int Height_Std = 800;
		public static bool IsPortrait = false;
		public static float MaximizeScaleX = 1.1382f;
		public static float MaximizeScaleY = 1.162f;

		protected static Rectangle GetScreenBounds() {
			var bounds = Screen.GetBounds(Mts.MainForm);
			return IsPortrait ? new Rectangle(bounds.Location, bounds.Size) : bounds;
		}

		protected static Rectangle GetWorkingArea() {
			var bounds = Screen.GetWorkingArea(Mts.MainForm);
			return IsPortrait ? new Rectangle(bounds.Location, bounds.Size) : bounds;
		}

		/// <summary>
		/// Window-mode width overhead: one fixed frame border on each side.
		/// </summary>
		public static int 窗体模式ExtraWidth {
			get => SystemInformation.FixedFrameBorderSize.Width*2;
		}

		/// <summary>
		/// Window-mode height overhead: top and bottom borders plus the caption bar.
		/// </summary>
		public static int 窗体模式ExtraHeight {
			get => SystemInformation.FixedFrameBorderSize.Height*2 + SystemInformation.CaptionHeight;
		}

		/// <summary>
		/// Scales X and Y separately, but caps the larger scale at the other one times
		/// MaximizeScaleX/Y and centres the leftover space. Narrow example, client 1160x1000:
		/// 1160*1000 &gt; 800*1160, so scaleX=1 and scaleY=1.25, capped to 1.162, and
		/// loc.Y=round((1000-929.6)/2), about 35.
		/// </summary>
		public static Point 获取最合适的显示区域_允许拉伸(out float scaleX, out float scaleY, Size clientSize) {
			var loc = new Point(0, 0);
			if (Width_Min * clientSize.Height > Height_Std * clientSize.Width) {
				//区域比较窄，宽度不足
				scaleX = (float)clientSize.Width / Width_Min;
				scaleY = (float)clientSize.Height / Height_Std;

				var maxScaleY = scaleX * MaximizeScaleY;
				if (scaleY > maxScaleY) {
					loc.Y = Gbl.Round((clientSize.Height - maxScaleY * Height_Std) / 2);
					scaleY = maxScaleY;
				}

				// Shifts left by the 60 design pixels ((1280-1160)/2) so the centred 1160-wide
				// band of the canvas fills the client width.
				loc.X = (int)(-60 * scaleX);
			}
			else if (Width_Std * clientSize.Height < Height_Std * clientSize.Width) {
				//区域比较胖，宽度有余
				scaleX = (float)clientSize.Width / Width_Std;
				scaleY = (float)clientSize.Height / Height_Std;

				// Wide example, client 1600x800: scaleX=1.25 and scaleY=1, so scaleX is capped to
				// 1.1382 and loc.X=round((1600-1456.9)/2), about 72.
				var maxScaleX = scaleY * MaximizeScaleX;
				if (scaleX > maxScaleX) {
					loc.X = Gbl.Round((clientSize.Width - maxScaleX * Width_Std) / 2);
					scaleX = maxScaleX;
				}
			}
			else {
				//精确重叠
				scaleY = (float)clientSize.Height / Height_Std;
				// Aspect ratio between 1160:800 and 1280:800: one scale is taken from the height,
				// and loc.X goes negative when the canvas is wider than the client, e.g. 1200x800
				// gives scale 1 and loc.X -40.
				scaleX = scaleY;
				loc.X = Gbl.Round((clientSize.Width - scaleX * Width_Std) / 2);
			}
			return loc;
		}

		/// <summary>
		/// Uniform fit: one scale for both axes, with the spare space split evenly on either side
		/// (truncated by the int cast). For example, 1280x1000 gives scale 1 and loc.Y 100.
		/// </summary>
		public static Point 获取最合适的显示区域_等比方式(out float scale, Size clientSize) {
			var loc = new Point(0, 0);
			if (Width_Std * clientSize.Height > Height_Std * clientSize.Width) {
				//区域比较窄，宽度不足
				scale = (float)clientSize.Width / Width_Std;
				loc.Y = (int)((clientSize.Height - scale * Height_Std) / 2);
			}
			else if (Width_Std * clientSize.Height < Height_Std * clientSize.Width) {
				//区域比较胖，宽度有余
				scale = (float)clientSize.Height / Height_Std;
				loc.X = (int)((clientSize.Width - scale * Width_Std) / 2);
			}
			else {
				//精确重叠
				scale = (float)clientSize.Height / Height_Std;
				loc.X = (int)((clientSize.Width - scale * Width_Std) / 2);
			}
			return loc;
		}
	} //Class Scrn_Wn

	/// <summary>
	/// Static session state for the signed-in teacher.
	/// </summary>
	public static class User {
		/// <summary>
		/// Profile record; the Misc-based properties read from a nested element with "/Val" paths.
		/// </summary>
		public class InfoElm : RootElm<InfoElm> {
			public string Name {
				get => 姓名;
			}

			public bool Is学生 {
				// Role comes from the code's length: more than 6 characters is a student, exactly
				// 6 a teacher, and a shorter code is neither.
				get => 编号.Length > 6;
			}

			public bool Is老师 {
				get => 编号.Length == 6;
			}

			public string 性别 {
				get => Attr("性别");
			}

			public bool IsMale {
				// Any value other than "女", including a missing attribute, counts as male.
				get => 性别 != "女";
			}

			public QyElm 所属棋院 {
				get => ByType<QyElm>();
			}

			public string OpenId {
				get => Attr("OpenId");
			}

			public string 省份 {
				get => Attr("省份");
			}

			public string 地区 {
				get => Attr("地区");
			}

			public string r照片 {
				get => Misc.Attr("r照片");
			}

			public string r脸部 {
				get => Misc.Attr("r脸部");
			}

			public string 权限 {
				get => Misc.Attr("权限/Val");
			}

			public string 电话 {
				get => Misc.Attr("电话/Val");
			}

			public string QQ {
				get => Misc.Attr("QQ/Val");
			}

			public string 邮箱 {
				get => Misc.Attr("邮箱/Val");
			}

			public string 生日 {
				get => Misc.Attr("生日/Val");
			}

			public decimal 注册棋力Elo {
				get => Misc.Int("注册棋力:Val");
			}

			public decimal 等级分 {
				// Prefers i等级分 when that attribute exists, otherwise falls back to 等级分.
				get => HasAttr("i等级分") ? Decimal("i等级分") : Decimal("等级分");
			}

			public string NameTitle {
				get => Is学生 ? "学生" : "老师";
			}

			public bool IsNPC {
				get => 编号.StartsWith("10001");
			}

			public InfoElm(Builder bb)
			: base(bb) {
			}

			/// <summary>
			/// Reads the same profile path that SaveToAppData writes.
			/// </summary>
			public static InfoElm FromAppData(string dzh) {
				return Ad.Company.OpenAsReadOnly("Users\\" + dzh + "\\Profile")
					.Convert<InfoElm>();
			}
		} //class InfoElm

		public static InfoElm Info;

		public static string Code {
			get => Info.编号;
		}

		public static string Name {
			// Falls back to the OS user name before login; the neighbouring accessors dereference
			// Info without a check.
			get => Info == null ? Environment.UserName : Info.姓名;
		}

		public static string OpenId {
			get => Info.OpenId;
		}

		public static string 选手号 {
			get => Info.Attr("选手号");
		}

		public static string 学生号 {
			get => Info.Attr("学生号");
		}

		public static string 昵称 {
			get => Info.Attr("昵称") ?? Get老师昵称(Name);
		}

		/// <summary>
		/// Gives "老师" the first two characters when the name is longer than 2 and those characters
		/// followed by a comma appear in the FamilyNames/Double text of Global.xml; otherwise it
		/// uses the first character. Single throws unless exactly one such child exists, and an
		/// empty name throws at Substring.
		/// </summary>
		public static string Get老师昵称(string 姓名)
		{
			var PkGbl = PkElm.Load(Ad.Product.GetPath("Global.xml"));

			if (姓名.Length > 2) {
				var firstName = 姓名.Substring(0, 2);
				var nickA = firstName + ",";
				var tgt = PkGbl.Children.Single(e => e.NodeName == "FamilyNames" && e.Type == "Double")
					.InnerText带格式;
				if (tgt.Contains(nickA))
					return firstName + "老师";
			}

			return 姓名.Substring(0, 1) + "老师";
		}

		public static QyElm School { get; private set; }

		public static QyElm Branch { get; private set; }

		public static ElmList<QlElm> AllSchools;

		public static bool Is正在登录下级分校 {
			// True when the current branch's code is absent from AllSchools, so AllSchools and
			// Branch must both be set.
			get => AllSchools.All(ql => ql.编号 != Branch.编号);
		}


		public static PkElm Job { get; private set; }

		public static int QxLevel { get; private set; }

		public static string QxName {
			get => Qx.GetName(QxLevel);
		}

		/// <summary>
		/// Derives the school code from the branch code, then loads the school record with this
		/// teacher's o任职情况 in 登录棋院 and the school's options. It then loads the menu and returns
		/// that result. Code must already be set by login.
		/// </summary>
		public static async Task<bool> Init棋院参数(AsyncSql Asql, QlElm branch, string 登录棋院)
		{
			var fx = branch.分校号;
			var 棋院 = Bh.Get棋院号(fx);

			QxLevel = branch.QxLevel;

			var sql棋院 = "Raw=Qy&Table=b棋院视图&Where=编号='" + 棋院 + @"'
						Select=编号,名称,全称,省份,地区,负责人号,r图标,r图标T,网站,#o杂项
						Field&Select=o任职情况&Table=b棋院老师表&Where=分校号='" + 登录棋院 + "' AND 老师号='" + Code + @"'
						Field&Name=Options&Raw=Op&Select=Name=选项名称,Val=选项值&Table=b棋院选项视图&Where=棋院号='" + 棋院 + "'";
			School = Branch = await Asql.RunElm<QyElm>(sql棋院);

			if (fx != 棋院) {
				// Replacing the quoted school code swaps it in the 编号 and 棋院号 filters; the 分校号
				// filter changes too only if 登录棋院 has the same value.
				Branch = await Asql.RunElm<QyElm>(sql棋院.Replace("'" + 棋院 + "'", "'" + fx + "'"));
			}

			// The branch's Job wins over the school's, and the clone keeps later edits off the
			// loaded record.
			Job = (Branch["Job"] ?? School["Job"])?.Clone();

			if (await Init菜单(Asql, fx)==false) 
				return false;

			return true;
		}

		static async Task<bool> Init菜单(AsyncSql Asql, string fx)
		{
			// Rows whose 编号 is a prefix of the branch code are the branch and its ancestors;
			// ordering by 编号 puts the shortest, top-level one first.
			var sql = "SELECT (SELECT l菜单) FROM b棋院表 WHERE '" + fx + @"' LIKE 编号+'%' ORDER BY 编号 FOR XML RAW('MenuList'),TYPE";
			var lists = await Asql.RunElmList<MenuElm>(sql);
			if (lists.Count == 0)
				return false;

			//菜单中的数值 会随着 各层级棋院 逐级向下覆盖
			var highers = lists.ToArray();
			// The top-level list is the base tree, and each deeper level's values overwrite it in
			// turn.
			L菜单 = highers[0];
			highers.Skip(1).ForEach(list => aie(L菜单, list));

			//菜单中的数值 会随着 所有者 最后再被覆盖
			sql = "SELECT (SELECT l菜单) FROM b棋院老师图 WHERE 分校号='" + Branch.编号 + "' AND 老师号='" + Code + "'";
			var teacherMenus = await Asql.RunElmList<MenuElm>(sql);
			if (teacherMenus.Count > 0)
				aif(L菜单, teacherMenus);

			系统选项.Menu = (MenuElm)L菜单.ByName("系统选项");

			aig(L菜单);

			// 隐藏不支持的菜单项
			var jw = L菜单.ByName("教务管理") as MenuElm; //如果支持教务管理，会在菜单中展示学生管理菜单
			if (jw != null && Branch.Options.Is支持教务管理 == false) jw.Remove();

			return true;
		}

		/// <summary>
		/// Walks the override list alongside the target tree by item name. For each attribute named
		/// in the target's comma-separated QxDef, it copies the value when the override has it. An
		/// override item with no match skips its whole subtree.
		/// </summary>
		internal static void aie(MenuElm menus, IEnumerable<MenuElm> highers1) {
			foreach (var list in highers1) {
				var to = (MenuElm)menus.ByName(list.Name);
				if (to == null)
					continue;

				foreach (var qx in to.QxDef.Split(',')) {
					if (list.HasAttr(qx))
						to.SetAttr(qx, list.Attr(qx));
				}

				aie(to, list);
			}
		}

		/// <summary>
		/// Same walk as aie, but writes each teacher value as "My"+name, e.g. a teacher 运行 of 2
		/// sets My运行=2 and leaves 运行 untouched.
		/// </summary>
		internal static void aif(MenuElm menus, IEnumerable<MenuElm> teachers) {
			foreach (var tc in teachers) {
				var to = (MenuElm)menus.ByName(tc.Name);
				if (to == null)
					continue;

				foreach (var qx in to.QxDef.Split(',')) {
					if (tc.HasAttr(qx) == false)
						continue;

					var val = to.Int(qx);
					var valT = tc.Int(qx);

					to.SetInt("My" + qx, valT);
				}

				aif(to, tc);
			}
		}

		//小于me权限的菜单被删除
		internal static void aig(IEnumerable<MenuElm> menus) {
			// 允许棋院 holds a regular expression tested against the current branch code; User.分校号 is
			// read here.
			Func<string, bool> isNotAllow = s => s != null && !Regex.Match(分校号, s).Success; //允许为空，表示不受分类限制

			// Iterates over a copy because items are removed during the loop.
			foreach (MenuElm ic in menus.ToArray()) {
				// Example: 运行=3 with no My运行 and QxLevel 2 removes the item. A surviving item is
				// pruned recursively and then dropped when it has no Type and no children left.
				if (ic.Int("运行") > ic.Int("My运行", QxLevel) || 
					isNotAllow(ic.Attr("允许棋院")))
				{
					ic.Remove();
				}
				else {
					aig(ic);
					if (ic.Type == null && ic.Count == 0)
						ic.Remove();
				}
			}
		}

		public static MenuElm L菜单;

		/// <summary>
		/// Set by Init菜单; the Allow checks use the same level test as aig, and a missing item means
		/// not allowed.
		/// </summary>
		public static class 系统选项 {
			public static MenuElm Menu {
				private get;
				set;
			}

			public static bool Allow修改教学内容 {
				get {
					var menu = (MenuElm)Menu.ByName("修改教学内容");
					return menu != null && menu.Int("My运行", User.QxLevel) >= menu.Int("运行");
				}
			}

			public static bool Allow使用Sgf文本编辑 {
				get {
					var menu = (MenuElm)Menu.ByName("使用Sgf文本编辑");
					return menu != null && menu.Int("My运行", User.QxLevel) >= menu.Int("运行");
				}
			}
		}

		public static bool Is已登录 {
			get => Info != null;
		}

		public static string 棋院号 {
			get => Bh.Get棋院号(分校号);
		}

		public static string 分校号 {
			get => Branch?.编号;
		}

		public static string 分校 {
			get => Branch.名称;
		}

		public static string TermCode {
			get => TermElm.套账1.编号;
		}

		public static string TermName {
			get => TermElm.套账1.名称;
		}

		public static bool Is棋院负责人 {
			get => School.Attr("负责人号") == Code;
		}

		public static bool Is管理员 {
			// The levels are cumulative thresholds: level 6 passes all four checks.
			get => QxLevel >= 3;
		}

		public static bool Is超级管理员 {
			get => QxLevel >= 4;
		}

		public static bool Is地区管理员 {
			get => QxLevel >= 5;
		}

		public static bool Is系统管理员 {
			get => QxLevel >= 6;
		}

		/// <summary>
		/// Returns null unless the profile flag is "T"-true; the stored password is decrypted with
		/// the account id as key.
		/// </summary>
		public static string 获取记住的密码(string dzid) {
			var pkDzid = Ad.Company.OpenAsReadOnly("Users\\" + dzid + "\\Profile");
			return pkDzid?.Bool("Is保存密码") != true
				? null
				: Crypto2.DecryptFromBase64(dzid, pkDzid.Attr("密码"));
		}

		public static void 保存密码状态() {
			保存指定用户密码状态(Info.编号);
		}

		/// <summary>
		/// Sets only the remembered flag; it does not write the password itself.
		/// </summary>
		public static void 保存指定用户密码状态(string dzid) {
			var pkUser = Ad.Company.OpenAsWritable("Users\\" + dzid + "\\Profile");
			pkUser.SetAttr("Is保存密码", "T");
			Ad.SaveDoc(pkUser);
		}

		public static void 清除密码状态() {
			Gbl.Assert(Info != null);

			var pkUser = Ad.Company.OpenAsWritable("Users\\" + Info.编号 + "\\Profile");
			pkUser.RemoveAttr("Is保存密码");
			Ad.SaveDoc(pkUser);
		}

		/// <summary>
		/// The remembered-password state is read before Info is saved over the same profile path,
		/// so the flag can be set again after the save.
		/// </summary>
		public static void SaveToAppData() {
			var isSaveLogin = 获取记住的密码(Info.编号) != null;

			if (Info.AppPath == null)
				Info.AppPath = "Users\\" + Info.编号 + "\\Profile";
				
			Ad.SaveDoc(Info);

			if (isSaveLogin)
				保存密码状态();
		}

		/// <summary>
		/// Returns null on success or a message on failure; a null pw skips the password check. One
		/// batch bumps the usage counter and reloads the teacher row into Info, which is then
		/// cached and recorded as the current user.
		/// </summary>
		public static async Task<string> LoginT(AsyncSql asql, string dzid, string pw = null) {
			var dzidSql = dzid?.Replace("'", "''");
			var sql = "SELECT 密码 FROM b老师图 WHERE 编号='" + dzidSql + "'";
			var mm = await asql.RunString(sql);
			if (mm == null)
				return "未能找到指定账号";
			else if (pw != null && Crypto2.EncryptToBase64(dzid, pw) != mm)
				return "密码错误，请重试！";

			var sal = new SqlAdapterListS();
			sal += "UPDATE b老师表 SET 使用次数1=使用次数1+1,最后操作时间1=getDate() WHERE 编号='" + dzidSql + "'";
			sal += Sb老师信息(dzid).Sql;

			Info = await asql.RunElm<InfoElm>(sal);

			SaveToAppData(); //当老师登录时

			Ad.Product.SetConfigValue("Current", Info.编号);

			return null; //登录成功
		}

		/// <summary>
		/// Query text for the teacher row with single quotes doubled in the id, converted to SbElm.
		/// </summary>
		public static SbElm Sb老师信息(string dzh) => "Raw=TeacherInfo&Table=b老师图&Where=编号='" + dzh?.Replace("'", "''") + @"'
				Select&=编号,姓名,昵称,省份,地区,性别,等级分,OpenId,学生号,选手号,密码,#o杂项";
	} //static class User

	public class QyElm : RootElm<QyElm> {
		/// <summary>
		/// The "Options" child is built as OptionsElm so Options can find it by type.
		/// </summary>
		protected override PkElm BuildSub(PkElm.SubBuilder bb) {
			switch (bb.Name) {
				case "Options":
					return new OptionsElm(bb);
			}

			return base.BuildSub(bb);
		}

		public string 分类 {
			get => Bh.Get分类(编号);
		}

		public string 全称 {
			get => Attr("全称");
		}

		public string 网站 {
			get => Attr("网站");
		}

		public string 省份 {
			get => Attr("省份");
		}

		public string 地区 {
			get => Attr("地区");
		}

		public string 地址 {
			get => Misc.Attr("地址/Val");
		}

		public string r图标 {
			// Falls back to a fixed resource code when the attribute is unset.
			get => Attr("r图标") ?? "LEt6UNVB";
		}

		public string r图标T {
			get => Attr("r图标T") ?? "LEt6UNVB";
		}

		public string r背景 {
			get => Misc.Attr("r介绍") ?? "LwCulBqk";
		}

		public static string 默认杂项名称列表 = "r图标,电话,地址,邮箱";

		public string 负责人号 {
			get => Attr("负责人号");
		}

		public string 负责人Oid {
			get => Attr("负责人Oid");
		}

		public OptionsElm Options { get => ByType<OptionsElm>(); }

		public class OptionsElm : RootElm<OptionsElm> {
			public bool Is支持教务管理 {
				get => Bool("Is支持教务管理@Val");
			}

			public bool Is允许围棋 {
				get => Bool("Is允许围棋@Val");
			}

			public bool Is允许中象 {
				get => Bool("Is允许中象@Val");
			}

			public bool Is允许国象 {
				get => Bool("Is允许国象@Val");
			}

			public bool Is允许其他项目 {
				get => Bool("Is允许其他项目@Val");
			}

			public string 默认项目 {
				get => Attr("默认项目@Val");
			}

			public string 网络直播方式 {
				get => Attr("网络直播方式@Val");
			}

			public bool Is允许网络直播 {
				// Live streaming is allowed unless the mode is one of the three listed states.
				get => 网络直播方式.In("未开通", "余额不足", "试用结束") == false;
			}

			public OptionsElm(Builder bb)
			: base(bb) {
			}
		} //class OptionsElm

		public bool Is允许配置U盘教学工具使用期限 {
			get => true;
		}

		public IEnumerable<MenuElm> L菜单 {
			get => this.OfType<MenuElm>();
		}

		/// <summary>
		/// Yields the code and then each prefix shorter by two characters, ending with "": "0102"
		/// gives "0102", "01", "". An odd-length code throws at Substring once one character is
		/// left.
		/// </summary>
		public static IEnumerable<string> Enum当前和上级棋院(string 棋院号) {
			for (; ; ) {
				yield return 棋院号;

				if (棋院号 == "")
					yield break;
				else {
					棋院号 = 棋院号.Substring(0, 棋院号.Length - 2);
				}
			}
		}

		public QyElm(Builder bb)
		: base(bb) {
		}
	} //class QyElm

	public class QlElm : RootElm<QlElm> {
		public static string 默认任职情况名称列表 = "职务,任职日期";

		public string 分校号 {
			get => Attr("分校号");
		}

		public string 老师号 {
			get => Attr("老师号");
		}

		public int QxLevel {
			get => Int("QxLevel");
		}

		public string 权限 {
			get => Qx.GetName(QxLevel);
		}

		public PkElm 任职情况 {
			get => this["o任职情况"].FirstChild;
		}

		public bool Is有下级棋院 {
			get => Bool("Is有下级棋院");
		}

		public string 活跃度 {
			get {
				// 0 gives null, 9999 gives "9999", and 12345 gives "12K" by integer division.
				var v = Int("活跃度");
				if (v == 0) return null;
				else if (v < 1_0000) return v.ToString();
				else return (v / 1_000).ToString() + "K";
			}
		}

		public string 名称和权限 {
			get => 名称 + "(" + 权限 + ")";
		}

		public QlElm(Builder bb)
		: base(bb) {
		}
	} //class QlElm

	public class TermElm : RootElm<TermElm> {
		/// <summary>
		/// First letter from 'K' counts six-year blocks after 2000; the second letter from 'A'
		/// gives the year in the block (/4) and the season (%4). "MF": M-K=2 gives 12, F-A=5 gives
		/// year 2013 and season 1, so the result is 2013春季班.
		/// </summary>
		public static string GetName(string code) {
			if (code == null)
				return null;

			var year = 2000 + (code[0] - 'K') * 6 + (code[1] - 'A') / 4;

			switch ((code[1] - 'A') % 4) {
				case 0: return (year - 1).ToString() + "-" + (year % 100).ToString() + "寒假班";
				case 1: return year.ToString() + "春季班";
				case 2: return year.ToString() + "暑假班";
				case 3: return year.ToString() + "秋季班";
			}
			// Reached only when the second character is below 'A', making the remainder negative.
			throw Gbl.Exception();
		}

		public override string 编号 {
			get => Attr("代码");
		}

		public override string 名称 {
			get => GetName(编号);
		}

		/// <summary>
		/// Steps the second letter through 'A'..'X'; after that it wraps to the next first letter,
		/// e.g. "KX" gives "LA", so each first letter spans 24 terms.
		/// </summary>
		static string NextCode(string code) {
			Gbl.Assert(code.Length == 2);

			var c1 = code[1];
			c1 += (char)1;
			if (c1 <= 'X') //C*A 到 C*X ==> C*B 到 C*Y
				return code[0].ToString() + c1;
			else //C*Y ==> D*A 
				return ((char)(code[0] + 1)).ToString() + 'A';
		}

		/// <summary>
		/// Loads every term from "MA" up to the later of 套账1 and 套账2, compared as strings.
		/// </summary>
		public static IEnumerable<TermElm> Enum所有学期 {
			get {
				var c2 = 套账1代码;
				var c3 = 套账2代码;
				if (c2.CompareTo(c3) < 0)   //取最近学期
					c2 = c3;

				var code = "MA";

				for (; ; code = NextCode(code)) {
					yield return FromCode(code);
					if (code == c2)
						yield break;
				}
			}
		}

		/// <summary>
		/// Season from the month (Jan-Feb 0, Mar-Jun 1, Jul-Aug 2, Sep-Dec 3), encoded as in
		/// GetName. May 2013: 间隔 13 gives 'K'+2='M' and 'A'+4+1='F', so "MF".
		/// </summary>
		public static string 套账1代码 {
			get {
				int 套账号;
				switch (DateTime.Today.Month) {
					case 1:
					case 2:     套账号 = 0; break;
					case 3:
					case 4:
					case 5:
					case 6:     套账号 = 1; break;
					case 7:
					case 8:     套账号 = 2; break;
					case 9:
					case 10:
					case 11:
					case 12:    套账号 = 3; break;
					default: throw Gbl.Exception();
				}

				var 间隔 = DateTime.Today.Year - 2000; //间隔为年数

				var ch1 = (char)((间隔 / 6) + 'K');
				var ch2 = (char)((间隔 % 6) * 4 + 'A' + 套账号);

				return ch1.ToString() + ch2;
			}
		}

		public static TermElm 套账1 {
			get => FromCode(套账1代码);
		}

		/// <summary>
		/// Uses its own month-to-season table; January counts in the previous year, pairing with
		/// season 3.
		/// </summary>
		public static string 套账2代码 {
			get {
				int 套账号;

				switch (DateTime.Today.Month) {
					case 1: 套账号 = 3; break;   //XD
					case 2: 套账号 = 1; break;   //XB
					case 3:
					case 4: 套账号 = 0; break;   //XA
					case 5:
					case 6: 套账号 = 2; break;   //XC
					case 7: 套账号 = 1; break;
					case 8: 套账号 = 3; break;
					case 9:
					case 10: 套账号 = 2; break;
					case 11:
					case 12: 套账号 = 0; break;
					default: throw Gbl.Exception();
				}

				var 间隔 = DateTime.Today.Year - 2000;
				if (DateTime.Today.Month == 1)
					间隔--;

				var ch1 = (char)((间隔 / 6) + 'K');
				var ch2 = (char)((间隔 % 6) * 4 + 'A' + 套账号);

				return ch1.ToString() + ch2;
			}
		}

		public static TermElm 套账2 {
			get => FromCode(套账2代码);
		}

		/// <summary>
		/// First half-year maps to season 3 of the previous year, second half to season 1 of the
		/// current year.
		/// </summary>
		public static string 套账3代码 {
			get {
				int 套账号;

				switch (DateTime.Today.Month) {
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
					case 6:
					套账号 = 3; break;
					case 7:
					case 8:
					case 9:
					case 10:
					case 11:
					case 12:
					套账号 = 1; break;
					default: throw Gbl.Exception();
				}

				var 间隔 = DateTime.Today.Year - 2000;
				if (套账号 == 3)
					间隔--;

				var ch1 = (char)((间隔 / 6) + 'K');
				var ch2 = (char)((间隔 % 6) * 4 + 'A' + 套账号);

				return ch1.ToString() + ch2;
			}
		}

		public static TermElm 套账3 {
			get => FromCode(套账3代码);
		}

		public static TermElm FromCode(string code) {
			return Load("Term&代码=" + code);
		}

		public TermElm(Builder bb)
		: base(bb) {
		}
	} //class TermElm
}
