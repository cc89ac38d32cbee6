/*
 * Ends a manual reveal when, on release, the dragged content sits more than 60 units sideways or
 * 120 units vertically from its anchor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DragRevealer : ScrollRect
{
    [System.NonSerialized]
    public PokdengAnimation PokdengAnimation;

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        if (Mathf.Abs(content.anchoredPosition.x) > 60 || Mathf.Abs(content.anchoredPosition.y) > 120)
        {
            PokdengAnimation.RevealFinished();
        }
    }
}
