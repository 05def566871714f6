/*
 * Extension helpers for tree views: adding nodes to a TriStateTreeViewCtrl through its
 * AddTreeNode, finding nodes by text path or by name, and expanding every node whose check box is
 * indeterminate.
 */
using System;
using System.Windows.Forms;

namespace BelsaVo.Wf
{
	public static class TriStateTreeViewCtrlEx
	{
		#region	AddChild 方法族

		public static TreeNode AddChild3(this TreeNode tn, string text, bool isChecked = false)
		{
			return AddChild3(tn, text, text, isChecked);
		}

		public static TreeNode AddChild3(this TreeNode tn, string text, string name, bool isChecked = false)
		{
			// Nodes of any other tree view throw, because the add has to go through the tri-state
			// control; the name defaults to the text.
			TriStateTreeViewCtrl tri = tn.TreeView as TriStateTreeViewCtrl;

			if (tri == null)
				throw Gbl.Exception("只有 TriStateTreeViewCtrl 控件的节点才应该调用 AddChild3 方法。");

			TreeNode node = tri.AddTreeNode(tn.Nodes, text, isChecked);
			node.Name = name;
			return node;
		}

		public static TreeNode AddChild(this TriStateTreeViewCtrl tv, string text)
		{
			return AddChild(tv, text, text);
		}

		public static TreeNode AddChild(this TriStateTreeViewCtrl tv, string text, string name)
		{
			TreeNode node = tv.AddTreeNode(tv.Nodes, text, false);
			node.Name = name;
			return node;
		}

		#endregion

		#region AddElm

		public static void AddElm3(this TreeNode parent, PkElm elm)
		{
			Gbl.Assert(parent.TreeView is TriStateTreeViewCtrl);

			// The node starts with empty text and is handed to FreshCore only after the element is
			// in its Tag.
			TreeNode n = parent.AddChild3("");
			n.Tag = elm;
			n.TreeView.FreshCore(n);
			
		}

		public static void AddElm3(this TriStateTreeViewCtrl tv3, PkElm elm)
		{
			TreeNode n = tv3.AddTreeNode(tv3.Nodes, "");
			n.Tag = elm;
			n.TreeView.FreshCore(n);
		}

		#endregion

		#region 定位 Locate

		public static TreeNode LocateText(this TreeNodeCollection tnc, string text)
		{
			// The text is a backslash-separated path: "A\B\C" matches a child "A" here and then
			// looks for "B\C" among that node's children.
			int pos = text.IndexOf('\\');
			string sub = pos < 0 ? text : text.Substring(0, pos);

			foreach (TreeNode n in tnc)
			{
				// A whole-text match is checked first, so a node whose own text contains a
				// backslash is found directly.
				if (n.Text == text)
					return n;

				if (n.Text != sub)
					continue;

				if (pos < 0)
					return n;

				// Only the first node matching the segment is searched; if that search fails,
				// siblings with the same text are not tried.
				return n.Nodes.LocateText(text.Substring(pos + 1));
			}

			return null;
		}

		public static TreeNode LocateTextRecursive(this TreeNodeCollection tnc, string text)
		{// 递归
			// The search is depth-first, parent before children, so the first match in that order
			// wins.
			foreach (TreeNode n in tnc)
			{
				if (n.Text == text)
					return n;

				TreeNode result = LocateTextRecursive(n.Nodes, text);

				if (result != null)
					return result;
			}

			return null;
		}

		/// <summary>
		/// Only direct children are checked; text that isn't found is appended as a new node.
		/// </summary>
		public static TreeNode GetOrAppendChild(this TreeNodeCollection tnc, string text)
		{
			foreach (TreeNode n in tnc)
			{
				if (n.Text == text)
					return n;
			}

			return tnc.Add(text);
		}

		public static TreeNode LocateNameRecursive(this TreeNodeCollection tnc, string name)
		{// 递归
			foreach (TreeNode n in tnc)
			{
				if (n.Name == name)
					return n;

				TreeNode rlt = LocateNameRecursive(n.Nodes, name);

				if (rlt != null)
					return rlt;
			}

			return null;
		}

		#endregion

		#region Indeterminate 方法族

		public static void ExpandIndeterminate(this TreeNode tn)
		{
			tn.Expand();
		}

		public static void ExpandIndeterminate(this TriStateTreeViewCtrl tri)
		{
			ExpendIdeterminateNodes(tri, tri.Nodes);
		}

		public static void ExpendIdeterminateNodes(this TriStateTreeViewCtrl tri, TreeNodeCollection tnc)
		{
			// Every subtree is visited whatever the parent's state, and each node that reads
			// Indeterminate is expanded.
			foreach (TreeNode n in tnc)
			{
				if (tri.GetTreeNodeCheckBoxState(n) == CheckBoxState.Indeterminate)
					n.ExpandIndeterminate();

				if (n.Nodes.Count > 0)
					tri.ExpendIdeterminateNodes(n.Nodes);
			}

		}

		#endregion
	}
}
