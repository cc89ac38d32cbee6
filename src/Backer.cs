using UnityEngine;

/// <summary>
/// Reports the device back key (Escape) for a screen: IsBackable is true only in the frame the key
/// went down, and only while this object is active, so a hidden screen never reacts.
/// </summary>
public class Backer : MonoBehaviour
{
    public bool IsBackable
    {
        get
        {
            return isActiveAndEnabled && Input.GetKeyDown(KeyCode.Escape);
        }
    }
}
