using lanbenia.pnds.model.od;
using lanbenia.services.nanolib;

namespace lanbenia.pnds.service.help;
public sealed class OscilloscopeConstants
{
    public const ushort MinInterval = 1;
    public const ushort MaxInterval = UInt16.MaxValue;
    public const ushort DefaultInterval = 50;

    // Duration in ms
    public const uint MinDuration = 1; // Minimum duration is 1ms
    /// <summary>
    /// 24 h = 24 * 3600 * 1000 = 86400000 ms.
    /// </summary>
    public const uint MaxDuration = 86400000; // Maximum duration is 24 hours in milliseconds
    public const uint DefaultDuration = 60000; // Default duration is 1 minute in milliseconds

    /// <summary>
    /// Object-dictionary entry read to tell which motion-test step is running.
    /// </summary>
    public static readonly ODAddress MotionTestActiveStepODEntry = new(OdAddress.NanoJOutputs_x2500_x20.Index, OdAddress.NanoJOutputs_x2500_x20.SubIndex);
    public const uint MotionTestMaximumStepSupported = 32;

    public const string OscilloscopeFileExt = "osc";
    public const string OscilloscopesSubDirectory = "Oscilloscopes";
}
