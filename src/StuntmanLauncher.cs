/*
 * Reads Xbox disc images and drives a seven-step game install around them. XisoReader opens the
 * image, finds the partition that holds the media magic, and walks its directory trees into a flat
 * Entries list; callers then look up default.xex to check its title ID, or copy every file out.
 * Installer runs the InstallStep values in order, each through RunStepAsync: it checks the disc or
 * the installed files, gets the C++ Build Tools and Git, fetches the source at the launcher's
 * version tag, extracts the disc, builds with CMake, and finishes with shortcuts and cleanup. All
 * steps share one log file written under a lock, and every external command goes through RunAsync,
 * which sends its output to that log.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;

namespace StuntmanLauncher;

public sealed class XisoReader : IDisposable
{
    const int SectorSize = 2048;
    static readonly byte[] Magic = Encoding.ASCII.GetBytes("MICROSOFT*XBOX*MEDIA");
    /// <summary>
    /// The one stream every read goes through; each read sets Position first, so reads must not
    /// overlap.
    /// </summary>
    readonly FileStream file_;
    /// <summary>
    /// Byte offset of the partition in the image; sector numbers from the directory tables count
    /// from here.
    /// </summary>
    readonly long partition_;
    // Directory sectors already read, so a folder that points back at itself or a parent ends.
    readonly HashSet<uint> directories_ = new();
    /// <summary>
    /// Filled in walk order, so a directory entry comes before the entries inside it.
    /// </summary>
    public List<XisoEntry> Entries { get; } = new();
    public XisoReader(string path)
    {
        file_ = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 20);
        // When the constructor throws, no caller will ever call Dispose; the stream has to be
        // closed before throwing.
        try
        {
            // Tries each candidate offset in order and keeps the first whose magic matches; -1
            // means none did.
            partition_ = PartitionOffsets.FirstOrDefault(HasMagic, -1);
            if (partition_ < 0) throw new InvalidDataException("not an Xbox disc image");
            // The 28-byte header is the 20-byte magic followed by the root directory's sector at
            // byte 20 and its size at byte 24.
            byte[] header = Read(partition_ + 0x10000, 28);
            uint root_sector = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(20));
            uint root_size = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(24));
            ReadDirectory("", root_sector, root_size);
        }
        catch { file_.Dispose(); throw; }
    }
    bool HasMagic(long offset)
    {
        // A file too short to hold the magic is rejected here, so ReadExactly never runs past the
        // end and throws.
        if (offset + 0x10000 + Magic.Length > file_.Length) return false;
        return Read(offset + 0x10000, Magic.Length).AsSpan().SequenceEqual(Magic);
    }
    byte[] Read(long offset, int count)
    {
        byte[] b = new byte[count];
        file_.Position = offset;
        // ReadExactly throws EndOfStreamException rather than returning fewer bytes, so callers
        // always get count bytes.
        file_.ReadExactly(b);
        return b;
    }
    void ReadDirectory(string parent, uint sector, uint size)
    {
        // An empty directory has nothing to read, and a sector already walked is skipped so a
        // cycle ends.
        if (size == 0 || !directories_.Add(sector)) return;
        byte[] dir = Read(partition_ + (long)sector * SectorSize, (int)size);
        // The entries of one directory form a binary tree inside its table; an explicit stack
        // walks it, and seen stops a child link that points back.
        Stack<int> pending = new();
        HashSet<int> seen = new();
        pending.Push(0);
        while (pending.Count > 0)
        {
            int off = pending.Pop();
            // Each entry has a 14-byte fixed part before its name; an offset whose fixed part
            // would run past the table is dropped.
            if (off + 14 > dir.Length || !seen.Add(off)) continue;
            ushort left = BinaryPrimitives.ReadUInt16LittleEndian(dir.AsSpan(off));
            // An entry whose left field is 0xFFFF is skipped before its right link is read, so
            // nothing below it is walked either.
            if (left == 0xFFFF) continue;
            ushort right = BinaryPrimitives.ReadUInt16LittleEndian(dir.AsSpan(off + 2));
            uint file_sector = BinaryPrimitives.ReadUInt32LittleEndian(dir.AsSpan(off + 4));
            uint file_size = BinaryPrimitives.ReadUInt32LittleEndian(dir.AsSpan(off + 8));
            byte attributes = dir[off + 12];
            int name_length = dir[off + 13];
            // A name running past the table drops the entry and its children, since the links are
            // pushed only after this check.
            if (off + 14 + name_length > dir.Length) continue;
            string name = Encoding.ASCII.GetString(dir, off + 14, name_length);
            // Links count 4-byte units, so left = 3 means the entry at byte 12 of the table.
            if (left != 0) pending.Push(left * 4);
            if (right != 0) pending.Push(right * 4);
            // The children were pushed already, so a rejected name still lets its subtrees be
            // walked; a separator or ".." in a name would let Path.Combine in ExtractAll reach
            // outside the target folder.
            if (name.Length == 0 || name.Contains("..") || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) continue;
            // Paths join with a backslash, e.g. "media\\a.bin", the form Find compares against
            // ignoring case.
            string path = parent.Length == 0 ? name : parent + "\\" + name;
            bool is_dir = (attributes & 0x10) != 0;
            Entries.Add(new XisoEntry(path, is_dir, file_sector, file_size));
            // Recursion is depth-first, so a folder's contents follow it in Entries.
            if (is_dir) ReadDirectory(path, file_sector, file_size);
        }
    }
    public XisoEntry? Find(string path) => Entries.FirstOrDefault(e => string.Equals(e.Path, path, StringComparison.OrdinalIgnoreCase));
    public byte[] ReadStart(XisoEntry entry, int count)
    {
        // Math.Min here compares as long; a 5000-byte file asked for 0x10000 bytes gives 5000.
        return Read(partition_ + (long)entry.Sector * SectorSize, (int)Math.Min(count, entry.Size));
    }
    /// <summary>
    /// Serves as the denominator of the extract progress; directories carry no data and are left
    /// out.
    /// </summary>
    public long TotalFileBytes => Entries.Where(e => !e.IsDirectory).Sum(e => e.Size);
    public void ExtractAll(string target, IProgress<long> progress, CancellationToken cancel)
    {
        byte[] copy = new byte[1 << 20];
        long done = 0;
        foreach (XisoEntry entry in Entries)
        {
            cancel.ThrowIfCancellationRequested();
            string output = Path.Combine(target, entry.Path);
            if (entry.IsDirectory) { Directory.CreateDirectory(output); continue; }
            Directory.CreateDirectory(Path.GetDirectoryName(output)!);
            FileInfo existing = new(output);
            // A file already of the right size counts as done, so a retried extract skips it; data
            // is written to ".part" first, so a full-size file only appears once its copy
            // finished.
            if (existing.Exists && existing.Length == entry.Size) { done += entry.Size; progress?.Report(done); continue; }
            // The data is contiguous from its first sector, so one seek and sequential reads cover
            // it.
            file_.Position = partition_ + (long)entry.Sector * SectorSize;
            using FileStream write = new(output + ".part", FileMode.Create, FileAccess.Write, FileShare.None, 1 << 20);
            for (long remaining = entry.Size; remaining > 0;)
            {
                cancel.ThrowIfCancellationRequested();
                // Read may return fewer bytes than asked; the loop goes on until remaining reaches
                // zero.
                int count = file_.Read(copy, 0, (int)Math.Min(copy.Length, remaining));
                if (count <= 0) throw new EndOfStreamException("disc image ends inside " + entry.Path);
                write.Write(copy, 0, count);
                remaining -= count;
                done += count;
                progress?.Report(done);
            }
            // Closes the ".part" before the move; the using then disposes it a second time, which
            // a FileStream allows.
            write.Dispose();
            // Overwrite replaces a file left with the wrong size by an earlier run.
            File.Move(output + ".part", output, true);
        }
    }
    public void Dispose() => file_.Dispose();
    static readonly long[] PartitionOffsets = new[] { 0L, 0x2080000L, 0xFD90000L, 0x18300000L };
    /// <summary>
    /// Returns null when the header is not XEX2, holds no matching field, or is too short for one.
    /// </summary>
    public static uint? XexTitleId(byte[] header)
    {
        if (header.Length < 24 || Encoding.ASCII.GetString(header, 0, 4) != "XEX2")
            return null;
        uint count = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(20));
        // Field i sits at 24 + 8i; with a count of 3, fields are read at 24, 32 and 40, and the
        // loop stops early if a field would pass the end.
        for (int i = 0; i < count && 24 + (i * 8) + 8 <= header.Length; i++)
        {
            int field = 24 + (i * 8);
            uint key = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(field));
            uint value = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(field + 4));
            // The value is an offset into the header and the ID is 4 bytes at value + 12; value
            // 0x200 reads 0x20C to 0x20F and needs at least 0x210 bytes.
            if (key == 0x40006 && (long)value + 16 <= header.Length)
                return BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan((int)value + 12));
        }
        return null;
    }
}

/// <summary>
/// Installs the game from the disc image, or rebuilds it in update mode (no ISO), through the
/// seven InstallStep steps. A step already done passes quickly, so a retry keeps finished steps.
/// </summary>
public sealed class Installer
{
    const string SourceRepo = "https://github.com/" + Updater.Repo + ".git";
    const string BuildToolsUrl = "https://aka.ms/vs/17/release/vs_BuildTools.exe";
    const string MinGitUrl =
        "https://github.com/git-for-windows/git/releases/download/v2.47.1.windows.1/MinGit-2.47.1-64-bit.zip";
    /// <summary>
    /// Checked in CheckFiles as 12 × 2^30 = 12,884,901,888 free bytes on the install drive.
    /// </summary>
    const int NeededGigabytes = 12;
    readonly string dir_, build_, downloads_, game_;
    /// <summary>
    /// Null means update mode: nothing is read from a disc and the existing game folder is used.
    /// </summary>
    readonly string? iso_;
    readonly bool keepBuild_;
    /// <summary>
    /// Guards the log file, which stdout and stderr handlers of a running command append to from
    /// other threads.
    /// </summary>
    readonly object logLock_ = new();

    public Installer(string installDir, string? iso, bool keepBuild)
    {
        // A full path makes the child folders absolute and lets Finish compare it with the
        // launcher's folder.
        dir_ = Path.GetFullPath(installDir);
        iso_ = iso;
        build_ = Path.Combine(dir_, "build");
        downloads_ = Path.Combine(dir_, "downloads");
        game_ = Path.Combine(dir_, "game");
        // An update keeps the build files where the install kept them.
        keepBuild_ = keepBuild || (iso is null && Directory.Exists(build_));
    }

    public string LogPath => Path.Combine(dir_, "install.log");

    /// <summary>The step's name in the step list; an update checks and uses the files already installed.</summary>
    public static string StepName(InstallStep step, bool update) => step switch
    {
        InstallStep.CheckIso => update ? Strings.StepCheckFiles : Strings.StepCheckIso,
        InstallStep.Tools => Strings.StepTools,
        InstallStep.Git => Strings.StepGit,
        InstallStep.Source => Strings.StepSource,
        InstallStep.Extract => update ? Strings.StepLinkFiles : Strings.StepExtract,
        InstallStep.Build => Strings.StepBuild,
        _ => Strings.StepFinish,
    };

    /// <summary>
    /// Steps run in enum order; the first that throws stops the rest, and a later run repeats the
    /// quick finished ones.
    /// </summary>
    public async Task RunAsync(IProgress<InstallProgress> progress, CancellationToken cancel)
    {
        foreach (InstallStep step in Enum.GetValues<InstallStep>())
            await RunStepAsync(step, progress, cancel);
    }

    public async Task RunStepAsync(InstallStep step, IProgress<InstallProgress> progress, CancellationToken cancel)
    {
        cancel.ThrowIfCancellationRequested();
        Directory.CreateDirectory(dir_);
        // A null fraction with empty detail tells the page the step has begun without a measured
        // progress.
        progress.Report(new InstallProgress(step, null, ""));
        Log($"== {step}");
        try
        {
            // Synchronous steps go to the thread pool so the caller's thread is not blocked by
            // disc or file work.
            await (step switch
            {
                InstallStep.CheckIso => Task.Run(CheckFiles, cancel),
                InstallStep.Tools => ToolsAsync(progress, cancel),
                InstallStep.Git => GitAsync(progress, cancel),
                InstallStep.Source => SourceAsync(cancel),
                InstallStep.Extract => Task.Run(() => Extract(progress, cancel), cancel),
                InstallStep.Build => BuildAsync(progress, cancel),
                _ => Task.Run(Finish, cancel),
            });
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log(ex.ToString());
            throw;
        }
    }

    /// <summary>The disc check, also run by the install page when an ISO is picked.</summary>
    public static void CheckIso(string iso)
    {
        uint? title;
        try
        {
            using var reader = new XisoReader(iso);
            XisoEntry xex = reader.Find("default.xex")
                ?? throw new InstallException(string.Format(Strings.IsoWrong, "default.xex"));
            title = XisoReader.XexTitleId(reader.ReadStart(xex, 0x10000));
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException or UnauthorizedAccessException)
        {
            throw new InstallException(string.Format(Strings.IsoWrong, ex.Message.TrimEnd('.')));
        }
        // The ID is compared as eight uppercase hex digits, e.g. 0x4D5307E6 becomes "4D5307E6"; a
        // missing ID names default.xex in the message.
        if (title?.ToString("X8") != GamePaths.TitleId)
            throw new InstallException(string.Format(Strings.IsoWrong, title is null ? "default.xex" : $"ID {title:X8}"));
    }

    void CheckFiles()
    {
        if (iso_ is null)
        {
            if (!File.Exists(Path.Combine(game_, "default.xex"))) throw new InstallException(Strings.UpdateNoGameFiles);
            // The built stuntman.exe is replaced by Build, so a running copy has to be closed
            // first.
            if (Process.GetProcessesByName("stuntman").Length > 0) throw new InstallException(Strings.UpdateCloseGame);
            return;
        }
        CheckIso(iso_);
        string drive = Path.GetPathRoot(dir_)!;
        // The free space is measured on the drive root of the install folder.
        if (new DriveInfo(drive).AvailableFreeSpace < NeededGigabytes * (1L << 30))
            throw new InstallException(string.Format(Strings.NoSpace, drive.TrimEnd('\\'), NeededGigabytes));
    }

    async Task ToolsAsync(IProgress<InstallProgress> progress, CancellationToken cancel)
    {
        // Installed tools make the step pass at once, with nothing downloaded.
        if (await FindBuildToolsAsync(cancel) is not null) return;
        Directory.CreateDirectory(downloads_);
        string setup = Path.Combine(downloads_, "vs_BuildTools.exe");
        await Updater.DownloadFileAsync(BuildToolsUrl, setup,
            new Relay<double>(f => progress.Report(new(InstallStep.Tools, f, Strings.DownloadingBuildTools))), cancel);
        progress.Report(new(InstallStep.Tools, null, Strings.InstallingBuildTools));
        int code;
        try
        {
            // The Build Tools install for the whole machine, so their setup runs elevated; its
            // output can't be redirected then, so only the exit code reaches the log.
            using Process process = Process.Start(new ProcessStartInfo(setup,
                "--passive --wait --norestart --add Microsoft.VisualStudio.Workload.VCTools --includeRecommended")
                { UseShellExecute = true, Verb = "runas" })!;
            // The wait is cancellable, but a cancel leaves the elevated setup running.
            await process.WaitForExitAsync(cancel);
            code = process.ExitCode;
        }
        catch (Win32Exception ex)
        {
            code = ex.NativeErrorCode; // the user refused the elevation
        }
        Log($"vs_BuildTools exit code {code}");
        // 3010: installed, a restart is pending.
        if (code is not (0 or 3010)) throw new InstallException(Strings.BuildToolsFailed);
    }

    /// <summary>The Visual Studio folder with the C++ x64 tools, or null.</summary>
    async Task<string?> FindBuildToolsAsync(CancellationToken cancel)
    {
        string vswhere = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
            "Microsoft Visual Studio", "Installer", "vswhere.exe");
        if (!File.Exists(vswhere)) return null;
        var output = new StringBuilder();
        // With -latest a single installation path comes back; empty output means none has the x64
        // C++ tools.
        await RunAsync(vswhere, "-latest -products * -requires Microsoft.VisualStudio.Component.VC.Tools.x86.x64 " +
            "-property installationPath", cancel, output);
        string path = output.ToString().Trim();
        return path.Length > 0 ? path : null;
    }

    string GitFolder => Path.Combine(dir_, "git", "cmd");

    /// <summary>
    /// The portable Git folder is tried before the PATH folders, and the first git.exe that exists
    /// wins.
    /// </summary>
    string? FindGit() =>
        (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .Prepend(GitFolder).Select(d => Path.Combine(d, "git.exe")).FirstOrDefault(File.Exists);

    async Task GitAsync(IProgress<InstallProgress> progress, CancellationToken cancel)
    {
        if (FindGit() is not null) return;
        Directory.CreateDirectory(downloads_);
        string zip = Path.Combine(downloads_, Path.GetFileName(MinGitUrl));
        await Updater.DownloadFileAsync(MinGitUrl, zip,
            new Relay<double>(f => progress.Report(new(InstallStep.Git, f, Path.GetFileName(zip)))), cancel);
        // Extracting into the git folder makes FindGit find it through GitFolder; overwriting lets
        // a retry follow a partial extract.
        ZipFile.ExtractToDirectory(zip, Path.Combine(dir_, "git"), overwriteFiles: true);
    }

    async Task SourceAsync(CancellationToken cancel)
    {
        // With no git.exe found, the bare name is left for process start to resolve.
        string git = FindGit() ?? "git";
        string tag = "v" + Updater.Current.ToString(3);
        if (Directory.Exists(Path.Combine(build_, ".git")))
        {
            // An existing checkout is fetched and force-checked-out at the tag, so local changes
            // there are discarded.
            await RunCheckedAsync(InstallStep.Source, git, $"-C {Quote(build_)} fetch --depth 1 --force origin tag {tag}", cancel);
            await RunCheckedAsync(InstallStep.Source, git, $"-C {Quote(build_)} checkout --force {tag}", cancel);
        }
        else
            await RunCheckedAsync(InstallStep.Source, git, $"clone --depth 1 --branch {tag} {SourceRepo} {Quote(build_)}", cancel);
    }

    void Extract(IProgress<InstallProgress> progress, CancellationToken cancel)
    {
        // An update builds from the game files that the install extracted.
        if (iso_ is null) return;
        using var reader = new XisoReader(iso_);
        long total = reader.TotalFileBytes;
        reader.ExtractAll(game_, new Relay<long>(done => progress.Report(new(InstallStep.Extract,
            (double)done / Math.Max(1, total), $"{done >> 20} / {total >> 20} MB"))), cancel);
    }

    async Task BuildAsync(IProgress<InstallProgress> progress, CancellationToken cancel)
    {
        progress.Report(new(InstallStep.Build, null, Strings.BuildPreparing));
        // The tools are looked up again because the Tools step may have installed them only now.
        string tools = await FindBuildToolsAsync(cancel) ?? throw new InstallException(Strings.BuildToolsFailed);
        string vcvars = Path.Combine(tools, "VC", "Auxiliary", "Build", "vcvars64.bat");
        string output = Path.Combine(build_, "out");
        (string Detail, string Command)[] commands =
        {
            (Strings.BuildSdk, $"cmake -S {Quote(build_)} -B {Quote(output)} -G Ninja -DCMAKE_BUILD_TYPE=Release " +
                $"-DSTUNTMAN_XEX={Quote(Path.Combine(game_, "default.xex"))}"),
            (Strings.BuildCodegen, $"cmake --build {Quote(output)} --target codegen"),
            (Strings.BuildCompile, $"cmake --build {Quote(output)}"),
        };
        foreach ((string detail, string command) in commands)
        {
            progress.Report(new(InstallStep.Build, null, detail));
            // Each command runs in the x64 developer environment of the Build Tools.
            await RunCheckedAsync(InstallStep.Build, "cmd.exe", $"/s /c \"call {Quote(vcvars)} >nul && {command}\"", cancel);
        }
        progress.Report(new(InstallStep.Build, null, Strings.BuildCopy));
        // The exe is searched anywhere under the build output, since the generator decides the
        // subfolder.
        string exe = Directory.EnumerateFiles(output, "stuntman.exe", SearchOption.AllDirectories).FirstOrDefault()
            ?? throw new InstallException(Strings.BuildFailed);
        File.Copy(exe, Path.Combine(dir_, "stuntman.exe"), true);
    }

    void Finish()
    {
        // A launcher running from elsewhere is copied into the install folder so the shortcut
        // points to a copy that stays.
        string launcher = Environment.ProcessPath!;
        if (!string.Equals(Path.GetDirectoryName(launcher), dir_, StringComparison.OrdinalIgnoreCase))
        {
            string copy = Path.Combine(dir_, "StuntmanLauncher.exe");
            File.Copy(launcher, copy, true);
            launcher = copy;
        }
        Shortcuts.Create(Path.Combine(dir_, "stuntman.exe"), launcher, dir_);
        // Downloads are always removed, the build tree only when it is not kept.
        if (!keepBuild_) DeleteTree(build_);
        DeleteTree(downloads_);
    }

    static void DeleteTree(string folder)
    {
        if (!Directory.Exists(folder)) return;
        // Git leaves its object files read-only, and Directory.Delete refuses those.
        foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            File.SetAttributes(file, FileAttributes.Normal);
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Wraps a path in double quotes so one with spaces stays a single argument.
    /// </summary>
    static string Quote(string path) => "\"" + path + "\"";

    async Task RunCheckedAsync(InstallStep step, string file, string arguments, CancellationToken cancel)
    {
        int code = await RunAsync(file, arguments, cancel);
        // The message names the step as the step list shows it in the current mode.
        if (code != 0) throw new InstallException(string.Format(Strings.StepFailed, StepName(step, iso_ is null), code));
    }

    /// <summary>Runs a command with its output appended to the log, and gives its exit code.</summary>
    async Task<int> RunAsync(string file, string arguments, CancellationToken cancel, StringBuilder? output = null)
    {
        Log($"> {file} {arguments}");
        var start = new ProcessStartInfo(file, arguments)
        {
            UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = dir_,
            RedirectStandardOutput = true, RedirectStandardError = true,
        };
        // A portable Git serves CMake's downloads as well.
        start.Environment["PATH"] = GitFolder + Path.PathSeparator + start.Environment["PATH"];
        using var process = new Process { StartInfo = start };
        DataReceivedEventHandler line = (_, e) =>
        {
            // A null line marks the end of that stream.
            if (e.Data is null) return;
            // Monitor locks re-enter, so Log can take the same lock inside; the output and the log
            // get each line in the same order.
            lock (logLock_) { output?.AppendLine(e.Data); Log(e.Data); }
        };
        process.OutputDataReceived += line;
        process.ErrorDataReceived += line;
        process.Start();
        // Asynchronous reading may only begin after Start.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        // A cancel ends the command together with every process it started (cmake, the compiler).
        using (cancel.Register(() => { try { process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { } }))
            await process.WaitForExitAsync(CancellationToken.None);
        cancel.ThrowIfCancellationRequested();
        Log($"exit code {process.ExitCode}");
        return process.ExitCode;
    }

    void Log(string text)
    {
        // AppendAllText creates the log on first use; RunStepAsync makes the folder beforehand.
        lock (logLock_) File.AppendAllText(LogPath, text + Environment.NewLine);
    }

    /// <summary>Reports in order on the calling thread, where Progress would post each report to the pool.</summary>
    sealed class Relay<T>(Action<T> report) : IProgress<T>
    {
        public void Report(T value) => report(value);
    }
}

/// <summary>
/// The declaration order is the run order in RunAsync.
/// </summary>
public enum InstallStep
{
    CheckIso,
    Tools,
    Git,
    Source,
    Extract,
    Build,
    Finish,
}

/// <summary>A failed install, update or download step; the message is one whole sentence for the user.</summary>
public sealed class InstallException(string message) : Exception(message);
