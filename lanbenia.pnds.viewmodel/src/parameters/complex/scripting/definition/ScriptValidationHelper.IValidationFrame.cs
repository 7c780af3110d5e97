namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.definition;

public static partial class ScriptValidationHelper
{
    /// <summary>
    /// One level of the explicit stack that the validation walks instead of recursing: an element
    /// list or the cases of a switch.
    /// </summary>
    private interface IValidationFrame
    {
    }
}
