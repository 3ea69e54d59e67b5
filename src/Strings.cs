/*
 * Supplies every piece of the launcher's on-screen text in English or Italian, choosing the
 * language once from the UI culture at startup. Each property passes its English and Italian
 * wording to T, which returns one of the two according to the stored flag. Many strings are
 * composite format templates with {0} and {1} slots, and the caller fills them with string.Format.
 * SectionName works differently: it maps save-folder names to readable labels and passes any
 * unknown name through unchanged.
 */
using System.Globalization;

namespace StuntmanLauncher;

/// <summary>The launcher's UI text, in Italian when the UI culture is Italian and in English otherwise.</summary>
public static class Strings
{
    /// <summary>
    /// Read once, when the class is first used, so changing CurrentUICulture later does not switch
    /// the language. TwoLetterISOLanguageName gives "it" for any Italian region, such as it-IT or
    /// it-CH. Every other culture, including the invariant one, gets English.
    /// </summary>
    private static readonly bool It =
        CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "it";

    /// <summary>
    /// Both variants are plain literals, so building them costs nothing and the only work is the
    /// flag test. Supporting a third language would mean changing this selector and every call
    /// site.
    /// </summary>
    private static string T(string en, string it) => It ? it : en;

    /// <summary>
    /// Properties are expression-bodied, so each read calls T again instead of caching a value.
    /// That is cheap, and the result always matches the flag fixed at startup.
    /// </summary>
    public static string Tagline => T("RECOMPILED FOR PC", "RICOMPILATO PER PC");
    public static string Play => T("PLAY", "GIOCA");
    /// <summary>
    /// The trailing "…" is a single ellipsis character, not three dots.
    /// </summary>
    public static string Running => T("RUNNING…", "IN CORSO…");

    /// <summary>
    /// The English and Italian texts name the same F1 and Back + Start shortcut. If the in-game
    /// binding ever changes, both texts must be updated together.
    /// </summary>
    public static string InGameMenu => T(
        "Video, controls and achievements are in the game: on its start screen, "
        + "or press F1 (Back + Start on a controller) while playing.",
        "Video, comandi e obiettivi sono nel gioco: nella schermata iniziale, oppure "
        + "premi F1 (Back + Start sul controller) mentre giochi.");

    public static string TabSaves => T("SAVES", "SALVATAGGI");
    public static string TabAdvanced => T("ADVANCED", "AVANZATE");
    public static string LogFile => T("Log file", "File di log");
    public static string LogFileHint => T(
        "The game keeps a log file, which tells why it closed with an error.",
        "Il gioco tiene un file di log, che dice perché si è chiuso con un errore.");
    /// <summary>
    /// These are the two labels of an on/off toggle. The Italian "Sì" here is the same word that
    /// Yes returns.
    /// </summary>
    public static string Off => T("Off", "No");
    public static string On => T("On", "Sì");
    public static string CurrentSave => T("CURRENT SAVE", "SALVATAGGIO ATTUALE");
    public static string NoSaves => T("No saves yet: they appear after you play.",
        "Nessun salvataggio: compare dopo aver giocato.");
    public static string Replays => T("SAVED REPLAYS", "REPLAY SALVATI");
    public static string BackupsTitle => T("BACKUPS", "BACKUP");
    public static string NoBackups => T("No backups yet.", "Nessun backup.");

    public static string StartOver => T("START OVER", "RICOMINCIA DA ZERO");
    public static string BackupNow => T("Back up now", "Fai un backup");
    public static string OpenFolder => T("Open folder", "Apri cartella");
    public static string Restore => T("Restore", "Ripristina");
    public static string Delete => T("Delete", "Elimina");
    public static string DeleteSaves => T("Delete all saves", "Cancella i salvataggi");
    public static string ResetAchievements => T("Reset achievements", "Azzera gli obiettivi");
    public static string StartOverHint => T("A backup is made automatically before anything is deleted or restored.",
        "Prima di cancellare o ripristinare viene sempre fatto un backup automatico.");

    /// <summary>
    /// {0} is a count filled by the caller, e.g. string.Format(Files, 42) gives "42 files". Italian
    /// "file" does not change in the plural, so both forms follow the same pattern.
    /// </summary>
    public static string Files => T("{0} files", "{0} file");

    /// <summary>
    /// {0} is the caller's date text. The Italian "il" fits a date, e.g. "salvato il 3/4".
    /// </summary>
    public static string LastSaved => T("saved {0}", "salvato il {0}");

