/*
 * Component whose Sync method does nothing.
 */
using UnityEngine;


public class test_api999k : MonoBehaviour
{
    public void Sync()
    {
    }
}
