/*
 * A go game type with a factory for a new game and readers for a few root properties: who moves
 * first, whether ko is allowed, and the hint shown when a click does not suit MOp.
 */
using System;

namespace BelsaVo.Sgf.Wq
{
    public class SgfWp : SgfGameP
    {
        public SgfWp()
        {
        }

        /// <summary>
        /// Builds the game from SGF text; for example, size 9 gives SZ[9], and TYPE holds type as
        /// given.
        /// </summary>
        public static SgfWp Default(string type, int boardSize = 9)
        {
            return SgfFile.CreateGame<SgfWp>("(;GM[1]AP[BelsaVo:V6]CA[utf-8]SZ[" + boardSize + "]TYPE[" + type + "])");
        }

        public bool Is白先
        {
            get
            {
                // PL of W or w means white plays first; any other value gives false.
                return Val("PL").In("W", "w");
            }
        }

        public bool AllowKo
        {
            get
            {
                return Parser.ToBool(Val("ALLOWKO"));
            }
        }

        /// <summary>
        /// MOp is a type name, optionally followed by ':' and a custom hint. Returns null when MOp
        /// is null, when the type is unknown, or when clickOn fits it. Otherwise it returns the
        /// custom hint, or a built-in one when there is no ':'. For example, "黑子:x" clicked on a
        /// white stone gives "x".
        /// </summary>
        public string MOp提示文本(ST clickOn)
        {
            if (MOp == null)
                return null;

            var typeId = MOp;
            int comma = typeId.IndexOf(':');
            if (comma > 0) typeId = typeId.Substring(0, comma);

            switch (typeId)
            {
                case "空位": return clickOn.IsEmpty ? null : comma < 0 ? "请点击棋盘上的空位" : MOp.Substring(comma + 1);
                case "棋子": return clickOn.IsStone ? null : comma < 0 ? "请点击棋子" : MOp.Substring(comma + 1);
                case "黑子": return clickOn.IsBlack ? null : comma < 0 ? "请点击黑子" : MOp.Substring(comma + 1);
                case "白子": return clickOn.IsWhite ? null : comma < 0 ? "请点击白子" : MOp.Substring(comma + 1);
                default: break;
            }

            return null;
        }
    }
}
