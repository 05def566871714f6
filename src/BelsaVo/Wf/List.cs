/*
 * A details-mode ListView that shows elements as rows and derives columns from their attributes.
 * Cell text comes from registered per-column functions or from element attributes. Columns can be
 * fixed through SpecialColumns or inferred in BindElms, filtered by ExceptColumns. The bound
 * sequence is kept in Tag so Fresh can rebuild the rows. Clicking a header toggles the sort order,
 * and a context menu is rebuilt on every opening.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using System.Windows.Forms.VisualStyles;
using System.Windows.Forms.Design;
using System.Collections.Generic;

namespace BelsaVo.Wf;

public class ListView : System.Windows.Forms.ListView
{
    /// <summary>
    /// Per-column text providers keyed by column name; they take precedence over attribute lookup
    /// in GetTextCore.
    /// </summary>
    internal readonly Dict<Func<PkElm, string>> RegFuncs = new Dict<Func<PkElm, string>>();
    private Action<ContextMenuStrip> cmsOpening;

    [Browsable(false), ReadOnly(true)]
    public Action<ContextMenuStrip> CmsOpening
    {
        get { return cmsOpening; }
        set
        {
            cmsOpening = value;
            if (cmsOpening == null) ContextMenuStrip = null;
            else
            {
                ContextMenuStrip = new ContextMenuStrip();
                // Rebuilds the menu on each opening, with BindingObject set to the first selected
                // item or null. Opening is cancelled if the callback adds nothing.
                ContextMenuStrip.Opening += (s, e) =>
                {
                    ContextMenuStrip.Items.Clear();
                    var cms = ContextMenuStrip as ContextMenuStrip;
                    cms.BindingObject = SelectedItems.Count == 0 ? null : SelectedItems[0];
                    CmsOpening?.Invoke(cms);
                    e.Cancel = ContextMenuStrip.Items.Count == 0;
                };
            }
        }
    }
    public void Register(string key, Func<PkElm, string> func)
    {
        if (func == null) RegFuncs[key] = null;
        else RegFuncs[key] = (data) => func(data);
    }
    public void Register<ELM>(string key, Func<ELM, string> func) where ELM : PkElm
    {
        if (func == null) RegFuncs[key] = null;
        else RegFuncs[key] = (data) => func((ELM)data);
    }
    /// <summary>
    /// "Is" columns show "是" only when the attribute is "T", otherwise null. Other columns show the
    /// raw attribute.
    /// </summary>
    internal string? GetTextCore(PkElm data, string name)
    {
        if (RegFuncs.ContainsKey(name))
        {
            return RegFuncs[name](data);
        }
        if (name.StartsWith("Is")) return data.GetAttr(name) == "T" ? "是" : null;
        return data.GetAttr(name);
    }
    /// <summary>
    /// "Is" names drop the prefix for the header but keep the full name as key. Other names get
    /// their header text and key from LeftIndex and RightIndex on ':'.
    /// </summary>
    private void AddColumnCore(string name)
    {
        if (name.StartsWith("Is"))
        {
            Columns.Add(new ColumnHeader()
            {
                Text = name.Substring(2),
                Name = name,
            });
        }
        else
        {
            Columns.Add(new ColumnHeader()
            {
                Text = name.LeftIndex(':'),
                Name = name.RightIndex(':'),
            });
        }
    }
    private string? specialColumns;
    public string? SpecialColumns
    {
        get => specialColumns;
        // Without '#', columns are built immediately, skipping exact matches in ExceptColumns, so
        // ExceptColumns must be set first. With '#' or an empty value, columns are left cleared
        // for BindElms.
        set
        {
            specialColumns = value;
            Columns.Clear();
            if (string.IsNullOrEmpty(value) || value.Contains('#')) return;
            foreach (var item in value.Split(','))
            {
                if (ExceptColumns != null && ExceptColumns.Split(',').Contains(item))
                {
                    continue;
                }
                AddColumnCore(item);
            }
        }
    }
    public string? ExceptColumns;

    private bool IsNeedAutoResizeColumns = false;
    public ListView()
    {
        FullRowSelect = true;
        HideSelection = false;
        MultiSelect = true;
        View = System.Windows.Forms.View.Details;
        ColumnClick += ListView_ColumnClick;
    }
    /// <summary>
    /// Before the handle exists, the resize is deferred to OnHandleCreated.
    /// </summary>
    public void AutoResizeColumns_同时根据标题和内容()
    {
        if (IsHandleCreated) AutoResizeColumnsCore();
        else IsNeedAutoResizeColumns = true;
    }
    /// <summary>
    /// Measures header widths, then content widths, and keeps the larger for each column; e.g.
    /// header 80 and content 50 give 80.
    /// </summary>
    void AutoResizeColumnsCore()
    {
        SuspendLayout();
        AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
        List<int> heads = new List<int>();
        foreach (ColumnHeader head in Columns) heads.Add(head.Width);
        AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        foreach (ColumnHeader head in Columns)
        {
            int col = Math.Max(head.Width, heads[head.DisplayIndex]);
            head.Width = col;
        }
        ResumeLayout();
    }
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        if (IsNeedAutoResizeColumns) AutoResizeColumnsCore();
    }
    public void Fresh()
    {
        var data = Tag as IEnumerable<PkElm>;
        if (data == null) { Gbl.Break(); return; }
        Items.Clear();
        AddElms(data);
    }
    protected override void OnFontChanged(EventArgs e)
    {
        base.OnFontChanged(e);
        AutoResizeColumns_同时根据标题和内容();
    }
    /// <summary>
    /// Stores the sequence in Tag, even when null, so Fresh can re-add from it later.
    /// </summary>
    public void AddElms(IEnumerable<PkElm> items)
    {
        Tag = items;
        if (items == null) return;
        foreach (var item in items) AddElm(item);
    }
    public void AddElm(PkElm? elm)
    {
        if (elm == null) return;
        var li = new ListViewItem
        {
            Tag = elm
        };
        Items.Add(li);
        li.Fresh();
    }
    /// <summary>
    /// Without SpecialColumns, columns are the distinct Enum中文属性 names across all elements, in
    /// first-seen order, minus ExceptColumns. With '#', a "#name" column is added only if some
    /// element yields non-null text for it. Otherwise the setter's columns stay.
    /// SelectedIndexChanged is raised so listeners see the cleared selection.
    /// </summary>
    public virtual void BindElms(IEnumerable<PkElm>? list)
    {
        Items.Clear();
        if (list == null) return;
        if (string.IsNullOrEmpty(SpecialColumns))
        {
            Columns.Clear();
            var except = ExceptColumns?.Split(',');
            foreach (var name in list.SelectMany(e => e.Enum中文属性()).Distinct())
            {
                if (except != null && except.Contains(name))
                {
                    continue;
                }
                AddColumnCore(name);
            }
        }
        else
        {
            if (SpecialColumns.Contains('#'))
            {
                Columns.Clear();
                foreach (var item in SpecialColumns.Split(','))
                {
                    if (item.StartsWith("#"))
                    {
                        var name1 = item.Substring(1);
                        if (list.Any(e => GetTextCore(e, name1) != null)) AddColumnCore(name1);
                    }
                    else
                    {
                        AddColumnCore(item);
                    }
                }
            }
        }
        AddElms(list);
        AutoResizeColumns_同时根据标题和内容();
        OnSelectedIndexChanged(EventArgs.Empty);
    }
    public ELM? SelectedTagElm<ELM>() where ELM : PkElm => SelectedTagElms<ELM>().FirstOrDefault();
    public PkElm? SelectedPk => SelectedTagElm<PkElm>();
    public IEnumerable<ELM> SelectedTagElms<ELM>() where ELM : PkElm
    {
        // Items whose Tag is not an ELM are skipped.
        return SelectedItems.OfType<ListViewItem>().Select(l => l.Tag as ELM).Where(e => e != null);
    }
    public IEnumerable<ELM> CheckedTagElms<ELM>() where ELM : PkElm
    {
        return CheckedItems.OfType<ListViewItem>().Select(l => l.Tag as ELM).Where(e => e != null);
    }


    /// <summary>
    /// An unsorted column has no Tag and is treated as Descending, so the first click sorts
    /// ascending and later clicks alternate.
    /// </summary>
    public virtual void ListView_ColumnClick(object? sender, ColumnClickEventArgs e)
    {
        var col = Columns[e.Column];
        var sortDir = (col.Tag as ListSortDirection?) ?? ListSortDirection.Descending;
        if (sortDir == ListSortDirection.Descending)
        {
            col.Tag = ListSortDirection.Ascending;
            ListViewItemSorter = new LviComparerAsc(col.Index);
        }
        else
        {
            col.Tag = ListSortDirection.Descending;
            ListViewItemSorter = new LviComparerDesc(col.Index);
        }
        Sort();
    }

    class LviComparerAsc : IComparer
    {
        private int ColumnIndex;
        public LviComparerAsc(int columnIndex)
        {
            ColumnIndex = columnIndex;
        }
        public int Compare(object? x, object? y)
        {
            var g1 = (ListViewItem)x;
            var g2 = (ListViewItem)y;
            // Items lacking a subitem at this column compare equal. The descending comparer below
            // swaps the arguments.
            if (g1.SubItems.Count <= ColumnIndex || g2.SubItems.Count <= ColumnIndex) return 0;
            string val = g1.SubItems[ColumnIndex].Text;
            string val2 = g2.SubItems[ColumnIndex].Text;
            return Win7StringComparer.Core(val, val2);
        }
    }

    class LviComparerDesc : IComparer
    {
        private int ColumnIndex;
        public LviComparerDesc(int columnIndex)
        {
            ColumnIndex = columnIndex;
        }
        public int Compare(object? x, object? y)
        {
            var g1 = (ListViewItem)x;
            var g2 = (ListViewItem)y;
            if (g1.SubItems.Count <= ColumnIndex || g2.SubItems.Count <= ColumnIndex) return 0;
            string val = g1.SubItems[ColumnIndex].Text;
            string val2 = g2.SubItems[ColumnIndex].Text;
            return Win7StringComparer.Core(val2, val);
        }
    }
}
