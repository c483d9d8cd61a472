/*
 * Drives the launcher scene end to end and checks the results through the static GameController
 * fields. Each test prepares a temporary data folder, and the server folder holds game.zip and
 * launcher.zip. Each zip holds a shell script that writes a marker file into that server folder
 * when it runs, which shows that the game or new launcher really started. Launch comes before any
 * click because it sets persistentDataPath and creates the server and scene. The helpers then poll
 * the UI until the expected state appears.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// What the launcher does, through the scene as the example builds it, against the stand-in server.
public class LauncherTests
{
    /// <summary>
    /// data becomes the launcher's persistentDataPath; serve holds the served zips and receives the
    /// marker files.
    /// </summary>
    readonly string data = World.NewFolder();
    readonly string serve = World.NewFolder();
    readonly string install;
    GameServer server;
    Scene scene;

    public LauncherTests()
    {
        // The default install folder the tests expect is Game under the data path, as the Install
        // Path shown at start confirms.
        install = Path.Combine(data, "Game");
        // The zips are built before each test, so a test that needs a different game.zip
        // overwrites or deletes it before calling Launch.
        World.Zip(Path.Combine(serve, "game.zip"), "game", Path.Combine(serve, "game-ran"));
        World.Zip(Path.Combine(serve, "launcher.zip"), "launcher", Path.Combine(serve, "launcher-ran"));
    }

    void Launch(string game, string launcher, bool maintenance = false)
    {
        Application.persistentDataPath = data;
        // Zeroing the frame rate and then waiting for 20 tells when the new scene has finished
        // starting; without it the UI could be read before it is filled.
        Application.targetFrameRate = 0;
        // The ??= keeps one server across a second Launch in the same test, so later version
        // arguments are ignored and versions change through server.gameVersion or
        // server.launcherVersion instead.
        server ??= World.Server(game, launcher, maintenance, serve);
        scene = new Scene(server.address);
        World.WaitFor(() => Application.targetFrameRate == 20);
    }

    void Installed(string version)
    {
        // Only version.txt is written; an installed 1.0.0 against a served 1.2.0 makes the
        // launcher offer UPDATE.
        Directory.CreateDirectory(install);
        File.WriteAllText(Path.Combine(install, "version.txt"), version);
    }

    // Waits until the folder's check has ended, so that it can't reach the next scene.
    void ChooseFolder(string answer)
    {
        // Clearing the text first lets the wait below see a fresh write instead of the old info.
        GameController.txtGameInfo.text = "";
        // The folder answer is read from standard input; an empty line acts as a cancel, as the
        // remembered-folder test expects.
        Console.SetIn(new StringReader(answer + "\n"));
        scene.Click("folder");
        World.WaitFor(() => GameController.txtGameInfo.text != "");
    }

    /// <summary>
    /// Both conditions are needed so a label shown on a disabled button, as during maintenance,
    /// doesn't count.
    /// </summary>
    void WaitForMainButton(string text) => World.WaitFor(() => GameController.txtMainButton.text == text && GameController.btnMainButton.interactable);

    [Fact]
    public void StartShowsTheVersionsTheDownloadAndTheInstallButton()
    {
        // 11 << 20 is 11,534,336 zero bytes; divided by 1024³ that is about 0.0107, shown as "0.01
        // GB".
        File.WriteAllBytes(Path.Combine(serve, "game.zip"), new byte[11 << 20]);
        Launch("1.2.0", "2.0.0");
        var screen = scene.Screen();
        Assert.Contains("LauncherVersion: V1.0.0", screen);
        Assert.Contains("Available: Launcher v2.0.0 is available!", screen);
        Assert.Contains($"GameInfo: Size: 0.01 GB | Version: 1.2.0  | Online Required: YES  | Install Path: | {install}", screen);
        Assert.Contains("main [can click]\n    Label: INSTALL GAME", screen);
    }

    [Fact]
    public void StartExtractsAGameZipLeftInTheInstallFolder()
    {
        Directory.CreateDirectory(install);
        // A zip left in the install folder with no version.txt must be extracted at start,
        // removed, and recorded as version 1.2.0.
        File.Copy(Path.Combine(serve, "game.zip"), Path.Combine(install, "game.zip"));
        Launch("1.2.0", "1.0.0");
        WaitForMainButton("PLAY");
        Assert.True(File.Exists(Path.Combine(install, "game")));
        Assert.False(File.Exists(Path.Combine(install, "game.zip")));
        Assert.Equal("1.2.0", File.ReadAllText(Path.Combine(install, "version.txt")));
    }

    [Fact]
    public void InstallDownloadsWithProgressExtractsAndTurnsToPlay()
    {
        Launch("1.2.0", "1.0.0");
        scene.Click("main");
        WaitForMainButton("PLAY");
        // After install the bar is hidden but keeps its finished value and text.
        Assert.False(GameController.objLoadingBar.activeSelf);
        Assert.Equal(1f, GameController.loadingBar.value);
        Assert.Equal("100%", GameController.txtProcess.text);
        Assert.EndsWith(" MB", GameController.txtBytesReceived.text);
        Assert.True(File.Exists(Path.Combine(install, "game")));
        Assert.Equal("1.2.0", File.ReadAllText(Path.Combine(install, "version.txt")));
    }

    [Fact]
    public void UpdateInstallsTheNewVersionOverAnOlderOne()
    {
        Installed("1.0.0");
        Launch("1.2.0", "1.0.0");
        WaitForMainButton("UPDATE");
        scene.Click("main");
        WaitForMainButton("PLAY");
        Assert.Equal("1.2.0", File.ReadAllText(Path.Combine(install, "version.txt")));
        Assert.True(File.Exists(Path.Combine(install, "game")));
    }

    [Fact]
    public void PlayStartsTheGameUnlessTheServerHasANewerVersion()
    {
        Launch("1.2.0", "1.0.0");
        scene.Click("main");
        WaitForMainButton("PLAY");
        scene.Click("main");
        World.WaitFor(() => File.Exists(Path.Combine(serve, "game-ran")));
        WaitForMainButton("PLAY");

        // With a newer server version, clicking PLAY shows an error and switches to UPDATE instead
        // of starting the game.
        server.gameVersion = "1.3.0";
        scene.Click("main");
        WaitForMainButton("UPDATE");
        Assert.True(GameController.objError.activeSelf);
        Assert.Equal("Game have a new version! ", GameController.txtError.text);
    }

    [Fact]
    public void MaintenanceGivesAMainButtonThatCantBeClicked()
    {
        Installed("1.2.0");
        // The maintenance state is checked without waiting, and a click must not start a download.
        Launch("1.2.0", "1.0.0", maintenance: true);
        Assert.Equal("MAINTENANCE", GameController.txtMainButton.text);
        Assert.False(GameController.btnMainButton.interactable);
        scene.Click("main");
        Assert.False(GameController.objLoadingBar.activeSelf);
        Assert.Equal("MAINTENANCE", GameController.txtMainButton.text);
    }

    [Fact]
    public void LauncherUpdateInstallsRunsQuitsAndIsCleanedUp()
    {
        var update = Path.Combine(data, "LauncherUpdate");
        // Running the new launcher quits the application; this handler waits for the marker first,
        // so the marker check after the second click holds.
        Action quit = () =>
        {
            World.WaitFor(() => File.Exists(Path.Combine(serve, "launcher-ran")));
            scene.Quit();
        };
        Application.quitting += quit;
        try
        {
            Launch("1.2.0", "2.0.0");
            scene.Click("launcher");
            World.WaitFor(() => scene.Screen().Contains("Label: Run"));
            Assert.True(File.Exists(Path.Combine(update, "launcher")));
            Assert.False(GameController.loadingLauncherBar.gameObject.activeSelf);
            scene.Click("launcher");
            Assert.True(File.Exists(Path.Combine(serve, "launcher-ran")));
            Assert.False(Directory.Exists(update));
        }
        finally
        {
            // The handler is removed so a later test's quit can't run it.
            Application.quitting -= quit;
        }

        // A leftover update folder with no newer launcher on the server must stay hidden in the UI
        // and be deleted at start.
        Directory.CreateDirectory(update);
        server.launcherVersion = "1.0.0";
        Launch("1.2.0", "1.0.0");
        Assert.False(GameController.objUpdateLauncher.activeSelf);
        Assert.False(Directory.Exists(update));
    }

    [Fact]
    public void ChosenInstallFolderIsRememberedCheckedAndShownAndACancelKeepsIt()
    {
        Installed("1.2.0");
        Launch("1.2.0", "1.0.0");
        WaitForMainButton("PLAY");
        // A new empty folder has no version.txt, so choosing it turns the button back to INSTALL
        // GAME.
        var chosen = World.NewFolder();
        ChooseFolder(chosen);
        WaitForMainButton("INSTALL GAME");
        Assert.EndsWith("Install Path:\n" + chosen, GameController.txtGameInfo.text);

        ChooseFolder("");
        Assert.Equal(chosen, scene.launcher.fileAddress);

        // A fresh scene still shows the chosen folder, so the choice persists in the data path.
        Launch("1.2.0", "1.0.0");
        Assert.Equal(chosen, scene.launcher.fileAddress);
    }

    [Fact]
    public void ErrorPopupClosesANoticeWithConfirmAndAsksAboutAnUnwritableFolder()
    {
        // Without game.zip the download fails, and the popup offers only confirm.
        File.Delete(Path.Combine(serve, "game.zip"));
        Launch("1.2.0", "1.0.0");
        scene.Click("main");
        World.WaitFor(() => GameController.objError.activeSelf);
        Assert.Contains("confirm [can click]", scene.Screen());
        Assert.Contains("yes (hidden)", scene.Screen());
        WaitForMainButton("INSTALL GAME");
        scene.Click("confirm");
        Assert.False(GameController.objError.activeSelf);

        // Not even root may write under /sys.
        ChooseFolder("/sys/launcher-test");
        WaitForMainButton("INSTALL GAME");
        // Installing into an unwritable folder asks about administrator rights with yes and no;
        // answering no closes the popup.
        scene.Click("main");
        Assert.True(GameController.objError.activeSelf);
        Assert.Contains("administrator", GameController.txtError.text);
        Assert.Contains("yes [can click]", scene.Screen());
        Assert.Contains("confirm (hidden)", scene.Screen());
        scene.Click("no");
        Assert.False(GameController.objError.activeSelf);
    }

    [Fact]
    public void SignUpAndHomeOpenTheirAddresses()
    {
        Launch("1.2.0", "1.0.0");
        // Both buttons print "Opening" and their address to the console, which World.Output
        // captures.
        var output = World.Output(() =>
        {
            scene.Click("signup");
            scene.Click("home");
        });
        Assert.Contains("Opening https://www.player-portal.example/register-account", output);
        Assert.Contains("Opening https://www.survival-arena.example/", output);
    }
}
