/*
 * Empty component: its Start and Update hooks do nothing.
 */
using UnityEngine;

public class OtherHandUI : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
