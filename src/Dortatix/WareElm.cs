/*
 * WareElm reads a content item from its XML attributes and from Misc, and derives display and task
 * text from them. The 分类 attribute, parsed as a GameType, drives most members. The first letter of
 * its name picks the game, and the rest of the name, or the Is* checks on it, picks the wording.
 * 编号 and Misc's 章节 attribute supply the source and chapter text. Members that reach a category
 * they do not handle throw through Gbl.Exception instead of returning null.
 */
using System;
using BelsaVo.AliOss;

namespace BelsaVo.Dortatix {
	public class WareElm : RootElm<WareElm> {

		public string 编号和名称 => 编号 + ":" + 名称;

		/// <summary>
		/// Null when 编号 is null or has no dash; otherwise 编号 is cut at the index of its first '-'.
		/// </summary>
		public string 来源 => !(编号?.Contains("-") ?? false) ? null : StrEx.Left(编号, 编号.IndexOf('-'));

		/// <summary>
		/// Chooses by the first letter of the enum name. GameType.Unknown, the default when 分类 is
		/// missing, starts with 'U' and so throws.
		/// </summary>
		public string 项目 => 分类.ToString()[0] switch {
				'W' => "围棋",
				'X' => "中象",
				'Y' => "国象",
				'V' => "综合",
				_ => throw Gbl.Exception()
			};

		public string 项目全称 => 分类.ToString()[0] switch {
				'W' => "围棋",
				'X' => "中国象棋",
				'Y' => "国际象棋",
				'V' => "综合",
				_ => throw Gbl.Exception()
			};

		public GameType 分类 => this.Enum<GameType>("分类", GameType.Unknown);

		/// <summary>
		/// Any category whose name ends in 题 is folded into one per-game key. The Is*内容 checks pick
		/// W, X or Y, and anything else falls to V. All other categories use their enum name as the
		/// key.
		/// </summary>
		public string ImageKey {
			get {
				var s = 分类.ToString();
				if (s.EndsWith("题")) {
					if (分类.Is围棋内容()) return "W题目";
					else if (分类.Is中象内容()) return "X题目";
					else if (分类.Is国象内容()) return "Y题目";
					else return "V题目";
				} else return 分类.ToString();
			}
		}

		/// <summary>
		/// A stored name always wins. Only 棋谱类 items get a generated one, and for each side the
		/// Misc attribute is preferred over this element's own. A missing side concatenates as an
		/// empty string.
		/// </summary>
		public override string 名称 {
			get {
				var name = base.名称;
				if (name != null) return name;
				if (!分类.Is棋谱类()) throw Gbl.Exception($"无法重载Ware名称(非{分类}类)");
				return (Misc.Attr("黑方") ?? Attr("黑方")) + " 与 " + (Misc.Attr("白方") ?? Attr("白方")) + " 的对局";
			}
		}

		public string 章节Txt {
			get {
				var list = Misc.Attr("章节");
				// The raw 章节 is returned when it is absent, when it has no '#', or when 编号 starts
				// with a digit. 编号 must be non-empty whenever 章节 is present.
				if (list == null || char.IsDigit(编号[0])) return list;
				var ss = list.Split('#');
				if (ss.Length == 1) return list;
				var ti = Bh.Get体系名称(编号);
				// A short first segment is widened with the game and the category suffix. For
				// example, 分类 W课件 and "初级" become "围棋初级课件".
				if (ss[0].Length < 6) ss[0] = 项目 + ss[0] + 分类.ToString().Substring(1);
				var t = ti + ss[0] + "系列";
				var lesson = Get课次();
				// Segments past the third are ignored.
				if (ss.Length == 2) return t + "-" + lesson;
				else return t + "-" + ss[1] + "-" + lesson;

				// Strips one leading zero from the last segment. If its first three characters
				// parse as a number, they become a book and a lesson. "0205" gives 第2册-第5课, and
				// "312" gives 第3册-第12课.
				string Get课次() {
					var last = ss.Length == 2 ? ss[1] : ss[2];
					if (last.StartsWith("0")) last = last.Substring(1);
					if (last.Length < 3) return last;
					if (!int.TryParse(StrEx.Left(last, 3), out _)) return last;
					if (last[1] == '0') {
						return $"第{last[0]}册-第{last[2]}课";
					} else {
						return $"第{last[0]}册-第{last.Substring(1, 2)}课";
					}
				}
			}
		}

		public bool Is链接 => Bool("Is链接");

		public bool Is内容集 => Misc.Attr("Rid") == null;

		public bool Is棋谱复盘 => 分类.ToString().Substring(1) == "棋谱" && Misc.HasAttr("复盘Rid");

		public WareElm(PkElm.Builder bb) : base(bb) { }

		/// <summary>
		/// The checks run in this order. 题目 and 局面 default a missing count to 1, but 题目集 does not.
		/// </summary>
		public string Get摘要() {
			var misc = Misc;
			if (分类.Is题目()) {
				return $"共{misc.数量 ?? "1"}题";
			} else if (分类.Is题目集()) {
				return $"共{misc.数量}题";
			} else if (分类.Is局面() || 分类.Is局面集()) {
				return $"共{misc.数量 ?? "1"}个";
			} else if (分类.Is棋谱() || 分类.Is复盘()) {
				return Str.Joins(misc.Has名称 ? $"{misc.黑方}-{misc.白方}" : null, misc.结果, (string)(misc.Has日期 ? "弈于" + misc.日期 : null));
			} else if (分类.Is可播放内容()) {
				return $"时长{misc.时长}";
			} else throw Gbl.Exception();
		}

