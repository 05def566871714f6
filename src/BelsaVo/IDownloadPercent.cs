namespace BelsaVo
{
    /// <summary>
    /// 下载进度（交给 ILoading 显示）
    /// </summary>
    public interface IDownloadPercent { }
}
