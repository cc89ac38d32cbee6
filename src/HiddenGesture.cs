/*
 * Destroys its own GameObject on Awake, along with every child.
 */
using UnityEngine;
using UnityEngine.UI;

public class HiddenGesture : MonoBehaviour
{
  void Awake()
  {
    Destroy(gameObject);
  }
}
