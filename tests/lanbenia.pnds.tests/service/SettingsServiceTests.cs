/*
 * Changes an option of a settings service backed by a temporary JSON file while a recipient
 * listens on the default WeakReferenceMessenger for int-typed change messages. It then checks that
 * one message arrived, that a fresh service reads the value from the file, and that an unknown key
 * throws.
 */
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.service.settings;

namespace lanbenia.pnds.tests.service;

public class SettingsServiceTests
{
    /// <summary>
    /// Records the key and value of each int change message in the order they arrive.
    /// </summary>
    public sealed class Recipient : IRecipient<SettingsOptionChangedMessage<int>>
    {
        public List<(string, int)> Received { get; } = new();

        public void Receive(SettingsOptionChangedMessage<int> message) => Received.Add((message.Key, message.Value));
    }

    [Fact]
    public void AChangedOptionIsSentAsItsTypeAndKeptInTheSettingsFile()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        try
        {
            var service = new SettingsService(file);
            Assert.Equal(200, service[SettingsOptionKeys.PollingInterval]);

            var recipient = new Recipient();
            WeakReferenceMessenger.Default.Register<SettingsOptionChangedMessage<int>>(recipient);
            service.UpdateSettings(new Dictionary<string, object> { { SettingsOptionKeys.PollingInterval, 500 } });
            // This writes the same 500 that UpdateSettings already set; a second message here
            // would leave two entries in Received.
            service[SettingsOptionKeys.PollingInterval] = 500;
            // Unregistering keeps the shared default messenger from delivering later messages to
            // this recipient.
            WeakReferenceMessenger.Default.UnregisterAll(recipient);

            // Only the real change is sent; a new service reads the value back from the file.
            Assert.Equal(new[] { (SettingsOptionKeys.PollingInterval, 500) }, recipient.Received);
            Assert.Equal(500, new SettingsService(file)[SettingsOptionKeys.PollingInterval]);
            Assert.Throws<ArgumentException>(() => service["NoSuchOption"]);
        }
        finally
        {
            File.Delete(file);
        }
    }
}
