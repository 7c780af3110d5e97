/*
 * Holds three display strings for one device error. ToString gives Number with Class in brackets,
 * then Code on a second line after CRLF.
 */
namespace lanbenia.pnds.service.device.errors
{
    public class ErrorDescription
    {
        public string Number { get; set; } = string.Empty;

        public string Class { get; set; } = string.Empty;

        public string Code { get; set; } = string.Empty;

        public override string ToString()
        {
            return $"{Number} [{Class}]\r\nError group: {Code}";
        }
    }
}
