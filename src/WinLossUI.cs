/*
 * At the end of a pokdeng game, shows a seat's total win or loss. At the local user's own seat it
 * also draws lightning to each other competitor with a nonzero result. Bolts and the zap sound run
 * once per game index. In any other state the text is hidden and the bolts are cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using static API999K;

public class WinLossUI : MonoBehaviour
{

    public Text text;
    public Image box;
    public ChairsUI chairs;
    public LightningSpace2D lightningSpace;
    public AudioSource efxSource_Zap;

    /// <summary>
    /// Game index of the last lightning cast; starts at -1.
    /// </summary>
    int lightningCastedGameIndex = -1;

    public void Show(NineKPayload payload, NineKPayload.NineKPlayer player)
    {
        if (payload.IsEnded && payload.Client.Info.gameplay == RoomGamePlay.pokdeng
            && payload.gs.IsCompetitor(player.id, true))
        {
            box.gameObject.SetActive(true);
            text.gameObject.SetActive(true);
            float relation = payload.gs.SumWinLossRelation(player);
            // A zero total shows as +0 in white; -2.5 shows as -2.5 in red.
            if (relation >= 0)
            {
                text.text = '+' + relation.ToString();
            } else
            {
                text.text = relation.ToString();
            }
            if (relation < 0)
            {
                text.color = Color.red;
            }
            else if (relation > 0)
            {
                text.color = Color.green;
            } else
            {
                text.color = Color.white;
            }

            bool sound = false;
            if (payload.SelfSittingSlot != null)
            {
                if (payload.SelfSittingSlot == player.slot && lightningCastedGameIndex != payload.gi)
                {
                    // Clears earlier bolts, then adds one for each existing competitor at another
                    // slot, skipping ties.
                    lightningSpace.Clear();
                    for (int i = 0; i < payload.gs.comp.Length; i++)
                    {
                        if (payload.gs.comp[i].Exists)
                        {
                            if (payload.gs.comp[i].slot != (int)payload.SelfSittingSlot)
                            {
                                float relation2 = player.GetWinLossRelation(payload.gs.comp[i]);
                                if (relation2 == 0)
                                {
                                    continue;
                                }
                                // Each bolt runs between the sitSlot objects of the local user's
                                // chair and the opponent's chair. It is green for a positive
                                // relation and red for a negative one.
                                Lightning2D lightning = lightningSpace.Create(
                                    chairs.Get((int)payload.SelfSittingSlot).sitSlot,
                                    chairs.Get(payload.gs.comp[i].slot).sitSlot
                                );
                                if (relation2 > 0)
                                {
                                    lightning.Color = Color.green;
                                } else if (relation2 < 0)
                                {
                                    lightning.Color = Color.red;
                                }
                                sound = true;
                            }
                        }
                    }
                    // Recorded even when no bolt was made, so later payloads for the same game do
                    // not redraw.
                    lightningCastedGameIndex = payload.gi;
                    if (sound && AudioService.IsSoundOn)
                    {
                        efxSource_Zap.Play();
                    }
                }
            }
        }
        else
        {
            Hide();
            lightningSpace.Clear();
        }
    }

    public void Hide()
    {
        box.gameObject.SetActive(false);
        text.gameObject.SetActive(false);
    }

}
