using System;
using UnityEngine;

/// <summary>
/// Switches between named layouts of one screen. Each entry names a layout and the objects that
/// belong to it; Apply shows the objects of the given layout and hides every object that only
/// other entries name. Objects named by no entry are left as they are.
/// </summary>
public class DynamicLayout : MonoBehaviour
{
    [Serializable]
    public class Layout
    {
        public string id;
        public GameObject[] objects;
    }

    public Layout[] layouts = new Layout[0];

    /// <summary>
    /// An id no entry has hides every listed object. An object listed under several ids stays
    /// shown when one of them is applied.
    /// </summary>
    public void Apply(string layoutId)
    {
        GameObject[] shown = new GameObject[0];
        foreach (var layout in layouts)
        {
            if (layout.id == layoutId && layout.objects != null)
            {
                shown = layout.objects;
                break;
            }
        }
        foreach (var layout in layouts)
        {
            if (layout.objects == null) continue;
            foreach (var obj in layout.objects)
            {
                if (obj != null && Array.IndexOf(shown, obj) < 0)
                {
                    obj.SetActive(false);
                }
            }
        }
        foreach (var obj in shown)
        {
            if (obj != null)
            {
                obj.SetActive(true);
            }
        }
    }
}
