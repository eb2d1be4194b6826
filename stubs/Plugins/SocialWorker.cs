// Stand-in for the SocialWorker plug-in (the phone's share sheet): prints the message and the image path.
using System;
using UnityEngine;

namespace SWorker
{
    public static class SocialWorker
    {
        public static void CreateChooser(string message, string imagePath, Action onResult)
        {
            Debug.Log("[Share] " + message + "\n[Share] image " + imagePath);
        }
    }
}
