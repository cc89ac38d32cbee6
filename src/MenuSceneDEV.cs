/*
 * Removes its own game object as soon as it awakes.
 */
using UnityEngine;

public class MenuSceneDEV : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
        Destroy(this.gameObject);
    }
}
