/*
 * Returns to the start scene on "top" and hides this screen.
 */
using UnityEngine;

public class OtherMng : MonoBehaviour
{
    public void MenuCtr(string type)
    {
        SoundMng.mng.Click.Play();
        if(type == "top")
        {
            UiMng.mng.StartScene.SetActive(true);
            gameObject.SetActive(false);
        }
    }
}
