/*
 * Turns a script item made of an XML root and C# source into a compiled in-memory assembly, then
 * creates instances from it. Parse splits stored text into the root element and the code.
 * ConvertCode rewrites that source and wraps it between PrefixLines (usings, the namespace and
 * members generated from the root) and SuffixLines (closing braces). Compile passes the result to
 * the CodeDom C# compiler, with references chosen by Ns, Type and Namespace, and keeps the
 * assembly in Ass, which Create<T> needs. The nested ConvertNullableCall and ConvertCore turn ?.
 * calls and $"..." templates into plain method calls first.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.CSharp;

using BelsaVo;

namespace BelsaVo.Rpt
{
	public class CsxItem
	{
		public DynFile File;
		public CsxElm Root;
		public string Code;
		/// <summary>
		/// Assembly here resolves to the nested class below, not System.Reflection.Assembly. It
		/// stays null until Compile succeeds or DebugSetBreaks runs.
		/// </summary>
		protected Assembly Ass;

		// 调试更新前的中断断点行
		private List<int> DebugBreaks;

		/// <summary>Parse [CsRoot] + [CsCode]</summary>
		public static CsxItem Parse(DynFile file, string csRoot, string csCode)
		{
			// No item is returned only when both parts are empty or null; a single empty part just
			// leaves Root or Code unset.
			if (string.IsNullOrEmpty(csRoot)
				&& string.IsNullOrEmpty(csCode))
				return null;

			var t = new CsxItem(file);
			if (csRoot != "")
				t.Root = RootElm<CsxElm>.LoadXml(csRoot);
			if (csCode != "")
				t.Code = csCode;

			return t;
		}

		/// <summary>[CsRoot]\r\n...[CsCode]\r\n...[Data]...</summary>
		public static CsxItem Parse(DynFile file, ref string text)
		{
			// The headers "[CsRoot]\r\n" and "[CsCode]\r\n" are each ten characters, hence
			// Substring(10). For "[CsRoot]\r\n<r/>[CsCode]\r\nclass A : B {\r\n[Data]\r\nx" the
			// root is "<r/>", the code is "class A : B {" after TrimEnd, and text is left starting
			// at "[Data]". Whatever is consumed here is cut from text.
			if (!text.StartsWith("[CsRoot]\r\n"))
				return null;

			var p = text.IndexOf("[CsCode]\r\n");
			if (p < 0)
				p = text.IndexOf("[Data]\r\n");

			// With no later section, everything after the header is the root and text is emptied.
			if (p < 0)
			{
				var t = text.Substring(10);
				text = "";
				return Parse(file, t, "");
			}

			else
			{
				var t = text.Substring(10, p - 10);
				text = text.Substring(p);

				if (text.StartsWith("[CsCode]\r\n"))
				{
					p = text.IndexOf("[Data]\r\n");
					if (p < 0)
					{
						var u = text.Substring(10).TrimEnd();
						text = "";
						return Parse(file, t, u);
					}

					else
					{
						var u = text.Substring(10, p - 10).TrimEnd();
						text = text.Substring(p);
						return Parse(file, t, u);
					}
				}

				else
				{
					// The section found was [Data], so there is no code part.
					return Parse(file, t, "");
				}
			}
		}

		// region Properties

		public string Ns { get { return File.Ns; } }
		public string Jk { get { return File.Jk; } }
		public string Type { get { return File.Type; } }
		public string Name { get { return File.Name; } }

		/// <summary>
		/// Falls back to the default namespace when the root has no Namespace value.
		/// </summary>
		public string Namespace { get { return Root.Attr("Namespace:Val") ?? "BelsaVo.Rpt"; } }
		public bool IsPrintDoc { get { return Root["Print"] != null; } }

		/// <summary>
		/// Splits the first line of Code on single spaces and takes the word before a standalone
		/// ":" token, so "public partial class Rpt1 : DynForm {" gives Namespace + ".Rpt1". A colon
		/// glued to a word, or one with no word before it, throws. The Assembly constructor reads
		/// this eagerly, so the exception appears as soon as an Assembly is created.
		/// </summary>
		public string ClassName
		{
			get {
				var class1 = StrEx.LeftIndex(Code, '\n').Split(' ');
				var p = class1.IndexOf(":");
				if (p <= 0)
					throw Gbl.Exception("未能识别ClassName！");
				return Namespace + "." + class1[p-1];
			}
		}
		/// <summary>
		/// Uses the same split as ClassName but takes the word after ":" with commas removed, so "A
		/// : B, IFoo" gives "B".
		/// </summary>
		public string BaseClassName
		{
			get {
				var class1 = StrEx.LeftIndex(Code, '\n').Split(' ');
				var p = class1.IndexOf(":");
				if (p <= 0)
					throw Gbl.Exception("未能识别ClassName！");
				return class1[p+1].Replace(",", "");
			}
		}

		private CsxItem(DynFile file)
		{
			File = file;
		}

		/// <summary>
		/// Builds the generated header: fixed usings, Drawing usings for print documents, one using
		/// per Using element, then the namespace opening brace. Ns "Ve" adds a project using, and
		/// so does "Vd" outside the 服务 and 推送 types. SuffixLines closes the braces these lines
		/// leave open, so every brace added here must stay countable.
		/// </summary>
		public IEnumerable<string> PrefixLines
		{
			get
			{
				yield return $"using System;";
				yield return $"using System.Linq;";
				yield return $"using System.Linq.Expressions;";
				yield return $"using System.Dynamic;";
				if (IsPrintDoc) yield return $"using System.Drawing;";
				if (IsPrintDoc) yield return $"using System.Drawing.Printing;";

				foreach (var e in Root.OfPath("Using")) yield return "using "+ e.Val + ";";

				if (Namespace == null) yield return "namespace BelsaVo.Rpt {";
				else
				{
					yield return "using BelsaVo.Rpt;";

					switch (Ns)
					{
						case "Ve":
							yield return "using BelsaVo.Rpt.Ve;";
							break;

						case "Vd":
							if (Type.NotIn("服务", "推送"))
								yield return "using BelsaVo.Rpt.Vd;";
							break;

						default:
							break;
					}

					yield return $"namespace {Namespace} {{";
				}

				foreach (var s in PrefixLines_Partial())
					yield return s;
			}
		}

		/// <summary>
		/// Emits a second declaration of the class, with members from Arg, Var, On, Sb, Layout and
		/// Menu elements. Menu and Sb elements with a Case attribute are skipped. If there is
		/// nothing to generate, no lines are emitted at all.
		/// </summary>
		IEnumerable<string> PrefixLines_Partial()
		{
			#region Arg 和 Var

			var args = Root.OfPath("Arg");
			var vars = Root.OfPath("Var");
			var ons = Root.OfPath("On");
			var menus = Root.OfPath("Menu").Where(e => !e.HasAttr("Case"));
			var subs = Root.OfPath("Sb").Where(e => !e.HasAttr("Case"));

			var layout = Root.Layout;
			if (layout == null && !args.Any() && !vars.Any() && !ons.Any() && !menus.Any() && !subs.Any())
				yield break;

			// Repeats the declaration line of Code, cut at the first '\r', so the members below
			// join the same class; the final "}" closes it.
			string s1 = Code.LeftIndex('\r') + " //自动生成的代码";
			yield return s1;

			foreach (var arg in args)
			{
				// A missing Type becomes bool when IsBool accepts the name and string otherwise.
				// Modifiers default to public.
				var type = arg.Type ?? (arg.Name.IsBool() ? "bool" : "string");
				var modi = arg.Attr("Modifiers");
				var modifiers = modi != null ? "\t" + modi + " " : "\tpublic ";

				// For the 服务 type each Arg becomes a read-only property that reads its value from
				// Pack; otherwise it is a plain field.
				if (Type == "服务")
				{
					var pack = "return Pack." + (arg.Name.IsBool() ? "Bool" : "Attr") + "(\"" + arg.Name + "\");";
					yield return $"{modifiers}{type} {arg.Name} {{ get {{ {pack} }} }}";
				}

				else
				{
					yield return $"{modifiers}{type} {arg.Name};";
				}
			}

			foreach (var var in vars)
			{
				// Unlike Arg, bool is chosen here only by an "Is" name prefix. A Get attribute
				// turns the field into a read-only property: Var "Total" with Get "a+b" gives
				// "string Total { get { return a+b; } }" after the modifiers.
				var type = var.Type ?? (var.Name.StartsWith("Is") ? "bool" : "string");
				var modifiers = "\t" + Str.Format("{0} ", var.Attr("Modifiers"));
				var get = !var.HasAttr("Get") ? ";" : " { get { return " + var.Attr("Get") + "; } }";
				yield return modifiers + type + " " + var.Name + get;
			}

			if (ons.Any())
				foreach (var s in PrefixLines_On(ons))
					yield return s;

			foreach (var sb in subs)
			{
				var modifiers = "\t" + Str.Format("{0} ", sb.Attr("Modifiers"));
				// The name comes from the element or, failing that, from what RightIndex('.')
				// returns for Link. With neither, the argument is dropped and the line reads
				// Redi.Sql().
				var name = sb.Name ?? sb.Attr("Link")?.RightIndex('.');
				var s = name != null ? ("\"" + name + "\"") : null;
				yield return modifiers + "SqlSelecter Sb" + name + " { get { return Redi.Sql(" + s + "); } }";
			}

			if (layout != null)
				foreach (var s in layout.PrefixLines())
					yield return s;

			if (menus.Any())
				foreach (var s in PrefixLines_Menu(menus))
					yield return s;

			yield return "}";

			#endregion
		}

		/// <summary>
		/// Registers every On element in an InitEvent override. Name "Refresh" with Type "int"
		/// gives Hub.AsyncOn&lt;int&gt;("Refresh", OnRefresh); with no Type the generic part is
		/// left out.
		/// </summary>
		IEnumerable<string> PrefixLines_On(IEnumerable<PkElm> ons)
		{
			yield return "\tprotected override void InitEvent() {";
			foreach (var on in ons)
			{
				var f = on.Type == null ? null : "<" + on.Type + ">";
				yield return "\t\tHub.AsyncOn" + f + "(\"" + on.Name + "\", On" + on.Name + ");";
			}
			yield return "\t}";
		}

				// <Btn Btn1 x=10 y=20>主计划单 =< =< OnBtn1</Btn>
		string BtnClick(PkElm pk) => "(s, e) => " + (pk.Attr("Click") ?? ("On" + pk.Name)) + "();";

		/// <summary>
		/// Builds the OnMenu override. A menu with Menu children becomes a ToolStripMenuItem, and
		/// its direct children become drop-down items; deeper levels are not walked. Text "-" adds
		/// a separator, and any other menu calls its Click attribute or "On" plus its name.
		/// </summary>
		IEnumerable<string> PrefixLines_Menu(IEnumerable<PkElm> menus)
		{
			yield return "\tprotected override void OnMenu(System.Windows.Forms.ContextMenuStrip cms) {";
			foreach (var menu1 in menus)
			{
				if (menu1.Children.Any(e => e.NodeName == "Menu"))
				{
					string name = "menu" + menu1.Name;
					yield return "\t\tToolStripMenuItem menu" + menu1.Name + " = (ToolStripMenuItem)cms.Items.Add(\"" + menu1.Text + "\");";
					foreach (var menu2 in menu1.OfPath("Menu"))
					{
						yield return "\t\t" + name + ".DropDownItems.Add(\"" + menu2.Text + "\").Click += " + BtnClick(menu2);
					}
					continue;
				}

				if (menu1.Text == "-")
				{
					yield return "\t\tcms.AddSeperator();";
					continue;
				}

				yield return "\t\tcms.AddClick(\"" + menu1.Text + "\", " + (menu1.Attr("Click") ?? ("On" + menu1.Name)) + ");";
			}
			yield return "\t}";
		}

		/// <summary>
		/// Closes whatever PrefixLines leaves open by counting '{' minus '}' across all its
		/// characters, enumerating it twice. Braces inside generated text, such as a Get
		/// expression, are counted too. When only the namespace is left open, n is 1 and one "}" is
		/// yielded.
		/// </summary>
		public IEnumerable<string> SuffixLines
		{
			get
			{
				var n = PrefixLines.SelectMany(s => s).Count(c => c == '{');
				n -= PrefixLines.SelectMany(s => s).Count(c => c == '}');
				return Gbl.Range(1, n).Select(n1 => "}");
			}
		}

		#region Compile

		public string ConvertCode()
		{
			return Assembly.ConvertCode(this);
		}

		// 返回错误信息
		public string Compile()
		{
			// Errors come back as a message, not an exception. On failure Ass keeps its previous
			// value.
			try
			{
				Ass = Assembly.Compile(this);
				return null;
			}
			catch (Exception ex)
			{
				return Gbl.GetExceptionMsg(ex);
			}
		}

		/// <summary>
		/// Needs a successful Compile first; while Ass is null this call throws
		/// NullReferenceException.
		/// </summary>
		public T Create<T>() where T : class
		{
			return Ass.Create<T>();
		}

		#endregion

		#region Debug

		/// <summary>
		/// Because of Conditional("DEBUG"), calls are dropped from callers compiled without DEBUG.
		/// Unlike Compile, this lets compiler errors propagate as exceptions.
		/// </summary>
		[Conditional("DEBUG")]
		public static void DebugSetBreaks(string name, string type, List<int> breaks)
		{
			var dyn = DynFile.GetOrLoad(name, type);
			var csx = dyn.Csx;
			csx.DebugBreaks = breaks;
			csx.Ass = Assembly.Compile(csx);
		}

		[Conditional("DEBUG")]
		public void DebugAddBreaks(ref string code)
		{
			// Each break is a zero-based index into code split on '\n'; an index past the last
			// line throws.
			if (DebugBreaks == null) return;
			var lines = code.Split('\n');

			DebugBreaks.ForEach(i => {
				lines[i] = "Gbl.Break(\"调试位置！\");" + lines[i];
			});

			code = lines.Join(null, "\n");
		}

		#endregion

		/// <summary>
		/// Wraps one compilation: ConvertCode builds the full source, Compile runs the compiler,
		/// and Create instantiates the class by its full name.
		/// </summary>
		protected class Assembly
		{
			// Compile
			System.Reflection.Assembly Ass;
			CsxItem Csx;
			string ClassName;

			#region Create

			public static string ConvertCode(CsxItem csx)
			{
				return new Assembly(csx).ConvertCode();
			}

			public static Assembly Compile(CsxItem dyn)
			{
				var t = new Assembly(dyn);
				t.Compile();
				return t;
			}

			public T Create<T>()
			{
				// CreateInstance returns null when the assembly has no type with that full name.
				return (T)Ass.CreateInstance(ClassName);
			}

			#endregion

			#region Function

			// 构造函数不要加其它操作
			private Assembly(CsxItem item)
			{
				Csx = item;
				ClassName = Csx.ClassName;
			}

			private void Compile()
			{
				// The order is fixed: convert the source, gather references, compile. Any compiler
				// error is thrown with the collected messages.
				var code = ConvertCode();

				var pars = GetPars();
				var cp = new CSharpCodeProvider();
				var cr = cp.CompileAssemblyFromSource(pars, new string[] { code });
				if (cr.Errors.HasErrors)
					throw Gbl.Exception(GetErrMsg(cr));

				Ass = cr.CompiledAssembly;
			}

			/// <summary>
			/// Rewrites ?. calls first, then $"..." templates, then {Name} placeholders from root
			/// children that pass Gbl.Is中文节点. A Val v becomes "v" in quotes, or v itself when the
			/// child's Type is Copy; children with no Val are skipped.
			/// </summary>
			string ConvertCode()
			{
				string code = Csx.Code;

				ConvertNullableCall.Run(ref code);

				// 先替换字符串模板
				code = ConvertCore(code, @"(?<Val>\$""((.*\\"".*|[^""]*?)\{.*?\}(.*\\"".*|[^""]*?))+?"")");

				// 再替换Csv属性
				foreach (var e in Csx.Root.Children.Where(Gbl.Is中文节点))
				{
					string val = e.Val;
					if (val == null) continue;
					if (e.Type != "Copy")
						val = "\"" + val + "\"";

					string k = "{" + e.NodeName + "}";
					code = code.Replace(k, val);
				}

				// The compiler sees prefix, code and suffix joined, so its line numbers include
				// the prefix lines.
				return Csx.PrefixLines.JoinCR(null) + "\r\n" + code + "\r\n" + Csx.SuffixLines.JoinCR(null);
			}

			/// <summary>
			/// Each matched $"..." template without a ';' becomes a string.Format call. For
			/// $"a{x}b{y}" with brace contents x and y, s2 becomes $"a{0}b{1}", x, y, and
			/// Substring(1) drops the '$', giving string.Format("a{0}b{1}", x, y). Distinct gives
			/// repeated contents one shared index, and every identical template in code is replaced
			/// at once.
			/// </summary>
			static string ConvertCore(string code, string exp)
			{
				foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(code, exp))
				{
					var s1 = match.Groups["Val"].Value;
					if (s1.Contains(';'))
					{
						continue;
					}
					var n = 0;
					var s2 = s1;
					Regex.Match大括号参数(s1).Distinct().ForEach(s => {

						s2 = s2.Replace("{" + s + "}", "{" + n++ + "}") + ", " + s;
					});

					if (s2 != s1) code = code.Replace(s1, "string.Format(" + s2.Substring(1) + ")");
				}

				return code;
			}

			/// <summary>
			/// Each instance rewrites the first "?." in code into
			/// Gbl.NullableCall(receiver,o=&gt;o.member), and Run repeats until IndexOf finds none.
			/// A chain a?.b?.c first becomes Gbl.NullableCall(a,o=&gt;o.b)?.c; the next pass takes
			/// that whole call as its receiver, nesting the two.
			/// </summary>
			class ConvertNullableCall
			{
				string code;

				string prefix;
				string suffix;
				int ptr;
				int prefixPtr;
				int suffixPtr;

				public static void Run(ref string code)
				{
					while (new ConvertNullableCall(ref code).ptr > 0);
				}
				private ConvertNullableCall(ref string code)
				{
					// With no "?." the other fields stay unset, and a ptr of -1 stops Run.
					ptr = code.IndexOf("?.");
					if (ptr < 0) return;

					this.code = code;

					InitPrefix();
					InitSuffix();

					string s = "Gbl.NullableCall(" + prefix + ",o=>o." + suffix + ")";
					code = code.Left(prefixPtr) + s + code.Substring(suffixPtr);

				}
				/// <summary>
				/// Walks left from the character before "?." over letters, digits and dots. At the
				/// start, and right after a dot, it also skips a balanced parenthesis group or a
				/// bracketed, generic or quoted span. For "= a.b(c)?.D" the receiver is "a.b(c)".
				/// </summary>
				void InitPrefix()
				{
					prefixPtr = ptr - 1;
					var c = '.';
					while (true)
					{
						if (c == '.')
							while (Prefix匹配()) ;

						c = code[prefixPtr];
						if (char.IsLetterOrDigit(c) || c == '.')
						{
							prefixPtr--;
							continue;
						}

						prefixPtr++;
						prefix = code.Substring(prefixPtr, ptr - prefixPtr);
						return;
					}
				}
				/// <summary>
				/// Moves prefixPtr back over one group that ends at the current character, stopping
				/// on the character before its opener. Parentheses track depth, while ], &gt; and "
				/// stop at the first earlier [, &lt; or ".
				/// </summary>
				bool Prefix匹配()
				{
					switch (code[prefixPtr])
					{
						case ')':
							for (var depth = 1; depth > 0; ) { var d = code[--prefixPtr]; if (d == ')') depth++; else if (d == '(') depth--; }
							prefixPtr--;
							return true;
						case ']':
							while (code[--prefixPtr] != '[') ;
							prefixPtr--;
							return true;
						case '>':
							while (code[--prefixPtr] != '<') ;
							prefixPtr--;
							return true;
						case '"':
							while (code[--prefixPtr] != '"') ;
							prefixPtr--;
							return true;

						default: // 不匹配
							return false;
					}
				}
				/// <summary>
				/// Starts at the first character after "?." and skips it without testing. It then
				/// takes identifiers, dots and balanced calls, indexers, generic arguments and
				/// strings until any other character. For "D.E(1);" the member part is "D.E(1)".
				/// </summary>
				void InitSuffix()
				{
					var a = ptr + 2;
					suffixPtr = a;
					while (true)
					{
						var c = code[++suffixPtr];
						if (char.IsLetterOrDigit(c)) // 标识符
							continue;

						switch (c)
						{
							case '.':
								break;

							case '(': // 函数调用
								for (var depth = 1; depth > 0; ) { var d = code[++suffixPtr]; if (d == '(') depth++; else if (d == ')') depth--; }
								break;

							case '[': // 数组调用
								while (code[++suffixPtr] != ']') ;
								break;

							case '<': // 泛型参数
								while (code[++suffixPtr] != '>') ;
								break;

							case '"': // 字符串内
								while (code[++suffixPtr] != '"') ;
								break;

							default:
								suffix = code.Substring(a, suffixPtr - a);
								return;
						}
					}
				}
			}
			#endregion
			#region private

			/// <summary>
			/// Every build references the core framework assemblies and compiles in memory. Further
			/// references depend on Ns, Type, BaseClassName, Namespace and the product key.
			/// </summary>
			CompilerParameters GetPars()
			{
				var pars = new CompilerParameters();

				pars.ReferencedAssemblies.Add("System.dll");
				pars.ReferencedAssemblies.Add("System.Xml.dll");
				pars.ReferencedAssemblies.Add("System.Core.dll");
				pars.ReferencedAssemblies.Add("System.Drawing.dll");
				pars.ReferencedAssemblies.Add("System.Windows.Forms.dll");
				pars.ReferencedAssemblies.Add("Microsoft.CSharp.dll");

				if (Csx.Ns == "Vd")
				{
					// 导入的SignalR支持
					if (Csx.Type == "服务") // Hub服务器
					{
						pars.ReferencedAssemblies.Add("D:\\P15\\packages\\Microsoft.AspNet.SignalR.Core.2.4.1\\lib\\net45\\Microsoft.AspNet.SignalR.Core.dll");
						pars.ReferencedAssemblies.Add("D:\\P15\\BelsaVo\\bin\\DebugHub\\BelsaVoHub.dll");
						pars.ReferencedAssemblies.Add("D:\\P15\\Vd\\bin\\Vd.dll");
					}
					else if (Csx.Type == "推送" && Csx.BaseClassName == "DynPushHub") // 服务器推送
					{
						pars.ReferencedAssemblies.Add("D:\\P15\\packages\\Microsoft.AspNet.SignalR.Core.2.4.1\\lib\\net45\\Microsoft.AspNet.SignalR.Core.dll");
						pars.ReferencedAssemblies.Add("D:\\P15\\BelsaVo\\bin\\DebugHub\\BelsaVoHub.dll");
						pars.ReferencedAssemblies.Add("D:\\P15\\Vd\\bin\\Vd.dll");
					}
					else if (Csx.Namespace.Contains(".Mq"))
					{
						pars.ReferencedAssemblies.Add("D:\\P15\\Mq\\Bin\\BelsaVoMei.dll");
						pars.ReferencedAssemblies.Add("D:\\P15\\Mq\\Bin\\Mq.dll");
					}
					else
					{
						pars.ReferencedAssemblies.Add("BelsaVo.dll");
						pars.ReferencedAssemblies.Add("Dt.exe");
					}
				}

				else
				{
					// 导入的SignalR支持
					if (Csx.PrefixLines.Contains("using Microsoft.AspNet.SignalR.Client;")) // Hub客户端组件
					{
						// These checks match exact generated using lines, so a Using element with
						// Val Microsoft.AspNet.SignalR.Client is what adds this reference.
						var path = GblRes2.GetPath("Global.Microsoft.AspNet.SignalR.Client");
						pars.ReferencedAssemblies.Add(path);
					}

					if (Csx.PrefixLines.Contains("using System.Drawing;"))
					pars.ReferencedAssemblies.Add("System.Drawing.dll");

					// Namespace checks are substring tests. The Mq and Gl2 branches do not
					// reference the BelsaVo assembly.
					if (Csx.Namespace.Contains(".Mq"))
					{
						pars.ReferencedAssemblies.Add("D:\\P15\\Mq\\Bin\\BelsaVoMei.dll");
						pars.ReferencedAssemblies.Add("D:\\P15\\Mq\\Bin\\Mq.dll");
					}
					else if (Def.ProductKey == "Gl2")
					{
						pars.ReferencedAssemblies.Add("Gl2.exe");
					}
					else
					{
						pars.ReferencedAssemblies.Add(System.IO.File.Exists("BelsaVo.dll") ? "BelsaVo.dll" : @"bin\BelsaVo.dll");

						if (Csx.Namespace.Contains(".Dt"))
						{
							pars.ReferencedAssemblies.Add("Dt.exe");
						}
						else if (Csx.Namespace.Contains(".Cy"))
						{
							pars.ReferencedAssemblies.Add("Cy.exe");
						}
					}
				}

				pars.GenerateInMemory = true; //是否在内存中生成输出

				return pars;
			}

			/// <summary>
			/// Lists the class name, the error count and one "Line: n - text" entry per compiler
			/// error.
			/// </summary>
			string GetErrMsg(CompilerResults cr)
			{
				Str s = ClassName + " 中发生 " + cr.Errors.Count + " Errors：";
				foreach (CompilerError ce in cr.Errors)
					s.JoinCR(string.Format("Line: {0} - {1}", ce.Line, ce.ErrorText));
				return s;
			}

			#endregion
		}
	}
}
