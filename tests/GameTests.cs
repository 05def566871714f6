/*
 * These are xUnit tests for a library that reads and writes SGF game records and plays them on
 * boards. The boards include Go (GM[1] in the SGF standard), chess (GM[3]) and Chinese chess
 * (GM[7]). Each test builds its game from a literal string through SgfFile.CreateGame, so no test
 * shares state with another. The tests cover reading and writing text, parse errors, and choosing
 * the game kind from GM and TYPE. They also cover board rules, move notation, FEN checks, ratings,
 * and a manager that adds moves and steps through them.
 */
using System;
using System.Linq;
using BelsaVo;
using BelsaVo.Sgf;
using Xunit;
using Wq = BelsaVo.Sgf.Wq;
using Xq = BelsaVo.Sgf.Xq;
using Yq = BelsaVo.Sgf.Yq;

namespace Ds.Tests
{
    public class SgfTests
    {
        [Fact]
        public void SgfTextReadsIntoItsNodeTreeAndWritesBack()
        {
            // Coordinate letters count from a=1, so B[cc] reads as XY(3,3). Each parenthesised
            // group after W[gg] becomes one child of that node.
            var game = SgfFile.CreateGame("(;GM[1]SZ[9]PB[甲]PW[乙];B[cc]C[开局];W[gg](;B[cg];W[ce])(;B[gc]))");
            Assert.Equal("甲", ((SgfD)game).PB);
            var b1 = game.Root.Next;
            Assert.Equal(new XY(3, 3), b1.Xy);
            Assert.Equal(ColorType.黑, b1.Std.Color);
            Assert.Equal("开局", b1.Comment);
            var w1 = b1.Next;
            Assert.Equal(new[] { "B[cg]", "B[gc]" }, w1.Nexts.Select(n => n.Std.SgfText));
            // The first variation continues the main numbering: B[cc] is 1, W[gg] is 2, B[cg] is 3
            // and W[ce] is 4.
            Assert.Equal(4, w1.Nexts[0].Next.Number);       // 主线接着数手数
            Assert.Equal(1, w1.Nexts[1].Number);            // 变化图从 1 数起

            var text = game.GameText;
            var again = SgfFile.CreateGame(text);
            // Each node is keyed by its property texts, sorted ordinally, plus its child count, so
            // the comparison ignores the order in which properties are written.
            Func<SgfNode, string> props = n => string.Concat(n.Select(p => p.SgfText).OrderBy(t => t, StringComparer.Ordinal)) + n.Nexts.Count;
            Assert.Equal(game.AllNodes.Select(props), again.AllNodes.Select(props));
            // Writing the reread game must reproduce the same text, so the written form is stable
            // after one round trip.
            Assert.Equal(text, again.GameText);
        }

        [Fact]
        public void EscapedBracketIsReadAndBracketsInACommentAreWrittenAsAParameter()
        {
            // The two AB properties merge into one value list, and `\]` is an escaped bracket
            // inside the comment.
            var game = SgfFile.CreateGame(@"(;GM[1]SZ[9]AB[aa]AB[bb][aa];B[cc]C[见[图\]])");
            Assert.Equal(new[] { "aa", "bb" }, game.Root.Prop<WqSetup>().Vals);     // 重复的多值属性合并
            Assert.Equal("见[图]", game.Last.Comment);
            var text = game.GameText;
            // A comment that holds brackets is written as a $0 placeholder, and its text is
            // defined once in a <$0:...> entry.
            Assert.Contains("C[$0]", text);
            Assert.Contains("<$0:见[图]>", text);
            Assert.Equal("见[图]", SgfFile.CreateGame(text).Last.Comment);
        }

        [Fact]
        public void AnOpeningBracketInACommentDoesNotSwallowTheMovesThatFollowIt()
        {
            // The unescaped `[` inside C[...] must be read as text; otherwise W[gg] would be taken
            // into the comment instead of becoming its own node.
            var game = SgfFile.CreateGame(@"(;GM[1]SZ[9];B[cc]C[见[图\]];W[gg])");
            Assert.Equal("W[gg]", game.Last.Std.SgfText);
            Assert.Equal("见[图]", game.Last.Prev.Comment);
        }

