// The engine's part, which Unity plays for the real launcher: builds in code the scene that Unity
// would load, calls every Awake and then every Start on one main thread, turns typed commands into
// pointer clicks and prints the screen. An exception that a script throws is logged, as in the engine.
// Usage: Example <the stand-in server's address>, such as http://127.0.0.1:5000/
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Acts as the SynchronizationContext of its own main-loop thread: Post queues work, and Send
/// queues it and then waits. As a result, code awaited in scripts resumes on that one thread.
/// </summary>
public class Scene : SynchronizationContext
{
    /// <summary>
    /// DeclaredOnly limits each lookup to a single class. This lets Set and Call walk the base
    /// types themselves and reach private members declared in a base class, which a lookup on the
    /// derived type alone doesn't return.
    /// </summary>
    const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>
    /// Holds callbacks for the main thread, taken in the order added. Nothing completes the queue,
    /// so MainLoop waits on it for the life of the process.
    /// </summary>
    readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
    /// <summary>
    /// Each MonoBehaviour that Add creates, in creation order, which is also the order in which
    /// Build sends Awake and Start.
    /// </summary>
    readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
    /// <summary>
    /// Keyed by the names typed on the console and filled by Button.
    /// </summary>
    public readonly Dictionary<string, ButtonCustom> buttons = new Dictionary<string, ButtonCustom>();
    public GameController controller;
    public Launcher launcher;
    Transform canvas;

    public static void Main(string[] args)
    {
        // args[0] is the server address; without one, the indexing throws before anything starts.
        var scene = new Scene(args[0]);
        // The quitting handler runs on the thread that calls Application.Quit. From the Send at
        // the end of Main that thread is the main loop, so OnApplicationQuit runs there, and
        // Environment.Exit ends the process before that Send's wait can return.
        Application.quitting += () =>
        {
            scene.Quit();
            Environment.Exit(0);
        };
        Console.WriteLine("Type a button's name to click it (main, launcher, folder, signup, home, yes, no, confirm), an empty line to print the screen again, or quit.");
        Console.Write(scene.Screen());
        string line;
        // Ends at end of input or when quit is typed.
        while ((line = Console.ReadLine()) != null && line != "quit")
        {
            // An empty line skips both branches and just reprints the screen.
            if (scene.buttons.ContainsKey(line))
                scene.Click(line);
            else if (line != "")
                Console.WriteLine("No button is named " + line);
            Console.Write(scene.Screen());
        }
        scene.Send(_ => Application.Quit(), null);
    }

    public Scene(string server)
    {
        // A background thread, so it doesn't keep the process alive. It must start before the Send
        // below, which waits for this thread to take the queued work.
        new Thread(MainLoop) { IsBackground = true }.Start();
        Send(_ => Build(server.TrimEnd('/') + "/"), null);
    }

    void Build(string server)
    {
        controller = Add<GameController>("GameController", null);
        launcher = Add<Launcher>("Launcher", null);
        var api = Add<LogInAPI>("LogInAPI", null);
        Set(api, "m_authURL", server + "api/authenticate1");
        Set(api, "m_gameApiURL", server);

        // The root of the tree that Print walks.
        canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        Set(controller, "m_game", launcher);
        Set(controller, "m_txtLauncherVer", Add<TextMeshProUGUI>("LauncherVersion", canvas));
        Set(controller, "m_txtGameInfo", Add<TextMeshProUGUI>("GameInfo", canvas));
        var main = Button("main", canvas, controller.ClickMainButton);
        Set(controller, "m_btnMainButton", main);
        Set(controller, "m_txtMainButton", Add<Text>("Label", main.transform));
        var loading = Panel("LoadingBar", canvas);
        Set(controller, "m_objLoadingBar", loading);
        Set(controller, "m_LoadingBar", Add<Slider>("Progress", loading.transform));
        Set(controller, "m_txtProcess", Add<Text>("Percent", loading.transform));
        Set(controller, "m_txtBytesReceived", Add<Text>("Received", loading.transform));
        var update = Panel("UpdateLauncher", canvas);
        Set(controller, "m_objUpdateLauncher", update);
        Set(controller, "m_txtLauncherAvailable", Add<Text>("Available", update.transform));
        var updateButton = Button("launcher", update.transform, controller.ClickUpdateLauncher);
        Set(controller, "m_btnUpdateLauncherButton", updateButton);
        var updateLabel = Add<Text>("Label", updateButton.transform);
        updateLabel.text = "Update";
        Set(controller, "m_txtUpdateLauncher", updateLabel);
        var launcherBar = Add<Slider>("LauncherProgress", update.transform);
        Set(controller, "m_loadingLauncherBar", launcherBar);
        Set(controller, "m_btnChooseLocation", Button("folder", canvas, controller.ClickLocationInstall));
        Button("signup", canvas, controller.ClickSignUp);
        Button("home", canvas, controller.ClickHome);
        var error = Panel("Error", canvas);
        Set(controller, "m_objError", error);
        Set(controller, "m_txtError", Add<TextMeshProUGUI>("Message", error.transform));
        Set(launcher, "m_btnYes", Button("yes", error.transform, controller.ClickBtnYes).gameObject);
        Set(launcher, "m_btnNo", Button("no", error.transform, controller.ClickBtnNo).gameObject);
        Set(launcher, "m_btnConfirm", Button("confirm", error.transform, controller.ClickBtnConfirm).gameObject);
        Set(launcher, "m_gameController", controller);
        Set(launcher, "m_gameExecutable", "game");
        Set(launcher, "m_launcherExecutable", "launcher");
        launcher.launcherVersion = "1.0.0";
        // The panels start hidden; Print lists each one as (hidden) and doesn't descend into it.
        loading.SetActive(false);
        update.SetActive(false);
        launcherBar.gameObject.SetActive(false);
        error.SetActive(false);

        // Every Awake runs before any Start, as in the engine, so Start code can rely on what any
        // Awake set, such as the popup buttons that Launcher.Awake copies into static fields.
        foreach (var script in scripts)
            Call(script, "Awake");
        foreach (var script in scripts)
            Call(script, "Start");
    }

