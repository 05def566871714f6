/*
 * Builds a default game whose GM header holds the GameType name and writes SZ for boards other
 * than 19; Is白先 is true when PL is W or w, and AllowKo parses ALLOWKO as a bool.
 */
namespace BelsaVo.Dortatix.Wq
{
    public class GameWp : GameP
    {
        public static GameWp Default( GameType type, int boardSize = 9 )
        {
            var game = new GameWp
            {
                Lines = Line.FromMulti( $"- GM: {type}", "  AP: BelsaVoV7" ),
            };
            if( boardSize != 19 )
                game.SetProp( "SZ", boardSize.ToString( ) );
            return game;
        }

        #region 对外的
        public bool Is白先 => Val( "PL" ).In( "W", "w" );

        public bool AllowKo => Parser.ToBool( Val( "ALLOWKO" ) );
        #endregion
    }
}
