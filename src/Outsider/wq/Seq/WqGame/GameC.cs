/*
 * Builds a default courseware game whose header lines carry GM and AP, writes an SZ property only
 * for boards other than 19, and reads back the AN value.
 */
namespace BelsaVo.Dortatix.Wq
{
    public class GameWc : Game
    {
        public static GameWc Default( int boardSize = 9 )
        {
            var game = new GameWc
            {
                Lines = Line.FromMulti( "- GM: W课件", "  AP: BelsaVoV7" ),
            };
            if( boardSize != 19 )
                game.SetProp( "SZ", boardSize.ToString( ) );
            return game;
        }

        #region 对外的
        public string AN => Val( "AN" );
        #endregion
    }
}
