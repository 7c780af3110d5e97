using System.Xml.Serialization;
using lanbenia.pnds.model.can;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.system;
using lanbenia.pnds.service.criteria;
using lanbenia.pnds.service.device;
using lanbenia.pnds.service.nanoj;
using lanbenia.pnds.service.od.data;
using lanbenia.pnds.service.od.device;
using lanbenia.pnds.service.od.interfaces;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.facility;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.techbase.interfaces;

namespace lanbenia.pnds.service.tree.interfaces;

/// <summary>
/// The payload raised when a system device connects or disconnects.
/// </summary>
public class SystemConnectionChangedEventArgs
{
    public SystemConnectionChangedEventArgs()
    {
    }

    public ISystemDevice Device { get; set; }

    /// <summary>
    /// True when the device is connected and false when it has disconnected.
    /// </summary>
    public bool Connected { get; set; }
}
