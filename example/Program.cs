/*
 * The host's part: BepInEx's chainloader, the engine's frame loop, the game and the player. It
 * sets up a small scene, adds Plugin as the chainloader does, then reads one command a line from
 * standard input, runs one frame of 0.1 s after each and prints the state.
 */
using System.Globalization;
using System.Linq;
using BepInEx;
using JalteTra;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Resolves the config folder from the first argument, or from "config" under the current
// directory. It must be set before Plugin is added, because the stub's BaseUnityPlugin constructor
// builds the .cfg path from Paths.ConfigPath.
Paths.ConfigPath = System.IO.Path.GetFullPath(args.Length > 0 ? args[0] : "config");
// Starts with a chat that exists but has no focus; "chat on" and "chat off" later flip Focused on
// this same instance.
Chat.instance = new Chat();

// Passing typeof(Canvas) makes the stub give HUD a RectTransform instead of a plain Transform.
GameObject hud = new GameObject("HUD", typeof(Canvas));
// The first three texts sit under the HUD canvas and Sign has no parent. The order matters because
// the casts below index into this array, while "resize" and Print look texts up by object name.
Component[] texts =
{
    Place(new GameObject("Health").AddComponent<Text>(), hud),
    Place(new GameObject("Quest").AddComponent<TextMeshProUGUI>(), hud),
    Place(new GameObject("Banner").AddComponent<TextMeshProUGUI>(), hud),
    new GameObject("Sign").AddComponent<TextMeshPro>(),
};
((Text)texts[0]).fontSize = 13;
((TMP_Text)texts[1]).fontSize = 20;
((TMP_Text)texts[2]).enableAutoSizing = true;
((TMP_Text)texts[3]).fontSize = 10;

GameObject manager = new GameObject("BepInEx_Manager");
manager.AddComponent<Plugin>();

const string Usage = "usage: press KEY | chat on|off | input on|off | drag VALUE | click close | cursor lock | resize NAME SIZE | wait SECONDS | unload";
string line;
while ((line = System.Console.ReadLine()) != null)
{
    // Splitting with RemoveEmptyEntries and joining again normalises spacing, so "chat   on"
    // matches "chat on".
    string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
    string command = string.Join(" ", words);
    int frames = 1;
    // Enum.TryParse is case-sensitive here but also accepts numbers, so both "press F7" and "press
    // 288" queue KeyCode.F7.
    if (words.Length == 2 && words[0] == "press" && System.Enum.TryParse(words[1], out KeyCode key))
        EngineLoop.PressKey(key);
    else if (command == "chat on" || command == "chat off")
        Chat.instance.Focused = command == "chat on";
    else if (command == "input on" || command == "input off")
        TextInput.Visible = command == "input on";
    else if (words.Length == 2 && words[0] == "drag" && Number(words[1], out float value) && Find<Slider>() is Slider slider)
        slider.value = value;
    else if (command == "click close" && Find<Button>() is Button button)
        button.onClick.Invoke();
    else if (command == "cursor lock")
        (Cursor.visible, Cursor.lockState) = (false, CursorLockMode.Locked);
    else if (words.Length == 3 && words[0] == "resize" && Number(words[2], out float size)
        && texts.FirstOrDefault(t => t.gameObject.name == words[1]) is Component text)
    {
        // Legacy Text holds an int size, so "resize Health 13.7" stores 13, while the TMP texts
        // keep 13.7.
        if (text is Text legacy) legacy.fontSize = (int)size;
        else ((TMP_Text)text).fontSize = size;
    }
    else if (words.Length == 2 && words[0] == "wait" && Number(words[1], out float seconds) && seconds >= 0)
        frames = System.Math.Max(1, (int)System.Math.Round(seconds / 0.1));
    else if (command == "unload")
        Object.Destroy(manager);
    else
    {
        // An unknown or malformed command prints the usage and skips the frame and the state line.
        System.Console.WriteLine(Usage);
        continue;
    }

    // Each frame is 0.1 s. "wait 1" gives Round(10)=10 frames, and "wait 0.04" rounds to 0, which
    // Max lifts to 1.
    for (int i = 0; i < frames; i++)
        EngineLoop.RunFrame(0.1f);
    Print();
}

// At end of input the manager is destroyed and one more frame runs, so the last line shows the
// state after unload. If "unload" already ran, the stub's DestroyNow returns at once.
Object.Destroy(manager);
EngineLoop.RunFrame(0.1f);
Print();

static T Place<T>(T component, GameObject parent) where T : Component
{
    // worldPositionStays is false, so the child takes the parent's space.
    component.transform.SetParent(parent.transform, false);
    return component;
}

// Inactive objects are excluded, so a popup whose slider object is hidden counts as absent.
static T Find<T>() where T : Object =>
    Object.FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault();

static bool Number(string word, out float value) =>
    float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

// This is a local function rather than static because it reads texts from the top-level code.
void Print()
{
    Text title = Object.FindObjectsByType<Text>(FindObjectsInactive.Include, FindObjectsSortMode.None)
        .FirstOrDefault(t => t.gameObject.name == "Title");
    // The popup is reported open only while an active Slider exists. The Title text is searched
    // with inactive objects included.
    string popup = Find<Slider>() != null ? $"open \"{title.text}\"" : "closed";
    // Sizes are printed with the invariant culture, for example "Health=13 Quest=25 Banner=36
    // Sign=10".
    string sizes = string.Join(" ", texts.Select(t =>
        $"{t.gameObject.name}={(t is Text legacy ? legacy.fontSize : ((TMP_Text)t).fontSize).ToString(CultureInfo.InvariantCulture)}"));
    // The host counts as present if any MonoBehaviour, active or not, sits on an object named
    // "JalteTra.Host".
    bool host = Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None)
        .Any(b => b.gameObject.name == "JalteTra.Host");
    System.Console.WriteLine($"popup {popup} | cursor visible={Cursor.visible} lock={Cursor.lockState} | {sizes} | host={(host ? "yes" : "no")}");
}
