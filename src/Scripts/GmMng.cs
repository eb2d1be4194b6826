/*
 * Runs one attempt at a find-the-piece puzzle. CharaObjCreate is called once per placed piece and
 * adds an answer button over the piece whose index matches the answer index; CreateEnd then builds
 * the target preview, hint strips and ID label and calls Init. A tap reaches StageCtr through
 * ObjMng, which draws a marker and records whether the answer was hit. The "find" action then
 * shows the result, storing the play state and review votes through DataMng. The static qID,
 * qType, slctObjMng and SlctClearText must be set by the select screen before the game scene
 * starts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SWorker;

public class GmMng : MonoBehaviour
{
    public GameObject[] TitleObjs;
    public Text IdText;
    public GameObject FindObj, FindImage, GmButtons;
    public Button HintButton, FindButton;
    public Image HintStrike, FindStrike;
    public RectTransform AnswerCircle;
    /// <summary>
    /// The single tap marker on screen; StageCtr and Init destroy it before anything else, so at
    /// most one is shown.
    /// </summary>
    RectTransform answerCircle;
    public GameObject ObjLocate;
    public RectTransform CreateChara, AnswerButton;
    /// <summary>
    /// Every piece and answer button made by CharaObjCreate; the "back" action destroys each entry.
    /// </summary>
    public List<GameObject> createCharaObj = new List<GameObject>();
    /// <summary>
    /// Set only when CharaObjCreate meets the answer index, and read by CreateEnd, so that index
    /// must have come up before CreateEnd runs.
    /// </summary>
    GameObject answerObj;
    public GameObject HintObj;
    public RectTransform[] HintRects;

    /// <summary>
    /// True only when the latest tap hit the answer button; Init resets it and ShowResult reads it.
    /// </summary>
    bool findFlag;

    /// <summary>
    /// qType indexes TitleObjs, DataMng.findObjImg and DataMng.charaName, so it must be valid for
    /// all three.
    /// </summary>
    public static int StgNo, qType;
    public static string qID;
    public static SlctObjMng slctObjMng;

    public GameObject ResutlObj;
    public Image[] ResutIndexes;
    public Button[] ResultReviewBtns;
    public Text[] ResultReviewText;
    /// <summary>
    /// Clear mark on the select-list card that opened this question; ShowResult enables it after a
    /// clear.
    /// </summary>
    public static Image SlctClearText;

    bool playFlag, reviewFlag;

    /// <summary>
    /// Resets the board for another attempt without rebuilding pieces: hides the result, shows this
    /// type's title, disables Find until a tap, and enables Hint only when NoAdsFlag is set or
    /// VAMPUnitySDK.isReady() returns true.
    /// </summary>
    public void Init(bool retry)
    {
        ResutlObj.SetActive(false);

        TitleObjs[qType].SetActive(true);
        if(answerCircle != null)
        {
            Destroy(answerCircle.gameObject);
        }
        findFlag = false;
        HintObj.SetActive(false);
        HintButton.interactable = false;
        HintStrike.enabled = true;
        FindObj.SetActive(true);
        FindButton.interactable = false;
        FindStrike.enabled = true;
        if (DataMng.NoAdsFlag || VAMPUnitySDK.isReady())
        {
            HintButton.interactable = true;
            HintStrike.enabled = false;
        }
        GmButtons.SetActive(true);

        if (!retry)
        {
            // The coroutine runs on DataMng.mng, so it keeps running even if this object is
            // deactivated; a retry skips it.
            DataMng.mng.StartCoroutine("CaptureScreenShot", 2f);
        }
    }

    /// <summary>
    /// cnt is this piece's index and ano the answer's index; tab, cno, size, angle and reverse are
    /// handed to ObjMng.Init, which sets the sprite, size, rotation and mirroring before the piece
    /// is parented.
    /// </summary>
    public void CharaObjCreate(int cnt, int ano, int tab, int cno, int size, int angle, int reverse, float x, float y)
    {
        RectTransform rect = Instantiate(CreateChara);
        rect.GetComponent<ObjMng>().tab = tab;
        rect.GetComponent<ObjMng>().cno = cno;
        rect.GetComponent<ObjMng>().size = size;
        rect.GetComponent<ObjMng>().angle = angle;
        rect.GetComponent<ObjMng>().reverse = reverse;
        rect.GetComponent<ObjMng>().Init();
        rect.SetParent(ObjLocate.transform, false);
        rect.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
        rect.GetComponent<ObjMng>().border.SetActive(false);
        // Pieces have no border and a disabled Button, so they are never selected here.
        rect.GetComponent<Button>().interactable = false;
        createCharaObj.Add(rect.gameObject);

        // Only the matching piece gets an answer button, built from the same values and placed at
        // the same position.
        if(cnt == ano)
        {
            RectTransform answer = Instantiate(AnswerButton);
            answer.name = "AnswerObj";
            answer.GetComponent<ObjMng>().answer = true;
            answer.GetComponent<ObjMng>().tab = tab;
            answer.GetComponent<ObjMng>().cno = cno;
            answer.GetComponent<ObjMng>().size = size;
            answer.GetComponent<ObjMng>().angle = angle;
            answer.GetComponent<ObjMng>().reverse = reverse;
            answer.GetComponent<ObjMng>().Init();
            answer.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
            // The hit area copies the piece's size, but when both sides are under 50 both become
            // 50: a 30x40 piece gets a 50x50 target, while a 30x60 piece keeps 30x60.
            Vector2 charaSize = rect.GetComponent<RectTransform>().sizeDelta;
            if (Mathf.Max(charaSize.x, charaSize.y) < 50f)
            {
                if (charaSize.x < 50f)
                {
                    charaSize.x = 50f;
                }
                if (charaSize.y < 50f)
                {
                    charaSize.y = 50f;
                }
            }
            answer.GetComponent<RectTransform>().sizeDelta = charaSize;
            answer.SetParent(ObjLocate.transform, false);
            this.answerObj = answer.gameObject;
            createCharaObj.Add(answer.gameObject);
        }
    }

    /// <summary>
    /// Must run after every CharaObjCreate call, because it reads answerObj.
    /// </summary>
    public void CreateEnd()
    {
        // Types 0 to 2 show a fixed preview sprite at its own size; other types show the answer
        // piece's sprite, mirrored the same way and fitted into a box.
        if (qType < 3)
        {
            FindImage.GetComponent<Image>().sprite = DataMng.findObjImg[qType];
            FindImage.GetComponent<RectTransform>().sizeDelta = FindImage.GetComponent<Image>().sprite.rect.size;
            FindImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        }
        else
        {
            FindImage.GetComponent<Image>().sprite = DataMng.CharaImgs[qType][answerObj.GetComponent<ObjMng>().cno];
            Vector3 tempScale = FindImage.GetComponent<RectTransform>().localScale;
            tempScale.x = answerObj.GetComponent<ObjMng>().reverse;
            FindImage.GetComponent<RectTransform>().localScale = tempScale;
            // The scale makes the width 96, or the height 82 when the sprite is taller than wide:
            // a 192x100 sprite gives 0.5 and 96x50, and a 50x164 sprite gives 0.5 and 25x82.
            float support = 96f / FindImage.GetComponent<Image>().sprite.rect.width;
            if (FindImage.GetComponent<Image>().sprite.rect.height > FindImage.GetComponent<Image>().sprite.rect.width)
            {
                support = 82f / FindImage.GetComponent<Image>().sprite.rect.height;
            }
            Vector2 tempSize = new Vector2(FindImage.GetComponent<Image>().sprite.rect.width * support, FindImage.GetComponent<Image>().sprite.rect.height * support);
            FindImage.GetComponent<RectTransform>().sizeDelta = tempSize;
            Vector2 tempAnchored = new Vector2(0, 0);
            // X and Y are half the leftover space in a 100x86 area. A pivot on the bottom or left
            // edge shifts the image by minus that amount, a pivot on the top or right edge by
            // plus, and any other pivot leaves 0. For example, a height of 50 gives Y = 18.
            float X = (100 - FindImage.GetComponent<RectTransform>().sizeDelta.x) / 2f;
            float Y = (86 - FindImage.GetComponent<RectTransform>().sizeDelta.y) / 2f;
            if (FindImage.GetComponent<Image>().sprite.pivot.y == 0f)
            {
                tempAnchored.y = -Y;
            }
            else if (FindImage.GetComponent<Image>().sprite.pivot.y == FindImage.GetComponent<Image>().sprite.rect.height)
            {
                tempAnchored.y = Y;
            }
            if (FindImage.GetComponent<Image>().sprite.pivot.x == 0f)
            {
                tempAnchored.x = -X;
            }
            else if (FindImage.GetComponent<Image>().sprite.pivot.x == FindImage.GetComponent<Image>().sprite.rect.width)
            {
                tempAnchored.x = X;
            }
            FindImage.GetComponent<RectTransform>().anchoredPosition = tempAnchored;
        }

        //ランダムボックス表示位置及び横幅
        float minusRenge = 300f - answerObj.GetComponent<RectTransform>().anchoredPosition.y - answerObj.GetComponent<RectTransform>().sizeDelta.y / 2f - Random.Range(20, 101);
        // The two hint strips always sum to 400. The first one ends a random 20 to 100 below 300
        // minus the top of the answer: y 0, height 100 and random 50 give 300-0-50-50 = 200, so
        // each strip is 200. Results outside 0 to 400 are clamped.
        if (minusRenge < 0)
        {
            minusRenge = 0;
        }
        else if (minusRenge > 400)
        {
            minusRenge = 400;
        }
        float plusRenge = 400 - minusRenge;
        HintRects[0].sizeDelta = new Vector2(HintRects[0].sizeDelta.x, minusRenge);
        // Both strips take their width from HintRects[0].
        HintRects[1].sizeDelta = new Vector2(HintRects[0].sizeDelta.x, plusRenge);

        //問題ID表示
        string id = qID.Insert(4, " ").Insert(9, " ");
        // The two Insert calls split the ID into groups of four: "ABCDEFGHIJKL" becomes "ABCD EFGH
        // IJKL". The ID needs at least 8 characters, or the second Insert throws.
        IdText.text = "ID  " + id;

        // As the last child of ObjLocate, the answer button draws above the pieces and gets the
        // tap first.
        answerObj.transform.SetAsLastSibling();

        // Passing false takes the screenshot step once for each built puzzle.
        Init(false);
    }

    public void MenuCtr(string type)
    {
        SoundMng.mng.Click.Play();
        if(type == "hint")
        {
            // Without NoAdsFlag, the hint panel is not opened here. This branch only mutes the
            // music, sets RewardType to "hint" and calls VAMPUnitySDK.show().
            if(DataMng.NoAdsFlag)
            {
                HintObj.SetActive(true);
            }
            else
            {
                CmnMng.RewardType = "hint";
                SoundMng.mng.MainBgm.volume = 0f;
                VAMPUnitySDK.show();
            }
        }
        else if(type == "share")
        {
            string text = DataMng.charaName[qType] + "がみつからないよ！一緒に探して欲しいよ！\n"
                + "この問題のIDは " + qID + " だよ！" + DataMng.tweetCommon;
            // Once the result panel is showing, the share text changes to the second message.
            if(ResutlObj.activeSelf)
            {
                text = DataMng.charaName[qType] + "を探せだよ！\n"
                    + "この問題のIDは " + qID + " だよ！" + DataMng.tweetCommon;
            }
            SocialWorker.CreateChooser(text, DataMng.imagePath, null);
        }
        else if(type == "find")
        {
            // The Find and menu buttons hide at once, so the result can't be triggered twice; it
            // appears after 0.2 s, the same length as the marker tween.
            Invoke("ShowResult", .2f);
            GmButtons.SetActive(false);
            FindObj.SetActive(false);
        }
        else if(type == "back")
        {
            // Returns to the select scene: hides the titles, destroys the built pieces, hides the
            // ADG banner and restores the music before this object is deactivated.
            for(int i = 0; i < TitleObjs.Length; i++)
            {
                TitleObjs[i].SetActive(false);
            }
            if(createCharaObj.Count > 0)
            {
                for(int i = 0; i < createCharaObj.Count; i++)
                {
                    Destroy(createCharaObj[i]);
                }
            }

            ADGUnitySDK_RC.hideADG();
            SoundMng.mng.MainBgm.volume = 1f;
            UiMng.mng.SelectScene.SetActive(true);
            UiMng.mng.ResultScene.SetActive(false);
            gameObject.SetActive(false);
        }
        else if (type == "retry")
        {
            // The pieces stay in place; Init(true) only clears the marker and the flags.
            SoundMng.mng.MainBgm.volume = 1f;
            ADGUnitySDK_RC.hideADG();
            Init(true);
        }
    }

    public void StageCtr(string type)
    {
        if(answerCircle != null)
        {
            Destroy(answerCircle.gameObject);
        }
        // Turns the mouse position into ObjLocate coordinates by scaling with the canvas ratio and
        // subtracting half the margin around ObjLocate. For example, ratio 0.5, canvas width 640,
        // area width 600 and mouse x 200 give 100 - 20 = 80.
        Vector2 touchPos = new Vector2(
            UiMng.cvsRatio.x * Input.mousePosition.x - (UiMng.cvsSize.x - ObjLocate.GetComponent<RectTransform>().sizeDelta.x) / 2
            , UiMng.cvsRatio.y * Input.mousePosition.y - (UiMng.cvsSize.y - ObjLocate.GetComponent<RectTransform>().sizeDelta.y) / 2
            );
        // The template's position is set before Instantiate so the copy starts there.
        AnswerCircle.anchoredPosition = new Vector2(touchPos.x, touchPos.y);
        RectTransform circle = Instantiate(AnswerCircle);
        circle.SetParent(ObjLocate.transform, false);
        this.answerCircle = circle;

        SoundMng.mng.Circle.Play();
        // Over 0.2 s iTween calls ShowCircle with values from 0 to 1, which draw the marker as a
        // growing fill.
        iTween.ValueTo(this.answerCircle.gameObject, iTween.Hash("from", 0, "to", 1, "time", 0.2,
            "onupdatetarget", gameObject, "onupdate", "ShowCircle", "easeType", "linear"));

        // Any type other than "answer" counts as a miss, so the last tap before Find decides the
        // result.
        if (type == "answer")
        {
            findFlag = true;
        }
        else
        {
            findFlag = false;
        }
        
        FindButton.interactable = true;
        FindStrike.enabled = false;
    }

    void ShowCircle(float trans)
    {
        answerCircle.GetComponent<Image>().fillAmount = trans;
    }

    void ShowResult()
    {
        if (!DataMng.NoAdsFlag)
        {
            // The interstitial ad is counted out: if InstWaitCnt is 3 and the counter has reached
            // 3, the ad shows and the counter resets to 0, and later results only add 1 until it
            // reaches 3 again.
            if (CmnMng.InstCnt >= CmnMng.InstWaitCnt && CmnMng.InstReceive)
            {
                SoundMng.mng.MainBgm.volume = 0f;
                ADGUnitySDK_IS.showInterADG();
                CmnMng.InstCnt = 0;
            }
            else
            {
                CmnMng.InstCnt++;
            }
        }

        if (findFlag)
        {
            SoundMng.mng.Correct.Play();
            ResutIndexes[0].enabled = true;
            ResutIndexes[1].enabled = false;
        }
        else
        {
            SoundMng.mng.InCorrect.Play();
            ResutIndexes[0].enabled = false;
            ResutIndexes[1].enabled = true;
        }

        //プレイ状況登録
        string tempState = "play";
        // A stored "clear" is never downgraded to "play". Only the first entry for a question
        // starts PlayCntData, so each question is counted once per local dictionary.
        if (findFlag)
        {
            tempState = "clear";
            SlctClearText.enabled = true;
        }
        if(DataMng.playDict.ContainsKey(qID))
        {
            if(DataMng.playDict[qID] != "clear")
            {
                DataMng.playDict[qID] = tempState;
            }
        }
        else
        {
            DataMng.playDict.Add(qID, tempState);
            DatabaseMng.mng.StartCoroutine("PlayCntData");
        }
        DataMng.Save();

        //良し悪し
        ReviewBtnInit();

        //広告表示タイミング
        if (!DataMng.NoAdsFlag)
        {
            ADGUnitySDK_RC.showADG();
        }
        ResutlObj.SetActive(true);
    }

    /// <summary>
    /// The vote counts come from the card tapped on the select screen; this method doesn't fetch
    /// them again.
    /// </summary>
    public void ReviewBtnInit()
    {
        //ボタンを選択可能にして、人数を表示する。
        ResultReviewBtns[0].interactable = true;
        ResultReviewBtns[1].interactable = true;
        ResultReviewText[0].text = slctObjMng.goodCnt.ToString();
        ResultReviewText[1].text = slctObjMng.badCnt.ToString();
        //ローカルデータに今の問題がプレイ履歴にあるか
        string str = string.Empty;
        // TryGetValue leaves str null when the question has no vote, which matches neither branch,
        // so both buttons stay enabled.
        DataMng.reviewDict.TryGetValue(qID, out str);
        // The button for the vote already stored is disabled, so the same vote can't be sent twice
        // in a row.
        if(str == "good")
        {
            ResultReviewBtns[0].interactable = false;
        }
        else if (str == "bad")
        {
            ResultReviewBtns[1].interactable = false;
        }
    }

    /// <summary>
    /// Stores the latest vote, overwriting any earlier one. It sends "First" on the first vote for
    /// a question and "Not" after that, so DatabaseMng.ReviewCntData can tell a new vote from a
    /// changed one.
    /// </summary>
    public void ReviewBtnControl(string type)
    {
        SoundMng.mng.Click.Play();
        bool keyCheck = DataMng.reviewDict.ContainsKey(qID);
        string keyBool = "Not";
        if(keyCheck)
        {
            DataMng.reviewDict[qID] = type;
        }
        else
        {
            keyBool = "First";
            DataMng.reviewDict.Add(qID, type);
        }
        DataMng.Save();
        
        DatabaseMng.mng.ReviewCntData(type, keyBool);
    }
}
