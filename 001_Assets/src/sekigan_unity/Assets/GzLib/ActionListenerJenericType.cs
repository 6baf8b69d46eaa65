/*
 * Generic form of the action listener: when the wrapped IAction<T> finishes, its Result is
 * captured and passed to either the completion callback or the cancel callback. The constructor
 * registers with the innermost coroutine processor but, unlike the non-generic listener, does not
 * poll, so no callback runs before the first Update.
 */
using System;

namespace Priratix
{
    public class ActionListener<T> : IAction, ICancelableAction, IAction<T>, ITask, ITask<T> {
        /// <summary>待機の対象.</summary>
        private IAction<T> action;

        /// <summary>キャンセル要求.</summary>
        private bool isCanceled;

        /// <summary>リスナ.</summary>
        private Action<T> listener;

        /// <summary>キャンセル時のリスナ.</summary>
        private Action<T> cancelListener;

        /// <summary>結果.</summary>
        private T result;

        /// <summary>
        /// コンストラクタ .
        /// </summary>
        /// <param name="action">タスク.</param>
        /// <param name="listener">タスクが完了した場合に呼ばれる関数.</param>
        /// <param name="cancelListener">タスクがキャンセルされた場合に呼ばれる関数.</param>
        public ActionListener(IAction<T> action, Action<T> listener, Action<T> cancelListener = null) {
            this.action = action;
            this.listener = listener;
            this.cancelListener = cancelListener;
            // コールスタック上の先頭コルーチンに接続する.
            CoroutineProcessor.AppendTaskToCurrent(this);
        }

        /// <summary>
        /// 完了したかどうかを取得する.
        /// </summary>
        public bool IsFinished { get { return action == null; } }

        /// <summary>
        /// 待っている対象を取得する.
        /// </summary>
        public IAction<T> Action { get { return action; } }

        /// <summary>
        /// 結果を取得する .
        /// </summary>
        public T Result { get { return result; } }

        /// <summary>
        /// 毎フレーム呼ばれる.
        /// </summary>
        public void Update() {
            if (action == null) {
                return;
            }
            if (action.IsFinished) {
                try {
                    // Result is read before a callback is chosen, so both paths receive it, and it
                    // stays readable through Result after the wrapped action reference is dropped.
                    result = action.Result;
                    if (isCanceled) {
                        if (cancelListener != null) {
                            cancelListener(result);
                        }
                    } else if (listener != null) {
                        listener(result);
                    }
                } finally {
                    // Cleared even if reading Result or a callback throws, so IsFinished becomes
                    // true and nothing fires twice.
                    action = null;
                }
            }
        }

        /// <summary>
        /// 実行をキャンセルする.
        /// </summary>
        public void Cancel() {
            // After completion, action is null and the cast yields null, so a late Cancel only
            // sets the flag.
            isCanceled = true;
            var cancelable = action as ICancelableAction;
            if (cancelable != null) {
                cancelable.Cancel();
            }
        }
    }
}
