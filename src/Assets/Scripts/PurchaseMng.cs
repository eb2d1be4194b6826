/*
 * Sets up Unity IAP with a single non-consumable ad-removal product and handles buying and
 * restoring it from the start screen. The store controller, extension provider and the purchase
 * and restore flags are static, so they outlive this component and are shared by the static
 * Purchase and Restore entry points and the store callbacks. Buying the ad-removal product first
 * tries a restore; if no success is recorded within three seconds, RestoreResult falls back to a
 * real purchase. Results are reported to StartMng.PurchaseEnd, with restoreFlag telling it whether
 * a restore was in progress.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;


/// <summary>
/// 課金マネージャー
/// </summary>
public class PurchaseMng : MonoBehaviour, IStoreListener
{
    public static PurchaseMng purchaseMng;                                          // クラス化

    // 課金商品
    public static string[] ConsumableID = { };                          // 消費型商品のID
    /// <summary>
    /// NonConsumableID[0] is the key compared against during initialization, purchase and
    /// ProcessPurchase.
    /// </summary>
    public static string[] NonConsumableID = { "NoAds" };     // 非消耗品商品のID

    public static IStoreController storeController;                                 // 課金システム
    public static IExtensionProvider extensionProvider;                             // store固有の決済システム

    public static string itemID;                                                    // 購入商品のID
    /// <summary>
    /// purchaseFlag and itemID carry a pending purchase through the restore attempt to
    /// RestoreResult.
    /// </summary>
    public static bool purchaseFlag;                                                // 購入ボタンから判定
    public static bool restoreFlag;                                                 // 復元ボタンから判定
    public static bool restoreSuccess;                                              // 復元成功判定

    // 課金初期設定
    public void Start()
    {
        purchaseMng = this;                                                         // クラス化
        // The flags are reset on every Start, but the store is initialized only once, because
        // storeController stays set across instances.
        itemID = string.Empty;
        purchaseFlag = false;
        restoreFlag = false;
        restoreSuccess = false;

        // ストアコントローラがNullの場合
        if (storeController == null)
        {
            // 課金初期化
            InitializePurchasing();
        }
    }


    // 課金初期化
    public void InitializePurchasing()
    {
        Debug.Log("InitializePurchasing");

        // Returns early when both store objects are already set, so a second call does not
        // initialize again.
        if (IsInitialized()) { return; }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // 公開鍵設定
        string yourPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(yourPublicKey);

        // 非消費型アイテム登録（第1引数:アイテムID 第2引数:商品タイプ 第3引数:ストア別ID）
        builder.AddProduct(NonConsumableID[0], ProductType.NonConsumable, new IDs
        {
            { "jp.rc.pnadog.search.noads",AppleAppStore.Name },
            { "jp.rc.pnadog.search.noads",GooglePlay.Name },
        });

        // Initialization is asynchronous; the store answers through OnInitialized or
        // OnInitializeFailed on this object.
        UnityPurchasing.Initialize(this, builder);
    }


    // すでに初期化していないか確認
    private bool IsInitialized()
    {
        return storeController != null && extensionProvider != null;
    }


    // 課金初期化に成功したら呼ばれる
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized");

        // 引数を変数に保管
        storeController = controller;
        extensionProvider = extensions;

        foreach (var product in controller.products.all)
        {
            // A product with a receipt is already owned; for the ad-removal product the banner is
            // hidden and the flag saved, so ownership is restored at startup without user action.
            if (product.hasReceipt)
            {
                Debug.Log("Product has receipt id: " + product.definition.id);

                if (product.definition.id == NonConsumableID[0] && !DataMng.NoAdsFlag)
                {
                    // 広告非表示
                    ADGUnitySDK_BN.hideADG();
                    DataMng.NoAdsFlag = true;
                }

                DataMng.Save();
            }
        }
    }


    // 課金初期化に失敗したら呼ばれる
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed Reason:" + error);
    }


    // ストアへ購入処理をリクエストする
    public static void Purchase(string id)
    {
        purchaseFlag = false;
        restoreFlag = false;
        restoreSuccess = false;

        Debug.Log("Purchase Start id: " + id);

        // 非消費型アイテム
        if (id == NonConsumableID[0])
        {
            // If ads are not yet removed, the purchase starts as a restore with purchaseFlag set,
            // so an earlier purchase is recovered rather than charged again; if the flag is
            // already set, the store is asked to buy directly.
            if (!DataMng.NoAdsFlag)
            {
                purchaseFlag = true;
                itemID = id;
                Restore();
            }
            else
            {
                storeController.InitiatePurchase(id);
            }
        }
        else
        {
            // 任意商品の通常購入
            storeController.InitiatePurchase(id);
        }
    }


    // アイテム購入処理完了の際に呼ばれる
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        string id = args.purchasedProduct.definition.id;
        Debug.Log("ProcessPurchase: " + id);

        // The flag check keeps the banner hide, the save and the button updates from running twice
        // for an already owned product.
        if (id == NonConsumableID[0] && !DataMng.NoAdsFlag)
        {
            // 広告非表示
            ADGUnitySDK_BN.hideADG();
            DataMng.NoAdsFlag = true;
            DataMng.Save();
            UiMng.mng.StartScene.GetComponent<StartMng>().NoAdsBtn.interactable = false;
            UiMng.mng.StartScene.GetComponent<StartMng>().NoAdsStrike.enabled = true;
        }

        UiMng.mng.StartScene.GetComponent<StartMng>().PurchaseEnd(true, restoreFlag);

        // Complete tells Unity IAP the transaction is finished and need not be delivered again.
        return PurchaseProcessingResult.Complete;
    }


    // 課金処理が失敗したら呼ばれる
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        UiMng.mng.StartScene.GetComponent<StartMng>().PurchaseEnd(false, restoreFlag);
    }


    // リストア（復元）リクエスト
    public static void Restore()
    {
        Debug.Log("Restore Start");
        restoreFlag = true;

        // The restore goes through the Apple extension; its callback receives whether the restore
        // request itself succeeded.
        var Iaprop = extensionProvider.GetExtension<IAppleExtensions>();

        Iaprop.RestoreTransactions(OnTransactionsRestored);
    }


    // リストアリクエストの結果
    public static void OnTransactionsRestored(bool result)
    {
        Debug.Log("OnTransactionsRestored: " + result);

        if (result == true)
        {
            // The wait runs on the component stored in Start, since this static method has no
            // instance of its own.
            purchaseMng.StartCoroutine(RestoreResult());
        }
        else
        {
            // 処理失敗
            restoreFlag = false;
            UiMng.mng.StartScene.GetComponent<StartMng>().PurchaseEnd(false, restoreFlag);
        }
    }


    // リストア（復元）の結果
    public static System.Collections.IEnumerator RestoreResult()
    {
        float wait = 3.0f;
        Debug.Log("RestoreResult Wait Time is " + wait + "sec");

        // リストア（復元）処理の一部でasync関数を使用している為、
        // ３秒待ち、成功判定が入らなければ失敗とする
        yield return new WaitForSeconds(wait);

        // A recorded success, or no pending purchase, ends the coroutine without action; only a
        // pending purchase with no success reaches InitiatePurchase, with restoreFlag cleared so
        // the result is reported as a purchase.
        if (restoreSuccess == false && purchaseFlag == false)
        {
            // リストア&購入の際に使用するので何もしない
        }
        else if (restoreSuccess == false && purchaseFlag == true)
        {
            // リストア失敗時、購入処理へ
            restoreFlag = false;
            storeController.InitiatePurchase(itemID);
        }
    }
}
