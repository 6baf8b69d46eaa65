using System;

namespace Priratix
{
    /// <summary>
    /// キャンセル時に指定した関数を呼ぶ行動.
    /// </summary>
    public class CancelableAction : IAction, ICancelableAction {
        /// <summary>アクション.</summary>
        private IAction action;

        /// <summary>キャンセル時に呼ばれる関数.</summary>
        private Action onCancel;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="action">アクション.</param>
        /// <param name="onCancel">キャンセル時に呼ばれる関数.</param>
        public CancelableAction(IAction action, Action onCancel) {
            // A null action counts as finished at once.
            this.action = action;
            this.onCancel = onCancel;
        }

        /// <summary>
        /// 行動が完了したかどうかを取得する.
        /// </summary>
        public bool IsFinished { get { return action == null || action.IsFinished == true; } }
        
        /// <summary>
        /// 行動を取消す.
        /// </summary>
        public void Cancel() {
            // Cancel only runs onCancel; whether this finishes still depends on the wrapped
            // action.
            onCancel();
        }
    }
}
