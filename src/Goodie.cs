/*
 * Opens the Android app-details settings page for this app through the JNI bridge, with any
 * exception logged instead of thrown, including calls made off Android.
 */
using UnityEngine;

public static class Goodie
{
  public static void OpenNativeAppSettings()
  {
    try
    {
      // Each using block disposes its Java reference once the call returns.
      using (var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
      {
        using (var currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
        {
          var packageName = currentActivity.Call<string>("getPackageName");

          using (var uriClass = new AndroidJavaClass("android.net.Uri"))
          {
            // Builds a package URI from this app's package name, which the settings intent uses to
            // pick the app.
            using (var uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null))
            {
              using (var intentObject = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject))
              {
                intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000);
                currentActivity.Call("startActivity", intentObject);
              }
            }
          }

        }
      }
    }
    catch (System.Exception ex)
    {
      Debug.LogException(ex);
    }
  }
}
