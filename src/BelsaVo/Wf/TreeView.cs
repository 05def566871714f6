/*
 * Shows PkElm data as a WinForms tree. FreshRoot fills the top-level nodes from a root object.
 * Each node's text and children come from a fresh action registered with RegFresh, or from the
 * node data's IData.Init. Children can be loaded lazily: an unloaded node holds one placeholder
 * child, and expanding it runs the load action registered with RegLoad. That action's callback,
 * OnDataLoaded, merges the detail into the node's PkElm, marks it IsLoaded and refreshes the node.
 * Register fresh actions before adding nodes, because AddElmCore refreshes each node as soon as it
 * is added.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BelsaVo.Wf
{
    /// <summary>双缓冲, ...</summary>
    public class TreeView : System.Windows.Forms.TreeView
    {
        /// <summary>
        /// True for NT major version 5 with minor 1 or higher (5.1, 5.2); version 5.0 is excluded.
        /// </summary>
        private bool isXp => Environment.OSVersion.Platform == PlatformID.Win32NT
                                           && Environment.OSVersion.Version.Major == 5
                                           && !(Environment.OSVersion.Version.Minor < 1);
        /// <summary>消除树闪烁</summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // Off XP, composited painting reduces flicker; on XP this style is skipped and
                // WndProc suppresses background erasing instead.
                if (!isXp) cp.ExStyle |= 0x02000000; // WS_EX_COMPOSITED
                return cp;
            }
        }

        private const int WM_ERASEBKGND = 0x14;
        /// <summary>为什么会这样呢? isXp时, 不调用基类方法</summary>
        protected override void WndProc(ref Message m)
        {
            // On XP, background-erase messages get result zero and never reach the base class, so
            // the background is not cleared before painting.
            if (m.Msg == WM_ERASEBKGND && isXp)
            {
                m.Result = IntPtr.Zero;
            }
            else base.WndProc(ref m);
        }
        /// <summary>
        /// Hides the base property rather than overriding it; the getter creates an empty strip on
        /// first use, so callers can add items without a null check.
        /// </summary>
        public System.Windows.Forms.ContextMenuStrip ContextMenuStrip
        {
            get => base.ContextMenuStrip ?? (base.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip());
            set => base.ContextMenuStrip = value;
        }
        /// <summary>
        /// Setting a callback installs a new strip. Its Opening handler clears the items, calls the
        /// stored callback through Call with the strip and the selected node, and cancels the menu
        /// when no items were added. Setting null removes the menu.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.ReadOnly(true)]
        public Action<ContextMenuStrip, TreeNode> ContextMenuStripOpening
        { get => contextMenuStripOpening; set { contextMenuStripOpening = value; if (value == null) base.ContextMenuStrip = null; else { base.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(); base.ContextMenuStrip.Opening += (s, e) => { base.ContextMenuStrip.Items.Clear(); contextMenuStripOpening.Call(ContextMenuStrip, SelectedNode); e.Cancel = this.ContextMenuStrip.Items.Count == 0; }; } } }
        private Action<ContextMenuStrip, TreeNode> contextMenuStripOpening;

        /// <summary>
        /// Null when no node is selected or when the selected node's Tag is not an ELM.
        /// </summary>
        public ELM SelectedTagElm<ELM>() where ELM : PkElm
            => SelectedNode?.Tag as ELM;
        public PkElm SelectedPk
            => SelectedNode?.Tag as PkElm;
        /// <summary>所有的树节点, 递归</summary>
        public IEnumerable<TreeNode> AllNodes
        {
            get { foreach (TreeNode n in EnumerateNodes(Nodes)) yield return n; yield break; }
        }
        /// <summary>
        /// Depth-first pre-order: each node comes before its children. Example: A with children B
        /// and C, where B has child D, yields A, B, D, C.
        /// </summary>
        internal static IEnumerable<TreeNode> EnumerateNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode item in nodes)
            {
                yield return item;
                foreach (TreeNode childItem in EnumerateNodes(item.Nodes))
                {
                    yield return childItem;
                }
            }
        }

        /// <summary>
        /// When true, FreshRoot selects the first top-level node and auto-expands after reloading.
        /// </summary>
        public bool IsAutoExpand合适的节点 = true;
        /// <summary>
        /// Load actions match only the exact runtime type, while fresh actions fall back to a
        /// registered base type.
        /// </summary>
        private Dictionary<Type, Action<PkElm, Action<PkElm>>> LoadActions = new Dictionary<Type, Action<PkElm, Action<PkElm>>>();
        private Dictionary<Type, Action<TreeNode, PkElm>> FreshActions = new Dictionary<Type, Action<TreeNode, PkElm>>();

        public TreeView()
        {
            // Keeps the selected node highlighted when the control loses focus.
            HideSelection = false;
        }

        /// <summary>注册root的装载方法</summary>
        public void RegLoadRoot(Action<Action<PkElm>> initRoot)
        {
            // If the handle already exists, the root is loaded now; otherwise OnCreateControl
            // loads it later.
            _LoadRoot = initRoot;
            if (this.Created) LoadRoot();
        }
        private Action<Action<PkElm>> _LoadRoot;
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            LoadRoot();
        }
        /// <summary>刷新根节点</summary>
        public void LoadRoot()
        {
            // Runs only when Gbl.RunTime is set; the registered loader receives FreshRoot as the
            // callback for the root data.
            if (Gbl.RunTime)
                _LoadRoot?.Invoke(FreshRoot);
        }
        /// <summary>刷新根节点</summary>
        public void FreshRoot() => FreshRoot(Tag);
        /// <summary>刷新根节点</summary>
        public void FreshRoot(object data)
        {
            // TriStateTreeViewCtrl instances throw Gbl.Exception.
            if (this is TriStateTreeViewCtrl) throw Gbl.Exception();
            BeginUpdate();
            this.Tag = data;
            Nodes.Clear();
            if (data != null)
            {
                if (data is PkElm elm)
                {
                    // A PkElm whose NodeName ends with "List" is a container: its children become
                    // the top-level nodes. Example: a "UserList" with three children gives three
                    // roots. Null data leaves the tree empty; any other type throws.
                    if (elm.NodeName.EndsWith("List"))
                        elm.Children.ForEach(Nodes.AddElm);
                    else
                    {
                        Nodes.AddElm(elm);
                    }
                }
                else if (data is IEnumerable<PkElm> List)
                {
                    List.ForEach(Nodes.AddElm);
                }
                else throw Gbl.Exception();
            }
            EndUpdate();
            if (IsAutoExpand合适的节点)
            {
                // Selecting the first node runs OnAfterSelect, which expands it if it still holds
                // only the placeholder.
                if (Nodes.Count > 0) SelectedNode = Nodes[0];
                this.AutoExpand合适的节点();
            }
        }

        /// <summary>指定节点类型, 每种类型的装载方式</summary>
        internal Action<PkElm, Action<PkElm>> GetLoadAction(Type type)
            => LoadActions.TryGetValue(type, out var action) ? action : null;
        /// <summary>注册装载方法, 该方法内须自主挂接到数据的 LoadDone 事件, 或者主动调用该事件</summary>
        public void RegLoad<ELM>(Action<ELM, Action<PkElm>> method) where ELM : PkElm
            => LoadActions.Add(typeof(ELM), (pk, cb) => method((ELM)pk, cb));
        /// <summary>指定一个节点, 装载它包含的数据</summary>
        /// <param name="pk">需要装载的节点的数据</param>
        public void Load(PkElm pk)
        {
            // SingleOrDefault throws if several nodes carry a tag equal to pk; nothing happens if
            // none does.
            var tn = AllNodes.SingleOrDefault(n => pk.Equals(n.Tag));
            if (tn == null) return;
            tn.Load();
        }
        /// <summary>装载一个节点</summary>
        internal void LoadCore(TreeNode tn)
        {
            if (tn?.Tag is PkElm data)
            {
                var type = data.GetType();
                // Types with no load action are silently skipped. The action gets tn.OnDataLoaded
                // and must call it to finish loading.
                if (LoadActions.TryGetValue(type, out var action))
                {
                    action(data, tn.OnDataLoaded);
                }
            }
        }
        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            base.OnAfterExpand(e);
            // The placeholder stays visible until the load callback refreshes the node.
            if (e.Node.Is正在装载未展开节点()) e.Node.Load();
        }

        public interface IData
        {
            /// <summary>初始化显示指定节点需要的内容(文本、图标等)</summary>
            /// <param name="tn">需要初始化的树节点</param>
            void Init(TreeNode tn);
        }
        /// <summary>注册初始化(刷新)方法</summary>
        public void RegFresh<ELM>(Action<TreeNode, ELM> initAction) where ELM : PkElm, new()
            => FreshActions.Add(typeof(ELM), (tn, elm) => initAction.Invoke(tn, (ELM)elm));
        /// <summary>刷新节点(节点数据已经改变、需要刷新显示)</summary>
        public void Fresh(PkElm pk)
        {
            var tn = AllNodes.SingleOrDefault(n => pk.Equals(n.Tag));
            if (tn == null) return;
            tn.Fresh();
        }
        internal void FreshCore(TreeNode tn)
        {
            // Children are cleared first, so the fresh action or Init must rebuild them. A
            // registered action is tried before IData; if neither applies, Gbl.Break is called.
            tn.Nodes.Clear();
            if ((tn.Tag as PkElm) is PkElm elm && GetFreshAction(elm) is Action<TreeNode, PkElm> action)
            {
                action(tn, elm);
                return;
            }
            if (tn.Tag is IData data)
            {
                data.Init(tn);
                return;
            }
            Gbl.Break("必须先注册(RegFresh方法)需要处理的Elm数据，或者该数据必须支持IData接口");
        }
        /// <summary>
        /// An exact type match wins; otherwise the single registered type assignable from it is
        /// used. SingleOrDefault throws if two registered base types both match.
        /// </summary>
        private Action<TreeNode, PkElm> GetFreshAction(PkElm elm) { var type = elm.GetType(); if (FreshActions.TryGetValue(type, out var action)) return action; var found = FreshActions.Keys.SingleOrDefault(t => t.IsAssignableFrom(type)); if (found != null) return FreshActions[found]; else return null; }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            // A right click selects the node under the cursor, so the menu's Opening handler sees
            // it as SelectedNode.
            if (e.Button == MouseButtons.Right)
                SelectedNode = GetNodeAt(e.X, e.Y);
            base.OnNodeMouseClick(e);
        }
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            // Selecting a collapsed placeholder node expands it, which loads it through
            // OnAfterExpand; the base AfterSelect is skipped for that selection.
            if (e.Node.Is正在装载未展开节点() && !e.Node.IsExpanded)
            {
                e.Node.Expand(); // 用户点击了某个树枝节点，则不需装载，消去这个展开标记即可
            }
            else base.OnAfterSelect(e);
        }



    }

    public static class TreeViewEx
    {
        /// <summary>刷新树节点及其显示</summary>
        public static void Fresh(this TreeNode tn)
        {
            // Nodes belonging to any other tree view class are ignored.
            if (tn.TreeView is TreeView tv)
            {
                tv.FreshCore(tn);
                // Clearing and re-setting the selection raises the selection events again for the
                // refreshed node.
                if (tn.IsSelected)
                { tv.SelectedNode = null; tv.SelectedNode = tn; }
            }
        }
        /// <summary>装载树的某节点</summary>
        public static void Load(this TreeNode tn)
        {
            if (tn.TreeView is TreeView tv)
                tv.LoadCore(tn);
        }
        /// <summary>树节点装载完毕</summary>
        public static void OnDataLoaded(this TreeNode tn, PkElm detail)
        {
            // A null detail means failure: if the node still has exactly one child, that child's
            // text becomes the failure message. The tag is left untouched.
            if (detail == null)
            { if (tn.Nodes.Count == 1) tn.Nodes[0].Text = "装载内容失败！"; return; }
            var elm = tn.Tag as PkElm;
            // List details replace the element's whole inner XML; other details go through
            // CopyFrom.
            if (detail.NodeName.EndsWith("List")) elm.InnerXml = detail.InnerXml;
            else elm.CopyFrom(detail);
            elm.SetAttr("IsLoaded", "T");
            tn.Fresh(); // 用新的详细信息元素elm刷新这个节点显示
        }
        /// <summary>增加一个节点，该节点显示为“正在装载......”</summary>
        public static void Add正在装载(this TreeNode tn)
        {
            // The node must have no children. Collapsing keeps the placeholder hidden, so a later
            // expand triggers the load.
            Gbl.Assert(tn.Nodes.Count == 0);
            var tnLoading = tn.Nodes.Add("正在装载......");
            tnLoading.ImageKey = "Loading";
            tn.Collapse();
        }
        /// <summary>Elm树节点是否是正在装载未展开节点</summary>
        public static bool Is正在装载未展开节点(this TreeNode tn) => tn.Nodes.Count == 1 && tn.Nodes[0].Text == "正在装载......";

        /// <summary>增加显示elm的树节点</summary>
        public static void AddElm(this TreeNodeCollection tnc, PkElm elm) => AddElmCore(tnc, elm);
        public static TreeNode AddElmCore(this TreeNodeCollection tnc, PkElm elm)
        {
            // The node is added before it is refreshed so that tn.TreeView is set for the cast and
            // FreshCore; the cast throws if the collection is not in this class of tree.
            var tn = tnc.Add("");
            tn.Tag = elm;
            Gbl.Assert(!(tn.TreeView is TriStateTreeViewCtrl));
            ((TreeView)tn.TreeView).FreshCore(tn);
            return tn;
        }
        public static void AutoExpand合适的节点(this TreeView tv)
        {
            // Row budget is the reduced height (at least 150) divided by 16, minus 2. Example: if
            // Reduce returns 400, the budget is 25 - 2 = 23; at 150 or below it is 9 - 2 = 7.
            int maxNodeCount = Math.Max(150, Enlarger.Reduce(tv.Height)) / 16 - 2;
            int nodeCount = tv.Nodes.Count;
            if (nodeCount > maxNodeCount) return;
            foreach (TreeNode tn in tv.Nodes)
            {
                // An unloaded placeholder node is counted as 10 rows, since its real child count
                // is unknown.
                int n = tn.Is正在装载未展开节点() ? 10 : tn.Nodes.Count;
                // Below half the budget, nodes expand without limit; after that, expansion stops
                // before it would pass the budget. Example: with budget 23 and count 12, a node
                // with 15 children gives 27 > 23, so it stops.
                if (nodeCount >= maxNodeCount / 2 && nodeCount + n > maxNodeCount) return;
                tn.Expand();
                nodeCount += n;
            }
            // The second level is expanded only if the first pass used less than half the budget.
            if (nodeCount < maxNodeCount / 2)
            {
                foreach (TreeNode tn in tv.Nodes)
                {
                    foreach (TreeNode tns in tn.Nodes)
                    {
                        if (nodeCount >= maxNodeCount / 2 && nodeCount + tns.Nodes.Count > maxNodeCount) return;
                        tns.Expand();
                        nodeCount += tns.Nodes.Count;
                    }
                }
            }
        }
    }
    public class MessageTreeView : TreeView, INoEnlarge, IMessageUi
    {
        public MessageTreeView()
        {
            // Registering PkElm makes FreshMessageNode the fallback for every PkElm subtype
            // through GetFreshAction.
            RegFresh<PkElm>(FreshMessageNode);
            ContextMenuStripOpening = (cms, tn) =>
            {
                cms.AddClick("删除所有Debug节点", () =>
                {
                    // Debug nodes are found by their black fore color, and only top-level ones are
                    // removed. ToArray copies the list so the collection is not changed while it
                    // is being enumerated.
                    Nodes.OfType<TreeNode>().Where(n => n.ForeColor == Color.Black).ToArray().ForEach(Nodes.Remove);
                });
            };
        }

        public void Debug(string msg)
        {
            AddNode(msg, Color.Black);
        }
        public void Prompt(string msg)
        {
            AddNode(msg, Color.DarkGreen);
        }
        public void Error(string msg)
        {
            AddNode(msg, Color.Red);
        }
        private void AddNode(string msg, Color clr)
        {
            // New messages take the selection, and scroll into view, only when nothing was
            // selected or the last node was.
            bool 如果原来选中的是最后一个节点则继续选中新的最后一个节点 = (SelectedNode == null || SelectedNode == Nodes[Nodes.Count - 1]);
            // If '<' is at index 0, the whole message is XML. If it is at index 3 and index 2 is
            // the fullwidth colon, as in "AB：<x/>", the two-character prefix is stored as the Func
            // attribute.
            int be = msg.IndexOf('<');
            TreeNode tn;
            if (be == 0)
            {
                tn = Nodes.AddElmCore(PkElm.LoadXml(msg));
            }
            else if (be == 3 && msg[2] == '\xff1a')
            {
                tn = Nodes.AddElmCore(PkElm.LoadXml(msg.Substring(3)).SetAttr("Func", StrEx.Left(msg, 2)));
            }
            else
            {
                // "[OK]text" marks a recent matching node instead of adding one; with no match,
                // the message is added with its prefix. "[R]text" rewrites a recent node, or else
                // adds the text without its prefix.
                if (msg.StartsWith("[OK]") && 后退修改节点(msg.Substring(4))) return;
                if (msg.StartsWith("[R]"))
                {
                    if (修改节点(msg.Substring(3))) return;
                    tn = Nodes.Add(msg.Substring(3));
                }
                else
                    tn = Nodes.Add(msg);
            }
            tn.ForeColor = clr; if (如果原来选中的是最后一个节点则继续选中新的最后一个节点) { tn.EnsureVisible(); SelectedNode = tn; }
        }
        /// <summary>
        /// Text is the Func part and the attribute part joined by the fullwidth colon; children are
        /// added through AddElm, so each one is refreshed by this method in turn.
        /// </summary>
        internal static void FreshMessageNode(TreeNode tn, PkElm pk) { tn.Text = new[] { GetFuncText(pk), GetAttrText(pk) }.Join(null, "："); pk.Children.ForEach(tn.Nodes.AddElm); }

        private static string GetFuncText(PkElm pk)
        {
            // Removing Func and Cmd here matters because GetFuncText runs before GetAttrText, so
            // those attributes do not appear again in ToString.
            if (!pk.HasAttr("Func")) return null;
            Str f = pk.Attr("Func");
            f.JoinBracket(pk.Attr("Cmd"));
            if (pk.Count > 0) f.JoinBracket(pk.Count.ToString());
            pk.RemoveAttr("Func"); pk.RemoveAttr("Cmd");
            return f;
        }
        private static string GetAttrText(PkElm pk)
        {
            // Returns null when there are no attributes, leaving only the Func part.
            if (pk.AttrNames.Count() == 0) return null;
            string p = pk.ToString(); if (p.StartsWith("Pack: ")) p = p.Substring(6);
            return p;
        }
        /// <summary>后退更改节点</summary>
        /// <param name="ss">匹配前面的节点(前OK)和查找到的c的节点后面添加的结尾文字</param>
        /// <returns>是否完成</returns>
        private bool 后退修改节点(string ss)
        {
            // Checks at most the last 5 nodes, newest first; with 8 nodes it checks indexes 7 down
            // to 3. "Saving..." becomes "Saving...OK", while "Saving" becomes "Saving=>OK".
            for (int i = Math.Max(0, Nodes.Count - 5), l = Nodes.Count - 1; i <= l; l--)
            {
                var c = Nodes[l];
                if (c.Text == ss) { c.Text += c.Text.EndsWith(".") ? "OK" : "=>OK"; return true; }
            }
            return false;
        }
        /// <summary>后退查找需要修改的内容，[R]ssssss 修改前面得起始匹配的ssssssss内容</summary>
        /// <param name="ss">匹配前面的起始文本内容，如果大于6个只匹配前面的6个字符</param>
        private bool 修改节点(string ss)
        {
            string s = ss;
            // Only the first 6 characters are matched, against the last 3 nodes; with 10 nodes it
            // checks 9, 8, 7. The matching node's text is replaced with the full ss.
            if (ss.Length > 6) s = ss.Left(6);
            int li = Math.Max(0, Nodes.Count - 3);
            for (int i = Nodes.Count - 1; i >= li; i--)
            {
                var c = Nodes[i];
                if (c.Text.StartsWith(s)) { c.Text = ss; return true; }
            }
            return false;
        }
    }

    /// <summary>
    /// Immutable: state and node are set only in the constructor.
    /// </summary>
    public class CheckBoxStateChangedEventArgs : EventArgs
    {
        private CheckBoxState _State;
        public CheckBoxState State
        {
            get { return _State; }
        }

        private TreeNode _Node;
        public TreeNode Node
        {
            get { return _Node; }
        }
        public CheckBoxStateChangedEventArgs(CheckBoxState state, TreeNode node)
        {
            this._State = state;
            _Node = node;
        }
    }
}
