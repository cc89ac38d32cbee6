/*
 * Drives a CardDisplay from UI controls: an index field, a rank text field, a suit toggle button
 * and left/right stepping. Every control writes the index field, and OnCardIndexChanged is the one
 * place that calls cardDisplay.SetCardIndex and refreshes the rank text and the suit icon. The
 * equality checks stop a handler from redoing work when a field receives the value already shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardDisplayTester : MonoBehaviour
{
    public CardDisplay cardDisplay;
    public InputField cardIndexInput;
    public InputField cardTextInput;
    public Button suitToggleButton;
    public Image suitToggleButtonImage;

    public Sprite spade_sprite;
    public Sprite heart_sprite;
    public Sprite diamond_sprite;
    public Sprite club_sprite;

    public void OnCardIndexChanged(string cardIndexStr)
    {
        int cardIndex = -1;
        int parsedIndex;
        // Unparsable text or a value outside 0–51 becomes -1, which blanks the card.
        if (int.TryParse(cardIndexStr, out parsedIndex) && parsedIndex >= 0 && parsedIndex <= 51)
        {
            cardIndex = parsedIndex;
        }
        if (cardIndex == cardDisplay.CardIndex)
        {
            return;
        }

        cardDisplay.SetCardIndex(cardIndex);

        // Emptied rather than read from CardText, because GetCardText(-1) yields "2" (-1/4+2 = 2).
        cardTextInput.text = cardIndex == -1 ? null : cardDisplay.CardText;
        suitToggleButtonImage.sprite = GetSuitSprite(cardDisplay.CardSuit);
    }

    public void OnCardTextChanged(string cardText)
    {
        // Keeps the current suit; unrecognized text gives -1 and so empties the index field.
        int cardIndex = CardDisplay.ToCardIndex(cardText, cardDisplay.CardSuit);
        if (cardIndex == cardDisplay.CardIndex)
        {
            return;
        }

        SetCardIndex(cardIndex);
    }

    public void ToggleSuit()
    {
        // Suit wraps from 3 to 0 while ToCardIndex keeps the rank, e.g. index 22 (7, suit 2)
        // becomes 23.
        int suit = cardDisplay.CardSuit;
        suit++;
        suit %= 4;

        int cardIndex = CardDisplay.ToCardIndex(cardDisplay.CardText, suit);
        SetCardIndex(cardIndex);
    }

    /// <summary>
    /// Steps with wraparound; from a blank card (-1), Left lands on 51.
    /// </summary>
    public void Left()
    {
        int cardIndex = cardDisplay.CardIndex;
        cardIndex--;
        if (cardIndex < 0)
        {
            cardIndex = 51;
        }

        SetCardIndex(cardIndex);
    }

    /// <summary>
    /// From a blank card (-1), Right lands on 0.
    /// </summary>
    public void Right()
    {
        int cardIndex = cardDisplay.CardIndex;
        cardIndex++;
        if (cardIndex > 51)
        {
            cardIndex = 0;
        }

        SetCardIndex(cardIndex);
    }

    /// <summary>
    /// Writes only the index field; the display itself changes in OnCardIndexChanged.
    /// </summary>
    private void SetCardIndex(int cardIndex)
    {
        cardIndexInput.text = cardIndex == -1 ? null : cardIndex.ToString();
    }

    /// <summary>
    /// An unknown suit index gives null.
    /// </summary>
    private Sprite GetSuitSprite(int suitIndex)
    {
        switch (suitIndex)
        {
            case Suit.CLUB: return club_sprite;
            case Suit.DIAMOND: return diamond_sprite;
            case Suit.HEART: return heart_sprite;
            case Suit.SPADE: return spade_sprite;
            default : return null;
        }
    }

}