    /// <summary>
    /// Each component gets its own GameObject with a RectTransform. When T is RectTransform itself,
    /// the GameObject constructor keeps only one, so Panel gets that single RectTransform back.
    /// </summary>
    T Add<T>(string name, Transform parent) where T : Component
    {
        var component = new GameObject(name, typeof(RectTransform), typeof(T)).GetComponent<T>();
        // A null parent leaves the object at the top level, outside the canvas that Print walks.
        component.transform.SetParent(parent);
        // Only MonoBehaviours are sent Awake and Start.
        if (component is MonoBehaviour script)
            scripts.Add(script);
        return component;
    }

    GameObject Panel(string name, Transform parent) => Add<RectTransform>(name, parent).gameObject;

    ButtonCustom Button(string name, Transform parent, UnityAction click)
    {
        // A repeated name replaces the dictionary entry without error, leaving the earlier button
        // in the scene but out of reach of Click.
        var button = buttons[name] = Add<ButtonCustom>(name, parent);
        // Wired as a scene-set listener in the RuntimeOnly state, so onClick.Invoke calls it.
        button.onClick.AddPersistentListener(click);
        return button;
    }

    // What the engine does with a scene's serialized fields and its messages (Awake, Start, ...).
    public static void Set(object target, string field, object value)
    {
        // Sets the field in every class in the chain that declares it. A name that no class
        // declares is skipped without error, since GetField gives null.
        for (var type = target.GetType(); type != null; type = type.BaseType)
            type.GetField(field, Declared)?.SetValue(target, value);
    }

    public static void Call(object target, string method)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            // Only the most derived declaration runs, after which the method returns; a type with
            // no such method anywhere in its chain gets no call.
            var message = type.GetMethod(method, Declared);
            if (message == null)
                continue;
            try
            {
                message.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                // Invoke wraps the script's exception, so the inner one is logged and the caller
                // carries on; one failing Awake therefore doesn't stop the rest.
                Debug.LogError(e.InnerException);
            }
            return;
        }
    }

    // A click as a pointer gives it: a button that can't be clicked, or whose panel is hidden, does nothing.
    public void Click(string button) => Send(_ => buttons[button].OnPointerClick(new PointerEventData()), null);

    /// <summary>
    /// The screen is built on the main thread, between callbacks, so no script is partway through a
    /// change while the tree is read.
    /// </summary>
    public string Screen()
    {
        var screen = new StringBuilder();
        Send(_ => Print(canvas, "", screen), null);
        return screen.ToString();
    }

    static void Print(Transform node, string indent, StringBuilder screen)
    {
        var obj = node.gameObject;
        screen.Append(indent).Append(obj.name);
        // A hidden node ends its line with (hidden), and its children are left out.
        if (!obj.activeSelf)
        {
            screen.AppendLine(" (hidden)");
            return;
        }
        if (obj.GetComponent<Button>() is Button button)
            screen.Append(button.interactable ? " [can click]" : " [can't click]");
        if (obj.GetComponent<Text>() is Text text)
            screen.Append(": " + text.text);
        if (obj.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI textMesh)
            screen.Append(": " + textMesh.text?.Replace("\n", " | "));
        if (obj.GetComponent<Slider>() is Slider slider)
            screen.Append($": {slider.value * 100:0}%");
        screen.AppendLine();
        foreach (Transform child in node)
            Print(child, indent + "  ", screen);
    }

    /// <summary>
    /// Calls on the current thread. Main reaches this from the quitting handler, inside the Send to
    /// the main loop.
    /// </summary>
    public void Quit() => Call(controller, "OnApplicationQuit");

    // The engine's main thread: scripts, awaits and download events run here, one at a time.
    void MainLoop()
    {
        // Makes this the current context on the main loop, so an await started here posts its
        // continuation back through Post to this queue.
        SetSynchronizationContext(this);
        // Blocks while the queue is empty and runs each callback to completion before taking the
        // next.
        foreach (var (callback, state) in queue.GetConsumingEnumerable())
        {
            try
            {
                callback(state);
            }
            catch (Exception e)
            {
                // A failing callback is logged and the loop carries on. This also catches
                // exceptions from async void methods, which are rethrown through this context.
                Debug.LogError(e);
            }
        }
    }

    /// <summary>
    /// Returns at once; the callback runs later on the main loop.
    /// </summary>
    public override void Post(SendOrPostCallback callback, object state) => queue.Add((callback, state));

    /// <summary>
    /// Waits until the callback has run. Called on the main-loop thread itself, it would wait
    /// forever, because the queued callback can't start before the current one ends.
    /// </summary>
    public override void Send(SendOrPostCallback callback, object state)
    {
        using var done = new ManualResetEventSlim();
        Post(s =>
        {
            try
            {
                callback(s);
            }
            finally
            {
                // Set in finally so that Send returns even when the callback throws; that
                // exception passes to MainLoop's catch and is logged rather than thrown to the
                // caller.
                done.Set();
            }
        }, state);
        done.Wait();
    }
}
