// Part of the replacement for the Mammoth package (see DocumentConverter.cs): the conversion's
// result, of which DocumentViewerService reads Value.
namespace Mammoth
{
    /// <summary>
    /// The result of a conversion.
    /// </summary>
    public class Result<T>
    {
        public Result(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
