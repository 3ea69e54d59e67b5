using System.IO;
using Xunit;

namespace StuntmanLauncher.Tests;

public sealed class ConfigFileTests : IDisposable
{
    private readonly string dir_ = Directory.CreateTempSubdirectory("stuntman-config-").FullName;

    public void Dispose() => Directory.Delete(dir_, true);

    private string Write(params string[] lines)
    {
        string path = Path.Combine(dir_, "stuntman.toml");
        File.WriteAllLines(path, lines);
        return path;
    }

    [Fact]
    public void EditsKeepCommentsTablesAndUnknownKeys()
    {
        string path = Write(
            "# my settings",
            "log_file = false",
            "fov = 90 # degrees",
            "unknown_key = \"kept\"",
            "",
            "[input]",
            "log_file = true");

        var cfg = new ConfigFile(path);
        cfg.Set("log_file", true);
        cfg.Remove("fov");
        cfg.Set("new_key", 3);
        cfg.Save();
        cfg.Save();

        Assert.Equal(new[]
        {
            "# my settings",
            "log_file = true",
            "unknown_key = \"kept\"",
            "",
            "new_key = 3",
            "[input]",
            "log_file = true",
        }, File.ReadAllLines(path));
    }

    [Fact]
    public void ValuesReadBackAsWritten()
    {
        var cfg = new ConfigFile(Write("fps = 60 # cap", "scale = 1.5", "[video]", "hidden = 1"));
        cfg.SetString("user_data_root", @"C:\Games\""quoted""");
        cfg.Save();
        cfg.Save();

        var again = new ConfigFile(cfg.Path);
        Assert.Equal(@"C:\Games\""quoted""", again.GetRaw("user_data_root"));
        Assert.Equal(60, again.GetInt("fps"));
        Assert.Equal(1.5, again.GetDouble("scale"));
        Assert.Null(again.GetBool("fps"));
        // Keys under a table belong to that table, not to the launcher's root table.
        Assert.Null(again.GetRaw("hidden"));
        Assert.Single(File.ReadAllLines(cfg.Path), l => l.StartsWith("# Stuntman: Ignition settings"));
    }

    [Fact]
    public void UserFolderHonoursTheOverride()
    {
        var cfg = new ConfigFile(Write("user_data_root = \"D:\\\\Saves\""));
        Assert.Equal(@"D:\Saves", GamePaths.UserFolder(cfg));

        cfg.SetString("user_data_root", "");
        string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        Assert.Equal(Path.Combine(documents, "stuntman"), GamePaths.UserFolder(cfg));
    }
}
