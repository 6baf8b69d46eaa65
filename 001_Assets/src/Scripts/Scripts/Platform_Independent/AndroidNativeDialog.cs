/*
 * Shows a native Android alert dialog from Unity and returns at once with an IAction that finishes
 * when the user answers. The dialog is built on the activity's UI thread, and each button and the
 * cancel path get an AndroidJavaProxy listener that writes its ResultCode into a shared Promise.
 * Callers poll IsFinished and then read Result. Show offers Yes and No buttons; ShowSimple offers
 * only the positive one. Both dialogs are cancelable, which reports Cancel.
 */
using Priratix;
using UnityEngine;

namespace Forest
{
    /// <summary>
    /// Android標準ダイアログクラス
    /// </summary>
    public static class AndroidNativeDialog
    {
        /// <summary>
        /// 結果コード
        /// </summary>
        public enum ResultCode
        {
            /// <summary>
            /// なし (処理中)
            /// </summary>
            None,

            /// <summary>
            /// Yes
            /// </summary>
            Yes,

            /// <summary>
            /// No
            /// </summary>
            No,

            /// <summary>
            /// Cancel
            /// </summary>
            Cancel
        }

        /// <summary>
        /// 約束クラス
        /// </summary>
        private class Promise : IAction<ResultCode>
        {
            /// <summary>
            /// None means still waiting; whichever listener fires writes the final code, and
            /// IsFinished becomes true as soon as it is no longer None.
            /// </summary>
            private ResultCode result = ResultCode.None;

            /// <summary>
            /// 処理が終了しているかどうか
            /// </summary>
            public bool IsFinished { get { return result != ResultCode.None; } }

            /// <summary>
            /// 結果コードの取得/設定
            /// </summary>
            public ResultCode Result { get { return result; } set { result = value; } }
        }

        /// <summary>
        /// 正ボタン用イベントリスナクラス
        /// </summary>
        private class PositiveButtonListner : AndroidJavaProxy
        {
            /// <summary>
            /// The shared promise this listener reports to.
            /// </summary>
            private Promise promise;

            /// <summary>
            /// 正ボタン用イベントリスナクラスの生成
            /// </summary>
            /// <param name="promise"></param>
            public PositiveButtonListner(Promise promise)
                : base("android.content.DialogInterface$OnClickListener")
            {
                this.promise = promise;
            }

            /// <summary>
            /// クリック時のイベント
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="value"></param>
            public void onClick(AndroidJavaObject obj, int value)
            {
                // Each button has its own listener, so the button index passed in value is not
                // needed; clicking always means Yes.
                promise.Result = ResultCode.Yes;
            }
        }

        /// <summary>
        /// 負ボタン用イベントリスナクラス
        /// </summary>
        private class NegativeButtonListner : AndroidJavaProxy
        {
            /// <summary>
            /// The shared promise this listener reports to.
            /// </summary>
            private Promise promise;

            /// <summary>
            /// 負ボタン用イベントリスナクラスの生成
            /// </summary>
            /// <param name="promise"></param>
            public NegativeButtonListner(Promise promise)
                : base("android.content.DialogInterface$OnClickListener")
            {
                this.promise = promise;
            }

            /// <summary>
            /// クリック時のイベント
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="value"></param>
            public void onClick(AndroidJavaObject obj, int value)
            {
                // Clicking the negative button always means No, whatever index value holds.
                promise.Result = ResultCode.No;
            }
        }

        /// <summary>
        /// キャンセル用イベントリスナクラス
        /// </summary>
        private class CancelListener : AndroidJavaProxy
        {
            /// <summary>
            /// The shared promise this listener reports to.
            /// </summary>
            private Promise promise;

            /// <summary>
            /// キャンセル用イベントリスナクラスの生成
            /// </summary>
            /// <param name="promise"></param>
            public CancelListener(Promise promise)
                : base("android.content.DialogInterface$OnCancelListener")
            {
                this.promise = promise;
            }

            /// <summary>
            /// キャンセル時のイベント
            /// </summary>
            /// <param name="obj"></param>
            public void onCancel(AndroidJavaObject obj)
            {
                // Called when the dialog is cancelled rather than answered with a button.
                promise.Result = ResultCode.Cancel;
            }
        }

        /// <summary>
        /// ダイアログを表示する
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="message"></param>
        /// <param name="yesButton"></param>
        /// <param name="noButton"></param>
        /// <returns></returns>
        public static IAction<ResultCode> Show(string caption, string message, string yesButton = "Yes", string noButton = "No")
        {
            // The promise is returned before the dialog appears; it stays at None until the UI
            // thread has shown the dialog and the user acts.
            Promise promise = new Promise();

            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");

            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                // Dialog views must be created on the Android UI thread, hence the runOnUiThread
                // wrapper. Each builder setter returns the builder, which is why the calls are
                // typed as AndroidJavaObject.
                AndroidJavaObject dialog = new AndroidJavaObject("android/app/AlertDialog$Builder", activity);

                dialog.Call<AndroidJavaObject>("setTitle", caption);
                dialog.Call<AndroidJavaObject>("setMessage", message);
                // Makes the dialog cancelable so a cancel triggers the CancelListener instead of
                // leaving the promise pending.
                dialog.Call<AndroidJavaObject>("setCancelable", true);
                dialog.Call<AndroidJavaObject>("setPositiveButton", yesButton, new PositiveButtonListner(promise));
                dialog.Call<AndroidJavaObject>("setNegativeButton", noButton, new NegativeButtonListner(promise));
                dialog.Call<AndroidJavaObject>("setOnCancelListener", new CancelListener(promise));

                AndroidJavaObject dlg = dialog.Call<AndroidJavaObject>("create");
                dlg.Call("show");
            }));

            return promise;
        }

        /// <summary>
        /// 正ボタンのみのダイアログを表示する
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="message"></param>
        /// <param name="yesButton"></param>
        /// <returns></returns>
        public static IAction<ResultCode> ShowSimple(string caption, string message, string yesButton = "Yes")
        {
            // Same flow as Show without a negative button, so the result can only be Yes or
            // Cancel.
            Promise promise = new Promise();

            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");

            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AndroidJavaObject dialog = new AndroidJavaObject("android/app/AlertDialog$Builder", activity);

                dialog.Call<AndroidJavaObject>("setTitle", caption);
                dialog.Call<AndroidJavaObject>("setMessage", message);
                dialog.Call<AndroidJavaObject>("setCancelable", true);
                dialog.Call<AndroidJavaObject>("setPositiveButton", yesButton, new PositiveButtonListner(promise));
                dialog.Call<AndroidJavaObject>("setOnCancelListener", new CancelListener(promise));

                AndroidJavaObject dlg = dialog.Call<AndroidJavaObject>("create");
                dlg.Call("show");
            }));

            return promise;
        }
    }
}
