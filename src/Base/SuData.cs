/*
 * Sends typed requests to a server over a ClientSocket, downloads resources and the files they
 * embed, and checks for product updates. Each Query method builds a TransferElm packet from a
 * request name and attributes, sends it through base.Query, and converts the reply to its Pk
 * class. The static Load helpers create a DownloadItem tree that shares one SuData connection. The
 * tree first fetches the texts of Sgf/Svg resources depth-first, then downloads the remaining
 * embedded resources in one request or in batches, and writes the texts last. The update routines
 * share the static So仅更新使用 instance; when an update is taken they start an installer or updater
 * and end the process.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace BelsaVo {

	public class SuData : ClientSocket {
		/// <summary>
		/// Receives a progress fraction, computed in On正在下载资源Async as received length over packet
		/// length; DownloadItem swaps it per batch to rescale progress to the whole download.
		/// </summary>
		public Action<float> DisplayPercent;
		/// <summary>
		/// When true, 更新检测 and 更新检测_Dz call their callback at once and send no request.
		/// </summary>
		public static bool Is不检查更新 = false;
		/// <summary>
		/// Set by either update entry point, which throws if it is already set; nothing here sets
		/// it back to null.
		/// </summary>
		public static SuData So仅更新使用 = null;
		private const int 每次下载字节数 = 500*1000;

		/// <summary>
		/// The override returns one static list, so every SuData instance uses the same entries.
		/// </summary>
		protected override NameCollection<int> Reserve_DnsList => Su_Reserve_DnsList;
		private static NameCollection<int> Su_Reserve_DnsList = new NameCollection<int> {
			{ "server01.example", 160 }
		};

		//----------------------------------------------------------------------------
		// 构建/析构
		//

		public SuData(PageMngBase page) : base(page, 4432) { }

		// 请求完成时是否隐藏Layer
		private bool Is刷新Layer = true;

		//------------------------------------------------------------------------

		public static void LoadXml不存在的内嵌资源列表(PageMngBase page, string xml, Action cb, Action<string> cbFail = null) {
			// If the xml names no resources for MatchXml不存在的资源 to return, the callback runs
			// synchronously and nothing is sent.
			var list = Regex.MatchXml不存在的资源(xml).ToList();
			if (list.Count == 0) { cb?.Invoke(); return; }

			// Rid is null, so Write文本内容 writes only the embeds' texts; this xml is held in 文本内容
			// but not written anywhere.
			var item = new DownloadItem(page, null) { 文本内容 = xml };
			item.Run列表(list, cb, cbFail);
		}

		public static void LoadSgf不存在的内嵌资源列表(PageMngBase page, string sgf, Action cb, Action<string> cbFail = null) {
			var list = Regex.MatchSgf不存在的资源(sgf).ToList();
			if (list.Count == 0) { cb?.Invoke(); return; }

			var item = new DownloadItem(page, null) { 文本内容 = sgf };
			item.Run列表(list, cb, cbFail);
		}

		/// <summary>
		/// Three paths. An existing key resource whose text still matches missing resources is run
		/// through RunRid, which fetches its text from the server again and overwrites the local
		/// copy at the end. A missing key resource also goes through RunRid. Any other missing
		/// resource is fetched by a one-off SuData. An existing resource with nothing missing just
		/// calls back.
		/// </summary>
		public static void Load(PageMngBase page, Res8 rid, Action cb, Action<string> cbFail = null) {
			if (rid.IsExist) {
				if (rid.Is关键资源) {
					// RunRid throws for a resource that is neither IsSgf nor IsSvg, so a key
					// resource of another kind cannot be expanded.
					if (rid.IsSgf) {
						var list1 = Regex.MatchSgf不存在的资源(rid.ReadText()).ToList();
						if (list1.Count != 0) { new DownloadItem(page, rid).RunRid(cb, cbFail); return; }
					} else {
						var list2 = Regex.MatchXml不存在的资源(rid.ReadText()).ToList();
						if (list2.Count != 0) { new DownloadItem(page, rid).RunRid(cb, cbFail); return; }
					}
				}
				cb?.Invoke(); return;
			}

			if (rid.Is关键资源) { new DownloadItem(page, rid).RunRid(cb, cbFail); return; }

			// 请求完成时自动关闭 and the forwarded DisplayPercent let the page show progress for this
			// single fetch.
			var su = new SuData(page) { DisplayPercent = page.DisplayPercent, 请求完成时自动关闭 = true };
			su.Query获取资源Ht((string)rid, (rv) => {
				// Is文本 decides whether the reply's 文本内容 or its 字节内容 is stored.
				if (rid.Is文本) rid.WriteText(rv.文本内容);
				else rid.WriteBytes(rv.字节内容);
				cb?.Invoke(); su.Dispose();
			}, cbFail);
		}

		public static void LoadText(PageMngBase page, Res8 rid, Action<string> cb, Action<string> cbFail = null) {
			// Throws before any request when rid is not text; once Load finishes, the text is read
			// back from local storage.
			if (!rid.Is文本) throw Gbl.Exception();
			Load(page, rid, () => cb(rid.ReadText()), cbFail);
		}

		public static void LoadList(PageMngBase page, List<Res8> list, Action cb, Action<string> cbFail = null) {
			// Every listed item becomes an embed and is downloaded whether or not it exists
			// locally; callers such as LoadWares filter beforehand.
			var item = new DownloadItem(page, null);
			item.Run列表(list, cb, cbFail);
		}

		public static void LoadWares(PageMngBase page, IEnumerable<WareElm> wares, Action cb) {
			// Existing resources are dropped and duplicates removed, so an all-present list calls
			// back without a request.
			var list = wares.Select(w => w.Rid).Where(r => !r.IsExist).Distinct().ToList();
			if (list.Count == 0) { cb?.Invoke(); return; }

			LoadList(page, list, cb);
		}


		//------------------------------------------------------------------------
		// 若ResKey类型为文本，直接返回文本；否则返回RId
		//
        /// <summary>
        /// 获取资源8
        /// </summary>
        public void Query获取资源8(
			string ResKey,
			Action<Pk获取资源8> callback,
			Action<string> callbackIfFail = null
		) {
			// Each Query method follows this shape: a builder loaded by request name, attributes
			// or binaries set on it, then base.Query, with the reply converted to the matching Pk
			// type before it reaches callback.
			var pk = PkElm.LoadBuilder<TransferElm>("q获取资源8");
			pk.SetAttr("ResKey", ResKey);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取资源8>()), callbackIfFail);
		}
		/// <summary>
		/// 以ResKey获取资源
		/// </summary>
		public void Query获取资源Ht(
			string ResKey,  // 文本digest，或"ba93-ye38-bk64-xxx"
			Action<Pk获取资源Ht> callback,
			Action<string> callbackIfFail = null
		) {
			// DownloadItem and Load use this request for single resources; the reply carries
			// either 文本内容 or 字节内容.
			var pk = PkElm.LoadBuilder<TransferElm>("q获取资源Ht");
			pk.SetAttr("ResKey", ResKey);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取资源Ht>()), callbackIfFail);
		}
		public void Query获取资源列表Ht(
			string 资源list,
			Action<Pk获取资源列表Ht> callback,
			Action<string> callbackIfFail = null
		) {
			// LoadList一次 passes list.Join() of the Res8 values here; each binary in the reply is
			// stored under the resource's own string as its name.
			var pk = PkElm.LoadBuilder<TransferElm>("q获取资源列表Ht");
			pk.SetAttr("资源list", 资源list);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取资源列表Ht>()), callbackIfFail);
		}

		/// <summary>
		/// ⑴前端发来已上传的资源列表（文本类型直接放入内容），后端回应后台缺少的资源列表（客户端依此上传）。
		/// ⑵需要在尾包ID通讯成功后执行
		/// </summary>
		public void Query同步系统资源(PkList l系统资源,
			Action<Pk同步系统资源> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q同步系统资源");
			// The content of l系统资源 is copied as XML text into a new child of the same name, rather
			// than sent as an attribute.
			pk.Append("l系统资源").InnerXml = l系统资源.InnerXml;

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk同步系统资源>()), callbackIfFail);
		}

		/// <summary>
		/// ⑴前端发来要上传的资源列表，如果后端已经有了就一会儿告知秒传，如果服务器端没有就返回上传地址（真实物理文件的上传地址、引用计数）；
		/// ⑵前端上传要上传的文件，按物理存储地址索引（多个一样的资源是指向同一个物理存储地址的）；
		/// ⑶前端发送给后端没有上传之前计算到的物理文件地址（Rp），后端服务通知指定的VPS上传
		/// </summary>
		public void Query校验需上传的资源(
			string 资源列表, // <资源 Rid="20210710/代码真~63ad0ee2e6e4.png" 字节数="2106" />
			Action<Pk校验需上传的资源> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q校验需上传的资源");
			pk.SetAttr("资源列表", 资源列表);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk校验需上传的资源>()), callbackIfFail);
		}
		public void Query校验需上传的资源New(
			string 资源列表,
			Action<Pk校验需上传的资源New> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q校验需上传的资源New");
			pk.SetAttr("资源列表", 资源列表);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk校验需上传的资源New>()), callbackIfFail);
		}

		/// <summary>
		/// 后端接到前端上传的资源文件后，保存到指定的VPS（iPacketID（写入PacketLog）、数据包文件、HashCode、文件长度）
		/// </summary>
		public void Query上传文本资源(
			string Rid,
			string 内容,
			Action<PkElm> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q上传文本资源");

			pk.SetAttr("Rid", Rid);
			// Text content travels as a plain attribute, while the byte variants below use
			// SetBinary.
			pk.SetAttr("内容", 内容);

			base.Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
		}
		public void Query上传字节资源(
			string Rid,
			byte[] a内容,
			Action<PkElm> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q上传字节资源");

			pk.SetAttr("Rid", Rid);
			pk.SetBinary("a内容", a内容);

			base.Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
		}
		public void Query上传字节资源_云服务器(
			string Rid,
			byte[] a内容,
			Action<PkElm> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q上传字节资源_云服务器");
			pk.SetAttr("Rid", Rid);
			pk.SetBinary("a内容", a内容);
			base.Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
		}

		public void Query上传文本资源New(
			string Rid,
			string 内容,
			Action<PkElm> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q上传文本资源New");
			pk.SetAttr("Rid", Rid);
			pk.SetAttr("内容", 内容);
			base.Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
		}
		public void Query上传字节资源New(
			string Rid,
			byte[] a内容,
			Action<PkElm> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q上传字节资源New");
			pk.SetAttr("Rid", Rid);
			pk.SetBinary("a内容", a内容);
			base.Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
		}
		public void Query上传字节资源_云服务器New(
			string Rid,
			byte[] a内容,
			Action<PkElm> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q上传字节资源_云服务器New");
			pk.SetAttr("Rid", Rid);
			pk.SetBinary("a内容", a内容);
			base.Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
		}

		public void Query更新检测(
			string ProductKey,
			string ProductVersion,
			Action<Pk更新检测> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q更新检测");
			pk.SetAttr("ProductKey", ProductKey);
			pk.SetAttr("ProductVersion", ProductVersion);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk更新检测>()), callbackIfFail);
		}

		public void Query更新检测V2(
			string ProductKey,
			string ProductVersion,
			Action<Pk更新检测V2> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q更新检测V2");
			pk.SetAttr("ProductKey", ProductKey);
			pk.SetAttr("ProductVersion", ProductVersion);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk更新检测V2>()), callbackIfFail);
		}

		public void Query获取Ds文件(
			Action<Pk获取Ds文件> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q获取Ds文件");

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取Ds文件>()), callbackIfFail);
		}


		public void Query获取更新包(
			string ProductKey,
			string ProductVersion,
			Action<Pk获取更新包> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q获取更新包");
			pk.SetAttr("ProductKey", ProductKey);
			pk.SetAttr("ProductVersion", ProductVersion);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取更新包>()), callbackIfFail);
		}

		public void Query获取产品列表(
			string HashCode,
			Action<Pk获取产品列表> callback,
			Action<string> callbackIfFail = null
		) {
			// The request name is sent exactly as written, and its prefix differs from the
			// q-prefixed requests.
			var pk = PkElm.LoadBuilder<TransferElm>("m获取产品列表");
			pk.SetAttr("HashCode", HashCode);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取产品列表>()), callbackIfFail);
		}

        public void Query获取安装文件大小(
            string ProductKey,
            Action<Pk获取安装文件大小> callback,
            Action<string> callbackIfFail = null
        )
        {
            var pk = PkElm.LoadBuilder<TransferElm>("q获取安装文件大小");
            pk.SetAttr("ProductKey", ProductKey);

            base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取安装文件大小>()), callbackIfFail);
        }

        public void Query获取安装文件(
			string ProductKey,
			Action<Pk获取安装文件> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q获取安装文件");
			pk.SetAttr("ProductKey", ProductKey);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取安装文件>()), callbackIfFail);
		}

		//

		public void Query问题反馈(
			string 产品名称,
			string 套账,
			string 相关页面,
			string 问题文本,
			string 提交人,
			Action<PkElm> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("n问题反馈");
			pk.SetAttr("产品名称", 产品名称);
			pk.SetAttr("套账", 套账);
			pk.SetAttr("相关页面", 相关页面);
			pk.SetAttr("问题文本", 问题文本);
			pk.SetAttr("提交人", 提交人);

			base.Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
		}

		//

		// 查询提交读者的问题和需要解决的问题数
		public void Query获取问题数(
			string 产品名称,
			string 套账,
			string 提交人,
			Action<Pk获取问题数> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("n获取问题数");
			pk.SetAttr("产品名称", 产品名称);
			pk.SetAttr("套账", 套账);
			pk.SetAttr("提交人", 提交人);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取问题数>()), callbackIfFail);
		}

		// 获取需要解答的问题列表
		public void Query获取问题列表(
			string 产品名称,
			string 套账,
			bool Is获取所有问题,
			Action<Pk获取问题列表> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("n获取问题列表");
			pk.SetAttr("产品名称", 产品名称);
			pk.SetAttr("套账", 套账);
			// The attribute is sent only when the flag is true, as "T"; false leaves it out.
			if (Is获取所有问题)
				pk.SetAttr("Is获取所有问题", "T");

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取问题列表>()), callbackIfFail);
		}

		// 获取读者已提交的问题列表
		public void Query获取已提交问题列表(
			string 产品名称,
			string 提交人,
			string 套账,
			Action<Pk获取已提交问题列表> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("n获取已提交问题列表");
			pk.SetAttr("产品名称", 产品名称);
			pk.SetAttr("提交人", 提交人);
			pk.SetAttr("套账", 套账);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取已提交问题列表>()), callbackIfFail);
		}


		public void Query解答问题(
			int 问题ID,
			string 处理方式,
			string 解答内容,
			string 操作员,
			Action<PkElm> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("n解答问题");
			pk.SetInt("问题ID", 问题ID);
			pk.SetAttr("处理方式", 处理方式);
			pk.SetAttr("解答内容", 解答内容);
			pk.SetAttr("操作员", 操作员);

			base.Query(pk, rv => Gbl.Call(callback, rv), callbackIfFail);
		}

		// 暂时用于云资源下载方式获取
		public void Query获取资源下载方式(
			int i资源总大小,
			Action<Pk获取资源下载方式> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q获取资源下载方式");
			// The total size goes as an integer attribute through SetInt.
			pk.SetInt("i资源总大小", i资源总大小);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取资源下载方式>()), callbackIfFail);
		}

		// 获取卡号或密码对应产品
		public void Query获取卡号或密码对应产品(
			string 卡号或密码,
			Action<Pk获取卡号或密码对应产品> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q获取卡号或密码对应产品");
			pk.SetAttr("卡号或密码", 卡号或密码);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取卡号或密码对应产品>()), callbackIfFail);
		}

		// 以Rk获取资源ID
		public void Query获取资源ID(
			string Rk,
			Action<Pk获取资源ID> callback,
			Action<string> callbackIfFail = null
		) {
			var pk = PkElm.LoadBuilder<TransferElm>("q获取资源ID");
			pk.SetAttr("Rk", Rk);

			base.Query(pk, rv => Gbl.Call(callback, rv.Convert<Pk获取资源ID>()), callbackIfFail);
		}

		//

		public class Pk获取资源8 : PkElm {

			// 以文本类型返回资源
			public string Rid => Attr("Rid");
			public string Rk => Attr("Rk");
			public string 文本内容 => Attr("r文本内容");
			public byte[] 字节内容 => GetBinary("a字节内容");
		}

		public class Pk获取资源Ht : PkElm {

			// 以文本类型返回资源
			public Res8 Rid => (Res8)Attr("Rid");     // 当Rk不为undefined的时候才有效
			public string Rk => Attr("Rk");         // Rid 有效时是物理文件的哈希值，否则是"ba92-ye38-bk64-xxx"
			public string 文本内容 => Attr("r文本内容");
			public byte[] 字节内容 => GetBinary("a字节内容");
		}

		public class Pk获取资源列表Ht : PkElm {
			/// <summary>
			/// Each entry has Rid and 文本 attributes. LoadList一次 reads binaries by Rid name through
			/// GetBinary and does not use 字节内容.
			/// </summary>
			public PkList 列表 => AttrList("l列表");  // <资源 Rid="ba954041-3023-b5c2-9984.zip" Byte数="1745032" 文本="">
			public byte[] 字节内容 => GetBinary("a字节内容");
		}

		public class Pk同步系统资源 : PkElm { }

		public class Pk校验需上传的资源 : PkElm { }

		public class Pk校验需上传的资源New : PkElm { }

		public class Pk更新检测 : PkElm {
			public string Version => Attr("Version");
			public string 类型 => Attr("类型");
			/// <summary>
			/// 更新检测 reads rv.Type from PkElm and 类型 from here; they are separate attributes.
			/// </summary>
			public int PacketSize => Int("iPacketSize");
			public string Notes => Attr("Notes");
		}

		public class Pk更新检测V2 : PkElm {
			public string Version => Attr("Version");
			public string 类型 => Attr("类型");
			public int PacketSize => Int("iPacketSize");
			public string Notes => Attr("Notes");
		}

		public class Pk获取Ds文件 : PkElm {
			public byte[] PacketData => GetBinary("aPacketData");
		}


		public class Pk获取更新包 : PkElm {
			public string Version => Attr("Version");
			public string FileName => Attr("FileName");
			public string 类型 => Attr("类型");
			public byte[] PacketData => GetBinary("aPacketData");
		}

		public class Pk获取产品列表 : PkElm { }

		public class Pk获取安装文件大小 : PkElm {
			/// <summary>
			/// Unlike the update packets, the size here is read as a string.
			/// </summary>
			public string PacketSize => Attr("PacketSize");
		}

		public class Pk获取安装文件 : PkElm {
			public byte[] PacketData => GetBinary("aPacketData");
		}

		//

		public class Pk获取问题数 : PkElm {
			public int 已提交 => Int("i已提交");
			public int 未解决 => Int("i未解决");
			public int 所有问题 => Int("i所有问题");
		}

		public class Pk获取问题列表 : PkElm { }

		public class Pk获取已提交问题列表 : PkElm { }

		public class Pk获取资源下载方式 : PkElm {
			public string 下载方式 => Attr("下载方式");
			public string Endpoint => Attr("Endpoint");
			public string AccessId => Attr("AccessId");
			public string AccessKey => Attr("AccessKey");
			public string Token => Attr("Token");
		}

		public class Pk获取卡号或密码对应产品 : PkElm {
			public string 产品键 => Attr("产品键");
		}
		//------------------------------------------------------------------------
		// 本地文件，用于下载
		//

		class DownloadItem {
            /// <summary>
            /// Root items made with the public constructor own a new SuData whose Is刷新Layer is
            /// false. Child items share the parent's Page and Su, so the whole tree uses one
            /// connection, which is closed once in the final action.
            /// </summary>
            private PageMngBase Page;
            private SuData Su;
            public string 文本内容;

            public Res8 Rid { get; private set; }
            public List<DownloadItem> Embeds = new List<DownloadItem>();

			public DownloadItem(PageMngBase page, Res8 rid) {
				Page = page;
				Rid = rid;
				// Is刷新Layer false stops On请求完成 from hiding the Layer after each step; only the
				// final action of Run列表 or RunRid hides it.
				Su = new SuData(Page) { Is刷新Layer = false };
			}
			private DownloadItem(DownloadItem parent, Res8 rid) {
				Page = parent.Page;
				Rid = rid;
				Su = parent.Su;
			}
			/// <summary>
			/// Order: create an embed for each item, fetch key texts in sequence, download the
			/// remaining resources, write the texts, then hide the Layer, call back and close Su.
			/// </summary>
			public void Run列表(List<Res8> list, Action callback, Action<string> cbFail) {
				Action cb = () => { // 结束
					if (Page?.Layer != null)
						Page.Layer.Visible = false;
					callback?.Invoke();
					Su.Close();
				};

				foreach (var r in list) Embeds.Add(new DownloadItem(this, r));
				LoadEmbeds关键资源(0, () => Load字节资源(cb, cbFail), cbFail);
			}
			/// <summary>
			/// The root must be IsSgf or IsSvg; otherwise it throws before any request is sent.
			/// </summary>
			public void RunRid(Action callback, Action<string> cbFail) {
				Action cb = () => {	// 结束
					if (Page?.Layer != null) Page.Layer.Visible = false;
					callback?.Invoke();
					Su.Close();
				};

				if (Rid.IsSgf) LoadSgf关键资源(() => Load字节资源(cb, cbFail), cbFail);
				else if (Rid.IsSvg) LoadSvg关键资源(() => Load字节资源(cb, cbFail), cbFail);
				else throw Gbl.Exception();
			}

			//------------------------------------------------------

			// 所有的非关键资源的集合
			private void Get未下载资源(List<Res8> 未下载list) {
				// Embeds with Is关键资源 true are descended into instead of added, because their text
				// comes from the text phase. For example, a root with such an embed holding b and
				// c, plus a non-key d, yields [b, c, d]. Duplicates across branches are kept.
				foreach (var d in Embeds) {
					if (d.Rid.Is关键资源)
						d.Get未下载资源(未下载list);
					else
						未下载list.Add(d.Rid);
				}
			}

			// ⑴取得Sgf文本（若Embeds为非关键资源，也取得文本）
			private void LoadSgf关键资源(Action cb, Action<string> cbFail) {
				// Fetches this Rid's text from the server even when a local copy exists, then adds
				// an embed for each resource that MatchSgf不存在的资源 returns, and walks those embeds
				// depth-first.
				Su.Query获取资源Ht((string)Rid, rv => {
					文本内容 = rv.文本内容;
					foreach (var r in Regex.MatchSgf不存在的资源(文本内容)) {
						Embeds.Add(new DownloadItem(this, r));
					}
					LoadEmbeds关键资源(0, cb, cbFail);
				}, cbFail);
			}

			// ⑴取得Svg文本，若Embeds为非关键资源，也取得文本
			private void LoadSvg关键资源(Action cb, Action<string> cbFail) {
				Su.Query获取资源Ht((string)Rid, rv => {
					文本内容 = rv.文本内容;
					// Svg text is scanned with the xml matcher.
					foreach (var r in Regex.MatchXml不存在的资源(文本内容)) {
						Embeds.Add(new DownloadItem(this, r));
					}
					LoadEmbeds关键资源(0, cb, cbFail);
				}, cbFail);
			}

			/// <summary>
			/// An asynchronous loop: ptr is advanced before the nested load, and the continuation
			/// resumes at the next index. For [a.sgf, b.png], a's text and its own embeds load
			/// first, b.png is skipped, and ptr reaches 2, which equals Count, so cb runs.
			/// </summary>
			private void LoadEmbeds关键资源(int ptr, Action cb, Action<string> cbFail) {
				if (ptr == Embeds.Count) { cb?.Invoke(); return; }

				var d = Embeds[ptr++];
				if (d.Rid.IsSgf)
					d.LoadSgf关键资源(() => LoadEmbeds关键资源(ptr, cb, cbFail), cbFail);
				else if (d.Rid.IsSvg)
					d.LoadSvg关键资源(() => LoadEmbeds关键资源(ptr, cb, cbFail), cbFail);
				else
					LoadEmbeds关键资源(ptr, cb, cbFail);
			}

			//------------------------------------------------------

			// 获取字节资源（未下载的资源从服务器获取，全部完成后写入文本内容）
			private void Load字节资源(Action cb, Action<string> cbFail) {
				var 未下载list = new List<Res8>();
				Get未下载资源(未下载list);

				// When no resources are collected, the texts are written straight away and no
				// request is sent.
				if (未下载list.Count == 0) {
					Write文本内容();
					cb?.Invoke();
				} else
					Load字节资源2(未下载list, cb, cbFail);
			}
			// ⑴获取全部文本和二进制资源。
			// ⑵小资源放在一起下载，大资源分开多次下载（为的是显示下载进度）
			private void Load字节资源2(List<Res8> list, Action callback, Action<string> cbFail) {
				// Texts are written only after every byte resource is stored.
				Action b = () => {
					Write文本内容();
					callback();
				};

				int 总字节 = list.Sum(r => r.Bytes);
				// Under 600,000 bytes in total the list goes in one request. For example, 100k,
				// 200k and 250k make 550k and are sent in one go, while 700k is split into
				// batches.
				if (总字节 < 600*1000) {
					Su.DisplayPercent = Page?.DisplayPercent;
					LoadList一次(list, b, cbFail);
				} else
					LoadList分开多次(list, 总字节, 0, b, cbFail);
			}

			private void Write文本内容() {
				// Embeds are written before their parent, and only those with fetched text; a root
				// with a null Rid writes nothing for itself.
				foreach (var em in Embeds.Where(i => i.文本内容 != null))
					em.Write文本内容();
				if (Rid != null)
					Rid.WriteText(文本内容);
			}

			//

			// 分次获取。用这个函数，是为了显示下载进度（之前只能显示总的下载进度，当前资源已完成的数量）
			private void LoadList分开多次(List<Res8> list, int 总字节, int 已完成字节, Action cb, Action<string> cbFail) {
				int 本次字节 = 0;
				int ptr = 0;
				// Items are added while the running total is below 400,000, so a batch may go past
				// that limit and always holds at least one item. For 150k, 200k, 100k and 300k,
				// the running total reaches 350k and then 450k, so ptr is 3 and the 300k item is
				// left for the next batch.
				for (; ptr < list.Count && 本次字节 < 400*1000; ptr++)
					本次字节 += list[ptr].Bytes;

				if (Page != null)
					Su.DisplayPercent = (float pc) => Page.DisplayPercent?.Invoke((已完成字节 + pc * 本次字节) / 总字节);
				Console.WriteLine($"下载{ptr}个内嵌资源({本次字节}字节)：" + list.Take(ptr).Join());

				// The next batch starts only after this one completes, with 已完成字节 advanced by this
				// batch's size.
				LoadList一次(list.Take(ptr), () => {
					var rest = list.Skip(ptr).ToList();
					if (rest.Count == 0) { cb?.Invoke(); return; }
					LoadList分开多次(rest, 总字节, 已完成字节 + 本次字节, cb, cbFail);
				}, cbFail);
			}
			// 一次获取。获取文本和二进制资源。
			private void LoadList一次(IEnumerable<Res8> list, Action callback, Action<string> cbFail) {
				// One item uses the single-resource request; more than one uses the list request.
				if (list.Count() == 1) {
					var rid = list.First();
					Su.Query获取资源Ht((string)rid, rv => {
						if (!rid.Is文本)
							rid.WriteBytes(rv.字节内容);
						else
							rid.WriteText(rv.文本内容);
						callback?.Invoke();
					}, cbFail);
				} else
					Su.Query获取资源列表Ht(list.Join(), rv => {
						foreach (PkElm em in rv.列表) {
							// Only the entries present in the reply are written; the reply's Rid
							// decides where each item goes.
							var rid = (Res8)em.Attr("Rid");
							if (!rid.Is文本) {
								byte[] p = rv.GetBinary(rid.ToString());
								rid.WriteBytes(p);
							} else
								rid.WriteText(em.Attr("文本"));
						}
						callback?.Invoke();
					}, cbFail);
			}

			public override string ToString() => (string)Rid + (Embeds.Count == 0 ? null : $"({Embeds.Count}个嵌入资源)");
		}




        //

        public class Pk获取资源ID : PkElm
        {
            public string 内容 => Attr("r内容");
        }


        //

        // 显示下载进度
		public virtual void On正在下载资源Async(TransferPacket tp) {
			// SysMessage is expected as "received/total"; int.Parse throws on any other form. For
			// example, "250000/1000000" gives 0.25, posted through Mts.Async.
			var ss = tp.SysMessage.Split('/');
			int dataLength = int.Parse(ss[0]);
			int packetLen = int.Parse(ss[1]);

			if (DisplayPercent != null)
				Mts.Async(() => {
					float pc = (float)dataLength / packetLen;
					DisplayPercent(pc);
				});
		}

		protected override void On请求完成(QueryWorkerQueue.QueryResult qr, TransferPacket tp) {
			// A null packet or a failed root is handled by the base class; on success, UI state is
			// reset before the query callback runs.
			if (tp == null || tp.Root.Is失败) {
				base.On请求完成(qr, tp);
			} else {
				if (Page != null) {
					if (Is刷新Layer && Page.Layer != null) Page.Layer.Visible = false;
					// Ends whichever cursor the query reported showing.
					if (qr.鼠标Status == QueryWorkerQueue.QueryResult鼠标State.已显示Starting光标)
						Page.Cursor.EndStarting();
					else if (qr.鼠标Status == QueryWorkerQueue.QueryResult鼠标State.已显示Wait光标)
						Page.Cursor.EndWait();
				}
				qr.OnQueryCallback(tp);
			}
		}

		//
		// 文件下载、安装、升级
		public static void 同步更新检测(PageMngBase page) {
			// Blocks the caller, pumping messages every 50 ms until the callback sets the flag. A
			// failure shows the error and exits with code 0, and a taken update exits inside
			// 下载更新包, so this returns only when no update is installed.
			bool is完成 = false;
			Gbl.Assert(page != null);
			更新检测(page, () => {
				is完成 = true;
			}, (str) => {
				Gbl.Error(str); Environment.Exit(0);
			});

			while (true) {
				if (is完成) return;
				Thread.Sleep(50);
				Application.DoEvents();
			}
		}

		public static void 更新检测(PageMngBase page, Action callback, Action<string> callbackIfFail) {
			if (Is不检查更新) {
				Gbl.Call(callback);
				return;
			}
			if (So仅更新使用 != null) throw Gbl.Exception();
			So仅更新使用 = new SuData(page);
			So仅更新使用.Prompt("正在检测产品更新...");
			// Kept open after the check so the same instance can request the package.
			So仅更新使用.请求完成时自动关闭 = false;
			So仅更新使用.Query更新检测(Def.ProductKey, Application.ProductVersion, (rv) => {
				bool 可以更新 = false;
				// "没有文件" on Type, or "正常" on 类型, means no install now; any other 类型 value starts
				// the download.
				if (rv.Type == "没有文件")
					{ So仅更新使用.Prompt("没有需要更新的文件。"); }
				else if (rv.类型 == "正常")
					ShowNotifyIcon();
				else
					可以更新 = true;

				if (可以更新)
					下载更新包(callback, callbackIfFail);
				else {
					// Closed only if not already closed, since the check request leaves it open.
					if (So仅更新使用 != null && !So仅更新使用.Is关闭) So仅更新使用.Close();
					Gbl.Call(callback);
				}
			}, callbackIfFail);
		}


		private static void 下载更新包(Action callback, Action<string> callbackIfFail) {
			So仅更新使用.Prompt("正在下载更新包...");
			So仅更新使用.请求完成时自动关闭 = true;
			So仅更新使用.Query获取更新包(Def.ProductKey, Application.ProductVersion, (rv) => {
				// Copy文件的代码 ----------------
				var tmpDir = Path.GetTempPath();
				// The file name from the reply decides the temp file and the processes killed;
				// Replace removes each ".exe" in the name. Kill errors are ignored, and all of
				// this runs before WriteAllBytes.
				var tmpPath = Path.Combine(tmpDir, Path.GetFileName(rv.Attr("FileName")));
				try {
					var procs = System.Diagnostics.Process.GetProcessesByName(rv.Attr("FileName").Replace(".exe", ""));
					if (procs.Length > 0) { // 关掉正在运行的安装进程
						foreach (var p in procs) {
							try { p.Kill(); } catch { }
						}
					}
					File.WriteAllBytes(tmpPath, Gbl.UnZip(rv.PacketData));
					var info = new System.Diagnostics.ProcessStartInfo(tmpPath, "Background");
					info.WorkingDirectory = tmpDir;
					// The unzipped package starts with the argument "Background" from the temp
					// folder. Any exception reports through callbackIfFail and returns without
					// exiting.
					System.Diagnostics.Process.Start(info);
				} catch (Exception e) {
					Gbl.Call(callbackIfFail, $"更新包写入失败！" + e.Message + "\r\n" + e.StackTrace);
					return;
				}
				// Reached only after the installer has started.
				Mts.MainForm.Close();
				Environment.Exit(0);
			}, (str) => {
				So仅更新使用.Error("下载更新包失败");
				Gbl.Call(callbackIfFail, str);
			});
		}

		//----------------
		// 更新函数（通过更新程序升级）
		public static void 同步更新检测_Dz(PageMngBase page) {
			bool is完成 = false;
			Gbl.Assert(page != null);
			更新检测_Dz(page, () => {
				is完成 = true;
			}, (str) => {
				Gbl.Error(str);
				Environment.Exit(0);
			});

			while (true) {
				if (is完成) return;
				Thread.Sleep(50);
				Application.DoEvents();
			}
		}

		/// <summary>
		/// Uses the V2 check and an updater, Ds.exe, under ProgramFiles\GoStar. 请求完成时自动关闭 is not
		/// set, so every branch closes So仅更新使用 explicitly.
		/// </summary>
		public static void 更新检测_Dz(PageMngBase page, Action callback, Action<string> callbackIfFail) {
			if (Is不检查更新) {
				Gbl.Call(callback);
				return;
			}
			if (So仅更新使用 != null) throw Gbl.Exception();

            // 下载更新程序
			So仅更新使用 = new SuData(page);
			So仅更新使用.Prompt("正在检测产品更新...");
			// 更新检测1-取更新列表
			So仅更新使用.Query更新检测V2(Def.ProductKey, Application.ProductVersion, (rv) => {
				// 程序安装目录
				string AppPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				// For example, a ProgramFiles of C:\Program Files gives C:\Program
				// Files\GoStar\Ds.exe.
				AppPath = Path.Combine(AppPath + @"\GoStar", "Ds.exe");
				if (rv.Type == "没有文件") {
					// With no files to update, a fresh Ds.exe is still downloaded when the
					// installed one has major version 2. The File.Exists check comes first, so a
					// missing file never reaches GetVersionInfo.
					if (File.Exists(AppPath) && System.Diagnostics.FileVersionInfo.GetVersionInfo(AppPath).ProductMajorPart == 2) {
						So仅更新使用.Prompt("正在下载更新包...");
						So仅更新使用.Query获取Ds文件(rv1 => {
							So仅更新使用.Close();
							var tmpPath = Path.Combine(Path.GetTempPath(), "Ds.exe");
							try {
								File.WriteAllBytes(tmpPath, Gbl.UnZip(rv1.PacketData));
							} catch (Exception e) {
								Gbl.Call(callbackIfFail, $"更新程序启动失败！" + e.Message + "\r\n" + e.StackTrace);
								return;
							}
							启动更新程序(tmpPath, callbackIfFail);
						}, str => {
							So仅更新使用.Close();
							Gbl.Call(callbackIfFail, str);
						});
					} else {
						So仅更新使用.Prompt("没有需要更新的文件。");
						So仅更新使用.Close();
						Gbl.Call(callback);
					}
				}
				else if (rv.类型 == "正常") {
					ShowNotifyIcon();
					So仅更新使用.Close();
					Gbl.Call(callback);
				} else {
					// An installed updater newer than major version 2 is started directly;
					// otherwise a copy is downloaded to temp.
					if (File.Exists(AppPath) && System.Diagnostics.FileVersionInfo.GetVersionInfo(AppPath).ProductMajorPart > 2) {
						So仅更新使用.Close();
						启动更新程序(AppPath, callbackIfFail);
					} else {
						So仅更新使用.Prompt("正在下载更新包...");
						So仅更新使用.Query获取Ds文件(rv1 => {
							So仅更新使用.Close();
							var tmpPath = Path.Combine(Path.GetTempPath(), "Ds.exe");
							try {
								File.WriteAllBytes(tmpPath, Gbl.UnZip(rv1.PacketData));
							} catch (Exception e) {
								Gbl.Call(callbackIfFail, $"更新程序启动失败！" + e.Message + "\r\n" + e.StackTrace);
								return;
							}
							启动更新程序(tmpPath, callbackIfFail);
						}, str => {
							So仅更新使用.Close();
							Gbl.Call(callbackIfFail, str);
						});
					}
				}
			}, str => {
				So仅更新使用.Close();
				Gbl.Call(callbackIfFail, str);
			});
		}
		// 启动更新程序
		private static void 启动更新程序(string path, Action<string> callbackIfFail) {
			try {
				string AppPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				AppPath = Path.Combine(AppPath + @"\GoStar", "Ds.exe");
				System.Diagnostics.ProcessStartInfo info;
				// An exact string match against the installed path picks the arguments: "Upgrade
				// <ProductKey>" for the installed updater, or "/verysilent /Upgrade=<ProductKey>"
				// for a downloaded copy.
				if (path == AppPath)
					info = new System.Diagnostics.ProcessStartInfo(path, "Upgrade " + Def.ProductKey);
				else
					info = new System.Diagnostics.ProcessStartInfo(path, "/verysilent /Upgrade=" + Def.ProductKey);
				System.Diagnostics.Process.Start(info);
			} catch (Exception e) {
				// On a start failure this reports and returns; the process keeps running.
				Gbl.Call(callbackIfFail, $"更新程序启动失败！" + e.Message + "\r\n" + e.StackTrace);
				return;
			}
			Mts.MainForm.Close();
			Environment.Exit(0);
		}

		/// <summary>
		/// 在通知区域显示可用更新的气泡
		/// </summary>
		private static NotifyIcon ShowNotifyIcon() {
			var icon = new NotifyIcon();
			// The icon is a clone, so the disposal on FormClosed does not touch the main form's
			// own icon.
			icon.Icon = (System.Drawing.Icon)Mts.MainForm.Icon.Clone();
			icon.BalloonTipText = "点击这里进行软件更新升级";
			icon.Text = "丹朱软件可用更新";
			icon.Visible = true;
			// The balloon shows with a 10000 ms timeout; both a balloon click and a mouse click go
			// to 点击气泡.
			icon.ShowBalloonTip(10000);
			icon.BalloonTipClicked += (object sender, EventArgs e) => 点击气泡(icon);
			icon.MouseClick += (object sender, MouseEventArgs e) => 点击气泡(icon);

			// Cleanup is tied to the main form closing: the icon is hidden, then its Icon and the
			// NotifyIcon itself are disposed.
			Mts.MainForm.FormClosed += (object a, FormClosedEventArgs b) => {
				icon.Visible = false;
				if (icon.Icon != null) icon.Icon.Dispose();
				icon.Dispose();
			};

			return icon;
		}

		static void 点击气泡(NotifyIcon icon) {
		}
	}
}
