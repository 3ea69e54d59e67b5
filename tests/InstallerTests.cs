using System.Buffers.Binary;
using System.IO;
using System.Text;
using Xunit;

namespace StuntmanLauncher.Tests;

public sealed class InstallerTests : IDisposable
{
    private readonly string dir_ = Directory.CreateTempSubdirectory("stuntman-install-").FullName;
    private readonly byte[] data_ = Encoding.ASCII.GetBytes("track data");

    public void Dispose() => Directory.Delete(dir_, true);

    /// <summary>
    /// A disc image as XisoReader reads it: the magic at 0x10000 with the root directory's sector
    /// and size, a root directory of two linked entries, default.xex and one data file.
    /// </summary>
    private string WriteIso(string name, uint titleId)
    {
        var image = new byte[36 * 2048];
        Encoding.ASCII.GetBytes("MICROSOFT*XBOX*MEDIA").CopyTo(image, 0x10000);
        BinaryPrimitives.WriteUInt32LittleEndian(image.AsSpan(0x10014), 33);
        BinaryPrimitives.WriteUInt32LittleEndian(image.AsSpan(0x10018), 2048);

        // XEX2 header with one optional field, the execution info at offset 32; the title id sits 12 bytes in.
        var xex = new byte[48];
        Encoding.ASCII.GetBytes("XEX2").CopyTo(xex, 0);
        BinaryPrimitives.WriteUInt32BigEndian(xex.AsSpan(20), 1);
        BinaryPrimitives.WriteUInt32BigEndian(xex.AsSpan(24), 0x40006);
        BinaryPrimitives.WriteUInt32BigEndian(xex.AsSpan(28), 32);
        BinaryPrimitives.WriteUInt32BigEndian(xex.AsSpan(44), titleId);
        xex.CopyTo(image, 34 * 2048);
        data_.CopyTo(image, 35 * 2048);

        void Entry(int offset, ushort right, uint sector, int size, string file)
        {
            Span<byte> entry = image.AsSpan(33 * 2048 + offset);
            BinaryPrimitives.WriteUInt16LittleEndian(entry[2..], right);
            BinaryPrimitives.WriteUInt32LittleEndian(entry[4..], sector);
            BinaryPrimitives.WriteUInt32LittleEndian(entry[8..], (uint)size);
            entry[12] = 0x20;
            entry[13] = (byte)file.Length;
            Encoding.ASCII.GetBytes(file).CopyTo(entry[14..]);
        }
        Entry(0, 28 / 4, 34, xex.Length, "default.xex");
        Entry(28, 0, 35, data_.Length, "track.bin");

        string path = Path.Combine(dir_, name);
        File.WriteAllBytes(path, image);
        return path;
    }

    private sealed class Reports : IProgress<InstallProgress>
    {
        public readonly List<InstallProgress> All = new();
        public void Report(InstallProgress value) { lock (All) All.Add(value); }
    }

    [Fact]
    public void DiscCheckAcceptsOnlyTheGame()
    {
        Installer.CheckIso(WriteIso("game.iso", 0x545107F4));

        // track.bin made a folder whose sector is the root directory: read once, not forever.
        string loop = WriteIso("loop.iso", 0x545107F4);
        byte[] image = File.ReadAllBytes(loop);
        image[33 * 2048 + 28 + 12] = 0x10;
        BinaryPrimitives.WriteUInt32LittleEndian(image.AsSpan(33 * 2048 + 28 + 4), 33);
        BinaryPrimitives.WriteUInt32LittleEndian(image.AsSpan(33 * 2048 + 28 + 8), 2048);
        File.WriteAllBytes(loop, image);
        Installer.CheckIso(loop);

        var other = Assert.Throws<InstallException>(() => Installer.CheckIso(WriteIso("other.iso", 0x4D5307E6)));
        Assert.Equal(string.Format(Strings.IsoWrong, "ID 4D5307E6"), other.Message);

        string junk = Path.Combine(dir_, "junk.iso");
        File.WriteAllBytes(junk, new byte[4096]);
        var notImage = Assert.Throws<InstallException>(() => Installer.CheckIso(junk));
        Assert.Equal(string.Format(Strings.IsoWrong, "not an Xbox disc image"), notImage.Message);
    }

    [Fact]
    public async Task ExtractWritesTheDiscAndARetrySkipsFinishedFiles()
    {
        string install = Path.Combine(dir_, "install");
        var installer = new Installer(install, WriteIso("game.iso", 0x545107F4), false);
        var reports = new Reports();
        await installer.RunStepAsync(InstallStep.Extract, reports, CancellationToken.None);

        string track = Path.Combine(install, "game", "track.bin");
        Assert.Equal(data_, File.ReadAllBytes(track));
        Assert.Equal(48, new FileInfo(Path.Combine(install, "game", "default.xex")).Length);
        Assert.Equal(1.0, reports.All.Last().Fraction);

        // A file of the right size counts as extracted and is left as it is.
        File.WriteAllText(track, "same sizes");
        await installer.RunStepAsync(InstallStep.Extract, reports, CancellationToken.None);
        Assert.Equal("same sizes", File.ReadAllText(track));
    }

    [Fact]
    public async Task UpdateNeedsTheExtractedGameFiles()
    {
        var installer = new Installer(dir_, null, false);
        var missing = await Assert.ThrowsAsync<InstallException>(
            () => installer.RunStepAsync(InstallStep.CheckIso, new Reports(), CancellationToken.None));
        Assert.Equal(Strings.UpdateNoGameFiles, missing.Message);
        Assert.Contains(Strings.UpdateNoGameFiles, File.ReadAllText(installer.LogPath));

        Directory.CreateDirectory(Path.Combine(dir_, "game"));
        File.WriteAllText(Path.Combine(dir_, "game", "default.xex"), "");
        await installer.RunStepAsync(InstallStep.CheckIso, new Reports(), CancellationToken.None);
    }
}
