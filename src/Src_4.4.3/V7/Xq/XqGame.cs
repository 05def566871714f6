/*
 * Builds a default lesson game whose text lines give GM, AP and a Fen for the standard xiangqi
 * opening position.
 */
namespace BelsaVo.Dortatix.Xq
{
    public class GameXc : Game
    {
        /// <summary>默认课件：标准开局局面</summary>
        public static GameXc Default()
        {
            var game = new GameXc();
            game.Lines = Line.FromMulti(
                "- GM: X课件",
                "  AP: BelsaVoV7",
                "  Fen: rnbakabnr/9/1c5c1/p1p1p1p1p/9/9/P1P1P1P1P/1C5C1/9/RNBAKABNR w - - 0 1"
                );
            return game;
        }

        /// <summary>
        /// Reads the AN value through Val; Default writes no AN line.
        /// </summary>
        public string AN { get { return Val("AN"); } }
    }
}
