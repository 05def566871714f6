/*
 * Wraps one sound loaded from a Res8 entry's full path; disposing releases it.
 */
using System;
using BelsaVo.Wf;

namespace BelsaVo
{
    /// <summary>一个声音资源：由 Res8 资源文件载入的声音。</summary>
    public class ResSndItem : IDisposable
    {
        public SoundItem Data { get; set; }

        public void ConstructRid(Res8 r8) => Data = SoundItem.Load(r8.FullPath);

        public void Dispose() => Data?.Dispose();
    }
}
