/*
 * Shows face-card artwork on this object's Image for a card index, choosing the sprite by
 * CardDisplay's card text and suit; cards without artwork leave the Image hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardDisplayArtwork : MonoBehaviour
{

	public Sprite[] J;
	public Sprite[] Q;
	public Sprite[] K;
	public Sprite A;

	private Image image;

	private void Awake()
	{
		image = GetComponent<Image>();
	}

	public void SetCardIndex(int cardIndex)
	{
		// Fetches the Image here too, in case this runs before Awake.
		if (image == null)
		{
			image = GetComponent<Image>();
		}

		string cardText = CardDisplay.GetCardText(cardIndex);
		int suitIndex = CardDisplay.GetSuit(cardIndex);

		Sprite sprite = null;

		if (cardText == "J")
		{
			sprite = J[suitIndex];
		}
		else if (cardText == "Q")
		{
			sprite = Q[suitIndex];
		}
		else if (cardText == "K")
		{
			sprite = K[suitIndex];
		}
		else if (cardText == "A" && suitIndex == Suit.SPADE)
		{
			sprite = A;
		}

		image.sprite = sprite;
		image.enabled = image.sprite != null;
	}
}
