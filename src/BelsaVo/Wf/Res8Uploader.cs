/*
 * Collects resources, asks the database which ids are already stored and uploads the rest through
 * the page. Res8Uploader<T> converts each added item to text and derives its Res8 id from type and
 * text. It gathers resources referenced inside YML, SGF or XML-like text into Inners. StartUpload
 * must follow all Add calls: it marks stored items, drops stored inner resources, then uploads
 * inner resources before items. Res8ListUploader does the same for a list of Res8 keys.
 */
using System.Linq;
using System.Collections.Generic;
using static BelsaVo.Gbl;
using static BelsaVo.ExtendedMethods;
using System.Threading.Tasks;

namespace BelsaVo.Wf {
	public class Res8Uploader <T> : List<Res8Uploader <T>.Item>{ //wf
		public class Item {
			public Res8 R8;
			public T Data;
			public string Text;
			public bool Is新资源=true;
		}
		private PageMng Page;
		private System.Func<T,string> Func;
		public readonly Res8.Type Type;
		private AsyncSql Asql => Page.Asql;
		private List<Res8> Inners=new List<Res8>();
		public Res8Uploader(PageMng page,Res8.Type type,System.Func<T,string> func=null) {
			// Byte resource types are rejected because every item is carried as text.
			if(type.Is字节())throw Exception(null);
			Page=page;
			Type=type;
			Func=func;
			// The default converter is a cast, so a non-string T yields null text.
			if(Func==null)Func=t=>t as string;
		}
		public Res8 Add(T data) {
			string text=Func(data);						//被上传的资源文本（字符串或text后者xml反序列化后的字符串）必须符合引号平衡以及[x]x@y(x表示路径)的外部资源规定
			Res8 r8=Res8.MakeRID(Type,text);
			// An id already present returns without a second entry.
			if(this.Any(i=>i.R8==r8))return r8;
			if(r8.IsYml)Inners.Or(Regex.MatchYml资源(text));
			else if(r8.IsSgf) Inners.Or(Regex.MatchSgf资源(text));
			else if(r8.IsXml类) Inners.Or(Regex.MatchXml资源(text));
			Add(new Item {R8=r8,Data=data,Text=text}); //外部资源必须为Xml类型
			return r8;
		}
		public async Task StartUpload() {
			await 检查并标注新资源();
			await 上传资源Core();
		}
		private async Task 检查并标注新资源() {
			// Union removes ids shared by items and Inners; the null check below skips the query
			// when Join gives null.
			var list=this.Select(i=>i.R8).Union(Inners).Join(d=>string.Format("'{0}'",d),",");
			if(list==null)return ;
			SbElm sql=(SbElm)("Raw=A&Select=Id&Table=HtRes.dbo.Data&Where=Id IN ("+list+")");
			var exists=await Asql.RunPkList(sql);
			// A stored id that matches an item marks it as not new; otherwise it is an inner
			// resource and leaves Inners.
			foreach(Res8 r8 in exists.Select(e=>e.Attr("Id"))) {
				Item ii=this.SingleOrDefault(i=>i.R8==r8);
				if(ii!=null) {
					ii.Is新资源=false;
				}else{
					Inners.Remove(r8);
				}
			}
		}
		private async Task 上传资源Core() {
			foreach(var r8 in Inners) {
				// Text resources are uploaded as strings, others as raw bytes.
				if(r8.Is文本) {
					await Page.UploadCore(r8,r8.ReadText()); //可排除重复的外部资源（属于重复上传，放弃优化）
				}else{
					await Page.UploadCore(r8,r8.ReadBytes()); //可排除重复的外部资源（属于重复上传，放弃优化）
				}
			}
			// Items go after inner resources and only when still marked new.
			foreach(var ii in this.Where(i=>i.Is新资源)) {
				await Page.UploadCore(ii.R8,ii.Text);
			}
		}
	}
	public class Res8ListUploader : List<Res8> { //wf
		public static async Task<Res8ListUploader> Run检查(PageMng page,Res8 r8) {
			var instance=new Res8ListUploader(page,Run());
			await instance.检查并去除已存在资源();
			return instance;
			// Local iterator wraps the single r8 as a sequence for the shared constructor.
			System.Collections.Generic.IEnumerable<Res8> Run() {
				yield return r8;
			}
		}
		public static async Task<Res8ListUploader> Run检查(PageMng page,IEnumerable<Res8> list) {
			var instance=new Res8ListUploader(page,list);
			await instance.检查并去除已存在资源();
			return instance;
		}
		public static async Task Run检查并上传(PageMng page,Res8 r8) {
			Res8ListUploader instance=await Run检查(page,r8);
			await instance.上传资源Core();
		}
		public static async Task Run检查并上传(PageMng page,IEnumerable<Res8> list) {
			Res8ListUploader instance=await Run检查(page,list);
			await instance.上传资源Core();
		}
		private AsyncSql Asql => Page.Asql;
		private PageMng Page;
		private Res8ListUploader(PageMng page,IEnumerable<Res8> list) {
			Page=page;
			foreach(Res8 r8 in list) { //外部资源必须为Xml类型
				if(r8.IsYml)this.Or(Regex.MatchYml资源(r8.ReadText()));
				else if(r8.IsSgf) this.Or(Regex.MatchSgf资源(r8.ReadText()));
				else if(r8.IsXml类) this.Or(Regex.MatchXml资源(r8.ReadText()));
				// Referenced resources are gathered before the resource itself, so upload order
				// puts them first.
				this.Or(r8);
			}
		}
		private async Task 检查并去除已存在资源() {
			string lst=this.Join(r=>string.Format("'{0}'",r),",");
			if(lst!=null) {
				SbElm sb=(SbElm)("Raw=A&Select=Id&Table=HtRes.dbo.Data&Where=Id IN ("+lst+")");
				var exists=await Asql.RunPkList(sb);
				foreach(Res8 r8 in exists.Select(e=>e.Attr("Id"))) {
					// Every id the query returns is dropped, leaving only resources still to
					// upload.
					Remove(r8);
				}
			}
		}
		private async Task 上传资源Core() {
			foreach(Res8 r8 in this) { //可排除重复的外部资源（属于重复上传，放弃优化）
				if(r8.Is文本) {
					await Page.UploadCore(r8,r8.ReadText());
				}else{
					await Page.UploadCore(r8,r8.ReadBytes());
				}
			}
		}
	}
}
