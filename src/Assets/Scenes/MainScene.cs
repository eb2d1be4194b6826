// The main scene, built in code with the Unity API in its plainest working form: every object, component and
// serialized field that the scripts use, the prefabs, and blank placeholder sprites for the art.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class MainScene
{
    public static void Load()
    {
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        // The canvas, the managers and the prefab root start inactive, so no component added below
        // gets Awake or OnEnable before its fields are filled in and the roots are switched on at
        // the end of Load.
        GameObject canvas = Make("Canvas", null);
        canvas.SetActive(false);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        // Adding Canvas replaces the Transform with a RectTransform, which is why this lookup
        // finds one; 640 by 1136 is the size given to the canvas rect.
        canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(640, 1136);
        GameObject managers = Make("GameMng", null);
        managers.SetActive(false);
        // The prefab root is never switched on, so its templates are never drawn and their scripts
        // never wake; scenes only receive references to them.
        GameObject prefabs = Make("Prefabs", null);
        prefabs.SetActive(false);

        // プレハブ
        RectTransform selectBtn = SelectButton(prefabs);
        GameObject createChara = Make("CreateChara", prefabs);
        createChara.tag = "CreateObj";
        createChara.AddComponent<Image>();
        ObjMng charaObj = createChara.AddComponent<ObjMng>();
        createChara.AddComponent<Button>().onClick.AddListener(charaObj.OnClickControl);
        charaObj.border = Add<Image>("border", createChara).gameObject;
        GameObject answerButton = Make("AnswerButton", prefabs);
        // Alpha 0 makes the answer button invisible, but a uGUI Image takes raycasts at any alpha
        // by default, so its area can still be tapped.
        answerButton.AddComponent<Image>().color = new Color(1, 1, 1, 0);
        ObjMng answerObj = answerButton.AddComponent<ObjMng>();
        answerButton.AddComponent<Button>().onClick.AddListener(answerObj.OnClickControl);
        Image answerCircle = Add<Image>("AnswerCircle", prefabs);
        Button slctCharaBtn = Add<Button>("SlctCharaBtn", prefabs);
        Add<Image>("Image", slctCharaBtn.gameObject);

        // Build fills in the manager components while their root is still inactive; the UiMng it
        // returns receives the scene objects further down.
        UiMng ui = Build(managers, canvas);
        // Only the start scene is created active and every other scene is made switched off, so
        // when the canvas comes on at the end the start scene is the only scene that wakes.
        StartMng start = Scene<StartMng>("StartScene", canvas, true);
        // On returns the button it was given, so a field can be assigned and its click call hooked
        // up in one expression.
        start.NoAdsBtn = On(Add<Button>("NoAdsBtn", start.gameObject), () => start.MenuCtr("adremove"));
        start.NoAdsStrike = Add<Image>("NoAdsStrike", start.NoAdsBtn.gameObject);
        start.PriceText = Add<Text>("PriceText", start.NoAdsBtn.gameObject);
        // Objs makes hidden empty objects AlertContents0 and AlertContents1; the purchase buttons
        // then go under the first.
        start.AlertContents = Objs("AlertContents", 2, start.gameObject);
        start.PuurchaseBtns = Objs("PuurchaseBtns", 2, start.AlertContents[0]);
        // CircleObj is made active, but it stays invisible while its parent LoadingObj is
        // inactive.
        start.LoadingObj = Hidden("LoadingObj", start.gameObject);
        start.CircleObj = Make("CircleObj", start.LoadingObj);

        SelectMng select = Scene<SelectMng>("SelectScene", canvas, false);
        select.IdInputField = Add<InputField>("IdInputField", select.gameObject);
        // The typed text passed to the listener is dropped; TextFieldChangeValue is called with no
        // arguments.
        select.IdInputField.onValueChanged.AddListener(text => select.TextFieldChangeValue());
        select.IdSearchBtn = On(Add<Button>("IdSearchBtn", select.gameObject), () => select.MenuCtr("Search"));
        select.IdSearchBtnStrike = Add<Image>("IdSearchBtnStrike", select.IdSearchBtn.gameObject);
        select.AlertContents = Objs("AlertContents", 2, select.gameObject);
        select.FindAlertContent = Make("FindAlertContent", select.AlertContents[0]);
        select.CharaBtns = Many<Button>("CharaBtns", 7, select.gameObject);
        select.SortBtns = Many<Button>("SortBtns", 2, select.gameObject);
        for (int i = 0; i < 7; i++)
        {
            // A copy per pass is needed because a C# for loop has one variable i for the whole
            // loop, so lambdas capturing it would all see 7 when clicked; with no, CharaBtns3
            // calls CharaTabControl(3).
            int no = i;
            On(select.CharaBtns[i], () => select.CharaTabControl(no));
            // There are only two sort buttons, so only passes 0 and 1 wire SortTabControl.
            if (i < 2)
            {
                On(select.SortBtns[i], () => select.SortTabControl(no));
            }
        }
        select.CheckImg = Add<Image>("CheckImg", select.gameObject);
        select.SelectBtn = selectBtn;
        // List builds the loading text, the hidden viewport and its content and hands them back
        // through out parameters; the next line gives the Button on LoadText its reload call.
        List(select.gameObject, out select.LoadText, out select.Viewport, out select.ScrollCont);
        On(select.LoadText.GetComponent<Button>(), () => select.MenuCtr("reload"));

        UserMng user = Scene<UserMng>("UserScene", canvas, false);
        user.SelectBtn = selectBtn;
        List(user.gameObject, out user.LoadText, out user.Viewport, out user.ScrollCont);
        On(user.LoadText.GetComponent<Button>(), () => user.MenuCtr("reload"));

        CreateMng create = Scene<CreateMng>("CreateScene", canvas, false);
        create.TitleObjs = Objs("TitleObjs", 6, create.gameObject);
        create.CharaSlctTabs = Make("CharaSlctTabs", create.gameObject);
        create.SlctTabBtns = Many<Button>("SlctTabBtns", 6, create.CharaSlctTabs);
        create.SlctTabCovers = new Image[6];
        for (int i = 0; i < 6; i++)
        {
            // Each of the six tab buttons gets a cover Image as its child, SlctTabCovers0 to
            // SlctTabCovers5, and i is copied into no for ChangeTab as in the select scene's loop.
            create.SlctTabCovers[i] = Add<Image>("SlctTabCovers" + i, create.SlctTabBtns[i].gameObject);
            int no = i;
            On(create.SlctTabBtns[i], () => create.ChangeTab(no));
        }
        create.CharaSlctObj = Make("CharaSlctObj", create.gameObject);
        create.CharaSlctObj.GetComponent<RectTransform>().sizeDelta = new Vector2(640, 200);
        create.OpenBtnArrow = Make("OpenBtnArrow", create.CharaSlctObj).GetComponent<RectTransform>();
        create.SlctScrlRect = Add<ScrollRect>("SlctScrlRect", create.CharaSlctObj);
        // Six hidden viewports sit inside the scroll rect; the loop below puts one content object
        // in each, so both arrays share the same index.
        create.CharaViewports = Objs("CharaViewports", 6, create.SlctScrlRect.gameObject);
        create.CharaViewportConts = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            create.CharaViewportConts[i] = Make("CharaViewportConts" + i, create.CharaViewports[i]);
        }
        create.SlctCharaBtn = slctCharaBtn.GetComponent<RectTransform>();
        // The create and game scenes each get their own background object from Locate, but both
        // are given the one CreateChara template.
        create.ObjLocate = Locate(create.gameObject);
        create.CreateChara = createChara.GetComponent<RectTransform>();
        create.CreateBtns = Make("CreateBtns", create.gameObject);
        GameObject btns = create.CreateBtns;
        create.SizeBtns = Many<Button>("SizeBtns", 2, btns);
        // The size buttons pass -1 and +1; the angle buttons below pass +5 and -5 and then call
        // AngleRepeatStop in the same click; the Lap buttons pass -1 and +1.
        On(create.SizeBtns[0], () => create.SizeControl(-1));
        On(create.SizeBtns[1], () => create.SizeControl(1));
        create.SizeNum = Add<Image>("SizeNum", btns);
        create.SizeCntText = Add<Text>("SizeCntText", btns);
        create.AnglBtns = Many<Button>("AnglBtns", 2, btns);
        On(create.AnglBtns[0], () => { create.AngleControl(5); create.AngleRepeatStop(); });
        On(create.AnglBtns[1], () => { create.AngleControl(-5); create.AngleRepeatStop(); });
        create.LapBtns = Many<Button>("LapBtns", 2, btns);
        On(create.LapBtns[0], () => create.LapControl(-1));
        On(create.LapBtns[1], () => create.LapControl(1));
        create.LapCntText = Add<Text>("LapCntText", btns);
        // Methods with no parameters are passed to On as method groups, with no lambda.
        create.RvsBtn = On(Add<Button>("RvsBtn", btns), create.ReverseControl);
        create.DelBtn = On(Add<Button>("DelBtn", btns), create.DeleteObject);
        create.AnswerBtn = On(Add<Button>("AnswerBtn", btns), create.SetAnswer).gameObject;
        create.PostBtn = Add<Button>("PostBtn", btns);
        create.ResetBtn = Add<Button>("ResetBtn", btns).gameObject;
        create.DraftDelBtn = Add<Button>("DraftDelBtn", btns).gameObject;
        create.AlertContents = Objs("AlertContents", 6, create.gameObject);
        create.CheckObj = Make("CheckObj", create.gameObject);
        create.FindObj = Add<Image>("FindObj", create.CheckObj).gameObject;
        create.EditBtn = Add<Button>("EditBtn", create.CheckObj).gameObject;
        create.ShareBtn = On(Add<Button>("ShareBtn", create.CheckObj), create.ShareQuestion).gameObject;
        create.IdText = Add<Text>("IdText", create.CheckObj);

        GmMng game = Scene<GmMng>("GameScene", canvas, false);
        game.TitleObjs = Objs("TitleObjs", 6, game.gameObject);
        game.IdText = Add<Text>("IdText", game.gameObject);
        game.ObjLocate = Locate(game.gameObject);
        game.ObjLocate.GetComponent<RectTransform>().sizeDelta = new Vector2(640, 800);
        game.CreateChara = createChara.GetComponent<RectTransform>();
        game.AnswerButton = answerButton.GetComponent<RectTransform>();
        game.AnswerCircle = answerCircle.GetComponent<RectTransform>();
        game.FindObj = Make("FindObj", game.gameObject);
        game.FindImage = Add<Image>("FindImage", game.FindObj).gameObject;
        game.GmButtons = Make("GmButtons", game.gameObject);
        game.HintButton = On(Add<Button>("HintButton", game.GmButtons), () => game.MenuCtr("hint"));
        game.HintStrike = Add<Image>("HintStrike", game.HintButton.gameObject);
        game.FindButton = On(Add<Button>("FindButton", game.GmButtons), () => game.MenuCtr("find"));
        game.FindStrike = Add<Image>("FindStrike", game.FindButton.gameObject);
        game.HintObj = Make("HintObj", game.gameObject);
        game.HintRects = new[] { Make("HintRects0", game.HintObj).GetComponent<RectTransform>(), Make("HintRects1", game.HintObj).GetComponent<RectTransform>() };
        game.ResutlObj = Make("ResutlObj", game.gameObject);
        game.ResutIndexes = Many<Image>("ResutIndexes", 2, game.ResutlObj);
        game.ResultReviewBtns = Many<Button>("ResultReviewBtns", 2, game.ResutlObj);
        // The review buttons pass the strings good and bad; each one holds its own label Text,
        // collected into ResultReviewText by the loop below.
        On(game.ResultReviewBtns[0], () => game.ReviewBtnControl("good"));
        On(game.ResultReviewBtns[1], () => game.ReviewBtnControl("bad"));
        game.ResultReviewText = new Text[2];
        for (int i = 0; i < 2; i++)
        {
            game.ResultReviewText[i] = Add<Text>("ResultReviewText" + i, game.ResultReviewBtns[i].gameObject);
        }

        // ResultScene is a plain hidden object with no script, while the rule and chara scenes
        // each carry an OtherMng and reach UiMng only as GameObjects.
        ui.ResultScene = Hidden("ResultScene", canvas);
        ui.RuleScene = Scene<OtherMng>("RuleScene", canvas, false).gameObject;
        ui.CharaScene = Scene<OtherMng>("CharaScene", canvas, false).gameObject;

        TopMng top = Scene<TopMng>("TopScene", canvas, false);
        top.gameObject.AddComponent<Image>();
        top.Caption = Add<Image>("Caption", top.gameObject);
        top.LoadingObj = Make("LoadingObj", top.gameObject);
        top.FootStamps = Many<Image>("FootStamps", 3, top.LoadingObj);
        top.StartBtnObj = On(Add<Button>("StartBtnObj", top.gameObject), () => top.MenuCtr("start")).gameObject;
        top.BottomObj = Make("BottomObj", top.gameObject);
        top.UserInfo = Add<Text>("UserInfo", top.BottomObj);
        top.AlertContents = Objs("AlertContents", 2, top.gameObject);

        // Canvas children draw in hierarchy order, later siblings on top, so CoverObj, made after
        // all the scenes, covers them, and AlertObj and LoadObj, made after it, draw above the
        // cover.
        CoverMng cover = Scene<CoverMng>("CoverObj", canvas, false);
        cover.gameObject.AddComponent<Image>();
        cover.Caption = Add<Image>("Caption", cover.gameObject);
        cover.AlertContents = Objs("AlertContents", 1, cover.gameObject);

        ui.StartScene = start.gameObject;
        ui.SelectScene = select.gameObject;
        ui.UserScene = user.gameObject;
        ui.CreateScene = create.gameObject;
        ui.GameScene = game.gameObject;
        ui.TopScene = top.gameObject;
        ui.CoverObj = cover.gameObject;
        ui.AlertObj = Hidden("AlertObj", canvas);
        ui.LoadObj = Hidden("LoadObj", canvas);

        // SetActive(true) on the canvas runs Awake and OnEnable of the active objects under it at
        // once, so those have run before the managers are switched on in the next line.
        canvas.SetActive(true);
        managers.SetActive(true);
    }

    // 管理オブジェクト：UiMng は最後に付け、他の Awake / OnEnable の後で起動する
    static UiMng Build(GameObject managers, GameObject canvas)
    {
        DataMng data = managers.AddComponent<DataMng>();
        // Each sprite list is given its own seed, which shifts the sizes Sprites computes, so the
        // blank sprites differ from list to list.
        data.CaptionImg = Sprites("CaptionImg", 2, 0);
        data.CharaImg0 = Sprites("CharaImg0_", 3, 1);
        data.CharaImg1 = Sprites("CharaImg1_", 4, 2);
        data.CharaImg2 = Sprites("CharaImg2_", 3, 3);
        data.CharaImg3 = Sprites("CharaImg3_", 4, 4);
        data.CharaImg4 = Sprites("CharaImg4_", 3, 5);
        data.CharaImg5 = Sprites("CharaImg5_", 4, 6);
        data.FindObjImg = Sprites("FindObjImg", 6, 7);
        CmnMng cmn = managers.AddComponent<CmnMng>();
        // The analytics component goes on the same managers object and reaches CmnMng through its
        // ga field.
        cmn.ga = managers.AddComponent<CGoogleAnalytics>();
        SoundMng sound = managers.AddComponent<SoundMng>();
        // Each sound is an AudioSource on its own child of the managers root, named after the
        // field it fills.
        sound.MainBgm = Add<AudioSource>("MainBgm", managers);
        sound.Click = Add<AudioSource>("Click", managers);
        sound.Circle = Add<AudioSource>("Circle", managers);
        sound.Correct = Add<AudioSource>("Correct", managers);
        sound.InCorrect = Add<AudioSource>("InCorrect", managers);
        managers.AddComponent<DatabaseMng>();
        managers.AddComponent<PurchaseMng>();
        UiMng ui = managers.AddComponent<UiMng>();
        ui.Cnvs = canvas.GetComponent<Canvas>();
        ui.TopObjRects = new[] { Make("TopObjRects0", canvas).GetComponent<RectTransform>(), Make("TopObjRects1", canvas).GetComponent<RectTransform>() };
        ui.TopObjRects[1].sizeDelta = new Vector2(640, 100);
        ui.Copyright = Add<Text>("Copyright", canvas);
        // These are empty arrays rather than null, so a loop over them finds no items.
        ui.AdjustMinusObjs = new RectTransform[0];
        ui.AdjustPlusObjs = new RectTransform[0];
        // Ten sprites, CmnNum0 to CmnNum9, turned from the list into the array the field holds.
        ui.CmnNum = Sprites("CmnNum", 10, 0).ToArray();
        return ui;
    }

    // 問題リストの部品：読み込み表示、表示枠、その中身
    static void List(GameObject scene, out GameObject loadText, out GameObject viewport, out GameObject scrollCont)
    {
        // LoadText is a Text that also carries a Button, so the text itself takes clicks; each
        // caller decides what a click does.
        loadText = Add<Text>("LoadText", scene).gameObject;
        loadText.AddComponent<Button>();
        // The viewport starts hidden and holds the scroll content, which is created active.
        viewport = Hidden("Viewport", scene);
        scrollCont = Make("ScrollCont", viewport);
    }

    // キャラを置く場所：背景のタップは ObjMng が受ける（ゲームでは外れ、作成では選択解除）
    static GameObject Locate(GameObject scene)
    {
        // Add creates ObjLocate with the ObjMng already on it; the Button added next sends taps on
        // that object to the same ObjMng.
        ObjMng background = Add<ObjMng>("ObjLocate", scene);
        background.gameObject.AddComponent<Button>().onClick.AddListener(background.OnClickControl);
        return background.gameObject;
    }

    static RectTransform SelectButton(GameObject prefabs)
    {
        // The template's clicks go to SlctObjMng.OnClick; the child objects below fill its fields.
        SlctObjMng slct = Add<SlctObjMng>("SelectBtn", prefabs);
        slct.gameObject.AddComponent<Button>().onClick.AddListener(slct.OnClick);
        slct.Background = Add<Image>("Background", slct.gameObject);
        slct.BackColors = new Color32[6];
        for (int i = 0; i < 6; i++)
        {
            // The six colours differ only in red: 40 × i gives 0, 40, 80, 120, 160 and 200, all
            // within a byte, with green 200, blue 255 and full alpha.
            slct.BackColors[i] = new Color32((byte)(40 * i), 200, 255, 255);
        }
        slct.IndexText = Add<Image>("IndexText", slct.gameObject).gameObject;
        slct.IndexImage = Sprites("IndexImage", 6, 0).ToArray();
        slct.Charactor = Add<Image>("Charactor", slct.gameObject).gameObject;
        slct.PlayText = Add<Text>("PlayText", slct.gameObject);
        slct.ReviewObj = Make("ReviewObj", slct.gameObject);
        slct.ReviewImage = Add<Image>("ReviewImage", slct.ReviewObj);
        slct.ReviewText = Add<Text>("ReviewText", slct.gameObject);
        slct.ClearText = Add<Image>("ClearText", slct.gameObject);
        // Only the Image component is disabled; the ClearText object itself stays active.
        slct.ClearText.enabled = false;
        slct.DraftObj = Hidden("DraftObj", slct.gameObject);
        return slct.GetComponent<RectTransform>();
    }

    // 白紙の仮画像。番号ごとに大きさを変える
    static List<Sprite> Sprites(string name, int count, int seed)
    {
        var sprites = new List<Sprite>();
        for (int i = 0; i < count; i++)
        {
            // Width cycles 60, 70, 80, 90 as i + seed rises; height is 60 + 20 × (seed mod 3),
            // since i × 3 adds nothing mod 3, so every sprite of one call has the same height;
            // seed 1 makes CharaImg0_0 to CharaImg0_2 70×80, 80×80 and 90×80.
            int width = 60 + 10 * ((i + seed) % 4);
            int height = 60 + 20 * ((i * 3 + seed) % 3);
            Sprite sprite = Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
            // Names run name0, name1 and so on; the player's show command prints them between
            // angle brackets.
            sprite.name = name + i;
            sprites.Add(sprite);
        }
        return sprites;
    }

    static Button On(Button button, UnityEngine.Events.UnityAction call)
    {
        button.onClick.AddListener(call);
        return button;
    }

    static T Scene<T>(string name, GameObject canvas, bool active) where T : Component
    {
        T scene = Add<T>(name, canvas);
        // Passing true only marks the object itself; under the still inactive canvas nothing in it
        // wakes until the canvas is switched on.
        scene.gameObject.SetActive(active);
        return scene;
    }

    static GameObject Make(string name, GameObject parent)
    {
        var go = new GameObject(name);
        // A null parent leaves the object at the scene root, where the canvas, managers and prefab
        // roots sit.
        if (parent != null)
        {
            // With worldPositionStays false the local position, rotation and scale are kept as
            // they are instead of being changed to hold the world placement.
            go.transform.SetParent(parent.transform, false);
        }
        return go;
    }

    static T Add<T>(string name, GameObject parent) where T : Component
    {
        // Every call makes a new child object with the requested component, plus any component
        // that one requires.
        return Make(name, parent).AddComponent<T>();
    }

    static T[] Many<T>(string name, int count, GameObject parent) where T : Component
    {
        var items = new T[count];
        for (int i = 0; i < count; i++)
        {
            // The index is appended to the name: Many<Button>("SortBtns", 2, …) makes SortBtns0
            // and SortBtns1.
            items[i] = Add<T>(name + i, parent);
        }
        return items;
    }

    // 非表示で始まるオブジェクト
    static GameObject Hidden(string name, GameObject parent)
    {
        GameObject go = Make(name, parent);
        go.SetActive(false);
        return go;
    }

    static GameObject[] Objs(string name, int count, GameObject parent)
    {
        var items = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            // Like Many, but each item is a hidden plain GameObject with no component, named
            // name0, name1 and so on.
            items[i] = Hidden(name + i, parent);
        }
        return items;
    }
}
