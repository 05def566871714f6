/*
 * Four checkbox states; None is zero, distinct from Unchecked, and the default.
 */
namespace BelsaVo.Wf
{
    public enum CheckBoxState
    {
        None,
        Unchecked,
        Checked,
        Indeterminate,
    }
}
