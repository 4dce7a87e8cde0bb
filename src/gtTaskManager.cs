using System;
using pellaNo.GameSystems;
using pellaNo.Objects;

/// <summary>
/// The framework's task component: the scene tasks (gtTask) and their chains, where an option of
/// a parent task starts a chain of child tasks. gtTaskManager.Instance is the game's TaskManager.
/// </summary>
public class gtTaskManager : gtStaticComponent<TaskManager>
{
    /// <summary>
    /// The definition of the parent task that started the task's chain.
    /// </summary>
    public TaskDefinition GetTaskParentDef(gtTask task)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Starts the child task childTaskId of the chain the parent task's option leads to.
    /// </summary>
    public void InitializeChildTask(gtTask parentTask, string childTaskId)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// True when the task starts a chain of child tasks.
    /// </summary>
    public bool IsTaskParent(gtTask task)
    {
        throw new NotImplementedException();
    }
}
