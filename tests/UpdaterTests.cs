using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace StuntmanLauncher.Tests;

/// <summary>A release API and its asset, served on 127.0.0.1.</summary>
public sealed class UpdaterTests : IDisposable
{
    private readonly HttpListener listener_ = new();
    private readonly Dictionary<string, byte[]> files_ = new();
    private readonly string root_;
    // The launcher's own build output carries its version, as a real setup does.
    private readonly byte[] setup_ = File.ReadAllBytes(typeof(Updater).Assembly.Location);

    public UpdaterTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        root_ = $"http://127.0.0.1:{port}/";
        listener_.Prefixes.Add(root_);
        listener_.Start();
        _ = Task.Run(Serve);
    }

    public void Dispose() => listener_.Close();

    private async Task Serve()
    {
        while (listener_.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener_.GetContextAsync(); }
            catch (Exception) { return; }
            if (files_.TryGetValue(context.Request.Url!.AbsolutePath, out byte[]? body))
                await context.Response.OutputStream.WriteAsync(body);
            else
                context.Response.StatusCode = 404;
            context.Response.Close();
        }
    }

    private void Release(string path, string tag, string digest) =>
        files_[path] = Encoding.UTF8.GetBytes($$"""
            { "tag_name": "{{tag}}", "assets": [
              { "name": "notes.txt", "browser_download_url": "{{root_}}notes.txt" },
              { "name": "StuntmanSetup-{{tag}}.exe", "browser_download_url": "{{root_}}setup.exe",
                "digest": "sha256:{{digest}}" } ] }
            """);

    [Fact]
    public async Task CheckFindsOnlyANewerSetup()
    {
        Release("/newer", "v9.1", "ABCDEF");
        Release("/same", "v" + Updater.Current.ToString(3), "ABCDEF");

        Environment.SetEnvironmentVariable("STUNTMAN_RELEASES_API", root_ + "newer");
        UpdateInfo? update = await Updater.CheckAsync();
        Assert.Equal(new UpdateInfo(new Version(9, 1, 0), "StuntmanSetup-v9.1.exe", root_ + "setup.exe", "abcdef"), update);

        Environment.SetEnvironmentVariable("STUNTMAN_RELEASES_API", root_ + "same");
        Assert.Null(await Updater.CheckAsync());
    }

    [Fact]
    public async Task DownloadKeepsOnlyAMatchingSetup()
    {
        files_["/setup.exe"] = setup_;
        string digest = Convert.ToHexString(SHA256.HashData(setup_)).ToLowerInvariant();
        var progress = new Progress<double>();

        var wrong = new UpdateInfo(Updater.Current, "StuntmanSetup.exe", root_ + "setup.exe", new string('0', 64));
        await Assert.ThrowsAsync<InstallException>(() => Updater.DownloadAsync(wrong, progress));

        // The right digest, but a setup of another version than the release's.
        var older = new UpdateInfo(new Version(9, 1, 0), "StuntmanSetup.exe", root_ + "setup.exe", digest);
        await Assert.ThrowsAsync<InstallException>(() => Updater.DownloadAsync(older, progress));

        string path = await Updater.DownloadAsync(wrong with { Sha256 = digest }, progress);
        Assert.Equal(setup_, File.ReadAllBytes(path));
    }
}