        [Fact]
        public void BracketsInACommentInsideAVariationAreWrittenAsAParameterAndReadBack()
        {
            // Here the bracketed comment sits two levels deep in a variation, so the placeholder
            // must still be emitted and resolved there.
            var game = SgfFile.CreateGame(@"(;GM[1]SZ[9];B[cc](;W[gg];B[gd]C[见[图\]])(;W[gc]))");
            var text = game.GameText;
            Assert.Contains("<$0:见[图]>", text);
            Assert.Equal("见[图]", SgfFile.CreateGame(text).AllNodes.Single(n => n.Comment != null).Comment);
        }

        [Fact]
        public void DeletingAMoveKeepsItsContinuationAsTheMainLineAheadOfTheVariations()
        {
            // Deleting B[cc] lifts W[gg] into the root's children in first place, ahead of the
            // existing variation B[gc].
            var game = SgfFile.CreateGame("(;GM[1]SZ[9](;B[cc];W[gg])(;B[gc]))");
            game.Root.Next.Delete();
            Assert.Equal(new[] { "W[gg]", "B[gc]" }, game.Root.Nexts.Select(n => n.Std.SgfText));
        }

        /// <summary>
        /// Each row pairs bad text with its exact message. Rows in turn cover an unknown GM, a
        /// missing closing parenthesis, a lowercase property name, a repeated single-value SZ and
        /// an undefined $1 parameter.
        /// </summary>
        [Theory]
        [InlineData("(;GM[9]SZ[9])", "不可识别的对局类型！")]
        [InlineData("(;GM[1]SZ[9];B[aa]", "Sgf文本括号匹配异常！")]
        [InlineData("(;GM[1]SZ[9];b[aa])", "属性名称非法：b")]
        [InlineData("(;GM[1]SZ[9]SZ[13])", "不支持重复定义属性：SZ")]
        [InlineData("(;GM[1]SZ[9]C[$1])", "未定义参数：$1")]
        public void UnreadableSgfTextsThrowSgfException(string sgf, string message)
        {
            var ex = Assert.Throws<SgfException>(() => SgfFile.CreateGame(sgf));
            Assert.Equal(message, ex.Message);
        }

        /// <summary>
        /// GM and TYPE together choose both the SgfType and the concrete class; GM[51] with
        /// TYPE[故事] stays the base SgfGame.
        /// </summary>
        [Theory]
        [InlineData("(;GM[1]SZ[9])", SgfType.W棋谱, typeof(Wq.SgfWd))]
        [InlineData("(;GM[1]SZ[9]TYPE[课件])", SgfType.W课件, typeof(Wq.SgfWc))]
        [InlineData("(;GM[1]SZ[9]TYPE[死活题])", SgfType.W题目, typeof(Wq.SgfWp))]
        [InlineData("(;GM[7]TYPE[局面])", SgfType.X局面, typeof(Xq.SgfXp))]
        [InlineData("(;GM[3]TYPE[课件])", SgfType.Y课件, typeof(Yq.SgfYc))]
        [InlineData("(;GM[51]TYPE[故事])", SgfType.W故事, typeof(SgfGame))]
        [InlineData("(;GM[50]TYPE[知识题])", SgfType.V知识题, typeof(SgfVp))]
        public void GameAndTypePropertiesChooseTheKindOfGame(string sgf, SgfType type, Type kind)
        {
            var game = SgfFile.CreateGame(sgf);
            Assert.Equal(type, game.Type);
            Assert.IsType(kind, game);
        }
    }

    public class WqTests
    {
        /// <summary>
        /// Replays every main-line node, including the root's setup stones, onto a fresh board
        /// sized from SZ.
        /// </summary>
        static Wq.StoneBoard Play(SgfGame game)
        {
            var board = new Wq.StoneBoard(game.Size);
            game.MainNodes.ForEach(board.PlayNode创建方式);
            return board;
        }

        [Fact]
        public void AGroupWithoutLibertiesIsCapturedAndReplayedFromThePrisonersItRecords()
        {
            // Black stands at ba and ca; White stands at aa, bb and cb. After B[ee], the black
            // pair's last liberty is da, which White then fills.
            var game = SgfFile.CreateGame("(;GM[1]SZ[9]AB[ba][ca]AW[aa][bb][cb];B[ee];W[da])");
            var before = new Wq.StoneBoard(game.Size);
            // Take(2) stops after the root and B[ee], before W[da] is played.
            game.MainNodes.Take(2).ForEach(before.PlayNode创建方式);
            Assert.Equal(new[] { new XY(4, 1) }, before.CalcAirPos(new XY(2, 1)));     // 两子只剩一口气

            var board = Play(game);
            // W[da] removes both black stones, (2,1) and (3,1).
            Assert.True(board[2, 1].IsEmpty && board[3, 1].IsEmpty);
            Assert.Equal(new[] { "ba", "ca" }, game.Last.Std.Prisoners.Select(p => p.ToString()).OrderBy(s => s));
            // Building a board straight from the last node must match the replayed board, which
            // depends on the prisoners stored on each move.
            Assert.Equal(board.Data, new Wq.StoneBoard(game.Last).Data);
        }

