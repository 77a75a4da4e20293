using Avalonia.Headless.XUnit;
using Xunit;

namespace Renrozo.Tests;

public class FileRecognitionTests
{
    private static string Tagged(string name, byte[] wav, string? title, string? artist, string? composer)
    {
        var path = Path.Combine(TestApp.DataFolder, name + ".wav");
        File.WriteAllBytes(path, wav);
        if (title != null)
        {
            using var file = TagLib.File.Create(path);
            file.Tag.Title = title;
            file.Tag.Performers = [artist!];
            if (composer != null)
                file.Tag.Composers = [composer];
            file.Save();
        }
        return path;
    }

    [AvaloniaFact]
    public async Task TaggedFilesAreReadAndAnUntaggedCatalogueSongIsRecognised()
    {
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            LiveRecognitionTests.AddToCatalogue("f", LiveRecognitionTests.Tones([820, 410, 1230], 60), "Terzo Tempo", "Gli Archi", "Rita Corda");
            var files = new List<string>
            {
                Tagged("uno", LiveRecognitionTests.Tones([500], 40), "Primo Brano", "Uno", "Compositore Uno"),
                Tagged("due", LiveRecognitionTests.Tones([600], 40), "Secondo Brano", "Due", "Compositore Due"),
                Tagged("tre", LiveRecognitionTests.Tones([820, 410, 1230], 60, from: 1), null, null, null),
            };
            var controller = new 뙉.똵();
            await controller.뙍(files);
            for (var i = 0; i < 300 && controller.뙉().Count < 3; i++)
                await Task.Delay(100);
            Assert.Equal(["Primo Brano|File", "Secondo Brano|File", "Terzo Tempo|File"],
                controller.뙉().Select(s => $"{s.TrackTitle}|{s.SongInsertType}").Order());
        }
        finally
        {
            window.Close();
            await TestApp.SignOutAsync();
        }
    }
}
