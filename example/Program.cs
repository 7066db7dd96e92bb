// Does Unity's part for the game's scripts, and no more: the player settings, the build's scenes (fields
// set as Unity loads a scene, blank placeholders for art) and the player loop, driven by commands typed
// on standard input. The engine is the stand-in in stubs/UnityEngine.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Seconds per frame, so 30 frames make a second: wait 2 runs 2 / (1/30) = 60 frames.
    /// </summary>
    const float FrameTime = 1 / 30f;

    /// <summary>
    /// An object is a root unless it is given a parent. A level load destroys the roots not kept,
    /// and their children go with them.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent == null ? null : parent.transform;
        return go;
    }

    static Sprite Blank(string name)
    {
        // A 1×1 RGB texture with a rect over its one pixel and the pivot at zero gives components
        // a sprite with no art file. The name is set so the two sprites built here can be told
        // apart by name.
        Sprite sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGB24, false), Rect.MinMaxRect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    static void Main(string[] args)
    {
        string server = args.Length > 0 && args[0] != "" ? args[0] : new Uri(Path.GetFullPath("stubs/ads-server")).AbsoluteUri + "/";
        // PlayerPrefs keep their file in this folder, so a new folder as the second argument
        // starts every pref at its default.
        Application.persistentDataPath = args.Length > 1 ? args[1]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "com.example.game");
        Application.bundleIdentifier = "com.example.game";
        Screen.width = 1080;
        Screen.height = 1920;

        // Scenes must be in Host.scenes before the first load, because a load looks up its builder
        // by index.
        AddScenes(server);

        Application.LoadLevel(0);
        // LoadLevel only records the index. This frame runs Start and Update on nothing, then
        // builds scene 0 at its end and sends Awake, so the scene's Start calls come on the first
        // frame a command runs.
        Host.Frame(FrameTime);
        string line;
        // The loop ends on quit, when standard input closes, or once the game has called
        // Application.Quit during any frame a command ran.
        while (!Host.quitAsked && (line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so extra spaces or a blank line do no harm.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            // Any failure prints its message and the loop goes on. Failures include a missing
            // argument (index out of range), a number that does not parse, an unknown key name, or
            // no matching component or method.
            try
            {
                if (words[0] == "quit")
                    return;
                else if (words[0] == "wait")
                {
                    // The bound is recomputed on each pass: wait 1 runs 30 frames, wait 0.05 runs
                    // 2 (1.5 rounded up) and wait 0 runs none. The sleep keeps frames close to
                    // real time, and a Quit during the wait stops it early.
                    for (int i = 0; i < float.Parse(words[1]) / FrameTime && !Host.quitAsked; i++)
                    {
                        Host.Frame(FrameTime);
                        Thread.Sleep((int)(FrameTime * 1000));
                    }
                }
                else if (words[0] == "key")
                {
                    // The key is held for exactly one frame: Input.GetKey sees it only while that
                    // frame runs, and then it is released. Enum.Parse is case-sensitive, so only
                    // Escape parses.
                    Host.keys.Add(Enum.Parse<KeyCode>(words[1]));
                    Host.Frame(FrameTime);
                    Host.keys.Clear();
                }
                else if (words[0] == "click")
                    Click(words[1], words.Length > 2 ? words[2] : null);
                else if (words[0] == "show")
                    Show();
                else
                    Console.WriteLine("commands: wait SECONDS, key Escape, click Component.Method [argument], show, quit");
            }
            catch (Exception e)
            {
                Console.WriteLine("> " + e.Message);
            }
        }
    }

    /// <summary>The build's scenes, 0 Menu, 1 Select, 2 Loading, 3 Level and 4 Test, on the ads server at server.</summary>
    public static void AddScenes(string server)
    {
        // The order of the adds is the scene index: Menu 0, Select 1, Loading 2, Level 3, Test 4.
        // LoadLevel by number and the 3 given to LoadController both depend on it.
        Host.scenes.Add(new("Menu", () => BuildMenu(server)));
        Host.scenes.Add(new("Select", () =>
        {
            SelectLevel select = Make("SelectLevel").AddComponent<SelectLevel>();
            select.opLvl = Blank("open");
            select.lockLvl = Blank("locked");
            select.bLvl = new Image[3];
            select.buttonLevel = new Button[3];
            // All three level buttons start with the locked sprite and cannot be pressed; Show
            // prints both states.
            for (int i = 0; i < 3; i++)
            {
                GameObject level = Make("Level" + (i + 1));
                select.bLvl[i] = level.AddComponent<Image>();
                select.bLvl[i].sprite = select.lockLvl;
                select.buttonLevel[i] = level.AddComponent<Button>();
                select.buttonLevel[i].interactable = false;
            }
            Make("OpenScene").AddComponent<OpenScene>();
        }));
        // scn = 3 is the index of the Level scene added next, so reordering the scenes means
        // changing it.
        Host.scenes.Add(new("Loading", () => Make("LoadController").AddComponent<LoadController>().scn = 3));
        Host.scenes.Add(new("Level", () =>
        {
            Timer timer = Make("Timer").AddComponent<Timer>();
            timer.lblTimer = Make("TimerLabel").AddComponent<Text>();
            timer.menu = Make("TimeUpMenu");
            // The menu is built inactive, so FindObjectsOfType, and with it Click, skip it until
            // something calls SetActive(true).
            timer.menu.SetActive(false);
            // Fields left unset stay 0: normal is opaque white (1,1,1,1) and alert is opaque red
            // (1,0,0,1).
            timer.normalColor = new Color { r = 1, g = 1, b = 1, a = 1 };
            timer.alertColor = new Color { r = 1, a = 1 };
            timer.timer = 20;
            timer.timerNew = 20;
            Make("Ader").AddComponent<Ader>();
            Make("OpenScene").AddComponent<OpenScene>();
        }));
        Host.scenes.Add(new("Test", () => Make("Test").AddComponent<Test>().sr = Make("Sprite").AddComponent<SpriteRenderer>()));
    }

    /// <summary>
    /// Every field assigned after an AddComponent is in place before any Awake runs. While Host
    /// builds a scene it queues Awake until the builder returns, just as Unity sets serialized
    /// fields before Awake.
    /// </summary>
    static void BuildMenu(string server)
    {
        Make("StartController").AddComponent<StartController>();
        Make("OpenScene").AddComponent<OpenScene>();
        GoToURL links = Make("GoToURL").AddComponent<GoToURL>();
        links.url = "https://store.example/apps/com.example.game";
        links.url2 = "https://store.example/developer/example";
        Make("UnityAdsExample").AddComponent<UnityAdsExample>();

        GameObject videoPlayerGo = Make("VideoPlayer");
        GameObject plane = Make("VideoPlayerPlane", videoPlayerGo);
        VideoPlayer videoPlayer = videoPlayerGo.AddComponent<VideoPlayer>();
        videoPlayer.videoPlane = plane.AddComponent<Renderer>();
        // One MediaPlayerCtrl serves as both videoPlayer and videoPlayerPref.
        videoPlayer.videoPlayer = videoPlayer.videoPlayerPref = Make("MediaPlayer", videoPlayerGo).AddComponent<MediaPlayerCtrl>();
        // Its target is the plane, the same object whose Renderer is videoPlane.
        videoPlayer.videoPlayer.m_TargetMaterial = new[] { plane };
        videoPlayer.transparent = new Texture2D(1, 1, TextureFormat.RGB24, false);

        GameObject root = Make("AdsController");
        AdsController ads = root.AddComponent<AdsController>();
        ads.adsSettingsURL = server + "settings/";
        VideoAds videoAds = ads.videoAds = root.AddComponent<VideoAds>();
        videoAds.verticalImageURL = server + "vertical/";
        videoAds.horizontalImageURL = server + "horizontal/";
        videoAds.videoURL = server + "video/";

        GameObject console = Make("Console", root);
        // The tag lets code find this object with FindGameObjectWithTag("Console"), which compares
        // the tag field and matches only while the object is active.
        console.tag = "Console";
        ads.console = console.AddComponent<Text>();
        // AdsController and GMALogger share one Text.
        console.AddComponent<GMALogger>().console = ads.console;

        GameObject canvas = Make("AdCanvas", root);
        videoAds.adCanvas = canvas.AddComponent<Canvas>();
        videoAds.imgVertical = Make("VerticalImage", canvas).AddComponent<Image>();
        videoAds.imgHorizontal = Make("HorizontalImage", canvas).AddComponent<Image>();
        videoAds.lbl = Make("Label", canvas).AddComponent<Text>();
        GameObject videoPlane = Make("VideoPlane", canvas);
        // Adding a RectTransform replaces the object's default Transform but keeps its parent, so
        // VideoPlane stays under AdCanvas. Resizer gets the same RectTransform.
        videoAds.videoPlane = videoPlane.AddComponent<RectTransform>();
        videoPlane.AddComponent<Resizer>().rt = videoAds.videoPlane;
        videoAds.btnSndOn = Make("SoundOn", canvas);
        videoAds.btnSndOn.AddComponent<Button>();
        videoAds.btnSndOff = Make("SoundOff", canvas);
        videoAds.btnSndOff.AddComponent<Button>();
        videoAds.toShow = Make("ToShow", canvas);
        videoAds.toSwitch = Make("ToSwitch", canvas);
        // A second MediaPlayerCtrl, separate from the menu's video player, draws to VideoPlane.
        videoAds.player = Make("AdPlayer", canvas).AddComponent<MediaPlayerCtrl>();
        videoAds.player.m_TargetMaterial = new[] { videoPlane };
    }

    /// <summary>What a UI button does: the public method of the first active component of that type.</summary>
    static void Click(string target, string argument)
    {
        // The target has the form Component.Method. Without a dot, parts[1] is out of range and
        // Main prints the error.
        string[] parts = target.Split('.');
        // Only components on active objects are searched, in object creation order and then
        // component order. The type's simple name must match exactly, and a disabled component
        // still counts.
        MonoBehaviour component = Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(c => c.GetType().Name == parts[0]);
        if (component == null)
            throw new InvalidOperationException("no active " + parts[0]);
        int number;
        // An argument that parses as an int is passed as an int, and any other as a string: 3
        // gives int 3, while 3.5 or abc give a string.
        object value = argument == null ? null : int.TryParse(argument, out number) ? number : (object)argument;
        // This picks the first public method, inherited ones included, with that name whose first
        // parameter has exactly the argument's type and whose other parameters are all optional.
        // With no argument, every parameter must be optional. The last clause stops an argument
        // going to a method with no parameters, where the check over no parameters would be true.
        // If none matches, First throws.
        MethodInfo method = component.GetType().GetMethods().First(m => m.Name == parts[1]
            && m.GetParameters().Select((p, i) => i == 0 && value != null ? p.ParameterType == value.GetType() : p.IsOptional).All(ok => ok)
            && (value == null || m.GetParameters().Length > 0));
        // The argument fills the first parameter and defaults fill the rest. A frame follows, so
        // whatever the method asked for, such as a Destroy or a level load, happens before the
        // next command.
        method.Invoke(component, method.GetParameters().Select((p, i) => i == 0 && value != null ? value : p.DefaultValue).ToArray());
        Host.Frame(FrameTime);
    }

    /// <summary>The loaded scene, then each active object with what it shows.</summary>
    static void Show()
    {
        // loadedLevel indexes Host.scenes, printing for example "scene 3 Level".
        Console.WriteLine("scene " + Application.loadedLevel + " " + Host.scenes[Application.loadedLevel].Key);
        // Every object has exactly one Transform, so this lists each active object once, in
        // creation order.
        foreach (Transform t in Object.FindObjectsOfType<Transform>())
        {
            GameObject go = t.gameObject;
            string shown = string.Empty;
            Text text = go.GetComponent<Text>();
            if (text != null)
                shown += " text \"" + text.text.TrimEnd().Split('\n').Last() + "\" " + text.color;
            if (go.GetComponent<Image>() != null)
                shown += " sprite " + go.GetComponent<Image>().sprite;
            // A SpriteRenderer is also a Renderer, so such an object prints its sprite and then
            // its renderer state as well.
            if (go.GetComponent<SpriteRenderer>() != null)
                shown += " sprite " + go.GetComponent<SpriteRenderer>().sprite;
            if (go.GetComponent<Button>() != null)
                shown += go.GetComponent<Button>().interactable ? " button interactable" : " button locked";
            if (go.GetComponent<Renderer>() != null)
                shown += go.GetComponent<Renderer>().enabled ? " renderer shown" : " renderer hidden";
            Console.WriteLine("  " + go.name + shown);
        }
    }
}
