/*
 * Logs JsonUtility output for nested serializable classes. Start serializes the three-level XX1,
 * XX2, XX3 chain with x = 1. Test1 serializes a generic Level1<int> and then parses the json field
 * into Level1<Level2<int>>.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class testJsonUtil : MonoBehaviour
{
  string json = @"{
  ""x"": {
    ""x"": 1
  }
}";
  void Start()
  {
    var t1 = new XX1();
    t1.xx2 = new XX2();
    t1.xx2.xx3 = new XX3();
    t1.xx2.xx3.x = 1;
    // This local hides the json field of the class.
    var json = JsonUtility.ToJson(t1);
    Debug.Log(json);
  }

  void Test1()
  {
    var level = new Level1<int>();
    level.x = new Level2<int>();
    level.x.x = 1;

    var json = JsonUtility.ToJson(level);
    Debug.Log(json);

    // this.json reads the class field, not the local above.
    var level1 = JsonUtility.FromJson<Level1<Level2<int>>>(this.json);
    Debug.Log(level1.x.x);
  }

  [Serializable]
  class XX1
  {
    public XX2 xx2;
  }

  [Serializable]
  class XX2
  {
    public XX3 xx3;
  }

  [Serializable]
  class XX3
  {
    public int x;
  }

  [Serializable]
  class Level1<T>
  {
    public Level2<T> x;
  }

  [Serializable]
  class Level2<T>
  {
    public T x;
  }
}
