using System;
using System.Collections.Generic;
using System.Reflection;
using pellaNo;

/// <summary>
/// Holds the callbacks registered on one object (a component, an image, the game manager) per
/// event type, and calls them when the object raises an event of that type. Callbacks run in the
/// order they were added; a callback may add or remove callbacks while an event is being raised
/// (the change applies to the next raise).
/// </summary>
public class gtEventHandler
{
    public delegate void CallbackFunction(gtEvent evnt);

    #region Fields

    class Callback
    {
        public Enum Type;
        public CallbackFunction Function;
        public MethodInfo Method;
        public object UserData;
    }

    readonly List<Callback> callbacks = new List<Callback>();

    #endregion

    #region Callbacks

    /// <summary>
    /// Adds a callback for events of the given type. userData is what the listener registers
    /// itself with. With unique set, a function already registered for the type is not added a
    /// second time.
    /// </summary>
    public void AddCallback(Enum type, CallbackFunction func, object userData, bool unique = true)
    {
        if (type == null || func == null)
        {
            gtLogger.LogError("events", gtErrorCode.BadData, "AddCallback needs an event type and a function.");
            return;
        }

        if (unique)
        {
            for (int i = 0; i < callbacks.Count; ++i)
            {
                if (callbacks[i].Function != null && Equals(callbacks[i].Type, type) && callbacks[i].Function == func)
                {
                    return;
                }
            }
        }

        callbacks.Add(new Callback { Type = type, Function = func, UserData = userData });
    }

    /// <summary>
    /// Adds a method to call for events of the given type. The method is called on userData (null
    /// for a static method) with the event as its one argument.
    /// </summary>
    public void AddCallback(Enum type, MethodInfo method, object userData)
    {
        if (type == null || method == null)
        {
            gtLogger.LogError("events", gtErrorCode.BadData, "AddCallback needs an event type and a method.");
            return;
        }

        callbacks.Add(new Callback { Type = type, Method = method, UserData = userData });
    }

    /// <summary>
    /// Removes every callback of the given type.
    /// </summary>
    public void RemoveCallbacks(Enum type)
    {
        callbacks.RemoveAll(callback => Equals(callback.Type, type));
    }

    /// <summary>
    /// Removes the given function from the callbacks of the given type.
    /// </summary>
    public void RemoveCallbacks(Enum type, CallbackFunction func)
    {
        callbacks.RemoveAll(callback => Equals(callback.Type, type) && callback.Function != null && callback.Function == func);
    }

    #endregion

    #region Raise

    /// <summary>
    /// Calls every callback registered for the event's type.
    /// </summary>
    public void Raise(gtEvent evnt)
    {
        if (evnt == null)
        {
            return;
        }

        Callback[] current = callbacks.ToArray();
        for (int i = 0; i < current.Length; ++i)
        {
            Callback callback = current[i];
            if (!Equals(callback.Type, evnt.EventType))
            {
                continue;
            }

            if (callback.Function != null)
            {
                callback.Function(evnt);
            }
            else if (callback.Method != null)
            {
                callback.Method.Invoke(callback.Method.IsStatic ? null : callback.UserData, new object[] { evnt });
            }
        }
    }

    #endregion
}
