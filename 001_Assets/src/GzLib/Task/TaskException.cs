/*
 * Bundles the failures collected while running several ITask objects into one exception. Each
 * failure is stored as a TaskExceptionInformation that pairs the task with what it threw. The
 * constructors copy the given sequence into a private list, and SubExceptions,
 * NumberOfSubExceptions and ToString all read that list. Message is redirected to ToString, so
 * anything that logs Message gets the full per-task report rather than only the text passed to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Priratix
{
    /// <summary>
    /// <see cref="ITask"/>の実行中に発生した一つ以上の例外を
    /// 包含する例外クラス.
    /// </summary>
    public class TaskException : Exception
    {
        /// <summary>
        /// <see cref="TaskException"/>オブジェクトを
        /// 初期化します.
        /// </summary>
        /// <param name="exceptions">発生した例外</param>
        public TaskException(
            IEnumerable<TaskExceptionInformation> exceptions
            )
        {
            // AddRange copies the items now, so later changes to the caller's collection do not
            // alter this exception; a null sequence makes AddRange throw.
            this.exceptions.AddRange(exceptions);
        }

        /// <summary>
        /// <see cref="TaskException"/>オブジェクトを
        /// 初期化します.
        /// </summary>
        /// <param name="exceptions">発生した例外</param>
        /// <param name="message">
        /// 例外の説明
        /// </param>
        public TaskException(
            IEnumerable<TaskExceptionInformation> exceptions,
            string message
            )
            : base(message)
        {
            this.exceptions.AddRange(exceptions);
        }

        /// <summary>
        /// <see cref="TaskException"/>オブジェクトを
        /// 初期化します.
        /// </summary>
        /// <param name="exceptions">発生した例外</param>
        /// <param name="message">
        /// 例外の説明
        /// </param>
        /// <param name="innerException">
        /// 内部例外
        /// </param>
        public TaskException(
            IEnumerable<TaskExceptionInformation> exceptions,
            string message,
            Exception innerException
            )
            : base(message, innerException)
        {
            this.exceptions.AddRange(exceptions);
        }

        private List<TaskExceptionInformation> exceptions = new List<TaskExceptionInformation>();

        /// <summary>
        /// 発生した例外を表す列挙子を取得します.
        /// </summary>
        public IEnumerable<TaskExceptionInformation> SubExceptions
        {
            // Returns the stored list itself typed as IEnumerable, so the sub exceptions come back
            // in the order they were supplied.
            get { return this.exceptions; }
        }

        /// <summary>
        /// 発生した例外の数を取得します.
        /// </summary>
        public int NumberOfSubExceptions
        {
            get { return this.exceptions.Count; }
        }

        /// <summary>
        /// 例外の説明を取得します.
        /// </summary>
        public override string Message
        {
            // Message returns ToString, and ToString reads base.Message to reach the constructor's
            // text; reading this.Message inside ToString instead would recurse without end.
            get { return this.ToString(); }
        }

        /// <summary>
        /// 文字列に変換します.
        /// </summary>
        /// <returns>文字列.</returns>
        public override string ToString()
        {
            // Builds text such as "TaskException - msg (2 sub exception(s))\n----\n -->
            // <exception> thrown by <task>\n" with one arrow line per sub exception, or
            // "TaskException - msg (empty)" when the list has none; GetType().Name gives the
            // runtime name, so a subclass shows its own name.
            StringBuilder buf = new StringBuilder(GetType().Name);
            buf.Append(" - ");
            buf.Append(base.Message);

            if (exceptions.Count > 0) {
                buf.Append(" (");
                buf.Append(exceptions.Count);
                buf.Append(" sub exception(s))\n----\n");

                foreach (var ex in exceptions) {
                    buf.Append(" --> ");
                    buf.Append(ex.Exception.ToString());
                    buf.Append(" thrown by ");
                    buf.Append(ex.Task.ToString());
                    buf.Append("\n");
                }
            }
            else {
                buf.Append(" (empty)");
            }

            return buf.ToString();
        }
    }

    /// <summary>
    /// <see cref="TaskException"/>で保持する、
    /// 発生した例外を表す構造体.
    /// </summary>
    public struct TaskExceptionInformation
    {
        /// <summary>
        /// <see cref="TaskExceptionInformation"/>オブジェクトを
        /// 初期化します.
        /// </summary>
        /// <param name="task">
        /// 例外を発生させたタスク
        /// </param>
        /// <param name="exception">
        /// 発生した例外
        /// </param>
        public TaskExceptionInformation(ITask task, Exception exception)
        {
            this.task = task;
            this.ex = exception;
        }

        /// <summary>
        /// Being a struct, each copy holds its own task and exception fields, so setting Task or
        /// Exception on a copy leaves the entry stored in a TaskException unchanged.
        /// </summary>
        private ITask task;
        private Exception ex;

        /// <summary>
        /// 例外を発生させたタスクを取得または設定します.
        /// </summary>
        public ITask Task
        {
            get { return this.task; }
            set { this.task = value; }
        }

        /// <summary>
        /// 発生した例外を取得または設定します.
        /// </summary>
        public Exception Exception
        {
            get { return this.ex; }
            set { this.ex = value; }
        }
    }
}
