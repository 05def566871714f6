/*
 * Callbacks a sequence handler receives: OnInit with its SeqMng, OnInva, and OnNext.
 */
using BelsaVo.Sgf;

namespace BelsaVo.Sgf
{
    public interface ISeqMng
    {
        void OnInit(SeqMng mng);

        void OnInva(InvaOpt opt);

        void OnNext(SgfNode next);
    }
}
