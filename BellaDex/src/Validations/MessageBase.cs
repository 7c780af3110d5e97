namespace LanbeniaPnDsValidations.Enums
{
    /// <summary>
    /// A message shown to the user, with its description.
    /// </summary>
    public class MessageBase
    {
        public string Description { get; set; }
    }
}
