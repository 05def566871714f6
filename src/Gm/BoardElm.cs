/*
 * Renders a Go board as a square layer whose side is the element's height (800 by default). It
 * computes grid spacing and origin for the game's size, paints grid, star points and coordinate
 * labels into bitmaps, and maps the cursor back to an intersection. OnInit must run first: it
 * stores the manager that Node, Game and Board read through, and it fills Box, Rad, BeginX and
 * BeginY, which all drawing and hit-testing use. After that, OnInva replays every node from the
 * root into the six child layers, and OnNext feeds one new node to the same layers.
 */
using System.Drawing;
using BelsaVo.Sgf;
using BelsaVo.Sgf.Wq;

namespace BelsaVo.Svg.Wq
{
    /// <summary>
    ///   这是尺寸为800x800的棋盘显示区。
    /// </summary>
    public partial class BoardElm : BoardElmBase, IMouseOn
    {
        #region 公共属性
        /// <summary>
        ///   鼠标所在的交叉点的坐标。
        /// </summary>
        public XY GetXY()
        {
            return GetXY(Stones.GetCursorPos());
        }
        private XY GetXY(Point pos)
        {
            // Each intersection owns a square 0.98 Box wide, centred on it, and adding pd makes
            // that square start at a multiple of Box. Example with Box 86 and BeginX -30: pd is
            // 42.14, so cursor x 100 gives 172.14, remainder 0.14 and index 2, and CenterX(2) is
            // 142. A remainder above 84.28 falls in the strip between squares and yields UnKnown.
            float pd = Box * 0.98f / 2;
            float x = pos.X + pd - BeginX;
            float y = pos.Y + pd - BeginY;
            if (x % Box > 2 * pd || y % Box > 2 * pd) return XY.UnKnown;
            var xy = new XY((int)(x / Box), (int)(y / Box));
            return (Board.InBoard((xy)) ? xy : XY.UnKnown);
        }
        /// <summary>
        ///   当前棋谱管理器。
        /// </summary>
        public SeqMngW Mng { get; private set; }
        /// <summary>
        ///   Mng 简写。
        /// </summary>
        public SgfNode Node { get { return Mng.Node; } }
        /// <summary>
        ///   Mng 简写。
        /// </summary>
        public SgfGame Game { get { return Mng.Game; } }
        /// <summary>
        ///   Mng 简写。
        /// </summary>
        public StoneBoard Board { get { return Mng.Board; } }
        /// <summary>
        /// The enum's zero value means not set, so the getter falls back to a default chosen by
        /// game type; any other type reaches Gbl.Break and returns 不显示.
        /// </summary>
        private BoardSequenceType boardSequence;
        public virtual BoardSequenceType BoardSequence
        {
            get
            {
                if (boardSequence != 0) return boardSequence;
                if (Node.Game is SgfWp) return BoardSequenceType.显示所有棋子顺序;
                if (Node.Game is SgfWd) return BoardSequenceType.使用数字指示最后一手;
                if (Node.Game is SgfWc) return BoardSequenceType.显示所有棋子顺序;
                Gbl.Break();
                return BoardSequenceType.不显示;
            }
            set
            {
                // Only the mark layer is rebuilt: it is cleared and every node from the root is
                // replayed into it. Before OnInit there is no manager, so the value is only
                // stored.
                boardSequence = value;
                if (Mng == null) return;
                Marks.Initialize();
                Node.EnumFromRoot.ForEach(Marks.PlayNode);
            }
        }
        public BoardElm.SeLectElm SeLect;
        /// <summary>
        /// The constructor overwrites this with the element height; 800 versus any other length
        /// selects the 9x9 spacing and padding below.
        /// </summary>
        public float BoardLen { get; private set; } = 800;
        #endregion
        protected override bool IsStone(XY xy)
        {
            return Board[xy].IsStone;
        }
        protected override ColorType Get棋子颜色(XY xy)
        {
            return (ColorType)Board[xy];
        }
        /// <summary>
        ///   以下属性是为了更好的操作子元素。
        /// </summary>
        public StoneElm Stones;
        public CapElm Capture;
        protected override JvgElm BuildById(string id)
        {
            switch (id)
            {
                case "Stones": return new StoneElm();
                case "Marks":  return new MarkElm();
                case "SeLect": return new SeLectElm();
                case "FreeHand": return new FreeHandElm();
                case "Pic": return new PicElm();
                case "Capture": return new CapElm();
                default: return null;
            }
        }

