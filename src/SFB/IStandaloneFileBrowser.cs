namespace SFB
{
  /// <summary>
  /// The interface for the native File Browsers.
  /// </summary>
  public interface IStandaloneFileBrowser
  {
    /// <summary>
    /// Open file browser and allow to select one file.
    /// </summary>
    /// <param name="title">The file browser title.</param>
    /// <param name="directory">Base directory.</param>
    /// <param name="extensions">File extensions to filter in the file browser ("png,jpg" format, without the dots),
    /// If this parameter is null then the dialog will recognize only folders as accepted file type.
    /// If this parameter is empty then the dialog will show all folder contents and will not filter it.</param>
    /// <param name="multiselect">Allows multiple file selection.</param>
    /// <returns>The array of selected file paths (zero length array if the dialog is canceled).</returns>
    string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect);

    /// <summary>
    /// Open file browser and allow to select one folder.
    /// </summary>
    /// <param name="title">The file browser title.</param>
    /// <param name="directory">Base directory.</param>
    /// <param name="multiselect">Allows multiple folder selection.</param>
    /// <returns>The array of selected folder paths (zero length array if the dialog is canceled).</returns>
    string[] OpenFolderPanel(string title, string directory, bool multiselect);

    /// <summary>
    /// Open file browser to enter/create file name and allow to choose target folder and file extension.
    /// </summary>
    /// <param name="title">The file browser title.</param>
    /// <param name="directory">Base directory.</param>
    /// <param name="defaultName">Default file name without an extension.</param>
    /// <param name="extensions">File extensions to filter in the file browser ("png,jpg" format, without the dots),
    /// The first one will be used as a file extension for a new file if the user does not specify it explicitly.
    /// If this parameter is null then no file extension will be used and the dialog will recognize only folders and shows all files with no filtering.</param>
    /// <returns>The path of the saved file (zero length string if the dialog is canceled).</returns>
    string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions);

    /// <summary>
    /// Asynchronous open file browser and allow to select one file.
    /// </summary>
    /// <param name="title">The file browser title.</param>
    /// <param name="directory">Base directory.</param>
    /// <param name="extensions">File extensions to filter in the file browser ("png,jpg" format, without the dots).
    /// If this parameter is null then the dialog will recognize only folders as accepted file type.
    /// If this parameter is empty then the dialog will show all folder contents and will not filter it.</param>
    /// <param name="multiselect">Allows multiple file selection.</param>
    /// <param name="cb">Called when the dialog is closed with the array of selected file paths (zero length array if the dialog is canceled).</param>
    void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect,
      System.Action<string[]> cb);

    /// <summary>
    /// Asynchronous open file browser and allow to select one folder.
    /// </summary>
    /// <param name="title">The file browser title.</param>
    /// <param name="directory">Base directory.</param>
    /// <param name="multiselect">Allows multiple folder selection.</param>
    /// <param name="cb">Called when the dialog is closed with the array of selected folder paths (zero length array if the dialog is canceled).</param>
    void OpenFolderPanelAsync(string title, string directory, bool multiselect,
      System.Action<string[]> cb);

    /// <summary>
    /// Asynchronously open file browser to enter/create file name and allow to choose target folder and file extension.
    /// </summary>
    /// <param name="title">The file browser title.</param>
    /// <param name="directory">Base directory.</param>
    /// <param name="defaultName">Default file name without an extension.</param>
    /// <param name="extensions">File extensions to filter in the file browser ("png,jpg" format, without the dots),
    /// The first one will be used as a file extension for a new file if the user does not specify it explicitly.
    /// If this parameter is null then no file extension will be used and the dialog will recognize only folders and shows all files with no filtering.</param>
    /// <param name="cb">Called when the dialog is closed with the path of the saved file (zero length string if the dialog is canceled).</param>
    void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions,
      System.Action<string> cb);
  }
}
