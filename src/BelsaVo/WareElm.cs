/*
 * Wraps a document ("ware") element and derives display text, category and permissions from its
 * attributes. The category comes from the SgfType in the Rid attribute, and its first letter
 * selects the game. 更新状态属性 takes a parsed SgfFile, fills category-specific attributes such as
 * count, duration, players and a default name, then strips obsolete attributes. Is只读 applies an
 * ordered chain of user and folder rules. GetDef任务描述 and Def任务目标 produce assignment texts per
 * category and throw for categories they do not list.
 */
using System;
using System.Linq;

namespace BelsaVo 
{ 
public class WareElm : RootElm<WareElm>{
	public WareElm(Builder bb) : base(bb) { }
	/// <summary>
	/// 【静】由sgf文本构建文档物件。
	/// </summary>
	public static WareElm FromSgf( string 名称, string sgf )
	{
		WareElm x = WareElm.Empty;

		x.SetAttr("名称", 名称 );
		x.SetAttr("Rid", (string)Res8.MakeSgfRID(sgf) );
		return x;
	}

	public static WareElm FromSgf对局( string 名称, string sgf )
	{
		WareElm x = WareElm.Empty;

		x.SetAttr("名称", 名称 );
		x.SetAttr("Rid", (string)Res8.MakeSgfRID对局(sgf) );
		return x;
	}

	public string 编号和名称 { get { return 编号 + ":" + 名称; } }
	/// <summary>
	/// Takes the part of 编号 before the first '-', e.g. "123-45" gives "123"; the result is null
	/// when 编号 is null or has no '-'.
	/// </summary>
	public string 来源	  { get { return 编号?.Contains("-") == true ? StrEx.Left( 编号, 编号.IndexOf('-') ) : null; } }

	public string 项目
	{
		get 
		{ 
			// The first letter of the SgfType name picks the game; any other letter throws.
			switch ( 分类.ToString()[ 0 ] )
			{
				case 'W' :	return "围棋";
				case 'X' :	return "中象";
				case 'Y' :	return "国象";
				case 'V' :	return "综合";
			}
			throw Gbl.Exception();
		}
	}

	public string 项目全称
	{
		get 
		{ 
			switch ( 分类.ToString()[ 0 ] )
			{
				case 'W' :	return "围棋";
				case 'X' :	return "中国象棋";
				case 'Y' :	return "国际象棋";
				case 'V' :	return "综合";
			}
			throw Gbl.Exception();
		}
	}

	public SgfType 分类 		{ get { return Rid.SgfType; } }
	/// <summary>
	/// Strips the game letter, e.g. W题目 gives 题目.
	/// </summary>
	public string 分类名称 { get { return 分类.ToString().Substring(1); } }
	public string ImageKey	  { get { return 分类.ToString(); } }

	public string 水平
	{
		get{ return Attr("水平"); }
		set{ SetAttr("水平", value); }
	}

	/// <summary>
	/// 更新状态属性 removes 数量 when it is 1, so single-question files pass null to Parser.ToInt here.
	/// </summary>
	public string Caption	  { get { return SgfTypeEx.Is题目(分类) ? 名称 + "(" + Parser.ToInt(数量,1) + "题)" : 名称; } }

	public string 章节
	{
		get{ return Attr("章节"); }
		set{ SetAttr("章节", value); }
	}

	public string 章节Txt
	{
		get
		{ 
			string 章节 = this.章节;
			// 111111-1#010A 无章节值
			if ( 章节 == null || char.IsDigit( 编号[0] ) )
				return 章节;
			// Turns "体系#编号" into readable text. E.g. "基础#0205" for a W题目 gives "基础围棋题目" (names
			// shorter than six characters get 项目 and 分类名称 appended). The leading 0 is dropped,
			// leaving "205", which becomes 第2册-第5课. "#1123" gives 第1册-第12课-3. Values without '#'
			// or with an unparsable three-digit head are returned less formatted.
			int sharpPos = 章节.IndexOf('#');
			if ( sharpPos < 0 )
				return 章节;

			string 分教研名称 = Bh.Get体系名称( 编号 );
			string 体系名称 = StrEx.Left( 章节, sharpPos );
			string 章节编号 = 章节.Substring(sharpPos+1);
			
			if ( 体系名称.Length < 6 )
				体系名称 = 体系名称 + 项目 + 分类名称;

			string buff = 分教研名称 + 体系名称 + @"系列-";

			if ( 章节编号.StartsWith("0") )
				章节编号 = 章节编号.Substring(1);

			if ( 章节编号.Length < 3 )
				return buff + 章节编号;

			int nn;
			if ( ! int.TryParse( StrEx.Left( 章节编号, 3), out nn ) )
				return buff + 章节编号;
			if ( 章节编号[1] == '0' )
			{
				buff += string.Format(@"第{0}册-第{1}课", 章节编号[0], 章节编号[2] );
			}
			else
			{
				buff += string.Format(@"第{0}册-第{1}课", 章节编号[0], 章节编号.Substring(1,2) );
			}
			if ( 章节编号.Length == 3 )
				return buff;
			return buff +"-"+ 章节编号.Substring(3);
		}
	}

