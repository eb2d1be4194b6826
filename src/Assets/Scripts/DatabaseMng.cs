/*
 * Talks to the question server for the create, list, play and review screens. Each public method
 * starts a coroutine on this component, which posts a form or fetches a file with a five-second
 * timeout. The coroutine then hands the outcome back to the scene managers reached through
 * UiMng.mng. Form posts count as successful only when there is no HTTP or network error and the
 * reply body does not contain the text "Error". Uploads take their question id from the static
 * CreateMng.qID, play and review posts take it from GmMng.qID, and list requests also read the
 * static draft and play dictionaries in DataMng. Other scripts reach this component through the
 * static mng set in Awake, so Awake must run before any call.
 */
using DarkTonic.MasterAudio;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;


/// <summary>
/// DBマネージャー
/// </summary>
public class DatabaseMng : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several instances exist, the one awakened last is the one used.
    /// </summary>
    public static DatabaseMng mng;                                                      // クラス化

    private void Awake()
    {
        mng = this;                                                                     // クラス化
    }

    // 問題アップロード
    public void QuestionUpload(int type, string json)
    {
        // The coroutine belongs to this component, so it stops if this object is disabled or
        // destroyed before the reply arrives.
        StartCoroutine(UploadControl(type, json));
    }


    // 問題アップロード
    private IEnumerator UploadControl(int type, string json)
    {
        // 問題IDの決定(UTC日時から12桁)
        CreateMng.qID = System.DateTime.UtcNow.ToString("yyssHHddMMmm");

        // サーバーへ情報を送信
        WWWForm form = new WWWForm();
        // The id is assigned before sending, so CreateMng.qID holds the new id even when the
        // upload fails. The format packs two-digit year, second, hour, day, month and minute in
        // that order, giving twelve digits.
        form.AddField("id", CreateMng.qID);
        form.AddField("uuid", CmnMng.UUID);
        form.AddField("type", type);
        form.AddField("json", json);

        using UnityWebRequest request = UnityWebRequest.Post("https://questions.example/appli/PandogSearch/CreateQ.php", form);
        // The timeout is in seconds; a request that runs longer is aborted and ends in the error
        // branch below.
        request.timeout = 5;
        yield return request.SendWebRequest();

        // サーバーへの送信が失敗した場合
        if (request.isHttpError || request.isNetworkError)
        {
            Debug.Log(request.error);
            // Alert 4 is shown both for a transport failure and for a server-reported error, so
            // the user sees one message either way.
            UiMng.mng.CreateScene.GetComponent<CreateMng>().ShowAlert(4);                          // 送信エラー警告文を表示
        }
        else
        {
            // The server reports failures inside the body, so the reply text is searched,
            // case-sensitively, for "Error" anywhere in it.
            if (request.downloadHandler.text.IndexOf("Error") == -1)    // 送信成功
            {
                UiMng.mng.CreateScene.GetComponent<CreateMng>().CreateEnd();
            }
            else
            {
                Debug.Log(request.downloadHandler.text);
                UiMng.mng.CreateScene.GetComponent<CreateMng>().ShowAlert(4);                      // 送信エラー警告文を表示
            }
        }
    }


    // 問題データの削除
    private IEnumerator DeleteControl()
    {
        WWWForm form = new WWWForm();
        // Deletes whichever id CreateMng.qID currently holds; the outcome uses alert 5 and
        // DeleteComplete in place of the upload's alert 4 and CreateEnd.
        form.AddField("id", CreateMng.qID);

        using UnityWebRequest request = UnityWebRequest.Post("https://questions.example/appli/PandogSearch/DeleteQ.php", form);
        request.timeout = 5;
        yield return request.SendWebRequest();

        // サーバーへの送信が失敗した場合
        if (request.isHttpError || request.isNetworkError)
        {
            Debug.Log(request.error);
            UiMng.mng.CreateScene.GetComponent<CreateMng>().ShowAlert(5);                          // 送信エラー警告文を表示
        }
        else
        {
            if (request.downloadHandler.text.IndexOf("Error") == -1)    // 送信成功
            {
                UiMng.mng.CreateScene.GetComponent<CreateMng>().DeleteComplete();
            }
            else
            {
                Debug.Log(request.downloadHandler.text);
                UiMng.mng.CreateScene.GetComponent<CreateMng>().ShowAlert(5);                      // 送信エラー警告文を表示
            }
        }
    }


    // 問題リストを取得
    public void GetQestionList(string mode, string sort, int qType, string id, bool except)
    {
        StartCoroutine(GetQestionListControl(mode, sort, qType, id, except));
    }


    // 問題リストを取得
    private IEnumerator GetQestionListControl(string mode, string sort, int qType, string id, bool except)
    {
        WWWForm form = new WWWForm();

        // 下書きがあればリストの一番前に追加する
        if (mode == "User" && DataMng.draftTypeDict.Count > 0)
        {
            // Draft buttons are created at once, before the request, so they stay first in the
            // list whatever the server returns; they get zero play, good and bad counts and true
            // as the last flag, while server rows get false.
            List<string> keyList = new List<string>();

            foreach (string key in DataMng.draftTypeDict.Keys)
            {
                keyList.Add(key);
            }

            // 逆順に並べる
            keyList.Reverse();

            // Drafts are added in the reverse of the dictionary's enumeration order.
            for (int y = 0; y < keyList.Count; y++)
            {
                UiMng.mng.UserScene.GetComponent<UserMng>().SelectBtnCreate(DataMng.draftTypeDict[keyList[y]], keyList[y], 0, 0, 0, true);
            }
        }

        form.AddField("mode", mode);
        form.AddField("sort", sort);
        form.AddField("uuid", CmnMng.UUID);
        form.AddField("qType", qType);
        form.AddField("id", id);

        // Only Select mode with except set sends already cleared questions to exclude; every other
        // case sends the literal text null.
        if (mode == "Select" && except && DataMng.playDict.Count > 0)
        {
            string exceptID = string.Empty;

            // Keys and Values of one Dictionary enumerate in the same order, so index y in both
            // lists refers to the same entry.
            List<string> keyList = new List<string>(DataMng.playDict.Keys);
            List<string> valList = new List<string>(DataMng.playDict.Values);

            for (int y = 0; y < DataMng.playDict.Count; y++)
            {
                // Builds a quoted, comma-separated list of cleared ids: entries a=clear, b=play,
                // c=clear give 'a','c'.
                if (valList[y] == "clear")
                {
                    if (exceptID.Length == 0)
                    {
                        exceptID += "'";
                    }
                    else
                    {
                        exceptID += ",'";
                    }

                    exceptID += keyList[y] + "'";
                }
            }

            // If no entry is marked clear, the string stays empty and the same null text as in the
            // other cases is sent.
            if (exceptID == string.Empty)
            {
                form.AddField("except", "null");
            }
            else
            {
                form.AddField("except", exceptID);
            }
        }
        else
        {
            form.AddField("except", "null");
        }

        using UnityWebRequest request = UnityWebRequest.Post("https://questions.example/appli/PandogSearch/GetList.php", form);
        request.timeout = 5;
        yield return request.SendWebRequest();

        // サーバーへの送信が失敗した場合
        if (request.isHttpError || request.isNetworkError)
        {
            Debug.Log(request.error);
            // On transport failure the second LoadEnd argument is true in User mode; the first
            // tells whether draft buttons were already shown.
            if (mode == "User")
            {
                if (DataMng.draftTypeDict.Count > 0)
                {
                    UiMng.mng.UserScene.GetComponent<UserMng>().LoadEnd(true, true);
                }
                else
                {
                    UiMng.mng.UserScene.GetComponent<UserMng>().LoadEnd(false, true);
                }
            }
            else if (mode == "Select")
            {
                // Select mode reports a transport failure as LoadEnd(false, false), while an empty
                // reply below gives LoadEnd(false, true).
                UiMng.mng.SelectScene.GetComponent<SelectMng>().LoadEnd(false, false);
            }
            else if (mode == "Search")
            {
                UiMng.mng.SelectScene.GetComponent<SelectMng>().IdSearchEnd(false);
            }
        }
        else
        {
            // An absent, empty or literal null body, or JSON that is not a list, counts as no
            // results. serchList is bound by the pattern test, so it is only usable in the else
            // branch, where every check above was false.
            if (request.downloadHandler.text == null || request.downloadHandler.text == "null" || request.downloadHandler.text == string.Empty || !(Json.Deserialize(request.downloadHandler.text) is IList serchList))
            {
                if (mode == "User")
                {
                    if (DataMng.draftTypeDict.Count > 0)
                    {
                        UiMng.mng.UserScene.GetComponent<UserMng>().LoadEnd(true, false);
                    }
                    else
                    {
                        UiMng.mng.UserScene.GetComponent<UserMng>().LoadEnd(false, false);
                    }
                }
                else if (mode == "Select")
                {
                    UiMng.mng.SelectScene.GetComponent<SelectMng>().LoadEnd(false, true);
                }
                else if (mode == "Search")
                {
                    UiMng.mng.SelectScene.GetComponent<SelectMng>().IdSearchEnd(false);
                }
            }
            else
            {
                // Each row's fields arrive as strings and are parsed with int.Parse; a missing or
                // non-numeric field throws and ends the coroutine before any LoadEnd call.
                foreach (IDictionary y in serchList)
                {
                    if (mode == "User")
                    {
                        UiMng.mng.UserScene.GetComponent<UserMng>().SelectBtnCreate(int.Parse((string)y["type"]), (string)y["id"], int.Parse((string)y["play"]), int.Parse((string)y["good"]), int.Parse((string)y["bad"]), false);
                    }
                    else if (mode == "Select")
                    {
                        UiMng.mng.SelectScene.GetComponent<SelectMng>().SelectBtnCreate(int.Parse((string)y["type"]), (string)y["id"], int.Parse((string)y["play"]), int.Parse((string)y["good"]), int.Parse((string)y["bad"]));
                    }
                    else if (mode == "Search")
                    {
                        UiMng.mng.SelectScene.GetComponent<SelectMng>().AlertContentCreate(int.Parse((string)y["type"]), (string)y["id"], int.Parse((string)y["play"]), int.Parse((string)y["good"]), int.Parse((string)y["bad"]));
                    }
                }

                if (mode == "User")
                {
                    // The User list counts as non-empty if drafts or server rows exist; no drafts
                    // and zero rows gives LoadEnd(false, false).
                    if (DataMng.draftTypeDict.Count + serchList.Count > 0)
                    {
                        UiMng.mng.UserScene.GetComponent<UserMng>().LoadEnd(true, false);
                    }
                    else
                    {
                        UiMng.mng.UserScene.GetComponent<UserMng>().LoadEnd(false, false);
                    }
                }
                else if (mode == "Select")
                {
                    UiMng.mng.SelectScene.GetComponent<SelectMng>().LoadEnd(true, false);
                }
                else if (mode == "Search")
                {
                    UiMng.mng.SelectScene.GetComponent<SelectMng>().IdSearchEnd(true);
                }
            }
        }
    }


    // 問題データを取得
    public void GetQuestionData(string mode, string id)
    {
        StartCoroutine(GetQuestionDataControl(mode, id));
    }


    // 問題データを取得
    private IEnumerator GetQuestionDataControl(string mode, string id)
    {
        using UnityWebRequest request = UnityWebRequest.Get("https://questions.example/appli/PandogSearch/Questions/" + id + ".json");
        // Question data is a static JSON file named after the id and fetched with GET, so the body
        // is not searched for "Error" here.
        request.timeout = 5;
        yield return request.SendWebRequest();

        // サーバーへの送信が失敗した場合
        if (request.isHttpError || request.isNetworkError)
        {
            Debug.Log(request.error);
            // ShowAlert and DisableCtr are started by name on CoverMng, so they run on that object
            // and stop with it rather than with this one.
            UiMng.mng.CoverObj.GetComponent<CoverMng>().StartCoroutine("ShowAlert", 0);            // エラー警告文を表示
        }
        else
        {
            // 問題データが存在しなかった場合
            if (request.downloadHandler.text == null || request.downloadHandler.text == "null" || request.downloadHandler.text == string.Empty)
            {
                UiMng.mng.CoverObj.GetComponent<CoverMng>().StartCoroutine("ShowAlert", 0);        // エラー警告文を表示
            }
            else
            {
                // MiniJSON yields numbers as long or double, so every field goes through ToString
                // before int.Parse or float.Parse. The root must be a dictionary holding answer
                // and a question list, or the lookups below throw.
                Dictionary<string, object> quest = Json.Deserialize(request.downloadHandler.text) as Dictionary<string, object>;
                int ans = int.Parse(quest["answer"].ToString());
                // count numbers the characters in file order from 0 and is passed to each created
                // object along with the answer.
                int count = 0;

                foreach (IDictionary charas in (IList)quest["question"])
                {
                    if (mode == "User")
                    {
                        UiMng.mng.CreateScene.GetComponent<CreateMng>().CharaObjCreate(count, ans, int.Parse(charas["tab"].ToString()), int.Parse(charas["cno"].ToString()), int.Parse(charas["size"].ToString()), int.Parse(charas["angle"].ToString()), int.Parse(charas["reverse"].ToString()), float.Parse(charas["x"].ToString()), float.Parse(charas["y"].ToString()));
                        count++;
                    }
                    else if (mode == "Select")
                    {
                        UiMng.mng.GameScene.GetComponent<GmMng>().CharaObjCreate(count, ans, int.Parse(charas["tab"].ToString()), int.Parse(charas["cno"].ToString()), int.Parse(charas["size"].ToString()), int.Parse(charas["angle"].ToString()), int.Parse(charas["reverse"].ToString()), float.Parse(charas["x"].ToString()), float.Parse(charas["y"].ToString()));
                        count++;

                    }
                }

                // DisableCtr starts after all characters are created and before CreateEnd; in a
                // mode other than User or Select only this step runs.
                UiMng.mng.CoverObj.GetComponent<CoverMng>().StartCoroutine("DisableCtr");

                if (mode == "User")
                {
                    UiMng.mng.CreateScene.GetComponent<CreateMng>().CreateEnd();
                }
                else if (mode == "Select")
                {
                    UiMng.mng.GameScene.GetComponent<GmMng>().CreateEnd();
                }
            }
        }
    }


    // 再生回数を送信
    private IEnumerator PlayCntData()
    {
        WWWForm form = new WWWForm();
        // Posts a play for GmMng.qID; the outcome is only logged and nothing is shown to the user.
        form.AddField("mode", "play");
        form.AddField("id", GmMng.qID);

        using UnityWebRequest request = UnityWebRequest.Post("https://questions.example/appli/PandogSearch/EditQ.php", form);
        request.timeout = 5;
        yield return request.SendWebRequest();

        // サーバーへの送信が失敗した場合
        if (request.isHttpError || request.isNetworkError)
        {
            Debug.Log(request.error);
        }
        else
        {
            if (request.downloadHandler.text.IndexOf("Error") != -1)    // エラー
            {
                Debug.Log(request.downloadHandler.text);
            }
        }
    }


    // 評価を送信
    public void ReviewCntData(string type, string time)
    {
        StartCoroutine(ReviewCntDataControl(type, time));
    }


    // 評価を送信
    private IEnumerator ReviewCntDataControl(string type, string time)
    {
        WWWForm form = new WWWForm();
        form.AddField("mode", "review");
        // Both the id sent and the item whose counts change come from GmMng statics, so they must
        // refer to the same question when this is sent.
        form.AddField("id", GmMng.qID);
        form.AddField("type", type);
        form.AddField("time", time);

        using UnityWebRequest request = UnityWebRequest.Post("https://questions.example/appli/PandogSearch/EditQ.php", form);
        request.timeout = 5;
        yield return request.SendWebRequest();

        // サーバーへの送信が失敗した場合
        if (request.isHttpError || request.isNetworkError)
        {
            Debug.Log(request.error);
        }
        else
        {
            if (request.downloadHandler.text.IndexOf("Error") == -1)    // 送信成功
            {
                // On success the locally shown counts are adjusted without refetching. First adds
                // one to the chosen side; Not moves one from the other side, so good 3, bad 2 with
                // type good becomes 4 and 1. Any other time value leaves the counts unchanged.
                int increase = 1;

                if (time == "First")
                {
                    if (type == "good")
                    {
                        GmMng.slctObjMng.goodCnt += increase;
                    }
                    else if (type == "bad")
                    {
                        GmMng.slctObjMng.badCnt += increase;
                    }
                }
                else if (time == "Not")
                {
                    if (type == "good")
                    {
                        GmMng.slctObjMng.goodCnt += increase;
                        GmMng.slctObjMng.badCnt -= increase;
                    }
                    else if (type == "bad")
                    {
                        GmMng.slctObjMng.goodCnt -= increase;
                        GmMng.slctObjMng.badCnt += increase;
                    }
                }

                // The selected item and the review buttons are refreshed on every successful
                // reply, even when no count changed.
                GmMng.slctObjMng.Init(false);

                UiMng.mng.GameScene.GetComponent<GmMng>().ReviewBtnInit();
            }
            else
            {
                Debug.Log(request.downloadHandler.text);
            }
        }
    }
}
