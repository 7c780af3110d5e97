namespace lanbenia.pnds.model.enums;

/// <summary>
/// Where a channel is drawn: in view 1 to 3 (values 1 to 3), or on the axis of another channel.
/// BindToOtherChannel is the request to bind, IsBoundToAnotherChannel the stored state.
/// </summary>
public enum OscilloscopeChannelBinding : byte
{
    View1 = 1,
    View2 = 2,
    View3 = 3,
    BindToOtherChannel = 4,
    IsBoundToAnotherChannel = 5
}
