// Stand-ins for two plug-ins that can't be had here: TextMeshPro (TMPro) and the standalone file
// browser (SFB), whose interface is src/SFB/IStandaloneFileBrowser.cs. Only what src/ calls.
using System;

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }

    public class TMP_FontAsset : UnityEngine.Object { }
}

namespace SFB
{
    public struct ExtensionFilter { }

    public static class StandaloneFileBrowser
    {
        // Asks on the console; an empty answer is a cancel.
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            Console.WriteLine($"{title}Choose a folder (now {directory}); an empty line cancels:");
            var path = Console.ReadLine();
            return string.IsNullOrEmpty(path) ? new string[0] : new[] { path };
        }
    }
}
