/*
 * Provides XML document types used as message packets. GsDoc adds a free Tag and per-element extra
 * data. PkDoc adds an optional binary payload and takes its command name from the root element.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;

namespace BelsaVo
{
	public class PkList<T> : PkElm
	where T : PkElm, new()
	{
		public PkList()
		{
		}
	}

	public class GsDoc : XmlDocument
	{
		public object Tag;

		public Dictionary<XmlElement, object> ExtDatas = new Dictionary<XmlElement, object>();

		public GsDoc()
		{
		}
	}

	public class PkDoc : GsDoc
	{
		public byte[] BinaryData;

		public string Cmd
		{
			get
			{
				return base.DocumentElement.Name;
			}
		}

		/// <summary>
		/// A null payload and a zero-length payload both count as having no data, and
		/// TotalDataBytes reports 0 in both cases.
		/// </summary>
		public bool HasBinaryData
		{
			get
			{
				if (this.BinaryData == null)
				{
					return false;
				}
				return (int)this.BinaryData.Length > 0;
			}
		}

		public int TotalDataBytes
		{
			get
			{
				if (this.BinaryData == null)
				{
					return 0;
				}
				return (int)this.BinaryData.Length;
			}
		}

		public PkDoc()
		{
		}
	}
}