		/// <summary>
		/// Reloads the element's XML with "&lt;Ware" renamed to "&lt;Ms". It then blanks 名称, 编号,
		/// Rid and 时间 before returning the XML.
		/// </summary>
		public string Get描述Xml() {
			var yml = Load(OuterXml.Replace("<Ware", "<Ms"));
			yml.SetAttr("名称", null);
			yml.SetAttr("编号", null);
			yml.SetAttr("Rid", null);
			yml.SetAttr("时间", null);
			return yml.OuterXml;
		}

		/// <summary>
		/// Question categories are handled before the switch. Every other category must match a
		/// case exactly or it throws.
		/// </summary>
		public string GetDef任务描述(string 发布人) {
			string desci;
			if (分类.Is题目集() || 分类.Is题目()) desci = $"{发布人}给你发布了题目作业，快来完成作业，获取奖励。";
			else
				switch (分类) {
				case GameType.W课件:
				case GameType.W儿歌:
					desci = $"{发布人}发布了最新的围棋课件，快来学习最新的围棋知识吧。";
					break;
				case GameType.X课件:
				case GameType.X儿歌:
					desci = $"{发布人}发布了最新的象棋课件，快来学习最新的象棋知识吧。";
					break;
				case GameType.Y课件:
				case GameType.Y儿歌:
					desci = $"{发布人}发布了最新的国际象棋课件，快来学习最新的国际象棋知识吧。";
					break;
				case GameType.W棋谱:
				case GameType.X棋谱:
				case GameType.Y棋谱:
					desci = $"{发布人}发布了最新的棋谱，快来看看高手们的对局吧。";
					break;
				case GameType.W复盘:
				case GameType.X复盘:
				case GameType.Y复盘:
					desci = $"{发布人}发布了最新的对局复盘，快来听听老师的讲解吧。";
					break;
				case GameType.W故事:
				case GameType.X故事:
				case GameType.Y故事:
					desci = $"{发布人}发布了最新的历史故事，快来听听围棋故事吧。";
					break;
				case GameType.W棋道:
					desci = $"{发布人}发布了最新的棋道，快来学习围棋的礼仪知识吧。";
					break;
				case GameType.X棋道:
					desci = $"{发布人}发布了最新的棋道，快来学习象棋的礼仪知识吧。";
					break;
				case GameType.Y棋道:
					desci = $"{发布人}发布了最新的棋道，快来学习国际象棋的礼仪知识吧。";
					break;
				case GameType.W弟子规:
				case GameType.X弟子规:
				case GameType.Y弟子规:
					desci = $"{发布人}发布了最新的弟子规，快来一起诵读吧。";
					break;
				case GameType.V动物兵法:
					desci = $"{发布人}发布了最新的动物兵法，快来听听动物们的兵法故事吧。";
					break;
				case GameType.V历史兵法:
					desci = $"{发布人}发布了最新的历史兵法，快来听听兵法故事吧。";
					break;
				case GameType.W视频:
					desci = $"{发布人}发布了最新的动画故事，快来看看有趣的围棋动画吧。";
					break;
				case GameType.X视频:
					desci = $"{发布人}发布了最新的动画故事，快来看看有趣的象棋动画吧。";
					break;
				case GameType.Y视频:
					desci = $"{发布人}发布了最新的动画故事，快来看看有趣的国际象棋动画吧。";
					break;
				case GameType.V视频:
					desci = $"{发布人}发布了最新的动画故事，快来看看有趣的动画吧。";
					break;
				default:
					throw Gbl.Exception("不支持的课件类型：" + 分类);
				}
			return desci;
		}

		/// <summary>
		/// 题目集 and 题目/知识题 give the same text, with the count from Misc defaulting to 1.
		/// </summary>
		public string Def任务目标 {
			get {
				if (分类.Is题目集()) return "完成" + 项目全称 + "题目《" + 名称 + "》(共" + (Misc.Attr("数量") ?? "1") + "题)。";
				else if (分类.Is题目() || 分类.Is知识题()) return "完成" + 项目全称 + "题目《" + 名称 + "》(共" + (Misc.Attr("数量") ?? "1") + "题)。";
				else if (分类.Is课件() || 分类.Is儿歌()) return "观看" + 项目全称 + "课件《" + 名称 + "》。";
				else if (分类.Is棋谱()) return "观看" + 项目全称 + "棋谱《" + 名称 + "》。";
				else if (分类.Is复盘()) return "观看" + 项目全称 + "复盘《" + 名称 + "》。";
				else if (分类 == GameType.W故事) return "观看围棋历史故事《" + 名称 + "》。";
				else if (分类 == GameType.X故事) return "观看象棋历史故事《" + 名称 + "》。";
				else if (分类 == GameType.Y故事) return "观看国象历史故事《" + 名称 + "》。";
				else if (分类 == GameType.W棋道) return "学习棋道《" + 名称 + "》。";
				else if (分类 == GameType.X棋道) return "学习棋道《" + 名称 + "》。";
				else if (分类 == GameType.Y棋道) return "学习棋道《" + 名称 + "》。";
				else if (分类.In(GameType.W弟子规, GameType.X弟子规, GameType.Y弟子规)) return "学习弟子规《" + 名称 + "》";
				else if (分类 == GameType.V动物兵法) return "观看动物兵法故事《" + 名称 + "》。";
				else if (分类 == GameType.V历史兵法) return "观看历史兵法故事《" + 名称 + "》。";
				else if (分类.Is视频()) return "观看动画故事《" + 名称 + "》。";
				else throw Gbl.Exception("不支持的课件类型：" + 分类);
			}
		}
	}
}