    /// <summary>A save folder in words; unknown folders keep their own name.</summary>
    public static string SectionName(string folder) => folder switch
    {
        "CareerData" => T("Career", "Carriera"),
        "replays" => T("Replays", "Replay"),
        "ghosts" => T("Ghosts", "Fantasmi"),
        "Arenas" => T("Arenas", "Arene"),
        "ConstructorChallenge" => T("Constructor challenges", "Sfide di costruzione"),
        "Horns" => T("Horns", "Clacson"),
        "Vehicles" => T("Vehicles", "Veicoli"),
        "Other" => T("Other", "Altro"),
        _ => folder,
    };

    /// <summary>
    /// Install and Installing are the idle and busy captions of the same button.
    /// </summary>
    public static string Install => T("INSTALL", "INSTALLA");
    public static string Installing => T("INSTALLING…", "INSTALLAZIONE…");
    public static string InstallTitle => T("INSTALLATION", "INSTALLAZIONE");
    public static string InstallIntro => T(
        "The game is built on your PC from your own copy of the disc. Nothing of "
        + "the game is downloaded.",
        "Il gioco viene compilato sul tuo PC a partire dalla tua copia del disco. Del "
        + "gioco non viene scaricato niente.");
    public static string IsoLabel => T("Disc image (ISO)", "Immagine del disco (ISO)");
    public static string IsoPick => T("Choose the Stuntman: Ignition ISO…", "Scegli la ISO di Stuntman: Ignition…");
    public static string FolderLabel => T("Install folder", "Cartella di installazione");
    public static string Browse => T("Browse…", "Sfoglia…");
    public static string KeepBuild => T("Keep build files", "Mantieni file di compilazione");
    /// <summary>
    /// The 3 GB, 12 GB, 6 GB and 30–60 minute figures are fixed text, not computed from the
    /// machine. They must be kept in line with whatever the installer actually checks.
    /// </summary>
    public static string InstallNeeds => T(
        "Keeping the build files takes about 3 GB more and makes updates faster. "
        + "Needs about 12 GB free. If missing, the free Microsoft Visual Studio Build Tools "
        + "(about 6 GB, asks for administrator rights) and a portable Git are installed. "
        + "The first install takes 30–60 minutes.",
        "Mantenere i file di compilazione occupa circa 3 GB in più e rende gli aggiornamenti più "
        + "rapidi. Servono circa 12 GB liberi. Se mancano, vengono installati i Visual Studio "
        + "Build Tools di Microsoft, gratuiti (circa 6 GB, chiedono i permessi di amministratore), "
        + "e una copia portatile di Git. "
        + "La prima installazione richiede 30–60 minuti.");

    public static string IsoOk => T("Stuntman: Ignition disc found.", "Disco di Stuntman: Ignition riconosciuto.");
    /// <summary>
    /// {0} holds the detail the caller adds about why the image was rejected.
    /// </summary>
    public static string IsoWrong => T("This is not a Stuntman: Ignition Xbox 360 disc image ({0}).",
        "Questa non è un'immagine del disco Xbox 360 di Stuntman: Ignition ({0}).");
    /// <summary>
    /// {0} is the drive and {1} the size in GB. For example, string.Format(NoSpace, "C:\\", 12)
    /// gives "Not enough space on C:\: about 12 GB are needed."
    /// </summary>
    public static string NoSpace => T("Not enough space on {0}: about {1} GB are needed.",
        "Spazio insufficiente su {0}: servono circa {1} GB.");

    /// <summary>
    /// These step labels are also the kind of text that fills {0} in StepFailed.
    /// </summary>
    public static string StepCheckIso => T("Check the disc image", "Verifica dell'immagine del disco");
    public static string StepTools => T("Microsoft build tools", "Strumenti di compilazione Microsoft");
    public static string StepGit => T("Git", "Git");
    public static string StepSource => T("Download the port's source", "Download dei sorgenti del port");
    public static string StepExtract => T("Extract the disc", "Estrazione del disco");
    public static string StepBuild => T("Generate and compile the game", "Generazione e compilazione del gioco");
    public static string StepFinish => T("Shortcut and cleanup", "Collegamento e pulizia");

    public static string DownloadingBuildTools => T("Downloading the Build Tools installer…",
        "Download del programma di installazione dei Build Tools…");
    public static string InstallingBuildTools => T(
        "Installing the Build Tools (see the Visual Studio Installer window)…",
        "Installazione dei Build Tools (vedi la finestra di Visual Studio Installer)…");
    public static string BuildToolsFailed => T("The Visual Studio Build Tools could not be installed.",
        "Non è stato possibile installare i Visual Studio Build Tools.");