        #region 构造函数和析构函数
        public BoardElm()
        {
            // BoardLen has to be set before side is taken from it and before any spacing is
            // chosen.
            BoardLen = Size.Height; // Must!
            int side = (int)BoardLen;
            Stones = ById<StoneElm>("Stones");
            Marks = ById<MarkElm>("Marks");
            // When the layout has no SeLect child, the selection, free-hand, picture and capture
            // layers are appended, each side by side, and their fields are taken from the returned
            // elements.
            if (ById("SeLect") == null) // 创建的是围棋试外相关棋盘。这里是选择类型。
            {
                SeLect = Append<SeLectElm>(string.Format("g|id=SeLect|Size={0},{1}", side, side));
                FreeHand = Append<FreeHandElm>(string.Format("g|id=FreeHand|Size={0},{1}", side, side));
                Pic = Append<PicElm>(string.Format("g|id=Pic|Size={0},{1}", side, side));
                Capture = Append<CapElm>(string.Format("g|id=Capture|Size={0},{1}", side, side));
            }
            InitializeElm();
        }
        protected virtual void InitializeElm()
        {
        }
        #endregion
        /// <summary>
        /// The cast throws for any other manager type. The board image keeps the size it was drawn
        /// for in its BoardSize attribute, so the bitmaps are rebuilt only when a game of another
        /// size is opened; spacing is computed first because the grid and labels read Box and
        /// BeginX/BeginY.
        /// </summary>
        public override void OnInit(SeqMng mng)
        {
            Mng = (SeqMngW)mng;
            var board = ById<ImageElm>("棋盘");
            if (board.Int("BoardSize") != Game.Size)
            {
                var area = WpEffectiveArea.全盘(Game.Size);
                CalcDrawParameter(area);
                if (board.Bmp != null) board.Bmp.Dispose();
                board.Bmp = CreateBmpBoard(area);
                DrawCoord(area);
                board.SetAttr("BoardSize", Game.Size.ToString());
            }
        }
        public override void OnInva(InvaOpt opt)
        {
            // A full redraw clears all six layers; when moving on to the next sequence the layers
            // are kept and the path from the root is replayed on top of them.
            if (!opt.Is转到下一个序列)
            {
                Stones.Initialize();
                Marks.Initialize();
                SeLect.Initialize();
                FreeHand.Initialize();
                Pic.Initialize();
                Capture.Initialize();
            }
            Node.EnumFromRoot.ForEach(OnNextCore);
        }
        public override void OnNext(SgfNode next)
        {
            OnNextCore(next);
        }
        private void OnNextCore(SgfNode next)
        {
            Stones.PlayNode(next);
            Marks.PlayNode(next);
            SeLect.PlayNode(next);
            FreeHand.PlayNode(next);
            Pic.PlayNode(next);
            Capture.PlayNode(next);
        }
        
