using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public abstract class BrowseAndPlayBase : GameTest
{
    /// <summary>
    /// A question body with a single object. Every test puts this same body, so only the id and the
    /// type given to Put differ between questions.
    /// </summary>
    protected const string Json = "{\"answer\": 0, \"question\":[{\"tab\": 0,\"cno\": 1,\"size\": 3,\"angle\": 0,\"reverse\": 1,\"x\": -40,\"y\": 60}]}";

    /// <summary>
    /// Run(1) comes before the manager is returned, so a caller can read the list straight away.
    /// </summary>
    protected SelectMng OpenSelect()
    {
        OpenStart().MenuCtr("select");
        Run(1);
        return Scene<SelectMng>(UiMng.mng.SelectScene);
    }

    /// <summary>
    /// Gives the ids in the order of the entries under the scroll content. With no entries it gives
    /// an empty array, which Browse_EmptyTabSaysNoQuestions expects.
    /// </summary>
    protected static string[] Listed(SelectMng select)
    {
        return select.ScrollCont.GetComponentsInChildren<SlctObjMng>().Select(s => s.qID).ToArray();
    }

    protected static string LoadText(SelectMng select)
    {
        return select.LoadText.GetComponent<Text>().text;
    }

    /// <summary>
    /// First throws if no listed entry has the id, so the question must be on the list that is
    /// shown.
    /// </summary>
    protected static GmMng Open(SelectMng select, string id)
    {
        select.ScrollCont.GetComponentsInChildren<SlctObjMng>().First(s => s.qID == id).OnClick();
        Run(3);
        return Scene<GmMng>(UiMng.mng.GameScene);
    }

    // 答え（right でなければ背景）を押して「みつけた」
    protected static GmMng Play(SelectMng select, string id, bool right)
    {
        // A wrong play clicks ObjLocate itself and not its AnswerObj child.
        // HideCleared_LeavesOutClearedButNotPlayed relies on this to leave a question played but
        // not cleared.
        GmMng game = Open(select, id);
        GameObject target = right ? game.ObjLocate.transform.Find("AnswerObj").gameObject : game.ObjLocate;
        target.GetComponent<Button>().onClick.Invoke();
        game.MenuCtr("find");
        Run(1);
        return game;
    }
}

public class BrowseAndPlayTitleTests : BrowseAndPlayBase
{
    [Fact]
    public void TitleLinks_OpenPrivacyContactAndUpdate()
    {
        // The title screen is checked without OpenStart. Each of the three menus prints one
        // [OpenURL] line, and the lines are compared in the order the menus were pressed.
        TopMng top = Scene<TopMng>(UiMng.mng.TopScene);
        top.MenuCtr("privacy");
        top.MenuCtr("contact");
        top.MenuCtr("update");
        // The subject and the body are escaped separately. The body ends with the player's UUID
        // after two line breaks, and the subject holds the platform name Android and the version
        // 1.0.0.
        string mail = "mailto:info@studio.example?subject=" + Uri.EscapeDataString("〇〇を探せだよ！_Android_1.0.0")
            + "&body=" + Uri.EscapeDataString("\n\nUID:" + CmnMng.UUID);
        // Substring(10) drops the ten-character prefix "[OpenURL] " and keeps only the URL.
        string[] opened = Output.ToString().Split('\n').Where(l => l.StartsWith("[OpenURL] ")).Select(l => l.Substring(10)).ToArray();
        Assert.Equal(new[] { "https://studio.example/appli/privacy/jp/", mail, "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID" }, opened);
    }

    [Fact]
    public void StartMenu_OpensEachScreenAndTopReturns()
    {
        StartMng start = OpenStart();
        // Each screen is left by sending MenuCtr "top" to the screen itself, so the start screen
        // must be active again before the next menu opens. The menu name is the assertion message.
        var screens = new[] { ("select", UiMng.mng.SelectScene), ("user", UiMng.mng.UserScene), ("chara", UiMng.mng.CharaScene), ("rule", UiMng.mng.RuleScene) };
        foreach (var (menu, screen) in screens)
        {
            start.MenuCtr(menu);
            Run(1);
            Assert.True(screen.activeSelf, menu);
            Assert.False(start.gameObject.activeSelf);
            screen.SendMessage("MenuCtr", "top");
            Assert.True(start.gameObject.activeSelf, menu);
            Assert.False(screen.activeSelf);
        }
    }

