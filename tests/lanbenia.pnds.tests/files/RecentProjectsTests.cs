using lanbenia.pnds.core;
using lanbenia.pnds.model.files;
using lanbenia.pnds.service.files;

namespace lanbenia.pnds.tests.files;

public class RecentProjectsTests
{
    [Fact]
    public void RecentProjectsKeepTheNewestTenFirstAcrossRestarts()
    {
        if (File.Exists(AppConfig.Paths.MetadataFile)) File.Delete(AppConfig.Paths.MetadataFile);
        string folder = Directory.CreateTempSubdirectory().FullName;
        var files = Enumerable.Range(1, 12).Select(i => Path.Combine(folder, $"p{i}.nprj")).ToList();
        files.ForEach(f => File.WriteAllText(f, "{}"));
        var service = new RecentProjectsManagementService();

        files.ForEach(f => service.AddRecentFile(new NprjFile { FilePath = f, ProjectName = Path.GetFileName(f) }));
        service.AddRecentFile(new NprjFile { FilePath = files[5], ProjectName = "p6" });
        File.Delete(files[11]);

        // Reopening p6 moved it to the front; p1 and p2 fell off the end.
        var expected = new[] { 5, 11, 10, 9, 8, 7, 6, 4, 3, 2 }.Select(i => files[i]).ToList();
        Assert.Equal(expected, service.GetRecentFiles().Select(f => f.FilePath));
        // A project deleted meanwhile is dropped when the list is read back.
        Assert.Equal(expected.Where(f => f != files[11]), new RecentProjectsManagementService().GetRecentFiles().Select(f => f.FilePath));
        Directory.Delete(folder, true);
    }
}
