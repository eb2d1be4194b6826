/*
 * Shows one question card and opens the matching screen when tapped. Init colors and labels the
 * card by qType and turns good and bad votes into a fill amount and a score from 0 to 5. In the
 * user scene the card shows either the play count and rating or a draft marker, depending on flag;
 * in the select scene flag controls only the clear mark. OnClick opens the create scene in "Edit"
 * or "Check" mode, or sets GmMng's statics and loads the question into the game scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlctObjMng : MonoBehaviour
{
    public Image Background;
    public Color32[] BackColors;
    public GameObject IndexText;
    public Sprite[] IndexImage;
    public GameObject Charactor;
    public Text PlayText;
    public GameObject ReviewObj;
    public Image ReviewImage;
    public Text ReviewText;
    public Image ClearText;
    public GameObject DraftObj;
    public int qType;
    public string qID;
    public int playCnt, goodCnt, badCnt;

    public void Init(bool flag)
    {
        Background.color = BackColors[qType];
        IndexText.GetComponent<Image>().sprite = IndexImage[qType];
        IndexText.GetComponent<Image>().SetNativeSize();
        Charactor.GetComponent<Image>().sprite = DataMng.findObjImg[qType];
        float posRate = 0f;
        // With no votes the rating stays 0 and avoids dividing by zero.
        if (goodCnt + badCnt > 0)
        {
            posRate = (float)goodCnt / (goodCnt + badCnt);
            if (posRate < 0)
            {
                posRate = 0;
            }
        }
        ReviewImage.fillAmount = posRate;
        // The ratio times 5, with one decimal: 4 good and 1 bad give 0.8 and "4.0".
        ReviewText.text = (posRate * 10f / 2f).ToString("F1");
        if (UiMng.mng.UserScene.activeSelf)
        {
            PlayText.text = "プレイ  " + playCnt + " 回";
            PlayText.enabled = !flag;
            ReviewObj.SetActive(!flag);
            ReviewText.enabled = !flag;
            DraftObj.SetActive(flag);
        }
        else if(UiMng.mng.SelectScene.activeSelf)
        {
            ClearText.enabled = flag;
        }
    }

    public void OnClick()
    {
        UiMng.mng.CoverObj.SetActive(true);
        if (UiMng.mng.UserScene.activeSelf)
        {
            SoundMng.mng.Click.Play();
            CreateMng.qType = qType;
            CreateMng.qID = qID;
            // The draft marker set by Init(flag) in the user scene chooses the mode: a visible
            // draft opens "Edit", otherwise "Check".
            if (DraftObj.activeSelf)
            {
                CreateMng.mode = "Edit";    //編集中モードに入る
            }
            else
            {
                CreateMng.mode = "Check";   //確認モードに入る
            }
            UiMng.mng.CreateScene.SetActive(true);
            UiMng.mng.UserScene.SetActive(false);
        }
        else if (UiMng.mng.SelectScene.activeSelf && !UiMng.mng.AlertObj.activeSelf)
        {
            // Taps are ignored while the alert is open. Otherwise GmMng gets this card's data,
            // including its ClearText for marking a later clear.
            SoundMng.mng.Click.Play();
            GmMng.slctObjMng = this;
            GmMng.qType = qType;
            GmMng.qID = qID;
            GmMng.SlctClearText = ClearText;
            DatabaseMng.mng.GetQuestionData("Select", qID);
            UiMng.mng.GameScene.SetActive(true);
            UiMng.mng.SelectScene.SetActive(false);
        }
    }
}