    public static string BuildPreparing => T("Preparing…", "Preparazione…");
    public static string BuildSdk => T("Downloading and building the ReXGlue SDK…",
        "Download e compilazione dell'SDK ReXGlue…");
    public static string BuildCodegen => T("Translating the game's code to C++…",
        "Traduzione del codice del gioco in C++…");
    public static string BuildCompile => T("Compiling…", "Compilazione…");
    public static string BuildCopy => T("Copying the game…", "Copia del gioco…");
    public static string BuildFailed => T("The build did not produce the game.",
        "La compilazione non ha prodotto il gioco.");

    /// <summary>
    /// {0} is a step name and {1} its exit code. For example, string.Format(StepFailed, StepGit, 1)
    /// gives "Git failed (code 1)."
    /// </summary>
    public static string StepFailed => T("{0} failed (code {1}).", "{0} non riuscito (codice {1}).");
    public static string InstallDone => T("Installed. A \"Stuntman Ignition\" shortcut is on your desktop.",
        "Installato. Sul desktop trovi il collegamento \"Stuntman Ignition\".");
    /// <summary>
    /// {0} sits directly before "Press", so the inserted text needs its own closing punctuation.
    /// With BuildFailed it reads "Installation failed: The build did not produce the game. Press
    /// Install…". {1} is the log path.
    /// </summary>
    public static string InstallFailed => T(
        "Installation failed: {0} Press Install to retry; finished steps are kept. Log: {1}",
        "Installazione non riuscita: {0} Premi Installa per riprovare: i passi già fatti "
        + "vengono mantenuti. Log: {1}");
    public static string ShowLog => T("Show log", "Mostra log");
    public static string ConfirmCancelInstall => T("Stop the installation? You can resume it later.",
        "Interrompere l'installazione? Potrai riprenderla più tardi.");

    /// <summary>
    /// {0} is the version text shown on the update button.
    /// </summary>
    public static string UpdateAvailable => T("UPDATE TO {0}", "AGGIORNA ALLA {0}");
    public static string ConfirmUpdate => T(
        "Update to version {0}? The new setup downloads the port's source and rebuilds "
        + "the game on this PC from the game files already installed (no ISO needed): "
        + "about 10–20 minutes. Saves, achievements and settings are kept.",
        "Aggiornare alla versione {0}? "
        + "Il nuovo setup scarica i sorgenti del port e ricompila il gioco su questo PC "
        + "dai file del gioco già installati (non serve la ISO): circa 10–20 minuti. "
        + "Salvataggi, obiettivi e impostazioni restano.");
    /// <summary>
    /// P0 formats {0} as a percentage with no decimals, so the value is a fraction. For example,
    /// 0.5 gives "50%" under en-US. The percent layout follows the culture that string.Format uses.
    /// </summary>
    public static string UpdateDownloading => T("Downloading the update… {0:P0}",
        "Download dell'aggiornamento… {0:P0}");
    public static string UpdateFailed => T("The update could not be downloaded: {0}",
        "Impossibile scaricare l'aggiornamento: {0}");
    /// <summary>
    /// It starts in lowercase and ends with a period, so it reads correctly after a colon. One
    /// example is the {0} slot of UpdateFailed.
    /// </summary>
    public static string UpdateCorrupt => T("the downloaded file doesn't match the release ({0}).",
        "il file scaricato non corrisponde alla release ({0}).");
    public static string Update => T("UPDATE", "AGGIORNA");
    public static string Updating => T("UPDATING…", "AGGIORNAMENTO…");
    public static string UpdateTitle => T("UPDATE", "AGGIORNAMENTO");
    /// <summary>
    /// {0} is the version and {1} the install folder.
    /// </summary>
    public static string UpdateIntro => T(
        "Version {0} is rebuilt from the game files already in {1}. "
        + "Saves, achievements and settings are kept.",
        "La versione {0} viene ricompilata dai file del gioco già presenti in {1}. "
        + "Salvataggi, obiettivi e impostazioni restano.");
    public static string StepCheckFiles => T("Check the installed game", "Verifica del gioco installato");
    public static string StepLinkFiles => T("Use the extracted game files", "Uso dei file del gioco estratti");
    /// <summary>
    /// The doubled backslash shows as a single one, so the message reads game\default.xex.
    /// </summary>
    public static string UpdateNoGameFiles => T(
        "The extracted game files (game\\default.xex) are missing from the install folder: "
        + "install again from the ISO.",
        "Nella cartella di installazione mancano i file del gioco estratti "
        + "(game\\default.xex): reinstalla dalla ISO.");
    /// <summary>
    /// UpdateCloseGame asks the player to quit the running game and then press Update again.
    /// </summary>
    public static string UpdateCloseGame => T("Close the game first, then press Update again.",
        "Chiudi prima il gioco, poi premi di nuovo Aggiorna.");
    public static string UpdateDone => T("Updated to version {0}.", "Aggiornato alla versione {0}.");
    public static string UpdateFailedBuild => T(
        "Update failed: {0} Press Update to retry. Log: {1}",
        "Aggiornamento non riuscito: {0} Premi Aggiorna per riprovare. Log: {1}");