    [Fact]
    public void RemoveAds_UnpaidBuyEndsPaidBuyRemovesAds()
    {
        StartMng start = OpenStart();
        start.MenuCtr("adremove");
        Assert.True(start.AlertContents[0].activeSelf);
        start.MenuCtr("buy");
        Assert.True(start.LoadingObj.activeSelf);
        Run(4);
        Assert.False(start.AlertContents[0].activeSelf || UiMng.mng.AlertObj.activeSelf);
        Assert.False(start.LoadingObj.activeSelf);
        Assert.False(DataMng.NoAdsFlag);

        // Marked only after the first attempt, so the same two menus now succeed: ads are removed,
        // the button is disabled and struck through, and the second alert shows.
        StandInStore.Current.MarkPaid("NoAds");
        start.MenuCtr("adremove");
        start.MenuCtr("buy");
        Run(4);
        Assert.True(DataMng.NoAdsFlag);
        Assert.False(start.NoAdsBtn.interactable);
        Assert.True(start.NoAdsStrike.enabled);
        Assert.True(start.AlertContents[1].activeSelf);
    }
}

public class BrowseAndPlayTests : BrowseAndPlayBase
{
    [Fact]
    public void Browse_ListsTheQuestionsOfTheTabNewestFirst()
    {
        // Put returns the id, so a, b and c are in posting order. Equal Posted times are broken by
        // the server's insertion counter, so c, b, a holds even if all three puts land in the same
        // tick.
        string a = Put("000000000001", 0, Json), b = Put("000000000002", 3, Json), c = Put("000000000003", 0, Json);
        SelectMng select = OpenSelect();
        Assert.Equal(new[] { c, b, a }, Listed(select));
        // Tab 0 leaves out b, whose type is 3, and tab 3 keeps only b.
        select.CharaTabControl(0);
        Run(1);
        Assert.Equal(new[] { c, a }, Listed(select));
        select.CharaTabControl(3);
        Run(1);
        Assert.Equal(new[] { b }, Listed(select));
    }

    [Fact]
    public void Browse_PopularListsMostPlayedFirst()
    {
        string a = Put("000000000001", 0, Json), b = Put("000000000002", 0, Json);
        // Play is set on the server's record directly. Newest first puts b ahead. The Popular
        // sort, chosen with SortTabControl(1), puts a first because 2 plays beat 0.
        Server.Questions[a].Play = 2;
        SelectMng select = OpenSelect();
        Assert.Equal(new[] { b, a }, Listed(select));
        select.SortTabControl(1);
        Run(1);
        Assert.Equal(new[] { a, b }, Listed(select));
    }

    [Fact]
    public void Search_FoundIdShowsAlertAndGameStartPlaysIt()
    {
        string id = Put("123456789012", 2, Json);
        SelectMng select = OpenSelect();
        select.IdInputField.text = id;
        // The search button becomes usable once the field holds the id.
        Assert.True(select.IdSearchBtn.interactable);
        select.MenuCtr("Search");
        Run(1);
        Assert.True(select.AlertContents[0].activeSelf);
        select.MenuCtr("GameStart");
        Run(3);
        Assert.True(UiMng.mng.GameScene.activeSelf);
        // The 12-digit id is shown as "ID", two spaces, then three groups of four digits.
        Assert.Equal("ID  1234 5678 9012", Scene<GmMng>(UiMng.mng.GameScene).IdText.text);
    }

    [Fact]
    public void Play_RightAnswerClearsAndCountsThePlay()
    {
        string id = Put("000000000001", 0, Json);
        GmMng game = Play(OpenSelect(), id, true);
        Assert.True(game.ResutlObj.activeSelf);
        Assert.True(game.ResutIndexes[0].enabled);
        Assert.False(game.ResutIndexes[1].enabled);
        // A right answer stores "clear" for the id. It also raises the server's play count from 0
        // to 1 through EditQ's play mode.
        Assert.Equal("clear", DataMng.playDict[id]);
        Assert.Equal(1, Server.Questions[id].Play);
    }

    [Fact]
    public void Hint_ShowsAfterTheRewardedVideo()
    {
        string id = Put("000000000001", 0, Json);
        GmMng game = Open(OpenSelect(), id);
        Assert.False(game.HintObj.activeSelf);
        game.MenuCtr("hint");
        Run(1);
        Assert.Contains("[VAMP] video played", Output.ToString());
        Assert.True(game.HintObj.activeSelf);
    }

    [Fact]
    public void Rate_GoodThenBadLeavesOneBad()
    {
        string id = Put("000000000001", 0, Json);
        GmMng game = Play(OpenSelect(), id, true);
        game.ReviewBtnControl("good");
        Run(1);
        game.ReviewBtnControl("bad");
        Run(1);
        // By EditQ, good sent with time First gives (1, 0). Only bad sent with time Not then gives
        // (0, 1), because Not adds 1 to Bad and takes 1 from Good. The result texts must show the
        // same counts.
        Assert.Equal((0, 1), (Server.Questions[id].Good, Server.Questions[id].Bad));
        Assert.Equal("0", game.ResultReviewText[0].text);
        Assert.Equal("1", game.ResultReviewText[1].text);
    }

