namespace lanbenia.wpfbase.controls.icon
{
    /// <summary>
    /// The icons a view model can ask its view to show.
    /// </summary>
    public enum IconKind
    {
        InformationOutline
    }
}
