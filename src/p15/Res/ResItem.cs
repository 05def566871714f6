/*
 * Defines an abstract resource item that a ResService holds as its container, identified by Rid.
 * Dispose only raises Disposed, and the explicit IComponent name is always null. ResBmpItem loads
 * its Bitmap from a file path through Image.FromFile.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;

namespace BelsaVo 
{ 
/// <summary>
/// 资源项。
/// 资源项的销毁由资源服务通过关系树进行外部控制，调用Dispose基本上无效。
/// 枚举控件所有资源时，即使用资源字段顺序，要优于关系树顺序，因为前者效率较高。
/// </summary>
public abstract class ResItem : IComponent<ResService> {
	public abstract void ConstructRk( ResKey rk );
	public abstract void ConstructRid( Res8 rid );

	ISite IComponent.Site { get; set; }

	public Res8 Rid { get; set; }

	string IComponent<ResService>.Name { get { return null; } }

	public ResService Cntr { get; set; }

	public virtual void Dispose( )
	{
		if ( Disposed != null )
			Disposed( this, EventArgs.Empty );
	}

	public event EventHandler Disposed;
}

public class ResBmpItem : ResItem<Bitmap>
{
	protected override Bitmap Load( string path )
	{
		// Image.FromFile returns an Image, so the cast throws if the file decodes to a non-Bitmap
		// image such as a metafile.
		return (Bitmap) Image.FromFile( path );
	}
}
}
