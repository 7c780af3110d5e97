/*
 * Holds one public compile-time constant, a tick-label limit of 11.
 */
using lanbenia.pnds.viewmodel.modules.oscilloscope;

namespace lanbenia.pnds.view.modules.oscilloscope
{
    public static class PndOscDataAxisContainerConstants
    {
        public const int _MAX_TICK_LABELS = 11;
    }
}
