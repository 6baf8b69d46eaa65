/*
 * Wraps an ITask so that it exposes a result through a getter, while forwarding IsFinished, Update
 * and Cancel to the wrapped task. The constructor registers the wrapper with the innermost running
 * coroutine processor.
 */
using System;

namespace Priratix
{
    /// <summary>
    /// タスクの結果と状態をラップする.
    /// </summary>
    public class ResultTask<T> : IAction, ICancelableAction, ITask, ITask<T>, IAction<T> {

        /// <summary>ラップする対象の行動.</summary>
        private ITask task;

        /// <summary>結果を取得する関数.</summary>
		private Func<T> resultGetter;

        /// <summary>
        /// コンストラクタ .
        /// </summary>
        /// <param name="task">ラップする対象の行動.</param>
        /// <param name="resultGetter">結果を取得する関数.</param>
        public ResultTask(ITask task, Func<T> resultGetter) {
            if (task == null) {
                // A null task is replaced by a SimpleTask around Nop, which reports finished at
                // once; that SimpleTask also registers itself with the current processor.
                task = new SimpleTask(Nop.Instance);
            }
            if (resultGetter == null) {
                throw new ArgumentNullException("resultGetter");
            }
            this.task = task;
            this.resultGetter = resultGetter;
            CoroutineProcessor.AppendTaskToCurrent(this);
        }

        /// <summary>
        /// 行動が完了したらかどうかを取得する.
        /// </summary>
        public bool IsFinished { get { return task.IsFinished; } }

        /// <summary>
        /// 毎フレーム呼ばれる.
        /// </summary>
        public void Update() { task.Update(); }

        /// <summary>
        /// 行動を取消す.
        /// </summary>
        public void Cancel() { task.Cancel(); }

        /// <summary>
        /// 結果を取得する.
        /// </summary>
        public T Result { get { return resultGetter(); } }
    }
}
