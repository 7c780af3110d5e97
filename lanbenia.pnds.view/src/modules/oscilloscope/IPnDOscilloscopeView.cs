namespace lanbenia.pnds.view.modules.oscilloscope
{
    /// <summary>
    /// One plot of the oscilloscope, as its container sees it.
    /// </summary>
    internal interface IPnDOscilloscopeView
    {
    }
}
