/*
 * Runs the dealing animation for a pokdeng hand and the drag gesture that reveals it. Each
 * PokdengAnimation sits on one card among sibling cards. Play2Cards or Play3Cards enables its
 * Animator and fires a trigger, and the three StateMachineBehaviour classes call back into it at
 * animator states to reorder or finish. Afterwards one designated card wraps the hidden cards in a
 * DragRevealer. RevealFinished moves them back out, destroys the revealer and runs the stored
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class Pokdeng2CardsHandState : StateMachineBehaviour
{
    [System.NonSerialized]
    public PokdengAnimation pokdengAnimation;

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        pokdengAnimation.Done2Cards();
    }
}

public class Pokdeng3CardsMidflipState : StateMachineBehaviour
{
    [System.NonSerialized]
    public PokdengAnimation pokdengAnimation;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Moving card 2 to the first sibling slot places it behind the other cards mid-flip.
        pokdengAnimation.Sort(2, 1, 0);
    }
}

public class Pokdeng3CardsFlippedState : StateMachineBehaviour
{
    [System.NonSerialized]
    public PokdengAnimation pokdengAnimation;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        pokdengAnimation.Done3Cards();
    }
}

public class PokdengAnimation : MonoBehaviour
{
    public int cardNumber;
    public RuntimeAnimatorController animationController;
    public DragRevealer dragRevealerPrefab;

    private Animator cardAnimator;
    private DragRevealer revealer;
    
    private Etc.Action onRevealed;

    private void Awake()
    {
        // The Animator is added at runtime and stays disabled until a play call turns it on.
        cardAnimator = gameObject.AddComponent<Animator>();
        cardAnimator.runtimeAnimatorController = animationController;
        cardAnimator.enabled = false;
    }
    
    /// <summary>
    /// This links every matching behaviour instance on this animator to this component; without it
    /// their state callbacks would hit a null reference.
    /// </summary>
    private void SetupStateBehaviours()
    {
        foreach (var state in cardAnimator.GetBehaviours<Pokdeng2CardsHandState>())
        {
            state.pokdengAnimation = this;
        }
        foreach (var state in cardAnimator.GetBehaviours<Pokdeng3CardsMidflipState>())
        {
            state.pokdengAnimation = this;
        }
        foreach (var state in cardAnimator.GetBehaviours<Pokdeng3CardsFlippedState>())
        {
            state.pokdengAnimation = this;
        }
    }

    public void Play2Cards(Etc.Action onRevealed = null)
    {
        // A revealer left from an earlier play is torn down first, which runs that play's
        // callback, before the new callback is stored.
        RevealFinished();
        // Only cards 0 and 1 take part in a two-card hand; any other card is hidden.
        if (cardNumber == 0 || cardNumber == 1)
        {
            Sort(0, 1, 2);
            gameObject.SetActive(true);
            SetupStateBehaviours();
            cardAnimator.enabled = true;
            cardAnimator.SetInteger("card-number", cardNumber);
            cardAnimator.SetTrigger("draw-2cards");
        }
        else
        {
            gameObject.SetActive(false);
            cardAnimator.enabled = false;
        }
        // The callback is stored after RevealFinished, so that call cannot consume it.
        this.onRevealed = onRevealed;
    }

    public void Play3Cards(Etc.Action onRevealed = null)
    {
        RevealFinished();
        Sort(0, 1, 2);
        gameObject.SetActive(true);
        SetupStateBehaviours();
        cardAnimator.enabled = true;
        cardAnimator.SetInteger("card-number", cardNumber);
        cardAnimator.SetTrigger("draw-3cards");
        this.onRevealed = onRevealed;
    }

    public void Done2Cards()
    {
        cardAnimator.enabled = false;
        // Cards 0 and 1 show their fronts; card 2 is beyond the array and stays as it is.
        Face(true, true);
        SetupRevealer2Cards();
    }

    public void Done3Cards()
    {
        cardAnimator.enabled = false;
        // Only card 2 shows its front; cards 0 and 1 show their backs.
        Face(false, false, true);
        SetupRevealer3Cards();
    }

    private void SetupRevealer2Cards()
    {
        // Card 1 alone builds the revealer, puts it in its own old sibling slot and moves itself
        // into the scroll content, so dragging moves only that card.
        if (cardNumber == 1)
        {
            var siblingIndex = transform.GetSiblingIndex();
            revealer = Instantiate(dragRevealerPrefab, gameObject.transform.parent);
            revealer.transform.SetSiblingIndex(siblingIndex);

            revealer.PokdengAnimation = this;
            transform.SetParent(revealer.content);
        }
    }

    private void SetupRevealer3Cards()
    {
        // Card 2 builds the revealer, moves cards 0 and 1 into its content and places it just
        // after card 2, so the face-down cards are dragged over the face-up one.
        if (cardNumber == 2)
        {
            revealer = Instantiate(dragRevealerPrefab, gameObject.transform.parent);
            revealer.PokdengAnimation = this;
            var cardAnimations = transform.parent.GetComponentsInChildren<PokdengAnimation>(true);
            foreach (var item in cardAnimations)
            {
                if (item.cardNumber == 0 || item.cardNumber == 1)
                {
                    item.transform.SetParent(revealer.content);
                }
                else if (item.cardNumber == 2)
                {
                    revealer.transform.SetSiblingIndex(item.transform.GetSiblingIndex() + 1);
                }
            }
        }
    }

    public void RevealFinished()
    {
        if (revealer != null)
        {
            // Gathering from this card's parent, inactive cards included, finds the cards inside
            // the revealer content in both layouts.
            var cardAnimations = transform.parent.GetComponentsInChildren<PokdengAnimation>(true);
            foreach (var item in cardAnimations)
            {
                item.transform.SetParent(revealer.transform.parent);
            }
            Destroy(revealer.gameObject);
            revealer = null;
            if (onRevealed != null)
                onRevealed();
        }
        // The callback is cleared even when there was no revealer.
        onRevealed = null;
    }

    public void Sort(params int[] order)
    {
        var cardAnimations = transform.parent.GetComponentsInChildren<PokdengAnimation>(true);
        foreach (var item in cardAnimations)
        {
            // Example: Sort(2, 1, 0) puts card 2 at sibling 0 and card 0 at sibling 2; cards not
            // listed keep their place.
            var itemOrder = System.Array.IndexOf(order, item.cardNumber);
            if (itemOrder != -1)
            {
                item.transform.SetSiblingIndex(itemOrder);
            }
        }
    }

    public void Face(params bool[] backOrFront)
    {
        var cardAnimations = transform.parent.GetComponentsInChildren<PokdengAnimation>(true);
        foreach (var item in cardAnimations)
        {
            // Cards numbered past the array's end are left unchanged; true shows the front and
            // hides the back.
            if (item.cardNumber < backOrFront.Length)
            {
                var cardDisplay = item.gameObject.GetComponent<CardDisplay>();
                cardDisplay.back.SetActive(!backOrFront[item.cardNumber]);
                cardDisplay.front.SetActive(backOrFront[item.cardNumber]);
            }
        }
    }
}
