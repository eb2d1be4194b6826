/*
 * Drives a full-screen cover: on enable it makes its Image opaque and shows a random caption
 * sprite from DataMng.mng.CaptionImg. MenuCtr("close") swaps the screen behind it, game back to
 * select or create back to user, and hides alerts. It then starts DisableCtr, which waits one
 * second, hides the caption and fades the alpha from 255 to 0 over one second. iTween calls
 * ChangeColor on each step and finally DisableEnd, which deactivates the cover.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CoverMng : MonoBehaviour {

    [SerializeField] public Image Caption;

    // アラート
    public GameObject[] AlertContents;

    void OnEnable () {
        Caption.enabled = false;
        Color32 tempColor = GetComponent<Image>().color;
        tempColor.a = 255;
        GetComponent<Image>().color = tempColor;
        // Random.Range with ints excludes the upper bound, so the index runs from 0 to Count-1.
        // CaptionImg needs at least one sprite, and DataMng.mng must already be set by
        // DataMng.Init.
        int SetIndex = UnityEngine.Random.Range(0, DataMng.mng.CaptionImg.Count);
        Caption.sprite = DataMng.mng.CaptionImg[ SetIndex ];
        Caption.SetNativeSize();
        Caption.enabled = true;
    }

    public void MenuCtr( string type )
    {
        // Any type other than "close" does nothing.
        if ( type == "close" )
        {
            if ( UiMng.mng.GameScene.activeSelf ) {
                UiMng.mng.SelectScene.SetActive(true);
                UiMng.mng.GameScene.SetActive(false);
            }
            else if ( UiMng.mng.CreateScene.activeSelf ) {
                UiMng.mng.UserScene.SetActive(true);
                UiMng.mng.CreateScene.SetActive(false);
            }
            HideAlert();
            StartCoroutine("DisableCtr");
        }
    }

    // 画面遷移
    IEnumerator DisableCtr()
    {
        yield return new WaitForSeconds( 1f );

        Caption.enabled = false;

        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", 255,
            "to", 0,
            "time", 1.0,
            "onupdatetarget", this.gameObject,
            "onupdate", "ChangeColor",
            "oncompletetarget", this.gameObject,
            "oncomplete", "DisableEnd",
            "easeType", "linear"
        ));
    }

    void DisableEnd()
    {
        this.gameObject.SetActive(false);
    }
    public void ChangeColor( float trans )
    {
        Color32 tempColor = GetComponent<Image>().color;
        // The float from iTween is truncated to a byte, e.g. 127.9 gives alpha 127.
        tempColor.a = (byte)trans;
        GetComponent<Image>().color = tempColor;
    }

    /// <summary>
    /// アラート表示
    /// </summary>
    IEnumerator ShowAlert(int no)
    {
        // no must be a valid AlertContents index; the alert appears one second after the coroutine
        // starts.
        yield return new WaitForSeconds(1f);
        AlertContents[no].SetActive(true);
        UiMng.mng.AlertObj.SetActive(true);
    }
    /// <summary>
    /// アラート非表示
    /// </summary>
    public void HideAlert()
    {
        for ( int i = 0; i < AlertContents.Length; i++ )
        {
            AlertContents[i].SetActive(false);
        }
        UiMng.mng.AlertObj.SetActive(false);
    }
}
