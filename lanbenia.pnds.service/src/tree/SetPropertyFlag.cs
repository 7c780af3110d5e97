namespace lanbenia.pnds.service.tree
{
    /// <summary>
    /// This enum controls when OnPropertyChanged() is executed.
    /// </summary>
    public enum SetPropertyFlag
    {
        /// <summary>
        /// Dont call OnPropertyChanged() (dont care about it)
        /// </summary>
        DontOnPropertyChanged               = 0,

        /// <summary>
        /// Call OnPropertyChanged asynchronously
        /// </summary>
        OnPropertyChanged                   = 1,

        /// <summary>
        /// Call OnPropertyChanged synchronously
        /// </summary>
        SynchronousOnPropertyChanged        = 3,

        /// <summary>
        /// Call OnPropertyChanged at once with no property name, so every binding of the object reads again
        /// </summary>
        RaiseEventWithNullArgument          = 4,
    };
}
