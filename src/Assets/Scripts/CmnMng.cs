/*
 * Runs app-wide services from one component. Awake reuses the UUID stored in PlayerPrefs, or has
 * Functions.makeUUID produce one and stores it, then records one startup app view; Update quits on
 * the Android back key. AdInit, which DataMng.Init calls only when NoAdsFlag is false, starts the
 * Adgen coroutine for the banner, rectangle and interstitial slots of ADGUnitySDK, and sets up
 * rewarded video through VAMPUnitySDK. Both SDKs report back through the callback methods here,
 * which retry failed loads, restore MainBgm volume, toggle the game's hint button and grant
 * rewards by RewardType. The static InstReceive, InstWaitCnt and InstCnt hold interstitial state
 * that DataMng also writes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;

/// <summary>
/// 共通管理
/// </summary>
public class CmnMng : MonoBehaviour, VAMPUnitySDK.IVAMPListener, VAMPUnitySDK.IVAMPAdvancedListener{
    // ローディング判定
    public static bool processFlag;

    /// <summary>
    /// Static so any class can read it; it stays empty until Awake runs.
    /// </summary>
    public static string UUID = string.Empty;

    // アナリティクス
    public CGoogleAnalytics ga;
    
    #region インタースティシャル広告用

    // インタースティシャル広告の待機上限
    public static int InstWaitCnt;
    // インタースティシャル広告の待機カウンタ
    public static int InstCnt;
    // インタースティシャル広告の受信可否
    public static bool InstReceive;
    #endregion

    /// <summary>
    /// Either branch ends in exactly one Analytics call, so a startup view is logged on the first
    /// launch and on later launches alike.
    /// </summary>
    private void Awake () {
        if ( !PlayerPrefs.HasKey ( "setUUIDmock" ) )
        {
            makeUUID();
        }
        else
        {
            UUID = PlayerPrefs.GetString( "setUUIDmock" );
            Analytics();
        }
	}

    /// <summary>
    /// UUID製造
    /// </summary>
    private void makeUUID()
    {
        // The lines below store whatever the static UUID holds once Functions.makeUUID returns, so
        // later launches take the else branch in Awake.
        Functions.makeUUID();

        PlayerPrefs.SetString ( "setUUIDmock", UUID );
        // Save writes the prefs to disk at once instead of leaving that to a normal quit.
        PlayerPrefs.Save();

        Analytics();
    }
    /// <summary>
    /// アナリティクス記録用処理
    /// </summary>
    private void Analytics()
    {
        // 環境を付加情報として取得
        string applicationPlatformString = "PC";
        // Any platform other than Android or iPhone, the editor included, keeps the "PC" tag.
        if (Application.platform == RuntimePlatform.Android)
        {
            applicationPlatformString = "And";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            applicationPlatformString = "iOS";
        }
        
        // アナリティクス記録
        string appname = "◯◯を探せだよ！" + "_" + applicationPlatformString + "_" + Application.version;
        // appname joins the title, the platform tag and the version, e.g. it ends in _And_1.2 for
        // an Android build of version 1.2.
        ga.appversion = Application.version;
        ga.appname = appname;
        // The app view is sent between TrackSession(true) and TrackSession(false), so it falls
        // inside its own session start and end.
        ga.analytics.TrackSession(true);
        ga.analytics.TrackAppview(appname + " | StartUp");
        ga.analytics.TrackSession(false);
    }
    void Update () {
	    // Unity reports the Android back button as Escape; the key is ignored on other platforms.
	    if ( Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape) ) {
            // アプリを終了する
            Application.Quit();
            return;
        }
    }
    /// <summary>
    /// 広告初期化
    /// </summary>
    public void AdInit()
    {
        // ADG
        StartCoroutine("Adgen");

        // VAMP
        VampInit();
    }
    /// <summary>
    /// Configures the three ADGUnitySDK slots in the order banner, rectangle, interstitial. It runs
    /// as a coroutine because the interstitial part waits across frames for canCallADG.
    /// </summary>
    IEnumerator Adgen()
    {
        // Cleared before any load, so it turns true only after ADGReceiveAd sees the interstitial
        // ID.
        InstReceive = false;

        float ADGw = 0;
        float ADGh = 0;
        // On iPad the ad area is half the screen in pixels. Elsewhere the pixels are divided by
        // UiMng.scrnMag; e.g. a 1080-wide screen gives scrnMag 3 and ADGw 360.
        if ( SystemInfo.deviceModel.Contains("iPad") )
        {
            ADGw = Screen.width / 2;
            ADGh = Screen.height / 2;
        }
        else
        {
            ADGw = Screen.width / UiMng.scrnMag;
            ADGh = Screen.height / UiMng.scrnMag;
        }
        // バナー広告
        float scale = 0f;
        // scale maps the 320-wide base size onto ADGw: 360 / 320 gives 1.125, so on iPhone the
        // banner is 360 by 56 and the rectangle 337 by 281 after int truncation.
        if ( SystemInfo.deviceModel.Contains("iPad") ) {
            scale = 2f;
        }
        else {
            scale = ADGw/320f;
        }

        ADGUnitySDK_BN.AndroidLocationID = "ADG_BANNER_ANDROID_LOCATION_ID";
        ADGUnitySDK_BN.IOSLocationID = "ADG_BANNER_IOS_LOCATION_ID";

        if (Application.platform == RuntimePlatform.Android)
        {
            // Android takes the SP type at scale 1. Width, Height and the easy-position flag are
            // set only for iPhone.
            ADGUnitySDK_BN.AdType = "SP";
            ADGUnitySDK_BN.Scale = 1.0f;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            ADGUnitySDK_BN.AdType = "FREE";
            ADGUnitySDK_BN.Scale = scale;
            ADGUnitySDK_BN.Width = (int)ADGw;
            ADGUnitySDK_BN.Height = (int)(50 * scale);
            ADGUnitySDK_BN.IsIOSEasyPosition = true;
            // For iPads whose model number, parsed by UiMng, is above 7, easy positioning is
            // turned off and the banner is placed by hand. It is centred for a 640-wide banner and
            // placed 120 above the bottom of ADGh; e.g. ADGw 1024 gives X 192.
            if ( SystemInfo.deviceModel.Contains("iPad") && UiMng.iPadNo > 7 )
            {
                ADGUnitySDK_BN.IsIOSEasyPosition = false;
                ADGUnitySDK_BN.X = ( ADGw - 640 )/ 2;
                ADGUnitySDK_BN.Y = ADGh - 100 - 20;
            }
        }

        ADGUnitySDK_BN.IsExpandFrame = true;
        ADGUnitySDK_BN.Hidden = false;
        ADGUnitySDK_BN.Horizontal = "CENTER";
        ADGUnitySDK_BN.Vertical = "BOTTOM";
        // The SDK is given this GameObject's name as MessageObjName; the ADG* methods below are
        // the receivers on this object.
        ADGUnitySDK_BN.MessageObjName = this.name;
        // NOADS購入フラグoff
        if ( !DataMng.NoAdsFlag ) {
            // The configuration above runs even when NoAdsFlag is set; only the initADG start is
            // skipped.
            ADGUnitySDK_BN.initADG();
        }

        // レクタングル広告
        ADGUnitySDK_RC.AndroidLocationID = "ADG_RECT_ANDROID_LOCATION_ID";
        ADGUnitySDK_RC.IOSLocationID = "ADG_RECT_IOS_LOCATION_ID";

        if (Application.platform == RuntimePlatform.Android)
        {
            ADGUnitySDK_RC.AdType = "RECT";
            ADGUnitySDK_RC.Scale = 1.0f;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            ADGUnitySDK_RC.AdType = "FREE";
            ADGUnitySDK_RC.Scale = scale;
            ADGUnitySDK_RC.Width = (int)(300 * scale);
            ADGUnitySDK_RC.Height = (int)(250 * scale);
        }

        ADGUnitySDK_RC.IsIOSEasyPosition = true;
        ADGUnitySDK_RC.Horizontal = "CENTER";
        ADGUnitySDK_RC.Vertical = "CENTER";
        ADGUnitySDK_RC.IsExpandFrame = false;
        // Starts hidden, unlike the banner; nothing in this class sets Hidden back to false.
        ADGUnitySDK_RC.Hidden = true;
        ADGUnitySDK_RC.MessageObjName = this.name;
        // NOADS購入フラグoff
        if ( !DataMng.NoAdsFlag ) {
            ADGUnitySDK_RC.initADG();
        }

        // インタースティシャル広告
        ADGUnitySDK_IS.AndroidInterLocationID = "ADG_INTERSTITIAL_ANDROID_LOCATION_ID";
        ADGUnitySDK_IS.IOSInterLocationID = "ADG_INTERSTITIAL_IOS_LOCATION_ID";
        ADGUnitySDK_IS.BackgroundType = 0;
        ADGUnitySDK_IS.CloseButtonType = 1;
        ADGUnitySDK_IS.Span = 100;
        ADGUnitySDK_IS.IsPercentage = true;
        ADGUnitySDK_IS.IsPreventAccidentClick = false;
        ADGUnitySDK_IS.IsInterstitialFullScreen = true;
        ADGUnitySDK_IS.MessageObjName = this.name;
        // NOADS購入フラグoff
        if ( !DataMng.NoAdsFlag ) {
            ADGUnitySDK_IS.initInterADG();

            // Polls once per frame via yield return null until canCallADG returns true. If it
            // never does, the coroutine keeps waiting and loadInterADG is never reached.
            while( true ) {
                if( ADGUnitySDK_IS.canCallADG() ) {
                    break;
                }
                yield return null;
            }

            ADGUnitySDK_IS.loadInterADG();
        }
    }

    // 広告取得成功時のコールバックメソッド
    void ADGReceiveAd(string msg)
    {
        Debug.Log("ADGReceiveAd" + msg);
        // Matching is by substring: a message containing either platform's interstitial location
        // ID marks the interstitial as received. Banner and rectangle receipts are only logged.
        if(msg.IndexOf(ADGUnitySDK_IS.AndroidInterLocationID) != -1 || msg.IndexOf(ADGUnitySDK_IS.IOSInterLocationID) != -1)
        {
            InstReceive = true;
        }
    }

    // 広告取得失敗時のコールバックメソッド
    void ADGFailedToReceiveAd(string msg)
    {
        // Checks banner, then rectangle, then interstitial, and retries only the first slot whose
        // location ID appears in the message; a message that matches no slot is just logged.
        Debug.Log("ADGFailedToReceiveAd msg: " + msg);
        // バナー
        if(msg.IndexOf(ADGUnitySDK_BN.IOSLocationID) != -1 || msg.IndexOf(ADGUnitySDK_BN.AndroidLocationID) != -1) 
        {
            ADGUnitySDK_BN.loadADG();
            return;
        }
        // レクタングル
        if(msg.IndexOf(ADGUnitySDK_RC.IOSLocationID) != -1 || msg.IndexOf(ADGUnitySDK_RC.AndroidLocationID) != -1)
        {
            ADGUnitySDK_RC.loadADG();
            return;
        }
        // インタースティシャル
        if(msg.IndexOf(ADGUnitySDK_IS.AndroidInterLocationID) != -1 || msg.IndexOf(ADGUnitySDK_IS.IOSInterLocationID) != -1)
        {
            ADGUnitySDK_IS.loadInterADG();
        }
    }

    // エラー回数超過時のコールバックメソッド
    void ADGExceedErrorLimit(string msg)
    {
        Debug.Log(msg);
    }

    // インターネット未接続時のコールバックメソッド
    void ADGNeedConnection(string msg)
    {
        Debug.Log(msg);
    }

    // フィラー通知
    void ADGReceiveFiller(string msg)
    {
        Debug.Log(msg);
    }

    // インタースティシャル閉じる
    void ADGInterstitialClose(string msg)
    {
        Debug.Log(msg);

        // Puts MainBgm back to full volume after the interstitial, then clears InstReceive and
        // starts loading the next interstitial.
        SoundMng.mng.MainBgm.volume = 1.0f;

        InstReceive = false;

        ADGUnitySDK_IS.loadInterADG();
    }
    #region VAMP

    public void VampInit()
    {
        string setPlacementId = "VAMP_PLACEMENT_ID";    //  Load する placement id

        VAMPUnitySDK.initialize(setPlacementId);

        // Both listeners are set before load, so this object receives the plain and the advanced
        // callbacks for that load.
        VAMPUnitySDK.setVAMPListener(this);     //  通常はこちらを使用
        VAMPUnitySDK.setAdvancedListener(this);

        VAMPUnitySDK.load();
    }

    /// <summary>
    /// 広告受信に成功した時のコールバック
    /// </summary>
    /// <param name="placementId">受信に成功した広告枠 ID</param>
    /// <param name="adnwName">受信に成功した広告ネットワーク名</param>
    public void VAMPDidReceive(string placementId, string adnwName)
    {
        Debug.LogFormat("[VAMPUnitySDK] VAMPDidReceive: {0} {1}", placementId, adnwName);
        
        // ヒントボタンを復活させる
        if ( UiMng.mng.GameScene.activeSelf && !UiMng.mng.GameScene.GetComponent<GmMng>().HintObj.activeSelf )
        {
            // Acts only while GameScene is active and HintObj is hidden; the same guard in
            // VAMPDidFailToShow turns the button off again and shows HintStrike.
            UiMng.mng.GameScene.GetComponent<GmMng>().HintButton.interactable = true;
            UiMng.mng.GameScene.GetComponent<GmMng>().HintStrike.enabled = false;
        }
    }

    /// <summary>
    /// 広告のロードに失敗した時のコールバック
    /// </summary>
    /// <param name="error">エラー情報</param>
    /// <param name="placementId">失敗した広告枠 ID</param>
    public void VAMPDidFailToLoad(VAMPUnitySDK.VAMPError error, string placementId) 
    {
        // Each load failure requests another load at once, with no count or delay.
        Debug.LogFormat("[VAMPUnitySDK] VAMPDidFailToLoad: {0} {1}", error, placementId);

        // 再度広告読み込み
        VAMPUnitySDK.load();     
    }

    /// <summary>
    /// 広告の再生に失敗した時のコールバック
    /// </summary>
    /// <param name="error">エラー情報</param>
    /// <param name="placementId">失敗した広告配置 ID</param>
    public void VAMPDidFailToShow(VAMPUnitySDK.VAMPError error, string placementId) 
    {
        Debug.LogFormat("[VAMPUnitySDK] VAMPDidFailToShow: {0} {1}", error, placementId);
        
        // ヒントボタンを無効にする
        if ( UiMng.mng.GameScene.activeSelf && !UiMng.mng.GameScene.GetComponent<GmMng>().HintObj.activeSelf )
        {
            UiMng.mng.GameScene.GetComponent<GmMng>().HintButton.interactable = false;
            UiMng.mng.GameScene.GetComponent<GmMng>().HintStrike.enabled = true;
        }

        // Sets MainBgm back to full volume, as VAMPDidClose and ADGInterstitialClose also do.
        SoundMng.mng.MainBgm.volume = 1.0f;
        
        // 再度広告読み込み
        VAMPUnitySDK.load();     
    }

    /// <summary>
    /// 動画の視聴が完了した時のコールバック
    /// </summary>
    /// <param name="placementId">広告配置 ID</param>
    /// <param name="adnwName">視聴が完了した広告ネットワーク名</param>
    public void VAMPDidComplete(string placementId, string adnwName)
    {
        // Starts the next load before the reward is granted; GetReward then acts on RewardType.
        Debug.LogFormat("[VAMPUnitySDK] VAMPDidComplete: {0} {1}", placementId, adnwName);
        
        // 広告読み込み
        VAMPUnitySDK.load();

        // 報酬判定
        GetReward();
    }

    /// <summary>
    /// 広告が閉じた時のコールバック
    /// </summary>
    /// <param name="placementId">広告配置 ID</param>
    /// <param name="adnwName">再生していた広告ネットワーク名</param>
    public void VAMPDidClose(string placementId, string adnwName)
    {
        // Reloads only if isReady reports that no ad is waiting, so no extra load is requested
        // while one is already ready.
        Debug.LogFormat("[VAMPUnitySDK] VAMPDidClose: {0} {1}", placementId, adnwName);

        SoundMng.mng.MainBgm.volume = 1.0f;

        // 広告が用意されていない場合
        if (!VAMPUnitySDK.isReady ())
        {
            // 広告読み込み
            VAMPUnitySDK.load();
        }
    }

    /// <summary>
    /// 期限切れで広告が閉じた時のコールバック
    /// </summary>
    /// <param name="placementId">広告配置 ID</param>
    public void VAMPDidExpired(string placementId) 
    {
        Debug.LogFormat("[VAMPUnitySDK] VAMPDidExpired: {0}", placementId);

        // 広告読み込み
        VAMPUnitySDK.load();
    }

    /// <summary>
    /// 広告のロードが開始した時のコールバック
    /// </summary>
    /// <param name="placementId">ロードを開始した広告配置 ID</param>
    /// <param name="adnwName">ロードを開始した広告ネットワーク名</param>
    public void VAMPLoadStart(string placementId, string adnwName) 
    { 
        Debug.LogFormat("[VAMPUnitySDK] VAMPLoadStart: {0} {1}", placementId, adnwName);
    }

    /// <summary>
    /// 広告のロード結果のコールバック
    /// </summary>
    /// <param name="placementId">広告配置 ID</param>
    /// <param name="success">true: 成功 false: 失敗</param>
    /// <param name="adnwName">広告ネットワーク名</param>
    /// <param name="message">メッセージ</param>
    public void VAMPLoadResult(string placementId, bool success, string adnwName, string message) 
    { 
        Debug.LogFormat("[VAMPUnitySDK] VAMPLoadResult: {0} {1} {2} {3}", placementId, success, adnwName, message);
    }

    /// <summary>
    /// Static, so it needs no instance. Only RewardType "hint" has an effect, which shows HintObj,
    /// unlocks the hint button and hides HintStrike; any other value, null included, does nothing.
    /// </summary>
    static public void GetReward()
    {
        // ヒントボタン
        if ( RewardType == "hint" )
        {
            UiMng.mng.GameScene.GetComponent<GmMng>().HintObj.SetActive(true);
            UiMng.mng.GameScene.GetComponent<GmMng>().HintButton.interactable = true;
            UiMng.mng.GameScene.GetComponent<GmMng>().HintStrike.enabled = false;
        }
    }

    /// <summary>
    /// Read by GetReward; nothing in this class assigns it.
    /// </summary>
    public static string RewardType;
    #endregion
}
