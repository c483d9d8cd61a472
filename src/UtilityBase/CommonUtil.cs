/*
 * Static helpers for the interface. On-screen ordering works through a list of SortNode pairs that
 * the caller owns: SetWeightedNode adds or updates an entry, RemoveNode drops one, and Arrange
 * sorts the list and writes each position into the sibling index. The hierarchy only changes when
 * Arrange runs. JSON goes through JsonUtility, and FromJson turns a parse failure into a logged
 * error plus default(T). Delays come as coroutines or a Task, and NotTriggerEvent switches
 * persistent listeners off around a callback.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using System.Collections;
using System.Threading.Tasks;

namespace UtilityBase
{
  /// <summary>
  /// Wraps a value in an object with one field named item, so JsonUtility always reads or writes an
  /// object shape around T.
  /// </summary>
  [Serializable]
  public class JsonDataMapping<T>
  {
    public T item;
  }

  public enum SORT_TYPE
  {
    ASCENDING,
    DESCENDING,
  };

  /// <summary>
  /// Compare calls CompareTo on the weights, so every weight in one list must be of a mutually
  /// comparable type, such as all ints.
  /// </summary>
  public struct SortNode
  {
    public GameObject node;
    public IComparable weighted;

    public SortNode(GameObject node, IComparable weighted)
    {
      this.node = node;
      this.weighted = weighted;
    }
  };

  public class CommonUtil
  {
    private static int inp = 0;
    public static void LOG(object obj)
    {
      Debug.Log(DateTime.Now.ToString() + " " + obj);
    }

    /// <summary>
    /// SortTargetFactor 参照 weighted
    /// </summary>
    public static int Compare(SortNode a, SortNode b, SORT_TYPE sortType)
    {
      // The factor 1 keeps the CompareTo order and -1 flips it: weights 3 and 5 give -1 when
      // ascending and 1 when descending.
      int SortTargetFactor = sortType == SORT_TYPE.ASCENDING ? 1 : -1;
      return a.weighted.CompareTo(b.weighted) * SortTargetFactor;
    }

    public static void Arrange(List<SortNode> listNode, SORT_TYPE sortType)
    {
      // List.Sort is not stable, so nodes with equal weights may swap places between calls.
      listNode.Sort((SortNode a, SortNode b) => Compare(a, b, sortType));

      // The sibling index follows the list position. An entry whose object was destroyed is
      // skipped but still takes up a position.
      for (int i = 0; i < listNode.Count; i++)
      {
        if (listNode[i].node != null)
          listNode[i].node.transform.SetSiblingIndex(i);
      }
    }

    public static void SetWeightedNode(List<SortNode> listNode, GameObject node, IComparable weighted)
    {
      // Entries are matched by instance id, so a GameObject has at most one entry; a second call
      // replaces its weight.
      int idx = listNode.FindIndex((sortNode) => sortNode.node.GetInstanceID() == node.GetInstanceID());
      if (idx < 0)
      {
        listNode.Add(new SortNode(node, weighted));
      }
      else
      {
        listNode[idx] = new SortNode(node, weighted);
      }
    }

    public static void RemoveNode(List<SortNode> listNode, GameObject node)
    {
      int idx = listNode.FindIndex((sortNode) => sortNode.node.GetInstanceID() == node.GetInstanceID());
      // A negative index means the node is not in the list, and the list is left unchanged.
      if (idx < 0 || idx >= listNode.Count) return;
      listNode.RemoveAt(idx);
    }

    public static string GetResponseHeader(Dictionary<string, string> responseHeaders)
    {
      StringBuilder responseHeader = new StringBuilder();
      foreach (var item in responseHeaders)
      {
        // Each header becomes a line such as "Content-Type: \t[text/html]\n".
        responseHeader.Append(item.Key).Append(": \t[").Append(item.Value).Append("]\n");
      }
      return responseHeader.ToString();
    }

    /// <summary>
    /// Converts an object to another type by writing it to JSON and reading it back. Fields are
    /// matched by name, and fields of T with no counterpart keep their defaults.
    /// </summary>
    public static T ParseData<T>(System.Object node, UnityAction<string> onError = null, string path = "")
    {
      string jsonString = JsonUtility.ToJson(node);
      return FromJson<T>(jsonString, onError, path);
    }


    public static void HideIfClickedOutside(GameObject panel)
    {
      AddListenClickOutSide(panel, () =>
      {
        panel.SetActive(false);
      });
    }

    /// <summary>
    /// Checks only at the moment of the call, so it must run every frame, for example from Update.
    /// The callback repeats on each frame while the button is held outside.
    /// </summary>
    public static void AddListenClickOutSide(GameObject panel, UnityAction OnClickOutSide)
    {
      if (IsClickOutSide(panel))
      {
        OnClickOutSide();
      }
    }

    public static bool IsClickOutSide(GameObject panel)
    {
      // No camera is passed, which treats the rect as lying on a screen-space overlay canvas.
      return Input.GetMouseButton(0) && !RectTransformUtility.RectangleContainsScreenPoint(panel.GetComponent<RectTransform>(), Input.mousePosition);
    }

    public static T FromJson<T>(string json, UnityAction<string> onError = null, string path = "")
    {
      try
      {
        return JsonUtility.FromJson<T>(json);
      }
      catch (Exception e)
      {
        // onError receives the path, not the exception, which only goes to the log. The caller
        // gets default(T), which is null for class types.
        if (onError != null)
          onError(path);
        Debug.LogError("PARSE JSON ERROR: " + e);
        return default(T);
      }
    }

    public static string ConvertMinutesToDate(int minutes)
    {
      // For example, 1500 minutes gives "1d 1hr 0m", 90 gives "1hr 30m" and 45 gives "45m".
      TimeSpan duration = TimeSpan.FromMinutes(minutes);
      if (duration.Days > 0) return duration.ToString(@"%d'd '%h'hr '%m'm'");
      if (duration.Hours > 0) return duration.ToString(@"%h'hr '%m'm'");
      return duration.ToString(@"%m'm'");
    }

    public static string ConvertMinutesToHours(int minutes)
    {
      // Hours are not wrapped at a day: 135 gives "2h 15m" and 1500 gives "25h 0m".
      int hours = Mathf.FloorToInt(minutes / 60);
      int minutesInHours = minutes - hours * 60;
      return hours.ToString() + "h " + minutesInHours.ToString() + "m";
    }

    public static List<FieldInfo> GetConstants(Type type)
    {
      FieldInfo[] fieldInfos = type.GetFields(BindingFlags.Public |
          BindingFlags.Static | BindingFlags.FlattenHierarchy);

      // IsLiteral without IsInitOnly selects const fields and leaves out static readonly ones.
      return fieldInfos.Where(fi => fi.IsLiteral && !fi.IsInitOnly).ToList();
    }

    public static Transform ClearChild(Transform transform)
    {
      // Destroy takes effect at the end of the frame, so the children are still present when this
      // returns.
      foreach (Transform item in transform)
      {
        UnityEngine.Object.Destroy(item.gameObject);
      }
      return transform;
    }

    //Create directory if does not exist, then overwirite/create new file 
    public static void saveImage(string path, byte[] imageBytes)
    {
      // Directory creation sits outside the try, so its exceptions reach the caller, while a
      // failed write is only logged.
      if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
      {
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
      }
      try
      {
        System.IO.File.WriteAllBytes(path, imageBytes);
      }
      catch (System.Exception e)
      {
        Debug.LogWarning("Failed To Save Data to: " + path.Replace("/", "\\"));
        Debug.LogWarning("Error: " + e.Message);
      }
    }

    //Returns null if path does not exist
    public static byte[] loadImage(string path)
    {
      byte[] dataByte = null;
      // Gives null for a missing directory, a missing file, or a failed read.
      if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
      {
        Debug.LogWarning("Directory does not exist: " + path);
        return null;
      }
      else if (System.IO.File.Exists(path) == false)
      {
        Debug.Log("File does not exist");
        return null; //calling function should check for null
      }
      try
      {
        dataByte = System.IO.File.ReadAllBytes(path);
      }
      catch (System.Exception e)
      {
        Debug.LogWarning("Failed To Load Data from: " + path.Replace("/", "\\"));
        Debug.LogWarning("Error: " + e.Message);
      }

      return dataByte;
    }

    public static IEnumerator RunInNextFrame(UnityAction action, int frame = 1)
    {
      // With frame = 1 the action runs at the end of the current frame. With frame = 0 it runs as
      // soon as the coroutine starts.
      for (int i = 0; i < frame; i++)
      {
        yield return new WaitForEndOfFrame();
      }
      action();
    }

    public static IEnumerator RunInNextSecond(UnityAction action, int timeOut = 1)
    {
      DateTime startTime = DateTime.Now;
      // A second is 10,000,000 ticks of wall-clock time, unaffected by Time.timeScale. The check
      // runs once per frame, so the action fires on the first frame after the timeout.
      while (DateTime.Now.Ticks - startTime.Ticks <= TimeSpan.TicksPerSecond * timeOut)
      {
        yield return null;
      }
      action();
    }

    public async static Task RunInEndTimeOutAsync(UnityAction action, int timeOut)
    {
      // A negative timeout is clamped to zero.
      await Task.Delay(TimeSpan.FromSeconds(Math.Max(0, timeOut)));
      action();
    }

    public static void NotTriggerEvent(UnityEventBase ev, UnityAction callback)
    {
      // Only listeners assigned in the Inspector are muted, not ones added by AddListener. An
      // exception in the callback leaves them off.
      Mute(ev);
      callback();
      Unmute(ev);
    }

    private static void Mute(UnityEventBase ev)
    {
      int persistentEventCount = ev.GetPersistentEventCount();
      for (int i = 0; i < persistentEventCount; i++)
      {
        ev.SetPersistentListenerState(i, UnityEventCallState.Off);
      }
    }

    private static void Unmute(UnityEventBase ev)
    {
      int persistentEventCount = ev.GetPersistentEventCount();
      for (int i = 0; i < persistentEventCount; i++)
      {
        // Every listener is set to RuntimeOnly whatever its earlier state was.
        ev.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
      }
    }

    public static GameObject FindInActiveObjectByName(string name)
    {
      // Includes inactive objects and assets. The hideFlags check skips hidden objects, and the
      // first name match wins.
      Transform[] objs = Resources.FindObjectsOfTypeAll<Transform>();
      for (int i = 0; i < objs.Length; i++)
      {
        if (objs[i].hideFlags == HideFlags.None)
        {
          if (objs[i].name == name)
          {
            return objs[i].gameObject;
          }
        }
      }
      return null;
    }
  }

}
