/*
 * Stores a square board as a flat array with a border of wall cells, so neighbour lookups near the
 * edge land on a wall instead of leaving the array. A point (x, y) lives at index y * Size1 + x.
 * Row 0, row Size1 and column 0 form the border, and column 0 of the next row also serves as the
 * right-hand border. Enumerating a board yields every playable point row by row.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace BelsaVo.Dortatix.Wq
{
    /// <summary>机理定义.</summary>
    public abstract class BoardBase : IEnumerable<XY>
    {
        public ST[] Data;
        /// <summary>打劫点.</summary>
        public XY Ko;
        /// <summary>
        /// Size 19 gives Size1 20 and Length 20*20+20+1 = 421, which is enough for index 20*20+20 =
        /// 420, the bottom-right border cell.
        /// </summary>
        int length = 20*20+20+1;
        public int Length { get { return length; } private set { length = value; } }
        int size = 19;
        public int Size { get { return size; } private set { size = value; } }
        int size1 = 20;
        public int Size1 { get { return size1; } private set { size1 = value; } }
        int half = 10;
        public int Half { get { return half; } private set { half = value; } }

        public BoardBase(int size) { InitBoard(size); }
        public BoardBase(BoardBase src) { src.CopyTo(this); }

        /// <summary>
        /// Walls are written everywhere first, and Clear then empties only the playable points,
        /// which leaves the border as wall.
        /// </summary>
        public void InitBoard(int size)
        {
            Gbl.Assert(size>=2 && size<=26);//否则有些算法不行，同理，标准的棋谱字符不支持。
            Size = size; Size1 = size + 1; Half = Size1 / 2; Length = Size1 * Size1 + Size1 + 1;
            Data = new ST[Length];
            for (int i = 0; i < Length; i++) Data[i] = ST.Wall;
            Clear();           
        }
        public void Clear()
        {
            foreach (XY s in this) this[s] = ST.No;
            Ko = XY.Pass;
        }
        /// <summary>
        /// Resizes the target to this board's size before copying, so afterwards the whole array,
        /// including the border, and the ko point all match.
        /// </summary>
        public void CopyTo(BoardBase bd)
        {
            bd.InitBoard(this.Size);
            for (int i = 0; i < Length; i++) bd.Data[i] = this.Data[i];
            bd.Ko = Ko;
        }
        public ST this[XY xy]
        {
            get { return Data[xy.y * Size1 + xy.x]; }
            set
            {
                int i = xy.y * Size1 + xy.x;//先转为数位
                if (Data[i] == value) return;//相同则不用设置
                Data[i] = value;
            }
        }
        public ST this[int x, int y]
        {
            get { return Data[y * Size1 + x]; }
            set { this[new XY(x, y)] = value; }
        }
        public void SetGroup(Group grp)
        {
            foreach (XY xy in grp) this[xy] = grp.St;
        }
        public bool InBoard(XY xy) { return (xy.x > 0 && xy.y > 0 && xy.x <= Size && xy.y <= Size); }//不包含虚拟着点Pass(0,0)
        public bool InBoardOrPass(XY xy) { return xy.IsPass || InBoard(xy); }
        /// <summary>取得xy点在棋盘的第几路上,四个角都是一路线.中点是第(this.N + 1) / 2.</summary>
        public int LineNum(XY xy)
        {
            int x = xy.x > Half ? Size1 - xy.x : xy.x;
            int y = xy.y > Half ? Size1 - xy.y : xy.y;
            return x > y ? y : x;
        }
        /// <summary>
        /// Folds both coordinates as LineNum does and returns them smaller first; LineNumXY packs
        /// the same pair as smaller*10 + larger, so (3, 5) gives 35.
        /// </summary>
        public XY LineXY(XY xy)
        {
            int x = xy.x;
            if (x > Half) x = Size1 - x;
            int y = xy.y;
            if (y > Half) y = Size1 - y;
            if (x <= y)  return new XY(x, y);
            return new XY(y, x);
        }
        public int LineNumXY(XY xy)
        {
            int x = xy.x;
            if (x > Half) x = Size1 - x;
            int y = xy.y;
            if (y > Half) y = Size1 - y;
            if (x < y) return x * 10 + y;
            else return y * 10 + x;
        }
        #region 几种遍历方式.比如一个整形变量,可以依次这样增加一的循环--for(int i=0;i<size;i++)
        /// <summary>依次向前（使用yield的分析能大量减少代码量）.</summary>
        private bool Next(ref XY xy)//两个xy地址不同时间能被引用，但是外部并不知道！o.在生成器内声明变量XY xy;不起作用.
        {
            // Advances in row-major order. From the starting value (0, 1) the first step gives (1,
            // 1), and it returns false after (Size, Size).
            if (xy.x == Size)
            {
                if (xy.y == Size) return false;//说明到了最后一步，停止一切操作;
                xy.x = 1; xy.y++;//Xy.X=0,Xy.y的范围是1->Size
            }
            else
                xy.x++;//Xy.X的范围是1->Size
            return true;
        }
        public IEnumerator<XY> GetEnumerator()
        {
            XY _xy = new XY(0, 1);
            while (Next(ref _xy)) yield return _xy;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            XY _xy = new XY(0, 1);
            while (Next(ref _xy)) yield return _xy;
        }
        #endregion
    }
}
