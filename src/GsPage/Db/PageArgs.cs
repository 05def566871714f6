/*
 * Creates instances of compiled dynamic page types and gives each one its arguments while it is
 * being built. Create stores itself in the static CurrArgs before instantiating. The new object's
 * constructor must call EarliestInit, which clears CurrArgs and initialises the object as a
 * dynamic page. A CurrArgs still set after construction means that call was skipped. With no
 * CurrArgs, EarliestInit instead initialises the object as an owning page.
 */
using System;

namespace BelsaVo {
	public abstract class RediArgs : RediElm {
		protected static RediArgs CurrArgs;

		protected abstract void EarliestInitCore(IDyn obj);

		public abstract Type Type { get; }

		public static void EarliestInit(object obj) {
			if(!Gbl.RunTime) return;
			// The object is routed to the pending arguments only while a Create is in progress and
			// the object implements IDyn.
			var dyn = CurrArgs != null ? obj as IDyn : null;
			if(dyn != null) {
				CurrArgs.EarliestInitCore(dyn);
				return;
			}
			var page = obj as IPage;
			if(page == null) throw Gbl.Exception();
			Wf.PageMng.InitAsOwner(page);
		}

		protected RediArgs() { }
	}

	public class PageArgs<DYN>:RediArgs where DYN : class,IDyn,IPage {
		#region 构造函数

		PageArgs() { }
		public static DYN CreateDyn(string name, Action<DYN> initAction=null) { return CreateDyn(FromName(name), initAction); }
		public static DYN CreateDyn(RediElm redi, Action<DYN> initAction=null) {
			var args = LoadXml(redi.OuterXml, () => new PageArgs<DYN>());
			// The callback is added to any InitAction already present on the loaded arguments.
			if(initAction!=null) args.InitAction += initAction;
			return args.Create();
		}

		#endregion

		#region 属性

		public Action<DYN> InitAction;

		#endregion

		#region 创建

		string GetType(Type type) {
			throw Gbl.Exception();
		}

		Rpt.DynFile File;

		public DYN Create() {
			string type = GetType(Type);
			File = Rpt.DynFile.GetOrLoad(Name, type);
			if(File==null) return null;
			if(File.Csx==null) { Gbl.Break(); return null; }
			DYN dyn;
			try {
				CurrArgs = this;
				dyn = File.Csx.Create<DYN>();
			} catch(Exception ex) {
				// CurrArgs is cleared on failure so that a later, unrelated EarliestInit is not
				// routed to these arguments.
				CurrArgs = null;
				Gbl.Error(ex); return null;
			}
			if(CurrArgs!=null) {
				CurrArgs = null;
				throw Gbl.Exception("动态基础类必须调用EarliestInit方法！");
			}
			if(dyn==null) { Gbl.Error("创建实例失败："+File.Name); return null; }
			return dyn;
		}

		#endregion

		#region 生命周期

		protected override void EarliestInitCore(IDyn obj) {
			CurrArgs = null;
			var dyn = (DYN)obj;
			Wf.PageMng.InitAsDyn(this, File.Csx.Root, dyn);
			// InitAction runs only after the page manager has initialised the instance.
			InitAction?.Invoke(dyn);
		}

		#endregion

		#region 隐含

		public override Type Type { get { return typeof(DYN); } }

		#endregion
	}
}
