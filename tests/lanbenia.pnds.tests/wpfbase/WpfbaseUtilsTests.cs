using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using lanbenia.wpfbase.converters;
using lanbenia.wpfbase.utils;

namespace lanbenia.pnds.tests.wpfbase;

public class WpfbaseUtilsTests
{
    /// <summary>
    /// The comm service hands out its scanned devices this way; view models subscribe to it.
    /// </summary>
    [Fact]
    public void ReadOnlyCollectionReportsChangesOfTheCollectionItWraps()
    {
        var devices = new ObservableCollection<string>();
        var view = new ReadOnlyObservableCollectionWithEvents<string>(devices);
        var actions = new List<NotifyCollectionChangedAction>();
        view.CollectionChanged += (_, e) => actions.Add(e.Action);

        devices.Add("device 1");
        devices.Clear();

        Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Reset }, actions);
        Assert.Empty(view);
    }

    /// <summary>
    /// Colour ranges are stored as HTML colour text and read back, also from CSV lists, where
    /// unreadable text must give Color.Empty so the default colour stays.
    /// </summary>
    [Fact]
    public void HtmlColourTextReadsBackAndUnreadableTextGivesEmpty()
    {
        Color custom = Color.FromArgb(255, 18, 52, 86);
        Assert.Equal(custom.ToArgb(), ColorHtmlStringConverter.ConvertColorFromString(ColorTranslator.ToHtml(custom)).ToArgb());
        Assert.Equal(Color.Red.ToArgb(), ColorHtmlStringConverter.ConvertColorFromString("Red").ToArgb());

        Assert.Equal(Color.Empty, ColorHtmlStringConverter.ConvertColorFromString("no colour"));
        Assert.Equal(Color.Empty, ColorHtmlStringConverter.ConvertColorFromString(""));
    }
}
