// Stand-in for the Google Analytics plug-in component: nothing is sent; each call prints a line.
using UnityEngine;

public class CGoogleAnalytics : MonoBehaviour
{
    public string appversion, appname;

    public CGoogleAnalytics analytics { get { return this; } }

    public void TrackSession(bool start)
    {
        Debug.Log("[Analytics] session " + (start ? "start" : "end"));
    }

    public void TrackAppview(string screen)
    {
        Debug.Log("[Analytics] appview " + screen);
    }
}
