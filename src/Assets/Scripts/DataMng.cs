/*
 * Holds the game's sprite lists and its static user, draft, play and review data. OnEnable picks
 * the screenshot path for the platform and gathers the six character sprite lists into CharaImgs
 * in index order. Init, called at the end of UiMng.OnEnable, sets the static mng and loads the
 * saved dictionaries through PlayerPrefsUtility, writing defaults on a first run. It then parses
 * the flags, starts the property and price fetches, and either starts ads through CmnMng.AdInit
 * or, with NoAdsFlag set, moves the top screen on at once. Save writes the dictionaries back under
 * the same keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;

public class DataMng : MonoBehaviour {
    /// <summary>
    /// Null until Init runs, even though OnEnable has already filled the static sprite lists;
    /// readers such as CoverMng depend on Init having run.
    /// </summary>
    public static DataMng mng;

    [SerializeField] public List <Sprite>CaptionImg;    // キャプション
    [SerializeField] public List <Sprite>CharaImg0;     // 捜索対象
    [SerializeField] public List <Sprite>CharaImg1;     // 犬
    [SerializeField] public List <Sprite>CharaImg2;     // 犬
    [SerializeField] public List <Sprite>CharaImg3;     // 犬
    [SerializeField] public List <Sprite>CharaImg4;     // 犬
    [SerializeField] public List <Sprite>CharaImg5;     // 犬
    public static List<List<Sprite>>CharaImgs;

    /// <summary>
    /// Six entries, one for each CharaImgs list.
    /// </summary>
    public static string[] charaName = { "クロネコヤマモト", "弱いタイプの猫", "騒がしい猫", "同じ犬", "同じパンダ", "同じ犬" };

    public static string tweetCommon = "\n#パンダと犬 #サンプルクリエイター #〇〇を探せだよ！\nhttps://bit.ly/PandogSearch";
    [SerializeField] public List <Sprite>FindObjImg;    // 捜索目標イメージ
    public static List<Sprite> findObjImg;

    #region ユーザーデータ
    /// <summary>
    /// Saved under the PlayerPrefs key "userData"; its string values are parsed into the statics
    /// below.
    /// </summary>
    public static Dictionary<string,string> userData;
    // 広告非表示フラグ
    public static bool NoAdsFlag;
    // 捜索配置可能カウンタ
    public static int CreateWaitCnt;
    // 捜索配置間隔カウンタ
    public static int CreateInterval;
    // レビューフラグ
    public static bool ReviewFlag;
    // クリア回数
    public static int ClearCnt;
    #endregion
    #region ドラフト関連
    // タイプリスト
    public static Dictionary<string, int> draftTypeDict;
    // ドラフトデータ
    public static Dictionary<string,string> draftDict;
    // プレイデータ
    public static Dictionary<string,string> playDict;
    // リビューデータ
    public static Dictionary<string,string> reviewDict;
    #endregion

    /// <summary>
    /// Set for each platform in OnEnable; CaptureScreenShot passes it directly on platforms other
    /// than Android and iPhone.
    /// </summary>
    public static string imagePath;

    public void OnEnable () {
        if (Application.platform == RuntimePlatform.Android)
        {
            imagePath = Application.persistentDataPath + "/" + "screenshot.png";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            imagePath = Application.temporaryCachePath + "/" + "screenshot.png";
        }
        else
        {
            imagePath = "/Users/devuser/Documents/Appli/Unity/PandogSearch/screenshot.png";
        }

        // Order matters: CharaImgs[0] is CharaImg0 and so on, so indexes used elsewhere map onto
        // these six serialized lists.
        List<List<Sprite>> content = new List<List<Sprite>>();
        content.Add ( CharaImg0 );
        content.Add ( CharaImg1 );
        content.Add ( CharaImg2 );
        content.Add ( CharaImg3 );
        content.Add ( CharaImg4 );
        content.Add ( CharaImg5 );
        CharaImgs = content;

        findObjImg = FindObjImg;
    }

    public void Init()
    {
        mng = this;
        UiMng.mng.TopScene.SetActive(false);
        UiMng.mng.TopScene.GetComponent<TopMng>().Init();

        // ユーザデータ読み込み
        userData = PlayerPrefsUtility.LoadDict<string,string>("userData");
        // An empty dictionary means nothing has been saved yet, so defaults are added and saved at
        // once. The parses below need the NoAdsFlag, ReviewFlag and ClearCnt keys, which this step
        // supplies for a fresh store.
        if ( userData.Count == 0 ) {
            userData.Add("NoAdsFlag", "false");
            userData.Add("CreateCnt", "0");
            userData.Add("CreateTime", System.DateTime.Now.ToString());
            userData.Add("ClearCnt", "0");
            userData.Add("ReviewFlag", "false");
            userData.Add("NotSort", "false");
            PlayerPrefsUtility.SaveDict("userData", userData);
        }
        draftTypeDict = PlayerPrefsUtility.LoadDict<string,int>("draftTypeList");
        draftDict = PlayerPrefsUtility.LoadDict<string,string>("draftList");
        playDict = PlayerPrefsUtility.LoadDict<string,string>("playData");
        reviewDict = PlayerPrefsUtility.LoadDict<string,string>("reviewData");
        NoAdsFlag = Boolean.Parse ( userData["NoAdsFlag"] );
        ReviewFlag = Boolean.Parse ( userData["ReviewFlag"] );
        ClearCnt = Int32.Parse ( userData["ClearCnt"] );

        // 起動時にProperty情報を取得
        StartCoroutine("PropertyCheck");
        // 起動時にPrice情報を取得
        StartCoroutine("PriceCheck");

        // With ads on, TopMng.ChangeStart is left to PropertyCheck; with NoAdsFlag set it is
        // started here directly.
        if ( !NoAdsFlag ) {
            // CmnMngで広告取得
            gameObject.GetComponent<CmnMng>().AdInit();
        }
        else
        {
            UiMng.mng.TopScene.GetComponent<TopMng>().StartCoroutine("ChangeStart");
        }
    }

    /// <summary>
    /// Property情報初期化
    /// </summary>
    IEnumerator PropertyCheck()
    {
        // The defaults are set before any network access, so offline and failed fetches keep 3, 3
        // and 1.
        CreateWaitCnt = 3;
        CreateInterval = 3;
        CmnMng.InstWaitCnt = 1;

        // With no connection, no request is made, TopMng shows alert 1 and the title screen is not
        // started from here.
        if ( Application.internetReachability == NetworkReachability.NotReachable ) {
            Debug.Log("NetworkReachability.NotReachable [PropertyCheck]");
            UiMng.mng.TopScene.GetComponent<TopMng>().StartCoroutine("ShowAlert",1);
        }
        else
        {
            string siteSrc = "https://appserver.example/appli/PandogSearch/Property.php";
            using UnityWebRequest request = UnityWebRequest.Get(siteSrc);
            // timeout is in seconds; a server slower than 5 seconds counts as a network error and
            // leads to alert 1.
            request.timeout = 5; // タイムアウト
            yield return request.SendWebRequest();

            if (request.isHttpError || request.isNetworkError) {
                Debug.Log(request.error);
                // エラー時の処理
                UiMng.mng.TopScene.GetComponent<TopMng>().StartCoroutine("ShowAlert",1);
            }
            else if ( request.downloadHandler.text == null || request.downloadHandler.text == "null" || request.downloadHandler.text == String.Empty )
            {
                Debug.Log("PropertyCheck Failed");
                // 取得失敗時の処理
                UiMng.mng.TopScene.GetComponent<TopMng>().StartCoroutine("ShowAlert",1);
            }
            else
            {
                // JSON形式の文字列を解析
                Dictionary<string,object> json = Json.Deserialize(request.downloadHandler.text) as Dictionary<string,object>;
                // os stays "And" on every platform but iPhone, the editor included, and selects
                // the AndAppVer or iOSAppVer key.
                string os = "And";
                if ( Application.platform == RuntimePlatform.IPhonePlayer ) {
                    os = "iOS";
                }
                CreateWaitCnt = int.Parse ( json["CreateWaitCnt"].ToString () );
                CreateInterval = int.Parse ( json["CreateInterval"].ToString () );
                CmnMng.InstWaitCnt = int.Parse ( json["InstWaitCnt"].ToString () );
                // Versions are compared by dropping the dots and parsing the digits: a server
                // 1.3.0 gives 130 and an app 1.2.3 gives 123, so 130 > 123 shows alert 0 instead
                // of the title screen.
                int ver = int.Parse ( json[os + "AppVer"].ToString ().Replace ( ".", string.Empty ) );
                int myVer = int.Parse ( Application.version.ToString ().Replace ( ".", string.Empty ) );
                if ( ver > myVer ) {
                    UiMng.mng.TopScene.GetComponent<TopMng>().StartCoroutine("ShowAlert",0);
                }
                else {
                    // タイトル画面へ
                    UiMng.mng.TopScene.GetComponent<TopMng>().StartCoroutine("ChangeStart");
                }
            }
        }
        // Reached on the offline, failure and success paths alike, so InstCnt starts equal to the
        // current InstWaitCnt.
        CmnMng.InstCnt = CmnMng.InstWaitCnt;
    }

    /// <summary>
    /// Price情報初期化
    /// </summary>
    IEnumerator PriceCheck()
    {
        string siteSrc = "https://appserver.example/appli/PandogSearch/PriceCheck.php";
        using UnityWebRequest request = UnityWebRequest.Get(siteSrc);
        request.timeout = 5; // タイムアウト
        yield return request.SendWebRequest();

        // A failure is only logged, leaving PriceText unchanged.
        if (request.isHttpError || request.isNetworkError) {
            Debug.Log(request.error);
        }
        else if (request.downloadHandler.text == null || request.downloadHandler.text == "null" || request.downloadHandler.text == String.Empty)
        {
            Debug.Log("PriceCheck Failed");
        }
        else
        {
            // The body must be a bare integer. "N0" adds group separators from the current
            // culture, e.g. 1200 shows as ¥ 1,200 where commas group digits.
            UiMng.mng.StartScene.GetComponent<StartMng>().PriceText.text = "¥ " + (int.Parse(request.downloadHandler.text)).ToString("N0");
        }
    }

    public static void Save()
    {
        // Only NoAdsFlag is copied back from its static; the other userData entries are saved as
        // they stand in the dictionary.
        userData["NoAdsFlag"] = NoAdsFlag.ToString();
        PlayerPrefsUtility.SaveDict("userData", userData);

        PlayerPrefsUtility.SaveDict("draftTypeList", draftTypeDict);
        PlayerPrefsUtility.SaveDict("draftList", draftDict);
        PlayerPrefsUtility.SaveDict("playData", playDict);
        PlayerPrefsUtility.SaveDict("reviewData", reviewDict);
    }

    /// <summary>
    /// Waits delay seconds first. On Android and iPhone the relative file names put the shot where
    /// imagePath points; on other platforms imagePath is passed directly.
    /// </summary>
    IEnumerator CaptureScreenShot (float delay) {
        yield return new WaitForSeconds(delay);
        if ( Application.platform == RuntimePlatform.Android ) {
            ScreenCapture.CaptureScreenshot("screenshot.png");
        }
        else if ( Application.platform == RuntimePlatform.IPhonePlayer ) {
            ScreenCapture.CaptureScreenshot("../Library/Caches/screenshot.png");
        }
        else
        {
            ScreenCapture.CaptureScreenshot(imagePath); 
        }
    }
}
