/*
 * Spins the loading card. The angle grows by π/2 radians per second, so the Y rotation swings
 * between −180° and 180° over a four-second cycle, with a fixed −18° tilt.
 */
using UnityEngine;

public class LaunchLoading : MonoBehaviour
{
    public GameObject card;
    private float angleValue;

    private float smoothAngleValue;

    void Update()
    {
        this.angleValue += Time.deltaTime * Mathf.PI / 2f;
        this.smoothAngleValue = Mathf.Sin(this.angleValue) * 180f;
        this.card.transform.localRotation = Quaternion.Euler(0f, this.smoothAngleValue, -18f);
    }
}
