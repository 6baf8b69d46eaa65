/*
 * Runs a set of ITask objects on each Update or Cancel, grouped by an integer priority where
 * smaller numbers come first, and drops tasks once they report finished. Tasks live in a
 * SortedDictionary of linked lists keyed by priority, and taskCount tracks how many are stored.
 * While Update or Cancel is walking those lists, updateLevel is above zero, and AppendTask,
 * RemoveTask, Clear and SetPriority only queue a Command. When the outermost walk ends, the queue
 * is replayed and finished tasks are pruned. Any exceptions the tasks threw are then rethrown
 * together as one TaskException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Priratix
{
    /// <summary>
    /// タスクの実行を管理する <see cref="ITask"/> 型です.
    /// </summary>
    public class TaskManager : IAction, ICancelableAction, ITask, IResidentialTask
    {
        /// <summary>
        /// <see cref="TaskManager"/> オブジェクトを生成します.
        /// </summary>
        /// <param name="name">
        /// タスクマネージャの名前
        /// </param>
        public TaskManager( string name = "" )
        {
            this.name = name;
        }

        /// <summary>
        /// Kept in step with the lists by every direct add or remove; NumberOfTasks reads it
        /// instead of counting.
        /// </summary>
        private int taskCount = 0;
        private bool isFinished = false;
        /// <summary>
        /// SortedDictionary enumerates keys in ascending order, so priority 0 runs before 1, and 1
        /// before 5, within one pass; tasks of equal priority run in insertion order.
        /// </summary>
        private SortedDictionary<int, LinkedList<ITask>> tasks
            = new SortedDictionary<int, LinkedList<ITask>>();
        private string name;
        /// <summary>
        /// Depth of Update or Cancel calls in progress on this instance; above zero means the
        /// linked lists are being enumerated and must not be changed directly.
        /// </summary>
        private int updateLevel = 0;
        /// <summary>
        /// Changes requested during an enumeration, replayed in request order by
        /// ExecuteCommandList.
        /// </summary>
        private LinkedList<Command> commandList = new LinkedList<Command>();

        bool IResidentialTask.IsRemovable
        {
            // Returning false keeps a finished manager inside another manager that holds it as a
            // task, because IsRemovableTask there requires IsRemovable to be true for residential
            // tasks.
            get { return false; }
        }

        private static TaskManager defaultTaskMan;

        /// <summary>
        /// 既定のタスクマネージャを取得します.
        /// </summary>
        public static TaskManager Default
        {
            get { return defaultTaskMan; }
            set { defaultTaskMan = value; }
        }

        /// <summary>
        /// タスクの実行が終了しているかどうかを取得します.
        /// </summary>
        public bool IsFinished
        {
            get { return this.isFinished; }
        }

        /// <summary>
        /// タスクの名前を取得または設定します.
        /// </summary>
        [DebugEntity(Caption = "名前", Order = 100)]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// タスクを実行に含んでいるかどうかを調べます.
        /// </summary>
        /// <param name="task">
        /// 実行に含んでいるかどうかを調べるタスク
        /// </param>
        /// <returns>
        /// 実行に含んでいる場合は <c>true</c>
        /// 含んでいない場合は <c>false</c>
        /// </returns>
        public bool Contains(ITask task)
        {
            // Linear search over every priority list; AppendTask relies on it to reject a task
            // already stored at any priority.
            foreach (var taskList in this.tasks.Values) {
                if (taskList.Contains(task)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 実行するタスクを列挙する列挙子を取得します.
        /// </summary>
        [DebugEntity(Caption = "タスク一覧", Order = 110)]
        public IEnumerable<ITask> Tasks
        {
            get
            {
                foreach (var taskList in this.tasks.Values) {
                    foreach (var task in taskList) {
                        yield return task;
                    }
                }
            }
        }

        public IEnumerable<KeyValuePair<int, ITask>> TasksWithPriority
        {
            get
            {
                foreach (var taskList in this.tasks) {
                    foreach (var task in taskList.Value) {
                        yield return new KeyValuePair<int, ITask>(taskList.Key, task);
                    }
                }
            }
        }

        /// <summary>
        /// Yields nothing, rather than throwing, for a priority with no entry.
        /// </summary>
        public IEnumerable<ITask> GetTasksByPriority(int priority)
        {
            if (this.tasks.ContainsKey(priority)) {
                var taskList = this.tasks[priority];
                foreach (var task in taskList) {
                    yield return task;
                }
            }
        }

        /// <summary>
        /// 優先度を列挙する列挙子を取得します.
        /// </summary>
        public IEnumerable<int> Priorities
        {
            // A priority keeps its key after its list is emptied by removal or pruning, so it can
            // be listed with no tasks; only Clear drops all keys.
            get { return this.tasks.Keys; }
        }

        /// <summary>
        /// 実行しているタスク数を取得します.
        /// </summary>
        [DebugEntity(Caption = "タスク数", Order = 120)]
        public int NumberOfTasks
        {
            get { return this.taskCount; }
        }

        /// <summary>
        /// 新たにタスクを実行に追加します.
        /// </summary>
        /// <param name="task">
        /// 実行に追加するタスク
        /// </param>
        /// <param name="priority">
        /// 優先度 (0 を最高として数値が大きいほど低い)
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// task が <c>null</c>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// task が既に実行に含まれている
        /// </exception>
        public void AppendTask(ITask task, int priority = 0)
        {
            if (task == null) {
                throw new ArgumentNullException("task");
            }
            // The duplicate check looks only at stored tasks, so a task appended twice during an
            // update is queued twice; the second replay throws here, and ExecuteCommandList
            // discards that error.
            if (Contains(task)) {
                throw new ArgumentException(
                    "指定されたタスクは既に登録済みです.", "task"
                    );
            }

            // Adding an unfinished task makes the manager unfinished at once, before the next
            // Update recomputes the flag.
            if (!task.IsFinished) {
                isFinished = false;
            }

            // Outside an enumeration the task goes to the end of its priority list, and the list
            // is created on first use. Inside one the change is deferred so the enumerator over
            // the lists is not invalidated.
            if (this.updateLevel <= 0) {
                if (this.tasks.ContainsKey(priority)) {
                    this.tasks[priority].AddLast(task);
                }
                else {
                    this.tasks.Add(priority, new LinkedList<ITask>());
                    this.tasks[priority].AddLast(task);
                }
                ++ this.taskCount;
            }
            else {
                this.commandList.AddLast(
                    new Command(CommandType.Append, task, priority)
                    );
            }
        }

        /// <summary>
        /// 実行からタスクを除去します.
        /// </summary>
        /// <param name="task">
        /// 実行から除去するタスク
        /// </param>
        /// <exception cref="ArgumentException">
        /// task が実行に含まれていない
        /// </exception>
        public void RemoveTask(ITask task)
        {
            if (task == null) {
                return;
            }

            // Only the first list holding the task is changed; the priority stored in a queued
            // Remove command is not used.
            if (this.updateLevel <= 0) {
                foreach (var taskList in this.tasks.Values) {
                    if (taskList.Remove(task)) {
                        -- this.taskCount;
                        // Removing the last stored task marks the manager finished.
                        if (this.taskCount <= 0) {
                            this.isFinished = true;
                        }
                        return;
                    }
                }
                // Reached only when no list holds the task; a null task returns earlier without
                // error.
                throw new ArgumentException(
                    "指定されたタスクが見つかりません.", "task"
                    );
            }
            else {
                this.commandList.AddLast(
                    new Command(CommandType.Remove, task, 0)
                    );
            }
        }

        /// <summary>
        /// 登録している全てのタスクを除去します.
        /// </summary>
        [DebugEntity(Caption = "クリア", Order = 200, Separate = true)]
        public void Clear()
        {
            if (this.updateLevel <= 0) {
                this.tasks.Clear();
                this.taskCount = 0;
                this.isFinished = true;
            }
            else {
                this.commandList.AddLast(
                    new Command(CommandType.Clear, null, 0)
                    );
            }
        }

        /// <summary>
        /// 指定したタスクの優先度を変更します.
        /// </summary>
        /// <param name="task">
        /// 優先度を変更するタスク
        /// </param>
        /// <param name="priority">
        /// 変更する優先度
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// task が <c>null</c>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// task が実行に含まれない
        /// </exception>
        public void SetPriority(ITask task, int priority)
        {
            if (task == null) {
                throw new ArgumentNullException("task");
            }
            // Done as remove then append, so the task moves to the end of the new priority's list,
            // and RemoveTask throws if the task is absent. Example: a task at priority 3 set to 1
            // leaves the priority 3 list and is appended after the tasks already at 1.
            if (this.updateLevel <= 0) {
                this.RemoveTask(task);
                this.AppendTask(task, priority);
            }
            else {
                this.commandList.AddLast(
                    new Command(CommandType.ChangePriority, task, priority)
                    );
            }
        }

        /// <summary>
        /// 指定したタスクの優先度を取得します.
        /// </summary>
        /// <param name="task">
        /// タスク
        /// </param>
        /// <returns>
        /// 優先度
        /// </returns>
        public int GetPriority(ITask task)
        {
            // Returns the first matching key in ascending order; throws when the task is stored
            // nowhere.
            foreach (var taskList in this.tasks) {
                if (taskList.Value.Contains(task)) {
                    return taskList.Key;
                }
            }
            throw new ArgumentException(
                "指定されたタスクが見つかりません.", "task"
                );
        }

        /// <summary>
        /// 実行しているタスク列の状態を更新します.
        /// <see cref="Update(Func&lt;ITask, bool>)"/>
        /// で引数の <c>predicate</c> に true を返却するのと
        /// 同義です.
        /// </summary>
        public void Update()
        {
            this.Update(task => true);
        }

        /// <summary>
        /// 実行しているタスク列の状態を更新します.
        /// </summary>
        /// <param name="predicate">
        /// どの <see cref="ITask"/> インスタンスを更新するか
        /// 判定を行う predicate オブジェクト
        /// </param>
        public void Update(Func<ITask, bool> predicate)
        {
            LinkedList<TaskExceptionInformation> exceptions = null;
            // Starts true so that a manager with no tasks ends the pass as finished; any task that
            // is left unfinished or throws clears it.
            bool hasFinshed = true;

            // Incremented before enumeration so that calls made by the tasks themselves, including
            // nested Update or Cancel on this manager, queue their changes instead of touching the
            // lists.
            ++this.updateLevel;
            try {
                foreach (ITask task in this.Tasks) {
                    try {
                        if (predicate(task)) {
                            task.Update();
                        }
                        // Finish state is checked for every task, including ones the predicate
                        // skipped, so a skipped unfinished task still keeps the manager
                        // unfinished.
                        if (!task.IsFinished) {
                            hasFinshed = false;
                        }
                    }
                    catch (Exception ex) {
                        // Exceptions from the predicate or from task.Update are caught per task,
                        // so the remaining tasks still run; the list is created only on the first
                        // failure.
                        if (exceptions == null) {
                            exceptions = new LinkedList<TaskExceptionInformation>();
                        }
                        exceptions.AddLast(
                            new TaskExceptionInformation(task, ex)
                            );

                        // A task that threw counts as unfinished for this pass.
                        hasFinshed = false;
                    }
                }
                this.isFinished = hasFinshed;
            }
            finally {
                --this.updateLevel;
                // Only the outermost call replays the queue and prunes, and inner calls leave that
                // to it. The replay runs with updateLevel back at zero, so the queued operations
                // apply directly.
                if (this.updateLevel <= 0) {
                    this.ExecuteCommandList();
                    this.RemoveFinishedTasks();
                }
                // Thrown from finally after the replay and pruning, so the manager's lists are
                // already updated when the caller sees the TaskException.
                if (exceptions != null) {
                    throw new TaskException(exceptions);
                }
            }
        }

        /// <summary>
        /// 実行している全てのタスクを中断します.
        /// <see cref="Cancel(Func&lt;ITask, bool>)"/>
        /// で引数の <c>predicate</c> に true を返却するのと
        /// 同義です.
        /// </summary>
        [DebugEntity(Caption = "全てキャンセル", Order = 210)]
        public void Cancel()
        {
            this.Cancel(task => true);
        }

        /// <summary>
        /// 実行している全てのタスクを中断します.
        /// </summary>
        public void Cancel( Func<ITask, bool> predicate )
        {
            LinkedList<TaskExceptionInformation> exceptions = null;
            bool hasFinshed = true;

            // Same pass as Update, with task.Cancel in place of task.Update; skipped tasks,
            // failure collection, queue replay and the final TaskException all behave alike.
            ++this.updateLevel;
            try {
                foreach (ITask task in this.Tasks) {
                    try {
                        if (predicate(task)) {
                            task.Cancel();
                        }
                        if (!task.IsFinished) {
                            hasFinshed = false;
                        }
                    }
                    catch (Exception ex) {
                        if (exceptions == null) {
                            exceptions = new LinkedList<TaskExceptionInformation>();
                        }
                        exceptions.AddLast(
                            new TaskExceptionInformation(task, ex)
                            );

                        hasFinshed = false;
                    }
                }
                this.isFinished = hasFinshed;
            }
            finally {
                --this.updateLevel;
                if (this.updateLevel <= 0) {
                    this.ExecuteCommandList();
                    this.RemoveFinishedTasks();
                }
                if (exceptions != null) {
                    throw new TaskException(exceptions);
                }
            }
        }

        /// <summary>
        /// <see cref="Object.ToString()"/>をオーバーライドします.
        /// </summary>
        /// <returns>
        /// 文字列
        /// </returns>
        public override string ToString()
        {
            return this.GetType().Name + ": " + this.name;
        }

        private void ExecuteCommandList()
        {
            // Each command runs through the public method with updateLevel at zero. An exception
            // from one command is swallowed and the rest still run, then the queue is emptied.
            foreach (var cmd in this.commandList) {
                try {
                    switch (cmd.Type) {
                    case CommandType.Append:
                        this.AppendTask(cmd.Task, cmd.Priority);
                        break;
                    case CommandType.Remove:
                        this.RemoveTask(cmd.Task);
                        break;
                    case CommandType.Clear:
                        this.Clear();
                        break;
                    case CommandType.ChangePriority:
                        this.SetPriority(cmd.Task, cmd.Priority);
                        break;
                    }
                }
                catch (Exception ) {
                }
            }
            this.commandList.Clear();
        }

        private void RemoveFinishedTasks()
        {
            // The following node is taken before removal because a LinkedListNode detached from
            // its list no longer links to its neighbours; pruning leaves isFinished as it is.
            foreach (var taskList in this.tasks.Values) {
                var node = taskList.First;
                while (node != null) {
                    if (this.IsRemovableTask(node.Value)) {
                        var next = node;
                        node = node.Next;

                        taskList.Remove(next);
                        -- this.taskCount;
                    }
                    else {
                        node = node.Next;
                    }
                }
            }
        }

        private bool IsRemovableTask(ITask task)
        {
            // A finished task is removable unless it implements IResidentialTask and reports
            // IsRemovable as false; such tasks stay stored while finished.
            return
                task.IsFinished &&
                (
                    !(task is IResidentialTask) ||
                    ((IResidentialTask) task).IsRemovable
                );
        }

        /// <summary>
        /// Deferred operation; Task is null for Clear, and Priority is used only by Append and
        /// ChangePriority.
        /// </summary>
        private class Command
        {
            public Command(CommandType type, ITask task, int priority)
            {
                this.Type = type;
                this.Task = task;
                this.Priority = priority;
            }

            public CommandType Type { get; set; }
            public ITask Task { get; set; }
            public int Priority { get; set; }
        }

        private enum CommandType
        {
            None,
            Append,
            Remove,
            Clear,
            ChangePriority,
        }
    }
}
