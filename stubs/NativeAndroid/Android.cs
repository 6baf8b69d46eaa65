// Stand-in for the Android (Java) side that the game reaches through Unity's bridge (AndroidJavaClass,
// AndroidJavaObject): the activity (UI thread, started activities), the alert dialog that AndroidNativeDialog builds,
// and the share intent with its file URI. The UI thread is the main thread: runOnUiThread runs at once. The open
// dialog is kept until the host taps one of its buttons or cancels it; started intents are kept and logged.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NativeAndroid
{
    [JavaClass("com.unity3d.player.UnityPlayer")]
    public class UnityPlayer
    {
        public static readonly Activity currentActivity = new Activity();
    }

    public class Activity
    {
        /// <summary>The intents started so far, for the host's and tests' eyes.</summary>
        public readonly List<Intent> StartedIntents = new List<Intent>();

        public void runOnUiThread(AndroidJavaRunnable runnable) { runnable(); }

        public void startActivity(Intent intent)
        {
            StartedIntents.Add(intent);
            Debug.Log("startActivity: " + intent);
        }
    }

    [JavaClass("android.app.AlertDialog$Builder")]
    public class AlertDialogBuilder
    {
        readonly AlertDialog dialog = new AlertDialog();

        public AlertDialogBuilder(Activity activity) { }

        public AlertDialogBuilder setTitle(string title) { dialog.Title = title; return this; }

        public AlertDialogBuilder setMessage(string message) { dialog.Message = message; return this; }

        public AlertDialogBuilder setCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }

        public AlertDialogBuilder setPositiveButton(string text, AndroidJavaProxy listener) { dialog.Buttons[text] = new object[] { listener, AlertDialog.ButtonPositive }; return this; }

        public AlertDialogBuilder setNegativeButton(string text, AndroidJavaProxy listener) { dialog.Buttons[text] = new object[] { listener, AlertDialog.ButtonNegative }; return this; }

        public AlertDialogBuilder setOnCancelListener(AndroidJavaProxy listener) { dialog.CancelListener = listener; return this; }

        public AlertDialog create() { return dialog; }
    }

    public class AlertDialog
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;

        /// <summary>The dialog on the screen, or null.</summary>
        public static AlertDialog Shown { get; private set; }

        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public bool Cancelable { get; internal set; }
        internal readonly Dictionary<string, object[]> Buttons = new Dictionary<string, object[]>();
        internal AndroidJavaProxy CancelListener;

        /// <summary>The captions of the buttons.</summary>
        public IEnumerable<string> ButtonCaptions { get { return Buttons.Keys.ToArray(); } }

        public void show()
        {
            Shown = this;
            Debug.Log("AlertDialog: " + Title + " / " + Message + " [" + string.Join("] [", ButtonCaptions) + "]");
        }

        /// <summary>The user taps the button with this caption: the dialog closes and its listener hears it.</summary>
        public void Tap(string caption)
        {
            var button = Buttons[caption];
            Shown = null;
            ((AndroidJavaProxy)button[0]).Invoke("onClick", new object[] { this, button[1] });
        }

        /// <summary>The user backs out of a cancelable dialog.</summary>
        public void Cancel()
        {
            if (!Cancelable) { return; }
            Shown = null;
            if (CancelListener != null) { CancelListener.Invoke("onCancel", new object[] { this }); }
        }
    }

    [JavaClass("android.content.Intent")]
    public class Intent
    {
        public string Package;
        public string Action;
        public string Type;
        public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public Intent setPackage(string packageName) { Package = packageName; return this; }

        public Intent setAction(string action) { Action = action; return this; }

        public Intent setType(string type) { Type = type; return this; }

        public Intent putExtra(string name, object value) { Extras[name] = value; return this; }

        public static Intent createChooser(Intent target, string title)
        {
            return new Intent().setAction("android.intent.action.CHOOSER").putExtra("android.intent.extra.INTENT", target).putExtra("android.intent.extra.TITLE", title);
        }

        public override string ToString()
        {
            return Action + (Package != null ? " " + Package : "") + (Type != null ? " " + Type : "") + " {" + string.Join(", ", Extras.Select(e => e.Key + "=" + e.Value)) + "}";
        }
    }

    [JavaClass("android.net.Uri")]
    public class Uri
    {
        public string Path;

        public static Uri fromFile(File file) { return new Uri { Path = file.Path }; }

        public override string ToString() { return "file://" + Path; }
    }

    [JavaClass("java.io.File")]
    public class File
    {
        public readonly string Path;

        public File(string path) { Path = path; }
    }
}
