/// <summary>
/// Version-check payload sent to and parsed from the game API.
/// </summary>
public class Entity
{
    public string version;
    public string operaSystem;
    public string linkDownload;
    public bool maintenance;
}
