/*
 * Shared loader, created on the first GetInstance call, that loads the card face sprites and the
 * card back from Resources once and returns them by index.
 */
using UnityEngine;

public class CommonCardLoader
{

	private static CommonCardLoader instance = null;
	private Sprite cardBackSprite;
	private Sprite[] cardSprites = new Sprite[52];

	private CommonCardLoader()
	{
		LoadImages();
	}

	public static CommonCardLoader GetInstance()
	{
		if (instance == null)
		{
			instance = new CommonCardLoader();
		}
		return instance;
	}

	private void LoadImages()
	{
		// Replaces the 52-slot array, so its length is whatever LoadAll finds.
		cardSprites = Resources.LoadAll<Sprite>("Cards/0_cards");
		cardBackSprite = Resources.Load<Sprite>("Cards/0_card_back");
	}

	public Sprite GetCardSprite(int i)
	{
		// An out-of-range index such as -1 returns the card back sprite.
		if (i >= 0 && i < cardSprites.Length)
		{
			return cardSprites[i];
		}
		else
		{
			return cardBackSprite;
		}
	}

	public Sprite GetBackSprite()
	{
		return cardBackSprite;
	}

}
