/*
 * Element type whose Save always throws, refusing to persist configuration.
 */
using System;

namespace BelsaVo
{
    public class AdElm : ElmBase<AdElm>
    {
        public void Save()
        {
            throw new Exception("服务类无法保存配置信息");
        }
    }
}
