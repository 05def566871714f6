/*
 * Contract for a layer with settable visibility that receives IDownloadPercent progress updates.
 */
using BelsaVo.Svg;

namespace BelsaVo
{
    public interface IQueryingLayer
    {
        bool Visible { get; set; }
        void On下载进度改变(IDownloadPercent resList);
    }
}
