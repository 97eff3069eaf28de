/*
 * Builds a self-contained screen overlay with a slider and a close button the first time it is
 * toggled, then shows and hides it. The slider writes a snapped value straight into
 * ModConfig.FontScale, and TextScaler applies it on its next sweep. A static instance lets
 * TextScaler ask whether a transform belongs to the popup, so the popup's own labels are never
 * rescaled. While the popup is open, a coroutine keeps the cursor visible and unlocked.
 */
using Jotunn.Managers;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace JalteTra
{
    // An overlay with its own Canvas and GraphicRaycaster. The raycaster talks
    // to whatever EventSystem is live, so the mouse works regardless of which
    // game canvas is in front. Note: the game only releases the cursor while
    // an InventoryGui or menu is open, so dragging in game happens with the
    // inventory open, the same as any other popup panel.
    internal sealed class SliderPopup : MonoBehaviour
    {
        /// <summary>
        /// These are the same bounds as FontScale's acceptable range. Both the slider and the
        /// snapping clamp to them.
        /// </summary>
        internal const float MinScale = 0.75f;
        internal const float MaxScale = 3f;
        private const float Snap = 0.05f;
        private const string RootName = "JalteTra.Popup";

        /// <summary>
        /// Holds the last created popup. It is set in Awake and cleared in OnDestroy only if it is
        /// still this instance, so a newer instance is not wiped.
        /// </summary>
        private static SliderPopup _instance;

        private GameObject _root;
        private Slider _slider;
        private Text _title;
        private Coroutine _cursorHold;

        private void Awake()
        {
            _instance = this;
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// IsChildOf is true for the root itself and for every descendant. Before Build runs, _root
        /// is null and the answer is false.
        /// </summary>
        internal static bool Owns(Transform t)
        {
            return _instance != null
                && _instance._root != null
                && t.IsChildOf(_instance._root.transform);
        }

        internal bool IsOpen => _root != null && _root.activeSelf;

        internal void Toggle()
        {
            // The UI is built lazily on the first toggle. Build leaves the root inactive, so that
            // first call always opens it.
            if (_root == null)
            {
                Build();
            }

            if (IsOpen)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        private void Open()
        {
            float value = Mathf.Clamp(ModConfig.FontScale.Value, MinScale, MaxScale);
            // Setting the value without notify keeps OnSliderChanged from firing, so opening never
            // writes the config back. Clamping keeps the handle inside the slider range.
            _slider.SetValueWithoutNotify(value);
            ShowTitle(value);

            _root.SetActive(true);
            // The coroutine runs on this component, so it ends when Close stops it or when the
            // host object is deactivated or destroyed.
            _cursorHold = StartCoroutine(HoldCursorFree());
        }

        private void Close()
        {
            // The X button calls Close directly, so both closing paths stop forcing the cursor
            // free before the panel hides.
            if (_cursorHold != null)
            {
                StopCoroutine(_cursorHold);
                _cursorHold = null;
            }

            _root.SetActive(false);
        }

        // Other code may fight for the cursor. Re-assert it every frame while
        // the popup is open.
        private IEnumerator HoldCursorFree()
        {
            // One WaitForEndOfFrame is reused for every iteration. The loop ends only when the
            // coroutine is stopped.
            WaitForEndOfFrame wait = new WaitForEndOfFrame();
            while (true)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                yield return wait;
            }
        }

        private void OnSliderChanged(float raw)
        {
            // Example: a drag to 1.237 gives 1.237 / 0.05 = 24.74, which rounds to 25, and 25 ×
            // 0.05 = 1.25, then the result is clamped to 0.75..3. Each change is saved to the
            // config at once.
            float snapped = Mathf.Clamp(Mathf.Round(raw / Snap) * Snap, MinScale, MaxScale);
            ModConfig.FontScale.Value = snapped;
            ShowTitle(snapped);
        }

        private void ShowTitle(float value)
        {
            _title.text = $"Text size  {value:0.00}x";
        }

        private void Build()
        {
            // The popup carries its own Canvas, scaler and raycaster, and is parented under the
            // host so it lives and dies with it.
            _root = new GameObject(RootName, typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            _root.transform.SetParent(transform, false);

            RectTransform rootRect = (RectTransform)_root.transform;
            // Anchors from 0 to 1 with zero offsets stretch the root over the whole screen.
            rootRect.anchorMin = Vector2.zero;
            rootRect.anchorMax = Vector2.one;
            rootRect.offsetMin = Vector2.zero;
            rootRect.offsetMax = Vector2.zero;

            Canvas canvas = _root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 5000;

            CanvasScaler scaler = _root.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // Layout numbers are in 1920x1080 reference pixels. A value of 0.5 blends width and
            // height matching, so the panel scales with either screen dimension.
            scaler.matchWidthOrHeight = 0.5f;

            // Uses the Jotunn-provided font when GUIManager and that font exist, and otherwise
            // Unity's built-in runtime font.
            Font font = GUIManager.Instance != null && GUIManager.Instance.AveriaSerifBold != null
                ? GUIManager.Instance.AveriaSerifBold
                : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

            // Panel
            GameObject panel = Make("Panel", _root.transform, new Vector2(560f, 220f), Vector2.zero);
            panel.AddComponent<Image>().color = new Color(0.08f, 0.07f, 0.06f, 0.94f);

            _title = MakeText(panel.transform, "Title", font, 28, new Vector2(500f, 44f), new Vector2(-10f, 72f));
            ShowTitle(ModConfig.FontScale.Value);

            // Slider
            GameObject sliderRoot = Make("Slider", panel.transform, new Vector2(460f, 30f), new Vector2(0f, -10f));
            _slider = sliderRoot.AddComponent<Slider>();

            // Background, fill and handle are plain Image children. The Slider only drives the
            // rects assigned to fillRect and handleRect below.
            GameObject background = Stretch("Background", sliderRoot.transform, Vector2.zero);
            background.AddComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f, 1f);

            // A padding of 10 on x insets the left and right edges, so the fill and the handle
            // travel 20 px less than the background width.
            GameObject fillArea = Stretch("Fill Area", sliderRoot.transform, new Vector2(10f, 0f));
            GameObject fill = Stretch("Fill", fillArea.transform, Vector2.zero);
            fill.AddComponent<Image>().color = new Color(0.9f, 0.6f, 0.2f, 1f);

            GameObject slideArea = Stretch("Handle Slide Area", sliderRoot.transform, new Vector2(10f, 0f));
            GameObject handle = Make("Handle", slideArea.transform, new Vector2(16f, 38f), Vector2.zero);
            Image handleImage = handle.AddComponent<Image>();
            handleImage.color = Color.white;

            _slider.fillRect = (RectTransform)fill.transform;
            _slider.handleRect = (RectTransform)handle.transform;
            _slider.targetGraphic = handleImage;
            _slider.direction = Slider.Direction.LeftToRight;
            _slider.minValue = MinScale;
            _slider.maxValue = MaxScale;
            _slider.wholeNumbers = false;
            // The listener is added after min and max are set. Any value change those setters
            // cause therefore never reaches OnSliderChanged and cannot overwrite the saved scale.
            _slider.onValueChanged.AddListener(OnSliderChanged);

            // Buttons
            GameObject closeRoot = Make("Close", panel.transform, new Vector2(28f, 28f), new Vector2(256f, 76f));
            Image closeImage = closeRoot.AddComponent<Image>();
            closeImage.color = new Color(0.35f, 0.12f, 0.12f, 1f);
            Button closeButton = closeRoot.AddComponent<Button>();
            closeButton.targetGraphic = closeImage;
            closeButton.onClick.AddListener(Close);
            MakeText(closeRoot.transform, "CloseLabel", font, 20, new Vector2(28f, 28f), Vector2.zero).text = "X";

            // Hint. The mouse only shows in game while the inventory is open.
            Text hint = MakeText(panel.transform, "Hint", font, 16, new Vector2(520f, 24f), new Vector2(0f, -78f));
            hint.text = "In game, open your inventory (Tab) to use the mouse here. F7 closes.";

            _root.SetActive(false);
        }

        private static GameObject Make(string name, Transform parent, Vector2 size, Vector2 position)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            RectTransform r = (RectTransform)go.transform;
            r.anchorMin = new Vector2(0.5f, 0.5f);
            r.anchorMax = new Vector2(0.5f, 0.5f);
            r.pivot = new Vector2(0.5f, 0.5f);
            r.sizeDelta = size;
            r.anchoredPosition = position;
            return go;
        }

        /// <summary>
        /// Fills the parent, inset by padding on the left and bottom and by the same amount on the
        /// right and top.
        /// </summary>
        private static GameObject Stretch(string name, Transform parent, Vector2 padding)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            RectTransform r = (RectTransform)go.transform;
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.offsetMin = padding;
            r.offsetMax = -padding;
            return go;
        }

        private static Text MakeText(Transform parent, string name, Font font, int size, Vector2 box, Vector2 position)
        {
            GameObject go = Make(name, parent, box, position);
            Text text = go.AddComponent<Text>();
            text.font = font;
            text.fontSize = size;
            text.alignment = TextAnchor.MiddleCenter;
            text.color = Color.white;
            // Raycast target is off so these labels do not block clicks meant for the slider or
            // the button under them.
            text.raycastTarget = false;
            return text;
        }
    }
}
