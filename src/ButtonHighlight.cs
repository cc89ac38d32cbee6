using UnityEngine;

/// <summary>
/// Marks the chosen button of a row of buttons by showing its highlight object. Buttons whose
/// ButtonHighlight sit under the same parent form one row: turning one on turns the others off.
/// </summary>
public class ButtonHighlight : MonoBehaviour
{
    public GameObject highlight;

    public bool IsOn
    {
        get
        {
            return highlight.activeSelf;
        }
        set
        {
            highlight.SetActive(value);
            if (!value || transform.parent == null) return;
            var row = transform.parent;
            for (int i = 0; i < row.childCount; i++)
            {
                var other = row.GetChild(i).GetComponent<ButtonHighlight>();
                if (other != null && other != this) other.highlight.SetActive(false);
            }
        }
    }
}
