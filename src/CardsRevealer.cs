/*
 * Shows a hand of cards, plays a reveal animation over them, and later fades and shrinks them away
 * before destroying its own object. SetCards records how many indices were given and hands them to
 * the card displays. PlayRevealAnimation_Auto picks the two- or three-card reveal from that count.
 * AnimateOut arms Update, which waits half a second, then eases alpha, height and scale down to
 * zero and runs the completion callback once.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardsRevealer : MonoBehaviour
{
    public bool isAnimatingOut { get; set; }
    public int CardsAmount { get { return cardsAmount;  } }


    public CardDisplay[] cards;
    public PokdengAnimation[] cardAnimations;
    public Image background;
    public RectTransform cardsRoot;

    private int cardsAmount;
    private Etc.Action animateOutDone;

    float countDown = 1f;
    float countDownDelay = 0.5f;

    public void SetCards(int[] cardIndices)
    {
        // This counts every given index, even when there are more indices than card displays, so
        // the reveal path follows the input length.
        cardsAmount = cardIndices.Length;
        for (int i = 0; i < cards.Length && i < cardIndices.Length; i++)
        {
            cards[i].SetCardIndex(cardIndices[i]);
        }
    }

    private void Update()
    {
        if (isAnimatingOut)
        {
            // In the first phase Update only burns down the 0.5 s delay and pins countDown at 1,
            // so everything stays at full size until the delay ends.
            if (countDownDelay > 0)
            {
                countDownDelay -= Time.deltaTime;
                countDownDelay = Mathf.Max(countDownDelay, 0);
                countDown = 1;
            }
            else
            {
                // Scaled by 1.5, countDown falls from 1 to 0 in about 0.67 s.
                countDown -= Time.deltaTime * 1.5f;
            }
            var x = Mathf.SmoothStep(0, 1, countDown);
            var c = background.color;
            if (countDown <= 0)
            {
                if (animateOutDone != null)
                {
                    animateOutDone();
                    animateOutDone = null;
                }
                Destroy(gameObject);
            }
            else
            {
                c.a = x;
                background.color = c;
                var s = cardsRoot.anchoredPosition;
                // At x = 1 the root sits at y = 0; at x = 0.5 it sits at -Screen.height/4; as x
                // nears 0 it slides toward -Screen.height/2.
                s.y = -Screen.height / 2 + Screen.height / 2 * x;
                cardsRoot.anchoredPosition = s;
                cardsRoot.localScale = new Vector3(x, x, 0);
            }
        }
    }

    public void AnimateOut(Etc.Action animateOutDone)
    {
        // A second call while the animation is running is ignored, so the first callback is kept.
        if (isAnimatingOut) return;
        this.animateOutDone = animateOutDone;
        isAnimatingOut = true;
    }

    public void PlayRevealAnimation_Auto(Etc.Action onRevealed = null)
    {
        // Any other count, including 0 or 1, plays nothing and never calls onRevealed.
        if (cardsAmount == 2)
            PlayRevealAnimation_2Cards(onRevealed);
        else if (cardsAmount == 3)
            PlayRevealAnimation_3Cards(onRevealed);
    }

    public void PlayRevealAnimation_2Cards(Etc.Action onRevealed = null)
    {
        cards[0].HideLeftTop();
        foreach (var cardAnimation in cardAnimations)
        {
            // Every card animation gets this callback, but PokdengAnimation runs it only on the
            // instance that built a drag revealer.
            cardAnimation.Play2Cards(() => { cards[0].ShowLeftTop(); if (onRevealed != null) onRevealed(); });
        }
    }

    public void PlayRevealAnimation_3Cards(Etc.Action onRevealed = null)
    {
        cards[2].HideLeftTop();
        foreach (var cardAnimation in cardAnimations)
        {
            cardAnimation.Play3Cards(() => { cards[2].ShowLeftTop(); if (onRevealed != null) onRevealed(); });
        }
    }
}
