/*
 * Declares the add-on's four settings as static BepInEx config entries and binds them to the
 * config file. Every field stays null until Bind runs, so Bind has to be called before anything
 * reads them.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace JalteTra
{
    internal static class ModConfig
    {
        /// <summary>
        /// TextScaler reads this on every sweep and the slider writes it. The acceptable range
        /// keeps it between 0.75 and 3, which matches the slider's own limits.
        /// </summary>
        internal static ConfigEntry<float> FontScale;
        internal static ConfigEntry<bool> ScaleWorldText;
        /// <summary>
        /// Seconds between sweeps, counted on unscaled time, so slowing or pausing game time does
        /// not delay them.
        /// </summary>
        internal static ConfigEntry<float> SweepInterval;
        internal static ConfigEntry<KeyboardShortcut> ToggleKey;

        internal static void Bind(ConfigFile config)
        {
            ToggleKey = config.Bind(
                "Hotkey",
                "OpenTextSizeKey",
                new KeyboardShortcut(KeyCode.F7),
                "Press to open or close the text size slider.");

            FontScale = config.Bind(
                "Scale",
                "FontScale",
                1.25f,
                new ConfigDescription(
                    "Multiplier applied to the font size of every text element. 1.0 is vanilla. Set with the slider.",
                    new AcceptableValueRange<float>(SliderPopup.MinScale, SliderPopup.MaxScale)));

            ScaleWorldText = config.Bind(
                "Scale",
                "ScaleWorldText",
                false,
                "Also scale text that is not on a Canvas (world-space text such as sign and name labels).");

            SweepInterval = config.Bind(
                "Tuning",
                "SweepIntervalSeconds",
                0.5f,
                new ConfigDescription(
                    "How often the scene is checked for new or changed text. Lower reacts faster but costs more.",
                    new AcceptableValueRange<float>(0.1f, 5f)));
        }
    }
}
