/*
 * Message object that carries an AreaType in its settable Type property.
 */
namespace lanbenia.pnds.viewmodel.application; 
public class OpenAreaMessage
{
    public AreaType Type { get; set; }

    public OpenAreaMessage() { }
}
