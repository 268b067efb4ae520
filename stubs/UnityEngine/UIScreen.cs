// Host helper with no Unity counterpart: the visible UI as lines, for the host to print after each command.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class UIScreen
    {
        // "Screens: a, b" (the active children of the scene's roots), then in hierarchy order
        // every visible Text as "Name: text" and every visible Button as "[Name]" or "[Name] (off)".
        public static List<string> Describe()
        {
            List<string> lines = new List<string>();
            List<string> screens = new List<string>();
            foreach (GameObject root in Engine.Roots())
            {
                // objects spawned in the world (fish, effects) are no screens
                for (int i = 0; root != null && root.activeSelf && !root.name.EndsWith("(Clone)") && i < root.transform.childCount; i++)
                {
                    GameObject child = root.transform.GetChild(i).gameObject;
                    if (child.activeSelf)
                    {
                        screens.Add(child.name);
                    }
                }
            }
            lines.Add("Screens: " + string.Join(", ", screens));
            foreach (GameObject root in Engine.Roots())
            {
                if (root != null && root.activeSelf)
                {
                    Walk(root.transform, lines);
                }
            }
            return lines;
        }

        static void Walk(Transform t, List<string> lines)
        {
            Text text = t.gameObject.GetComponent<Text>();
            if (text != null && text.enabled)
            {
                lines.Add(t.gameObject.name + ": " + ("" + text.text).Replace("\n", " "));
            }
            Button button = t.gameObject.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                lines.Add("[" + t.gameObject.name + "]" + (button.IsInteractable() ? "" : " (off)"));
            }
            for (int i = 0; i < t.childCount; i++)
            {
                if (t.GetChild(i).gameObject.activeSelf)
                {
                    Walk(t.GetChild(i), lines);
                }
            }
        }
    }
}