	public string Src名称
	{
		get{ return Attr("Src名称"); }
	}

	public bool Is文档链接
	{
		get{ return Src名称 != null; }
	}

	public Res8 Rid
	{
		get{ return (Res8)Attr("Rid"); }
	}

	public string 数量	{ get { return Attr("数量"); } }
	public string 时长	{ get { return Attr("时长"); } }
	public string 摘要  { get { return Attr("摘要"); } }

	public void 更新状态属性( BelsaVo.Sgf.SgfFile file )
	{ 
		// 围棋题目
		if ( SgfTypeEx.Is题目(分类) )
		{
			Make状态属性_题目( file );
		}
		// 分析局面
		else if ( SgfTypeEx.Is局面(分类) )
		{
			Make状态属性_局面( file );
		}
		// 课件类型
		else if ( SgfTypeEx.Is课件(分类) )
		{
			Make状态属性_课件(file);
		}
		// 棋谱类型
		else if ( SgfTypeEx.Is棋谱(分类) )
		{
			Make状态属性_棋谱( file );
		}
		// 复盘类型。
		else if ( SgfTypeEx.Is复盘(分类) )
		{
			Make状态属性_复盘( file );
		}
		// 围棋知识题
		else if ( SgfTypeEx.Is知识题(分类) )
		{
			Make状态属性_常识题( file );
		}
		// 故事类型
		else
		{
			Make状态属性_故事类( file );
		}

		RemoveAttr				("Sgf");
		RemoveAttr				("Is使用向导方式");
		RemoveAttr				("棋盘大小");
		RemoveAttr				("Elo");
		RemoveAttr				("摘要");
		RemoveAttr				("源Rid");

		// 时间 is filled from the old 修改时间 when present, otherwise from the current time, before
		// 修改时间 is removed.
		if ( !HasAttr("时间") )
			SetAttr("时间", Attr("修改时间") ?? ExtendedMethods.Str_yyyyMMdd_HHmmss(DateTime.Now));

		if ( HasAttr("修改时间") )
		{
			Gbl.Break("新版本改为时间！");
			RemoveAttr("修改时间");
		}

		if ( Attr("数量") == "1" )
			RemoveAttr("数量");
	}

	// 题目
	private void Make状态属性_题目( BelsaVo.Sgf.SgfFile file )
	{
		// 数量 is kept only for files with more than one game.
		if ( file.Count > 1 )
			SetInt("数量", file.Count);
		else
			RemoveAttr("数量");

		if ( ! HasAttr("名称") )
			SetAttr("名称", file.Select( g => g.GN ).DistinctJoin().LeftWith省略号( 20 ) ?? Gbl.UserName + "的题目" );
	}

	// 分析局面
	private void Make状态属性_局面( BelsaVo.Sgf.SgfFile file )
	{
		if ( file.Count > 1 )
			SetInt("数量", file.Count);
		else
			RemoveAttr("数量");

		if ( ! HasAttr("名称") )
			SetAttr("名称", file.Select( g => g.GN ).DistinctJoin().LeftWith省略号( 20 ) ?? Gbl.UserName + "的局面" );
	}

	// 棋谱
	private void Make状态属性_棋谱( BelsaVo.Sgf.SgfFile file )
	{
		// The cast throws InvalidCastException if the first game is not an SgfWd.
		var wd = (BelsaVo.Sgf.Wq.SgfWd)file[0];

		SetAttr("黑方",		wd.PB );
		SetAttr("白方",		wd.PW );
		SetAttr("比赛日期", wd.DT );
		SetAttr("结果",		wd.RE_显示信息 );

		if ( ! HasAttr("名称") ) 
		{
			string 名称 = Attr("Prefix") + Name
						+ Attr("Group") 
						+ Str.Bracket( wd.RO );

			SetAttr("名称", 名称 ?? Gbl.UserName + "的棋谱" );
		}
	}

	// 复盘
	private void Make状态属性_复盘( BelsaVo.Sgf.SgfFile file )
	{
		var wc = (BelsaVo.Sgf.Wq.SgfWc)file[0];

		SetAttr("黑方", wc.Val("PB") );
		SetAttr("白方", wc.Val("PW") );
		// The result text is built with RuleType.未定义, since no rule is taken from the game here.
		SetAttr("结果", BelsaVo.Sgf.Wq.Ex.GetResultDispMsg( wc.Val("RE"), BelsaVo.Sgf.Wq.RuleType.未定义 ) );
		SetAttr("时长", Get时长( wc ) );

		if ( ! HasAttr("名称") )
			SetAttr("名称", Gbl.UserNickName + "的复盘" );
	}

