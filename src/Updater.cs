using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;

namespace StuntmanLauncher;

/// <summary>A newer release's installer asset, with its version and optional SHA-256 digest.</summary>
public sealed record UpdateInfo(
    Version     Version,
    string      AssetName,
    string      AssetUrl,
    string?     Sha256);

/// <summary>
/// Self-service upgrades against the newest GitHub Release: finds a newer installer,
/// downloads and verifies it, and starts it in update mode.
/// </summary>
public static class Updater {
    /// <summary>The port's GitHub owner/repo: its releases here, its source for the installer.</summary>
    internal const string Repo = "example-owner/example-repo";
    private const string LatestReleaseApi =
        "https://api.github.com/repos/" + Repo + "/releases/latest";

    /// <summary>The running launcher's own version (the executable's embedded assembly version).</summary>
    public static Version Current {
        get {
            Version? v = Assembly.GetExecutingAssembly().GetName().Version;
            return v is null ? new Version(0, 0, 0) : new Version(v.Major, v.Minor, v.Build);
        }
    }

    private static HttpClient NewClient(TimeSpan timeout) {
        var http = new HttpClient { Timeout = timeout };
        http.DefaultRequestHeaders.UserAgent.ParseAdd($"StuntmanLauncher/{Current}");
        return http;
    }

    /// <summary>The newest Release's installer, or null when up to date or unreachable.</summary>
    public static async Task<UpdateInfo?> CheckAsync(CancellationToken cancel = default) {
        // Network, timeout, JSON and missing-property failures all read as "no update"; other
        // exception types propagate.
        try {
            using var http = NewClient(TimeSpan.FromSeconds(10));
            http.DefaultRequestHeaders.Accept.ParseAdd("application/vnd.github+json");
            // A server on this machine can stand in for the release API.
            string api = Environment.GetEnvironmentVariable("STUNTMAN_RELEASES_API") ?? LatestReleaseApi;
            await using Stream stream = await http.GetStreamAsync(api, cancel);
            using JsonDocument doc = await JsonDocument.ParseAsync(stream, cancellationToken: cancel);

            JsonElement root = doc.RootElement;
            // Strips the v prefix, so "v1.4.2" becomes 1.4.2; a null or unparsable tag means no
            // update.
            if (!Version.TryParse((root.GetProperty("tag_name").GetString() ?? "").TrimStart('v', 'V'), out Version? tag))
                return null;
            // A two-part tag such as "v1.2" parses with Build -1, which sorts below 1.2.0;
            // clamping to 0 lets it compare equal to Current.
            tag = new Version(tag.Major, tag.Minor, Math.Max(0, tag.Build));
            if (tag <= Current) return null;

            // The first asset named StuntmanSetup*.exe wins and later matches are ignored.
            foreach (JsonElement asset in root.GetProperty("assets").EnumerateArray()) {
                string name = asset.GetProperty("name").GetString() ?? "";
                if (!name.StartsWith("StuntmanSetup", StringComparison.OrdinalIgnoreCase) ||
                    !name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) continue;
                string? url = asset.GetProperty("browser_download_url").GetString();
                if (url is null) continue;
                string? digest = null;
                // The digest is optional. It is lowercased to match the lowercase hex from
                // DownloadAsync, and any other prefix leaves it null, which skips the hash check.
                if (asset.TryGetProperty("digest", out JsonElement d) &&
                    d.GetString() is { } ds && ds.StartsWith("sha256:", StringComparison.Ordinal))
                    digest = ds.Substring("sha256:".Length).ToLowerInvariant();
                return new UpdateInfo(tag, name, url, digest);
            }
            return null;
        } catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException
                                          or KeyNotFoundException or InvalidOperationException or IOException) {
            return null;
        }
    }

    /// <summary>Downloads the installer and verifies its digest and product version.</summary>
    public static async Task<string> DownloadAsync(
        UpdateInfo update, IProgress<double> progress, CancellationToken cancel = default) {
        string dir = Path.Combine(Path.GetTempPath(), "StuntmanUpdate");
        Directory.CreateDirectory(dir);
        // GetFileName drops any directory part of the asset name, keeping the file inside the temp
        // folder.
        string target = Path.Combine(dir, Path.GetFileName(update.AssetName));
        await DownloadFileAsync(update.AssetUrl, target, progress, cancel);

        // A corrupted or tampered installer must never be handed to Process.Start.
        if (update.Sha256 is not null) {
            await using FileStream check = File.OpenRead(target);
            string hash = Convert.ToHexString(await SHA256.HashDataAsync(check, cancel)).ToLowerInvariant();
            if (hash != update.Sha256) throw new InstallException(string.Format(Strings.UpdateCorrupt, hash));
        }
        FileVersionInfo v = FileVersionInfo.GetVersionInfo(target);
        var expected = update.Version.ToString(3);
        if (v.ProductVersion?.StartsWith(expected, StringComparison.Ordinal) != true)
            throw new InstallException(string.Format(Strings.UpdateCorrupt, v.ProductVersion ?? "?"));
        return target;
    }

    /// <summary>Downloads a file, reporting the fraction done; the installer fetches its tools with it too.</summary>
    internal static async Task DownloadFileAsync(
        string url, string target, IProgress<double> progress, CancellationToken cancel) {
        using (var http = NewClient(TimeSpan.FromMinutes(10))) {
            using HttpResponseMessage response =
                await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancel);
            response.EnsureSuccessStatusCode();
            long? total = response.Content.Headers.ContentLength;

            await using Stream input = await response.Content.ReadAsStreamAsync(cancel);
            // The output stream closes at the end of this block, before the file is hashed and its
            // version read.
            await using (FileStream output = File.Create(target)) {
                var buffer = new byte[64 * 1024];
                long done = 0;
                int n;
                while ((n = await input.ReadAsync(buffer, cancel)) > 0) {
                    await output.WriteAsync(buffer.AsMemory(0, n), cancel);
                    done += n;
                    // Progress is reported only when Content-Length is known and positive, as a
                    // fraction, e.g. 32 MiB of 64 MiB gives 0.5.
                    if (total is > 0) progress.Report((double)done / total.Value);
                }
            }
        }
    }

    /// <summary>Starts the downloaded installer in update mode for the given install folder.</summary>
    public static void StartSetup(string setup, string installDir) =>
        Process.Start(new ProcessStartInfo {
            FileName = setup,
            ArgumentList = { "--update", installDir.TrimEnd('\\') },
            UseShellExecute = false,
            WorkingDirectory = Path.GetTempPath()
        });
}
