/*
 * Sets up screen and canvas metrics when enabled, then starts the rest of the app. OnEnable stores
 * itself in the static mng and fits the orthographic camera to a fixed target width. It computes
 * static scale values that other classes read, such as scrnMag and iPadNo in CmnMng.Adgen, and
 * nudges UI for iPads and short canvases. It then sizes CreateMng's character tabs and panel, and
 * finally calls DataMng.Init on the same GameObject. The scene objects held as fields are what the
 * other managers switch between through UiMng.mng.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI管理
/// </summary>
public class UiMng : MonoBehaviour {

    public static UiMng mng;

    #region キャンバス処理用

    // キャンバス
    public Canvas Cnvs;
    // キャンバスサイズ
    public static Vector2 cvsSize;
    // キャンバス比
    public static Vector2 cvsRatio;

    // ディスプレイ解像度
    public static float DispS;
    // ドットピッチ
    float dpiMag;
    #endregion
    #region 画面サイズ

    // 画面幅
    public static float screenW;
    // 画面高さ
    public static float screenH;
    // スクリーン幅
    public static float scrnWidth;
    // スクリーン高さ
    public static float scrnHeight;
    // スクリーン比
    public static float scrnRatio;
    // スクリーン拡大率
    public static float scrnMag;
    #endregion

    // トップ画面
    public GameObject TopScene;
    // ロード画面
    public GameObject LoadObj;
    // カバー画面
    public GameObject CoverObj;
    // アラート画面
    public GameObject AlertObj;
    // スタート画面
    public GameObject StartScene;
    // 探し物セレクト画面
    public GameObject SelectScene;
    // ユーザ画面
    public GameObject UserScene;
    // 作成画面
    public GameObject CreateScene;
    // ゲーム画面
    public GameObject GameScene;
    // 結果画面
    public GameObject ResultScene;
    // チュートリアル画面
    public GameObject RuleScene;
    // キャラ設定画面
    public GameObject CharaScene;

    // Topに付属するUI
    public RectTransform[] TopObjRects;
    // コピーライト
    public Text Copyright;

    // マイナス位置調整を行うオブジェクト
    public RectTransform[] AdjustMinusObjs;
    // プラス位置調整を行うオブジェクト
    public RectTransform[] AdjustPlusObjs;

    public Sprite[] CmnNum;
    public static Sprite[] cmnNum;

    // スリム機種フラグ
    public static bool hideBotFlag;
    // iPad端末ナンバー
    public static int iPadNo;

    /// <summary>
    /// 640 by default and 768 on iPad; it is also used as the canvas reference width.
    /// </summary>
    [SerializeField]int targetWidth = 640;
    float pixelsToUnits = 100f;
    float Ratio = (float)Screen.width/Screen.height;
    void OnEnable()
    {
        // Set first, because DataMng.Init at the end reads UiMng.mng.
        mng = this;

        cmnNum = CmnNum;

        Screen.fullScreen = true;

        if ( SystemInfo.deviceModel.Contains("iPad") )
        {
            targetWidth = 768;
            // Takes the single character after "iPad" in the model string, e.g. iPad8,1 gives 8; a
            // non-digit in that place makes int.Parse throw.
            iPadNo = int.Parse ( SystemInfo.deviceModel.Substring(4,1) );
        }

        // 黒帯を描画するための処理
        int height = Mathf.RoundToInt(targetWidth / (float)Screen.width * Screen.height);

        // The camera height follows from the fixed world width: a 1080 by 1920 screen gives
        // round(640 / 1080 × 1920) = 1138 and an orthographicSize of 1138 / 100 / 2 = 5.69.
        Camera.main.orthographicSize = height / pixelsToUnits / 2;

        scrnRatio = (float)Screen.height/Screen.width;
        // Screen.width / 320 is integer division, so a width of 1080 gives 3 before Floor runs.
        scrnMag = Mathf.Floor(Screen.width/320);
        // DispS is the short screen side over half the target width: 1080 / 320 = 3.375, which
        // gives screenW 640 and scrnWidth 3.2 for that screen.
        DispS = Mathf.Min( Screen.width, Screen.height ) / ( targetWidth / 2f );
        dpiMag = Screen.dpi/320;

        screenW = Screen.width/DispS*2;
        screenH = Screen.height/DispS*2;
        scrnWidth = Screen.width/DispS/100;
        scrnHeight = Screen.height/DispS/100;
        Cnvs.GetComponent<CanvasScaler>().referenceResolution = new Vector2( targetWidth, 960f );

        // cvsSize scales the canvas so its width equals targetWidth, e.g. a 720 by 1280 canvas
        // becomes 640 by 1137.8.
        float cvsDispS = targetWidth / Cnvs.GetComponent<RectTransform>().sizeDelta.x;
        cvsSize = new Vector2(Cnvs.GetComponent<RectTransform>().sizeDelta.x * cvsDispS, Cnvs.GetComponent<RectTransform>().sizeDelta.y * cvsDispS);

        cvsRatio = new Vector2( cvsSize.x/Screen.width, cvsSize.y/Screen.height );

        if ( SystemInfo.deviceModel.Contains("iPad") )
        {
            for ( int i = 0; i < TopObjRects.Length; i++ )
            {
                TopObjRects[i].anchoredPosition = new Vector2(0,-10);
            }
            if (iPadNo > 7)
            {
                Vector2 pos = Copyright.gameObject.GetComponent<RectTransform>().anchoredPosition;
                pos.y += 10;
                Copyright.gameObject.GetComponent<RectTransform>().anchoredPosition = pos;
            }
        }

        Debug.Log("cvsSize "+cvsSize);
        hideBotFlag = false;
        if ( cvsSize.y < 1136 ) {
            hideBotFlag = true;
            if ( cvsSize.y <= 1024 ) {
                Vector2 pos;
                for ( int i = 0; i < AdjustMinusObjs.Length; i++ )
                {
                    pos = AdjustMinusObjs[i].anchoredPosition;
                    pos.y = pos.y-10;
                    AdjustMinusObjs[i].anchoredPosition = pos;
                }
                for ( int i = 0; i < AdjustPlusObjs.Length; i++ )
                {
                    pos = AdjustPlusObjs[i].anchoredPosition;
                    pos.y = pos.y+10;
                    AdjustPlusObjs[i].anchoredPosition = pos;
                }
                pos = Copyright.gameObject.GetComponent<RectTransform>().anchoredPosition;
                pos.y += 6;
                Copyright.gameObject.GetComponent<RectTransform>().anchoredPosition = pos;
                Copyright.fontSize = 12;
                Copyright.alignment = TextAnchor.MiddleRight;
            }
        }

        float tempPosX = CreateScene.GetComponent<CreateMng>().CharaSlctTabs.GetComponent<RectTransform>().anchoredPosition.x;
        // Places the tabs 10 below the bottom of TopObjRects[1], whose height is truncated to int;
        // TopObjRects needs at least two entries.
        float tempPosY = TopObjRects[ 1 ].anchoredPosition.y - (int)TopObjRects[ 1 ].sizeDelta.y - 10;
        RectTransform targetRect = CreateScene.GetComponent<CreateMng>().CharaSlctTabs.GetComponent<RectTransform>();
        targetRect.anchoredPosition = new Vector2( tempPosX, tempPosY );

        tempPosX = CreateScene.GetComponent<CreateMng>().CharaSlctObj.GetComponent<RectTransform>().anchoredPosition.x;
        // The panel sits directly under the tabs and overlaps them by 2.
        tempPosY = targetRect.anchoredPosition.y - targetRect.sizeDelta.y + 2;
        targetRect = CreateScene.GetComponent<CreateMng>().CharaSlctObj.GetComponent<RectTransform>();
        targetRect.anchoredPosition = new Vector2( tempPosX, tempPosY );
        tempPosX = targetRect.sizeDelta.x;
        // Panel height is half of the canvas height beyond 624 (1024 - 400), plus the panel's own
        // y, less 10; e.g. cvsSize.y 1136 adds 256. The maximum is set 752 above that minimum.
        tempPosY = (cvsSize.y-( 1024 - 400 ))/2 + targetRect.anchoredPosition.y - 10;
        targetRect.sizeDelta = new Vector2( tempPosX, tempPosY );
        CreateMng.CharaSlctObjSizeMin = tempPosY;
        CreateMng.CharaSlctObjSizeMax = tempPosY + 752;

        // Runs last, so DataMng.Init sees the finished layout and a set UiMng.mng.
        GetComponent<DataMng>().Init();
    }
}
