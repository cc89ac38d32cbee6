/*
 * Destroys its own game object in Awake, so none of its fields take effect at run time.
 */
using UnityEngine;
using UnityEngine.UI;

using static RESTHub;


public class MenuSceneDEVUI : MonoBehaviour
{
    public MenuSceneDEV MenuSceneDEV;

    public Text socketUrlText;
    public InputField socketUrlInputField;

    public Canvas menuCanvas;
    public Canvas configCanvas;


    MenuSceneUI_TabLayout tabLayout;

    // Use this for initialization
    void Awake()
    {
        Destroy(this.gameObject);
    }
}
