// Stand-in for NGUI's EventDelegate: a callback list entry, either a C# delegate or a method
// found by name on a MonoBehaviour (as the inspector wires it), run in list order.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    public MonoBehaviour target;
    public string methodName;
    // Values handed to the named method; an entry that is a Func<object> is asked for its value
    // each time the delegate runs (e.g. () => slider.value).
    public object[] parameters;

    Callback callback;

    public EventDelegate(Callback call)
    {
        callback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        this.target = target;
        this.methodName = methodName;
    }

    public void Execute()
    {
        if (callback != null)
        {
            callback();
            return;
        }
        if (target == null || string.IsNullOrEmpty(methodName))
        {
            return;
        }
        int count = parameters == null ? 0 : parameters.Length;
        MethodInfo method = null;
        for (Type t = target.GetType(); t != null && method == null; t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name == methodName && m.GetParameters().Length == count)
                {
                    method = m;
                    break;
                }
            }
        }
        if (method == null)
        {
            Debug.LogError("EventDelegate: no method " + methodName + " with " + count + " parameters on " + target.GetType().Name);
            return;
        }
        ParameterInfo[] infos = method.GetParameters();
        object[] args = new object[count];
        for (int i = 0; i < count; i++)
        {
            object value = parameters[i] is Func<object> get ? get() : parameters[i];
            Type type = infos[i].ParameterType;
            if (value != null && !type.IsInstanceOfType(value) && value is IConvertible)
            {
                value = Convert.ChangeType(value, type);
            }
            args[i] = value;
        }
        method.Invoke(target, args);
    }

    // Runs a copy of the list, so a callback may Set or Add on the same list.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate del in list.ToArray())
        {
            if (del != null)
            {
                del.Execute();
            }
        }
    }

    public static void Set(List<EventDelegate> list, EventDelegate del)
    {
        list.Clear();
        list.Add(del);
    }

    public static void Set(List<EventDelegate> list, Callback callback)
    {
        Set(list, new EventDelegate(callback));
    }

    public static void Add(List<EventDelegate> list, EventDelegate del)
    {
        list.Add(del);
    }
}
