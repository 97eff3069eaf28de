/*
 * Each frame it counts down an unscaled timer, and when the timer runs out it sweeps every
 * TMP_Text and legacy Text, inactive ones included. Only components that pass the filters are
 * rescaled. Base and applied sizes live in two ConditionalWeakTables keyed by component, so a
 * table never keeps a component alive. Track runs before each resize and decides whether the
 * current size is still the one last applied or a new base.
 */
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalteTra
{
    // Sweeps the scene for text and sets the font size to
    // base size * multiplier. Every TMP text is visited every sweep, so text
    // that appears later, or whose size another mod changes, is still right
    // on the next sweep.
    //
    // Known limitations:
    //  * TextMesh (the legacy 3D text) is not touched.
    //  * Colour and alignment are untouched, so nothing is hidden or moved.
    internal sealed class TextScaler : MonoBehaviour
    {
        // Per component record: what its size was before we first touched it,
        // and what we last set.
        private sealed class Tracked
        {
            public float Base;
            public float Applied = float.NaN;
        }

        private readonly ConditionalWeakTable<TMP_Text, Tracked> _tmp = new ConditionalWeakTable<TMP_Text, Tracked>();
        private readonly ConditionalWeakTable<Text, Tracked> _legacy = new ConditionalWeakTable<Text, Tracked>();

        private float _timer;

        /// <summary>
        /// The timer starts at 0, so the first Update sweeps at once. After that it waits
        /// SweepInterval seconds of unscaled time.
        /// </summary>
        private void Update()
        {
            _timer -= Time.unscaledDeltaTime;
            if (_timer > 0f)
            {
                return;
            }

            _timer = ModConfig.SweepInterval.Value;
            Sweep();
        }

        private void Sweep()
        {
            // Both settings are read once per sweep, so a slider change shows up within one
            // interval.
            float scale = ModConfig.FontScale.Value;
            bool scaleWorld = ModConfig.ScaleWorldText.Value;

            TMP_Text[] texts = Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (int i = 0; i < texts.Length; i++)
            {
                TMP_Text text = texts[i];
                if (text == null || text.enableAutoSizing || SliderPopup.Owns(text.transform))
                {
                    // Auto sized text picks its own size, so scaling it has
                    // little effect and would fight the auto sizer.
                    continue;
                }

                // Without world scaling, only text with a Canvas somewhere above it, active or
                // not, is resized.
                if (!scaleWorld && !IsOnCanvas(text.transform))
                {
                    continue;
                }

                Tracked entry = Track(_tmp, text, text.fontSize);
                // Example: base 20 at scale 1.25 gives 25. On the next sweep fontSize 25 equals
                // Applied, so the base stays 20, and a scale change to 1.5 gives 30.
                float wanted = entry.Base * scale;
                if (text.fontSize != wanted)
                {
                    text.fontSize = wanted;
                }

                entry.Applied = wanted;
            }

            Text[] legacy = FindObjectsByType<Text>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (int i = 0; i < legacy.Length; i++)
            {
                Text text = legacy[i];
                if (text == null || SliderPopup.Owns(text.transform))
                {
                    continue;
                }

                if (!scaleWorld && !IsOnCanvas(text.transform))
                {
                    continue;
                }

                Tracked entry = Track(_legacy, text, text.fontSize);
                // Legacy Text sizes are integers, so the product is rounded and held at least 1.
                // For example, base 13 at scale 1.25 is 16.25, which is set as 16.
                float wanted = Mathf.Max(1f, Mathf.RoundToInt(entry.Base * scale));
                if (text.fontSize != wanted)
                {
                    text.fontSize = (int)wanted;
                }

                // Applied stores the rounded value, so on the next sweep Track compares it against
                // the integer fontSize and finds a match.
                entry.Applied = wanted;
            }
        }

        private static Tracked Track<T>(ConditionalWeakTable<T, Tracked> table, T component, float currentSize)
            where T : class
        {
            if (!table.TryGetValue(component, out Tracked entry))
            {
                entry = new Tracked { Base = currentSize };
                table.Add(component, entry);
                return entry;
            }

            // Another mod, or the game itself, set a size we did not apply.
            // Take it as the new base rather than fighting that change.
            if (currentSize != entry.Applied)
            {
                // Example: after 25 was applied, something sets the size to 30. Then 30 becomes
                // the base, and at scale 1.25 this sweep writes 37.5.
                entry.Base = currentSize;
            }

            return entry;
        }

        private static bool IsOnCanvas(Transform transform)
        {
            return transform.GetComponentInParent<Canvas>(true) != null;
        }
    }
}
