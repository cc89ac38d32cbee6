using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One card picture; index is its place among its siblings, set by the owner.
/// </summary>
public class CardUI : MonoBehaviour
{
    public Image image;
    public int index;

    /// <summary>
    /// Shows the face of card cardIndex (0..51); any other index shows the back.
    /// </summary>
    public void Show(int cardIndex)
    {
        image.sprite = CommonCardLoader.GetInstance().GetCardSprite(cardIndex);
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
