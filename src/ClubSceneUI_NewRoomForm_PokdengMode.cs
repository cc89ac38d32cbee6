/*
 * Carries the mode string that the new-room form reads from whichever pokdeng mode toggle is on.
 */
using UnityEngine;

public class ClubSceneUI_NewRoomForm_PokdengMode : MonoBehaviour
{
    public string mode;
}
