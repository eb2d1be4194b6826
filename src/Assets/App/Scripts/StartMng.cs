/*
 * Drives the start menu and its ad-removal purchase flow. Buttons pass a command string to
 * MenuCtr, which switches to another panel and hides this one, opens an external link, or steps
 * through the purchase dialog. "adremove" shows the platform's purchase button with alert content
 * 0. "buy" or "restore" hides the alert, calls PurchaseMng and starts a spinning loading overlay.
 * PurchaseEnd takes the outcome, stops the spinner and either shows alert content 1 or closes
 * everything.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartMng : MonoBehaviour
{
	public Button NoAdsBtn;
	public Image NoAdsStrike;
	public Text PriceText;
	public GameObject[] AlertContents;
	public GameObject[] PuurchaseBtns;
	public GameObject LoadingObj;
	public GameObject CircleObj;

	public void Init()
	{
		// Once ads are removed, the button is disabled and the strike image is shown; otherwise it
		// is the reverse.
		NoAdsBtn.interactable = (!DataMng.NoAdsFlag);
		NoAdsStrike.enabled = DataMng.NoAdsFlag;
	}

	public void MenuCtr(string type)
	{
		// The click sound plays for every command, including strings that match no branch.
		SoundMng.mng.Click.Play();

		if (type == "select")
		{
			UiMng.mng.SelectScene.GetComponent<SelectMng>().Init();
			this.gameObject.SetActive(false);
		}
		else if (type == "user")
		{
			UiMng.mng.UserScene.GetComponent<UserMng>().Init();
			this.gameObject.SetActive(false);
		}
		else if (type == "rule")
		{
			UiMng.mng.RuleScene.SetActive(true);
			this.gameObject.SetActive(false);
		}
		else if (type == "chara")
		{
			UiMng.mng.CharaScene.SetActive(true);
			this.gameObject.SetActive(false);
		}
		else if (type == "adremove")
		{
			// Index 0 is the Android purchase button, and every other platform uses index 1.
			if (Application.platform == RuntimePlatform.Android)
			{
				PuurchaseBtns[0].SetActive(true);
			}
			else
			{
				PuurchaseBtns[1].SetActive(true);
			}

            ShowAlert(0);
		}
		else if (type == "book")
		{
			Application.OpenURL("https://amzn.to/2CkbWHQ");
		}
		else if (type == "TelleVio")
		{
			// iPhone opens an in-app store view, while Android and all other platforms open the
			// same web page.
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				storeManager.showStoreWithProduct("APP_STORE_DEVELOPER_ID");
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				Application.OpenURL("https://ad.studio.example/applist/all.php?Name=PandogSearch");
			}
			else
			{
				Application.OpenURL("https://ad.studio.example/applist/all.php?Name=PandogSearch");
			}
		}
		else if (type == "buy")
		{
			HideAlert();
			ShowLoadingObj("NoAds");
		}
		else if (type == "restore")
		{
			HideAlert();
			ShowLoadingObj("Restore");
		}
		else if (type == "close")
		{
			LoadingObj.SetActive(false);
			HideAlert();
		}
	}

	public void ShowAlert(int no)
	{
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

	void ShowLoadingObj(string type)
	{
		if (type == "NoAds")
		{
			PurchaseMng.Purchase("NoAds");
		}
		else
		{
			PurchaseMng.Restore();
		}
		LoadingObj.SetActive(true);
		// Rotating to -720 over 4 seconds with a linear loop makes two full turns every 4 seconds
		// (180 degrees per second) until the iTween component is destroyed.
		iTween.RotateTo(CircleObj, iTween.Hash("z", -720, "time", 4, "looptype", iTween.LoopType.loop, "easeType", "linear"));
	}

	public void PurchaseEnd(bool success, bool restore)
	{
		if (success)
		{
			// On success, only the tween is removed and LoadingObj stays active beneath the alert;
			// "close" hides both later.
			if (CircleObj.GetComponent<iTween>() != null)
			{
				Destroy(CircleObj.GetComponent<iTween>());
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				// On Android, a successful restore shows no alert; on other platforms, alert 1
				// appears for both purchase and restore.
				if (!restore)
				{
					ShowAlert(1);
				}
			}
			else
			{
				ShowAlert(1);
			}
		}
		else
		{
			// On failure, the overlay and any alert close without a message.
			Destroy(CircleObj.GetComponent<iTween>());
			LoadingObj.SetActive(false);
			HideAlert();
		}
	}
}