        [Fact]
        public void OccupiedSuicideAndKoPointsAreRefused()
        {
            //  . B W
            //  B W . W      黑 cb 提 bb 成劫
            //  . B W
            var board = Play(SgfFile.CreateGame("(;GM[1]SZ[9]AB[ba][ab][bc]AW[bb][ca][db][cc];B[cb])"));
            // B[cb] has just captured the white stone on bb, so bb becomes the ko point.
            XY bb = new XY(2, 2), cb = new XY(3, 2);
            Assert.Equal(bb, board.Ko);
            // An immediate white retake at bb breaks the ko rule.
            Assert.Equal("这是违反规则的下法！", board.CanPlayEx(bb, Wq.ST.白));
            // cb is occupied by the black stone, so both the check and CreateMove refuse it.
            Assert.Equal("这个位置不能下子！", board.CanPlayEx(cb, Wq.ST.白));
            Assert.Throws<SgfException>(() => board.CreateMove(cb, Wq.ST.白));
            Assert.Equal(bb, board.Ko);                         // 非法着手不解除劫
            // The empty point aa is bounded only by black stones on ba and ab, so a white stone
            // there would have no liberties.
            Assert.Equal("这里不能走棋！", board.CanPlayEx(new XY(1, 1), Wq.ST.白));

            // A move pair elsewhere on the board clears the ko, so the retake becomes legal.
            board.CreateMove(new XY(7, 7), Wq.ST.白);       // 找劫
            board.CreateMove(new XY(7, 6), Wq.ST.黑);
            Assert.Null(board.CanPlayEx(bb, Wq.ST.白));
            // The retake captures the single stone on cb, and the ko point moves to cb.
            var retake = board.CreateMove(bb, Wq.ST.白);
            Assert.Equal(new[] { cb }, retake.Prisoners);
            Assert.Equal(cb, board.Ko);
        }

        [Fact]
        public void UndoingAPassBringsBackTheKoSoTheImmediateRecaptureIsStillRefused()
        {
            var board = Play(SgfFile.CreateGame("(;GM[1]SZ[9]AB[ba][ab][bc]AW[bb][ca][db][cc];B[cb])"));
            var bb = new XY(2, 2);
            // Undoing the pass must restore the ko point that the pass had cleared.
            board.UndoMove(board.CreateMove(XY.Pass, Wq.ST.白));
            Assert.Equal(bb, board.Ko);
            Assert.Equal("这是违反规则的下法！", board.CanPlayEx(bb, Wq.ST.白));
        }

        [Fact]
        public void HandicapStonesStandOnTheStarPointsAndWhiteMovesFirst()
        {
            var game = SgfFile.CreateGame("(;GM[1]SZ[9]HA[2])");
            var board = Play(game);
            // On 9×9, two handicap stones go to (3,7) and (7,3); with a handicap, White plays
            // first.
            Assert.Equal(new[] { new XY(3, 7), new XY(7, 3) }, board.Where(xy => board[xy].IsBlack).OrderBy(xy => xy.x));
            Assert.Equal(ColorType.白, game.FirstPlayer);
        }
    }

    public class XqTests
    {
        [Fact]
        public void MovesOfAnSgfGameGetTheClassicNotationWhichReadsBackIntoTheMoves()
        {
            // Red moves first and is written with W, so the moves run from (8,8) to (5,8) and so
            // on, with letters counted from a=1.
            var game = SgfFile.CreateGame("(;GM[7]TYPE[局面];W[hheh];B[hagc];W[hjgh])");
            var board = new Xq.StoneBoard(game.Root.Fen);
            game.MainNodes.ForEach(board.PlayNode创建方式);
            Assert.Equal(new[] { "炮二平五", "马８进７", "马二进三" }, game.MainNodes.Skip(1).Select(n => n.Std.经典读法));
            // The board part of the FEN after the three moves.
            Assert.Equal("rnbakab1r/9/1c4nc1/p1p1p1p1p/9/9/P1P1P1P1P/1C2C1N2/9/RNBAKAB1R", board.Create第一段文字());

            // A fresh board starts from the opening position, so parsing each notation string must
            // rebuild the same moves.
            var replay = new Xq.StoneBoard();       // 经典读法读回同样的着法
            foreach (var std in game.MainNodes.Skip(1).Select(n => n.Std))
            {
                var m = replay.CreateMoveFrom经典读法(std.经典读法);
                // Combine joins a move's from and to points into the single XY that the node
                // stores.
                Assert.Equal(std.Xy, m.Combine);
                replay.PlayMove(m);
            }
            Assert.Equal(ColorType.红, game.FirstPlayer);
        }

