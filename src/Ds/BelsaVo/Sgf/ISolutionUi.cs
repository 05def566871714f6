/*
 * Two UI contracts for working a Seq. The base one exposes status, marks, speech and result hooks,
 * and the extended one also shows answer stones and keyed marks at XY points.
 */
using System;
using BelsaVo.Svg;
using BelsaVo.Svg.Wq;
using BelsaVo.Sgf.Wq;

namespace BelsaVo.Sgf
{
    public interface ISgfSolutionUi
    {
        SolutionBase.State Status { get; set; }

        BoardElmBase.MarkElm Marks { get; }

        void Speak(SpeakVerb v, string text, Action callback);
        void On做题完毕(bool success);
        void On超人应招();

        void ShowQuestion(Seq root);
        void Show成语内容(Seq root);
    }

    public interface ISgfSolutionUiWithAnswer : ISgfSolutionUi
    {
        void ShowAnswerStone(XY xy);
        void ShowAnswerMark(XY xy, string key);
    }
}
