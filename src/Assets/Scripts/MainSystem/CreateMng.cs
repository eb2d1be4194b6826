/*
 * Drives the screen where a user builds, edits and checks a "find the character" question.
 * OnEnable builds the character picker once, clears the previous layout and then either calls
 * CreateInit (Create/Edit) or asks DatabaseMng for a posted question (Check). Placed characters
 * are ObjMng instances under ObjLocate, tracked in createCharaObj, with one of them held as
 * answerObj. The static fields mode, qType, qID and slctCharaObj are shared with other screens,
 * and mode, qType and qID must be set before this object is enabled. PostContorl writes the layout
 * as JSON, either uploading it or saving it to DataMng.draftDict as a draft.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using MiniJSON;

using System;
using System.Linq;


/// <summary>
/// A MonoBehaviour whose public methods are wired to UI buttons. It keeps the create buttons'
/// interactable states in step with the selected object and the answer rule.
/// </summary>
public class CreateMng : MonoBehaviour
{
    /// <summary>
    /// Guards the one-time building of the picker buttons in OnEnable, so re-enabling the screen
    /// does not add duplicate buttons.
    /// </summary>
    bool initFlag = false;
    // Create / Edit / Check

    // -----------------------------------
    // 宣言
    // -----------------------------------

    // Title system
    public static string mode = null;
    /// <summary>
    /// One title object per question type; OnEnable shows only the one at index qType.
    /// </summary>
    public GameObject[] TitleObjs;

    // UI Objs
    public GameObject CharaSlctTabs;
    public GameObject CharaSlctObj;
    public ScrollRect SlctScrlRect;
    public GameObject[] CharaViewports;
    public GameObject[] CharaViewportConts;
    private List<Button> slctChrBtns0 = new List<Button>();
    private List<Button> slctChrBtns1 = new List<Button>();
    private List<Button> slctChrBtns2 = new List<Button>();
    private List<Button> slctChrBtns3 = new List<Button>();
    private List<Button> slctChrBtns4 = new List<Button>();
    private List<Button> slctChrBtns5 = new List<Button>();
    public RectTransform SlctCharaBtn;
    public Button[] SlctTabBtns;
    public Image[] SlctTabCovers;
    public RectTransform OpenBtnArrow;
    /// <summary>
    /// Per-tab lists of picker buttons, indexed [tab][cno], so ObjMng.tab and ObjMng.cno locate a
    /// character's button directly.
    /// </summary>
    private List<List<Button>> slctChrBtns;
    bool slctOpen = false;
    /// <summary>
    /// Collapsed and expanded heights of CharaSlctObj, used as the tween targets in OpenSelectObj.
    /// </summary>
    public static float CharaSlctObjSizeMin;
    public static float CharaSlctObjSizeMax;

    // Create Objs
    public GameObject ObjLocate;
    public RectTransform CreateChara;
    /// <summary>
    /// Static, so it can be read from other classes; it is null when nothing is selected.
    /// </summary>
    public static GameObject slctCharaObj = null;
    public List<GameObject> createCharaObj = new List<GameObject>();
    /// <summary>
    /// The placed object that is the question's answer. PostBtn is enabled only while this is set.
    /// </summary>
    private GameObject answerObj = null;

    public GameObject CreateBtns;
    public Button[] SizeBtns;
    public Image SizeNum;
    public Text SizeCntText;
    /// <summary>
    /// Size step from 1 to 10. It is applied to the selected object and also to the next character
    /// placed; the size buttons keep it in range.
    /// </summary>
    int objSize;
    public Button[] AnglBtns;
    /// <summary>
    /// isPress keeps the angle repeat running while a rotate button is held. isRepeat marks that
    /// the first, longer delay has passed.
    /// </summary>
    bool isPress = false;
    bool isRepeat = false;
    public Text LapCntText;
    public Button RvsBtn;
    public Button DelBtn;
    public GameObject AnswerBtn;
    public Button PostBtn;
    public GameObject ResetBtn;
    public GameObject DraftDelBtn;

    // Answer Check
    public static int qType = 0;
    public GameObject[] AlertContents;
    public GameObject CheckObj;
    public GameObject FindObj;
    public GameObject EditBtn;
    public GameObject ShareBtn;
    public Text IdText;
    /// <summary>
    /// Question ID. In Edit mode it is the draft key; CreateEnd shows it split into groups of four
    /// characters.
    /// </summary>
    public static string qID = null;


    // -----------------------------------
    // 処理
    // -----------------------------------

    // Create
    void OnEnable()
    {
        // キャラ選択項目initialize
        if (initFlag == false)
        {
            // Six lists, so at most six tabs can be built; CharaViewports must not be longer.
            slctChrBtns = new List<List<Button>> { slctChrBtns0, slctChrBtns1, slctChrBtns2, slctChrBtns3, slctChrBtns4, slctChrBtns5 };
            for (int tabCnt = 0; tabCnt < CharaViewports.Length; tabCnt++)
            {
                // DataMng.CharaImgs must be loaded before this first enable, with one sprite list
                // per tab.
                for (int chrCnt = 0; chrCnt < DataMng.CharaImgs[tabCnt].Count; chrCnt++)
                {
                    // パネル作成
                    RectTransform newBtnObj = Instantiate(SlctCharaBtn);
                    GameObject btnImage = newBtnObj.gameObject.transform.Find("Image").gameObject;
                    btnImage.GetComponent<Image>().sprite = DataMng.CharaImgs[tabCnt][chrCnt];
                    btnImage.GetComponent<Image>().SetNativeSize();
                    // Scales the image so that its longer side is 60. For example, sprite bounds 2
                    // x 1 give magX 30 and a 60 x 30 image.
                    float magX = 60 / Mathf.Max(btnImage.GetComponent<Image>().sprite.bounds.size.x, btnImage.GetComponent<Image>().sprite.bounds.size.y);
                    Vector2 newSize = new Vector2(btnImage.GetComponent<Image>().sprite.bounds.size.x * magX, btnImage.GetComponent<Image>().sprite.bounds.size.y * magX);
                    btnImage.GetComponent<RectTransform>().sizeDelta = newSize;
                    // Copies the loop index so that each listener captures its own value;
                    // capturing chrCnt itself would give every button the final loop value.
                    int chrCntCor = chrCnt;
                    // CharaSelect uses the tab that is current when the button is clicked, which
                    // is the only tab whose buttons are visible.
                    newBtnObj.GetComponent<Button>().onClick.AddListener(() => CharaSelect(chrCntCor));
                    newBtnObj.SetParent(CharaViewportConts[tabCnt].transform, false);
                    slctChrBtns[tabCnt].Add(newBtnObj.GetComponent<Button>());
                }
            }
            initFlag = true;
        }

        // Hides every title and then shows the one for this question type.
        for (int sCnt = 0; sCnt < TitleObjs.Length; sCnt++) { TitleObjs[sCnt].SetActive(false); }
        TitleObjs[qType].SetActive(true);

        // 前回の解答欄Initialize
        GameObject[] beforeCharaObjs = GameObject.FindGameObjectsWithTag("CreateObj");
        if (beforeCharaObjs.Length > 0)
        {
            for (int bCharaCnt = 0; bCharaCnt < beforeCharaObjs.Length; bCharaCnt++)
            {
                Destroy(beforeCharaObjs[bCharaCnt]);
            }
        }
        // A fresh list replaces the old one, which held references to the destroyed objects.
        createCharaObj = new List<GameObject>();

        // Check mode builds nothing here; the question is fetched by DatabaseMng.
        if (mode == "Create" || mode == "Edit") { CreateInit(); }
        else if (mode == "Check") { DatabaseMng.mng.GetQuestionData("User", qID); }
    }

    /// <summary>
    /// Resets every control to the empty-layout state. In Edit mode it then rebuilds the draft
    /// stored under qID through CharaObjCreate.
    /// </summary>
    public void CreateInit()
    {
        // IDを初期化
        IdText.text = "ID\n0000 0000 0000";
        CheckObj.SetActive(false);
        slctOpen = false;
        isPress = false;
        isRepeat = false;
        // The default size step, so a new layout starts in the middle of the 1 to 10 range.
        objSize = 5;
        SizeCntText.text = objSize.ToString();
        answerObj = null;

        for (int tabCheckCnt = 0; tabCheckCnt < slctChrBtns.Count; tabCheckCnt++)
        {
            for (int chrCheckCnt = 0; chrCheckCnt < slctChrBtns[tabCheckCnt].Count; chrCheckCnt++)
            {
                slctChrBtns[tabCheckCnt][chrCheckCnt].interactable = true;
            }
        }
        // Removes the tab covers that lock the answer tab for types below 3. ChangeTab(0) then
        // shows the first tab.
        for (int tabCnt = 0; tabCnt < SlctTabCovers.Length; tabCnt++) { SlctTabCovers[tabCnt].enabled = false; }
        ChangeTab(0);

        if (qType >= 3)
        {
            AnswerBtn.SetActive(true);
            AnswerBtn.GetComponent<Button>().interactable = false;
        }
        else { AnswerBtn.SetActive(false); }
        PostBtn.interactable = false;
        SizeBtns[0].interactable = true;
        SizeBtns[1].interactable = true;
        // Angle, order, reverse and delete buttons stay disabled until an object is selected.
        AnglBtns[0].interactable = false;
        AnglBtns[1].interactable = false;
        LapBtns[0].interactable = false;
        LapBtns[1].interactable = false;
        RvsBtn.interactable = false;
        DelBtn.interactable = false;
        HideAlert();

        CharaSlctTabs.SetActive(true);
        CharaSlctObj.SetActive(true);
        CreateBtns.SetActive(true);
        if (mode == "Create")
        {
            // Reset is disabled until an object is selected (CreateBtnControl) and again once none
            // remain (DeleteObject).
            ResetBtn.GetComponent<Button>().interactable = false;
            ResetBtn.SetActive(true);
            DraftDelBtn.SetActive(false);
        }
        else if (mode == "Edit")
        {
            // The draft JSON has "answer" (the index of the answer in "question") and a "question"
            // array of tab, cno, size, angle, reverse, x and y. PostContorl writes this format.
            string json = DataMng.draftDict[qID];
            var draftDict = Json.Deserialize(json) as Dictionary<string, object>;
            int answerFoundCnt = int.Parse(draftDict["answer"].ToString());
            // Counts the entries so that CharaObjCreate can tell which one is at the answer index.
            int questionCnt = 0;
            foreach (IDictionary question in (IList)draftDict["question"])
            {
                CharaObjCreate(questionCnt, answerFoundCnt, int.Parse(question["tab"].ToString()), int.Parse(question["cno"].ToString()), int.Parse(question["size"].ToString()), int.Parse(question["angle"].ToString()), int.Parse(question["reverse"].ToString()), float.Parse(question["x"].ToString()), float.Parse(question["y"].ToString()));
                questionCnt++;
            }
            ResetBtn.SetActive(false);
            DraftDelBtn.SetActive(true);

            // Starts the cover's DisableCtr coroutine once the draft has been rebuilt.
            UiMng.mng.CoverObj.GetComponent<CoverMng>().StartCoroutine("DisableCtr");
        }

        // adgnAD表示
        if (UiMng.hideBotFlag)
        {
            ADGUnitySDK_BN.hideADG();
            UiMng.mng.Copyright.enabled = false;
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Handles "back" and "dontsave". Back with placed objects outside Check mode opens the discard
    /// alert (index 2) instead of leaving.
    /// </summary>
    public void MenuCtr(string type)
    {
        // ボタン：戻る
        if (type == "back")
        {
            SoundMng.mng.Click.Play();
            if (createCharaObj.Count > 0 && mode != "Check") { ShowAlert(2); }
            else
            {
                UiMng.mng.UserScene.GetComponent<UserMng>().Init();
                if (UiMng.hideBotFlag && mode != "Check")
                {
                    if (!DataMng.NoAdsFlag) { ADGUnitySDK_BN.showADG(); }
                    UiMng.mng.Copyright.enabled = true;
                }
                gameObject.SetActive(false);
            }
        }
        // ボタン：破棄
        else if (type == "dontsave")
        {
            HideAlert();
            if (UiMng.hideBotFlag)
            {
                if (!DataMng.NoAdsFlag) { ADGUnitySDK_BN.showADG(); }
                UiMng.mng.Copyright.enabled = true;
            }
            UiMng.mng.UserScene.SetActive(true);
            gameObject.SetActive(false);
        }
    }

    // Objs
    public void CharaObjCreate(int cnt, int ano, int tab, int cno, int size, int angle, int reverse, float x, float y)
    {
        RectTransform newCharaObj = Instantiate(CreateChara);

        // パターン
        newCharaObj.GetComponent<ObjMng>().tab = tab;
        newCharaObj.GetComponent<ObjMng>().cno = cno;

        // 大きさ
        newCharaObj.GetComponent<ObjMng>().size = size;

        // 角度
        newCharaObj.GetComponent<ObjMng>().angle = angle;

        // 左右反転
        newCharaObj.GetComponent<ObjMng>().reverse = reverse;

        // そのほか初期化処理
        newCharaObj.GetComponent<ObjMng>().Init();

        newCharaObj.SetParent(ObjLocate.transform, false);
        // Position is set after parenting, since the anchored position is relative to ObjLocate.
        newCharaObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
        newCharaObj.GetComponent<ObjMng>().border.SetActive(false);
        // In Check mode the objects can't be clicked, so the layout can't be selected or changed.
        if (mode == "Check") { newCharaObj.GetComponent<Button>().interactable = false; }

        createCharaObj.Add(newCharaObj.gameObject);
        if (cnt == ano)
        {
            answerObj = newCharaObj.gameObject;
            // For type 3 and up, the answer's picker button is disabled so the same character
            // can't be placed again.
            if (qType >= 3) { slctChrBtns[newCharaObj.GetComponent<ObjMng>().tab][newCharaObj.GetComponent<ObjMng>().cno].interactable = false; }
            else
            {
                // For types below 3, the answer's tab is covered and another tab is shown: tab 0
                // switches to 1, any other tab to 0.
                SlctTabCovers[tab].enabled = true;
                if (tab == 0) { ChangeTab(1); }
                else { ChangeTab(0); }
            }
            PostBtn.interactable = true;
        }
    }


    // キャラ選択系の操作
    // -----------------------------------------------------------------------

    int tabNo = 0;
    int chrNo = 0;
    /// <summary>
    /// Turns off the old tab and turns on the new one. The scroll rect's viewport and content are
    /// repointed, because each tab has its own pair. The current tab's button is disabled so it
    /// can't be chosen again.
    /// </summary>
    public void ChangeTab(int no)
    {
        // 古いタブをoff、選択可能に
        SoundMng.mng.Click.Play();
        CharaViewports[tabNo].SetActive(false);
        SlctTabBtns[tabNo].interactable = true;

        // 新規タブをon、選択不可に
        tabNo = no;
        SlctScrlRect.viewport = CharaViewports[tabNo].GetComponent<RectTransform>();
        SlctScrlRect.content = CharaViewportConts[tabNo].GetComponent<RectTransform>();
        CharaViewports[tabNo].SetActive(true);
        SlctTabBtns[tabNo].interactable = false;
    }

    /// <summary>
    /// Opens or closes the picker panel with a 0.2 second tween of its height.
    /// </summary>
    public void OpenSelectObj()
    {
        SoundMng.mng.Click.Play();

        // 選択肢オープンメニューの開閉
        if (CharaSlctObj.GetComponent<iTween>() == null)
        {
            float nextSize = CharaSlctObjSizeMax;
            if (slctOpen) { nextSize = CharaSlctObjSizeMin; }
            iTween.ValueTo(CharaSlctObj,
            iTween.Hash("from", CharaSlctObj.GetComponent<RectTransform>().sizeDelta.y, "to", nextSize, "time", 0.2f,
                            "onupdatetarget", gameObject, "onupdate", "SelectObjMove",
                            "oncompletetarget", gameObject, "oncomplete", "SelectObjMoveEnd",
                            "easeType", "linear"));
        }
    }

    /// <summary>
    /// iTween calls this on each update with the tweened height. Only the height changes; the width
    /// is kept.
    /// </summary>
    private void SelectObjMove(float next)
    {
        CharaSlctObj.GetComponent<RectTransform>().sizeDelta = new Vector2(CharaSlctObj.GetComponent<RectTransform>().sizeDelta.x, next);
    }
    /// <summary>
    /// Called when the tween ends. It flips the open flag and mirrors the arrow by negating its x
    /// scale.
    /// </summary>
    private void SelectObjMoveEnd()
    {
        slctOpen = !slctOpen;
        OpenBtnArrow.localScale = new Vector3(OpenBtnArrow.localScale.x * -1, 1, 1);
    }

    // オブジェクト作成系の操作
    // -----------------------------------------------------------------------

    // オブジェクト選択
    public void ObjectSelect(GameObject obj)
    {
        if (slctCharaObj != null) { slctCharaObj.GetComponent<ObjMng>().border.SetActive(false); }

        if (obj == ObjLocate)
        {
            // In Check mode a background click only hides the border; slctCharaObj is not cleared.
            if (mode != "Check")
            {
                AnglBtns[0].interactable = false;
                AnglBtns[1].interactable = false;
                LapBtns[0].interactable = false;
                LapBtns[1].interactable = false;
                RvsBtn.interactable = false;
                DelBtn.interactable = false;
                if (qType >= 3) { AnswerBtn.GetComponent<Button>().interactable = false; }
                slctCharaObj = null;
            }
        }
        else
        {
            slctCharaObj = obj.gameObject;
            slctCharaObj.GetComponent<ObjMng>().border.SetActive(true);
            CreateBtnControl();
        }
    }

    // 作成ボタン操作可否処理
    private void CreateBtnControl()
    {
        // Size
        objSize = slctCharaObj.GetComponent<ObjMng>().size;
        SizeCntText.text = objSize.ToString();
        if (objSize == 1)
        {
            SizeBtns[0].interactable = false;
            SizeBtns[1].interactable = true;
        }
        else if (objSize == 10)
        {
            SizeBtns[0].interactable = true;
            SizeBtns[1].interactable = false;
        }
        else
        {
            SizeBtns[0].interactable = true;
            SizeBtns[1].interactable = true;
        }

        // Angle
        Vector3 anglVec = slctCharaObj.GetComponent<RectTransform>().eulerAngles;
        // Angles stay between -90 and +90, and eulerAngles reports -90 as 270. At 90 the + button
        // ([0]) is disabled; at 270 the - button ([1]) is disabled.
        if (Mathf.RoundToInt(anglVec.z) == 90)
        {
            AnglBtns[0].interactable = false;
            AnglBtns[1].interactable = true;
        }
        else if (Mathf.RoundToInt(anglVec.z) == 270)
        {
            AnglBtns[0].interactable = true;
            AnglBtns[1].interactable = false;
        }
        else
        {
            AnglBtns[0].interactable = true;
            AnglBtns[1].interactable = true;
        }

        // Hierarchy
        int nowCnt = slctCharaObj.transform.GetSiblingIndex();
        LapCntText.text = slctCharaObj.transform.GetSiblingIndex().ToString();
        // A single object can't be reordered. Otherwise [0] is disabled at the back (index 0) and
        // [1] at the front (the last index).
        if (createCharaObj.Count == 1)
        {
            LapBtns[0].interactable = false;
            LapBtns[1].interactable = false;
        }
        else if (nowCnt == 0)
        {
            LapBtns[0].interactable = false;
            LapBtns[1].interactable = true;
        }
        else if (nowCnt == createCharaObj.Count - 1)
        {
            LapBtns[0].interactable = true;
            LapBtns[1].interactable = false;
        }
        else
        {
            LapBtns[0].interactable = true;
            LapBtns[1].interactable = true;
        }

        // LorR
        RvsBtn.interactable = true;

        // Delete
        DelBtn.interactable = true;

        // Reset
        ResetBtn.GetComponent<Button>().interactable = true;

        // Change Answer
        if (qType < 3) { }
        else
        {
            // The selection may be the answer only when no other placed object has the same
            // character, it is from tab qType, and it is not already the answer. For example, two
            // copies of cno 4 on tab 3 block both copies.
            bool sameSlct = true;
            GameObject[] sameCheckObj = GameObject.FindGameObjectsWithTag("CreateObj");
            for (int sameCnt = 0; sameCnt < sameCheckObj.Length; sameCnt++)
            {
                if (sameCheckObj[sameCnt] != slctCharaObj &&
                    sameCheckObj[sameCnt].GetComponent<ObjMng>().tab == slctCharaObj.GetComponent<ObjMng>().tab &&
                    sameCheckObj[sameCnt].GetComponent<ObjMng>().cno == slctCharaObj.GetComponent<ObjMng>().cno) { sameSlct = false; }
            }
            if (sameSlct && slctCharaObj.GetComponent<ObjMng>().tab == qType && slctCharaObj != answerObj) { AnswerBtn.GetComponent<Button>().interactable = true; }
            else { AnswerBtn.GetComponent<Button>().interactable = false; }
        }
    }

    /// <summary>
    /// Places character no of the current tab at the current size step, unrotated and unflipped,
    /// and selects it.
    /// </summary>
    public void CharaSelect(int no)
    {
        SoundMng.mng.Click.Play();

        // インスタンス作成、STSU情報初期化
        RectTransform newCharaObj = Instantiate(CreateChara);

        // パターン
        newCharaObj.GetComponent<ObjMng>().tab = tabNo;
        newCharaObj.GetComponent<ObjMng>().cno = no;

        // 大きさ
        newCharaObj.GetComponent<ObjMng>().size = objSize;

        // 角度
        newCharaObj.GetComponent<ObjMng>().angle = 0;

        // 左右反転
        newCharaObj.GetComponent<ObjMng>().reverse = 1;

        // そのほか初期化処理
        newCharaObj.GetComponent<ObjMng>().Init();

        newCharaObj.SetParent(ObjLocate.transform, false);
        createCharaObj.Add(newCharaObj.gameObject);

        // ObjectSelect already calls CreateBtnControl; calling it again gives the same button
        // states.
        ObjectSelect(newCharaObj.gameObject);
        CreateBtnControl();

        // いい感じにアンサーを設定
        if (qType < 3 && qType == tabNo)
        {
            answerObj = newCharaObj.gameObject;
            SlctTabCovers[tabNo].enabled = true;
            PostBtn.interactable = true;
            if (tabNo == 0) { ChangeTab(1); }
            else { ChangeTab(0); }
        }

        // Closes the picker after a choice if it was open.
        if (slctOpen) { OpenSelectObj(); }
    }

    // 大小操作
    public void SizeControl(int add)
    {
        SoundMng.mng.Click.Play();
        // No clamp here; the range of 1 to 10 relies on the size buttons being disabled at the
        // ends.
        objSize += add;
        if (slctCharaObj != null)
        {
            ObjMng objMng = slctCharaObj.GetComponent<ObjMng>();
            // SetNativeSize is applied first, but the sizeDelta set on the next line is what the
            // object keeps.
            slctCharaObj.GetComponent<Image>().SetNativeSize();
            slctCharaObj.GetComponent<RectTransform>().sizeDelta = new Vector2(objMng.minSize.x + (objMng.ave.x * (objSize - 1)), objMng.minSize.y + (objMng.ave.y * (objSize - 1)));
            slctCharaObj.GetComponent<ObjMng>().size = objSize;
        }
        SizeCntText.text = objSize.ToString();
        if (objSize == 1)
        {
            SizeBtns[0].interactable = false;
            SizeBtns[1].interactable = true;
        }
        else if (objSize == 10)
        {
            SizeBtns[0].interactable = true;
            SizeBtns[1].interactable = false;
        }
        else
        {
            SizeBtns[0].interactable = true;
            SizeBtns[1].interactable = true;
        }
    }

    // 角度操作
    public void AngleControl(int add)
    {
        if (!isPress)
        {
            SoundMng.mng.Click.Play();
        }

        // Direction [0] goes with +5 and [1] with -5, so a repeat that reaches a limit stops here.
        if ((!AnglBtns[0].interactable && add == 5) || (!AnglBtns[1].interactable && add == -5)) { return; }

        // 角度値加算
        Vector3 rota = slctCharaObj.GetComponent<RectTransform>().eulerAngles;
        rota.z += add;
        slctCharaObj.GetComponent<RectTransform>().eulerAngles = rota;
        // The rounded z is stored, so a -90 turn is saved as 270.
        slctCharaObj.GetComponent<ObjMng>().angle = Mathf.RoundToInt(rota.z);

        // ボタンが押しっぱなしになってたら、50ms単位のリピート処理を開始。
        // 端数の角度になってしまった時には、COの再生も行われないため、
        // ボタンが押されているかをCOで処理させている。
        bool isInteractable0 = AnglBtns[0].interactable;
        bool isInteractable1 = AnglBtns[1].interactable;
        // Read before the buttons are updated: reaching a limit from an enabled button ends the
        // hold. From 0, eighteen steps of +5 reach 90 and stop the repeat.
        if ((isInteractable0 && Mathf.RoundToInt(rota.z) == 90) || (isInteractable1 && Mathf.RoundToInt(rota.z) == 270)) { isPress = false; }
        else { isPress = true; }
        if (Mathf.RoundToInt(rota.z) == 90)
        {
            AnglBtns[0].interactable = false;
            AnglBtns[1].interactable = true;
        }
        else if (Mathf.RoundToInt(rota.z) == 270)
        {
            AnglBtns[0].interactable = true;
            AnglBtns[1].interactable = false;
        }
        else
        {
            AnglBtns[0].interactable = true;
            AnglBtns[1].interactable = true;
        }
        if (isPress) { StartCoroutine("AngleRepeat", add); }
    }

    /// <summary>
    /// The first repeat waits 0.2 s and later repeats 0.05 s. Each step calls AngleControl, which
    /// starts this coroutine again, so the chain runs until isPress is cleared.
    /// </summary>
    IEnumerator AngleRepeat(int add)
    {
        if (!isPress) { yield break; }
        if (!isRepeat)
        {
            yield return new WaitForSeconds(0.2f);
            isRepeat = true;
        }
        yield return new WaitForSeconds(0.05f);

        if (isPress) { AngleControl(add); }
    }

    /// <summary>
    /// Clears both flags, so the next AngleRepeat or pending step ends and the next hold starts
    /// with the longer delay again.
    /// </summary>
    public void AngleRepeatStop()
    {
        isPress = false;
        isRepeat = false;
    }

    /// <summary>
    /// [0] moves the selection back one step and [1] moves it forward one step.
    /// </summary>
    public Button[] LapBtns;
    // 重なりの高さ
    public void LapControl(int lap)
    {
        SoundMng.mng.Click.Play();
        int nowCnt = slctCharaObj.transform.GetSiblingIndex() + lap;
        slctCharaObj.transform.SetSiblingIndex(nowCnt);
        LapCntText.text = slctCharaObj.transform.GetSiblingIndex().ToString();
        if (nowCnt == 0)
        {
            LapBtns[0].interactable = false;
            LapBtns[1].interactable = true;
        }
        else if (nowCnt == createCharaObj.Count - 1)
        {
            LapBtns[0].interactable = true;
            LapBtns[1].interactable = false;
        }
        else
        {
            LapBtns[0].interactable = true;
            LapBtns[1].interactable = true;
        }
    }

    // 左右反転
    public void ReverseControl()
    {
        SoundMng.mng.Click.Play();
        Vector3 lorScale = slctCharaObj.GetComponent<RectTransform>().localScale;
        lorScale.x *= -1;
        slctCharaObj.GetComponent<RectTransform>().localScale = lorScale;
        slctCharaObj.GetComponent<ObjMng>().reverse = (int)lorScale.x;
    }

    // 消去
    public void DeleteObject()
    {
        SoundMng.mng.Click.Play();
        if (answerObj == slctCharaObj)
        {
            answerObj = null;
            PostBtn.interactable = false;     // 解答を削除したので、出題できない
            if (qType >= 3) { slctChrBtns[slctCharaObj.GetComponent<ObjMng>().tab][slctCharaObj.GetComponent<ObjMng>().cno].interactable = true; }
            else { SlctTabCovers[slctCharaObj.GetComponent<ObjMng>().tab].enabled = false; }
        }
        // Removed from the list before Destroy, so counts read later in the same frame already
        // exclude it.
        createCharaObj.Remove(slctCharaObj);
        Destroy(slctCharaObj);
        AnglBtns[0].interactable = false;
        AnglBtns[1].interactable = false;
        LapBtns[0].interactable = false;
        LapBtns[1].interactable = false;
        RvsBtn.interactable = false;
        DelBtn.interactable = false;
        if (qType >= 3) { AnswerBtn.GetComponent<Button>().interactable = false; }

        if (createCharaObj.Count == 0)
        {
            ResetBtn.GetComponent<Button>().interactable = false;
        }
    }

    // 解答変更
    public void SetAnswer()
    {
        SoundMng.mng.Click.Play();
        if (answerObj != null) { slctChrBtns[answerObj.GetComponent<ObjMng>().tab][answerObj.GetComponent<ObjMng>().cno].interactable = true; }
        answerObj = slctCharaObj;
        slctChrBtns[answerObj.GetComponent<ObjMng>().tab][answerObj.GetComponent<ObjMng>().cno].interactable = false;
        PostBtn.interactable = true;
    }

    /// <summary>
    /// Serialises the layout and then either uploads it ("post") or stores it as a draft ("save").
    /// Every object is made non-clickable while it is written.
    /// </summary>
    public void PostContorl(string type)
    {
        SoundMng.mng.Click.Play();
        // Hides the selection border so that it does not show in the finished layout.
        if (slctCharaObj != null) { slctCharaObj.GetComponent<ObjMng>().border.SetActive(false); }
        List<GameObject> createCharaObjs = new List<GameObject>();
        // Walks the transforms under ObjLocate in hierarchy order, leaving out ObjLocate itself.
        // The saved order is therefore the drawing order, not the order of placement.
        foreach (Transform afterObj in ObjLocate.GetComponentsInChildren<Transform>())
        {
            if (afterObj.gameObject != ObjLocate) { createCharaObjs.Add(afterObj.gameObject); }
            Debug.Log(afterObj.name);
        }

        // The answer is stored as an index into that ordered list; IndexOf gives -1 if answerObj
        // is not in it.
        string json = "{\n" +
            "\t\"answer\": " + createCharaObjs.IndexOf(answerObj) + ",";
        json += "\n\t\"question\":[";
        for (int caCnt = 0; caCnt < createCharaObjs.Count; caCnt++)
        {
            if (caCnt > 0) { json += ","; }  // 前に追加したパターンがあるなら、次の行の前にコンマが必要。
            json += "\n\t\t{";
            json += "\"tab\": " + createCharaObjs[caCnt].GetComponent<ObjMng>().tab + ",";
            json += "\"cno\": " + createCharaObjs[caCnt].GetComponent<ObjMng>().cno + ",";
            json += "\"size\": " + createCharaObjs[caCnt].GetComponent<ObjMng>().size + ",";
            json += "\"angle\": " + createCharaObjs[caCnt].GetComponent<ObjMng>().angle + ",";
            json += "\"reverse\": " + createCharaObjs[caCnt].GetComponent<ObjMng>().reverse + ",";
            // Positions use the invariant culture, so the decimal separator is always a period
            // whatever the device locale.
            json += "\"x\": " + createCharaObjs[caCnt].GetComponent<RectTransform>().localPosition.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
            json += "\"y\": " + createCharaObjs[caCnt].GetComponent<RectTransform>().localPosition.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}";
            createCharaObjs[caCnt].GetComponent<Button>().interactable = false;
        }
        json += "\n\t]\n}";

        UserMng.initFlag = false;
        switch (type)
        {
            case "post":
                Debug.Log(qID);
                // When posting an edited draft, its entries are removed from both draft
                // dictionaries before the save, so the posted question does not stay among the
                // drafts.
                if (qID != null && qID != "Null" && qID != string.Empty)
                {
                    if (DataMng.draftDict.ContainsKey(qID)) { DataMng.draftDict.Remove(qID); }
                    if (DataMng.draftTypeDict.ContainsKey(qID)) { DataMng.draftTypeDict.Remove(qID); }
                }
                UserMng.initFlag = false;
                DataMng.Save();
                DatabaseMng.mng.QuestionUpload(qType, json);
                HideAlert();
                break;

            case "save":
                // The new draft key is built from the current UTC time with this format string.
                string draftID = System.DateTime.UtcNow.ToString("yyssHHddMMmm");

                // Create adds a new draft with its question type. Edit overwrites the draft under
                // qID, or adds the JSON under the new key if qID is no longer present.
                if (mode == "Create")
                {
                    DataMng.draftTypeDict.Add(draftID, qType);
                    DataMng.draftDict.Add(draftID, json);
                }
                else
                {
                    if (DataMng.draftDict.ContainsKey(qID)) { DataMng.draftDict[qID] = json; }
                    else { DataMng.draftDict.Add(draftID, json); }
                }
                UserMng.initFlag = false;
                DataMng.Save();
                HideAlert();

                if (UiMng.hideBotFlag)
                {
                    if (!DataMng.NoAdsFlag) { ADGUnitySDK_BN.showADG(); }
                    UiMng.mng.Copyright.enabled = true;
                }
                UiMng.mng.UserScene.GetComponent<UserMng>().Init();
                gameObject.SetActive(false);

                break;
        }
    }

    /// <summary>
    /// Switches the screen to the check view after a post. It hides the editing UI, runs the ad
    /// logic outside Check mode, sets mode to "Check" and shows the target and the formatted ID. It
    /// then asks DataMng for a screenshot after 2.1 s.
    /// </summary>
    public void CreateEnd()
    {
        CharaSlctTabs.SetActive(false);
        CharaSlctObj.SetActive(false);
        CreateBtns.SetActive(false);
        if (mode != "Check")
        {
            UiMng.mng.Copyright.enabled = true;
            if (!DataMng.NoAdsFlag) // 広告ない場合は、広告関係の処理省略
            {
                ADGUnitySDK_BN.showADG();
                // Compares the minutes since the stored CreateTime with DataMng.CreateInterval.
                // The stored time is updated on both branches.
                if ((System.DateTime.Now - DateTime.Parse(DataMng.userData["CreateTime"])).TotalMinutes < DataMng.CreateInterval)
                {
                    // 時間条件を達成したら、VAMP動画広告を再生
                    if (VAMPUnitySDK.isReady())
                    {
                        CmnMng.RewardType = "create";
                        // The BGM is muted before the video is shown.
                        SoundMng.mng.MainBgm.volume = 0;
                        VAMPUnitySDK.show();
                    }
                }
                else
                {
                    // 時間条件を達成しなかったら、AD-Generation(AdMobアダプタ)のインタステを再生
                    int createCntTemp = int.Parse(DataMng.userData["CreateCnt"]);
                    // Counts posts. Once the count reaches CreateWaitCnt and CmnMng.InstReceive is
                    // set, an interstitial is shown and the count resets to 0. For example, with
                    // CreateWaitCnt 3, the posts counted 0, 1 and 2 only add one, and the next
                    // post shows the ad.
                    if (createCntTemp >= DataMng.CreateWaitCnt && CmnMng.InstReceive)
                    {
                        SoundMng.mng.MainBgm.volume = 0;
                        ADGUnitySDK_IS.showInterADG();
                        createCntTemp = 0;
                    }
                    else { createCntTemp++; }
                    DataMng.userData["CreateCnt"] = createCntTemp.ToString();
                }
                DataMng.userData["CreateTime"] = DateTime.Now.ToString();
                DataMng.Save();
            }
        }

        // モードを切り替える前は、全部Create/Editの時だけ確認処理を行っていたので、
        // もしCheck処理が追加される事があったらその時考える
        mode = "Check";

        // 問題を表示
        if (qType < 3)
        {
            // Types below 3 show a fixed image from DataMng.findObjImg at its sprite size.
            FindObj.GetComponent<Image>().sprite = DataMng.findObjImg[qType];
            FindObj.GetComponent<RectTransform>().sizeDelta = FindObj.GetComponent<Image>().sprite.rect.size;
            FindObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        }
        else
        {
            // The answer's sprite comes from tab qType, which matches the rule in CreateBtnControl
            // that the answer must come from tab qType.
            FindObj.GetComponent<Image>().sprite = DataMng.CharaImgs[qType][answerObj.GetComponent<ObjMng>().cno];

            // 左右反転 & 角度調整
            Vector3 findObjRot = FindObj.GetComponent<RectTransform>().localScale;
            findObjRot.x = answerObj.GetComponent<ObjMng>().reverse;
            FindObj.GetComponent<RectTransform>().localScale = findObjRot;
            // Fits the sprite to a width of 96, or to a height of 82 when it is taller than wide.
            // For example, a 48 x 40 sprite becomes 96 x 80, and a 41 x 82 sprite stays 41 x 82.
            float findObjRatio = 96 / FindObj.GetComponent<Image>().sprite.rect.width;
            if (FindObj.GetComponent<Image>().sprite.rect.height > FindObj.GetComponent<Image>().sprite.rect.width)
            { findObjRatio = 82 / FindObj.GetComponent<Image>().sprite.rect.height; }
            Vector2 afterSize = new Vector2(FindObj.GetComponent<Image>().sprite.rect.width * findObjRatio, FindObj.GetComponent<Image>().sprite.rect.height * findObjRatio);
            FindObj.GetComponent<RectTransform>().sizeDelta = afterSize;

            // 位置設定
            Vector2 fixPos = new Vector2(0, 0);
            // Half of the space left in a 100 x 86 area. When the sprite's pivot is on an edge,
            // the image is moved by this amount. For example, 96 x 80 gives offsets of 2 and 3,
            // and a bottom pivot gives y = -3.
            float fixSizeX = (100 - FindObj.GetComponent<RectTransform>().sizeDelta.x) / 2;
            float fixSizeY = (86 - FindObj.GetComponent<RectTransform>().sizeDelta.y) / 2;
            if (FindObj.GetComponent<Image>().sprite.pivot.y == 0)
            { fixPos.y = -fixSizeY; }
            else if (FindObj.GetComponent<Image>().sprite.pivot.y == FindObj.GetComponent<Image>().sprite.rect.height)
            { fixPos.y = fixSizeY; }

            if (FindObj.GetComponent<Image>().sprite.pivot.x == 0)
            { fixPos.x = -fixSizeX; }
            else if (FindObj.GetComponent<Image>().sprite.pivot.x == FindObj.GetComponent<Image>().sprite.rect.width)
            { fixPos.x = fixSizeX; }
            FindObj.GetComponent<RectTransform>().anchoredPosition = fixPos;
        }

        EditBtn.SetActive(false);
        ShareBtn.SetActive(true);
        // Splits a 12-character ID into groups of four, matching the placeholder format set in
        // CreateInit. "ABCDEFGHIJKL" becomes "ABCD EFGH IJKL".
        string afterID = qID.Insert(4, " ").Insert(9, " ");
        IdText.text = "ID\n" + afterID;
        CheckObj.SetActive(true);
        DataMng.mng.StartCoroutine("CaptureScreenShot", 2.1f);
    }



    // okng系の処理
    // -----------------------------------

    // Alert表示
    // 0がOKウィンドウ、1がNGウィンドウ、2が破棄確認ウィンドウ、
    public void ShowAlert(int no)
    {
        if (no == 0 || no == 1 || no == 3) { SoundMng.mng.Click.Play(); }

        AlertContents[no].SetActive(true);
        UiMng.mng.AlertObj.SetActive(true);
    }

    // Alert非表示
    public void HideAlert()
    {
        SoundMng.mng.Click.Play();

        for (int alertCnt = 0; alertCnt < AlertContents.Length; alertCnt++)
        {
            AlertContents[alertCnt].SetActive(false);
        }
        UiMng.mng.AlertObj.SetActive(false);
    }

    // シェア
    public void ShareQuestion()
    {
        SoundMng.mng.Click.Play();

        string tweetText = "問題を作ったよ！" + DataMng.charaName[qType] + "を探せだよ！\nこの問題のIDは "
                           + qID + " だよ！" + DataMng.tweetCommon;
        SWorker.SocialWorker.CreateChooser(tweetText, DataMng.imagePath, null);
    }

    // 削除
    public void DeleteQuestion()
    {
        SoundMng.mng.Click.Play();
        // Cleared so that UserMng rebuilds its lists when it is next initialised.
        UserMng.initFlag = false;
        HideAlert();
        if (mode == "Check")
        {
            DatabaseMng.mng.StartCoroutine("DeleteControl");
        }
        else
        {
            DataMng.draftTypeDict.Remove(qID);
            DataMng.draftDict.Remove(qID);
            DataMng.Save();
            HideAlert();

            UiMng.mng.UserScene.GetComponent<UserMng>().Init();
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Closes the alerts and returns to the user screen.
    /// </summary>
    public void DeleteComplete()
    {
        HideAlert();
        UiMng.mng.UserScene.GetComponent<UserMng>().Init();
        gameObject.SetActive(false);
    }
}
