using lanbenia.pnds.model.enums.console;

namespace lanbenia.pnds.model.console;
/// <summary>
/// Console Response
/// </summary>
public class ConsoleResponse
{
    /// <summary>
    /// Response type 
    /// </summary>
    public ConsoleResponseType Type {get; set;}

    /// <summary>
    /// Response text
    /// </summary>
    public string Text {get; set;}
}
