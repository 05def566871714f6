/*
 * Builds the value for an attributed property by invoking a constructor of the property's type,
 * taking the owner instance and page when such a constructor exists.
 */
using System;
using System.Reflection;
using BelsaVo;

namespace BelsaVo.Wf {
    public class PageInitAttribute : Attribute
    {
        //返回"值"，前提是 "属性" 是pi。
        public virtual object OnPageInit(PageMng page,PropertyInfo pi,object instance) {
            Type pty=pi.PropertyType;
            ConstructorInfo ci;
            // Constructors are tried in this order: (object owner, PageMng), then (PageMng), then
            // parameterless; the first found wins, and only when none exists is an exception
            // thrown.
            ci=pty.GetConstructor(new Type[] { typeof(object),typeof(PageMng)});
            if(ci!=null)return ci?.Invoke(new object[] {instance,page});
            ci=pty.GetConstructor(new Type[] { typeof(PageMng)});
            if(ci!=null)return ci?.Invoke(new object[] {page});
            ci=pty.GetConstructor(Type.EmptyTypes);
            if(ci==null)throw Gbl.Exception("没有找到类型 "+pty.Name+" 的 PageInit 构造函数！");
            return ci?.Invoke(null);
        }
    }
}
