/*
 * Checks the shared utility scripts one by one on objects built inside each test. It covers
 * encryption, MAC address format, weighted sibling order, JSON mapping, minute formatting and
 * click-outside detection driven through the static Input fields. It also covers object lookup,
 * image files, stepped coroutines, listener muting, the ButtonCustom selection flow and
 * BaseSingleton. The nested types are inputs: Item and Entry share fields by name, Limits mixes a
 * const with static fields, and Service is the plainest BaseSingleton subclass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UtilityBase;
using Xunit;

public class UtilityTests
{
    /// <summary>
    /// Item has a weight that Entry lacks, so ParseData must map matching names and drop the rest.
    /// </summary>
    public class Item { public int id = 7; public string title = "sword"; public float weight = 2; }
    public class Entry { public int id; public string title; }
    /// <summary>
    /// Only Max is a const, so GetConstants is expected to leave out the static readonly Min and
    /// the mutable count.
    /// </summary>
    public class Limits { public const int Max = 3; public static readonly int Min = 1; public static int count; }
    public class Service : BaseSingleton<Service> { }

    static GameObject Child(Transform parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent);
        return child;
    }

    /// <summary>
    /// Names reads children in sibling order, which is what Arrange changes.
    /// </summary>
    static string[] Names(Transform parent) => Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).name).ToArray();

    [Fact]
    public void EncryptRoundTripsWithThePassphrase()
    {
        var secret = Encrypt.EncryptString("player token", "passphrase");
        Assert.NotEqual("player token", secret);
        Assert.NotEqual(secret, Encrypt.EncryptString("player token", "another"));
        Assert.Equal("player token", Encrypt.DecryptString(secret, "passphrase"));
    }

    [Fact]
    public void GetMacAddressGivesTheFirstHardwareAddress()
    {
        Assert.Matches("^([0-9A-F]{2}-){5}[0-9A-F]{2}$", GetMacAddress.GetMacAddreessFunc());
    }

    [Fact]
    public void ArrangeOrdersSiblingsByWeightAndSkipsDestroyedNodes()
    {
        var list = new GameObject("list").transform;
        GameObject a = Child(list, "a"), b = Child(list, "b"), c = Child(list, "c");
        var nodes = new List<SortNode>();
        CommonUtil.SetWeightedNode(nodes, a, 3);
        CommonUtil.SetWeightedNode(nodes, b, 1);
        CommonUtil.SetWeightedNode(nodes, c, 2);
        // Setting a again replaces its weight instead of adding a node: weights become a=0, b=1,
        // c=2, so descending gives c, b, a.
        CommonUtil.SetWeightedNode(nodes, a, 0);
        Assert.Equal(3, nodes.Count);

        CommonUtil.Arrange(nodes, SORT_TYPE.DESCENDING);
        Assert.Equal(new[] { "c", "b", "a" }, Names(list));
        // The destroyed node is skipped when arranging, so ascending gives a, c.
        UnityEngine.Object.Destroy(b);
        CommonUtil.Arrange(nodes, SORT_TYPE.ASCENDING);
        Assert.Equal(new[] { "a", "c" }, Names(list));

        // Removing c a second time is expected to leave the list unchanged at two nodes.
        CommonUtil.RemoveNode(nodes, c);
        CommonUtil.RemoveNode(nodes, c);
        Assert.Equal(2, nodes.Count);
        // Weights 3 and 5 compare as -1 ascending, and descending flips the sign to 1.
        Assert.Equal(-1, CommonUtil.Compare(new SortNode(a, 3), new SortNode(c, 5), SORT_TYPE.ASCENDING));
        Assert.Equal(1, CommonUtil.Compare(new SortNode(a, 3), new SortNode(c, 5), SORT_TYPE.DESCENDING));
    }

    [Fact]
    public void JsonHelpersMapFieldsByNameAndReportBadJson()
    {
        var entry = CommonUtil.ParseData<Entry>(new Item());
        Assert.Equal((7, "sword"), (entry.id, entry.title));
        var mapping = CommonUtil.FromJson<JsonDataMapping<int>>(JsonUtility.ToJson(new JsonDataMapping<int> { item = 5 }));
        Assert.Equal(5, mapping.item);

        string failed = null;
        // Malformed JSON gives null and passes the label from the third argument to the callback.
        Assert.Null(CommonUtil.FromJson<Entry>("{not json", path => failed = path, "items.json"));
        Assert.Equal("items.json", failed);
    }

    [Fact]
    public void MinutesBecomeDaysHoursAndMinutes()
    {
        // 1500 minutes is 25 hours, shown as 1 day, 1 hour and 0 minutes; smaller values drop the
        // empty leading parts.
        Assert.Equal("1d 1hr 0m", CommonUtil.ConvertMinutesToDate(1500));
        Assert.Equal("1hr 30m", CommonUtil.ConvertMinutesToDate(90));
        Assert.Equal("45m", CommonUtil.ConvertMinutesToDate(45));
        // The hours form uses "h" instead of "hr" and never rolls into days, so 1500 gives "25h
        // 0m".
        Assert.Equal("2h 15m", CommonUtil.ConvertMinutesToHours(135));
        Assert.Equal("25h 0m", CommonUtil.ConvertMinutesToHours(1500));
    }

    [Fact]
    public void APanelHidesOnAClickOutsideIt()
    {
        var panel = new GameObject("panel", typeof(RectTransform));
        // The panel covers 0 to 100 on both axes, so (50, 50) is inside and (150, 50) is outside.
        panel.GetComponent<RectTransform>().rect = new Rect(0, 0, 100, 100);
        try
        {
            Input.mouseButtons[0] = true;
            Input.mousePosition = new Vector3(50, 50, 0);
            CommonUtil.HideIfClickedOutside(panel);
            Assert.True(panel.activeSelf);

            Input.mousePosition = new Vector3(150, 50, 0);
            Input.mouseButtons[0] = false;
            // Outside but with the button up, no click outside is reported.
            Assert.False(CommonUtil.IsClickOutSide(panel));
            Input.mouseButtons[0] = true;
            var calls = 0;
            // Registering the listener while a click outside is already pressed invokes it once
            // right away.
            CommonUtil.AddListenClickOutSide(panel, () => calls++);
            Assert.Equal(1, calls);
            CommonUtil.HideIfClickedOutside(panel);
            Assert.False(panel.activeSelf);
        }
        finally
        {
            // Input is static, so the button is released even on failure to keep the press from
            // reaching other tests.
            Input.mouseButtons[0] = false;
        }
    }

    [Fact]
    public void ObjectHelpersClearFindAndListConstants()
    {
        var parent = new GameObject("parent").transform;
        var children = new[] { Child(parent, "x"), Child(parent, "y") };
        // ClearChild returns the same parent; destroyed children compare equal to null through
        // Unity's overloaded ==.
        Assert.Same(parent, CommonUtil.ClearChild(parent));
        Assert.All(children, child => Assert.True(child == null));

        // A GUID name keeps other objects from matching; the lookup finds the inactive object
        // until its transform is flagged HideAndDontSave.
        var name = Guid.NewGuid().ToString();
        var hidden = new GameObject(name);
        hidden.SetActive(false);
        Assert.Same(hidden, CommonUtil.FindInActiveObjectByName(name));
        hidden.transform.hideFlags = HideFlags.HideAndDontSave;
        Assert.Null(CommonUtil.FindInActiveObjectByName(name));

        Assert.Equal(new[] { "Max" }, CommonUtil.GetConstants(typeof(Limits)).Select(field => field.Name));
    }

    [Fact]
    public void ImagesAreSavedIntoNewFoldersAndAMissingOneLoadsAsNull()
    {
        var folder = World.NewFolder();
        var image = Path.Combine(folder, "new", "image.png");
        // Saving creates the missing "new" folder; loading gives null for a missing file and for a
        // missing folder alike.
        CommonUtil.saveImage(image, new byte[] { 1, 2, 3 });
        Assert.Equal(new byte[] { 1, 2, 3 }, CommonUtil.loadImage(image));
        Assert.Null(CommonUtil.loadImage(Path.Combine(folder, "new", "missing.png")));
        Assert.Null(CommonUtil.loadImage(Path.Combine(folder, "missing", "image.png")));
    }

    [Fact]
    public async Task DelaysRunTheActionAfterAFrameASecondOrATimeOut()
    {
        var runs = 0;
        // Each MoveNext is one resume: the first yields WaitForEndOfFrame before the action, and
        // the second runs it and ends.
        var frame = CommonUtil.RunInNextFrame(() => runs++);
        Assert.True(frame.MoveNext());
        Assert.IsType<WaitForEndOfFrame>(frame.Current);
        Assert.Equal(0, runs);
        Assert.False(frame.MoveNext());
        Assert.Equal(1, runs);

        var started = DateTime.Now;
        var second = CommonUtil.RunInNextSecond(() => runs++);
        while (second.MoveNext()) { }
        // Draining the coroutine takes at least a second before the action runs.
        Assert.True(DateTime.Now - started >= TimeSpan.FromSeconds(1));
        Assert.Equal(2, runs);

        // A negative timeout still runs the action.
        await CommonUtil.RunInEndTimeOutAsync(() => runs++, -5);
        Assert.Equal(3, runs);
    }

    [Fact]
    public void NotTriggerEventMutesTheSceneListenersOnlyWhileItsCallbackRuns()
    {
        var onClick = new UnityEvent();
        int scene = 0, runtime = 0;
        // The persistent listener plays the scene-wired one; during the callback only runtime
        // listeners fire, giving (0, 1), and afterwards both fire, giving (1, 2).
        onClick.AddPersistentListener(() => scene++);
        onClick.AddListener(() => runtime++);
        CommonUtil.NotTriggerEvent(onClick, onClick.Invoke);
        Assert.Equal((0, 1), (scene, runtime));
        onClick.Invoke();
        Assert.Equal((1, 2), (scene, runtime));

        var headers = new Dictionary<string, string> { ["Content-Type"] = "text/html", ["Content-Length"] = "5" };
        // Each header becomes name, colon, space, tab, the value in brackets and a newline, in
        // dictionary order.
        Assert.Equal("Content-Type: \t[text/html]\nContent-Length: \t[5]\n", CommonUtil.GetResponseHeader(headers));
        Assert.EndsWith(" logged\n", World.Output(() => CommonUtil.LOG("logged")));
    }

    static ButtonCustom NewButton(out Text label, out Image background)
    {
        // The label starts white, the background hidden, and the select color red; Start runs only
        // after the private fields are set.
        var button = new GameObject("button", typeof(RectTransform), typeof(ButtonCustom)).GetComponent<ButtonCustom>();
        label = new GameObject("label", typeof(Text)).GetComponent<Text>();
        label.color = new Color(1, 1, 1);
        background = new GameObject("background", typeof(Image)).GetComponent<Image>();
        background.gameObject.SetActive(false);
        button.m_SelectBG = background;
        button.OnBtnSelected = new UnityEvent();
        Scene.Set(button, "m_TextContent", label);
        Scene.Set(button, "m_IsChangeColorOnSeLect", true);
        Scene.Set(button, "m_TextColorOnSelect", new Color(1, 0, 0));
        Scene.Call(button, "Start");
        return button;
    }

    [Fact]
    public void ButtonCustomSelectsOnHoverAndRaisesClickOnFocusWhileSelected()
    {
        var button = NewButton(out var label, out var background);
        int clicks = 0, focusClicks = 0, selected = 0;
        button.onClick.AddListener(() => clicks++);
        button.ClickOnFocus += () => focusClicks++;
        button.OnBtnSelected.AddListener(() => selected++);

        // Hovering selects the button: the background shows, the label turns red and OnBtnSelected
        // fires once, without a click.
        button.OnPointerEnter(new PointerEventData());
        Assert.True(button.isSelect && background.gameObject.activeSelf);
        Assert.Equal(new Color(1, 0, 0), label.color);
        Assert.Equal((1, 0), (selected, clicks));
        // A click while selected raises both onClick and ClickOnFocus.
        button.OnPointerClick(new PointerEventData());
        Assert.Equal((1, 1), (clicks, focusClicks));

        button.OnPointerExit(new PointerEventData());
        Assert.False(button.isSelect || background.gameObject.activeSelf);
        Assert.Equal(new Color(1, 1, 1), label.color);
        // EventRise raises onClick alone, so the counts become (2, 1).
        button.EventRise();
        Assert.Equal((2, 1), (clicks, focusClicks));

        // With m_IsActiveOnHover set, hovering alone raises a click.
        button.m_IsActiveOnHover = true;
        button.OnPointerEnter(new PointerEventData());
        Assert.Equal(3, clicks);
        button.ResetFocus();
        Assert.False(background.gameObject.activeSelf);
    }

    [Fact]
    public void ButtonCustomThatIsNotInteractableDoesNothing()
    {
        var button = NewButton(out var label, out var background);
        int clicks = 0, focusClicks = 0;
        button.onClick.AddListener(() => clicks++);
        button.ClickOnFocus += () => focusClicks++;
        // A button that isn't interactable must ignore hover and click entirely.
        button.interactable = false;

        button.OnPointerEnter(new PointerEventData());
        button.OnPointerClick(new PointerEventData());
        Assert.False(button.isSelect || background.gameObject.activeSelf);
        Assert.Equal((0, 0), (clicks, focusClicks));
        Assert.Equal(new Color(1, 1, 1), label.color);
    }

    [Fact]
    public void BaseSingletonKeepsTheLatestInstanceAndWarnsAboutASecond()
    {
        var first = new GameObject("first", typeof(Service)).GetComponent<Service>();
        Assert.DoesNotContain("More that one", World.Output(() => Scene.Call(first, "Awake")));
        Assert.Same(first, Service.Singleton);

        var second = new GameObject("second", typeof(Service)).GetComponent<Service>();
        // The second Awake warns with the type name, and Singleton then points to the newest
        // instance.
        Assert.Contains("More that one instance of Service found.", World.Output(() => Scene.Call(second, "Awake")));
        Assert.Same(second, Service.Singleton);
    }
}
