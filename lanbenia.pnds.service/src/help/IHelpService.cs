/*
 * Looks up help by topic or by OD index and subindex, keeps a history that can be stepped back
 * through, and takes help-file updates from a stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.help;

public interface IHelpService
{
    bool AutoRefreshHelp { get; set; }
    HelpInfo CurrentHelpInfo { get; set; }
    List<HelpInfo> History { get; set; }
    string GetOdDescription(int index, int subindex = 0);
    Task UpdateHelpFile(Stream stream);
    string LoadHelpTopic(string topic);
    /// <summary>
    /// Steps back one entry unless a larger count is given.
    /// </summary>
    string HistoryMoveBack(int count = 1);
    string LoadHelpTopic(int index, int subindex);
}