	// 课件
	private void Make状态属性_课件( BelsaVo.Sgf.SgfFile file )
	{
		var game = file[0];

		// Duration is the sum over all games in the file, not only the first.
		SetAttr("时长", Gbl.Get时长显示文本( file.Sum( g => g.GetAllGameDuration() ) ));

		if ( ! HasAttr("名称") )
			SetAttr("名称", game.GN ?? Gbl.UserName + "的课件" );
	}

	// 围棋知识题
	private void Make状态属性_常识题( BelsaVo.Sgf.SgfFile file )
	{
		if ( file.Count > 1 )
			SetInt("数量", file.Count );
		else
			RemoveAttr("数量");

		if ( ! HasAttr("名称") )
			SetAttr("名称", file.Select( g => g.GN ).DistinctJoin().LeftWith省略号( 20 ) ?? Gbl.UserName + "的题目" );
	}

	// 故事类
	private void Make状态属性_故事类( BelsaVo.Sgf.SgfFile file )
	{
		var game = file[0];

		if ( SgfTypeEx.Is视频(分类) )
		{
			// int.Parse throws when the T value is not an integer.
			int duration = int.Parse( game.Val("T") );

			SetAttr("时长", Gbl.Get时长显示文本( duration ));
		}
		else
		{
			SetAttr("时长", Get时长( game ));
		}

		if ( ! HasAttr("名称") )
			SetAttr("名称", game.GN ?? Gbl.UserName + "的故事" );
	}

	static string Get时长( BelsaVo.Sgf.SgfGame game )
	{
		return Gbl.Get时长显示文本( game.GetAllGameDuration() );
	}

	/// <summary>
	/// 是否是作业。
	/// </summary>
	public bool Is作业
	{
		get
		{
			return HasAttr("学生");
		}
	}

	/// <summary>
	/// 是否是本地的文档。
	/// </summary>
	public bool Is本地的文档
	{
		get 
		{
			return 编号 == null;
		}
	}

	public bool Is属于其他体系
	{
		get { return ! 编号.StartsWith( Gbl.UserCode ) && ! 编号.StartsWith( BelsaVo.Wf.User.分校号 ); }
	}

	/// <summary>
	/// 是否是只读。
	/// </summary>
	public bool Is只读
	{
		get
		{ 
			// 作业是只读的。
			if ( Is作业 )
				return true;

			// 我的文档或者我的棋谱文件夹的文档是可读的
			if ( Parent.NodeName == "我的文档" )
				return ! 编号.StartsWith( Gbl.UserCode );
			
			// 我的文档或者我的棋谱文件夹的文档是可读的
			if ( Parent.NodeName == "我的棋谱" )
				return ! 编号.StartsWith( Gbl.UserCode );

			// 实习用户可以打开开放的课件
			if ( BelsaVo.Wf.User.QxLevel < 2 )
				return true;

			if ( 来源 == null )
				return true;

			if ( Parent.NodeName.In( "Xs", "我的对局", "最近赛事" ))
				return true;

			if ( BelsaVo.Wf.User.Is系统管理员 && 编号.StartsWith("100000-") )
				return false;

			return 来源 != Parent.编号
				|| ! 编号.StartsWith(Gbl.User分校号);
		}
	}

