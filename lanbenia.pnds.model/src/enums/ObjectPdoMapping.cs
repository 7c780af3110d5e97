namespace lanbenia.pnds.model.enums;

/// <summary>
/// Whether an object dictionary entry can be mapped into a receive PDO, a transmit PDO, both or
/// none (the XML's pdoMapping text: no, RX, TX, both).
/// </summary>
public enum ObjectPdoMapping
{
    NOTMAPPABLE,
    Rx,
    Tx,
    Both,
}
