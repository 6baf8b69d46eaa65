/*
 * Pairs an action's completion state with a function that supplies a result, so a plain IAction
 * can be used where an IAction<T> is expected. A null action becomes Nop, which is already
 * finished, and a null getter is rejected. Result calls the getter on each read, so its value can
 * differ between reads.
 */
using System;

namespace Priratix
{
    /// <summary>
    /// タスクの結果と状態をラップする.
    /// </summary>
	public class ResultAction<T> : IAction, IAction<T> {

        /// <summary>ラップする対象の行動.</summary>
        private IAction action;

        /// <summary>結果を取得する関数.</summary>
		private Func<T> resultGetter;

        /// <summary>
        /// コンストラクタ .
        /// </summary>
        /// <param name="action">ラップする対象の行動.</param>
        /// <param name="resultGetter">結果を取得する関数.</param>
        public ResultAction(IAction action, Func<T> resultGetter) {
			if (action == null) {
				action = Nop.Instance;
			}
			if (resultGetter == null) {
				throw new ArgumentNullException("resultGetter");
			}
			this.action = action;
			this.resultGetter = resultGetter;
		}

        /// <summary>
        /// 行動が完了したらかどうかを取得する.
        /// </summary>
		public bool IsFinished { get { return action.IsFinished; } }

        /// <summary>
        /// 結果を取得する.
        /// </summary>
		public T Result { get { return resultGetter(); } }
	}
}