        /// <summary>
        /// Rows with a null FEN are checked against the opening position, as the row comments show.
        /// </summary>
        [Theory]
        [InlineData(null, "hhha", true)]        // 炮隔一子吃马
        [InlineData(null, "hhhc", false)]       // 炮吃子要有炮架
        [InlineData(null, "bjdi", false)]       // 蹩马腿
        [InlineData(null, "agbg", false)]       // 兵未过河不能横走
        [InlineData(null, "djei", true)]        // 仕四进五
        [InlineData("4k4/9/9/9/9/9/9/9/9/4K4 w", "ejfi", false)]     // 帅不斜走
        [InlineData("4k4/9/9/9/9/9/9/9/9/4K4 w", "eadb", false)]     // 将不斜走
        [InlineData("4k4/9/9/9/9/9/9/9/9/3K5 w", "djej", false)]     // 将帅不能照面
        [InlineData("4k4/9/9/9/9/2B6/9/9/9/3K5 w", "cfed", false)]   // 相不过河
        public void PiecesMoveByTheirRules(string fen, string move, bool canPlay)
        {
            // The four letters parse into one XY that carries both From and To.
            var xy = XY.Parse(move);
            Assert.Equal(canPlay, new Xq.StoneBoard(fen).CanPlay(xy.From, xy.To));
        }

        [Fact]
        public void AMoveThatAttacksTheGeneralIsMarkedAsCheck()
        {
            // The red chariot on (1,9) moves to file 4, the same file as the black general on
            // (4,1).
            var board = new Xq.StoneBoard("3k5/9/9/9/9/9/9/9/R8/4K4 w - - 0 1");
            var m = board.CreateMove(new XY(1, 9), new XY(4, 9));
            Assert.Equal("车九平六", m.经典读法);
            Assert.Equal(Xq.MoveType.将军, m.Type);
            Assert.True(board.Is将军(ColorType.黑));
            // The general moving from (4,1) to (4,2) stays on file 4, still under the chariot.
            Assert.False(board.CanPlay(new XY(4, 1), new XY(4, 2)));     // 走后仍被将军

            // With no generals on the board, the same move is a normal move and not check.
            var practice = new Xq.StoneBoard("9/9/9/9/9/9/9/9/R8/9 w");     // 练习局面：没有将帅
            Assert.Equal(Xq.MoveType.正常, practice.CreateMove(new XY(1, 9), new XY(4, 9)).Type);
        }

        [Fact]
        public void TheFrontOfTwoRedChariotsOnOneFileMovingSidewaysIsReadToTheNamedFile()
        {
            // Red chariots stand at (1,7) and (1,9) on one file; the one on row 7 is the front
            // one. Red counts files from the right, so column 6 reads as file 9−6+1=4.
            const string fen = "4k4/9/9/9/9/9/R8/9/R8/4K4 w";
            Assert.Equal("前车平四", new Xq.StoneBoard(fen).CreateMove(new XY(1, 7), new XY(6, 7)).经典读法);
            var m = new Xq.StoneBoard(fen).CreateMoveFrom经典读法("前车平四");
            Assert.Equal(new XY(1, 7), m.From);
            Assert.Equal(new XY(6, 7), m.To);
        }

