/*
 * Release details: version, optional date, description, zip and installer links, release notes and
 * user manuals; those lists start null.
 */
using System;
using System.Collections.Generic;

namespace lanbenia.pnds.service.files.objects;

public class ReleaseInfo
{
    public object Id { get; set; }
    public string Version { get; set; }
    public DateTime? ReleaseDate { get; set; }
    public string Description { get; set; }
    public string ZipUrl { get; set; }
    public string InstallerUrl { get; set; }
    public List<ReleaseNote> ReleaseNotes { get; set; }
    public List<UserManual> UserManuals { get; set; }
}