	public string Get描述Xml()
	{
		// Renaming the tag text to <Ms and reloading gives a separate element, so clearing the
		// identity attributes below does not touch this one.
		WareElm x = WareElm.Load( OuterXml.Replace("<Ware","<Ms") );
		x.SetAttr("名称", null);
		x.SetAttr("编号", null);
		x.SetAttr("Rid", null);
		x.SetAttr("时间", null);

		return x.OuterXml;
	}
	public string GetDef任务描述( string 发布人 )
	{
		// Matches exact SgfType values; types not listed fall through to the exception.
		switch ( 分类 )
		{
			case SgfType.W题目 :
			case SgfType.W知识题 :
			case SgfType.X题目 :
			case SgfType.X知识题 :
			case SgfType.Y题目 :
			case SgfType.Y知识题 :
				return string.Format("{0}给你发布了题目作业，快来完成作业，获取奖励。", 发布人);

			case SgfType.W课件 :
			case SgfType.W儿歌 :
				return string.Format("{0}发布了最新的围棋课件，快来学习最新的围棋知识吧。", 发布人);
			case SgfType.X课件 :
			case SgfType.X儿歌 :
				return string.Format("{0}发布了最新的象棋课件，快来学习最新的象棋知识吧。", 发布人);
			case SgfType.Y课件 :
			case SgfType.Y儿歌 :
				return string.Format("{0}发布了最新的国际象棋课件，快来学习最新的国际象棋知识吧。", 发布人);

			case SgfType.W棋谱 :
			case SgfType.W对局 :
			case SgfType.X棋谱 :
			case SgfType.X对局 :
			case SgfType.Y棋谱 :
			case SgfType.Y对局 :
				return string.Format("{0}发布了最新的棋谱，快来看看高手们的对局吧。", 发布人);

			case SgfType.W复盘 :
			case SgfType.X复盘 :
			case SgfType.Y复盘 :
				return string.Format("{0}发布了最新的对局复盘，快来听听老师的讲解吧。", 发布人);

			case SgfType.W故事 :
			case SgfType.X故事 :
			case SgfType.Y故事 :
				return string.Format("{0}发布了最新的历史故事，快来听听围棋故事吧。", 发布人);

			case SgfType.W棋道 :
				return string.Format("{0}发布了最新的棋道，快来学习围棋的礼仪知识吧。", 发布人);
			case SgfType.X棋道 :
				return string.Format("{0}发布了最新的棋道，快来学习象棋的礼仪知识吧。", 发布人);
			case SgfType.Y棋道 :
				return string.Format("{0}发布了最新的棋道，快来学习国际象棋的礼仪知识吧。", 发布人);

			case SgfType.V弟子规 :
				return string.Format("{0}发布了最新的弟子规，快来一起诵读吧。", 发布人);
			case SgfType.V动物兵法 :
				return string.Format("{0}发布了最新的动物兵法，快来听听动物们的兵法故事吧。", 发布人);
			case SgfType.V历史兵法 :
				return string.Format("{0}发布了最新的历史兵法，快来听听兵法故事吧。", 发布人);

			case SgfType.W视频 :
				return string.Format("{0}发布了最新的动画故事，快来看看有趣的围棋动画吧。", 发布人);
			case SgfType.X视频 :
				return string.Format("{0}发布了最新的动画故事，快来看看有趣的象棋动画吧。", 发布人);
			case SgfType.Y视频 :
				return string.Format("{0}发布了最新的动画故事，快来看看有趣的国际象棋动画吧。", 发布人);
			case SgfType.V视频 :
				return string.Format("{0}发布了最新的动画故事，快来看看有趣的动画吧。", 发布人);
		}
		throw Gbl.Exception("不支持的课件类型："+ 分类.ToString());
	}

	public string Def任务目标
	{
		get
		{
			if ( SgfTypeEx.Is题目(分类) || SgfTypeEx.Is知识题(分类) )
				return @"完成"+ 项目全称 +"题目《"+ 名称 +@"》(共"+ (数量 ?? "1") + "题)。";

			if ( SgfTypeEx.Is课件(分类) || SgfTypeEx.Is儿歌(分类) )
				return @"观看"+ 项目全称 +"课件《"+ 名称 +@"》。";

			if ( SgfTypeEx.Is棋谱(分类) || SgfTypeEx.Is对局(分类) )
				return @"观看"+ 项目全称 +"棋谱《"+ 名称 +@"》。";

			if ( SgfTypeEx.Is复盘(分类) )
				return @"观看"+ 项目全称 +"复盘《"+ 名称 +@"》。";

			if ( 分类 == SgfType.W故事 )
				return @"观看围棋历史故事《"+ 名称 +@"》。";
			if ( 分类 == SgfType.X故事 )
				return @"观看象棋历史故事《"+ 名称 +@"》。";
			if ( 分类 == SgfType.Y故事 )
				return @"观看国象历史故事《"+ 名称 +@"》。";

			if ( 分类 == SgfType.W棋道 )
				return @"学习棋道《"+ 名称 +@"》。";
			if ( 分类 == SgfType.X棋道 )
				return @"学习棋道《"+ 名称 +@"》。";
			if ( 分类 == SgfType.Y棋道 )
				return @"学习棋道《"+ 名称 +@"》。";

			if ( 分类 == SgfType.V弟子规 )
				return @"学习弟子规《"+ 名称 +"》";
			if ( 分类 == SgfType.V动物兵法 )
				return @"观看动物兵法故事《"+ 名称 +"》。";
			if ( 分类 == SgfType.V历史兵法 )
				return @"观看历史兵法故事《"+ 名称 +"》。";

			if ( SgfTypeEx.Is视频(分类) )
				return @"观看动画故事《"+ 名称 +"》。";

			throw Gbl.Exception( "不支持的课件类型：" + 分类 );
		}
	}
}
}
