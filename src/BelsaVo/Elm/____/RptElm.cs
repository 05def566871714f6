/*
 * RptElm is the root of a report's data. Its parts are exposed as typed wrappers through Convert.
 */
using BelsaVo;
using System;
using System.Text;

namespace BelsaVo
{
    /// <summary>
    /// 报表一套数据的根节点。
    /// 报表页面必须有一个对应的 RptElm 对象，确保报表页面可以通过名称找到该报表的数据
    /// </summary>
    public class RptElm : ElmBase<RptElm>
    {
        /// <summary>
        /// 报表程序生成的数据文件中,根节点下的第一个节点就是数据节点
        /// </summary>
        public RptDataElm Data { get { return FirstChild.Convert<RptDataElm>(); } }

        /// <summary>
        /// Para, Head and Body are found by node name. Data takes the first child whatever its
        /// name. Convert passes a null through, so a missing part yields null.
        /// </summary>
        public RptParaElm Para { get { return this["Para"].Convert<RptParaElm>(); } }

        public RptHeadElm Head { get { return this["Head"].Convert<RptHeadElm>(); } }

        public RptBodyElm Body { get { return this["Body"].Convert<RptBodyElm>(); } }
    }

    public class RptDataElm : ElmBase<RptDataElm>
    { }

    public class RptParaElm : ElmBase<RptParaElm>
    { }

    public class RptHeadElm : ElmBase<RptHeadElm>
    { }

    public class RptBodyElm : ElmBase<RptBodyElm>
    { }
}