        #region 棋盘绘制相关
        /// <summary>
        ///   即：Defs.ById("棋盘").Size.Width / (9 - 1)，但取左右边距条件下的长度。
        /// </summary>
        public float Box9路对弈棋盘的格长 { get { return BoardLen == 800 ? 86 : 110; } }
        /// <summary>
        /// Factor by which graphics sized for the 9x9 spacing shrink, e.g. 40.74/86 ≈ 0.47 on a
        /// 19-line board of side 800.
        /// </summary>
        protected override float BoxScale { get { return Box / Box9路对弈棋盘的格长; } }
        /// <summary>
        /// Nine lines use the fixed spacing and padding, fewer keep the 9x9 spacing and centre the
        /// grid, and more shrink the spacing by 9/Size. Example, side 800, size 19: box ≈ 40.74,
        /// the grid spans 18 boxes ≈ 733.3, and the padding is ≈ 33.4. BeginX is the padding minus
        /// one box, so CenterX(1) lands on the padding and coordinates are 1-based.
        /// </summary>
        private void CalcDrawParameter(WpEffectiveArea area)
        {
            float box = Box9路对弈棋盘的格长;
            float pad = BoardLen == 800 ? 56 : 100;
            float box_, pad_;
            if (area.Size == 9) //对局棋盘
            {
                box_ = box;
                pad_ = pad;
            }
            else if (area.Size < 9)
            {
                box_ = box;
                pad_ = (BoardLen - box_ * (area.Size - 1)) / 2;
            }
            else
            {
                box_ = box * 9 / area.Size;
                pad_ = (BoardLen - box_ * (area.Size - 1)) / 2;
            }
            Box = box_;
            Rad = Defs.ById("棋子.黑子").Size.Width / 2;
            if (area.Size > 9) Rad = Rad * 9 / area.Size;
            BeginX = pad_ - box_;
            BeginY = pad_ - box_;
            // A right or bottom corner area pushes the origin back by the lines outside it; a
            // 9-line top-right area of a 19 board shifts BeginX by 860, putting column 11 at x 56.
            if (area.Is右上角)
            {
                BeginX -= box_ * (Board.Size - area.Size);
                return;
            }
            if (area.Is左下角)
            {
                BeginY -= box_ * (Board.Size - area.Size);
                return;
            }
            if (area.Is右下角)
            {
                BeginX -= box_ * (Board.Size - area.Size);
                BeginY -= box_ * (Board.Size - area.Size);
                return;
            }
        }
        /// <summary>
        ///   生成棋盘背景图。
        /// </summary>
        private Bitmap CreateBmpBoard(WpEffectiveArea area)
        {
            var bmp = new Bitmap(Gbl.Round(BoardLen), Gbl.Round(BoardLen));
            using (var g = Graphics.FromImage(bmp))
            {
                g.DrawImage(Defs.ById<ImageElm>("棋盘背景").Bmp, 0, 0);
                var pen = new Pen(Brushes.Black, 2);
                // Lines span Size-1 boxes from intersection 1; a side flagged 无边 gets half a box
                // more, so the grid runs on past the shown part.
                float walSide = Box * (area.Size - 1);
                for (int x = area.Xb; x <= area.Xe; x++)
                {
                    float x0 = BeginX + x * Box;
                    float y0 = BeginY + Box;
                    if (area.Is上无边) y0 -= Box / 2;
                    float y1 = BeginY + Box + walSide;
                    if (area.Is下无边) y1 += Box / 2;
                    g.DrawLine(pen, x0, y0, x0, y1);
                }
                for (int y = area.Yb; y <= area.Ye; y++)
                {
                    float y0 = BeginY + y * Box;
                    float x0 = BeginX + Box;
                    if (area.Is左无边) x0 -= Box / 2;
                    float x1 = BeginX + Box + walSide;
                    if (area.Is右无边) x1 += Box / 2;
                    g.DrawLine(pen, x0, y0, x1, y0);
                }
                if (area.FullSize >= 9) DrawDots(g, area);
            }
            Page.Add(bmp);
            return bmp;
        }
        /// <summary>
        ///   绘制九个黑点。
        /// </summary>
        private void DrawDots(Graphics g, WpEffectiveArea area)
        {
            // rad is the dot's diameter, with the ellipse box shifted by rad/2 to centre it: a
            // sixth of Box above 13 lines, an eighth otherwise.
            float rad = area.Size > 13 ? Box / 6 : Box / 8;
            int min, max, mid;
            PointF p00 = PointF.Empty, p06 = PointF.Empty, p60 = PointF.Empty, p66 = PointF.Empty;
            PointF p33 = PointF.Empty, p03 = PointF.Empty, p63 = PointF.Empty;
            PointF p30 = PointF.Empty, p36 = PointF.Empty;
            switch (area.FullSize)
            {
                case 9:
                    min = 3; max = area.FullSize + 1 - min;
                    p00 = new PointF(CenterX(min) - rad / 2, CenterY(min) - rad / 2);
                    p06 = new PointF(CenterX(min) - rad / 2, CenterY(max) - rad / 2);
                    p60 = new PointF(CenterX(max) - rad / 2, CenterY(min) - rad / 2);
                    p66 = new PointF(CenterX(max) - rad / 2, CenterY(max) - rad / 2);
                    break;
                case 11: case 13: case 15: case 17:
                    min = 4; max = area.FullSize + 1 - min; mid = (area.FullSize + 1) / 2;
                    p00 = new PointF(CenterX(min) - rad / 2, CenterY(min) - rad / 2);
                    p06 = new PointF(CenterX(min) - rad / 2, CenterY(max) - rad / 2);
                    p60 = new PointF(CenterX(max) - rad / 2, CenterY(min) - rad / 2);
                    p66 = new PointF(CenterX(max) - rad / 2, CenterY(max) - rad / 2);
                    p33 = new PointF(CenterX(mid) - rad / 2, CenterY(mid) - rad / 2);
                    break;
                case 10: case 12: case 14: case 16: case 18: case 20: case 22: case 24: case 26:
                    min = 4; max = area.FullSize + 1 - min;
                    p00 = new PointF(CenterX(min) - rad / 2, CenterY(min) - rad / 2);
                    p06 = new PointF(CenterX(min) - rad / 2, CenterY(max) - rad / 2);
                    p60 = new PointF(CenterX(max) - rad / 2, CenterY(min) - rad / 2);
                    p66 = new PointF(CenterX(max) - rad / 2, CenterY(max) - rad / 2);
                    break;
                case 19: case 21: case 23: case 25:
                    min = 4; max = area.FullSize + 1 - min; mid = (area.FullSize + 1) / 2;
                    p00 = new PointF(CenterX(min) - rad / 2, CenterY(min) - rad / 2);
                    p06 = new PointF(CenterX(min) - rad / 2, CenterY(max) - rad / 2);
                    p60 = new PointF(CenterX(max) - rad / 2, CenterY(min) - rad / 2);
                    p66 = new PointF(CenterX(max) - rad / 2, CenterY(max) - rad / 2);
                    p33 = new PointF(CenterX(mid) - rad / 2, CenterY(mid) - rad / 2);
                    p03 = new PointF(CenterX(mid) - rad / 2, CenterY(min) - rad / 2);
                    p63 = new PointF(CenterX(mid) - rad / 2, CenterY(max) - rad / 2);
                    p30 = new PointF(CenterX(min) - rad / 2, CenterY(mid) - rad / 2);
                    p36 = new PointF(CenterX(max) - rad / 2, CenterY(mid) - rad / 2);
                    break;
            }
            g.FillEllipse(Brushes.Black, new RectangleF(p00.X, p00.Y, rad, rad));
            g.FillEllipse(Brushes.Black, new RectangleF(p06.X, p06.Y, rad, rad));
            g.FillEllipse(Brushes.Black, new RectangleF(p60.X, p60.Y, rad, rad));
            g.FillEllipse(Brushes.Black, new RectangleF(p66.X, p66.Y, rad, rad));
            // Points that the chosen case leaves as PointF.Empty are skipped.
            if (!p33.IsEmpty) g.FillEllipse(Brushes.Black, new RectangleF(p33.X, p33.Y, rad, rad));
            if (!p03.IsEmpty) g.FillEllipse(Brushes.Black, new RectangleF(p03.X, p03.Y, rad, rad));
            if (!p63.IsEmpty) g.FillEllipse(Brushes.Black, new RectangleF(p63.X, p63.Y, rad, rad));
            if (!p30.IsEmpty) g.FillEllipse(Brushes.Black, new RectangleF(p30.X, p30.Y, rad, rad));
            if (!p36.IsEmpty) g.FillEllipse(Brushes.Black, new RectangleF(p36.X, p36.Y, rad, rad));
        }
        /// <summary>
        ///   绘制坐标轴。
        /// </summary>
        private void DrawCoord(WpEffectiveArea area)
        {
            // Labels go on a separate overlay bitmap given to the 坐标 element, so the grid bitmap
            // stays unchanged.
            var bmp = new Bitmap((int)BoardLen, (int)BoardLen);
            using (var g = Graphics.FromImage(bmp))
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                float wallSide = Box * (area.FullSize - 1);
                char x = (char)(65 + area.Xb - 1);
                // Font and gaps shrink with the area: 20, 14.5 or 10.5 points; row gaps 20, 17 or
                // 13; column gaps 10 for exactly 9, 17 below 9, 12 from 10 to 18, 8 from 19.
                Font font = area.Size <= 9 ? new Font("黑体", 20) : (area.Size <= 13 ? new Font("黑体", 14.5f) : new Font("黑体", 10.5f));
                float yDy = area.Size < 19 ? (area.Size <= 9 ? 20 : 17) : 13; //row
                float xDx = area.Size < 19 ? (area.Size <= 9 ? (area.Size == 9 ? 10 : 17) : 12) : 8; //col
                for (int xi = area.Xb; xi <= area.Xe; xi++, x++)
                {
                    SizeF letterSize = g.MeasureString(x.ToString(), font);
                    float posX = BeginX + xi * Box - letterSize.Width / 2;
                    // 上下显示字母
                    g.DrawString(x.ToString(), font, Brushes.Black, posX, BeginY + Box - letterSize.Height - yDy);
                    g.DrawString(x.ToString(), font, Brushes.Black, posX, BeginY + Box + wallSide + yDy);
                }
                for (int yi = area.Yb; yi <= area.Ye; yi++)
                {
                    // The width of "00" fixes where every left label starts, whatever its digit
                    // count.
                    SizeF letterSize = g.MeasureString(yi.ToString("00"), font);
                    float posY = BeginY + yi * Box - letterSize.Height / 2;
                    float lx = BeginX + Box - letterSize.Width - xDx;
                    float rx = BeginX + Box + wallSide + xDx;
                    // 左右显示数字，19路右边显示数字填满字符串
                    g.DrawString(yi.ToString(), font, Brushes.Black, lx, posY);
                    // Right-hand labels below 10 get a leading \0 character before the digit.
                    if (yi < 10)
                    {
                        g.DrawString("\0" + yi.ToString(), font, Brushes.Black, rx, posY);
                    }
                    else
                    {
                        g.DrawString(yi.ToString(), font, Brushes.Black, rx, posY);
                    }
                }
            }
            Page.Add(bmp);
            ById<ImageElm>("坐标").Bmp = bmp;
        }
        #endregion
        #region 公用函数
        public override float CenterX(int x) { return BeginX + x * Box; }
        public override float CenterY(int y) { return BeginY + y * Box; }
        /// <summary>
        /// The top-left corner of a stone image is its centre less Rad on each axis.
        /// </summary>
        internal override float StoneX(int x) { return CenterX(x) - Rad; }
        internal override float StoneY(int y) { return CenterY(y) - Rad; }
        #endregion
    }
}
