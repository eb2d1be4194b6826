// Stand-in for the AD-Generation (ADG) ad network plug-in: banner (ADGUnitySDK_BN), rectangle (ADGUnitySDK_RC)
// and interstitial (ADGUnitySDK_IS). No ads: each call prints a line; a load answers ADGReceiveAd, a shown
// interstitial ADGInterstitialClose, sent on the next frame to the object named MessageObjName.
using System.Collections;
using UnityEngine;

public class ADGView<T>
{
    public static string AndroidLocationID, IOSLocationID, AdType, Horizontal, Vertical, MessageObjName;
    public static float Scale, X, Y;
    public static int Width, Height;
    public static bool IsIOSEasyPosition, IsExpandFrame, Hidden;

    public static void initADG()
    {
        Debug.Log("[ADG] " + typeof(T).Name + " initADG");
        loadADG();
    }

    public static void loadADG()
    {
        Debug.Log("[ADG] " + typeof(T).Name + " loadADG");
        ADGMessage.Send(MessageObjName, "ADGReceiveAd", AndroidLocationID);
    }

    public static void showADG()
    {
        Debug.Log("[ADG] " + typeof(T).Name + " showADG");
    }

    public static void hideADG()
    {
        Debug.Log("[ADG] " + typeof(T).Name + " hideADG");
    }
}

public class ADGUnitySDK_BN : ADGView<ADGUnitySDK_BN>
{
}

public class ADGUnitySDK_RC : ADGView<ADGUnitySDK_RC>
{
}

public static class ADGUnitySDK_IS
{
    public static string AndroidInterLocationID, IOSInterLocationID, MessageObjName;
    public static int BackgroundType, CloseButtonType, Span;
    public static bool IsPercentage, IsPreventAccidentClick, IsInterstitialFullScreen;
    static bool initialized;

    public static void initInterADG()
    {
        Debug.Log("[ADG] ADGUnitySDK_IS initInterADG");
        initialized = true;
    }

    public static bool canCallADG()
    {
        return initialized;
    }

    public static void loadInterADG()
    {
        Debug.Log("[ADG] ADGUnitySDK_IS loadInterADG");
        ADGMessage.Send(MessageObjName, "ADGReceiveAd", AndroidInterLocationID);
    }

    public static void showInterADG()
    {
        Debug.Log("[ADG] ADGUnitySDK_IS showInterADG");
        ADGMessage.Send(MessageObjName, "ADGInterstitialClose", AndroidInterLocationID);
    }
}

static class ADGMessage
{
    public static void Send(string objName, string method, string msg)
    {
        GameObject target = GameObject.Find(objName);
        target?.GetComponent<MonoBehaviour>().StartCoroutine(NextFrame(target, method, msg));
    }

    static IEnumerator NextFrame(GameObject target, string method, string msg)
    {
        yield return null;
        target.SendMessage(method, msg);
    }
}
