// Stand-in for Unity's UI (UnityEngine.UI: Graphic, Text, Image, Selectable, Button, ScrollRect, Scrollbar; Canvas, CanvasGroup).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        /// <summary>
        /// Only interactable is modelled; Unity's CanvasGroup also has alpha, blocksRaycasts and
        /// ignoreParentGroups, and the last of these stops Selectables from looking at groups
        /// further up.
        /// </summary>
        public bool interactable = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        float _fillAmount = 1;

        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }
    }

    /// <summary>
    /// Unity's ColorBlock also carries selectedColor, colorMultiplier and fadeDuration; this one
    /// holds only these four colors.
    /// </summary>
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock c = new ColorBlock();
                c.normalColor = Color.white;
                c.highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1);
                c.pressedColor = new Color(0.78f, 0.78f, 0.78f, 1);
                c.disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f);
                return c;
            }
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic;

        public Image image
        {
            get { return (targetGraphic != null ? targetGraphic : GetComponent<Graphic>()) as Image; }
            set { targetGraphic = value; }
        }

        // Interactable, and no CanvasGroup on it or above it forbids interaction.
        public bool IsInteractable()
        {
            return interactable && PointerInput.GroupsAllow(gameObject);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        internal void Press()
        {
            if (enabled && gameObject.activeInHierarchy && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Scrollbar : Selectable
    {
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;

        // 1 shows the top of the content, 0 its bottom.
        public float verticalNormalizedPosition
        {
            get
            {
                float room;
                float offset = Offset(out room);
                return room <= 0 ? (offset > 0 ? 1 : 0) : offset / room;
            }
            set
            {
                float room;
                float offset = Offset(out room);
                content.position -= new Vector3(0, value * room - offset, 0);
            }
        }

        // How far the content's bottom lies below the view's bottom; room: how much of the content is hidden.
        float Offset(out float room)
        {
            Vector3[] view = new Vector3[4];
            Vector3[] c = new Vector3[4];
            ((RectTransform)transform).GetWorldCorners(view);
            content.GetWorldCorners(c);
            room = (c[1].y - c[0].y) - (view[1].y - view[0].y);
            return view[0].y - c[0].y;
        }

        // A drag moves the content with the pointer, kept within its ends.
        internal void Scroll(float dy)
        {
            if (content == null)
            {
                return;
            }
            float room;
            float offset = Offset(out room);
            if (room > 0)
            {
                content.position += new Vector3(0, Mathf.Clamp(dy, offset - room, offset), 0);
            }
        }
    }
}
