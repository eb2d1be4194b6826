/*
 * Lists the user's own questions as scrollable buttons. Init destroys earlier buttons and requests
 * the "User" list from DatabaseMng. SelectBtnCreate adds one button per entry, and LoadEnd
 * switches between the list, a retry prompt and an empty-list message. The static initFlag caches
 * a successful load, so later visits only reactivate the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UserMng : MonoBehaviour
{
	public GameObject LoadText;
	public GameObject Viewport;
	public GameObject ScrollCont;
	public RectTransform SelectBtn;

	/// <summary>
	/// Static, so the value is shared by every instance; it is set only in LoadEnd.
	/// </summary>
	public static bool initFlag;

	List<GameObject> slctBtns = new List<GameObject>();

	public void Init()
	{
		if (!initFlag)
		{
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

		this.gameObject.SetActive(true);
		if (!initFlag)
		{
			DatabaseMng.mng.GetQestionList("User", string.Empty, 9, string.Empty, false);
		}

	}

	public void MenuCtr(string type)
	{
		SoundMng.mng.Click.Play();

		if (type == "top")
		{
			UiMng.mng.StartScene.SetActive(true);
			this.gameObject.SetActive(false);
		}
		else if (type.IndexOf("create") != -1)
		{
			CreateMng.mode = "Create";
			CreateMng.qType = int.Parse(type.Replace("create", string.Empty));
			UiMng.mng.CreateScene.SetActive(true);
			this.gameObject.SetActive(false);
		}
		else if (type == "reload")
		{
			// Fetches again only while initFlag is false, for example after a network failure.
			Init();
		}
	}

	public void SelectBtnCreate(int qType, string qID, int playCnt, int goodCnt, int badCnt, bool draft)
	{
		// Each call clones the SelectBtn template and fills SlctObjMng before calling its Init. It
		// is parented without keeping world position so it lays out inside ScrollCont.
		var tmpSlctBtn = Instantiate(SelectBtn);

		var slctBtnRef = tmpSlctBtn.GetComponent<SlctObjMng>();
		slctBtnRef.qType = qType;
		slctBtnRef.qID = qID;
		slctBtnRef.playCnt = playCnt;
		slctBtnRef.goodCnt = goodCnt;
		slctBtnRef.badCnt = badCnt;
		slctBtnRef.Init(draft);
		tmpSlctBtn.transform.SetParent(ScrollCont.transform, false);
		slctBtns.Add(tmpSlctBtn.gameObject);
	}

	public void LoadEnd(bool success, bool networkError)
	{
		if (success)
		{
			LoadText.GetComponent<Text>().enabled = false;
			Viewport.SetActive(true);
			// A success flagged with a network error still shows the list but leaves the next Init
			// free to reload.
			initFlag = !networkError;
		}
		else if (networkError)
		{
			LoadText.GetComponent<Text>().text = "<color=red>読み込み失敗</color>\n再読み込み";
			// Re-enables the LoadText button that Init disabled, so tapping it can retry.
			LoadText.GetComponent<Button>().interactable = true;
		}
		else
		{
			// A result that is neither a success nor a network error means the user has no
			// questions of their own.
			LoadText.GetComponent<Text>().text = "作った問題がありません";
		}
	}
}
