using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One pot on the table with its amount.
/// </summary>
public class PotUI : MonoBehaviour
{
    public Text amount_Text;

    public void Show(NineKPayload.NineKGameState.SummaryPot pot)
    {
        amount_Text.text = pot.val.ToString();
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
