/*
 * Fills one list row for a GambitClient table with its name, gameplay label, club avatar, table
 * colour, the self player's cards and a turn timer fill. Setup binds the row to a client once,
 * subscribes to its payload changes and destruction, then draws the current payload. Later
 * payloads redraw the cards through UpdateUI, while Update polls the timer every frame. The
 * subscriptions are dropped when either the client or the row is destroyed. Click switches to
 * GameScene with the client's info as config.
 */
using UnityEngine;
using UnityEngine.UI;

public class TableSwitchItem : MonoBehaviour
{
    public AvatarImage icon;
    public Text roomName_Text;
    public Text gameplay_Text;
    public GameObject card_images_root;
    public Image fillTimer;
    public GameObject playingMask;
    public Image tableImage;

    public Sprite tableSprite_red;
    public Sprite tableSprite_blue;

    Image[] card_images;

    GambitClient client;
   

    void Awake()
    {
        if (playingMask != null)
        {
            playingMask.SetActive(false);
        }
        fillTimer.fillAmount = 0;
        // Passing true includes inactive children, so hidden card slots are found too; the array
        // order decides which slot shows which card.
        card_images = card_images_root.GetComponentsInChildren<Image>(true);
        HideCards();
    }

    public void Setup(GambitClient client)
    {
        // A row binds to a single client, so a second Setup throws.
        if (this.client != null)
            throw new System.InvalidOperationException();
        this.client = client;
        client.Destroyed += OnClientDestroyed;
        client.MessengingDevice.ServerPayloadChanged += Client_MessengingDevice_ServerPayloadChanged;
        // The literal UNNAMEDTABLE is replaced by the localized unnamed text; any other display
        // name is shown as is.
        roomName_Text.text = client.Info.settings.display_name == "UNNAMEDTABLE" ? LocalizationService.Get("clubscene_unnamedtable", "Unnamed Table", null) : client.Info.settings.display_name;
        // For example, gameplay "pokdeng" looks up "global_gameplay_pokdeng" and falls back to the
        // raw gameplay string.
        gameplay_Text.text = LocalizationService.Get("global_gameplay_" + client.Info.settings.gameplay, client.Info.settings.gameplay, null);

        var club = Local.Cache.FindClub(client.Info.club_id);
        if (club != null)
        {
            icon.LoadAvatar(club);
        }

        // ninek and any unknown gameplay get the red table sprite, and pokdeng gets the blue one.
        if(client.Info.settings.gameplay == API999K.RoomGamePlay.ninek.ToString())
        {
            tableImage.sprite = tableSprite_red;
        }
        else if(client.Info.settings.gameplay == API999K.RoomGamePlay.pokdeng.ToString())
        {
            tableImage.sprite = tableSprite_blue;
        }
        else
        {
            tableImage.sprite = tableSprite_red;
        }


        if (playingMask != null)
        {
            // The mask is shown only when the enclosing GameVisAgent's client is this same client.
            var gameVisAgent = GetComponentInParent<GameVisAgent>();
            if (gameVisAgent != null && gameVisAgent.Client == client )
            {
                playingMask.SetActive(true);
            }
        }

        UpdateUI(this.client.MessengingDevice.ServerPayload);
    }

    private void Client_MessengingDevice_ServerPayloadChanged(PayloadRegistry.Change args)
    {
        UpdateUI(args.after);
    }

    /// <summary>
    /// Unsubscribing and nulling the client also makes Update and Click return early from then on.
    /// </summary>
    void OnClientDestroyed(GambitClient obj)
    {
        client.MessengingDevice.ServerPayloadChanged -= Client_MessengingDevice_ServerPayloadChanged;
        client.Destroyed -= OnClientDestroyed;
        client = null;
    }

    private void OnDestroy()
    {
        if (client != null)
        {
            OnClientDestroyed(client);
            client = null;
        }
    }

    void Update()
    {
        if (client == null)
        {
            return;
        }
        var payload = client.MessengingDevice.ServerPayload;
        if(payload == null || payload.SelfPlayerBase == null)
        {
            return;
        }

        float percentage;
        // When no timer animation is reported, the fill is emptied instead of keeping a stale
        // value.
        if (payload.SelfPlayerBase.GetTimerAnimation(client.Timer, out percentage))
        {
            fillTimer.fillAmount = percentage;
        }
        else
        {
            fillTimer.fillAmount = 0;
        }

    }

    void UpdateUI(GambitPayload payload)
    {
        if (payload == null)
        {
            HideCards();
            return;
        }
        var selfPlayerState = payload.SelfPlayerBase;
        if (selfPlayerState == null)
        {
            HideCards();
            return;
        }
        var cards = selfPlayerState.Cards;
        if (cards == null)
        {
            HideCards();
            return;
        }
        // With more cards than slots, the row is left as it was rather than drawn partly.
        if (cards.Length > card_images.Length)
        {
            Debug.LogWarning("not enough card objects");
            return;
        }

        // For example, with 3 cards and 5 slots, slots 0 to 2 get card sprites and are shown, and
        // slots 3 and 4 are hidden.
        for (int i = 0; i < cards.Length; i++)
        {
            card_images[i].sprite = CommonCardLoader.GetInstance().GetCardSprite(cards[i]);
            card_images[i].gameObject.SetActive(true);
        }
        for (int i = cards.Length; i < card_images.Length; i++)
        {
            card_images[i].gameObject.SetActive(false);
        }
    }
    void HideCards()
    {
        foreach (var item in card_images)
        {
            item.gameObject.SetActive(false);
        }
    }
    public void Click()
    {
        if (client == null)
            return;
        var gameVisAgent = GetComponentInParent<GameVisAgent>();
        if (gameVisAgent != null)
        {
            gameVisAgent.KeepClient = true;
        }
        // SceneSwitcher.Switch throws unless it is ready; client.Info becomes the config the
        // GameScene's ConfigurableScene receives.
        SceneSwitcher.Switch<GameScene>(client.Info);

    }
}
