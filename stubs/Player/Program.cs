// Stand-in for the phone and the Unity player: loads MainScene, runs frames (1/30 s of game time each, as fast
// as it can) and takes commands from standard input, one a line (see README): calls as a button's On Click
// entry makes them, clicks, typing, drags, the back key, waiting, and `show` to print what is visible.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

MainScene.Load();
Host.Run(0.1f);
string line;
while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.Length == 0)
    {
        continue;
    }
    Console.WriteLine("> " + line);
    string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    try
    {
        if (words[0] == "quit")
        {
            break;
        }
        Command(words);
    }
    catch (Exception e)
    {
        Console.WriteLine("Exception: " + (e is TargetInvocationException ? e.InnerException : e));
    }
    Host.Run(0.1f);
}

static void Command(string[] words)
{
    string arg = words.Length > 1 ? words[1] : null;
    switch (words[0])
    {
        case "wait":
            Host.Run(float.Parse(arg, CultureInfo.InvariantCulture));
            return;
        case "key":
            Host.PressKey(KeyCode.Escape);
            return;
        case "show":
            foreach (GameObject root in arg == null ? Host.Roots() : new[] { Find(arg) })
            {
                Show(root, 0);
            }
            return;
    }
    string name = words[0] == "click" || words[0] == "type" || words[0] == "drag" ? arg : words[0];
    GameObject go = Find(name);
    if (go == null)
    {
        Console.WriteLine("No visible object " + name);
    }
    else if (words[0] == "click")
    {
        Button button = go.GetComponent<Button>();
        Vector3 pos = go.transform.position;
        // Input.mousePosition is read-only in Unity; here the player writes it, placing the
        // pointer at the object's x and y taken as an offset from the screen centre.
        Input.mousePosition = new Vector3(Screen.width / 2f + pos.x, Screen.height / 2f + pos.y, 0);
        if (button == null || !button.interactable)
        {
            Console.WriteLine(go.name + " is not a button that can be pressed");
        }
        else
        {
            // onClick is invoked directly, so unlike a tap in Unity no raycast picks the topmost
            // graphic, and a covered button still gets the click.
            button.onClick.Invoke();
        }
    }
    else if (words[0] == "type")
    {
        go.GetComponent<InputField>().text = words.Length > 2 ? words[2] : string.Empty;
    }
    else if (words[0] == "drag")
    {
        string[] delta = words[2].Split(' ');
        // Only OnDrag is called, without the OnBeginDrag and OnEndDrag that Unity's event system
        // sends around a drag.
        go.GetComponent<IDragHandler>().OnDrag(new PointerEventData { delta = new Vector2(float.Parse(delta[0], CultureInfo.InvariantCulture), float.Parse(delta[1], CultureInfo.InvariantCulture)) });
    }
    else
    {
        Call(go, arg, words.Length > 2 ? words[2] : null);
    }
}

// ボタンの On Click と同じく、その名前の public メソッドを持つコンポーネントを呼ぶ
static void Call(GameObject go, string methodName, string arg)
{
    foreach (Component c in go.GetComponents<Component>())
    {
        MethodInfo m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == (arg == null ? 0 : 1));
        if (m != null)
        {
            object[] args = null;
            if (arg != null)
            {
                Type type = m.GetParameters()[0].ParameterType;
                args = new[] { type == typeof(GameObject) ? Find(arg) : Convert.ChangeType(arg, type, CultureInfo.InvariantCulture) };
            }
            m.Invoke(c, args);
            return;
        }
    }
    Console.WriteLine(go.name + " has no method " + methodName + (arg == null ? "()" : "(arg)"));
}

// 名前で探す：name#N は N 番目、a/b は a の下の b。表示中のものだけ
static GameObject Find(string path)
{
    IEnumerable<GameObject> scope = Host.Roots().SelectMany(Visible);
    GameObject found = null;
    foreach (string part in path.Split('/'))
    {
        string[] nameAndIndex = part.Split('#');
        int index = nameAndIndex.Length > 1 ? int.Parse(nameAndIndex[1]) : 1;
        found = scope.Where(go => go.name == nameAndIndex[0]).Skip(index - 1).FirstOrDefault();
        if (found == null)
        {
            return null;
        }
        scope = Visible(found).Skip(1);
    }
    return found;
}

static IEnumerable<GameObject> Visible(GameObject go)
{
    if (!go.activeInHierarchy)
    {
        yield break;
    }
    yield return go;
    for (int i = 0; i < go.transform.childCount; i++)
    {
        foreach (GameObject child in Visible(go.transform.GetChild(i).gameObject))
        {
            yield return child;
        }
    }
}

static void Show(GameObject go, int depth)
{
    if (go == null || !go.activeInHierarchy)
    {
        return;
    }
    string text = new string(' ', depth * 2) + go.name;
    foreach (Text t in go.GetComponents<Text>())
    {
        text += t.enabled ? " \"" + t.text.Replace("\n", "\\n") + "\"" : " (hidden)";
    }
    foreach (Image image in go.GetComponents<Image>())
    {
        text += !image.enabled ? " (hidden)" : image.sprite != null ? " <" + image.sprite.name + ">" : string.Empty;
    }
    foreach (Button button in go.GetComponents<Button>())
    {
        text += button.interactable ? string.Empty : " [off]";
    }
    Console.WriteLine(text);
    for (int i = 0; i < go.transform.childCount; i++)
    {
        Show(go.transform.GetChild(i).gameObject, depth + 1);
    }
}
