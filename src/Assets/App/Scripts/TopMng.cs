using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TopMng : MonoBehaviour
{
    public Image Caption;
    public GameObject LoadingObj;
    public Image[] FootStamps;
    public GameObject StartBtnObj;
    public GameObject BottomObj;
    public Text UserInfo;
    public GameObject[] AlertContents;

    public void Init()
    {
        Caption.enabled = false;
        UserInfo.enabled = false;
        UserInfo.text = "Ver  " + Application.version + "\n";
        UserInfo.enabled = true;
        var rnd = Random.Range(0, DataMng.mng.CaptionImg.Count);
        Caption.sprite = DataMng.mng.CaptionImg[rnd];
        Caption.SetNativeSize();
        Caption.enabled = true;

        Color32 col = this.gameObject.GetComponent<Image>().color;
        col.a = 255;
        this.gameObject.GetComponent<Image>().color = col;
        StartBtnObj.SetActive(false);
        BottomObj.SetActive(true);
        LoadingObj.SetActive(true);
        UiMng.mng.AlertObj.SetActive(false);
        this.gameObject.SetActive(true);
        StartCoroutine("LoadingFootStampControl");
    }

    void Update()
    {
        UserInfo.text = "Ver  " + Application.version + "\nUID  " + CmnMng.UUID;
    }

    IEnumerator LoadingFootStampControl()
    {
        while (true)
        {
            FootStamps[0].enabled = false;
            FootStamps[1].enabled = false;
            FootStamps[2].enabled = false;
            yield return new WaitForSeconds(.6f);
            FootStamps[0].enabled = true;
            yield return new WaitForSeconds(.6f);
            FootStamps[1].enabled = true;
            yield return new WaitForSeconds(.6f);
            FootStamps[2].enabled = true;
            yield return new WaitForSeconds(.6f);
        }
    }

    IEnumerator ChangeStart()
    {
        yield return new WaitForSeconds(1);
        StopCoroutine("LoadingFootStampControl");
        LoadingObj.SetActive(false);
        SoundMng.mng.MainBgm.Play();
        yield return new WaitForSeconds(.7f);
        StartBtnObj.SetActive(true);
    }

    public void MenuCtr(string type)
    {
        SoundMng.mng.Click.Play();

        if (type == "privacy")
        {
            Application.OpenURL("https://studio.example/appli/privacy/jp/");
        }
        else if (type == "contact")
        {
            string platform = string.Empty;
#if UNITY_IOS
            platform = "iOS";
#elif UNITY_ANDROID
            platform = "Android";
#endif
            var subject = System.Uri.EscapeDataString("〇〇を探せだよ！_" + platform + "_" + Application.version);
            var body = System.Uri.EscapeDataString("\n\nUID:" + CmnMng.UUID);
            Application.OpenURL("mailto:" + "info@studio.example" + "?subject=" + subject + "&body=" + body);
        }
        else if (type == "start")
        {
            StartCoroutine("DisableScene");
        }
        else if (type == "update")
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                storeManager.showStoreWithProduct("APP_STORE_APP_ID");
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID");
            }
            else
            {
                Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID");
            }
        }
        else if (type == "retry")
        {
            HideAlert();
            DataMng.mng.StartCoroutine("PropertyCheck");
        }
    }

    IEnumerator DisableScene()
    {
        StartBtnObj.SetActive(false);
        BottomObj.SetActive(false);
        UserInfo.enabled = false;
        UiMng.mng.StartScene.GetComponent<StartMng>().Init();
        yield return new WaitForSeconds(.7f);

        Caption.enabled = false;
        iTween.ValueTo(this.gameObject, iTween.Hash("from", 255, "to", 0, "time", 1.0, "onupdatetarget", this.gameObject, "onupdate", "ChangeColor", "oncompletetarget", this.gameObject, "oncomplete", "DisableEnd", "easeType", "linear"));
    }

    void DisableEnd()
    {
        this.gameObject.SetActive(false);
    }

    public void ChangeColor(float trans)
    {
        Color32 col = this.gameObject.GetComponent<Image>().color;
        col.a = (byte)trans;
        this.gameObject.GetComponent<Image>().color = col;
    }

    IEnumerator ShowAlert(int no)
    {
        yield return new WaitForSeconds(1);
        AlertContents[no].SetActive(true);
        UiMng.mng.AlertObj.SetActive(true);
    }

    public void HideAlert()
    {
        for (int i = 0; i < AlertContents.Length; i++)
        {
            AlertContents[i].SetActive(false);
        }
        UiMng.mng.AlertObj.SetActive(false);
    }
}
