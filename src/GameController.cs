/*
 * Drives the launcher's main screen: on start it asks the game API whether the launcher and the
 * game have newer versions, keeps the answers in static flags, and sets button labels and enabled
 * states from them. Scene references are copied into static fields in Awake so static methods such
 * as Refresh can reach them without an instance, which means Awake must run before any static
 * member is used. Button handlers start installs, updates or runs through the Launcher object and
 * then disable buttons; Refresh is what turns them back on.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    public static string key = "version";
    private static string pathGameUpdate = "api/game/v1/check_update";
    private static string pathLauncherUpdate = "api/game/v1/check_version_launcher";
    public static Launcher game;

    public static Text txtMainButton;
    public static GameObject objLoadingBar;
    public static Slider loadingBar;
    public static Text txtProcess;
    public static Text txtBytesReceived;
    public static Button btnMainButton;
    public static Button btnUpdateLauncherButton;
    public static TextMeshProUGUI txtGameInfo;
    /// <summary>
    /// Together with isMaintained, decides the main button label in Refresh.
    /// </summary>
    public static bool hasUpdate;
    public static bool isMaintained;

    public static bool hasUpdateLauncher;
    public static Slider loadingLauncherBar;
    public static GameObject objUpdateLauncher;
    public static GameObject objError;
    public static TextMeshProUGUI txtError;

    [SerializeField] Launcher m_game;
    [SerializeField] Text m_txtMainButton;
    [SerializeField] GameObject m_objLoadingBar;
    [SerializeField] Slider m_LoadingBar;
    [SerializeField] Text m_txtProcess;
    [SerializeField] Text m_txtBytesReceived;
    [SerializeField] Button m_btnMainButton;
    [SerializeField] Button m_btnUpdateLauncherButton;
    [SerializeField] TextMeshProUGUI m_txtGameInfo;
    [SerializeField] GameObject m_objUpdateLauncher;
    [SerializeField] TextMeshProUGUI m_txtLauncherVer;
    [SerializeField] Text m_txtLauncherAvailable;
    [SerializeField] Slider m_loadingLauncherBar;
    [SerializeField] Text m_txtUpdateLauncher;
    [SerializeField] Button m_btnChooseLocation;
    [SerializeField] GameObject m_objError;
    [SerializeField] TextMeshProUGUI m_txtError;
    


    static TextMeshProUGUI txtLauncherVer;
    static Text txtLauncherAvailable;
    static Text txtUpdateLauncher;
    static Button btnChooseLocation;

    /// <summary>
    /// Download size in GB rounded to two decimals, shown by SetUIGameInfo; 0 when unknown or when
    /// no update is needed.
    /// </summary>
    private static double sizeToDownGame;

    private void Awake()
    {
        txtMainButton = m_txtMainButton;
        objLoadingBar = m_objLoadingBar;
        loadingBar = m_LoadingBar;
        txtProcess = m_txtProcess;
        txtBytesReceived = m_txtBytesReceived;
        btnMainButton = m_btnMainButton;
        txtGameInfo = m_txtGameInfo;
        btnUpdateLauncherButton = m_btnUpdateLauncherButton;
        objUpdateLauncher = m_objUpdateLauncher;
        txtLauncherVer = m_txtLauncherVer;
        txtLauncherAvailable = m_txtLauncherAvailable;
        loadingLauncherBar = m_loadingLauncherBar;
        txtUpdateLauncher = m_txtUpdateLauncher;
        btnChooseLocation = m_btnChooseLocation;
        objError = m_objError;
        txtError = m_txtError;
        game = m_game;
		// The main button stays disabled until Start finishes its checks and calls Refresh.
		btnMainButton.interactable = false;
    }

    async void Start()
    {
        // Loads the installed version first so the update checks send what is actually on disk.
        game.SetGameVersionFromText();

        SetUILauncherVersion(game.launcherVersion);
        // The launcher check runs before the game check; both write isMaintained, so the later
        // game check's value is the one Refresh uses.
        hasUpdateLauncher = await CheckUpdate(pathLauncherUpdate, game.launcherVersion , false);
        
        if (hasUpdateLauncher)
        {
            objUpdateLauncher.SetActive(true);
            txtLauncherAvailable.text = "Launcher v" + game.launcherVersion + " is available!";
            if (game.LauncherUpdateInstalled())
            {
                // Writes through the serialized field; Refresh writes the same label through the
                // static copy.
                m_txtUpdateLauncher.text = "Run";
            }
        }
        else if(!hasUpdateLauncher && game.LauncherUpdateInstalled())
        {
            // A leftover downloaded launcher update is removed when no newer launcher is offered.
            game.CleanLauncherUpdate();
            await Task.Delay(50);

        }

        hasUpdate = await CheckUpdate(pathGameUpdate,game.version, true);
        // Fetched even without an update; GetSizeToDownload returns 0 if the HEAD request fails or
        // has no length.
        sizeToDownGame = await GetSizeToDownload();
        
        SetUIGameInfo(game.fileAddress);
        Refresh();

        game.ExtractZipIfHave();
        // vSyncCount must be 0, or Unity ignores targetFrameRate and follows the display refresh
        // instead.
        Application.targetFrameRate = 20;
        QualitySettings.vSyncCount = 0;
    }

    public async Task<bool> CheckGameVersion()
    {
        // Re-runs the game check on demand; the popup, size lookup and UI refresh happen only when
        // an update is found.
        hasUpdate = await CheckUpdate(pathGameUpdate, game.version, true);
        if (hasUpdate)
        {
            Launcher.ShowErrorPopup("Game have a new version! ", true);
            sizeToDownGame = await GetSizeToDownload();
            Refresh();
            SetUIGameInfo(game.fileAddress);
        }
        return hasUpdate;
    }

    private async Task<double> GetSizeToDownload()
    {
        // A HEAD request returns only headers, so Content-Length gives the download size without
        // fetching the file.
        var www = UnityWebRequest.Head(game.URL);
        try
        {
            www.SendWebRequest();

            // Polls completion by yielding each frame instead of awaiting the request operation
            // directly.
            while (!www.isDone)
            {
                await Task.Yield();
            }

            if (www.result == UnityWebRequest.Result.Success)
            {
                var speclength = www.GetResponseHeader("Content-Length");
                if (speclength != null)
                {
                    double length;
                    // A failed parse leaves length at 0. Example: 1610612736 bytes divided by 1024
                    // cubed gives 1.5 GB.
                    double.TryParse(speclength, out length);
                    length = Math.Round(length / Mathf.Pow(1024, 3), 2);
                    return length;
                }
            }
            return 0;
        }
        finally
        {
            www?.Dispose();
        }

    }


    private async Task<bool> CheckUpdate(string path, string appVersion, bool isGame)
    {
        var result = await GetVersion(path, appVersion);

        isMaintained = result.maintenance;
        // Under maintenance the UI is refreshed at once; for the game, the server version is
        // stored only when nothing is installed, and no update is reported.
        if (isMaintained)
        {
            Refresh();
            if (isGame)
            {
                if (!game.Installed())
                    game.SetGameVersion(result.version, result.linkDownload);
                    
                return false;
            }
        }

        // A response without a download link never counts as an update, whatever its version.
        if (string.IsNullOrEmpty(result.linkDownload))
        {
            return false;
        }
        // Versions are not compared here; any response carrying a link, outside the game
        // maintenance case, counts as an update.
        if (!isGame)
        {
            game.SetLauncherVersion(result.version, result.linkDownload);
        }
        else
        {
            game.SetGameVersion(result.version, result.linkDownload);
        }

        return true;
    }

    public static void Refresh()
    {
        if (game.Installed())
        {
            // For an installed game the label priority is UPDATE, then MAINTENANCE, then PLAY;
            // maintenance disables the button even when UPDATE is shown.
            if (hasUpdate)
            {
                txtMainButton.text = "UPDATE";
            }
            else if (isMaintained)
            {
                txtMainButton.text = "MAINTENANCE";
            }
            else
            {
                txtMainButton.text = "PLAY";
            }
            btnMainButton.interactable = !isMaintained;
        }
        else
        {
            txtMainButton.text = "INSTALL GAME";
            // Installing is allowed only once an install location is known.
            btnMainButton.interactable = !string.IsNullOrEmpty(game.fileAddress);
        }

        if (game.LauncherUpdateInstalled())
        {
            txtUpdateLauncher.text = "Run";
            loadingLauncherBar.gameObject.SetActive(false);
        }
        
        // These are always re-enabled, undoing what the click handlers disabled.
        btnUpdateLauncherButton.interactable = true;
        btnChooseLocation.interactable = true;
    }

    public void ClickMainButton()
    {
        // Fresh installs and updates both go through Install, and the location cannot change while
        // it runs.
        if (!game.Installed())
        {
            game.Install();
            btnChooseLocation.interactable = false;
        }
        else if (hasUpdate)
        {
            game.Install();
            btnChooseLocation.interactable = false;
        }
        else
        {
            game.Run();
        }

        // Every path leaves the main and launcher buttons disabled until Refresh runs again.
        btnMainButton.interactable = false;
        btnUpdateLauncherButton.interactable = false;
    }

    public void ClickUpdateLauncher()
    {


        // An already downloaded launcher update takes precedence and is run; otherwise one is
        // downloaded if available.
        if (game.LauncherUpdateInstalled())
        {
            game.RunLauncherUpdate();
        }
        else if (hasUpdateLauncher)
        {
            game.InstallLauncher();
        }
        btnUpdateLauncherButton.interactable = false;
        btnMainButton.interactable = false;
        btnChooseLocation.interactable = false;
    }

    public static void TurnOffAllButtons()
    {
        btnUpdateLauncherButton.interactable = false;
        btnMainButton.interactable = false;
        btnChooseLocation.interactable = false;
    }

    public void ClickLocationInstall()
    {
        ChangeLocationInstall();
    }

    async void ChangeLocationInstall()
    {
        var paths = SFB.StandaloneFileBrowser.OpenFolderPanel("", game.fileAddress, false);
        string targetPath = "";
        foreach (var path in paths)
        {
            targetPath += path;
        }
        // An empty selection keeps the current game location.
        targetPath = string.IsNullOrEmpty(targetPath) ? game.fileAddress : targetPath;

        game.SetGameLocation(targetPath, true);
        
        // Reads the version at the new location so the update check reflects what is installed
        // there.
        game.SetGameVersionFromText();

        hasUpdate = await CheckUpdate(pathGameUpdate, game.version, true);
        if (hasUpdate)
        {
            sizeToDownGame = await GetSizeToDownload();
        }
        else
        {
            // With no update there is nothing to download, so the size shows as 0.
            sizeToDownGame = 0;
        }

        SetUIGameInfo(targetPath);
        Refresh();
    }

    public void ClickSignUp()
    {
        Application.OpenURL("https://www.player-portal.example/register-account");
    }

    public void ClickHome()
    {
        Application.OpenURL("https://www.survival-arena.example/");
    }
    public void ClickBtnYes()
    {
        game.RunAsAdministrator();
    }
    public void ClickBtnConfirm()
    {
        objError.SetActive(false);
    }
    public void ClickBtnNo()
    {
        objError.SetActive(false);
    }

    private static async Task<Entity> GetVersion(string path, string appVersion)
    {
        // The OS field is always sent as MAC, whatever platform runs the launcher.
        var entity = new Entity() { version = appVersion, operaSystem = "MAC" };
        // Depends on the LogInAPI singleton having run Awake; request exceptions are rethrown to
        // the caller.
        return await LogInAPI.Singleton.GetVersion(path, entity);
    }

    public static void SetUILauncherVersion(string version)
    {
        txtLauncherVer.text = "V" + version;
    }

    public static void SetUIGameInfo(string pathInstall)
    {
        // Size, version, a fixed online line, then the install path on its own line.
        txtGameInfo.text = $"Size: {sizeToDownGame} GB" +
            $"\nVersion: {game.version} " +
            "\nOnline Required: YES " +
            "\nInstall Path:" +
            $"\n{pathInstall}";
    }

    private void OnApplicationQuit()
    {
        // A downloaded launcher update is cleaned up on exit.
        if (game.LauncherUpdateInstalled())
        {
            game.CleanLauncherUpdate();
        }
    }
}
