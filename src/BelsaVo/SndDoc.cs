/*
 * Holds a page's sounds: the click effect and reading aloud are passed to delegates on Svg.Gbl,
 * and characters are kept in a collection keyed by name.
 */
using System;

namespace BelsaVo
{
    /// <summary>
    /// 页面的声音：点击音效、角色和朗读，由 Svg.Gbl 的声音接口播放
    /// </summary>
    public class SndDoc
    {
        public class EffectSnd
        {
            /// <summary>
            /// Does nothing when no click-effect handler is set.
            /// </summary>
            public void Click() => Svg.Gbl.PlayMouseClickEffect?.Invoke();
        }
        public EffectSnd Effect { get; } = new EffectSnd();
        public NameCollection<ICharactor> Charactors { get; } = new NameCollection<ICharactor>();
        public void Speak(string text, Action callback) => Svg.Gbl.Speak(text, callback);
    }
}
