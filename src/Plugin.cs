/*
 * Loads the settings, then creates one hidden host object that survives scene loads and carries
 * the text scaler and the slider popup. Each frame it checks the configured hotkey and toggles the
 * popup.
 */
using BepInEx;
using BepInEx.Logging;
using UnityEngine;

namespace JalteTra
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("com.jotunn.jotunn")]
    [BepInProcess("valheim.exe")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "zenvovik.textsize";
        public const string PluginName = "JalteTra";
        public const string PluginVersion = "0.1.1";

        internal static ManualLogSource Log { get; private set; }

        private GameObject _host;
        private SliderPopup _popup;

        private void Awake()
        {
            Log = Logger;
            // Bound before the components are added, since both of them read ModConfig's static
            // entries.
            ModConfig.Bind(Config);

            _host = new GameObject("JalteTra.Host");
            // Hidden and kept across scene loads, so the scaler keeps sweeping and the popup
            // survives level changes.
            _host.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(_host);

            _host.AddComponent<TextScaler>();
            _popup = _host.AddComponent<SliderPopup>();

            Log.LogInfo($"{PluginName} {PluginVersion} loaded. FontScale={ModConfig.FontScale.Value}");
        }

        private void Update()
        {
            // The toggle is ignored while Chat.instance reports focus or TextInput.IsVisible
            // returns true.
            if (ModConfig.ToggleKey.Value.IsDown() && !IsTyping())
            {
                _popup.Toggle();
            }
        }

        private void OnDestroy()
        {
            if (_host != null)
            {
                Destroy(_host);
            }
        }

        private static bool IsTyping()
        {
            return (Chat.instance != null && Chat.instance.HasFocus()) || TextInput.IsVisible();
        }
    }
}
