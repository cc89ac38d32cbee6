/*
 * Shows the sprite for a suit index on this object's Image, hiding it when the index matches no
 * suit.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardDisplaySuit : MonoBehaviour
{

	public Sprite spade_sprite;
	public Sprite heart_sprite;
	public Sprite diamond_sprite;
	public Sprite club_sprite;

	private Image image;

	private void Awake()
	{
		image = GetComponent<Image>();
	}

	public void SetSuit(int suitIndex)
	{
		if (image == null)
		{
			image = GetComponent<Image>();
		}

		image.sprite = GetSuitSprite(suitIndex);
		image.enabled = image.sprite != null;
	}

	private Sprite GetSuitSprite(int suitIndex)
	{
		switch (suitIndex)
		{
			case Suit.HEART: return heart_sprite;
			case Suit.DIAMOND: return diamond_sprite;
			case Suit.CLUB: return club_sprite;
			case Suit.SPADE: return spade_sprite;
		}
		// An unknown suit index returns null, so SetSuit disables the Image.
		return null;
	}

}
