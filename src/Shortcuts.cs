/*
 * Creates and deletes Windows shortcut files for the game and its launcher, using the
 * WScript.Shell COM object through late binding. Create writes a desktop and Start menu shortcut
 * to the game plus a Start menu shortcut to the launcher; Remove deletes those same three paths.
 */
using System.IO;

namespace StuntmanLauncher;

public static class Shortcuts {
    public const string Name = "Stuntman Ignition";
    private const string LauncherName = "Stuntman Ignition Launcher";

    private static string Desktop(string name) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name + ".lnk");

    private static string StartMenu(string name) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), name + ".lnk");

    public static void Create(string game, string launcher, string workingDir) {
        // The ProgID lookup yields null when WScript.Shell is not registered, so that case fails
        // here before any shortcut is written.
        Type shellType = Type.GetTypeFromProgID("WScript.Shell") ?? throw new InvalidOperationException("WScript.Shell");
        dynamic shell = Activator.CreateInstance(shellType)!;

        Make(Desktop(Name), game, "Stuntman: Ignition");
        Make(StartMenu(Name), game, "Stuntman: Ignition");
        Make(StartMenu(LauncherName), launcher, "Stuntman: Ignition launcher (saves, uninstall)");

        // Captures shell and workingDir, so all three shortcuts share one working directory.
        void Make(string path, string target, string description) {
            dynamic sc = shell.CreateShortcut(path);
            sc.TargetPath = target;
            sc.WorkingDirectory = workingDir;
            // The ",0" suffix selects the first icon embedded in the target file.
            sc.IconLocation = target + ",0";
            sc.Description = description;
            sc.Save();
        }
    }

    public static void Remove() {
        // Paths already gone are skipped, so Remove can run more than once without failing.
        foreach (string path in new[] { Desktop(Name), StartMenu(Name), StartMenu(LauncherName) })
            if (File.Exists(path))
                File.Delete(path);
    }
}
