/*
 * Runs a callback once when a wrapped IAction finishes, or a cancel callback instead if Cancel was
 * called first. The constructor registers the listener with the innermost running coroutine
 * processor and polls once right away. An action that is already finished therefore fires its
 * callback before the constructor returns, and later polls come from Update.
 */
using System;

namespace Priratix
{
    public class ActionListener : IAction, ICancelableAction, ITask {
        /// <summary>待機の対象.</summary>
        private IAction action;

        /// <summary>キャンセル要求.</summary>
        private bool isCanceled;

        /// <summary>リスナ.</summary>
        private Action listener;

        /// <summary>キャンセル時のリスナ.</summary>
        private Action cancelListener;

        /// <summary>
        /// コンストラクタ .
        /// </summary>
        /// <param name="action">タスク.</param>
        /// <param name="listener">タスクが完了した場合に呼ばれる関数.</param>
        /// <param name="cancelListener">タスクがキャンセルされた場合に呼ばれる関数.</param>
        public ActionListener(IAction action, Action listener, Action cancelListener = null) {
            this.action = action;
            this.listener = listener;
            this.cancelListener = cancelListener;
            // コールスタック上の先頭コルーチンに接続する.
            CoroutineProcessor.AppendTaskToCurrent(this);

            // 即時に Update する.
            Update();
        }

        /// <summary>
        /// 完了したかどうかを取得する.
        /// </summary>
        public bool IsFinished { get { return action == null; } }

        /// <summary>
        /// 待っている対象を取得する.
        /// </summary>
        public IAction Action { get { return action; } }

        /// <summary>
        /// 毎フレーム呼ばれる.
        /// </summary>
        public void Update() {
            if (action == null) {
                return;
            }
            if (action.IsFinished) {
                try {
                    if (isCanceled) {
                        if (cancelListener != null) {
                            cancelListener();
                        }
                    } else if (listener != null) {
                        listener();
                    }
                } finally {
                    // Cleared in finally, so the listener counts as finished and never calls back
                    // twice, even when a callback throws; the exception still reaches the caller
                    // of Update.
                    action = null;
                }
            }
        }

        /// <summary>
        /// 実行をキャンセルする.
        /// </summary>
        public void Cancel() {
            // The flag only chooses which callback runs. Completion still waits for the wrapped
            // action to report IsFinished, and an action that is not cancelable decides that on
            // its own.
            isCanceled = true;
            var cancelable = action as ICancelableAction;
            if (cancelable != null) {
                cancelable.Cancel();
            }
        }
    }
}
