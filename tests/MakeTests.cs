/*
 * Drives the question editor, the player's own question list and play through the same calls the
 * UI buttons make, then checks the screens, the server's stored questions and the saved drafts.
 * MakeTest gives the test classes below shared steps: reaching the user list or an editor of a
 * given type, placing characters, pressing buttons only when they are interactable, and reading
 * list items and placement states. Tests put questions on the server or drafts into DataMng
 * directly, use ServerDown to make requests fail, and advance time with Run so that loads and
 * transitions finish before the checks.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Shared steps for the tests of making, keeping and checking questions
public abstract class MakeTest : GameTest
{
    /// <summary>
    /// One placed character on tab 3, button 1, with size 5, angle 0, reverse 1 and position (10,
    /// 20), and answer 0; it is used for both server questions and drafts.
    /// </summary>
    protected const string Q = "{\"answer\": 0, \"question\":[{\"tab\": 3,\"cno\": 1,\"size\": 5,\"angle\": 0,\"reverse\": 1,\"x\": 10,\"y\": 20}]}";

    protected static UserMng User { get { return Scene<UserMng>(UiMng.mng.UserScene); } }
    protected static CreateMng Create { get { return Scene<CreateMng>(UiMng.mng.CreateScene); } }

    protected static void Start(string menu)
    {
        OpenStart().MenuCtr(menu);
        Run(0.5f);
    }

    protected static UserMng OpenUser()
    {
        Start("user");
        return User;
    }

    protected static CreateMng Editor(int type)
    {
        // The menu name joins the type, so Editor(3) presses create3.
        OpenUser().MenuCtr("create" + type);
        Run(0.1f);
        return Create;
    }

    protected SlctObjMng OwnItem(string id)
    {
        // The question is stored under the player's own UUID so that the list shows it; with
        // nothing else stored, it is the only item.
        Put(id, 3, Q, CmnMng.UUID);
        return Items(OpenUser().ScrollCont)[0];
    }

    // A tab's character button: the new character is the selected one
    protected static GameObject Place(int tab, int cno)
    {
        Create.ChangeTab(tab);
        Press(Create.CharaViewportConts[tab].transform.GetChild(cno).gameObject);
        return CreateMng.slctCharaObj;
    }

    protected static void PostOne()
    {
        Place(3, 0);
        Press(Create.AnswerBtn);
        Create.PostContorl("post");
        Run(0.3f);
    }

    // As the UI does: a button that can't be pressed does nothing
    protected static void Press(Button button, int times = 1)
    {
        // Extra presses past a limit are dropped, which lets tests press many times and see where
        // a button stops.
        for (int i = 0; i < times; i++)
        {
            if (button.interactable)
            {
                button.onClick.Invoke();
            }
        }
    }

    protected static void Press(GameObject go)
    {
        Press(go.GetComponent<Button>());
    }

    protected static void Drag(GameObject go, float x, float y)
    {
        // Calls the handler directly with only a delta; the tests expect the position to shift by
        // (x, y).
        go.GetComponent<ObjMng>().OnDrag(new PointerEventData { delta = new Vector2(x, y) });
    }

    protected static List<SlctObjMng> Items(GameObject scrollCont)
    {
        var items = new List<SlctObjMng>();
        // Children are read in hierarchy order, which is the order the list shows.
        foreach (Transform t in scrollCont.transform)
        {
            items.Add(t.GetComponent<SlctObjMng>());
        }
        return items;
    }

    protected static string State(GameObject go)
    {
        ObjMng o = go.GetComponent<ObjMng>();
        Vector2 p = go.GetComponent<RectTransform>().anchoredPosition;
        // Uses the same field order as the question JSON, matching EditorTests' Fields output.
        return string.Join(",", o.tab, o.cno, o.size, o.angle, o.reverse, p.x, p.y);
    }

    protected static void Draft(string key, int type)
    {
        // The draft is written straight into DataMng; the tests reload the list afterwards to show
        // it.
        DataMng.draftTypeDict[key] = type;
        DataMng.draftDict[key] = Q;
    }

    protected static string LoadText(UserMng user)
    {
        return user.LoadText.GetComponent<Text>().text;
    }

    protected static void AssertBackInList()
    {
        Assert.True(UiMng.mng.UserScene.activeSelf);
        Assert.False(UiMng.mng.CreateScene.activeSelf);
    }
}

public class MyQuestionsTests : MakeTest
{
    [Fact]
    public void MyQuestions_ListsDraftFirstThenPosted_OrSaysNone()
    {
        UserMng user = OpenUser();
        Assert.Equal("作った問題がありません", LoadText(user));
        Put("200000000001", 3, Q, CmnMng.UUID);
        Draft("190000000001", 2);
        user.MenuCtr("reload");
        Run(0.5f);
        List<SlctObjMng> items = Items(user.ScrollCont);
        Assert.True(user.Viewport.activeSelf);
        // The draft comes first and the posted question second, and only the draft shows its draft
        // mark.
        Assert.Equal(new[] { "190000000001", "200000000001" }, items.Select(i => i.qID));
        Assert.Equal(new[] { true, false }, items.Select(i => i.DraftObj.activeSelf));
    }

    [Fact]
    public void CheckAndDelete_RemovesItFromServerAndReturnsToList()
    {
        OwnItem("200000000001").OnClick();
        Run(0.5f);
        Assert.Equal("Check", CreateMng.mode);
        // The twelve-digit ID is shown in three groups of four.
        Assert.Equal("ID\n2000 0000 0001", Create.IdText.text);
        Create.ShareQuestion();
        // Sharing writes its message to Console, which Output captures.
        Assert.Contains("この問題のIDは 200000000001 だよ！", Output.ToString());
        Create.DeleteQuestion();
        Run(0.5f);
        Assert.False(Server.Questions.ContainsKey("200000000001"));
        AssertBackInList();
        Assert.Equal("作った問題がありません", LoadText(User));
    }

    [Fact]
    public void LoadFailure_ShowsCoverAlertAndCloseReturnsToList()
    {
        SlctObjMng item = OwnItem("200000000001");
        lock (Server.Questions)
        {
            Server.Questions.Remove("200000000001");
        }
        // The question was removed after the list was built, so the item is still shown but
        // loading it fails.
        item.OnClick();
        Run(0.5f);
        CoverMng cover = Scene<CoverMng>(UiMng.mng.CoverObj);
        // The alert is not up at 0.5 s, but it is after another 0.7 s.
        Assert.False(cover.AlertContents[0].activeSelf);
        Run(0.7f);
        Assert.True(cover.AlertContents[0].activeSelf);
        cover.MenuCtr("close");
        Assert.False(cover.AlertContents[0].activeSelf);
        AssertBackInList();
    }

    [Fact]
    public void MyQuestions_ServerDown_ShowsDraftsOnlyOrFailure()
    {
        Put("200000000001", 3, Q, CmnMng.UUID);
        ServerDown(true);
        UserMng user = OpenUser();
        // A failed listing leaves the viewport hidden; local drafts still show on reload while the
        // server stays down.
        Assert.Contains("読み込み失敗", LoadText(user));
        Assert.False(user.Viewport.activeSelf);
        Draft("190000000001", 2);
        user.MenuCtr("reload");
        Run(0.5f);
        Assert.True(user.Viewport.activeSelf);
        Assert.Equal(new[] { "190000000001" }, Items(user.ScrollCont).Select(i => i.qID));
    }

    [Fact]
    public void DeletePosted_ServerDown_ShowsAlert5()
    {
        OwnItem("200000000001").OnClick();
        Run(0.5f);
        ServerDown(true);
        Create.DeleteQuestion();
        Run(0.3f);
        // Deleting a posted question needs the server: alert 5 shows and the question stays
        // stored.
        Assert.True(Create.AlertContents[5].activeSelf);
        Assert.True(Server.Questions.ContainsKey("200000000001"));
    }
}

public class EditorTests : MakeTest
{
    static string Fields(JsonElement e)
    {
        // Raw text keeps each JSON number as written, so 30.5 stays 30.5 whatever the culture.
        return string.Join(",", new[] { "tab", "cno", "size", "angle", "reverse", "x", "y" }.Select(k => e.GetProperty(k).GetRawText()));
    }

    [Fact]
    public void MakeAndPost_ServerHoldsEachPlacementAndIdShows()
    {
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");     // 小数点がコンマの端末
        CreateMng c = Editor(3);
        GameObject a = Place(3, 0);
        GameObject b = Place(3, 1);
        // With b selected, one press each takes size from 5 to 6 and angle from 0 to 5, sends b
        // one layer back and flips reverse from 1 to -1, then the drag moves b to (30.5, 40).
        Press(c.SizeBtns[1]);
        Press(c.AnglBtns[0]);
        Press(c.LapBtns[0]);
        Press(c.RvsBtn);
        Drag(b, 30.5f, 40);
        c.ObjectSelect(a);
        Press(c.AnswerBtn);
        // With a selected, the answer is pressed, size goes from 5 to 4, angle from 0 to -5, and a
        // moves to (-10, 20).
        Press(c.SizeBtns[0]);
        Press(c.AnglBtns[1]);
        Drag(a, -10, 20);
        c.PostContorl("post");
        Run(0.3f);
        var q = Server.Questions[CreateMng.qID];
        Assert.Equal((3, CmnMng.UUID), (q.Type, q.Uuid));
        JsonElement root = JsonDocument.Parse(q.Json).RootElement;
        Assert.Equal(1, root.GetProperty("answer").GetInt32());
        // b comes first after being sent one layer back, and 30.5 must keep its dot under de-DE.
        Assert.Equal(new[] { "3,1,6,5,-1,30.5,40", "3,0,4,-5,1,-10,20" }, root.GetProperty("question").EnumerateArray().Select(Fields));
        Assert.True(c.CheckObj.activeSelf);
        Assert.Matches(@"^ID\n\d{4} \d{4} \d{4}$", c.IdText.text);
        // Substring(3) skips "ID" and the newline; with the spaces removed, the digits equal qID.
        Assert.Equal(CreateMng.qID, c.IdText.text.Substring(3).Replace(" ", ""));
    }

    [Fact]
    public void Draft_SaveReopenWhereItWasAndDelete()
    {
        CreateMng c = Editor(3);
        GameObject a = Place(3, 0);
        Press(c.SizeBtns[1]);
        Press(c.AnglBtns[0]);
        Drag(a, 30, 40);
        GameObject b = Place(3, 1);
        Press(c.RvsBtn);
        Drag(b, -20, 10);
        // Captured before saving so it can be compared with the reopened draft, in the same order.
        string[] placed = c.createCharaObj.Select(State).ToArray();
        // Size 6 and angle 5 come from one press each starting at 5 and 0; reverse is untouched,
        // and the position is the drag offset (30, 40).
        Assert.Equal("3,0,6,5,1,30,40", placed[0]);
        c.PostContorl("save");
        Run(0.5f);
        AssertBackInList();
        string key = Assert.Single(DataMng.draftDict.Keys);
        SlctObjMng item = Assert.Single(Items(User.ScrollCont));
        Assert.Equal((key, true), (item.qID, item.DraftObj.activeSelf));
        item.OnClick();
        Run(0.2f);
        Assert.Equal("Edit", CreateMng.mode);
        Assert.Equal(placed, c.createCharaObj.Select(State));
        // Deleting a draft takes effect at once, with no Run needed before the checks.
        c.DeleteQuestion();
        Assert.Empty(DataMng.draftDict);
        AssertBackInList();
    }

    [Fact]
    public void Leave_AsksWithCharactersPlaced_LeavesAtOnceWithNone()
    {
        CreateMng c = Editor(3);
        Place(3, 0);
        c.MenuCtr("back");
        // With a character placed, back opens alert 2 and stays in the editor.
        Assert.True(c.AlertContents[2].activeSelf);
        Assert.True(UiMng.mng.CreateScene.activeSelf);
        c.MenuCtr("dontsave");
        AssertBackInList();
        Assert.Empty(DataMng.draftDict);
        User.MenuCtr("create3");
        Run(0.1f);
        // The reopened editor is empty, so back leaves without asking.
        c.MenuCtr("back");
        Assert.False(c.AlertContents[2].activeSelf);
        AssertBackInList();
    }

    [Fact]
    public void Buttons_StopAtAngle90And270_Size1And10_FirstAndLastLayer()
    {
        CreateMng c = Editor(3);
        GameObject a = Place(3, 0);
        ObjMng o = a.GetComponent<ObjMng>();
        // 25 and 40 presses exceed the angle range; once the button turns off, the extra presses
        // are dropped.
        Press(c.AnglBtns[0], 25);
        Assert.Equal((90, 90, false, true), (o.angle, Mathf.RoundToInt(a.transform.eulerAngles.z), c.AnglBtns[0].interactable, c.AnglBtns[1].interactable));
        Press(c.AnglBtns[1], 40);
        Assert.Equal((270, 270, true, false), (o.angle, Mathf.RoundToInt(a.transform.eulerAngles.z), c.AnglBtns[0].interactable, c.AnglBtns[1].interactable));
        // Twelve presses from size 5 stop at 10, and twelve back stop at 1.
        Press(c.SizeBtns[1], 12);
        Assert.Equal((10, true, false), (o.size, c.SizeBtns[0].interactable, c.SizeBtns[1].interactable));
        Press(c.SizeBtns[0], 12);
        Assert.Equal((1, false, true), (o.size, c.SizeBtns[0].interactable, c.SizeBtns[1].interactable));
        GameObject b = Place(3, 1);
        // The newest character is on top at sibling index 1, so only the send-back button is on;
        // pressing it moves the character to 0 and swaps which button is on.
        Assert.Equal((1, true, false), (b.transform.GetSiblingIndex(), c.LapBtns[0].interactable, c.LapBtns[1].interactable));
        Press(c.LapBtns[0]);
        Assert.Equal((0, false, true), (b.transform.GetSiblingIndex(), c.LapBtns[0].interactable, c.LapBtns[1].interactable));
    }

    [Fact]
    public void Answer_Types0To2_FirstOfTheTypesTabByItself_DeleteUndoes()
    {
        CreateMng c = Editor(1);
        // Type 1 offers no answer button; placing a character from its own tab, tab 1, is what
        // enables posting and covers that tab.
        Assert.False(c.AnswerBtn.activeSelf);
        Place(0, 0);
        Assert.False(c.PostBtn.interactable);
        Place(1, 2);
        Assert.True(c.SlctTabCovers[1].enabled);
        Assert.True(c.PostBtn.interactable);
        // Deleting that character reverses both.
        c.DeleteObject();
        Assert.False(c.SlctTabCovers[1].enabled);
        Assert.False(c.PostBtn.interactable);
    }

    [Fact]
    public void Answer_Types3To5_OfferedOnlyForTypesTabCharacterPlacedOnce()
    {
        CreateMng c = Editor(4);
        Button answer = c.AnswerBtn.GetComponent<Button>();
        Place(3, 0);
        // A tab 3 character cannot be the answer in a type 4 question.
        Assert.False(answer.interactable);
        GameObject a = Place(4, 1);
        Assert.True(answer.interactable);
        // Placing the same character again turns the answer button off.
        Place(4, 1);
        Assert.False(answer.interactable);
        c.DeleteObject();
        c.ObjectSelect(a);
        Assert.True(answer.interactable);
        // Post stays off until the answer is actually pressed.
        Assert.False(c.PostBtn.interactable);
        Press(answer);
        Assert.True(c.PostBtn.interactable);
    }

    [Fact]
    public void Post_ServerDown_ShowsAlert4()
    {
        Editor(3);
        ServerDown(true);
        PostOne();
        // A failed post shows alert 4 instead of the check view and stores nothing.
        Assert.True(Create.AlertContents[4].activeSelf);
        Assert.False(Create.CheckObj.activeSelf);
        Assert.Empty(Server.Questions);
    }

    [Fact]
    public void AfterPost_CreateIntervalChoosesVideoOrInterstitialCount()
    {
        // With interval 60 the post plays a video and leaves CreateCnt at 0; with interval 0 no
        // further video plays and CreateCnt becomes 1.
        DataMng.CreateInterval = 60;
        Editor(3);
        PostOne();
        Assert.Contains("[VAMP] video played", Output.ToString());
        Assert.Equal("0", DataMng.userData["CreateCnt"]);
        Create.MenuCtr("back");
        User.MenuCtr("create3");
        Run(0.1f);
        DataMng.CreateInterval = 0;
        PostOne();
        // There is exactly one video marker in the whole output, so the second post played none.
        Assert.Single(Regex.Matches(Output.ToString(), @"\[VAMP\] video played"));
        Assert.Equal("1", DataMng.userData["CreateCnt"]);
    }
}

public class PlayAndAppTests : MakeTest
{
    void Play()
    {
        GmMng game = Scene<GmMng>(UiMng.mng.GameScene);
        Items(Scene<SelectMng>(UiMng.mng.SelectScene).ScrollCont)[0].OnClick();
        Run(1);
        Press(game.ObjLocate);
        Press(game.FindButton);
        Run(0.5f);
        game.MenuCtr("back");
    }

    [Fact]
    public void Ads_InterstitialShowsAfterInstWaitCntPlays()
    {
        // Posted by someone else, so it appears in the select list.
        Put("200000000001", 3, Q);
        Start("select");
        // With a wait count of 1, no interstitial shows after the first play, one shows after the
        // second, and the counter is back at 0.
        CmnMng.InstWaitCnt = 1;
        CmnMng.InstCnt = 0;
        Play();
        Assert.DoesNotContain("showInterADG", Output.ToString());
        Play();
        Assert.Contains("showInterADG", Output.ToString());
        Assert.Equal(0, CmnMng.InstCnt);
    }

    [Fact]
    public void Functions_DigitsBlankOrZero_TextureSize_Uuid()
    {
        Sprite[] n = UiMng.cmnNum;
        SpriteRenderer[] r = Enumerable.Range(0, 4).Select(i => new GameObject("d" + i).AddComponent<SpriteRenderer>()).ToArray();
        // Digits fill from the first renderer, lowest first: 105 gives 5, 0, 1, and the fourth
        // renderer is blank, or zero in DispNumberZero.
        Functions.DispNumber(105, 4, r, null, n);
        Assert.Equal(new[] { n[5], n[0], n[1], null }, r.Select(x => x.sprite));
        Functions.DispNumberZero(105, 4, r, null, n);
        Assert.Equal(new[] { n[5], n[0], n[1], n[0] }, r.Select(x => x.sprite));
        DataMng.mng.StartCoroutine("CaptureScreenShot", 0f);
        Run(0.1f);
        // The requested 1x1 is not the result; the texture comes back at the screenshot's
        // 640x1136.
        Texture2D t = Functions.ReadTexture(DataMng.imagePath, 1, 1);
        Assert.Equal((640, 1136), (t.width, t.height));
        Functions.makeUUID();
        string first = CmnMng.UUID;
        Functions.makeUUID();
        Assert.Matches("^[0-9a-zA-Z]{10}$", first);
        // Each call sets a new ten-character UUID.
        Assert.NotEqual(first, CmnMng.UUID);
    }

    [Fact]
    public void BackKey_EndsTheApp()
    {
        Assert.False(Host.QuitRequested);
        // Escape acts as the back key and requests quit.
        Host.PressKey(KeyCode.Escape);
        Run(0.1f);
        Assert.True(Host.QuitRequested);
    }
}
