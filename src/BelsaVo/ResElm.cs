/*
 * Wraps one resource element of a resource list and resolves its key, file locations and kind from
 * the element's attributes and its parent. GblRes2.Is使用新资源方式 decides which attribute holds the RID
 * and where the prefix comes from. The three Is… properties classify the entry by its Path
 * attribute, and FullXmPath chooses a location from that classification.
 */
using System.IO;
using BelsaVo.Wf;

namespace BelsaVo 
{ 
public class ResElm : RootElm<ResElm>
{
	public ResElm(Builder bb) : base(bb) { }
	public const string SolutionPath = @"D:\P15\";

	public Res8 RID 
	{
		get { return (Res8) ( GblRes2.Is使用新资源方式 ? Attr("Rid") : Attr("RID") ); }
	}

	public string Prefix 
	{
		get { return GblRes2.Is使用新资源方式 ? Parent.Name : Parent.Attr("Prefix"); }
	}

	public string XmPath 
	{
		get { return Attr("Path"); }
	}

	public string Comment 
	{
		get { return Attr("Comment"); }
	}

	public static implicit operator ResKey(ResElm re) 
	{
		return new ResKey(re.Prefix, re.Name);
	}

	/// <summary>
	/// Client resources, which have no Path, are found by RID file name in Ad.Common8Path. Paths
	/// starting with Z:\ are used as given. Any other path is resolved under SolutionPath.
	/// </summary>
	public string FullXmPath
	{
		get 
		{ 
			if ( Is客户资源 )
				return Path.Combine(Ad.Common8Path, RID.FileName);
			if ( Is程序资源 )
				return Path.Combine(XmPath, Name + "." + RID.FileExt);
			return Path.Combine(SolutionPath + XmPath, Name + "." + RID.FileExt);
		}
	}

	public string FullPath
	{
		get { return Path.Combine(Ad.Common8Path, ((string)RID) + "." + RID.FileExt); }
	}

	public bool Is客户资源
	{
		get { return XmPath == null; }
	}

	public bool Is程序资源
	{
		get 
		{ 
			return !Is客户资源 && XmPath.StartsWith(@"Z:\");
		}
	}

	public bool Is配置资源
	{
		get { return !Is客户资源 && !Is程序资源 && XmPath.Contains("Config"); }
	}

	public bool Match(ResKey rk)
	{
		Gbl.Assert( !rk.IsMultiple );
		// A null prefix in the key matches any prefix, so only the name must agree.
		return Name == rk.Name && (rk.Prefix == null || rk.Prefix == Prefix);
	}

	public string ReadText()
	{
		return File.ReadAllText(FullPath);
	}

	public byte[] ReadBytes()
	{
		return File.ReadAllBytes(FullPath);
	}

	public override string ToString()
	{
		return Prefix +"."+ Name;
	}
}
}
