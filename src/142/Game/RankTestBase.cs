/*
 * Runs a rank test one question at a time. RandomLoad turns CurrentData.Elo into a course code
 * with Get对应课程编号, picks a random courseware row and a random position in its SGF file, then hands
 * that position to the callback. Run答对 and Run答错 stamp the result on CurrentData and append a copy
 * of it to Answers. GetAnswersString writes Answers into an XML element, and 重新加载之前的评测信息 rebuilds
 * Answers from that element. Subclasses decide the next level and the final reward, and
 * GetDisplayMsg turns an Elo change into the message shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaVo.Sgf.Wq;
using BelsaVo.Pub.Data;
using DbClassLib;

/// <summary>
/// 编写设计时产生的主要的困惑：
/// 1. 对每一个题目都要求学生必须给出正确反应。答对一道题目，直接走下一题，答错一道题目，附一张图指定下一题。答错一题往往会大上一截。
///    一种解决方法，不给答对的题目给计分。这很容易造成强者太多、弱者太少的局面。
///    另一种方法，如果不能正确解那么将有多余的两步以上的变化，可判断获得这个答案是靠猜的。
///    怎么定义？可以说这一题，有两步以上的判断才获得它的正解，这种情况比较边缘，应当当成不会处理。
///    还有一种情况，3级的程度，能解同样级数的题，能解3级题的60%以上，可以升3级。4⇒5级。
/// 2. 对高段上位者而言，试图解一个级位题目，应当是有难度的，不能给出很高的级位。
///    同样，对7级而言，可能有的题目很容易，但不会有更好的级位。
///    题目固定，可全部参与考核归一；如果是跟随算法，如何计算是8段的？
///
/// 用胜负来归一不理想，比如第一步开战，胜负为 is黑胜,当下一步尝试计算时，他显示白胜。那么是不是应当算作全对？
/// </summary>
namespace BelsaVo.Sgf.Wq
{
	public abstract class RankTestBase
	{
		/// <summary>
		/// 正在答的题目，假定这道题目的局面是第Pos题目的局面。
		/// </summary>
		public AnswerData CurrentData;

		/// <summary>
		/// 取得下一个级别，通常是一个级数表。这个级数表只在测试前给定。
		/// </summary>
		public abstract decimal Make下一个级别();

		/// <summary>
		/// 测试完毕，需要返回奖惩信息，如果奖惩信息为0，将提示学生“继续努力”。
		/// </summary>
		public abstract decimal On测试完毕();

		/// <summary>
		/// 从Elo值转换为对应的课程编号。
		/// </summary>
		public static string Get对应课程编号(decimal elo)
		{
			// 测试用的课程是DZFWWKW.AZ与DZFWWKX.AG两套课程，对应28级练习30级至3级练习36级，以及3段至8段的测试。
			// 进行测试时，如果不是配对的棋力，将一律抽取4级对应的局面。这个算法保证了级低的学生不会面临过高的难度。
			// 也保证了级高的学生不会做基础题。
			// 届时，如果有更多更细嫩的棋力局面招待测试，应考虑替换这套课程。
			// 比如将25级至8段分成58级，可以让测试的局面更读进细分。

			int a = Math.Min(33, (int)Math.Max(0, elo.Elo2Lv() - 1));
			// a is Elo2Lv() minus one, clamped to 0..33. Values 0..25 become letters A..Z of the
			// first course, and 26..33 become A..H of the second. For example, a = 27 becomes 1
			// after the subtraction, giving "DZFWWKX" + 'B'.
			string ver = "DZFWWKW";
			if (a >= 26)
			{
				ver = "DZFWWKX";
				a -= 26;
			}
			// Adding a to 'A' gives the course letter, so the code is always the course prefix
			// plus one letter.
			return ver + ((char)(('A') + a)).ToString();
		}

		/// <summary>
		/// 表示每一次问答的集合。
		/// </summary>
		public struct AnswerData
		{
			public WareElm Ware;
			/// <summary>
			/// Pos is the index of the game inside the loaded SGF file, as chosen by RandomLoad.
			/// </summary>
			public int Pos;
			public decimal Elo;
			public bool Result;
			/// <summary>
			/// Pos is shown one-based, so Pos 0 appears as "第1题".
			/// </summary>
			public string Msg => Ware.名称 + "," + Elo.Elo2Text() + ",第" + (Pos + 1) + "题";
			public override string ToString()
			{
				return "Rank=" + Elo.Elo2Text() + "," + (Result ? "答对" : "答错");
			}
		}

		/// <summary>
		/// 开局状态时为null，游戏开始直到结束，这个值都是正确的。
		/// </summary>
		public List<AnswerData> Answers = new List<AnswerData>();

		/// <summary>
		/// 返回回答问题的集合，以便存入数据库。
		/// </summary>
		public string GetAnswersString()
		{
			// The Type attribute depends on the runtime type: a RankTest第一次考级 instance is saved as
			// "第一次" and any other subclass as "升降级".
			var elm = PkElm.LoadXml("<RankTest />");
			elm.SetAttr("Type", this is RankTest第一次考级 ? "第一次" : "升降级");
			// 取得过程中的级别集合文本。
			Str s = new Str();
			string s2 = null;
			// Levels are joined with commas, and results become one character per answer: 'A' for
			// right, '0' for wrong. For example, right then wrong gives "A0".
			foreach (AnswerData it in Answers)
			{
				s.Join(it.Elo.Elo2Text标准(), ",");
				s2 += it.Result ? "A" : "0";
			}

			// Only s is compared against null; when it converts to null, neither attribute is
			// written, and a later restore then returns without adding anything.
			if ((string)s != null)	// s2 一定不为null
			{
				elm.SetAttr("结果", s2);
				elm.SetAttr("等级", (string)s);
			}
			return elm.OuterXml;
		}

		/// <summary>
		/// 继续以前的评测
		/// </summary>
		public void 重新加载之前的评测信息(PkElm backupElm)
		{
			// If either attribute is missing, the restore is skipped and Answers is left
			// unchanged.
			if (!backupElm.HasAttr("结果") || !backupElm.HasAttr("等级")) return;

			string chgResults = backupElm.Attr("结果");//"AA0A0A0A0AAAAAAAAAAAAAA00AAA0000A0A"
			string[] chgElos = backupElm.Attr("等级").Split(',');//ex:"25级,18级,25级,18级,18级,9级,10级,10级,13级,12级,14级,13级,13级,13级,13级,13级,13级,12级,13级,13级,13级,13级,11级,10级,11级,10级,10级,11级,10级,9级,10级,11级,10级,10级,10级,11级"

			// 恢复之前的答题数据。
			if (chgElos.Length != chgResults.Length) { Gbl.Break(); return; }
			// Restored entries carry only Elo and Result. Ware stays null and Pos stays 0, which
			// is why Is重复回答的题目 reads the name through ?.
			for (int a = 0; a < chgElos.Length; a++)
			{
				var cLv = chgElos[a];
				AnswerData it = new AnswerData(); it.Elo = cLv.Text2Elo();
				it.Result = chgResults[a] == 'A';
				Answers.Add(it);
			}
		}

		/// <summary>
		/// 做过了的题目累加增加的难度系数没什么意义，但是，不能做同样的题目，即使难度系数不同。
		/// </summary>
		public bool Is重复回答的题目 => Answers.Any(a => a.Pos == CurrentData.Pos && a.Ware?.名称 == CurrentData.Ware.名称);

		/// <summary>
		/// 答对了。
		/// </summary>
		public void Run答对()
		{
			// AnswerData is a struct, so Add stores a copy; later changes to CurrentData do not
			// alter entries already in Answers.
			CurrentData.Result = true;
			Answers.Add(CurrentData);
		}

		/// <summary>
		/// 答错了。
		/// </summary>
		public void Run答错()
		{
			CurrentData.Result = false;
			Answers.Add(CurrentData);
		}

		/// <summary>
		/// These are the bounds of the rank range, taken from the text forms "25级" and "9d".
		/// </summary>
		public decimal MinRank = "25级".Text2Elo();
		public decimal MaxRank = "9d".Text2Elo();

		public virtual string GetDisplayMsg(bool is老师, decimal oldElo, decimal deltaElo)
		{
			// A zero change gets a short message with no numbers, for both teachers and students.
			if (deltaElo == decimal.Zero)
				return is老师 ? "谢谢您参与了启明体系的级位测试！您这次的测试成绩与你目前的棋力相符。" : "你的测试成绩符合你目前的棋力！";

			string msg = null;
			if (is老师)
			{
				msg = "谢谢您参与了启明体系的级位测试！";
				if (deltaElo > decimal.Zero)
					msg += "您这次的测试成绩比你的对弈能力好，你的对弈等级分已作调整：" + oldElo + " => " + (oldElo + deltaElo);
				else
					msg += "您这次的测试成绩比你的对弈能力差，你的对弈等级分已作调整：" + oldElo + " => " + (oldElo + deltaElo);
			}
			else
			{
				// Students get a message chosen by how many levels the new Elo differs from the
				// old one. Only differences of 2, 1, 0 and -1 have text; any other difference
				// calls Gbl.Break and returns null.
				switch (RankW.Elo2Lv(oldElo + deltaElo) - RankW.Elo2Lv(oldElo))
				{
				case 2:
					msg = "你的成绩非常棒！达到升两级的分数。教官现在授予你 " + (oldElo + deltaElo).Elo2Text() + " 的棋力等级，希望你再接再厉！";
					break;
				case 1:
					msg = "你取得了优良的成绩！达到升级的分数。教官现在授予你 " + (oldElo + deltaElo).Elo2Text() + " 的棋力等级，希望你再接再厉！";
					break;
				case 0:
					msg = "你的测试成绩符合你目前的棋力，" + (deltaElo > decimal.Zero ? "等级分增加了：" + deltaElo : "等级分减少了：" + -deltaElo);
					break;
				case -1:
					msg = "你的成绩不太理想！你被降级为 " + (oldElo + deltaElo).Elo2Text() + " 的棋力等级，希望你今后能努力向上，争取进步！";
					break;
				default:
					Gbl.Break();
					break;
				}
			}
			return msg;
		}

		/// <summary>
		/// 随机在一个等级的题目区域装入一个题目，随机抽取某个位置，装入题目后运行回调。
		/// </summary>
		public void RandomLoad(AsyncSql asql, Action<SgfWp> callback)
		{
			// ORDER BY NEWID() with TOP 1 picks one random courseware row whose 来源 matches the
			// course code for CurrentData.Elo, so Elo must be set before calling.
			var sql = "SELECT TOP 1 编号,名称,分类,Rid=rid,数量,Elo,时间 FROM p课件视图\nWHERE 来源='" + Get对应课程编号(CurrentData.Elo) + "' ORDER BY NEWID()";
			// FOR XML RAW('W'),TYPE returns that row as a single W element with one attribute per
			// column, which is read as a WareElm.
			asql.RunElm(sql + " FOR XML RAW('W'),TYPE", (WareElm ware) =>
			{
				SuData.LoadText(asql.Page, ware.Rid, sgf =>
				{
					CurrentData.Ware = ware;
					try
					{
						var file = new SgfFile(sgf);
						// Pos is a random index into the file's games.
						CurrentData.Pos = Gbl.Rand(file.Count);
						// A repeated question is re-drawn only once; the second draw is not
						// checked again.
						if (Is重复回答的题目) CurrentData.Pos = Gbl.Rand(file.Count);

						Console.WriteLine("正在装入的测试题目：" + CurrentData.Msg);
						callback.Call((SgfWp)file[CurrentData.Pos]);
					}
					catch (SgfException e)
					{
						Gbl.Error("读入 " + ware.名称 + " 的测试题目时发生错误！\r\n" + e.GetExceptionMsg());
						// After an SGF parse error the whole load is retried with a new random
						// row, and nothing limits how many retries happen.
						RandomLoad(asql, callback);
					}
				});
			});
		}

	}
}
