namespace lanbenia.pnds.service.project
{
    /// <summary>
    /// The oscilloscope service's sampling state.
    /// </summary>
    public enum OscilloscopeServiceState
    {
        Inactive,
        Activating,
        Ready,
        Started,
        Running,
    }
}
