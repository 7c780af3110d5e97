namespace lanbenia.wpfbase.interfaces
{
    /// <summary>
    /// A container that objects can be placed in.
    /// </summary>
    public interface IObjectsContainer
    {
        void PlaceObjectInContainer(IContainedObject containedObject);
    }
}
