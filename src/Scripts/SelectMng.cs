/*
 * Runs the question list screen. Init clears the old list and asks DatabaseMng.GetQestionList for
 * the current character tab, sort order and check setting; results come back through
 * SelectBtnCreate and LoadEnd. The static initFlag (list loaded for the current settings) and
 * loadFlag (request pending) block repeat loads and tab changes. The ID search fills an alert with
 * one card through AlertContentCreate and sets GmMng's statics, so "GameStart" can open that
 * question.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SelectMng : MonoBehaviour
{
    public InputField IdInputField;
    public Button IdSearchBtn;
    public Image IdSearchBtnStrike;
    public GameObject[] AlertContents;
    public GameObject FindAlertContent;
    GameObject findAlertObj;
    public Button[] CharaBtns, SortBtns;
    public Image CheckImg;
    bool checkFlag;
    public GameObject LoadText;
    public GameObject Viewport;
    public GameObject ScrollCont;
    public RectTransform SelectBtn;
    /// <summary>
    /// qType starts at 6, the same value the ID search sends; it indexes CharaBtns, which therefore
    /// needs at least 7 entries. sNo indexes sortType and SortBtns.
    /// </summary>
    private int qType = 6, sNo;
    private string[] sortType = new string[2] { "New", "Popular" };
    private List<GameObject> slctBtns = new List<GameObject>();
    /// <summary>
    /// Static, so a loaded list survives leaving and reopening the screen.
    /// </summary>
    public static bool initFlag, loadFlag;
    

    /// <summary>
    /// When the list is already loaded or still loading, this only reactivates the screen and keeps
    /// the existing buttons.
    /// </summary>
    public void Init()
    {
        if(!initFlag && !loadFlag)
        {
            IdInputField.text = string.Empty;
            IdSearchBtn.interactable = false; IdSearchBtnStrike.enabled = true;
            Viewport.SetActive(false);
            LoadText.GetComponent<Button>().interactable = false;
            LoadText.GetComponent<Text>().text = "読み込み中...";
            LoadText.GetComponent<Text>().enabled = true;
            if (slctBtns.Count > 0)
            {
                for (int i = 0; i < slctBtns.Count; i++)
                {
                    Destroy(slctBtns[i]);
                }
            }
        }
        
        gameObject.SetActive(true);

        if (!initFlag && !loadFlag)
        {
            loadFlag = true;
            // bool.Parse accepts the "True"/"False" strings that CheckBtnControl stores, and
            // throws on anything else.
            checkFlag = bool.Parse(DataMng.userData["NotSort"]);
            CheckImg.enabled = checkFlag;
            // loadFlag stays set until LoadEnd clears it, so tab, sort and check changes are
            // ignored until then.
            DatabaseMng.mng.GetQestionList("Select", sortType[sNo], qType, string.Empty, checkFlag);
        }
    }

    public void MenuCtr(string type)
    {
        SoundMng.mng.Click.Play();
        if(type == "top")
        {
            UiMng.mng.StartScene.SetActive(true);
            UiMng.mng.SelectScene.SetActive(false);
    }
        else if(type == "Search")
        {
            // The search sends 6 and an empty sort with the typed ID; its result comes back
            // through IdSearchEnd and AlertContentCreate.
            DatabaseMng.mng.GetQestionList("Search", string.Empty, 6, IdInputField.text, false);
        }
        else if(type == "GameStart")
        {
            // Opens the question that AlertContentCreate stored in GmMng.qID.
            UiMng.mng.CoverObj.SetActive(true);
            DatabaseMng.mng.GetQuestionData("Select", GmMng.qID);
            UiMng.mng.GameScene.SetActive(true);
            AlertContents[0].SetActive(false);
            AlertContents[1].SetActive(false);
            UiMng.mng.AlertObj.SetActive(false);
            UiMng.mng.SelectScene.SetActive(false);
        }
        else if(type == "HideAlert")
        {
            AlertContents[0].SetActive(false);
            AlertContents[1].SetActive(false);
            UiMng.mng.AlertObj.SetActive(false);
        }
        else if(type == "reload")
        {
            // After a failed or empty load both flags are false, so Init clears the list and
            // requests it again.
            Init();
        }
    }

    public void SelectBtnCreate(int qType, string qID, int playCnt, int goodCnt, int badCnt)
    {
        RectTransform rect = Instantiate(SelectBtn);
        SlctObjMng slct = rect.GetComponent<SlctObjMng>();
        slct.qType = qType; 
        slct.qID = qID;
        slct.playCnt = playCnt;
        slct.goodCnt = goodCnt;
        slct.badCnt = badCnt;

        bool flag = false;
        string playState = string.Empty;
        // TryGetValue leaves playState null for a question never played, so the card shows no
        // clear mark.
        DataMng.playDict.TryGetValue(qID, out playState);
        if (playState == "clear")
        {
            flag = true;
        }
        slct.Init(flag);

        rect.SetParent(ScrollCont.transform, false);
        slctBtns.Add(rect.gameObject);
    }

    public void LoadEnd(bool success, bool zero)
    {
        if(success)
        {
            LoadText.GetComponent<Text>().enabled = false;
            Viewport.SetActive(true);
            // Disables the active tab and sort buttons as a marker; the tab and sort handlers
            // enable the old one again before switching.
            CharaBtns[qType].interactable = false;
            SortBtns[sNo].interactable = false;
            initFlag = true;
        }
        else
        {
            // zero marks an empty result as opposed to a failed one. Either way LoadText becomes a
            // button, which the reload action is wired to.
            if(zero)
            {
                LoadText.GetComponent<Text>().text = "未クリアの問題がありません";
                LoadText.GetComponent<Button>().interactable = true;
            }
            else
            {
                LoadText.GetComponent<Text>().text = "<color=red>読み込み失敗</color>\n再読み込み";
                LoadText.GetComponent<Button>().interactable = true;
            }
        }
        loadFlag = false;
    }

    public void CharaTabControl(int no)
    {
        if (!loadFlag)
        {
            SoundMng.mng.Click.Play();
            // Enables the old tab and clears initFlag, so Init removes the old buttons and loads
            // the new tab.
            CharaBtns[qType].interactable = true;
            qType = no;
            initFlag = false;
            Init();
        }
    }

    public void SortTabControl(int no)
    {
        if (!loadFlag)
        {
            SoundMng.mng.Click.Play();
            SortBtns[sNo].interactable = true;
            sNo = no;
            initFlag = false;
            Init();
        }
    }

    public void CheckBtnControl()
    {
        if (!loadFlag)
        {
            SoundMng.mng.Click.Play();
            checkFlag = !checkFlag;
            CheckImg.enabled = checkFlag;
            // The setting is saved before the reload, so the next Init reads the new value back
            // from userData.
            DataMng.userData["NotSort"] = checkFlag.ToString();
            DataMng.Save();
            initFlag = false;
            Init();
        }
    }

    public void TextFieldChangeValue()
    {
        // Search is enabled only at exactly 12 characters, the length GmMng splits into three
        // groups of four.
        if(IdInputField.text.Length == 12)
        {
            IdSearchBtn.interactable = true;
            IdSearchBtnStrike.enabled = false;
        }
        else
        {
            IdSearchBtn.interactable = false;
            IdSearchBtnStrike.enabled = true;
        }
    }

    public void IdSearchEnd(bool success)
    {
        // AlertContents[0] is the found panel and [1] the not-found panel; "HideAlert" and
        // "GameStart" hide both.
        UiMng.mng.AlertObj.SetActive(true);
        if (success)
        {
            AlertContents[0].SetActive(true);
        }
        else
        {
            AlertContents[1].SetActive(true);
        }
    }

    public void AlertContentCreate(int qType, string qID, int playCnt, int goodCnt, int badCnt)
    {
        // Only one search card exists at a time; a new search replaces it.
        if(findAlertObj != null)
        {
            Destroy(findAlertObj);
        }

        RectTransform rect = Instantiate(SelectBtn);
        SlctObjMng slct = rect.GetComponent<SlctObjMng>();
        slct.qType = qType;
        slct.qID = qID;
        slct.playCnt = playCnt;
        slct.goodCnt = goodCnt;
        slct.badCnt = badCnt;

        bool flag = false;
        string playState = string.Empty;
        DataMng.playDict.TryGetValue(qID, out playState);
        if (playState == "clear")
        {
            flag = true;
        }
        slct.Init(flag);

        // A fixed 294x134 card, anchored at half its size. Its Button is disabled, so only
        // "GameStart" opens the question.
        rect.GetComponent<RectTransform>().sizeDelta = new Vector2(294, 134);
        rect.GetComponent<RectTransform>().anchoredPosition = new Vector2(147, 67);
        rect.GetComponent<Button>().interactable = false;

        rect.SetParent(FindAlertContent.transform, false);
        findAlertObj = rect.gameObject;
        // GmMng's statics are set as soon as the card is built, before the player chooses to
        // start.
        GmMng.slctObjMng = slct;
        GmMng.qType = qType;
        GmMng.qID = qID;
        GmMng.SlctClearText = slct.ClearText;
    }
}
