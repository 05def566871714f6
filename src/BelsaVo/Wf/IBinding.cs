/*
 * Contract for binding a control to a PkElm by key, plus a factory interface that creates a
 * binding from a name.
 */
using System;

namespace BelsaVo.Wf
{
    /// <summary>
    /// 控件与元素属性的绑定
    /// </summary>
    public interface IBinding
    {
        string Key { get; }
        object DispFunc { get; set; }
        event Action<string> Modifying;
        void Init(PkElm elm);
        void ReadData();
        void UnbindEvent();
    }
    public interface ICreateBinding
    {
        IBinding CreateBinding(string name);
    }
}