    public static string Uninstall => T("Uninstall", "Disinstalla");
    /// <summary>
    /// {0} is the install folder. The Documents\stuntman path appears only as displayed text, and
    /// Italian shows the folder as "Documenti".
    /// </summary>
    public static string ConfirmUninstall => T(
        "Remove the game from {0} and its shortcuts? Saves and achievements in "
        + "Documents\\stuntman are kept.",
        "Rimuovere il gioco da {0} e i suoi collegamenti? Salvataggi e obiettivi in "
        + "Documenti\\stuntman restano.");
    public static string Yes => T("Yes", "Sì");
    /// <summary>
    /// Despite its name, this property returns "Cancel"/"Annulla", the negative choice next to Yes.
    /// </summary>
    public static string No => T("Cancel", "Annulla");
    public static string ConfirmDeleteSaves => T(
        "Delete all saves and start the career from scratch? A backup is made first.",
        "Cancellare tutti i salvataggi e ricominciare la carriera da zero? Prima viene fatto "
        + "un backup.");
    public static string ConfirmResetAchievements => T(
        "Mark every achievement as locked again? A backup is made first.",
        "Riportare tutti gli obiettivi a bloccati? Prima viene fatto un backup.");
    /// <summary>
    /// {0} is the backup's date. The Italian "del" expects a date in that slot.
    /// </summary>
    public static string ConfirmRestore => T(
        "Replace the current saves and achievements with this backup from {0}? "
        + "The current state is backed up first.",
        "Sostituire salvataggi e obiettivi attuali con questo backup del {0}? "
        + "Prima viene fatto un backup dello stato attuale.");
    /// <summary>
    /// The escaped quotes surround the replay name inserted at {0}.
    /// </summary>
    public static string ConfirmDeleteReplay => T("Delete the replay \"{0}\"?",
        "Eliminare il replay \"{0}\"?");
    public static string ConfirmDeleteBackup => T("Delete the backup from {0}?",
        "Eliminare il backup del {0}?");
    public static string BackupDone => T("Backup saved.", "Backup salvato.");
    public static string SavesDeleted => T("Saves deleted. The game starts a new career.",
        "Salvataggi cancellati. Il gioco inizierà una nuova carriera.");
    public static string AchievementsReset => T("Achievements reset.", "Obiettivi azzerati.");
    public static string Restored => T("Backup restored.", "Backup ripristinato.");
    /// <summary>
    /// NothingToBackUp is the message shown when there are no saves to copy.
    /// </summary>
    public static string NothingToBackUp => T("Nothing to back up yet.",
        "Non c'è ancora niente da salvare.");

    /// <summary>
    /// The file name stuntman.exe appears in both languages exactly as written.
    /// </summary>
    public static string ExeMissing => T("stuntman.exe not found: put the launcher next to it.",
        "stuntman.exe non trovato: metti il launcher nella stessa cartella.");
    public static string DataMissing => T("Game files not found: the game folder (game\\default.xex) is missing.",
        "File del gioco non trovati: manca la cartella game (game\\default.xex).");
    /// <summary>
    /// {0} is the game's error code, and the message points to the log toggle under the Advanced
    /// tab.
    /// </summary>
    public static string Crashed => T("The game closed with error {0}. Turn on the log file in Advanced to see why.",
        "Il gioco si è chiuso con errore {0}. Attiva il file di log in Avanzate per capire perché.");
    /// <summary>
    /// {0} takes the reason the game could not be started, filled by the caller.
    /// </summary>
    public static string StartFailed => T("Could not start the game: {0}", "Impossibile avviare il gioco: {0}");
}
