using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The badge at a seat naming the player's last action in the hand (call, fold, all in...).
/// </summary>
public class BadgeUI : MonoBehaviour
{
    public Text text;

    public void Show(NineKPayload payload, NineKPayload.NineKPlayer player)
    {
        // Players out of the hand, or who have not acted yet, show no badge.
        if (!player.play || player.act == null || string.IsNullOrEmpty(player.act.name))
        {
            Hide();
            return;
        }
        text.text = LocalizationService.Get("gameplay_action_" + player.act.name, player.act.name);
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
