// Stand-in for the VAMP rewarded-video ad SDK: load makes an ad ready at once and tells the listeners;
// show, when one is ready, plays it to the end (VAMPDidComplete, then VAMPDidClose). No video is shown.
using UnityEngine;

public static class VAMPUnitySDK
{
    public interface IVAMPListener
    {
        void VAMPDidReceive(string placementId, string adnwName);
        void VAMPDidComplete(string placementId, string adnwName);
        void VAMPDidClose(string placementId, string adnwName);
    }

    public interface IVAMPAdvancedListener
    {
        void VAMPLoadStart(string placementId, string adnwName);
        void VAMPLoadResult(string placementId, bool success, string adnwName, string message);
    }

    public enum VAMPError { UNKNOWN }

    const string Network = "StandIn";
    static string placement;
    static IVAMPListener listener;
    static IVAMPAdvancedListener advancedListener;
    static bool ready;

    public static void initialize(string placementId)
    {
        placement = placementId;
    }

    public static void setVAMPListener(IVAMPListener l)
    {
        listener = l;
    }

    public static void setAdvancedListener(IVAMPAdvancedListener l)
    {
        advancedListener = l;
    }

    public static void load()
    {
        advancedListener?.VAMPLoadStart(placement, Network);
        ready = true;
        advancedListener?.VAMPLoadResult(placement, true, Network, "loaded");
        listener?.VAMPDidReceive(placement, Network);
    }

    public static bool isReady()
    {
        return ready;
    }

    public static void show()
    {
        if (!ready)
        {
            Debug.Log("[VAMP] no video ready");
            return;
        }
        ready = false;
        Debug.Log("[VAMP] video played");
        listener?.VAMPDidComplete(placement, Network);
        listener?.VAMPDidClose(placement, Network);
    }
}
