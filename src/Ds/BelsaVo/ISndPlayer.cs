/*
 * Sound player contract with read-only state and transport controls, plus Play and PlayText, whose
 * optional callback defaults to null.
 */
using System;

namespace BelsaVo
{
    public interface ISndPlayer
    {
        SoundItem Snd { get; }
        bool IsPlaying { get; }
        bool IsPaused { get; }
        void Stop();
        void Pause();
        void Resume();
        void Mute();
        void Play(ResSndItem sndItem, Action action = null);
        void PlayText(string txt, Action callback = null);
    }
}
