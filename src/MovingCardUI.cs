/*
 * index is set by MovingCardsUI from child order and picks per-card timing and sounds.
 */
using UnityEngine;
using UnityEngine.UI;

public class MovingCardUI : MonoBehaviour
{
    [HideInInspector]
    public int index;
    public Image image;
}
