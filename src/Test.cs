using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DigitalRuby.ThunderAndLightning;
using UnityEngine.UI;


/// <summary>
/// Draws a lightning effect between two UI images by rendering a separate camera into a
/// half-resolution texture shown on a RawImage.
/// </summary>
public class Test : MonoBehaviour
{
    public Camera maincam;
    public Camera lightningcam;
    public Image img1;
    public Image img2;
    public RawImage output;

    public LightningBoltPathScript lightningBoltPrefab;

    private RenderTexture renderTexture;
    private Lightning2D lightning2D;

    void Start()
    {
        // Kept hidden until the render texture exists, so the RawImage never shows an empty
        // texture.
        output.enabled = false;
        StartCoroutine(Wait(1f));
    }

    /// <summary>
    /// The one-second wait lets the UI lay out first, so the path taken from the images uses their
    /// final positions.
    /// </summary>
    IEnumerator Wait(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // Generate render texture at half the screen resolution and attach to Lightning camera
        renderTexture = new RenderTexture(Screen.width / 2, Screen.height / 2, 0);
        lightningcam.targetTexture = renderTexture;
        lightningcam.clearFlags = CameraClearFlags.Color;

        // Once complete, render texture should be displayed
        output.texture = renderTexture;
        output.enabled = true;

        // Create lightning between the two UI images
        lightning2D = new Lightning2D(maincam, lightningBoltPrefab);
        lightning2D.SetPathFromUI(new GameObject[] { img1.gameObject, img2.gameObject });
    }

    void OnDestroy()
    {
        if (renderTexture != null)
            Destroy(renderTexture);
    }
}
