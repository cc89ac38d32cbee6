/*
 * Wraps one LightningBoltPathScript instance that draws a bolt through the positions of UI
 * objects. SetPathFromUI converts each object's RectTransform position to a world point through
 * the given camera, creates an empty GameObject there, parents the points under the bolt and
 * assigns them as its path. The bolt is instantiated lazily on the first path, Color tints it, and
 * Show and Hide toggle the script. Destroy removes the bolt and notifies the owner through
 * onDestroyed.
 */
using DigitalRuby.ThunderAndLightning;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Lightning2D
{
    private Camera camera;
    private LightningBoltPathScript lightningBoltPrefab;
    /// <summary>
    /// Called by Destroy so an owner can drop this instance from its list.
    /// </summary>
    private Action<Lightning2D> onDestroyed;
    private LightningBoltPathScript lightningBolt;


    public Lightning2D(Camera camera,
                   LightningBoltPathScript lightningBoltPrefab,
                   Action<Lightning2D> onDestroyed = null)
    {
        this.camera = camera;
        this.lightningBoltPrefab = lightningBoltPrefab;
        this.onDestroyed = onDestroyed;
    }

    private Color _color = Color.blue;
    /// <summary>
    /// Stored even before a bolt exists; SetPathFromUI applies it when a path is set.
    /// </summary>
    public Color Color
    {
        get { return _color; }
        set
        {
            _color = value;
            if (lightningBolt != null)
            {
                lightningBolt.GlowTintColor = _color;  
            }
        }
    }

    /// <summary>
    /// If any object lacks a RectTransform, the points made so far are destroyed and the existing
    /// bolt and path stay as they were.
    /// </summary>
    public void SetPathFromUI(params GameObject[] uiComponents)
    {
        // create a point for each UI component
        List<GameObject> path = new List<GameObject>();

        foreach (GameObject uiComponent in uiComponents)
        {
            RectTransform rectTransform = uiComponent.GetComponent<RectTransform>();

            if (rectTransform == null)
            {
                Debug.Log("rect t not found");
                foreach (GameObject item in path)
                {
                    GameObject.Destroy(item);
                }
                path.Clear();
                path = null;

                return;
            }

            GameObject point = new GameObject("dummy");

            // The RectTransform position is treated as a screen position, with z cleared before
            // and after conversion so every point lies on the z = 0 plane.
            Vector3 screenPos = rectTransform.position;
            screenPos.z = 0;

            Vector3 worldPos = camera.ScreenToWorldPoint(screenPos) ;
            worldPos.z = 0;
            point.transform.position = worldPos;
            path.Add(point);
        }

        if (lightningBolt == null)
        {
            lightningBolt = MonoBehaviour.Instantiate<LightningBoltPathScript>(lightningBoltPrefab);
            lightningBolt.name = "Lightning Bolt";

            // The bolt is put on the "Lightning" layer.
            lightningBolt.gameObject.layer = LayerMask.NameToLayer("Lightning");
            lightningBolt.Camera = camera;

        }
        

        // move all points into lightning bolt game object            
        foreach (GameObject point in path)
        {
            point.transform.SetParent(lightningBolt.transform);
        }

        // assign points to lightning bolt path
        lightningBolt.LightningPath = path;


        // tint the lightning
        lightningBolt.GlowTintColor = Color;

        return;
    }

    public void Show()
    {
        if (lightningBolt != null)
        {
            lightningBolt.enabled = true;
        }
    }

    public void Hide()
    {
        if (lightningBolt != null)
        {
            lightningBolt.enabled = false;
        }
    }


    public bool IsDestroyed { get; private set; }

    /// <summary>
    /// The callback fires only when a bolt existed; IsDestroyed becomes true either way.
    /// </summary>
    public void Destroy()
    {
        if (lightningBolt != null)
        {
            GameObject.Destroy(lightningBolt.gameObject);
            if (onDestroyed != null)
            {
                onDestroyed(this);
            }
            lightningBolt = null;
        }

        IsDestroyed = true;
    }


}
