/*
 * Fills one hand row: its card images, a signed and coloured win/loss amount, and the player's
 * name and avatar looked up by id. It also stores a click callback together with the history
 * passed to Set, so Click forwards that history only after Set has run with a non-null callback.
 */
using static API999K;
using System;
using UnityEngine;
using UnityEngine.UI;

public class HandUI : MonoBehaviour
{
    public Text name_text;
    public Text winloss_text;
    public Image[] cards_image;
    public FakeAvatar avatar;

    NineKPayload.HandHistory _history;
    Action<NineKPayload.HandHistory> _onClick;

    public void Set(GambitClient client, NineKPayload.HandHistory history, NineKPayload.HandHistory.HistoryData history_data, Action<NineKPayload.HandHistory> onClick)
    {
        this._history = history;
        this._onClick = onClick;

        var cards = history_data.c;
        var cardAmount = history_data.camo;
        // Slots up to camo are shown, and only slots that have an entry in c get a card face; the
        // rest show the back sprite. For example, camo 3 with two cards gives face, face, back.
        for (int i = 0; i < cardAmount; i++)
        {
            if (i >= cards_image.Length)
            {
                Debug.LogWarning("not enough card objects");
                break;
            }

            this.cards_image[i].gameObject.SetActive(true);

            if (i < cards.Length)
            {
                this.cards_image[i].sprite = CommonCardLoader.GetInstance().GetCardSprite(cards[i]);
            }
            else
            {
                this.cards_image[i].sprite = CommonCardLoader.GetInstance().GetBackSprite();
            }
        }
        // Hides every slot past camo, so rows reused with fewer cards show no leftovers.
        for (int i = cardAmount; i < cards_image.Length; i++)
        {
            this.cards_image[i].gameObject.SetActive(false);
        }


        // wlam is rounded to the nearest int. Only positive amounts get a "+" because ToString
        // already writes the minus, so 12.6 becomes "+13" in green, -4 is red and 0 is white.
        int amount = Mathf.RoundToInt(history_data.wlam);
        string amountText = amount.ToString();
        if (amount > 0) { amountText = "+" + amount; }
        this.winloss_text.text = amountText;

        if (amount > 0) { this.winloss_text.color = Color.green; }
        else if (amount < 0) { this.winloss_text.color = Color.red; }
        else { this.winloss_text.color = Color.white; }

        var metaInfo = client.PlayerMetaService.Get(history_data.id);

        this.name_text.text = metaInfo.display_name;

        // The avatar is optional on the prefab, so rows without one skip loading.
        if (this.avatar != null)
        {
            this.avatar.LoadAvatar(metaInfo.id, metaInfo.facebook_id, metaInfo.avatar_source, metaInfo.avatar_custom_id, metaInfo.avatar_builtin_id, metaInfo.avatar_timestamp);
        }
    }

    public void Click()
    {
        if (this._onClick != null)
        {
            this._onClick(this._history);
        }
    }
}
