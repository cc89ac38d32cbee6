/*
 * Runs a dialog that exchanges diamonds for club chips at the rate given by the cached shop entry
 * whose strategy is diamond_to_club_chip. Invalidate scans the cached shop, keeps that entry's
 * rate and id, and fills the rate, instruction and owned-diamond labels. Enabling the panel closes
 * it again unless that scan found a positive rate and the user owns the club. A typed amount must
 * be a positive multiple of the diamond side; it is previewed as chips when editing ends and sent
 * by Confirm together with the computed chip count.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_ClubShopDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog
{
    /// <summary>
    /// The strategy name that picks the shop entry, and also the strategy sent with the exchange
    /// request.
    /// </summary>
    const string diamond_to_club_chip = "diamond_to_club_chip";

    public InputField inputDiamond;
    public Text outputChips;
    public Text owningDiamond_Text;
    public Text conversion_Text;
    public Text instruction_Text;

    private string shopid;
    /// <summary>
    /// Set only by CheckShop, so it stays false until Invalidate has run, and OnEnable then closes
    /// the dialog.
    /// </summary>
    private bool isValid;
    /// <summary>
    /// Set by OnDisable and cleared by OnEnable; Confirm shows the instruction notice only while it
    /// is false.
    /// </summary>
    private bool disableWarning;

    public int ConversionDiamonds { get; private set; }
    public int ConversionChips { get; private set; }

    private string InstructionText
    {
        get
        {
            // The English text is the fallback for a missing translation, and the diamond
            // placeholder receives the diamond side of the rate.
            return LocalizationService.Get("clubscene_clubshop_instruction",
                                               "Please enter an integral multiple of " + ConversionDiamonds,
                                               "diamond", ConversionDiamonds.ToString());
        }
    }

    private string ConversionText
    {
        get
        {
            return LocalizationService.Get("clubscene_clubshop_conversion",
                                          ConversionDiamonds + " Diamonds = " + ConversionChips + " Chips",
                                                   "diamond", ConversionDiamonds.ToString(),
                                                   "chip", ConversionChips.ToString());
        }
    }

    private void OnEnable()
    {
        disableWarning = false;
        inputDiamond.text = null;
        outputChips.text = null;
        // Both checks deactivate the same object, so the panel stays open only for the club owner
        // once a valid rate is known.
        if(!isValid)
        {
            gameObject.SetActive(false);
        }

        if(club.owner_id != Local.Cache.user.id)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        disableWarning = true;
        inputDiamond.text = null;
    }

    public void Invalidate()
    {
        CheckShop();
    }

    void CheckShop()
    {
        isValid = false;

        if (Local.Cache.shop != null)
        {
            for (int i = 0; i < Local.Cache.shop.Length; i++)
            {
                // There is no break, so when several entries match, the last one sets the rate,
                // the shop id and isValid.
                if (Local.Cache.shop[i].strategy == diamond_to_club_chip)
                {
                    ConversionDiamonds = Local.Cache.shop[i].demand.diamond;
                    ConversionChips = Local.Cache.shop[i].offer.chip;
                    // Both sides must be positive, which keeps a zero divisor out of the modulo in
                    // TryParseInputDiamond and the division in ComputeOutputChip.
                    isValid = ConversionDiamonds > 0 && ConversionChips > 0;
                    shopid = Local.Cache.shop[i].id;
                }
            }
        }

        if(isValid)
        {
            conversion_Text.text = ConversionText;
            instruction_Text.text = InstructionText;
            owningDiamond_Text.text = Local.Cache.user.diamond.ToString();
        }
    }

    private bool TryParseInputDiamond(out int diamond)
    {
        if (!string.IsNullOrEmpty(inputDiamond.text) &&
            int.TryParse(inputDiamond.text, out diamond) && diamond > 0 &&
            diamond % ConversionDiamonds == 0)
        {
            return true;
        }
        else
        {
            diamond = 0;
            return false;
        }
    }

    public void OnInputDiamondEndEdit(string value)
    {
        int diamond;
        if (TryParseInputDiamond(out diamond))
        {
            outputChips.text = ComputeOutputChip(diamond).ToString();
        }
        else
        {
            outputChips.text = "-";
        }
    }

    int ComputeOutputChip(int diamond)
    {
        // The division is exact because the input is a multiple: with 10 diamonds = 50 chips, 30
        // diamonds gives 50 * 3 = 150 chips.
        return ConversionChips * (diamond / ConversionDiamonds);
    }

    public void Confirm()
    {
        if(!isValid)
        {
            return;
        }

        int diamond;
        if (TryParseInputDiamond(out diamond))
        {
            // The balance check uses the cached diamond count.
            if (diamond <= Local.Cache.user.diamond)
            {
                clubScene.ClubShop(shopid, diamond_to_club_chip, diamond, ComputeOutputChip(diamond),
                    response =>
                    {
                        // On success the dialog closes and a localized success box is shown; on
                        // error the dialog stays open.
                        gameObject.SetActive(false);
                        AppDialog.Ok(LocalizationService.Get("clubscene_clubshop_success", "Exchanging Success!"));
                    },
                    error =>
                    {
                    });
            }
            else
            {
                NotificationUI.LocalizedShow("clubscene_clubshop_notenoughdiamond", "You don't have enough diamond");
            }
        }
        else if (!disableWarning)
        {
            // A bad amount shows the localized instruction for 2.5 seconds, and only while the
            // dialog has not been disabled.
            NotificationUI.Show(InstructionText, 2.5f);
        }
    }
}
