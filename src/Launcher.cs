/*
 * Installs, updates and starts a game, and updates the launcher itself, from downloads and files
 * on disk. Awake copies the popup buttons set in the scene into static fields and picks the
 * install folder, either from a saved location file or a default under persistentDataPath. The
 * game counts as installed when a version file named after GameController.key exists in that
 * folder. Install and InstallLauncher both go through Download, which writes to a .part file and
 * reports progress and completion through callbacks. The game zip is then unpacked into the
 * install folder and its version recorded; the launcher zip is unpacked into a separate update
 * folder that RunLauncherUpdate starts. Failures reach the user through ShowErrorPopup, which
 * needs Awake to have run first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;

public class Launcher : MonoBehaviour
{
    private const string zipName = "game.zip";
    private const string locationFile = "location.txt";
    private const string launcherUpdateFolder = "LauncherUpdate";

    public string version;
    public string launcherVersion;
    public string fileAddress;
    public string URL;
    public string launcherURL;

    static GameObject btnConfirm;
    static GameObject btnYes;
    static GameObject btnNo;

    [SerializeField] GameController m_gameController;
    [SerializeField] string m_gameExecutable;
    [SerializeField] string m_launcherExecutable;
    [SerializeField] GameObject m_btnConfirm;
    [SerializeField] GameObject m_btnYes;
    [SerializeField] GameObject m_btnNo;

    /// <summary>
    /// Holds the installed version as text, and its existence alone decides Installed.
    /// </summary>
    private string VersionFile => Path.Combine(fileAddress, GameController.key + ".txt");
    private static string LocationFile => Path.Combine(Application.persistentDataPath, locationFile);
    private static string LauncherUpdateFolder => Path.Combine(Application.persistentDataPath, launcherUpdateFolder);

    private void Awake()
    {
        btnConfirm = m_btnConfirm;
        btnYes = m_btnYes;
        btnNo = m_btnNo;
        // The saved location is used exactly as read, without trimming.
        fileAddress = File.Exists(LocationFile) ? File.ReadAllText(LocationFile) : Path.Combine(Application.persistentDataPath, "Game");
    }

    public void SetGameVersionFromText()
    {
        // Trim drops a trailing line break from the file; a missing file gives an empty version.
        version = Installed() ? File.ReadAllText(VersionFile).Trim() : "";
    }

    public bool Installed()
    {
        return File.Exists(VersionFile);
    }

    public void SetGameVersion(string version, string link)
    {
        this.version = version;
        URL = link;
    }

    public void SetLauncherVersion(string version, string link)
    {
        launcherVersion = version;
        launcherURL = link;
    }

    public void SetGameLocation(string path, bool save)
    {
        fileAddress = path;
        if (save)
        {
            // Creates persistentDataPath if it is missing, since WriteAllText doesn't create
            // folders; an existing folder is left as it is.
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(LocationFile, path);
        }
    }

    public void Install()
    {
        GameController.objLoadingBar.SetActive(true);
        Download(URL, Path.Combine(fileAddress, zipName), e =>
        {
            // A ProgressPercentage of 42 gives a slider value of 0.42 and the text 42%; 5242880
            // bytes received show as 5.00 MB, one MB being 1048576 bytes.
            GameController.loadingBar.value = e.ProgressPercentage / 100f;
            GameController.txtProcess.text = e.ProgressPercentage + "%";
            GameController.txtBytesReceived.text = $"{e.BytesReceived / 1048576f:0.00} MB / {e.TotalBytesToReceive / 1048576f:0.00} MB";
        }, () =>
        {
            GameController.objLoadingBar.SetActive(false);
            ExtractZipIfHave();
        });
    }

    public async void ExtractZipIfHave()
    {
        var zip = Path.Combine(fileAddress, zipName);
        // With no zip present nothing changes, and the buttons are left as they were.
        if (!File.Exists(zip))
            return;

        GameController.TurnOffAllButtons();
        // The extraction runs on a pool thread so the main thread keeps working; the continuation
        // resumes on the captured context. Existing files are overwritten.
        await Task.Run(() => ZipFile.ExtractToDirectory(zip, fileAddress, true));
        File.Delete(zip);
        // The version is written only after extraction and deleting the zip, so Installed turns
        // true only once the files are in place.
        File.WriteAllText(VersionFile, version);
        GameController.hasUpdate = false;
        GameController.Refresh();
    }

    public async void Run()
    {
        // GameController turns the buttons off when this returns, so Refresh must come later.
        await Task.Yield();
        // When CheckGameVersion gives true, the game is not started.
        if (await m_gameController.CheckGameVersion())
            return;

        // Starts the game with the install folder as its working directory.
        Process.Start(new ProcessStartInfo(Path.Combine(fileAddress, m_gameExecutable)) { WorkingDirectory = fileAddress });
        GameController.Refresh();
    }

    public void InstallLauncher()
    {
        GameController.loadingLauncherBar.gameObject.SetActive(true);
        var zip = Path.Combine(Application.persistentDataPath, "launcher.zip");
        Download(launcherURL, zip, e => GameController.loadingLauncherBar.value = e.ProgressPercentage / 100f, () =>
        {
            // Overwrites files left in the update folder by an earlier update.
            ZipFile.ExtractToDirectory(zip, LauncherUpdateFolder, true);
            File.Delete(zip);
            GameController.Refresh();
        });
    }

    public bool LauncherUpdateInstalled()
    {
        // The folder's existence alone counts as an installed launcher update.
        return Directory.Exists(LauncherUpdateFolder);
    }

    public void RunLauncherUpdate()
    {
        Process.Start(Path.Combine(LauncherUpdateFolder, m_launcherExecutable));
        Application.Quit();
    }

    public void CleanLauncherUpdate()
    {
        Directory.Delete(LauncherUpdateFolder, true);
    }

    public static void ShowErrorPopup(string message, bool isConfirm)
    {
        GameController.txtError.text = message;
        btnConfirm.SetActive(isConfirm);
        btnYes.SetActive(!isConfirm);
        btnNo.SetActive(!isConfirm);
        GameController.objError.SetActive(true);
    }

    public void RunAsAdministrator()
    {
        // UseShellExecute is needed for a Verb to apply; on Windows, runas asks for elevation.
        // Elsewhere the verb is empty.
        var startInfo = new ProcessStartInfo(Environment.ProcessPath) { UseShellExecute = true, Verb = OperatingSystem.IsWindows() ? "runas" : "" };
        // Skip(1) drops the first element, the program path, so only the real arguments are passed
        // on.
        foreach (var argument in Environment.GetCommandLineArgs().Skip(1))
            startInfo.ArgumentList.Add(argument);
        Process.Start(startInfo);
        Application.Quit();
    }

    // The file is written under another name until the download is whole.
    private void Download(string link, string file, Action<DownloadProgressChangedEventArgs> progress, Action done)
    {
        // For example, C:/Game/game.zip downloads to C:/Game/game.zip.part.
        var part = file + ".part";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var client = new WebClient();
            client.DownloadProgressChanged += (sender, e) => progress(e);
            client.DownloadFileCompleted += (sender, e) =>
            {
                client.Dispose();
                if (e.Error != null)
                {
                    // The cause is taken from InnerException when there is one, so that
                    // DownloadFailed can tell an UnauthorizedAccessException apart.
                    DownloadFailed(e.Error.InnerException ?? e.Error);
                    return;
                }
                // Overwrite replaces any file already at the final name.
                File.Move(part, file, true);
                done();
            };
            client.DownloadFileAsync(new Uri(link), part);
        }
        catch (Exception e)
        {
            // Catches synchronous failures, such as an address that is not a valid URI or a folder
            // that can't be created.
            DownloadFailed(e);
        }
    }

    private static void DownloadFailed(Exception e)
    {
        // A write denial gets a Yes/No popup offering a restart as administrator, and no Refresh.
        // Any other error shows its message with a Confirm button, followed by a Refresh.
        if (e is UnauthorizedAccessException)
        {
            ShowErrorPopup("The install folder can't be written. Run the launcher as administrator?", false);
            return;
        }
        ShowErrorPopup(e.Message, true);
        GameController.Refresh();
    }
}
