// Stand-in for NGUI's layout and event plumbing (UIGrid, UIScrollView, UIRoot, UICamera,
// UITooltip, UIDragDropItem): grids really place their children; the rest keeps plain state.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Sorting
    {
        None,
        Custom,
    }

    // Custom by default: the base Sort keeps child order, and a subclass's Sort takes over.
    public Sorting sorting = Sorting.Custom;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    // Items per row; 0 puts every item in one row.
    public int maxPerLine;

    public void Reposition()
    {
        Layout(GetChildList());
    }

    // Lays out the other children without it; the caller reparents or destroys it.
    public bool RemoveChild(Transform t)
    {
        List<Transform> list = GetChildList();
        if (!list.Remove(t))
        {
            return false;
        }
        Layout(list);
        return true;
    }

    protected virtual void Sort(List<Transform> list)
    {
    }

    List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            if (t.gameObject.activeSelf)
            {
                list.Add(t);
            }
        }
        if (sorting == Sorting.Custom)
        {
            Sort(list);
        }
        return list;
    }

    void Layout(List<Transform> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            int x = maxPerLine > 0 ? i % maxPerLine : i;
            int y = maxPerLine > 0 ? i / maxPerLine : 0;
            list[i].localPosition = new Vector3(x * cellWidth, -y * cellHeight, list[i].localPosition.z);
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    public void UpdateScrollbars(bool recalculateBounds)
    {
    }
}

public class UIRoot : MonoBehaviour
{
}

public class UICamera : MonoBehaviour
{
    // -1 left mouse, -2 right mouse; the host sets it before sending an event.
    public static int currentTouchID = -1;
}

public static class UITooltip
{
    // The text shown now, or null when hidden.
    public static string text { get; private set; }

    public static void Show(string tooltipText)
    {
        text = string.IsNullOrEmpty(tooltipText) ? null : tooltipText;
    }
}

public class UIDragDropItem : MonoBehaviour
{
    bool dragging;

    void StartDragging()
    {
        dragging = true;
    }

    // Dropped on a grid, the item joins it and the grid lays out again; anywhere else it stays
    // where the drop handlers put it.
    void StopDragging(GameObject surface)
    {
        if (!dragging)
        {
            return;
        }
        dragging = false;
        UIGrid grid = surface != null ? surface.GetComponent<UIGrid>() : null;
        if (grid != null)
        {
            transform.SetParent(grid.transform, false);
            grid.Reposition();
        }
    }
}
