using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace StuntmanLauncher;

/// <summary>
/// Edits the game's TOML settings file while leaving every other line, comment and
/// section untouched. Values are spliced in as raw TOML text, so settings the
/// launcher does not know about survive a round trip.
/// </summary>
public sealed class ConfigFile
{
    private readonly string path_;
    private readonly List<string> lines_ = new();

    /// <summary>
    /// A missing file starts with no lines, and Save then creates it.
    /// </summary>
    public ConfigFile(string path)
    {
        path_ = path;
        if (File.Exists(path))
            lines_.AddRange(File.ReadAllLines(path));
    }

    public string Path => path_;

    //  Lookups

    private static readonly Regex KeyLine = new(@"^\s*([A-Za-z0-9_]+)\s*=\s*(.*?)\s*$");
    private static readonly Regex TableLine = new(@"^\s*\[");

    /// <summary>Index of the line holding <paramref name="key"/> in the root table.</summary>
    private int Find(string key)
    {
        for (int i = 0; i < lines_.Count; i++)
        {
            if (TableLine.IsMatch(lines_[i])) break; // only the root table holds our keys
            Match m = KeyLine.Match(lines_[i]);
            if (m.Success && m.Groups[1].Value == key) return i;
        }
        return -1;
    }

    public string? GetRaw(string key)
    {
        int i = Find(key);
        if (i < 0) return null;
        string value = KeyLine.Match(lines_[i]).Groups[2].Value;

        // Strip a trailing comment on unquoted scalars.
        if (value.StartsWith('"'))
        {
            int end = value.LastIndexOf('"');
            // An escaped value such as "C:\\Games" is read back as C:\Games.
            return end > 0 ? value[1..end].Replace("\\\"", "\"").Replace("\\\\", "\\")
                           : value.Trim('"');
        }
        // Unquoted values end at the first '#', so 60 # fps reads as 60.
        int hash = value.IndexOf('#');
        if (hash >= 0) value = value[..hash].Trim();
        return value;
    }

    public int? GetInt(string key) =>
        int.TryParse(GetRaw(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)
            ? v : null;

    /// <summary>
    /// Only lowercase true and false count; any other text, or a missing key, gives null.
    /// </summary>
    public bool? GetBool(string key) => GetRaw(key) switch
    {
        "true" => true,
        "false" => false,
        _ => null,
    };

    public double? GetDouble(string key) =>
        double.TryParse(GetRaw(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double v)
            ? v : null;

    //  Edits

    /// <summary>Sets a key to an already formatted TOML value string.</summary>
    public void Set(string key, string tomlValue)
    {
        string line = $"{key} = {tomlValue}";
        int i = Find(key);
        // The whole line is replaced, so a trailing comment on it is dropped.
        if (i >= 0) { lines_[i] = line; return; }

        // New keys go at the end of the root table, before the first table section.
        int firstTable = lines_.FindIndex(l => TableLine.IsMatch(l));
        // With no table sections in the file, the key goes at the very end.
        if (firstTable < 0) lines_.Add(line);
        else lines_.Insert(firstTable, line);
    }

    public void Set(string key, int value) =>
        Set(key, value.ToString(CultureInfo.InvariantCulture));

    public void Set(string key, bool value) => Set(key, value ? "true" : "false");

    public void Set(string key, double value) =>
        Set(key, value.ToString("0.0###", CultureInfo.InvariantCulture));

    public void SetString(string key, string value) =>
        Set(key, "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");

    /// <summary>Removes a root-table key entirely.</summary>
    public void Remove(string key)
    {
        int i = Find(key);
        if (i >= 0) lines_.RemoveAt(i);
    }

    public void Save()
    {
        // The header is added only when the first line isn't a comment, so repeated saves don't
        // stack it.
        if (lines_.Count == 0 || !lines_[0].StartsWith('#'))
            lines_.Insert(0, "# Stuntman: Ignition settings (written by the launcher and the game)");
        File.WriteAllLines(path_, lines_);
    }
}
