using System.Collections.Generic;
using lanbenia.pnds.model.project.about;
using lanbenia.pnds.service.files.objects;

namespace lanbenia.pnds.service.about;

/// <summary>
/// Backs the about dialog; callers can show the list as returned because hidden components are
/// already filtered out.
/// </summary>
public interface IApplicationInformationService
{
    /// <summary>Loads application components for the about dialog.
    /// Components with <see cref="ApplicationComponentInformation.ShowInAbout"/>
    /// set to <c>false</c> MUST NOT be included in the returned list.
    /// </summary>
    List<ApplicationComponentInformation> LoadComponents();

    /// <summary>Returns release info items (possibly empty if cloud is unavailable).</summary>
    Task<List<ReleaseInfo>> LoadReleaseInfos();
}
