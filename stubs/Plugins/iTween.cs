// Stand-in for the iTween animation plug-in: ValueTo and RotateTo run as an iTween component on the target,
// one step a frame, sending onupdate / oncomplete by name; the component goes when the tween ends.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum LoopType { none, loop }

    Hashtable args;
    float from, to, time, elapsed;
    bool rotate;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (int i = 0; i < args.Length; i += 2)
        {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Convert.ToSingle(args["from"]), Convert.ToSingle(args["to"]), false);
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, args, target.transform.eulerAngles.z, Convert.ToSingle(args["z"]), true);
    }

    static void Launch(GameObject target, Hashtable args, float from, float to, bool rotate)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.args = args;
        tween.from = from;
        tween.to = to;
        tween.rotate = rotate;
        // A missing time gives 0 and the tween ends on its first frame, while iTween's default
        // time is 1 s.
        tween.time = Convert.ToSingle(args["time"]);
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float progress = time > 0 ? Math.Min(1f, elapsed / time) : 1f;
        // The value moves linearly whatever easetype is given and any delay is ignored, unlike
        // iTween, which eases (easeOutExpo by default) and honours delay.
        float value = from + (to - from) * progress;
        if (rotate)
        {
            Vector3 angles = transform.eulerAngles;
            angles.z = value;
            transform.eulerAngles = angles;
        }
        else
        {
            Send("onupdate", "onupdatetarget", value);
        }
        if (progress >= 1f)
        {
            if (args["looptype"] is LoopType loop && loop == LoopType.loop)
            {
                elapsed = 0;
                return;
            }
            Destroy(this);
            Send("oncomplete", "oncompletetarget", null);
        }
    }

    void Send(string method, string target, object value)
    {
        if (args[method] is string name)
        {
            ((args[target] as GameObject) ?? gameObject).SendMessage(name, value);
        }
    }
}
