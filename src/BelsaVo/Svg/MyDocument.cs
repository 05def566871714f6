/*
 * Holds an SVG-like element tree as an XML document, builds elements from registered per-type
 * constructors, and routes frame updates, painting and mouse events to those elements. Loading
 * text from a resource or through LoadXml2 is followed by JvgElm.Creator.NewRoot(this). OnUpdate
 * advances Root and raises NeedRedraw when its XML changed. OnPaint sets the static JvgElm.Gr
 * before drawing. Mouse handlers move IButton state unless it is Disabled or Checked, then forward
 * the event to the element.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using BelsaVo;
using BelsaVo.Wf;

namespace BelsaVo.Svg
{
  public class JvgDoc : XmlDocument, IUpdate
  {
    NameCollection<Func<JvgElm>> TypeFactory;

    public void RegTypeFactory<ELM>(string id, Func<ELM> factory) where ELM : JvgElm
    {
      if (TypeFactory == null) TypeFactory = new NameCollection<Func<JvgElm>>();
      // The wrapping lambda adapts the typed Func<ELM> to the stored Func<JvgElm> signature.
      TypeFactory[id] = () => factory();
    }

    public void RegTypeFactory<ELM>(string id) where ELM : JvgElm, new()
    {
      RegTypeFactory<ELM>(id, () => new ELM());
    }

    public JvgElm BuildByType(string type)
    {
      // Yields null when no factory has ever been registered or when the lookup for this type
      // gives null.
      return TypeFactory?[type]?.Invoke();
    }

    public RootElm Root { get; protected internal set; }

    public PageMng Page { get; set; }

    public Control BindingControl { get; set; }

    public bool InternalInvalidate = false;

    public bool NeedRedraw { get; set; } = true;

    void IUpdate.OnUpdate(float elapse)
    {
      if (Root == null) return;
      Root.Update(elapse);
      // The non-short-circuit | makes ContentChanged run on every update, so its snapshot stays
      // current even when InternalInvalidate is already true.
      if (InternalInvalidate | ContentChanged) { InternalInvalidate = false; NeedRedraw = true; }
    }

    public void OnPaint(System.Drawing.Graphics g)
    {
      if (Root == null) return;
      // Gr is static and shared by all elements, so it must be set before Draw walks the tree.
      JvgElm.Gr = g;
      Root.Draw();
    }

    public bool ContentChanged
    {
      get
      {
        // The getter has a side effect. It compares Root's inner XML with the last snapshot and
        // stores the new text when they differ. After an attribute edit it returns true once, and
        // the next read returns false.
        var newc = Root.InnerXml;
        if (orgContent == newc) return false;
        orgContent = Root.InnerXml;
        return true;
      }
    }

    public Dictionary<JvgElm, Action<JvgElm>> ClickedHandler = new Dictionary<JvgElm, Action<JvgElm>>();

    public JvgDoc(PageMng page)
    {
      Page = page;
    }

    public JvgDoc(PageMng page, ResKey rk)
    {
      Page = page;
      LoadXml(GblRes2.ReadText(rk));
      JvgElm.Creator.NewRoot(this);
    }
    string orgContent = null;

    public override void LoadXml(string xml)
    {
      base.LoadXml(xml);
    }
    public void LoadXml2(string xml)
    {
      // Backticks stand in for double quotes, so <rect x=`1`/> is parsed as <rect x="1"/>.
      LoadXml(xml.Replace('`', '"'));
      JvgElm.Creator.NewRoot(this);
    }

    public XmlElement CreateBuilder(ElmBuilder eb)
    {
      var r = CreateElement(eb.Name);
      foreach (string att in eb.Keys)
        r.SetAttribute(att, eb[att]);
      return r;
    }

    public override XmlNode ImportNode(XmlNode node, bool deep)
    {
      // Imported svg elements are turned into g elements. Every other node uses the default
      // import.
      switch (node.Name)
      {
        case "svg":
          return Ael((XmlElement)node);
        default:
          return base.ImportNode(node, deep);
      }
    }


    public virtual void OnClick(JvgElm elm)
    {
      var ei = elm as IClick;
      if (ei != null)
      {
        ei.OnClick();
      }
      // The element's own IClick handler runs first, then any handler registered for it in
      // ClickedHandler.
      if (ClickedHandler.ContainsKey(elm)) ClickedHandler[elm](elm);
    }

    public virtual void OnMouseEnter(JvgElm elm)
    {
      if (elm is IClick)
        Page.Cursor.SetHand();
      var ei = elm as IButton;
      // Disabled or Checked buttons keep their state while hovered.
      if (ei != null && ei.BtnStatus.NotIn(BtnState.Disabled, BtnState.Checked)) ei.BtnStatus = BtnState.MouseOn;
      elm.OnMouseEnter();
    }

    public virtual void OnMouseLeave(JvgElm elm)
    {
      if (elm is IClick)
        Page.Cursor.SetDefault();
      var ei = elm as IButton;
      if (ei != null && ei.BtnStatus.NotIn(BtnState.Disabled, BtnState.Checked)) ei.BtnStatus = BtnState.Normal;
      elm.OnMouseLeave();
    }

    public virtual void OnMouseDown(JvgElm elm)
    {
      var ei = elm as IButton;
      if (ei != null && ei.BtnStatus.NotIn(BtnState.Disabled, BtnState.Checked)) ei.BtnStatus = BtnState.MouseDown;
      elm.OnMouseDown();
    }

    public virtual void OnMouseUp(JvgElm elm)
    {
      var ei = elm as IButton;
      if (ei != null && ei.BtnStatus.NotIn(BtnState.Disabled, BtnState.Checked)) ei.BtnStatus = BtnState.MouseOn;
      elm.OnMouseUp();
    }

    public virtual void OnMouseMove(JvgElm elm)
    {
      elm.OnMouseMove();
    }

    /// <summary>
    /// Copies the attributes onto a new g element and imports the children through ImportNode, so
    /// nested svg elements also become g.
    /// </summary>
    private XmlElement Ael(XmlElement xe)
    {
      var r = CreateElement("g");
      foreach (XmlAttribute a in xe.Attributes)
        r.SetAttribute(a.Name, a.Value);
      foreach (XmlNode n in xe.ChildNodes)
        r.AppendChild(ImportNode(n, true));
      return r;
    }
  }
}
