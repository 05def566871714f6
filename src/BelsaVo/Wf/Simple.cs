/*
 * A single-select owner-drawn list in which the columns named in LinkColumnNames act as links.
 * Their cells are drawn as blue underlined text of the column's Name, the cursor turns to a hand
 * over them, and a click on one raises LinkClicked with the item and column name. Other cells and
 * all headers use default drawing.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;


namespace BelsaVo.Wf;

public class LinkListView : ListView
{
    public string? LinkColumnNames { get; set; }
    public event LinkClickEventHandler LinkClicked;
    public LinkListView()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        MultiSelect = false;
        OwnerDraw = true;
        Click += ListView_Click;
    }

    #region  "  事件  "
    //LinkListView列头绘制的处理事件 
    protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
    {
        e.DrawDefault = true;
        base.OnDrawColumnHeader(e);
    }//LinkListView的LinkListView_DrawSubItem事件 
    protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
    {
        var rect = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
        Gbl.Assert(!string.IsNullOrEmpty(LinkColumnNames));
        // The comma-separated LinkColumnNames are matched against the column's Name, not its
        // header text.
        string name = Columns[e.ColumnIndex].Name;
        // 是否连接列,不要破坏默认行为
        if (LinkColumnNames.Split(',').Contains(name))
        {
            // 绘制指定模式的字符
            e.Graphics.DrawString(name, new Font(Font.FontFamily, Font.Size, FontStyle.Underline), Brushes.Blue, rect, AlignTypeEx.StringFormat(AlignType.左边));
        }
        else
        {
            e.DrawDefault = true;
            base.OnDrawSubItem(e);
        }
    }
    //MOUSE的MOVE事件 
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        var info = HitTest(e.Location);
        if (info.SubItem == null)
        {
            Cursor = Cursors.Default;
            return;
        }
        // The subitem's position in its item is used as the column index.
        var index = info.Item.SubItems.IndexOf(info.SubItem);
        string name = Columns[index].Name;
        // 是否是link列 
        if (LinkColumnNames.Split(',').Contains(name))
            Cursor = Cursors.Hand;
        else
            Cursor = Cursors.Default;
    }
    /// <summary>
    /// 点击动作
    /// </summary>
    private void ListView_Click(object? sender, EventArgs e)
    {
        Point mousePos = PointToClient(MousePosition);
        var li = HitTest(mousePos);
        var index = li.Item.SubItems.IndexOf(li.SubItem);
        // Clicks outside any subitem give -1 and are ignored.
        if (index < 0) return;
        var name = Columns[index].Name;
        if (LinkColumnNames.Split(',').Contains(name))
        {
            if (LinkClicked != null)
            {
                // The event's sender is the clicked ListViewItem rather than the list.
                LinkClicked(li.Item, new LinkClickedEventArgs(li.Item, name));
            }
        }
    }
    public delegate void LinkClickEventHandler(object sender, LinkClickedEventArgs e);
    public class LinkClickedEventArgs : EventArgs
    {
        public ListViewItem Item { get; set; }
        public string? LinkName { get; set; }
        public LinkClickedEventArgs(ListViewItem item, string linkName)
        {
            Item = item;
            LinkName = linkName;
        }
    }
    #endregion
}
