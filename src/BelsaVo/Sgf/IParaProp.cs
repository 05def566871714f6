/*
 * Contract for properties that adjust from SgfParas and produce a string from them.
 */
namespace BelsaVo.Sgf
{
    public interface IParaProp
    {
        void AdjustByPara(SgfParas paras);

        string GetSgfText(SgfParas paras);
    }
}
