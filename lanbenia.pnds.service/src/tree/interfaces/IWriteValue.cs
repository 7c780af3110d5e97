namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// Command handlers for a single device value. Reading and writing go to the connected device,
    /// so callers should expect them to depend on the connection state.
    /// </summary>
    public interface IWriteValue
    {
        /// <summary>
        /// Write a value to the device.
        /// </summary>
        void OnWriteValueCommand();
        /// <summary>
        /// Read a value from the device.
        /// </summary>
        void OnReadValueCommand();
        /// <summary>
        /// Check value validation in the device.
        /// </summary>
        void OnValidationCheckCommand();
        /// <summary>
        /// Perform a action when unvalidate.
        /// </summary>
        void OnUnValidationCheckCommand();
    }
}
