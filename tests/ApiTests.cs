/*
 * Checks LogInAPI's login and version calls against a local GameServer that reports game version
 * 1.2.0 and launcher version 2.0.0, is not in maintenance and serves an empty temporary folder.
 * Each test gets a fresh API object from Api and reads the result objects the awaited calls
 * return.
 */
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class ApiTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own server on its
    /// own port.
    /// </summary>
    readonly GameServer server = World.Server("1.2.0", "2.0.0", false, World.NewFolder());

    // As the program joins it: the singleton on a GameObject, its addresses set as the scene sets them, woken with Awake.
    LogInAPI Api()
    {
        var api = new GameObject("LogInAPI", typeof(LogInAPI)).GetComponent<LogInAPI>();
        Scene.Set(api, "m_authURL", server.address + "api/authenticate1");
        Scene.Set(api, "m_gameApiURL", server.address);
        Scene.Call(api, "Awake");
        // The singleton is returned rather than the local component, so the calls go through
        // whatever Awake registered.
        return LogInAPI.Singleton;
    }

    [Fact]
    public async Task LogInGivesATokenOrAnErrorWithItsDetail()
    {
        var dto = new LogInDto { account = "alice", password = "secret", code = "", macAddress = GetMacAddress.GetMacAddreessFunc() };
        var accepted = await Api().LogIn(dto);
        Assert.False(accepted.isError);
        Assert.False(string.IsNullOrEmpty(accepted.id_token));

        // Only the password changes on the same dto, so the refusal comes from the password alone;
        // a refusal is expected to carry 401 and a detail but no token.
        dto.password = "wrong";
        var refused = await Api().LogIn(dto);
        Assert.True(refused.isError);
        Assert.Equal(401, refused.errorCode);
        Assert.False(string.IsNullOrEmpty(refused.detail));
        Assert.Null(refused.id_token);
    }

    [Fact]
    public async Task GetVersionGivesALinkOnlyToAnOlderVersionAndAnUnknownPathAnEmptyEntity()
    {
        // 1.0.0 is older than the served 1.2.0, so a link to the served game.zip is expected;
        // 2.0.0 equals the server's launcher version, so that link is empty.
        var older = await Api().GetVersion("api/game/v1/check_update", new Entity { version = "1.0.0", operaSystem = "MAC" });
        Assert.Equal("1.2.0", older.version);
        Assert.Equal(server.address + "game.zip", older.linkDownload);

        var latest = await Api().GetVersion("api/game/v1/check_version_launcher", new Entity { version = "2.0.0", operaSystem = "MAC" });
        Assert.Equal("2.0.0", latest.version);
        Assert.Equal("", latest.linkDownload);

        var unknown = await Api().SavePath("api/game/v1/save_path", new Entity { version = "1.0.0", operaSystem = "MAC" });
        Assert.Null(unknown.version);
    }
}