    [Fact]
    public void Share_PrintsTheIdAndTheScreenshotExists()
    {
        string id = Put("000000000001", 0, Json);
        // There is no Run between opening the question and sharing. The checks find the share
        // message and the image path in the printed output.
        Open(OpenSelect(), id).MenuCtr("share");
        string output = Output.ToString();
        Assert.Contains("この問題のIDは " + id + " だよ！", output);
        // SocialWorker prints the image path on its own line, so the match ends with a newline.
        // The blank screenshot must exist at that path.
        Assert.Contains("[Share] image " + DataMng.imagePath + "\n", output);
        Assert.True(File.Exists(DataMng.imagePath));
    }

    [Fact]
    public void HideCleared_LeavesOutClearedButNotPlayed()
    {
        // a is played right (cleared), b wrong (played only), and c is never opened. After the
        // check button, only c and b remain, newest first.
        string a = Put("000000000001", 0, Json), b = Put("000000000002", 0, Json), c = Put("000000000003", 0, Json);
        SelectMng select = OpenSelect();
        Play(select, a, true).MenuCtr("back");
        GmMng game = Play(select, b, false);
        // Exactly one object is the answer, matching the single object in Json.
        Assert.Single(game.ObjLocate.GetComponentsInChildren<ObjMng>(), o => o.answer);
        game.MenuCtr("back");
        select.CheckBtnControl();
        Run(1);
        Assert.Equal(new[] { c, b }, Listed(select));
    }
}

public class BrowseAndPlayErrorTests : BrowseAndPlayBase
{
    /// <summary>
    /// Fails first if the last launch recorded errors. Then it calls Host.Clear and loads the main
    /// scene again, so the launch check runs against the changed settings.
    /// </summary>
    static TopMng Relaunch()
    {
        Assert.Empty(Host.Errors);
        Host.Clear();
        MainScene.Load();
        Run(3);
        return Scene<TopMng>(UiMng.mng.TopScene);
    }

    [Fact]
    public void PropertyCheck_NewerAppVersionShowsUpdateAlert()
    {
        // Property reads Settings on each request, so a change before the relaunch is enough.
        // 1.1.0 is newer than the app's 1.0.0, which brings the update alert and hides the start
        // button.
        Server.Settings["AndAppVer"] = "1.1.0";
        TopMng top = Relaunch();
        Assert.True(top.AlertContents[0].activeSelf);
        Assert.False(top.StartBtnObj.activeSelf);
        // iOS では iOS の版と比べる
        Server.Settings["AndAppVer"] = "1.0.0";
        Server.Settings["iOSAppVer"] = "1.1.0";
        // AndAppVer is back at 1.0.0, so the alert can come only from iOSAppVer. The platform is
        // set before the relaunch.
        Application.platform = RuntimePlatform.IPhonePlayer;
        Assert.True(Relaunch().AlertContents[0].activeSelf);
    }

    [Fact]
    public void PropertyCheck_ServerDownShowsAlertAndRetryBringsStart()
    {
        // With the server down, the launch check gets no answer. The second alert shows and the
        // start button stays hidden.
        ServerDown(true);
        TopMng top = Relaunch();
        Assert.True(top.AlertContents[1].activeSelf);
        Assert.False(top.StartBtnObj.activeSelf);
        ServerDown(false);
        // Retry repeats the check after the server is back, which closes the alert and shows the
        // start button.
        top.MenuCtr("retry");
        Run(3);
        Assert.False(top.AlertContents[1].activeSelf);
        Assert.True(top.StartBtnObj.activeSelf);
    }

    [Fact]
    public void Lists_ServerDownShowFailureAndNotFoundThenReloadLists()
    {
        // The question is put while the server is up, and the server goes down before the select
        // screen opens. The list therefore shows the load failure, and a search gets the second
        // alert, not the found one.
        string id = Put("000000000001", 0, Json);
        StartMng start = OpenStart();
        ServerDown(true);
        start.MenuCtr("select");
        Run(1);
        SelectMng select = Scene<SelectMng>(UiMng.mng.SelectScene);
        Assert.Contains("読み込み失敗", LoadText(select));
        select.IdInputField.text = id;
        select.MenuCtr("Search");
        Run(1);
        Assert.True(select.AlertContents[1].activeSelf);
        Assert.False(select.AlertContents[0].activeSelf);
        select.MenuCtr("HideAlert");
        ServerDown(false);
        // The load text carries a Button, and clicking it loads the list again.
        select.LoadText.GetComponent<Button>().onClick.Invoke();
        Run(1);
        Assert.Equal(new[] { id }, Listed(select));
    }

    [Fact]
    public void Browse_EmptyTabSaysNoQuestions()
    {
        // Only a type 0 question exists, so tab 3 is empty and the load text says there are no
        // uncleared questions.
        Put("000000000001", 0, Json);
        SelectMng select = OpenSelect();
        select.CharaTabControl(3);
        Run(1);
        Assert.Equal("未クリアの問題がありません", LoadText(select));
        Assert.Empty(Listed(select));
    }
}