        [Fact]
        public void FenIsCheckedAndTheSideToMoveIsSetOnTheRoot()
        {
            // The four rows fail on, in turn: only nine ranks, an unknown piece letter X, a rank
            // that sums to 4+1+5=10 squares, and side letter r.
            Assert.Throws<SgfException>(() => Xq.FenHelper.CheckValid("9/9/9/9/9/9/9/9/9 w"));
            Assert.Throws<SgfException>(() => Xq.FenHelper.CheckValid("4k4/9/9/9/9/9/9/9/9/4X4 w"));
            Assert.Throws<SgfException>(() => Xq.FenHelper.CheckValid("4k4/9/9/9/9/9/9/9/9/4K5 w"));
            Assert.Throws<SgfException>(() => Xq.FenHelper.CheckValid("4k4/9/9/9/9/9/9/9/9/4K4 r"));

            var game = SgfFile.CreateGame("(;GM[7]TYPE[局面])");
            // Setting Black first stores the default FEN with its side letter changed from w to b.
            Xq.FenHelper.Set黑先(game.Root, true);
            Assert.Equal(ColorType.黑, game.FirstPlayer);
            Assert.Equal(Xq.FenHelper.DefaultBoard.Replace(" w ", " b "), game.Root.Fen.Val);
            Xq.FenHelper.Set黑先(game.Root, false);
            // Clearing Black first removes the Fen property entirely rather than storing the
            // default.
            Assert.Null(game.Root.Fen);
        }
    }

    public class YqTests
    {
        [Fact]
        public void ChessMovesOfAnSgfGameGetTheirPgnTextAndMate()
        {
            // Counting rows downward, fgff is f2→f3, and the four moves form the shortest mate,
            // ending with the queen on h4.
            var game = SgfFile.CreateGame("(;GM[3]TYPE[局面];W[fgff];B[ebed];W[ggge];B[dahe])");
            var board = new Yq.StoneBoard();
            game.MainNodes.ForEach(board.PlayNode创建方式);
            Assert.Equal(new[] { "f3", "e5", "g4", "Qh4#" }, game.MainNodes.Skip(1).Select(n => n.Std.PgnText));
            Assert.Equal("rnb1kbnr/pppp1ppp/8/4p3/6Pq/5P2/PPPPP2P/RNBQKBNR", board.ToString());
            // The white king on e1, which is (5,8), may not step to f2, which is (6,7), because
            // the queen on h4 attacks that square.
            Assert.False(board.CanPlay(new XY(5, 8), new XY(6, 7)));      // 王不能走到受攻击的格子
            Assert.Equal(ColorType.白, game.FirstPlayer);
        }
    }

    public class RankTests
    {
        [Fact]
        public void AnEliteRatingAboveTheTitleTableHasNoStandardText()
        {
            // Under 中象, 1800 maps to 3p, but 1850 lies beyond the table and yields null, as it
            // does under 国象.
            Assert.Equal("3p", Rank.Elo2Text标准("中象", 1800));
            Assert.Null(Rank.Elo2Text标准("中象", 1850));
            Assert.Null(Rank.Elo2Text标准("国象", 1850));
        }
    }

    public class SeqMngTests
    {
        /// <summary>
        /// Tag depends on the kind of game: the captured points for Go, the classic notation for
        /// Chinese chess and the PGN move for chess.
        /// </summary>
        [Theory]
        [InlineData("(;GM[1]SZ[9]AB[ba][ca]AW[aa][bb][cb])", ";W[da]", "ca,ba")]     // 围棋：提两子
        [InlineData("(;GM[7]TYPE[局面])", ";W[hheh]", "炮二平五")]
        [InlineData("(;GM[3]TYPE[局面])", ";W[egee]", "e4")]
        public void TheGamesManagerAddsLegalMovesReplaysThemAndRefusesIllegalOnes(string sgf, string move, string tag)
        {
            var game = SgfFile.CreateGame(sgf);
            // These tests call SetSeq with the game before adding moves with CreateNext.
            var mng = SeqMng.Create(game);
            mng.SetSeq(game);
            var node = mng.CreateNext(move);
            Assert.Equal(tag, node.Std.Tag);

            // Going back to the root and one step forward must land on the node just added.
            mng.DoInva(game.Root);
            mng.GotoNext();
            Assert.Same(node, mng.Node);
            // Repeating the move from the new position is illegal, and CreateNext throws instead
            // of adding a node.
            Assert.Throws<SgfException>(() => mng.CreateNext(move));   // 该点已有子，或棋子已走开
            Assert.Empty(node.Nexts);                                    // 非法着手不留在棋谱里
        }

        [Fact]
        public void AnAddedMoveStillCountsAsUnsavedAfterTheManagerStepsBackAndForwardOverIt()
        {
            var game = SgfFile.CreateGame("(;GM[1]SZ[9])");
            var mng = SeqMng.Create(game);
            mng.SetSeq(game);
            mng.CreateNext(";B[ee]");
            mng.DoInva(game.Root);
            mng.GotoNext();
            // Stepping back and forth over the added move must not clear the unsaved flag.
            Assert.True(mng.IsModified);
        }
    }
}
