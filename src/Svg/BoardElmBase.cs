/*
 * Draws the overlay layers of a board view as child elements: marks and text labels, pictures and
 * sprites, and freehand strokes, each driven by one SGF node at a time through its PlayNode
 * method. Subclasses of BoardElmBase supply the geometry (point centres, stone text origins, cell
 * size Box and BoxScale) and answer stone queries, and the nested layers reach that data by
 * finding their BoardElmBase ancestor. Marks and labels use the point's string form as element id,
 * and placing one first removes any element already holding that id. MarkElm also keeps move
 * numbers, the last-move frame and next-move hints current as moves are played. FreeHandElm stores
 * stroke text as metadata children and only turns it into lines when drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using BelsaVo.Sgf;
using BelsaVo.Sgf.Wq;
using BelsaVo.Svg.Wq;

namespace BelsaVo.Svg;

public abstract class BoardElmBase : GElm, ISeqMng
{
    public MarkElm Marks;
    public FreeHandElm FreeHand;
    public PicElm Pic;

    public bool Is提示下一手位置 { get; set; }

    /// <summary>
    /// Holds no state of its own: both accessors look up the child whose id is 坐标 and read or write
    /// its Visible flag.
    /// </summary>
    public bool Is显示棋盘坐标
    {
        get => ById("坐标").Visible;
        set => ById("坐标").Visible = value;
    }

    /// <summary>
    /// Cell size; scales label box size, arrow length and freehand point coordinates.
    /// </summary>
    protected internal float Box;
    public float Rad;
    protected internal float BeginX;
    protected internal float BeginY;

    /// <summary>
    /// Node whose next-move hints are on the board, kept so they can be removed before the next
    /// node adds its own; MarkElm.Initialize resets it to null.
    /// </summary>
    public SgfNode LastNode提示下一手位置 { get; set; }
    public Action<XY> ClickOnPoint;

    /// <summary>
    /// Multiplies label font sizes and mark image width and height; 1 unless a subclass overrides
    /// it.
    /// </summary>
    protected virtual float BoxScale => 1;
    protected abstract bool IsStone(XY xy);
    protected abstract ColorType Get棋子颜色(XY xy);
    public abstract float CenterX(int x);
    public abstract float CenterY(int y);
    /// <summary>
    /// Origin for label text, while CenterX and CenterY give the centre used to place images and
    /// arrows.
    /// </summary>
    internal abstract float StoneX(int x);
    internal abstract float StoneY(int y);

    public abstract void OnInit(SeqMng mng);
    public abstract void OnInva(InvaOpt opt);
    public abstract void OnNext(SgfNode next);

    protected BoardElmBase()
    {
    }

    public virtual void PlayClickEffect() => Page.Snd.Effect.下子();

    #region MarkElm

    public class MarkElm : GElm
    {
        /// <summary>
        /// Looked up through the ancestors on every access rather than cached.
        /// </summary>
        private BoardElmBase Doc => AncestorElm<BoardElmBase>();
        public float Box => Doc.Box;
        /// <summary>
        /// Casts the owner to BoardElm, so any use of the sequence mode throws InvalidCastException
        /// on other subclasses.
        /// </summary>
        private BoardSequenceType BoardSequence => ((BoardElm)Doc).BoardSequence;

        public void Initialize()
        {
            Clear();
            Doc.LastNode提示下一手位置 = null;
        }

    #region SetLB

        /// <summary>
        /// Each value is "coordinate:text" split at the first colon, so the text may itself contain
        /// colons; a value without a colon makes i equal -1 and Substring throws.
        /// </summary>
        private void SetLB(SgfLB lb)
        {
            foreach (var val in lb.Vals)
            {
                var i = val.IndexOf(':');
                var xy = XY.Parse(val.Substring(0, i));
                var txt = val.Substring(i + 1);
                SetLB(xy, txt);
            }
        }

        /// <summary>
        /// A "$" after the first character splits the text into value and parameter: "5$R" gives
        /// val "5", par "R", while "$R" (i is 0) keeps the whole text and par stays null. Only "气"
        /// with a parameter becomes the liberty arrows; other labels go to the 800 renderer when
        /// BoardLen is 800 or the owner is not a BoardElm, otherwise to the 1080 renderer.
        /// </summary>
        public void SetLB(XY xy, string txt)
        {
            // The null-forgiving mark does not stop FirstOrDefault returning null, hence the
            // conditional Dispose.
            var elm = this.FirstOrDefault(elm => elm.Id == xy.ToString())!;
            elm?.Dispose();

            var val = txt;
            string par = null;
            var i = txt.IndexOf("$");
            if ((i > 0))
            {
                par = txt.Substring(i + 1);
                val = StrEx.Left(txt, i);
            }

            if ((i > 0) && val == "气")
            {
                AddAirElm(xy, txt);
            }
            else
            {
                if ((Doc is BoardElm boardElm))
                {
                    if (boardElm.BoardLen == 800) AddLBElm800(xy, val, par); else AddLBElm1080(xy, val, par);
                }
                else
                {
                    AddLBElm800(xy, val, par);
                }
            }
        }


        /// <summary>
        /// The hex digit after "$" picks the arms: "气$5" gives 5, binary "0101", so strBi[3] and
        /// strBi[1] are '1' and the left and right arms appear. Bit 0 is left, bit 1 up, bit 2
        /// right, bit 3 down; above F the string is longer than four digits and the indexes read
        /// its leading digits instead.
        /// </summary>
        private void AddAirElm(XY xy, string val)
        {
            var vals = val.Split('$');
            var par = vals[1];
            try
            {
                var i = Convert.ToInt32(par, 16);
                var strBi = Convert.ToString(i, 2).PadLeft(4, '0');
                // The arms sit in one group with the point as id and Key LB, so SetLB, SetMark and
                // RemoveXy dispose the whole set at once.
                var 根元素 = Append<GElm>(string.Format("g|id={0}|Key=LB|Text={1}|Size={2},{3}", xy, val, Doc.Size.Width, Doc.Size.Height));

                JvgElm elm = null;
                var def = Doc.Defs.ById("气");

                if (strBi[3] == '1')
                {
                    elm = 根元素.Import(def.ById("左"));
                    elm.SetAttr("id", xy + "_气左");
                    var x = Doc.CenterX(xy.x) - elm.Float("width") / 2;
                    var y = Doc.CenterY(xy.y) - elm.Float("height") / 2;
                    elm.SetAttr("x", x + "");
                    elm.SetAttr("y", y + "");
                    elm.SetAttr("ScaleCenter", "左边");
                    elm.Scale = 0.5f;
                    // Each arm is centred on the point, halved in scale and given a looping
                    // ScaleManager that grows it from the named edge.
                    new ScaleManager(elm) { IsLoop = true };
                }
                if (strBi[2] == '1')
                {
                    elm = 根元素.Import(def.ById("上"));
                    elm.SetAttr("id", xy + "_气上");
                    var x = Doc.CenterX(xy.x) - elm.Float("width") / 2;
                    var y = Doc.CenterY(xy.y) - elm.Float("height") / 2;
                    elm.SetAttr("x", x + "");
                    elm.SetAttr("y", y + "");
                    elm.SetAttr("ScaleCenter", "上边");
                    elm.Scale = 0.5f;
                    new ScaleManager(elm) { IsLoop = true };
                }
                if (strBi[1] == '1')
                {
                    elm = 根元素.Import(def.ById("右"));
                    elm.SetAttr("id", xy + "_气右");
                    var x = Doc.CenterX(xy.x) - elm.Float("width") / 2;
                    var y = Doc.CenterY(xy.y) - elm.Float("height") / 2;

                    elm.SetAttr("x", x + "");
                    elm.SetAttr("y", y + "");
                    elm.SetAttr("ScaleCenter", "右边");
                    elm.Scale = 0.5f;
                    new ScaleManager(elm) { IsLoop = true };
                }
                if (strBi[0] == '1')
                {
                    elm = 根元素.Import(def.ById("下"));
                    elm.SetAttr("id", xy + "_气下");
                    var x = Doc.CenterX(xy.x) - elm.Float("width") / 2;
                    var y = Doc.CenterY(xy.y) - elm.Float("height") / 2;
                    elm.SetAttr("x", x + "");
                    elm.SetAttr("y", y + "");
                    elm.SetAttr("ScaleCenter", "下边");
                    elm.Scale = 0.5f;
                    new ScaleManager(elm) { IsLoop = true };
                }
            }
            catch
            {
                // A bad hex digit or a missing definition lands here and calls Gbl.Break; a group
                // already appended before the failure stays in place.
                Gbl.Break();
            }
        }


        /// <summary>
        /// Text starts one unit right and down of the stone origin; on an empty point it moves back
        /// one left and three further down. Size falls with length: one character 3.5em, two 3em,
        /// longer 2.5em, plus 0.5em on empty points, all times BoxScale, so "12" on an empty point
        /// is 3.5em at BoxScale 1.
        /// </summary>
        private void AddLBElm800(XY xy, string val, string? par = null)
        {
            var isStone = Doc.IsStone(xy);
            float x = Doc.StoneX(xy.x) + 1, y = Doc.StoneY(xy.y) + 1;
            {
                if (!isStone)
                {
                    x--;
                    y += 3;
                }
            }
            var textElm = Append<TextElm>(string.Format("text|id={0}|Key=LB|transform=translate({1},{2})|Size={3},{4}|Text={5}",
                xy, x, y, Box, Box, val));
            float e;
            if (!(val.Length > 1)) { e = 3.5f; }
            else if (val.Length == 2) { e = 3; }
            else { e = 2.5f; }
            {
                if (!isStone) e += 0.5f;
            }
            var font = $"黑体,{e * Doc.BoxScale}em";
            // Every parameter except U gets a bold font.
            if (par != "U") font += ",B";
            textElm.SetAttr("Font", font);

            // U labels pick colours from the stone colour, so black stones get red on light blue;
            // the stroke is 1.5 on a 19 board and 3 on any other size, which needs a BoardElm
            // owner.
            if (par == "U")
            {
                if (Doc.Get棋子颜色(xy) == ColorType.黑)
                {
                    textElm.SetAttr("fill", "red");
                    textElm.SetAttr("stroke", "lightblue");
                }
                else
                {
                    textElm.SetAttr("fill", "#FF3500");
                    textElm.SetAttr("stroke", "black");
                }
                textElm.SetAttr("stroke-width", (((BoardElm) Doc).Board.Size == 19 ? "1.5" : "3"));
            }
            else
            {
                // R and G, used by the next-move hints, only set the fill; otherwise stones get
                // light blue with a black stroke and empty points purple with a white stroke 3
                // wide.
                if (par == "R") { textElm.SetAttr("fill", "red"); }
                else if (par == "G") { textElm.SetAttr("fill", "green"); }
                else if (isStone)
                {
                    textElm.SetAttr("fill", "lightblue");
                    textElm.SetAttr("stroke", "black");
                    textElm.RemoveAttr("stroke-width");
                }
                else
                {
                    textElm.SetAttr("fill", "#5B318F");
                    textElm.SetAttr("stroke", "white");
                    textElm.SetAttr("stroke-width", "3");
                }
            }

            textElm.SetAttr("SubType", "中间");
        }

        /// <summary>
        /// Uses Terminal at 4.5em, 4em or 3em by length times BoxScale and ignores R and G, so hint
        /// colours only show on the 800 layout. U labels are red with a white stroke and shifted
        /// left, by 3 with width 4 off 19 boards, by 2 with width 3 on them.
        /// </summary>
        private void AddLBElm1080(XY xy, string val, string? par = null)
        {
            float x = Doc.StoneX(xy.x) + 1, y = Doc.StoneY(xy.y) + 1;
            var elm = (JvgElm) Append<TextElm>(string.Format("text|id={0}|Key=LB|transform=translate({1},{2})|Size={3},{4}|Text={5}", xy, x, y, Doc.Box, Doc.Box, val));
            string font;
            if (!(val.Length > 1)) { font = $"Terminal,{4.5 * Doc.BoxScale}em"; }
            else if (val.Length == 2) { font = $"Terminal,{4 * Doc.BoxScale}em"; }
            else { font = $"Terminal,{3 * Doc.BoxScale}em"; }
            elm.SetAttr("Font", font);

            if (par == "U")
            {
                elm.SetAttr("fill", "red");
                if (((BoardElm) Doc).Board.Size != 19)
                {
                    elm.SetAttr("transform", $"translate({x - 3},{y})");
                    elm.SetAttr("stroke", "white");
                    elm.SetAttr("stroke-width", "4");
                }
                else
                {
                    elm.SetAttr("transform", $"translate({x - 2},{y})");
                    elm.SetAttr("stroke", "white");
                    elm.SetAttr("stroke-width", "3");
                }
            }
            else
            {
                // On stones, only black ones get a white fill, and two-character labels move 2
                // left; empty points get a dark green fill with a wide pale stroke, one shade per
                // board size.
                if (Doc.IsStone(xy))
                {
                    if (((BoardElm) Doc).Board[xy].IsBlack) elm.SetAttr("fill", "white");
                    if (val.Length == 2)
                        elm.SetAttr("transform", $"translate({x - 2},{y})");
                }
                else { if (((BoardElm) Doc).Board.Size == 19) { 
                    elm.SetAttr("fill", "#1F4504");
                    elm.SetAttr("stroke", "#FFF8A4"); 
                    elm.SetAttr("stroke-width", "9"); 
                } else { 
                    elm.SetAttr("fill", "#2C6106"); 
                    elm.SetAttr("stroke", "#FFF8A4");
                    elm.SetAttr("stroke-width", "9"); 
                } }
            }

            elm.SetAttr("SubType", "中间");
        }

    #endregion

        /// <summary>
        /// Always clears the point first, so a null key or "RM" simply removes whatever was there.
        /// </summary>
        public void SetMark(string key, XY xy)
        {
            RemoveXy(xy);
            if (key != null && key != "RM") AddMark(key, xy);
        }

        /// <summary>
        /// Disposes only the first child with the point's id and reports whether one existed.
        /// </summary>
        public bool RemoveXy(XY xy)
        {
            var elm = this.FirstOrDefault(elm => elm.Id == xy.ToString())!;
            if (elm == null) return false;
            elm.Dispose();
            return true;
        }

        /// <summary>
        /// A combined coordinate (start and end point) becomes an arrow. Expression marks on a
        /// stone take a 黑子 or 白子 prefix from the stone colour to select a matching image. The
        /// definition is inserted before the last arrow, keeping arrows after all other marks in
        /// child order. Size is the definition's size times BoxScale, centred on the point: width
        /// 40 at BoxScale 1.5 gives 60 and x at centre minus 30.
        /// </summary>
        private JvgElm AddMark(string key, XY xy)
        {
            if (xy.IsCombine) return AddAR(key, xy);

            var name = SgfMark.MarkKey2ImageName(key);
            if (SgfMark.Is表情标记(key) && Doc.IsStone(xy)) name = (Doc.Get棋子颜色(xy) == ColorType.黑 ? "黑子" : "白子") + name;
            var def = (ImageElm) Doc.Defs.ById("标记." + name);

            var lastAR = this.LastOrDefault(elm => elm.Attr("Key") == "AR");
            JvgElm elm = null;
            if (lastAR == null)
            {
                elm = Import(def);
            }
            else
            {
                elm = lastAR.ImportBefore(def);
            }

            var w = elm.Float("width") * Doc.BoxScale;
            var h = elm.Float("height") * Doc.BoxScale;
            var rect = new RectangleF(Doc.CenterX(xy.x) - w / 2, Doc.CenterY(xy.y) - h / 2, w, h);
            elm.SetAttr("id", xy.ToString());
            elm.SetAttr("Key", key);
            elm.SetAttr("x", rect.X + "");
            elm.SetAttr("y", rect.Y + "");
            elm.SetAttr("width", rect.Width + "");
            elm.SetAttr("height", rect.Height + "");
            return elm;
        }


        /// <summary>
        /// Length is Box times the distance in points: with Box 40 from (0,0) to (3,4) the distance
        /// is 5 and d is 200. The 30-high image starts at the start point's centre, raised 15 so
        /// its middle line passes through it, and turns by atan2(dy, dx) around (0,15), 53.13
        /// degrees here.
        /// </summary>
        private JvgElm AddAR(string key, XY xy)
        {
            if (key == "AR")
            {
                // x = B.c y = B.r ex = E.c ey = E.r
                var (x, y, ex, ey) = xy;
                var dy = ey - y;
                var dx = ex - x;
                var d = Box * Math.Sqrt(dy * dy + dx * dx);
                var elm = Append<ImageElm>(string.Format("image|id={0}|width={1}|height=30|Size={2},30|Key={3}", xy, d, d, key));
                var angle = Math.Atan2(dy, dx) * 180 / Math.PI;
                var newX = Doc.CenterX(x);
                var newY = Doc.CenterY(y) - 15;
                elm.SetAttr("x", newX + "");
                elm.SetAttr("y", newY + "");
                elm.SetAttr("Rotate", angle + ",0,15");
                elm.Bmp = MakeAR(xy);
                return elm;
            }
            else { throw Gbl.Exception("非法标记：" + key); }
        }

        /// <summary>
        /// The polygon is a shaft from y 10 to 20 ending 25 before the tip, then a head spanning y
        /// 2 to 28 meeting at (i-2, 15); it is filled in semi-transparent blue and outlined in
        /// black 2 wide. Equal start and end points give i 0, and a bitmap of width 0 throws.
        /// </summary>
        private Bitmap MakeAR(XY xy)
        {
            var (x, y, ex, ey) = xy;
            var dx = ex - x;
            var dy = ey - y;
            var i = (int) (Box * Math.Sqrt(dy * dy + dx * dx));
            var p1 = new PointF(2, 10);
            var p2 = new PointF(2, 20);
            var p3 = new PointF(i - 25, 20);
            var p4 = new PointF(i - 25, 28);
            var p5 = new PointF(i - 2, 15);
            var p6 = new PointF(i - 25, 2);
            var p7 = new PointF(i - 25, 10);
            var gp = new GraphicsPath();
            gp.AddLines(new[] { p1, p2, p3, p4, p5, p6, p7, p1 });
            var bmp = new Bitmap(i, 30);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                Brush bu = new SolidBrush(Color.FromArgb(204, 0, 160, 233));
                g.FillPath(bu, gp);
                Pen p = new Pen(Color.Black, 2);
                g.DrawPath(p, gp);
            }
            return bmp;
        }

        /// <summary>
        /// SingleOrDefault throws if two children share the point's id, unlike RemoveXy which takes
        /// the first.
        /// </summary>
        public JvgElm GetElm(XY xy) { var s = xy.ToString(); return this.SingleOrDefault(j => j.Id == s); }
        public bool Contains(XY xy) { var s = xy.ToString(); return this.Any(j => j.Id == s); }
        public bool Contains(string key, XY xy) { var s = xy.ToString(); return this.Any(j => j.Id == s && j.Attr("Key") == key); }

        /// <summary>
        /// A node carrying Fen wipes the layer first. Hints from the previous node are removed
        /// before the properties run and new ones are added after them, so they end up last among
        /// the children and are not cleared by this node's move handling.
        /// </summary>
        public void PlayNode(SgfNode node)
        {
            if (node.Fen != null) Clear();
            if (Doc.Is提示下一手位置) 移除之前下一手的提示();

            foreach (var prop in node)
            {
                switch (prop)
                {
                    case SgfStd _:
                        PlayStandard(node);
                        break;
                    // The guard hands SetLB to IsType; the case body itself only continues with
                    // the next property.
                    case SgfLB _ when prop.IsType<SgfLB>(SetLB):
                        continue;
                    case SgfMark sgf标记:
                    {
                        foreach (var xy in sgf标记.Coors) SetMark(sgf标记.Key, xy);
                        break;
                    }
                }
            }

            if (Doc.Is提示下一手位置) 添加下一手的提示(node);
        }

        /// <summary>
        /// Go content follows the board's sequence mode; any other content just clears unless the
        /// node keeps marks.
        /// </summary>
        private void PlayStandard(SgfNode node)
        {
            if (node.Game.Type.Is围棋内容())
            {
                PlayStandard_Wq(node);
            }
            else if (node.IsKeepMark == false) { Clear(); }
        }

        private void PlayStandard_Wq(SgfNode node)
        {
            // An unknown mode throws.
            switch (BoardSequence)
            {
                case BoardSequenceType.使用数字指示最后一手:
                    PlayStandard_Wq(false);
                    break;
                case BoardSequenceType.使用数字指示最后五手:
                    PlayStandard_Wq(true);
                    break;
                case BoardSequenceType.使用表情指示最后一手:
                    PlayStandardLastNormal();
                    break;
                case BoardSequenceType.显示所有棋子顺序:
                    PlayStandard_All();
                    break;
                case BoardSequenceType.不显示:
                    break;
                default:
                    throw Gbl.Exception();
            }
            return;

            // In games or records, the first move of a variation strips the numbers of earlier
            // moves from the root, matching each label whose text starts with that move's number;
            // otherwise the layer is cleared except for plain move numbers, unless marks are kept.
            void PlayStandard_All()
            {
                if (node.Game.Is对局或棋谱 && node.Is变化图的第一手)
                {
                    foreach (var tempNode in node.Prev.EnumFromRoot.Where(n => n.IsStd))
                    {
                        var elm = ById(tempNode.Xy.ToString());
                        if (elm?.Attr("Text")?.StartsWith(tempNode.Number.ToString()) == true) elm.Remove();
                    }
                }
                else if (!node.IsKeepMark)
                {
                    ClearAll();
                }
                ShowCurrent();
                ShowPrisoners();
                UpdateLast();
            }

            void ClearAll()
            {
                foreach (var elm in this.Where(IsClearable).ToArray()) elm.Dispose();
            }

            // Keeps only LB labels whose text parses as an integer without a sign: "7" stays,
            // while "A", "+3", "-2" and every non-label mark are removed.
            static bool IsClearable(JvgElm elm)
            {
                if (elm.Attr("Key") != "LB") return true;
                var text = elm.Attr("Text");
                if (!int.TryParse(text, out _)) return true;
                return text.StartsWith("+") || text.StartsWith("-");
            }

            // With kept marks, only the previous move's NORMAL mark and labels on captured points
            // go before the current move is marked.
            void PlayStandardLastNormal()
            {
                if (!node.IsKeepMark)
                {
                    Clear();
                }
                else
                {
                    UpateLastNormal();
                    ShowPrisoners();
                }
                ShowLastMove();
                UpdateLast();
            }

            // With kept marks, the previous move's number is removed. Variations in review, game
            // or record sessions are numbered from their first move; otherwise the last five moves
            // or just the current one are numbered.
            void PlayStandard_Wq(bool is显示最后5手)
            {
                if (!node.IsKeepMark)
                {
                    Clear();
                }
                else
                {
                    UpateLastNormal(null);
                    ShowPrisoners();
                }

                if ((node.Game.Is复盘 || node.Game.Is对局或棋谱) && node.InVariation)
                {
                    ShowFromFirst();
                }
                else
                {
                    if (is显示最后5手) ShowLast5(); else ShowCurrent();
                }
                UpdateLast();
            }

            // Walks back to the nearest earlier node with a move, stopping at a setup node or the
            // root, and checks just that one point. A null key matches Text starting with the move
            // number (move 41 removes "41"); otherwise Key must start with the key.
            void UpateLastNormal(string key = "NORMAL")
            {
                var tempNode = node.Prev;
                for (; ; )
                {
                    if (tempNode == null) break;
                    var std = tempNode.Prop<SgfStd>();
                    if (std != null)
                    {
                        var isNumber = key == null;
                        if (key == null) key = tempNode.Number.ToString();
                        var elm = GetElm(std.Xy);
                        if (elm?.Attr(isNumber ? "Text" : "Key")?.StartsWith(key) == true) elm.Dispose();
                        break;
                    }
                    if (tempNode.IsSetup) break;
                    tempNode = tempNode.Prev;
                }
            }

            // Removes whatever label or mark sits on points captured by this move.
            void ShowPrisoners()
            {
                foreach (var xy in node.Std.Prisoners) GetElm(xy)?.Dispose();
            }

            void ShowLastMove()
            {
                // An existing element at the point wins; a pass gets no mark.
                if ((!node.Xy.IsPass) && GetElm(node.Xy) == null) SetMark("NORMAL", node.Xy);
            }

            void ShowCurrent()
            {
                if ((!node.Xy.IsPass) && GetElm(node.Xy) == null) SetLB(node.Xy, $"{node.Number}");
            }

            // Follows Next from the first move, keeping the five most recent in the queue until it
            // reaches node or the end of the line; for move 12 the queue holds moves 8 to 12 and
            // numbering starts at 8.
            void ShowLast5()
            {
                var tempNode = node.Game.Root.Next;
                if (tempNode == null) return;
                var queue = new Queue<SgfNode>();
                while (true)
                {
                    if (queue.Count == 5) queue.Dequeue();
                    queue.Enqueue(tempNode);
                    if ((tempNode.Next == null || tempNode == node))
                    {
                        break;
                    }
                    tempNode = tempNode.Next;
                }
                ShowFrom(queue.Dequeue());
            }

            // Relies on an ancestor flagged as the first move of a variation.
            void ShowFromFirst()
            {
                var tempNode = node;
                while (!tempNode.Is变化图的第一手) { tempNode = tempNode.Prev; }
                ShowFrom(tempNode);
            }

            // From the start node up to node itself, clears captured points and labels each move
            // with its number unless it passed or its point is occupied; the loop only ends on
            // reaching node.
            void ShowFrom(SgfNode tempNode)
            {
                for (; ; ) 
                { 
                    foreach (var xy in tempNode.Std.Prisoners) GetElm(xy)?.Dispose();
                    if (tempNode.Xy.IsPass || GetElm(tempNode.Xy) != null)
                    {
                        if (tempNode == node) break;
                        tempNode = tempNode.Next;
                    }
                    else
                    {
                        SetLB(tempNode.Xy, $"{tempNode.Number}");
                        if (tempNode == node) break;
                        tempNode = tempNode.Next;
                    }
                }
            }

            // The frame is renamed to LastMove so exactly one exists and GetElm on the point still
            // finds the number label instead of the frame.
            void UpdateLast()
            {
                ById("LastMove")?.Remove();
                if (node.Xy.IsPass) return;
                var elm = AddMark("FRAME", node.Xy);
                elm.SetAttr("id", "LastMove"); //最后一手提示
            }
        }

        private void 添加下一手的提示(SgfNode node)
        {
            var index = 0;
            foreach (var next in node.Nexts.Where(n => n.IsStd))
            {
                var std = next.Std;
                var 标记 = (WpSolution.走子方案.IsCorrectMove(next) ? "$G" : "$R");
                标记 = (index == 0 ? "@" : $"@{index}") + 标记;
                SetLB(std.Xy, 标记);
                index++;
            }
            Doc.LastNode提示下一手位置 = node;
        }

        /// <summary>
        /// Clears every point reached by the old hint node's moves, taking along any other label or
        /// mark standing there.
        /// </summary>
        private void 移除之前下一手的提示()
        {
            var lastNode = Doc.LastNode提示下一手位置;
            if (lastNode == null) return;
            foreach (var std in lastNode.Nexts.Select(n => n.Std)) { if (std != null) RemoveXy(std.Xy); }
        }

        /// <summary>
        /// Returns "LB:text:point" for labels, "key:point" for other marks and null for an empty
        /// point.
        /// </summary>
        public string? this[XY xy]
        {
            get
            {
                var elm = ById(xy.ToString());
                if (elm == null) return null;
                var key = elm.Attr("Key");
                if (key == "LB")
                {
                    return $"{key}:{elm.Attr("Text")}:{xy}";
                }
                else
                {
                    return $"{key}:{xy}";
                }
            }
        }

        public string NextABCChar
        {
            get
            {
                var ch = 'A';
                // The loop stops before Z, so "Z" is returned once A to Y are all in use, whether
                // or not Z is.
                for (; ch != 'Z'; ch++)
                {
                    if (!this.Any(j => j.Attr("Key") == "LB" && j.Attr("Text") == ch.ToString()))
                        return ch.ToString();
                }
                return ch.ToString();
            }
        }

        /// <summary>
        /// One above the largest integer label, or "1" when there is none; labels "3", "7" and "A"
        /// give "8", and negatives never lower the start of 0.
        /// </summary>
        public string Next123Num
        {
            get
            {
                int n = 0;
                foreach (var elm in this.Where(j => j.Attr("Key") == "LB"))
                {
                    if (!int.TryParse(elm.Attr("Text"), out var i)) continue;
                    n = Math.Max(n, i);
                }
                return (++n).ToString();
            }
        }
    }

    #endregion


    #region PicElm

    public class PicElm : GElm
    {
        public void Initialize()
        {
            Clear();
        }

        /// <summary>
        /// Only the root node loads the background: an image resource becomes an image element at
        /// its PNG size, anything else is loaded as story content. Sprites are then found or
        /// created by name and either disposed or updated from the property.
        /// </summary>
        public void PlayNode(SgfNode node)
        {
            if (node.IsRoot)
            {
                var sgfJvg = node.Prop<SgfJvg>();
                if (sgfJvg != null)
                {
                    if (sgfJvg.Rid.Is图像)
                    {
                        var iw = sgfJvg.Rid.PngL大小.Width;
                        var ih = sgfJvg.Rid.PngL大小.Height;
                        var imageElm = Append<ImageElm>(string.Format("image|id={0}|width={1}|height={2}|Size={3},{4}|Href={5}", sgfJvg.Rid, iw, ih, iw, ih, sgfJvg.Rid));
                    }
                    else
                    {
                        Load故事内容(sgfJvg.Rid);
                    }
                }
            }

            var sgf = node.Prop<SgfPic>();
            if (sgf == null) return;

            foreach (var 图片 in sgf.Sprites)
            {
                var elm = GetOrCreateElm(图片);
                if (图片.IsDispose) elm.Dispose();
                else elm.SetSgf(图片);
            }
        }

        /// <summary>
        /// A new sprite imports its resource and, given a sub-sprite name, uses that child, looked
        /// for first directly and then inside the defs element; renaming it to the sprite name lets
        /// later nodes find it.
        /// </summary>
        private JvgElm GetOrCreateElm(SgfPic.Sprite sp)
        {
            var ele = ById(sp.Name);
            if (ele != null) return ele;
            
            ele = ImportR8((Res8)sp.Rid);
            if (sp.SubSpriteName != null)
            {
                var temp = ele.ById(sp.SubSpriteName);
                temp ??= ele.FirstOrDefault(elm => elm.NodeName == "defs").ById(sp.SubSpriteName);
                ele = temp;
            }
            ele.SetAttr("id", sp.Name);
            return ele!;
        }
    }

    #endregion


    #region FreeHandElm

    public class FreeHandElm : GElm
    {
        private BoardElmBase Doc => AncestorElm<BoardElmBase>();

        public void Initialize()
        {
            Clear();
        }

        /// <summary>
        /// A move node wipes earlier strokes. "CLEAR" wipes them too, an "R:" prefix in any case
        /// removes the stroke whose id is the hash of the rest, and any other value is stored under
        /// the hex of its own hash, so the same text always maps to the same id.
        /// </summary>
        public void PlayNode(SgfNode node)
        {
            if (node.IsStd) Clear();
            var sfh = node.Prop<SgfFreehand>();
            if (sfh == null) return;

            foreach (var v in sfh.Vals)
            {
                string? id = null;
                if (v == "CLEAR")
                {
                    Clear();
                }
                else if (v.ToUpper().StartsWith("R:"))
                {
                    id = v.Substring(2).GetHashCode().ToString("X");
                    ById(id)?.Remove();
                }
                else
                {
                    id = v.GetHashCode().ToString("X");
                    Append<MetadataElm>($"metadata|id=" + id + "|Val=" + v);
                }
            }
        }

        public override void Draw()
        {
            base.Draw();
            foreach (var element in this)
            {
                Pen pen = new Pen(Color.Blue, 3);
                var str = element.Attr("Val");
                var pts = FreehandHelper.FromSgfText(str);
                for (var i = 0; i < pts.Length; i++)
                {
                    pts[i] = new PointF(pts[i].X * Doc.Box, pts[i].Y * Doc.Box);
                }
                JvgElm.Gr.DrawLines(pen, pts);
            }
        }
    }

    #endregion

}
