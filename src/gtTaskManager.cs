using System;
using System.Collections.Generic;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.UI;
using UnityEngine;

/// <summary>
/// The framework's task component: the scene tasks (gtTask) and their chains, where an option of
/// a parent task starts a chain of child tasks. gtTaskManager.Instance is the game's TaskManager.
/// A chain runs on its parent's marker: the parent hides while one child at a time stands in its
/// place, each child knowing the parent that started the chain (ParentId).
/// </summary>
public abstract class gtTaskManager : gtStaticComponent<TaskManager>
{
    /// <summary>The registered tasks of the scene.</summary>
    protected readonly List<gtTask> tasks = new List<gtTask>();

    /// <summary>
    /// The definition of the parent task that started the task's chain.
    /// </summary>
    public TaskDefinition GetTaskParentDef(gtTask task)
    {
        gtTask parent = FindTask(task.ParentId);
        return parent != null ? parent.Definition : null;
    }

    /// <summary>
    /// Starts the child task childTaskId of the chain the parent task's option leads to.
    /// </summary>
    public void InitializeChildTask(gtTask parentTask, string childTaskId)
    {
        TaskDefinition childDef = LoadTaskDefinition(parentTask.Definition.CategoryId, childTaskId);
        if (childDef == null)
        {
            gtLogger.LogError("tasks", "Task {0} leads to child task {1}, which category {2} lacks.", parentTask.Definition.TaskId, childTaskId, parentTask.Definition.CategoryId);
            return;
        }

        string chainParentId = IsTaskParent(parentTask) ? parentTask.Definition.TaskId : parentTask.ParentId;
        if (IsTaskParent(parentTask))
        {
            parentTask.SetActive(false);
        }
        else
        {
            // The previous child of the chain makes way for the next.
            RemoveTask(parentTask);
        }

        gtLogger.Log("tasks", "Task {0} starts child task {1}.", parentTask.Definition.TaskId, childTaskId);
        CreateTask(childDef, parentTask.gameObject, chainParentId);
    }

    /// <summary>
    /// True when the task starts a chain of child tasks.
    /// </summary>
    public bool IsTaskParent(gtTask task)
    {
        if (!string.IsNullOrEmpty(task.ParentId) || task.Definition == null)
        {
            return false;
        }

        for (int i = 0; i < task.Definition.TaskOptions.Count; ++i)
        {
            if (!string.IsNullOrEmpty(task.Definition.TaskOptions[i].TaskTargetId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>The registered task with this id, or null.</summary>
    protected gtTask FindTask(string taskId)
    {
        if (string.IsNullOrEmpty(taskId))
        {
            return null;
        }

        for (int i = 0; i < tasks.Count; ++i)
        {
            if (tasks[i] != null && tasks[i].Definition != null && tasks[i].Definition.TaskId == taskId)
            {
                return tasks[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Takes the task out of the scene: it is no longer registered, its UI object and the
    /// canvas made for it go, and so does the task.
    /// </summary>
    protected void RemoveTask(gtTask task)
    {
        tasks.Remove(task);
        task.SetActive(false);

        // The UI object stands on the marker, or in the canvas made for it there.
        for (int i = 0; i < task.transform.childCount; ++i)
        {
            Transform child = task.transform.GetChild(i);
            gtTaskUIObject taskObject = child.GetComponent<gtTaskUIObject>();
            if (taskObject != null && taskObject.Task == task)
            {
                Destroy(child.gameObject);
            }
            for (int j = 0; taskObject == null && child.GetComponent<gtCanvas>() != null && j < child.childCount; ++j)
            {
                gtTaskUIObject canvasObject = child.GetChild(j).GetComponent<gtTaskUIObject>();
                if (canvasObject != null && canvasObject.Task == task)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        Destroy(task);
    }

    /// <summary>A fresh definition of the task taskId of the category, or null.</summary>
    protected abstract TaskDefinition LoadTaskDefinition(string categoryId, string taskId);

    /// <summary>
    /// Places a task of the definition on the marker object, registered, with its saved state,
    /// as a child of the chain parentId started (null: a task of its own).
    /// </summary>
    protected abstract gtTask CreateTask(TaskDefinition definition, GameObject markerObject, string parentId);
}
