/*
 * Builds a form's caption from its base title plus keyed suffixes, rebuilding the whole caption on
 * each Add.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace BelsaVo.Wf
{
	/// <summary>
	/// ("*"表示已经修改了,未保存)
	/// </summary>
	public class ExtraTitleManager
	{
		Form Form;
		string Title;
		NameCollection<string> Texts = new NameCollection<string>();

		public ExtraTitleManager(Form form)
		{
			this.Form = form;
			// An empty title is taken from the first later text change instead, after which the
			// handler unsubscribes itself.
			Title = Form.Text;

			if (string.IsNullOrEmpty(Title))
				Form.TextChanged += new System.EventHandler(form_TextChanged);
		}

		void form_TextChanged(object sender, System.EventArgs e)
		{
			Title = Form.Text;
			Form.TextChanged -= new System.EventHandler(form_TextChanged);
		}

		[Conditional("DEBUG")]
		public void DebugAdd(string key, string text)
		{
			Add(key, text);
		}

		public void Add(string key, string text)
		{
			if (key != null)
			{
				if (text == null)
					Texts.Remove(key);
				else
					Texts[key] = text;
			}
			// A title "Doc" with entries "*" and "v2" gives "Doc*(v2)"; a null key changes no
			// entry and just rebuilds the caption.
			string t = Title;

			foreach (string k in Texts.AllKeys)
			{
				string s = Texts[k];

				if (s != null)
					t += (s == "*") ? s : ("(" + s + ")");
			}

			Form.Text = t;
		}
	}
}
