using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.settings;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.usermanagement;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using Microsoft.Extensions.DependencyInjection;

namespace lanbenia.pnds.tests.service;

// Each of these replaces IocHandler's one container, so they run one after another.
[Collection("IocHandler container")]
public class DocumentViewerServiceTests
{
    [Fact]
    public void AWordDocumentOfTheDocumentFolderIsShownAsHtml()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            using (var document = WordprocessingDocument.Create(Path.Combine(folder, "manual.docx"), WordprocessingDocumentType.Document))
            {
                document.AddMainDocumentPart().Document = new Document(new Body(
                    new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = "Heading1" }), new Run(new Text("Wiring & setup"))),
                    new Paragraph(new Run(new Text("Connect the ") { Space = SpaceProcessingModeValues.Preserve }),
                        new Run(new RunProperties(new Bold()), new Text("motor cable")))));
            }

            var settings = new SettingsService(Path.Combine(folder, "settings.json"));
            settings[SettingsOptionKeys.DocumentPath] = folder;
            // The service takes the project service from the container while it is built (the
            // communication service, which builds a WPF timer, is left out: no system is attached).
            IocHandler.Instance.ServiceProvider = new ServiceCollection()
                .AddSingleton<IDialogMessage, DialogMessageService>()
                .AddSingleton<IProjectService>(new ProjectService(null, new JsonFilePersistenceService(), new ObjectDictionaryService(), new UserLevelService()))
                .BuildServiceProvider();
            using var service = new DocumentViewerService(settings);

            // As the viewer does: the system's document is chosen, then loaded once the viewer shows.
            Assert.True(service.SetLocalDocumentName("manual.docx"));
            service.NotifyVisibilityOfUC(true);

            string html = File.ReadAllText(service.LocalTemporaryPathToDocument);
            Assert.Contains("<h1>Wiring &amp; setup</h1>", html);
            Assert.Contains("<p>Connect the <strong>motor cable</strong></p>", html);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
