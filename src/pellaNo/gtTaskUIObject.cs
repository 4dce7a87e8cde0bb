/*
 * Base for UI objects that show and hide a gtTask. It holds the task reference, clones a template
 * as a given subtype, and clears the reference when destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using pellaNo;
using pellaNo.Objects;
using pellaNo.UI;
using pellaNo.GameSystems;

namespace pellaNo
{
    namespace UI
    {
        [Serializable]
        public abstract class gtTaskUIObject : gtUIObject
        {
            protected gtTask task;
            
            public abstract void HideTask();
            public abstract void ShowTask();

            public gtTask Task
            {
                set{ task = value; }
                get{ return task; }
            }

            public static T CreateObject<T>(UnityEngine.Object taskObj, string name = "task_object") where T: gtTaskUIObject
            {
                // The cast throws if the clone is not a T, so taskObj must itself be a component
                // of that type.
                T obj = (T)UnityEngine.Object.Instantiate( taskObj );
                obj.name = name;
                return obj;
            }

            public void OnDestroy()
            {
                task = null;
                base.OnDestroy();
            }
        }
    }
}
