/*
 * Adds drawing to ActionManagement: subclasses paint through the Graphics shared by all JvgElm
 * instances, and the empty OnUpdate lets subclasses that only draw ignore time.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace BelsaVo.Svg
{
	public abstract class DisplayManagement : ActionManagement
	{
        public abstract void OnDraw();

        protected static Graphics Gr { get { return JvgElm.Gr; } }

		public DisplayManagement(JvgElm comp, float totalSecond, Action callback)
			: base(comp, totalSecond, callback)
		{
		}

        protected override void OnUpdate(float elapsed)
        {
        }

        public override string ToString()
        {
            return base.ToString() + ",Duration=" + Gbl.ToStr2(Duration) + "/" + Gbl.ToStr2(TotalSecond);
        }
	}
}
