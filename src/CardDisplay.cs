/*
 * Renders a playing card in UI from a single index 0–51, four indices per rank: ranks 2–10 first,
 * then J, Q, K and A, with index % 4 as the suit. SetCardIndex clears the previous face, builds
 * pips by cloning a hidden template at positions from GenerateSuitCoordinates, and fills the
 * corner texts, corner suits and middle artwork. The suits array owns the pip clones, and Clear
 * destroys them on every change. The static helpers convert between index, rank, text, score and
 * colour, and the tester class also calls them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class CardDisplay : MonoBehaviour
{
    /// <summary>
    /// Index shown once Awake runs; any value outside 0–51 leaves the card blank.
    /// </summary>
    public int StartCardIndex;
    public CardDisplaySuit suit_template;
    public CardDisplaySuit suit_leftTop;
    public CardDisplaySuit suit_rightBottom;
    public Text textLeftTop;
    public Text textRightBottom;
    public CardDisplayArtwork middleArtwork;
    public GameObject front;
    public GameObject back;

    /// <summary>
    /// Stored even when out of range, so it can hold -1 or another invalid value while the face is
    /// blank; Awake starts it at -1.
    /// </summary>
    public int CardIndex { get; private set; }
    /// <summary>
    /// GetSuit returns 0 for negative indices, so a blank card still reports suit 0.
    /// </summary>
    public int CardSuit { get { return GetSuit(CardIndex); } }
    public string CardText { get { return GetCardText(CardIndex); } }

    /// <summary>
    /// Pip clones for the current card; null while none exist.
    /// </summary>
    private CardDisplaySuit[] suits;
    private RectTransform rect;
    /// <summary>
    /// Fraction of the card width and height kept clear on each side of the pip area; with 0.3 and
    /// 0.2 the pips span 40% of the width and 60% of the height.
    /// </summary>
    private Vector2 leftRightOffset = new Vector2(0.3f, 0.2f);

    void Awake()
    {
        // The template is hidden so it never shows as a pip itself, and rect must be cached before
        // SetCardIndex because GenerateSuitCoordinates reads its size.
        CardIndex = -1;
        suit_template.gameObject.SetActive(false);
        rect = GetComponent<RectTransform>();
        Clear();
        SetCardIndex(StartCardIndex);
    }

    public void ShowLeftTop()
    {
        suit_leftTop.gameObject.SetActive(true);
        textLeftTop.gameObject.SetActive(true);
    }

    public void HideLeftTop()
    {
        suit_leftTop.gameObject.SetActive(false);
        textLeftTop.gameObject.SetActive(false);
    }


    public void SetCardIndex(int cardIndex)
    {
        // Clearing before the range check means a rejected index still removes the previous card.
        Clear();
        CardIndex = cardIndex;
        if (cardIndex < 0 || cardIndex > 51)
        {
            return;
        }

        int suit = GetSuit(cardIndex);
        int number = GetNumber(cardIndex);

        // SetNumber creates the pip clones and SetSuit then styles each of them, so this order
        // matters: SetSuit does nothing while suits is null.
        SetNumber(number, suit);
        SetSuit(suit);

        string cardText = GetCardText(cardIndex);
        Color suitColor = GetSuitColor(cardIndex);

        // Render Number and Suit on top left and right bottom 
        textLeftTop.text = cardText;
        textRightBottom.text = cardText;
        textLeftTop.color = suitColor;
        textRightBottom.color = suitColor;
        suit_leftTop.SetSuit(suit);
        suit_rightBottom.SetSuit(suit);

        // Render artwork in middle
        middleArtwork.SetCardIndex(cardIndex);
    }

    /// <summary>
    /// Overwrites the suits reference without destroying earlier clones, so it relies on Clear
    /// having run first.
    /// </summary>
    private void SetNumber(int number, int suit)
    {
        Vector3[] coordinates = GenerateSuitCoordinates(number, suit);

        suits = CreateSuits(coordinates);
    }

    private void SetSuit(int suitIndex)
    {
        if (suits != null)
        {
            foreach (var suit in suits)
            {
                suit.SetSuit(suitIndex);
            }
        }
    }

    /// <summary>
    /// Blanks corner suits and artwork by passing -1 but leaves CardIndex unchanged; SetCardIndex
    /// sets it afterwards.
    /// </summary>
    public void Clear()
    {
        if (suits != null)
        {
            foreach (var suit in suits)
            {
                Destroy(suit.gameObject);
            }
            suits = null;
        }

        textLeftTop.text = null;
        textRightBottom.text = null;
        suit_leftTop.SetSuit(-1);
        suit_rightBottom.SetSuit(-1);

        middleArtwork.SetCardIndex(-1);
    }

    /// <summary>
    /// Each clone is parented beside the template so it shares its layout space; a z of -1 becomes
    /// a 180° rotation, which the layout gives to pips in the lower half.
    /// </summary>
    private CardDisplaySuit[] CreateSuits(Vector3[] coordinates)
    {
        CardDisplaySuit[] suits = new CardDisplaySuit[coordinates.Length];

        for (int i = 0; i < coordinates.Length; i++)
        {
            suits[i] = Instantiate(suit_template, suit_template.transform.parent);
            suits[i].gameObject.SetActive(true);

            RectTransform rectTr = suits[i].gameObject.GetComponent<RectTransform>();
            rectTr.anchoredPosition = new Vector2(coordinates[i].x, coordinates[i].y);

            // If the z of the coordinate is -1, rotate by 180 degrees
            rectTr.localRotation = Quaternion.Euler(0, 0, coordinates[i].z == -1 ? 180 : 0);
        }

        return suits;
    }


    /// <summary>
    /// Lays pips out in normalized card space where x and y run from -1 to 1 and z is 1 for upright
    /// or -1 for upside-down. Ranks 2–10 list one vector per pip; an ace lists one centre pip
    /// except for spades, which gets none; J, Q and K (11–13) match no case and get no pips.
    /// </summary>
    private Vector3[] GenerateSuitCoordinates(int number, int suit)
    {
        const float halfWay = 0f;

        List<Vector3> vectors = new List<Vector3>(number);

        switch (number)
        {
            case 1:
                if (suit != Suit.SPADE)
                {
                    vectors.Add(new Vector3(halfWay, halfWay, 1));
                }
                break;
            case 2:
                vectors.Add(new Vector3(halfWay, 1, 1));
                vectors.Add(new Vector3(halfWay, -1, -1));
                break;
            case 3:
                vectors.Add(new Vector3(halfWay, 1, 1));
                vectors.Add(new Vector3(halfWay, halfWay, 1));
                vectors.Add(new Vector3(halfWay, -1, -1));
                break;
            case 4:
                vectors.Add(new Vector3(-1, 1, 1));
                vectors.Add(new Vector3(1, 1, 1));
                vectors.Add(new Vector3(-1, -1, -1));
                vectors.Add(new Vector3(1, -1, -1));
                break;
            case 5:
                vectors.Add(new Vector3(-1, 1, 1));
                vectors.Add(new Vector3(1, 1, 1));
                vectors.Add(new Vector3(-1, -1, -1));
                vectors.Add(new Vector3(1, -1, -1));
                vectors.Add(new Vector3(halfWay, halfWay, 1));
                break;
            case 6:
                vectors.Add(new Vector3(-1, 1, 1));
                vectors.Add(new Vector3(1, 1, 1));
                vectors.Add(new Vector3(-1, -1, -1));
                vectors.Add(new Vector3(1, -1, -1));
                vectors.Add(new Vector3(-1, halfWay, 1));
                vectors.Add(new Vector3(1, halfWay, 1));
                break;
            case 7:
                vectors.Add(new Vector3(-1, 1, 1));
                vectors.Add(new Vector3(1, 1, 1));
                vectors.Add(new Vector3(-1, -1, -1));
                vectors.Add(new Vector3(1, -1, -1));
                vectors.Add(new Vector3(-1, halfWay, 1));
                vectors.Add(new Vector3(1, halfWay, 1));
                vectors.Add(new Vector3(halfWay, 0.5f, 1));
                break;
            case 8:
                vectors.Add(new Vector3(-1, 1, 1));
                vectors.Add(new Vector3(1, 1, 1));
                vectors.Add(new Vector3(-1, -1, -1));
                vectors.Add(new Vector3(1, -1, -1));
                vectors.Add(new Vector3(-1, halfWay, 1));
                vectors.Add(new Vector3(1, halfWay, 1));
                vectors.Add(new Vector3(halfWay, 0.5f, 1));
                vectors.Add(new Vector3(halfWay, -0.5f, -1));
                break;
            case 9:
                vectors.Add(new Vector3(-1, 1, 1));
                vectors.Add(new Vector3(1, 1, 1));
                vectors.Add(new Vector3(-1, -1, -1));
                vectors.Add(new Vector3(1, -1, -1));
                vectors.Add(new Vector3(-1, 0.3333333f, 1));
                vectors.Add(new Vector3(1, 0.3333333f, 1));
                vectors.Add(new Vector3(-1, -0.3333333f, -1));
                vectors.Add(new Vector3(1, -0.3333333f, -1));
                vectors.Add(new Vector3(halfWay, halfWay, 1));
                break;
            case 10:
                vectors.Add(new Vector3(-1, 1, 1));
                vectors.Add(new Vector3(1, 1, 1));
                vectors.Add(new Vector3(-1, -1, -1));
                vectors.Add(new Vector3(1, -1, -1));
                vectors.Add(new Vector3(-1, 0.3333333f, 1));
                vectors.Add(new Vector3(1, 0.3333333f, 1));
                vectors.Add(new Vector3(-1, -0.3333333f, -1));
                vectors.Add(new Vector3(1, -0.3333333f, -1));
                vectors.Add(new Vector3(halfWay, 0.6666667f, 1));
                vectors.Add(new Vector3(halfWay, -0.6666667f, -1));
                break;
        }


        // Maps normalized positions to anchoredPosition around the card centre; screenX reduces to
        // vector.x * x / 2. E.g. a 200×300 sizeDelta gives x = 80 and y = 180, so (-1, 1) lands at
        // (-40, 90).
        List<Vector3> updatedVectors = new List<Vector3>(number);
        float x = rect.sizeDelta.x * (1f - leftRightOffset.x * 2); // 입력받은 w의 2배가 출력 w (1은 미리 uv 공간으로 바꿔줌)
        float y = rect.sizeDelta.y * (1f - leftRightOffset.y * 2); // 입력받은 y의 2배가 출력 y

        foreach (Vector3 vector in vectors) {
            float screenX = -x / 2 +  x * (vector.x + 1) / 2;
            float screenY = -y / 2 + y * (vector.y + 1) / 2;
            updatedVectors.Add(new Vector3(screenX, screenY, vector.z));

        }

        return updatedVectors.ToArray();
    }

    #region static methods

    /// <summary>
    /// Inverse of the index layout: "7" with suit 2 gives (7-2)*4+2 = 22, "K" with suit 1 gives 45.
    /// Matching is case-sensitive, and "1", "11" or any other text returns -1.
    /// </summary>
    public static int ToCardIndex(string cardText, int suit)
    {
        if (cardText == "J")
        {
            return 36 + suit;
        }
        if (cardText == "Q")
        {
            return 40 + suit;
        }
        if (cardText == "K")
        {
            return 44 + suit;
        }
        if (cardText == "A")
        {
            return 48 + suit;
        }

        int number;
        if (int.TryParse(cardText, out number)
            && number >= 2 && number <= 10)
        {
            return (number - 2) * 4 + suit;
        }
        return -1;

    }

    /// <summary>
    /// Remainder by 4, e.g. 22 gives suit 2.
    /// </summary>
    public static int GetSuit(int cardIndex)
    {
        if (cardIndex < 0)
        {
            return 0;
        }

        int suit = cardIndex % 4;

        return suit;
    }

    /// <summary>
    /// Rank from index: 22 gives 22/4+2 = 7 and 44 gives 13 (K). Aces 48–51 are remapped first: 48
    /// % 47 - 8 = -7, and C# integer division truncates toward zero, so -7/4 = -1 and the result is
    /// 1; 51 gives -4/4+2 = 1 as well.
    /// </summary>
    public static int GetNumber(int cardIndex)
    {
        if (cardIndex > 47)
        {
            cardIndex = cardIndex % 47;
            cardIndex -= 8;
        }

        int number = cardIndex / 4 + 2;
        return number;
    }

    /// <summary>
    /// Aces score 1, J, Q and K score 10, and 2–10 score their face value.
    /// </summary>
    public static int GetCardScore(int cardIndex)
    {
        if (cardIndex > 47)
        {
            return 1;
        }

        if (cardIndex >= 36 && cardIndex <= 47)
        {
            return 10;
        }

        return cardIndex / 4 + 2; // 2 to 10
    }

    /// <summary>
    /// Ranks 1, 11, 12 and 13 become A, J, Q and K; every other rank prints as digits.
    /// </summary>
    public static string GetCardText(int cardIndex)
    {
        int number = GetNumber(cardIndex);

        switch (number)
        {
            case 1:  return "A"; 
            case 11: return "J";
            case 12: return "Q";
            case 13: return "K";
            default: return number.ToString();
        }
    }

    /// <summary>
    /// Black for spades and clubs, red for diamonds and hearts, and black for any other suit value.
    /// </summary>
    public static Color GetSuitColor(int cardIndex)
    {
        int suit = GetSuit(cardIndex);
        if (suit == Suit.SPADE || suit == Suit.CLUB)
        {
            return Color.black;
        }
        if (suit == Suit.DIAMOND || suit == Suit.HEART)
        {
            return Color.red;
        }
        return Color.black;
    }



    #endregion
}
