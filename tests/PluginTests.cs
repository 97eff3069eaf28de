/*
 * Tests drive Plugin against the stubbed engine, one isolated world per test. The constructor
 * clears the static engine state, points the config folder at a fresh temp directory and builds a
 * HUD canvas; Dispose clears the world again and deletes the folder. Load optionally writes a
 * .cfg, then adds Plugin to a manager object as the chainloader would. Frame and Press advance
 * time and keys, and assertions read font sizes, cursor state, the popup and the written file.
 * Parallel runs are disabled because EngineLoop, Cursor, Paths, Chat.instance and TextInput are
 * all static and shared.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalteTra.Tests
{
    public sealed class PluginTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test keeps config files from leaking between tests.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly GameObject _hud;
        private GameObject _manager;

        public PluginTests()
        {
            // Resetting here as well as in Dispose starts each test empty even if an earlier run
            // left objects behind. A null Chat.instance means no chat exists.
            EngineLoop.Reset();
            Chat.instance = null;
            TextInput.Visible = false;
            Directory.CreateDirectory(_folder);
            Paths.ConfigPath = _folder;
            _hud = new GameObject("HUD", typeof(Canvas));
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The name follows BaseUnityPlugin's GUID + ".cfg" rule, so it must match the plugin's
        /// GUID.
        /// </summary>
        private string CfgPath => Path.Combine(_folder, "zenvovik.textsize.cfg");

        private void Load(string cfg = null)
        {
            if (cfg != null)
            {
                File.WriteAllText(CfgPath, cfg);
            }

            _manager = new GameObject("BepInEx_Manager");
            _manager.AddComponent<Plugin>();
        }

        private static void Frame(float seconds = 0.1f) => EngineLoop.RunFrame(seconds);

        /// <summary>
        /// The key is queued, then the frame makes it read as down for that frame only.
        /// </summary>
        private static void Press(KeyCode key = KeyCode.F7)
        {
            EngineLoop.PressKey(key);
            Frame();
        }

        private static T Find<T>() where T : UnityEngine.Object =>
            UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault();

        /// <summary>
        /// Inactive objects are included, so this works while the popup is hidden; it throws if no
        /// popup exists.
        /// </summary>
        private static bool Open => Find<SliderPopup>().IsOpen;

        private static Text TitleText =>
            UnityEngine.Object.FindObjectsByType<Text>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .First(t => t.gameObject.name == "Title");

        private static string Title => TitleText.text;

        private T OnHud<T>(float size, bool active = true) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.transform.SetParent(_hud.transform, false);
            go.SetActive(active);
            T text = go.AddComponent<T>();
            // The cast goes through object because a generic T cannot be cast straight to
            // TMP_Text.
            if (text is Text legacy) legacy.fontSize = (int)size;
            else ((TMP_Text)(object)text).fontSize = size;
            return text;
        }

        [Fact]
        public void LoadWritesDefaultsCreatesHiddenHostAndLogs()
        {
            // Console output is captured to see the load message and restored in finally, so a
            // failing Load cannot leave the redirect in place.
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                Load();
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("JalteTra 0.1.1 loaded. FontScale=1.25", output.ToString());
            Assert.Contains("FontScale = 1.25", File.ReadAllText(CfgPath));
            Assert.Contains("OpenTextSizeKey = F7", File.ReadAllText(CfgPath));
            TextScaler scaler = Find<TextScaler>();
            Assert.Equal("JalteTra.Host", scaler.gameObject.name);
            Assert.Equal(HideFlags.HideAndDontSave, scaler.gameObject.hideFlags);
            // The scaler and the popup are expected on the same host object.
            Assert.Same(scaler.gameObject, Find<SliderPopup>().gameObject);
        }

        [Fact]
        public void SettingsWrittenInTheFileAreUsed()
        {
            TextMeshPro sign = new GameObject("Sign").AddComponent<TextMeshPro>();
            sign.fontSize = 10f;
            Load("[Hotkey]\nOpenTextSizeKey = F8\n[Scale]\nFontScale = 2\nScaleWorldText = true\n[Tuning]\nSweepIntervalSeconds = 1\n");
            Frame();
            // With ScaleWorldText on, the world Sign scales 10 × 2 = 20 on the first frame.
            Assert.Equal(20f, sign.fontSize);

            sign.fontSize = 5f;
            // Only 0.5 s of the 1 s sweep interval has passed, so the size 5 written by hand
            // stays.
            Frame(0.5f);
            Assert.Equal(5f, sign.fontSize);

            // The hotkey was rebound to F8 in the file, so F7 must do nothing.
            Press(KeyCode.F7);
            Assert.False(Open);
            Press(KeyCode.F8);
            Assert.True(Open);
            Assert.Equal("Text size  2.00x", Title);
        }

        [Fact]
        public void OutOfRangeValuesInTheFileAreHeldInRange()
        {
            Text health = OnHud<Text>(10);
            // Values outside their ranges are expected to clamp: FontScale 9 becomes 3 and
            // interval 0 becomes 0.1, so Health goes from 10 to 10 × 3 = 30.
            Load("[Scale]\nFontScale = 9\n[Tuning]\nSweepIntervalSeconds = 0\n");
            Frame();
            Assert.Equal(3f, ModConfig.FontScale.Value);
            Assert.Equal(0.1f, ModConfig.SweepInterval.Value);
            Assert.Equal(30, health.fontSize);
        }

        [Fact]
        public void HotkeyOpensPopupHoldsCursorFreeAndClosesIt()
        {
            Load();
            Press();
            Assert.True(Open);
            Assert.Equal("Text size  1.25x", Title);
            Assert.Equal(1.25f, Find<Slider>().value);

            // While the popup is open, a locked, hidden cursor is expected to be freed again by
            // the next frame. After closing, the lock set by the game stays.
            Lock();
            Frame();
            Assert.True(Cursor.visible);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            Press();
            Assert.False(Open);
            Lock();
            Frame();
            Assert.False(Cursor.visible);
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void HotkeyIsIgnoredWhileTyping(bool chatFocus, bool inputVisible)
        {
            Load();
            Chat.instance = new Chat { Focused = chatFocus };
            TextInput.Visible = inputVisible;
            Press();
            Assert.Null(Find<Slider>());
        }

        [Fact]
        public void SliderDragIsSavedShownAndAppliedOnTheNextSweep()
        {
            TextMeshProUGUI quest = OnHud<TextMeshProUGUI>(20f);
            Load();
            Press();
            // Press runs a frame, so the first sweep has already scaled 20 × 1.25 = 25.
            Assert.Equal(25f, quest.fontSize);

            // A drag to 2.013 is snapped to 2, saved in invariant form, and shown in the title at
            // once. The "\r" is stripped so the check does not depend on the platform's line
            // ending.
            Find<Slider>().value = 2.013f;
            Assert.Equal(2f, ModConfig.FontScale.Value);
            Assert.Contains("FontScale = 2\n", File.ReadAllText(CfgPath).Replace("\r", ""));
            Assert.Equal("Text size  2.00x", Title);

            // The new scale reaches the text only at the next sweep: 20 × 2 = 40.
            Frame(0.5f);
            Assert.Equal(40f, quest.fontSize);
        }

        /// <summary>
        /// 1.237 snaps to 1.25, while 0.1 and 9 clamp to the bounds 0.75 and 3. Equality is checked
        /// to 4 decimals.
        /// </summary>
        [Theory]
        [InlineData(1.237f, 1.25f)]
        [InlineData(0.1f, 0.75f)]
        [InlineData(9f, 3f)]
        public void SliderValuesAreSnappedAndClamped(float dragged, float saved)
        {
            Load();
            Press();
            Find<Slider>().value = dragged;
            Assert.Equal(saved, ModConfig.FontScale.Value, 4);
        }

        [Fact]
        public void OpeningThePopupNeverWritesTheConfig()
        {
            // 1.27 is not a value a drag would produce, so this catches any snap and save on open
            // by comparing the file before and after.
            Load("[Scale]\nFontScale = 1.27\n");
            string written = File.ReadAllText(CfgPath);
            Press();
            Assert.Equal(1.27f, ModConfig.FontScale.Value);
            Assert.Equal(written, File.ReadAllText(CfgPath));
        }

        [Fact]
        public void CloseButtonClosesAndReleasesTheCursor()
        {
            Load();
            Press();
            Find<Button>().onClick.Invoke();
            Assert.False(Open);
            Lock();
            Frame();
            Assert.False(Cursor.visible);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void SweepScalesCanvasTextInactiveToo()
        {
            // Inactive canvas texts scale too: 15 × 1.25 = 18.75 is stored as 19 in the int size,
            // 20 becomes 25, and size 0 is expected to end at 1.
            Text health = OnHud<Text>(15, active: false);
            TextMeshProUGUI quest = OnHud<TextMeshProUGUI>(20f, active: false);
            Text tiny = OnHud<Text>(0);
            Load();
            Frame();
            Assert.Equal(19, health.fontSize);
            Assert.Equal(25f, quest.fontSize);
            Assert.Equal(1, tiny.fontSize);
        }

        [Fact]
        public void SweepSkipsAutoSizedPopupAndWorldText()
        {
            // Auto-sized text and world text keep their sizes, and the popup's own Title stays at
            // 28 rather than 35.
            TextMeshProUGUI banner = OnHud<TextMeshProUGUI>(36f);
            banner.enableAutoSizing = true;
            TextMeshPro sign = new GameObject("Sign").AddComponent<TextMeshPro>();
            sign.fontSize = 10f;
            Load();
            Press();
            Frame(0.5f);
            Assert.Equal(36f, banner.fontSize);
            Assert.Equal(10f, sign.fontSize);
            Assert.Equal(28, TitleText.fontSize);
        }

        [Fact]
        public void SweepRunsFirstFrameThenAfterUnscaledInterval()
        {
            TextMeshProUGUI quest = OnHud<TextMeshProUGUI>(20f);
            Load();
            Frame();
            Assert.Equal(25f, quest.fontSize);

            // Two 0.25 s frames add up to 0.5 s before the next sweep; the new size 40 comes from
            // the base 20, not from the current 25.
            ModConfig.FontScale.Value = 2f;
            Frame(0.25f);
            Assert.Equal(25f, quest.fontSize);
            Frame(0.25f);
            Assert.Equal(40f, quest.fontSize);
        }

        [Fact]
        public void SizeSetBySomeoneElseBecomesTheNewBase()
        {
            TextMeshProUGUI quest = OnHud<TextMeshProUGUI>(20f);
            Load();
            Frame();
            // A size set from outside becomes the new base, giving 30 × 1.25 = 37.5, and the next
            // sweep must not scale it again.
            quest.fontSize = 30f;
            Frame(0.5f);
            Assert.Equal(37.5f, quest.fontSize);
            Frame(0.5f);
            Assert.Equal(37.5f, quest.fontSize);
        }

        [Fact]
        public void UnloadDestroysHostScalerAndPopup()
        {
            Load();
            Press();
            // Destroying only the manager is expected to remove the host, scaler, popup and slider
            // as well.
            UnityEngine.Object.Destroy(_manager);
            Assert.Null(Find<TextScaler>());
            Assert.Null(Find<SliderPopup>());
            Assert.Null(Find<Slider>());
        }

        private static void Lock()
        {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }
    }
}
