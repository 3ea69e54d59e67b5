using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices.Marshalling;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace StuntmanLauncher;

/// <summary>
/// Opens a disc image, finds the data partition by probing fixed offsets for the magic string, and
/// reads the whole directory tree into Entries up front.
/// </summary>
public sealed class XisoReader : IDisposable
{
    const int SectorSize = 2048;
    static readonly byte[] Magic = Encoding.ASCII.GetBytes("MICROSOFT*XBOX*MEDIA");
    readonly FileStream file_;
    readonly long partition_;
    public List<XisoEntry> Entries { get; } = new();
    public XisoReader(string path)
    {
        file_ = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 20);
        partition_ = PartitionOffsets.FirstOrDefault(HasMagic, -1);
        // The constructor throws here, so no caller will ever call Dispose; the stream has to be
        // closed before throwing.
        if (partition_ < 0) { file_.Dispose(); throw new InvalidDataException("not an Xbox disc image"); }
        // The header begins with the 20-byte magic, followed by the root directory sector at byte
        // 20 and its size at byte 24, so 28 bytes are needed.
        byte[] header = Read(partition_ + 0x10000, 28);
        uint root_sector = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(20));
        uint root_size = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(24));
        ReadDirectory("", root_sector, root_size);
    }
    bool HasMagic(long offset)
    {
        // Offsets past the end of a short file fail the probe instead of letting ReadExactly
        // throw.
        if (offset + 0x10000 + Magic.Length > file_.Length) return false;
        return Read(offset + 0x10000, Magic.Length).AsSpan().SequenceEqual(Magic);
    }
    byte[] Read(long offset, int count)
    {
        byte[] b = new byte[count];
        file_.Position = offset;
        file_.ReadExactly(b);
        return b;
    }
    void ReadDirectory(string parent, uint sector, uint size)
    {
        if (size == 0) return;
        byte[] dir = Read(partition_ + (long)sector * 2048, (int)size);
        Stack<int> pending = new();
        HashSet<int> seen = new();
        pending.Push(0);
        while (pending.Count > 0)
        {
            int off = pending.Pop();
            // Every entry needs 14 fixed bytes. The seen set stops child links that loop back to
            // an offset already visited.
            if (off + 14 > dir.Length || !seen.Add(off)) continue;
            ushort left = BinaryPrimitives.ReadUInt16LittleEndian(dir.AsSpan(off));
            if (left == 0xFFFF) continue;
            ushort right = BinaryPrimitives.ReadUInt16LittleEndian(dir.AsSpan(off + 2));
            uint file_sector = BinaryPrimitives.ReadUInt32LittleEndian(dir.AsSpan(off + 4));
            uint file_size = BinaryPrimitives.ReadUInt32LittleEndian(dir.AsSpan(off + 8));
            byte attributes = dir[off + 12];
            int name_length = dir[off + 13];
            if (off + 14 + name_length > dir.Length) continue;
            string name = Encoding.ASCII.GetString(dir, off + 14, name_length);
            // Child links count 4-byte units, so a link of 3 means byte 12. A link of 0 means
            // there is no child.
            if (left != 0) pending.Push(left * 4);
            if (right != 0) pending.Push(right * 4);
            // Children are queued before this check. A dropped name therefore still lets its
            // siblings be read, but not its own subtree.
            if (name.Length == 0 || name.Contains("..") || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) continue;
            string path = parent.Length == 0 ? name : parent + "\\" + name;
            bool is_dir = (attributes & 0x10) != 0;
            Entries.Add(new XisoEntry(path, is_dir, file_sector, file_size));
            if (is_dir) ReadDirectory(path, file_sector, file_size);
        }
    }
    public XisoEntry? Find(string path) => Entries.FirstOrDefault(e => string.Equals(e.Path, path, StringComparison.OrdinalIgnoreCase));
    public byte[] ReadStart(XisoEntry entry, int count)
    {
        return Read(partition_ + (long)entry.Sector * 2048, (int)Math.Min(count, entry.Size));
    }
    public long TotalFileBytes => Entries.Where(e => !e.IsDirectory).Sum(e => (long)e.Size);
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
            // Only the size is compared. Skipped bytes still count toward progress so the total
            // can reach TotalFileBytes.
            if (existing.Exists && existing.Length == entry.Size) { done += (long)entry.Size; progress?.Report(done); continue; }
            file_.Position = partition_ + (long)entry.Sector * 2048;
            using FileStream write = new(output + ".part", FileMode.Create, FileAccess.Write, FileShare.None, 1 << 20);
            for (long remaining = entry.Size; remaining > 0;)
            {
                cancel.ThrowIfCancellationRequested();
                int count = file_.Read(copy, 0, (int)Math.Min(copy.Length, remaining));
                if (count <= 0) throw new EndOfStreamException("disc image ends inside " + entry.Path);
                write.Write(copy, 0, count);
                remaining -= count;
                done += count;
                progress?.Report(done);
            }
            // The using declaration would close the file only at the end of the iteration, and a
            // File.Move on a FileShare.None handle that is still open would fail.
            write.Dispose();
            // A file gets its final name only after it is fully copied, so an interrupted run
            // leaves just the .part file behind.
            File.Move(output + ".part", output, true);
        }
    }
    public void Dispose() => file_.Dispose();
    static readonly long[] PartitionOffsets = new[] { 0L, 0x2080000L, 0xFD90000L, 0x18300000L };
    public static uint? XexTitleId(byte[] header)
    {
        if (header.Length < 24 || Encoding.ASCII.GetString(header, 0, 4) != "XEX2")
            return null;
        uint count = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(20));
        for (int i = 0; i < count && 24 + (i * 8) + 8 <= header.Length; i++)
        {
            int field = 24 + (i * 8);
            uint key = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(field));
            uint value = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(field + 4));
            // The value is an offset into the header. The ID sits 12 bytes in, so 16 bytes must
            // fit.
            if (key == 0x40006 && value + 16 <= header.Length)
                return BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan((int)value + 12));
        }
        return null;
    }
}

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
