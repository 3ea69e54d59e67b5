using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace StuntmanLauncher;

/// <summary>One save section, summed across every title folder that holds it.</summary>
public sealed record SaveSection(string Folder, int Files, long Bytes, DateTime? LastWrite);

public sealed record ReplayFile(string Path, string Name, long Bytes, DateTime LastWrite);

public sealed record BackupFile(string Path, DateTime Created, long Bytes);

/// <summary>
/// Backup, restore, and wipe Stuntman's saves.
///
/// Three things under the user folder:
///  - &lt;profile&gt;\545107F4            the title's save folder in each user profile.
///  - achievements\545107F4.toml      the achievements unlock file, SEPARATE from the
///                                    profiles, so deleting saves leaves it in place.
///  - &lt;profile&gt;\545107F4\00000001\Save Data\replays   watchable .rep replays.
/// </summary>
public static partial class SaveManager
{
    private const string Title = GamePaths.TitleId;

    /// <summary>User profile folders are named with 16 hex digits.</summary>
    [GeneratedRegex("^[0-9A-Fa-f]{16}$")]
    private static partial Regex ProfileName();

    public static string BackupFolder(string user) => Path.Combine(user, "backups");

    private static string UnlockFile(string user) => Path.Combine(user, "achievements", $"{Title}.toml");

    /// <summary>Every title folder across all user profiles.</summary>
    public static List<string> TitleFolders(string user)
    {
        if (!Directory.Exists(user)) return new List<string>();
        return Directory.GetDirectories(user)
            .Where(d => ProfileName().IsMatch(Path.GetFileName(d)))
            .Select(d => Path.Combine(d, Title))
            .Where(Directory.Exists)
            .ToList();
    }

    private static IEnumerable<string> SaveDataFolders(string user) =>
        TitleFolders(user).Select(t => Path.Combine(t, "00000001", "Save Data")).Where(Directory.Exists);

    public static bool HasSaves(string user) => SaveDataFolders(user).Any();

    /// <summary>Each save section, summed across every user profile holding it.</summary>
    public static List<SaveSection> Sections(string user)
    {
        // Keyed by section folder name, so one section found in several profiles is merged into a
        // single total.
        var acc = new Dictionary<string, SaveSection>();
        foreach (var saveData in SaveDataFolders(user))
            foreach (var section in Directory.GetDirectories(saveData))
            {
                var files = new DirectoryInfo(section).GetFiles("*", SearchOption.AllDirectories);
                // Max throws on an empty sequence, so a section with no files gets a null time
                // instead.
                var last = files.Length > 0 ? files.Max(f => f.LastWriteTime) : (DateTime?)null;
                var name = Path.GetFileName(section);
                acc.TryGetValue(name, out var prev);
                acc[name] = new SaveSection(name,
                    (prev?.Files ?? 0) + files.Length,
                    (prev?.Bytes ?? 0) + files.Sum(f => f.Length),
                    Max(prev?.LastWrite, last));
            }
        return acc.Values.ToList();
    }

    /// <summary>
    /// Null counts as older than any date; two nulls give null.
    /// </summary>
    private static DateTime? Max(DateTime? a, DateTime? b) => a is null || (b is not null && b > a) ? b : a;

    public static List<ReplayFile> Replays(string user) =>
        SaveDataFolders(user)
            .Select(d => Path.Combine(d, "replays"))
            .Where(Directory.Exists)
            .SelectMany(d => new DirectoryInfo(d).GetFiles("*.rep"))
            .OrderByDescending(f => f.LastWriteTime)
            .Select(f => new ReplayFile(f.FullName, Path.GetFileNameWithoutExtension(f.Name), f.Length, f.LastWriteTime))
            .ToList();

    public static List<BackupFile> Backups(string user)
    {
        var folder = BackupFolder(user);
        if (!Directory.Exists(folder)) return new List<BackupFile>();
        return new DirectoryInfo(folder).GetFiles("*.zip")
            .OrderByDescending(f => f.CreationTime)
            .Select(f => new BackupFile(f.FullName, f.CreationTime, f.Length))
            .ToList();
    }

    /// <summary>Zip the saves and the unlock file into the backup folder. Null when there is nothing.</summary>
    public static string? Backup(string user, string label = "")
    {
        var titleFolders = TitleFolders(user);
        var unlock = UnlockFile(user);
        // Returns null only when no profile has the title folder and there is no unlock file.
        if (titleFolders.Count == 0 && !File.Exists(unlock)) return null;

        Directory.CreateDirectory(BackupFolder(user));
        // The time uses dots because ':' is not allowed in Windows file names. The label follows
        // the time directly, so any separator must be part of it. Create mode fails if the file
        // already exists.
        var name = $"Stuntman {DateTime.Now:yyyy-MM-dd HH.mm.ss}{label}.zip";
        var zip = Path.Combine(BackupFolder(user), name);

        // Entries are stored relative to the user folder, so the same paths can be
        // written straight back when restoring.
        using var archive = ZipFile.Open(zip, ZipArchiveMode.Create);
        foreach (var folder in titleFolders)
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                archive.CreateEntryFromFile(file, Path.GetRelativePath(user, file).Replace('\\', '/'));
        if (File.Exists(unlock))
            archive.CreateEntryFromFile(unlock, Path.GetRelativePath(user, unlock).Replace('\\', '/'));
        return zip;
    }

    /// <summary>Delete every save in every user profile. Achievements are separate: see DeleteAchievements.</summary>
    public static void DeleteSaves(string user)
    {
        // Recursive, so replays inside the title folders go too.
        foreach (var folder in TitleFolders(user)) Directory.Delete(folder, true);
    }

    /// <summary>Delete only the achievements unlock file.</summary>
    public static void DeleteAchievements(string user)
    {
        var unlock = UnlockFile(user);
        if (File.Exists(unlock)) File.Delete(unlock);
    }

    /// <summary>Replace the saves entirely with what a backup holds.</summary>
    public static void Restore(string user, string zipPath)
    {
        // The archive is opened before saves and the unlock file are removed, so an unreadable
        // backup leaves them in place.
        using var archive = ZipFile.OpenRead(zipPath);
        DeleteSaves(user);
        DeleteAchievements(user);
        // The trailing separator stops a sibling folder that shares the prefix, such as the user
        // path followed by more characters, from passing the check below.
        var root = Path.GetFullPath(user) + Path.DirectorySeparatorChar;
        foreach (var entry in archive.Entries)
        {
            if (string.IsNullOrEmpty(entry.Name)) continue;                       // directory marker
            var target = Path.GetFullPath(Path.Combine(user, entry.FullName));    // guard against ../ in the archive
            if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase)) continue;
            // Archives need not hold directory entries, so each file's folder is created here.
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            entry.ExtractToFile(target, overwrite: true);
        }
    }
}
