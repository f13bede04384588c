// Stand-in for NGUI's NGUITools: child creation and destruction helpers.
using UnityEngine;

public static class NGUITools
{
    // A copy of the prefab under parent, at the parent's origin, on the parent's layer.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        Attach(parent, go);
        return go;
    }

    public static T AddChild<T>(GameObject parent) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        Attach(parent, go);
        return go.AddComponent<T>();
    }

    public static void Destroy(Object obj)
    {
        if (obj != null)
        {
            Object.Destroy(obj);
        }
    }

    // NGUI re-finds the panel a moved widget draws in; nothing is drawn here.
    public static void MarkParentAsChanged(GameObject go)
    {
    }

    static void Attach(GameObject parent, GameObject go)
    {
        if (parent == null)
        {
            return;
        }
        Transform t = go.transform;
        t.SetParent(parent.transform, false);
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }
}
