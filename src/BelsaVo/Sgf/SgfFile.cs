/*
 * Holds the games of one SGF text as a list and converts between list and text. Reading goes
 * through the FileText setter, which strips an optional leading <$:...> resource header and lets
 * SgfParser.SetFile refill the list. The getter rebuilds that header from all games' resources and
 * concatenates each game's GameText. The public constructors end in that setter, and so do the
 * static helpers. Add, Insert and CreateEmptyGame set each added game's File to this list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BelsaVo.Sgf
{
    public class SgfFile : List<SgfGame>
    {
        #region 静态方法

        public static string ReadText(string path)
        {
            var text = File.ReadAllText(path);//可兼容utf-8
            // A .sgf file that declares CA[gb2312], or that EncodingHelper judges to be in the
            // system default encoding, is read again as GB2312. Its CA value is then set to utf-8,
            // since the returned string is no longer GB2312 text; other files keep the first read.
            if (path.EndsWith(".sgf", StringComparison.CurrentCultureIgnoreCase))
            {
                int p = text.IndexOf("CA[gb2312]", StringComparison.CurrentCultureIgnoreCase);
                if (p >= 0 || EncodingHelper.GetType(path) == Encoding.Default)//ANSI需要单独处理
                {
                    text = Regex.Replace(File.ReadAllText(path, Encoding.GetEncoding("GB2312")), @"CA\[gb2312\]", "CA[utf-8]", RegexOptions.IgnoreCase);
                }
            }
            return text;
        }

        public static SgfFile ReadFile(string path) { return new SgfFile(ReadText(path)); }

        public static SgfGame CreateGame(string sgf)
        {
            var type = SgfEx.检测类型(sgf);
            if (type == SgfType.Unknown) throw new SgfException("不可识别的对局类型！");
            // Only the first game is returned, but any later games in the text are still parsed
            // and can throw.
            return new SgfFile(sgf)[0];
        }
        public static SgfGame CreateGame(WareElm ware) { return new SgfFile(ware)[0]; }

        /// <summary>
        /// The cast throws InvalidCastException when the parsed game is not a GAME.
        /// </summary>
        public static GAME CreateGame<GAME>(string gameText) where GAME : SgfGame, new() { return (GAME)(object)CreateGame(gameText); }
        public static GAME CreateGame<GAME>(WareElm ware) where GAME : SgfGame, new()  { return (GAME)(object)new SgfFile(ware)[0]; }

        #endregion

        #region FileText

        public string FileText
        {
            get
            {
                // When Join yields text, it is wrapped as a <$:...> header followed by a blank
                // line, which the setter strips again on reading.
                var txt = this.SelectMany(g => g.EnumResources).Distinct().Join(null, ",");
                if (txt != null) txt = "<$:" + txt + ">\r\n\r\n";

                foreach (var game in this)
                {
                    // The first game and games flagged Is连续的序列 follow the preceding text directly;
                    // every other game starts on a new line.
                    if (game.Is连续的序列 || game.Index == 0) { txt += game.GameText; continue; }
                    txt += "\r\n" + game.GameText;
                }
                return txt;
            }
            set
            {
                if (value.StartsWith("<$:"))//<$:1234?x-4321>  <$:1234?x?x?x?x-4444>
                {
                    // Drops everything through the first '>' together with the whitespace after
                    // it; a header without '>' throws.
                    int p = value.IndexOf('>');
                    if (p < 0) throw new SgfException("无法解释Sgf文本！");
                    value = value.Substring(p + 1).TrimStart(default(char[]));
                }
                SgfParser.SetFile(this, value);
            }
        }

        #endregion
        #region 人性化出入口

        public WareElm Ware { get; set; }//如果是从WareElm构造，则记录这个WareElm。人性化出入口
        public string Name { get { return Ware?.名称; } }

        private SgfFile() { }
        public SgfFile(string sgf) { this.FileText = sgf; }
        public SgfFile(WareElm ware)
        {
            this.Ware = ware;
            var sgf = Ware.Rid.ReadText();
            this.FileText = sgf;
        }

        #endregion

        #region Empty

        public SgfGame CreateEmptyGame(SgfType type)
        {
            var game = CreateEmptyGameCore(type);
            game.File = this;
            Add(game);
            return game;
        }
        private SgfGame CreateEmptyGameCore(SgfType type)
        {
            // Story types are settled before the switch. In each board family 题目 and 局面 share one
            // class, as do W棋谱 and W复盘, and any type without a case throws.
            if (type.Is故事内容())
            {
                if (type.Is知识题()) return new SgfVp();
                return new SgfGame();
            }
            switch (type)
            {
                case SgfType.W题目: return new Wq.SgfWp();
                case SgfType.W局面: return new Wq.SgfWp();
                case SgfType.W课件: return new Wq.SgfWc();
                case SgfType.W棋谱:
                case SgfType.W复盘: return new Wq.SgfWd();

                case SgfType.X题目: return new Xq.SgfXp();
                case SgfType.X局面: return new Xq.SgfXp();
                case SgfType.X课件: return new Xq.SgfXc();

                case SgfType.Y题目: return new Yq.SgfYp();
                case SgfType.Y局面: return new Yq.SgfYp();
                case SgfType.Y课件: return new Yq.SgfYc();
                default: throw Gbl.Exception("未支持的类型：" + type.ToString());
            }
        }

        /// <summary>
        /// These hide rather than override the List&lt;SgfGame&gt; methods, so File is set only
        /// when the call is made through an SgfFile reference.
        /// </summary>
        public void Add(SgfGame game)
        {
            base.Add(game);
            game.File = this;
        }
        public void Insert(int index, SgfGame game)
        {
            base.Insert(index, game);
            game.File = this;
        }

        #endregion
    }
}
