/*
 * Message panel that keeps a list of sentences and paints them as positioned text blocks: an
 * optional "[...]" prefix, plain text wrapped to the panel width, and underlined links taken from
 * "{...}" segments. The nested Helper lays out one sentence at a time through static fields,
 * measuring with GDI+ character ranges. Sentences are stacked from the top with Padding above
 * each, or from the bottom when 文字靠顶显示 is false. Clicking a hovered link runs its callback once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Windows.Forms;
using System.Drawing;
using BelsaVo;

namespace BelsaVo.Wf {
	public class SpeakBox : System.Windows.Forms.Panel, ISpeakingBox, IMessageUi, IEnlarge {
		/// <summary>
		/// Each sentence is rebuilt from its text, keeping its Padding, so its blocks are measured
		/// again with the enlarged font.
		/// </summary>
		void IEnlarge.DoEnlarge() {
			this.DoDefaultEnlarge(true);
			var ttt = Sentences.ToArray();
			Sentences.Clear();
			foreach(var t in ttt) {
				var r = new Sentence(this, t.Text);
				r.Padding = t.Padding;
				Sentences.Add(r);
			}
		}

		private enum BlockType {
			默认,
			前缀, 链接_正常, 链接_禁用
		}
		protected class Block {
			public string Text;
			public Rectangle Rect;
			public Color Color;

			public override string ToString() {
				return Text + ",Rect=" + Rect;
			}
		}
		protected class PrefixBlock : Block {
		}
		protected class LinkBlock : Block {
			public bool Is禁用;
			public Action Callback;
			public void OnClick() {
				if(Callback != null) Callback();
			}
		}
		protected class Sentence : List<Block> {
			private SpeakBox Parent;
			private Action LinkCallback;
			public LinkBlock CurrentCursorBlock;

			public string Text { get; private set; }
			private bool IsLink { get { return LinkCallback != null; } }
			public int Padding { get; set; }
			public int Height { get; private set; }
			private bool IsError { get { return Text.StartsWith("!!!"); } }

			public Sentence(SpeakBox parent, string text, Action linkCallback = null) {
				Parent = parent;
				Text = text;
				LinkCallback = linkCallback;
				Padding = parent.每段文字间距;
				RebuildContents();
			}

			/// <summary>
			/// Appends text and lays the sentence out again as plain text; Clear must come after
			/// InitData and before MakePrefix, because the prefix block is added straight into this
			/// list.
			/// </summary>
			public void AddText(SpeakBox parent, string text, int width) {
				Text += text;
				Helper.InitData(parent, this, Text, width);
				Clear();
				Helper.MakePrefix();
				Helper.MakeContent();
				Height = Helper.Height;
				parent.Invalidate();
			}

			private void RebuildContents() {
				Helper.InitData(Parent, this, Text, Parent.ClientSize.Width);
				Helper.MakePrefix();
				if(IsLink) Helper.MakeLinkContent(LinkCallback);
				else Helper.MakeContent();
				Height = Helper.Height;
			}

			/// <summary>
			/// Top-aligned text loses its first block and the rest shift up; otherwise the last
			/// block goes. delta adds the 2-pixel line gap, e.g. a 17-pixel block frees 19 pixels.
			/// </summary>
			public void 移除元素并调整高度() {
				var block = Parent.文字靠顶显示 ? this[0] : this[Count - 1];
				int delta = block.Rect.Height + 2;
				Remove(block);
				Height -= delta;
				if(Parent.文字靠顶显示) ForEach(b => b.Rect.Y -= delta);
			}

			public void Draw(Graphics g, Font ft, Point pt) {
				if(string.IsNullOrEmpty(Text)) return;
				if(Count == 0) RebuildContents();
				foreach(var block in this) {
					var location = new Point(pt.X + block.Rect.X, pt.Y + block.Rect.Y);
					var font = block is LinkBlock ? new Font(ft.FontFamily, ft.Size, FontStyle.Underline) : ft;
					var color = block.Color;
					if(CurrentCursorBlock == block) color = Control.MouseButtons == MouseButtons.Left ? Color.DarkRed : Color.Pink;
					TextRenderer.DrawText(g, block.Text, font, location, color);
				}
			}

			/// <summary>
			/// x and y are relative to the sentence's top-left. Returns true only when the hovered
			/// enabled link changed, so callers repaint just then.
			/// </summary>
			public bool CheckMouseIntersect(int x, int y) {
				foreach(var block in this.OfType<LinkBlock>().Where(lb => !lb.Is禁用)) {
					if(block.Rect.Contains(x, y)) {
						if(CurrentCursorBlock == block) return false;
						CurrentCursorBlock = block;
						return true;
					}
				}
				if(CurrentCursorBlock == null) return false;
				CurrentCursorBlock = null;
				return true;
			}

			/// <summary>
			/// Layout must run InitData, then MakePrefix, then MakeContent or MakeLinkContent.
			/// CheckingText holds what is already placed on the current line, and Ranges has one
			/// range per placed piece plus a last one for the piece being tried.
			/// </summary>
			private class Helper {
				static SpeakBox Parent;
				static Sentence Current;
				public static int Width;
				public static int Height;
				static Graphics g { get { return MeasureHelper.g; } }
				static int txtPtr;
				static int yBegin;

				static CharacterRange[] Ranges;
				static string CheckingText;
				static int PixelsMoreThanOneLine;

				/// <summary>
				/// Measures CheckingText plus txt in a box Width wide; bounds of the last range
				/// taller than PixelsMoreThanOneLine mean the piece wrapped, reported as
				/// Rectangle.Empty.
				/// </summary>
				static RectangleF CheckText(string txt) {
					Ranges[Ranges.Length - 1].Length = txt.Length;
					var sf = new StringFormat();
					sf.SetMeasurableCharacterRanges(Ranges);
					var ff = g.MeasureCharacterRanges(CheckingText + txt, Parent.Font, new Rectangle(0, 0, Width, 500), sf);
					var r = ff.Last().GetBounds(g);
					if(r.Height > PixelsMoreThanOneLine) return Rectangle.Empty;
					return r;
				}
				static Block Add(string txt, RectangleF r) {
					var block = new Block { Text = txt, Color = Parent.TextColor };
					block.Rect = new Rectangle((int)r.X, (int)r.Y + yBegin, (int)r.Width, (int)r.Height);
					Current.Add(block);
					if(Height < r.Bottom + yBegin) Height = (int)r.Bottom + yBegin;
					// Block reaching past Width - 16 ends the line: line state resets and yBegin
					// moves below it with a 2-pixel gap; otherwise the next piece is measured
					// after this one.
					if(r.Right > Width - 16) {
						Ranges = null;
						CheckingText = null;
						yBegin += (int)r.Bottom + 2;
					} else {
						CheckingText += txt;
					}
					return block;
				}
				static LinkBlock AddLink(string txt, RectangleF r, Action callback) {
					var block = new LinkBlock { Text = txt, Callback = callback, Color = Parent.LinkColor };
					block.Rect = new Rectangle((int)r.X, (int)r.Y + yBegin, (int)r.Width, (int)r.Height);
					Current.Add(block);
					if(Height < r.Bottom + yBegin) Height = (int)r.Bottom + yBegin;
					if(r.Right > Width - 16) {
						Ranges = null;
						CheckingText = null;
						yBegin += (int)r.Bottom + 2;
					} else {
						CheckingText += txt;
					}
					return block;
				}
				static void AddRange() {
					if(Ranges == null) {
						Ranges = new[] { new CharacterRange(0, 999) };
					} else {
						var ttt = new CharacterRange[Ranges.Length + 1];
						Ranges.CopyTo(ttt, 0);
						var aa = ttt[Ranges.Length - 1];
						ttt[Ranges.Length] = new CharacterRange(aa.First + aa.Length, 999);
						Ranges = ttt;
					}
				}
				static void AddNormalText(string txt) {
					if(string.IsNullOrEmpty(txt.Trim())) return;
					AddRange();
					var r = CheckText(txt);
					if(!r.IsEmpty) {
						Add(txt, r);
					} else {
						//说明: xxx|.|<----||  xxx|.|    <----|| 
						//其中，xxx是已知宽度（IsBeginFor存储位置）；
						int IsBeginFor = 0;//说明：文本性质还没有改变时，一直试探，直到达到IsEndFor[...<----|]

						int IsEndFor = txt.Length;//可以被换行时初始值是txt.Length
						RectangleF outterR = RectangleF.Empty;// 试探Text时的外部最小测试文本，其宽度小于width(行宽——指本文所在行的剩余宽度)
						// Binary search for the longest prefix that fits: IsBeginFor is the
						// longest known to fit, IsEndFor the shortest known not to. For 10
						// characters of which 6 fit, it tries 5 (fits), 7 (fails), 6 (fits),
						// places 6 and lays out the last 4 the same way. If even one character
						// does not fit, Gbl.Break is called and the rest is not placed.
						while(true) {
							var middle = (IsEndFor + IsBeginFor) / 2;
							var checkingText = txt.Substring(0, middle);
							var innerR = CheckText(checkingText); //innerR——内部最大测试文本，其宽度大于width
							if(innerR.IsEmpty) {
								if(checkingText.Length == 1) {
									Gbl.Break();
									return;
								} else if(middle == IsBeginFor + 1) {
									Ranges[Ranges.Length - 1].Length--;
									Add(txt.Substring(0, IsBeginFor), outterR);
									AddNormalText(txt.Substring(IsBeginFor));
									return;
								} else {
									IsEndFor = middle;
								}
							} else {
								if(middle == IsEndFor - 1) {
									Add(txt.Substring(0, middle), innerR);
									AddNormalText(txt.Substring(middle));
									return;
								} else {
									IsBeginFor = middle;
									outterR = innerR;
								}
							}
						}
					}
				}
				static void AddLinkText(string txt, Action callback) {
					AddRange();
					// Links are never split: only the part before the first ':' is measured (the
					// whole text if there is none or it comes first), and if that does not fit it
					// is measured alone on a new line.
					var pos = txt.IndexOf(':');
					var s = pos <= 0 ? txt : txt.Substring(0, pos);
					var r = CheckText(s);
					if(!r.IsEmpty) {
						AddLink(txt, r, callback);
					} else {
						Ranges = null;
						CheckingText = null;
						AddRange();
						r = CheckText(s);
						Gbl.Assert(!r.IsEmpty);
						yBegin += (int)r.Height + 2;
						AddLink(txt, r, callback);
					}
				}


				public static void InitData(SpeakBox parent, Sentence current, string checkingText, int width) {
					Parent = parent;
					Current = current;
					CheckingText = checkingText;
					// Margin and wrap threshold scale with font size, e.g. a 12-point font takes
					// 26 pixels off the width and treats bounds taller than 30 pixels as wrapped.
					Width = width - (parent.Font.Size > 10 ? 26 : 16);
					txtPtr = 0;
					Height = 0;
					yBegin = 0;
					PixelsMoreThanOneLine = parent.Font.Size > 10 ? (parent.Font.Size > 20 ? 40 : 30) : 20;
				}
				public static void MakePrefix() {
					// Leading bracket closed at index 1 to 13 becomes a prefix block; its Rect
					// stays empty, so it is drawn at the sentence origin, and the content after it
					// is measured on the same line.
					if(CheckingText.StartsWith("[")) {
						int pos = CheckingText.IndexOf(']');
						if(pos > 0 && pos <= 13) {
							CheckingText = CheckingText.Substring(0, pos + 1);
							Current.Add(new PrefixBlock { Text = CheckingText, Color = Parent.GetPrefixColor(CheckingText) });
							txtPtr = CheckingText.Length;
							Height = Parent.FontHeight;
							Ranges = new CharacterRange[] { new CharacterRange(0, txtPtr) };
							return;
						}
					}
					Ranges = null;
					CheckingText = null;
				}
				public static void MakeContent() {
					// Each line after the first starts a new row 2 pixels below the tallest block
					// so far; only the first line skips the prefix characters.
					var lines = Current.Text.Replace("\r\n", "\n").Split('\n');//看单词  
					foreach(var line in lines) {
						if(txtPtr < line.Length) AddNormalText(line.Substring(txtPtr));
						txtPtr = 0;
						Ranges = null;
						yBegin = Height + 2;
					}
				}
				/// <summary>
				/// Splits each line into plain text and links at "{...}" pairs, e.g. "Retry {again}
				/// now" gives "Retry ", the link "again" and " now"; a '{' with no later '}' leaves
				/// the rest plain. Every link in the sentence gets the same callback.
				/// </summary>
				public static void MakeLinkContent(Action callback) {
					var lines = Current.Text.Replace("\r\n", "\n").Split('\n');//看单词  
					foreach(var line in lines) {
						while(txtPtr < line.Length) {
							int beginTag = line.IndexOf('{', txtPtr);
							int endTag;
							if(beginTag < 0 || (endTag = line.IndexOf('}', beginTag)) < 0) {
								AddNormalText(line.Substring(txtPtr));
								break;
							}
							if(beginTag > txtPtr) {
								AddNormalText(line.Substring(txtPtr, beginTag - txtPtr));
								txtPtr = beginTag;
							}
							AddLinkText(line.Substring(txtPtr + 1, endTag - beginTag - 1), callback);
							txtPtr = endTag + 1;
						}
						txtPtr = 0;
						Ranges = null;
						yBegin = Height + 2;
					}
				}
			}
		}

		private int oldWidth;

		public SpeakBox() {
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor = Color.AliceBlue;
			oldWidth = Width;
			MouseDown += (s, e) => MouseUpDown(s, e);
			MouseUp += (s, e) => MouseUpDown(s, e);
		}
		/// <summary>
		/// Only a width change matters: clearing every sentence's blocks makes Draw lay them out
		/// again at the new width.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);
			if(oldWidth == Width) return;
			oldWidth = Width;
			foreach(var s in Sentences) {
				s.Clear();
			}
			Invalidate();
		}

		protected List<Sentence> Sentences = new List<Sentence>();


		public Color ErrorTextColor = Color.Red;
		public Color PrefixColor = Color.Brown;
		public Color PrefixColor_系统 = Color.White;
		public Color PrefixColor_信息 = Color.LightGray;
		public Color LinkColor = Color.Blue;
		public Color LinkColor_Disabled = Color.Gray;
		public bool 文字靠顶显示 = true;
		private object syncRoot = new object();

		public Color TextColor {
			get { return ForeColor; }
			set { ForeColor = value; }
		}

		/// <summary>
		/// Any assignment turns scrolling on, so the trimming branch in 根据高度调整内容 applies only until
		/// AutoScroll is first set.
		/// </summary>
		public override bool AutoScroll {
			get { return base.AutoScroll; }
			set { base.AutoScroll = true; }
		}

		/// <summary>
		/// Walks the sentences in top-aligned order, Padding then Height, converting the mouse Y
		/// into each sentence's own coordinates and repainting only the strip whose hover changed.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			var beginLocation = BeginLocation;
			foreach(var s in Sentences) {
				beginLocation.Y += s.Padding;
				if(s.CheckMouseIntersect(e.X, e.Y - beginLocation.Y))
					Invalidate(new Rectangle(beginLocation.X, beginLocation.Y, ClientSize.Width, s.Height));
				beginLocation.Y += s.Height;
			}
		}
		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);
			var beginLocation = BeginLocation;
			foreach(var s in Sentences) {
				beginLocation.Y += s.Padding;
				if(s.CheckMouseIntersect(-1, -1))
					Invalidate(new Rectangle(beginLocation.X, beginLocation.Y, ClientSize.Width, s.Height));
				beginLocation.Y += s.Height;
			}
		}

		/// <summary>
		/// Clicked link is disabled and greyed before its callback runs, so each link fires only
		/// once.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e) {
			base.OnMouseClick(e);
			var s = Sentences.SingleOrDefault(cc => cc.CurrentCursorBlock != null);
			if(s == null) return;
			s.CurrentCursorBlock.Is禁用 = true;
			s.CurrentCursorBlock.Color = LinkColor_Disabled;
			s.CurrentCursorBlock.OnClick();
		}

		void MouseUpDown(object sender, MouseEventArgs e) {
			var beginLocation = BeginLocation;
			foreach(var s in Sentences) {
				beginLocation.Y += s.Padding;
				if(s.CurrentCursorBlock != null)
					Invalidate(new Rectangle(beginLocation.X, beginLocation.Y, ClientSize.Width, s.Height));
				beginLocation.Y += s.Height;
			}
		}

		private int 每段文字间距 {
			get { return (int)(Font.Size * 0.85f); }
		}
		private Point BeginLocation { get { return Point.Empty; } }

		protected override void OnPaint(PaintEventArgs e) {
			if(Sentences.Count == 0) return;
			var beginLocation = BeginLocation;
			if(VerticalScroll.Visible) beginLocation.Y -= VerticalScroll.Value;
			if(this.文字靠顶显示) {
				foreach(var s in Sentences) {
					beginLocation.Y += s.Padding;
					s.Draw(e.Graphics, Font, beginLocation);
					beginLocation.Y += s.Height;
				}
			} else {
				// Bottom-aligned: the first sentence sits on the bottom edge, and each later one
				// is drawn above the previous one with 每段文字间距 between them.
				for(int i = 0; i < Sentences.Count; i++) {
					var s = Sentences[i];
					if(i == 0) {
						beginLocation.Y = Math.Max(0, Height - Sentences[0].Height);
					} else {
						beginLocation.Y -= s.Height + 每段文字间距;
					}
					s.Draw(e.Graphics, Font, beginLocation);
				}
			}
		}

		private Control BottomControl;
		private void 根据高度调整内容() {
			var tot = GetTotalHeight();
			// With scrolling on, a 1-pixel child is placed at the content's end so the scroll
			// range reaches it, shown only when content overflows.
			if(AutoScroll) {
				if(BottomControl == null) BottomControl = new Control { Parent = this, Left = 5, Size = new Size(100, 1), BackColor = Color.Red };
				BottomControl.Top = tot;
				BottomControl.Visible = tot > Height;
			} else {
				// Without scrolling, whole oldest sentences are dropped while the rest would still
				// overflow; otherwise blocks are cut from the oldest. E.g. with Height 100 and
				// sentences taking 60 and 50, 110 - 60 is not over 100, so one block of the first
				// goes.
				while(tot > Height && Sentences.Count > 1) { //先删整行
					if(tot - Sentences[0].Height > Height) {
						Sentences.RemoveAt(0);
						tot = GetTotalHeight();
					} else {
						Sentences[0].移除元素并调整高度();
						tot = GetTotalHeight();
					}
				}
				while(tot > Height) { //剩下一行，再删除一行中的单词。
					Sentences[0].移除元素并调整高度();
					tot = GetTotalHeight();
				}
			}
			Invalidate();
		}

		public int GetTotalHeight() {
			return Sentences.Sum(s => s.Height + s.Padding);
		}



		/// <summary>
		/// Reading gives the newest sentence's text, or null when there is none. Setting null
		/// clears all, an empty string is ignored, and any other value adds a sentence and trims to
		/// fit.
		/// </summary>
		public override string Text {
			get {
				return Sentences.Count == 0 ? null : Sentences[Sentences.Count - 1].Text;
			}
			set {
				if(value == null) {
					Sentences.Clear();
					Invalidate();
				} else {
					if(value == "") return;
					Sentences.Add(new Sentence(this, value));
					根据高度调整内容();
				}
			}
		}
		private Color GetPrefixColor(string text) {
			if(text == DzData.Prefix系统) return PrefixColor_系统;
			if(text == DzData.Prefix信息) return PrefixColor_信息;
			return PrefixColor;
		}

		public void Debug(string msg) {
			return;
		}

		/// <summary>
		/// "[OK]" plus text marks that text done: the newest sentence whose last block equals it
		/// gets "OK" appended; otherwise a new line "text=&gt;OK" is added, or "text.OK" when the
		/// text ends in a period.
		/// </summary>
		public void Prompt(string msg) {
			if(msg.StartsWith("[OK]")) DisplayOK(msg.Substring(4));
			else Text = msg;
		}

		private void DisplayOK(string lastText) {
			var lastSentence = Sentences.LastOrDefault(s => s.Count != 0 && s.Last().Text == lastText);
			if(lastSentence == null) {
				Prompt(lastText + (lastText.EndsWith(".") ? "OK" : "=>OK"));
			} else {
				lastSentence.AddText(this, "OK", ClientSize.Width);
			}
		}

		public event Action<string> ErrorOccured;
		public void Error(string errorMsg) {
			var s = new Sentence(this, errorMsg);
			foreach(var b in s) b.Color = ErrorTextColor;
			Sentences.Add(s);
			根据高度调整内容();
			if(ErrorOccured != null) ErrorOccured(errorMsg);
		}

		/// <summary>
		/// Adds a sentence whose "{...}" parts are links to callback, then drops oldest sentences,
		/// keeping at least one, until the rest fit.
		/// </summary>
		public void DisplayErrorWithAction(string errorMsg, Action callback) {
			Sentences.Add(new Sentence(this, errorMsg, callback));
			while(GetTotalHeight() > Height && Sentences.Count > 1) Sentences.RemoveAt(0);//这个必须先删除top的，否则字符会调整
		}
	}
}
