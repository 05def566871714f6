/*
 * SgfXp builds problem games of a given TYPE and turns MOp into click prompts; SgfXc builds
 * courseware games with a fixed start position.
 */
using System;
using System.Windows.Forms;

namespace BelsaVo.Sgf.Xq {
	public class SgfXp : SgfGameP {
		public static SgfXp Default( string type ) {
			return SgfFile.CreateGame<SgfXp>( "(;GM[7]AP[BelsaVo:V6]CA[utf-8]TYPE[" + type + "])" );
		}

		/// <summary>
		/// MOp is a point kind, optionally followed by ':' and custom text. The result is null when
		/// the clicked point matches the kind or the kind is unknown; otherwise it is the custom
		/// text, or a built-in prompt when there is no colon. Example: "棋子:xxx" on an empty point
		/// gives "xxx".
		/// </summary>
		public string MOp提示文本( ST clickOn ) {
			if( MOp == null )
				return null;
			string mop = MOp;
			int wz = mop.IndexOf( ':' );
			if( wz > 0 )
				mop = mop.Substring( 0, wz );
			switch( mop ) {
				case "空位":
					if( clickOn.IsEmpty )
						return null;
					return wz < 0 ? "请点击棋盘上的空位" : MOp.Substring( wz + 1 );
				case "棋子":
					if( clickOn.IsStone )
						return null;
					return wz < 0 ? "请选择棋子" : MOp.Substring( wz + 1 );
				case "黑子":
					if( clickOn.IsBlack )
						return null;
					return wz < 0 ? "请选择黑方棋子" : MOp.Substring( wz + 1 );
				case "白子":
					if( clickOn.IsRed )
						return null;
					return wz < 0 ? "请选择红方棋子" : MOp.Substring( wz + 1 );
				default:
					return null;
			}
		}
	}

	public class SgfXc : SgfGame { 
		public static SgfXc Default() {
			return new SgfXc() {
				GameText = "(;GM[7]AP[BelsaVo:V6]CA[utf-8]TYPE[课件]\r\nrnbakabnr/9/1c5c1/p1p1p1p1p/9/9/P1P1P1P1P/1C5C1/9/RNBAKABNR w - - 0 1)"
			};
		}
		public string AN {
			get { return Val( "AN" ); }
		}
	}
}
