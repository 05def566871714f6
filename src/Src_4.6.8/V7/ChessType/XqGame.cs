/*
 * Builds a game whose lines hold only GM, taken from the given type's string form, and AP, with no
 * Fen.
 */
namespace BelsaVo.Dortatix.Xq
{
    /// <summary>象棋游戏</summary>
    public class GameXp : GameP
    {
        public new static GameXp Default(GameType type)
        {
            var game = new GameXp();
            game.Lines = Line.FromMulti(
                "- GM: " + type,
                "  AP: BelsaVoV7"
                );
            return game;
        }
    }
}
