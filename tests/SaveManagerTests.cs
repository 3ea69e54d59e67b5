using System.IO;
using System.IO.Compression;
using Xunit;

namespace StuntmanLauncher.Tests;

/// <summary>A user folder with two profiles, as the game leaves it.</summary>
public sealed class SaveManagerTests : IDisposable
{
    // The user folder sits in a folder of its own, so a file that escapes it is still cleaned up.
    private readonly string root_ = Directory.CreateTempSubdirectory("stuntman-user-").FullName;
    private readonly string user_;

    public SaveManagerTests() => user_ = Path.Combine(root_, "user");

    public void Dispose() => Directory.Delete(root_, true);

    private void Write(string relative, string text)
    {
        string path = Path.Combine(user_, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    private void MakeSaves()
    {
        foreach (string profile in new[] { "E000000000000001", "e000000000000002" })
        {
            Write($"{profile}/545107F4/00000001/Save Data/CareerData/career.sav", profile);
            Write($"{profile}/545107F4/00000001/Save Data/replays/{profile}.rep", "replay");
        }
        Write("achievements/545107F4.toml", "unlocked = [1]");
        Write("NotAProfile/545107F4/00000001/Save Data/CareerData/ignored.sav", "x");
    }

    private Dictionary<string, string> Snapshot() =>
        Directory.GetFiles(user_, "*", SearchOption.AllDirectories)
            .Where(f => !f.StartsWith(SaveManager.BackupFolder(user_)))
            .ToDictionary(f => Path.GetRelativePath(user_, f), File.ReadAllText);

    [Fact]
    public void SectionsMergeProfilesAndListReplays()
    {
        MakeSaves();
        Assert.True(SaveManager.HasSaves(user_));
        SaveSection career = Assert.Single(SaveManager.Sections(user_), s => s.Folder == "CareerData");
        Assert.Equal(2, career.Files);
        Assert.NotNull(career.LastWrite);
        Assert.Equal(2, SaveManager.Replays(user_).Count);
    }

    [Fact]
    public void BackupDeleteRestoreBringsBackTheSameFiles()
    {
        MakeSaves();
        var before = Snapshot();
        string zip = SaveManager.Backup(user_, " auto")!;
        Assert.EndsWith(" auto.zip", zip);
        Assert.Equal(zip, Assert.Single(SaveManager.Backups(user_)).Path);

        // A backup that is no archive changes nothing.
        string broken = Path.Combine(root_, "broken.zip");
        File.WriteAllText(broken, "not a zip");
        Assert.ThrowsAny<InvalidDataException>(() => SaveManager.Restore(user_, broken));
        Assert.Equal(before, Snapshot());

        SaveManager.DeleteSaves(user_);
        SaveManager.DeleteAchievements(user_);
        Assert.False(SaveManager.HasSaves(user_));
        Assert.False(File.Exists(Path.Combine(user_, "achievements", "545107F4.toml")));

        SaveManager.Restore(user_, zip);
        Assert.Equal(before, Snapshot());
    }

    [Fact]
    public void RestoreWritesNothingOutsideTheUserFolder()
    {
        string zip = Path.Combine(root_, "evil.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            using (var writer = new StreamWriter(archive.CreateEntry("../escaped.txt").Open())) writer.Write("x");
            using (var writer = new StreamWriter(archive.CreateEntry("E000000000000001/545107F4/a.sav").Open())) writer.Write("y");
        }

        SaveManager.Restore(user_, zip);
        Assert.False(File.Exists(Path.Combine(root_, "escaped.txt")));
        Assert.True(File.Exists(Path.Combine(user_, "E000000000000001", "545107F4", "a.sav")));
    }

    [Fact]
    public void BackupOfNothingIsNull()
    {
        Write("NotAProfile/545107F4/file", "x");
        Assert.Null(SaveManager.Backup(user_));
        Assert.Empty(SaveManager.Backups(user_));
    }
}
