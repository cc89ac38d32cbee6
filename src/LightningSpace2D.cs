/*
 * Hosts Lightning2D bolts and shows them through a RawImage overlay. A second camera renders into
 * a half-resolution transparent RenderTexture that InitSpace creates on the first Create, and the
 * RawImage stays hidden until then. Each bolt removes itself from the list through
 * OnLightningDestoyed when destroyed, and OnDestroy clears all bolts and releases the texture.
 */
using DigitalRuby.ThunderAndLightning;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LightningSpace2D : MonoBehaviour
{
    public Camera maincam;
    public Camera lightningcam;
    public RawImage output;
    public LightningBoltPathScript lightningBoltPrefab;

    private RenderTexture renderTexture;
    private List<Lightning2D> lightnings = new List<Lightning2D>();


    private void Awake()
    {
        // 배경을 투명하게 출력할 수 있도록 cam2 카메라의 clear flags 수정
        lightningcam.clearFlags = CameraClearFlags.Nothing;

        output.enabled = false;

        // Falls back to the camera tagged MainCamera; Create passes this camera to every bolt for
        // point conversion.
        if (maincam == null)
        {
            GameObject mainCameraObject = GameObject.FindWithTag("MainCamera");
            maincam = mainCameraObject.GetComponent<Camera>();
        }
    }

    public Lightning2D Create(params GameObject[] path)
    {
        // An empty or null path creates nothing and returns null.
        if (path == null || path.Length ==0)
        {
            return null;
        }


        if (renderTexture == null)
        {
            InitSpace();
        }

        Lightning2D lightning = new Lightning2D(maincam, lightningBoltPrefab, OnLightningDestoyed);
        lightning.SetPathFromUI(path);
        lightnings.Add(lightning);

        return lightning;
    }

    /// <summary>
    /// Copies into a queue first because each Destroy calls OnLightningDestoyed, which removes from
    /// lightnings, and changing a List while a foreach runs over it throws.
    /// </summary>
    public void Clear()
    {
        if (lightnings.Count == 0)
        {
            return;
        }
        Queue<Lightning2D> lightningQueue = new Queue<Lightning2D>();
        foreach (Lightning2D item in lightnings)
        {
            lightningQueue.Enqueue(item);
        }

        while (lightningQueue.Count > 0)
        {
            Lightning2D item = lightningQueue.Dequeue();
            item.Destroy();
        }
    }

    /// <summary>
    /// E.g. a 1920×1080 screen gives a 960×540 texture; point filtering and a fully transparent
    /// clear colour let the RawImage overlay the scene.
    /// </summary>
    private void InitSpace()
    {
        // 작은 사이즈의 렌더 텍스쳐 생성. 렌더 텍스쳐는 잠시 뒤에 cam2와 연결
        renderTexture = new RenderTexture(Screen.width / 2, Screen.height / 2, 0);
        renderTexture.filterMode = FilterMode.Point;
        lightningcam.targetTexture = renderTexture;
        lightningcam.clearFlags = CameraClearFlags.SolidColor;
        lightningcam.backgroundColor = new Color(0f, 0f, 0f, 0f);

        output.texture = renderTexture;
        output.enabled = true;
    }

    private void OnLightningDestoyed(Lightning2D lightning)
    {
        lightnings.Remove(lightning);
    }

    private void OnDestroy()
    {
        Clear();
        if (renderTexture != null)
            Destroy(renderTexture);
    }
}
