/*
 * Holds the image of one hint card, toggled and scaled by HintCardsUI.
 */
using UnityEngine;
using UnityEngine.UI;

public class HintCardUI : MonoBehaviour
{
    public Image image;

}
