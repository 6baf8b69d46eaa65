using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Forest.Player
{
    /// <summary>The screen as text: finds what a command names and prints what is shown.</summary>
    public static class ScreenText
    {
        static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }

        static bool Names(Transform t, string target)
        {
            var path = PathOf(t);
            return path == target || path.EndsWith("/" + target, StringComparison.Ordinal);
        }

        /// <summary>Active objects, less the windows whose animation has them out or moving ("OutWait", "In", "Out"),
        /// and less what a fade drawn over it covers.</summary>
        static Transform[] Shown()
        {
            var all = Object.FindObjectsOfType<Transform>();
            var cover = Array.FindLastIndex(all, t => { var fade = t.GetComponent<Priratix.CustomFade>(); return fade != null && fade.CurrentColor.a > 0f; });
            return all.Skip(cover + 1).Where(t => !Out(t)).ToArray();
        }

        static bool Out(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var animator = t.GetComponent<Animator>();
                var state = animator != null ? animator.GetCurrentAnimatorStateInfo(0) : default(AnimatorStateInfo);
                if (animator != null && (state.IsName("OutWait") || state.IsName("In") || state.IsName("Out"))) { return true; }
            }
            return false;
        }

        static bool Blocked(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable) { return true; }
            }
            return false;
        }

        static string Caption(Transform t)
        {
            var text = t.GetComponentInChildren<UnityEngine.UI.Text>();
            return text != null ? text.text : null;
        }

        /// <summary>Presses the named IMGUI button, dialog button, niconico view button, Button or Toggle, or touches the named collider;
        /// false when there is none or it cannot be pressed now.</summary>
        public static bool Tap(string target)
        {
            if (EngineHost.GUIShown.Contains("[" + target + "]"))
            {
                EngineHost.ClickGUI(target);
                return true;
            }
            var dialog = NativeAndroid.AlertDialog.Shown;
            if (dialog != null && dialog.ButtonCaptions.Contains(target))
            {
                dialog.Tap(target);
                return true;
            }
            var nico = NativeAndroid.UnityWrapper.getSharedInstance();
            if (nico.ViewButtons.Contains(target))
            {
                nico.TapView(target);
                return true;
            }
            var shown = Shown().Where(t => t.GetComponent<Button>() != null || t.GetComponent<Toggle>() != null).ToList();
            var hit = shown.LastOrDefault(t => Names(t, target)) ?? shown.LastOrDefault(t => Caption(t) == target);
            var collider = Shown().LastOrDefault(t => t.GetComponent<Collider>() != null && Names(t, target));
            if (hit == null && collider != null)
            {
                // A touch where the camera sees it.
                var point = (Vector2)Camera.main.WorldToScreenPoint(collider.position);
                EngineHost.Touch(point, point);
                return true;
            }
            if (hit == null) { return false; }
            var button = hit.GetComponent<Button>();
            var toggle = hit.GetComponent<Toggle>();
            var selectable = (Selectable)button ?? toggle;
            if (!selectable.enabled || !selectable.interactable || Blocked(hit))
            {
                Console.WriteLine("not interactable: " + PathOf(hit));
                return false;
            }
            try
            {
                if (button != null) { button.onClick.Invoke(); }
                else { toggle.isOn = !toggle.isOn; }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return true;
        }

        /// <summary>The text of the named object on the screen, or null.</summary>
        public static string TextOf(string target)
        {
            var hit = Shown().LastOrDefault(t => Names(t, target) && t.GetComponent<UnityEngine.UI.Text>() != null);
            return hit != null ? hit.GetComponent<UnityEngine.UI.Text>().text : null;
        }

        /// <summary>The target is on the screen: an active object's path, a text, an IMGUI caption, a dialog or a niconico view button.</summary>
        public static bool Shows(string target)
        {
            var dialog = NativeAndroid.AlertDialog.Shown;
            return EngineHost.GUIShown.Any(c => c == target || c == "[" + target + "]")
                || (dialog != null && (dialog.Title == target || dialog.ButtonCaptions.Contains(target)))
                || NativeAndroid.UnityWrapper.getSharedInstance().ViewButtons.Contains(target)
                || Shown().Any(t => Names(t, target) || (t.GetComponent<UnityEngine.UI.Text>() != null && t.GetComponent<UnityEngine.UI.Text>().text == target));
        }

        /// <summary>Prints the active UI: texts, numbers, buttons, toggles and colliders with their paths, then IMGUI, the dialog and the niconico view.</summary>
        public static void Print()
        {
            foreach (var t in Shown())
            {
                var text = t.GetComponent<UnityEngine.UI.Text>();
                var button = t.GetComponent<Button>();
                var toggle = t.GetComponent<Toggle>();
                var number = t.GetComponent<NumericView>();
                var collider = t.GetComponent<Collider>();
                if (text == null && button == null && toggle == null && number == null && collider == null) { continue; }
                var line = PathOf(t);
                if (collider != null) { line += " [collider]"; }
                if (number != null) { line += " = " + number.CurrentValue; }
                if (text != null && text.text.Length > 0) { line += " \"" + text.text.Replace("\n", "\\n") + "\""; }
                if (button != null) { line += button.interactable && !Blocked(t) ? " [button]" : " [button, off]"; }
                if (toggle != null) { line += toggle.isOn ? " [toggle on]" : " [toggle off]"; }
                Console.WriteLine(line);
            }
            foreach (var caption in EngineHost.GUIShown) { Console.WriteLine("IMGUI " + caption); }
            var dialog = NativeAndroid.AlertDialog.Shown;
            if (dialog != null) { Console.WriteLine("dialog " + dialog.Title + " / " + dialog.Message + " [" + string.Join("] [", dialog.ButtonCaptions) + "]"); }
            var nico = NativeAndroid.UnityWrapper.getSharedInstance().ViewButtons;
            if (nico.Any()) { Console.WriteLine("niconico view [" + string.Join("] [", nico) + "]"); }
        }
    }
}
