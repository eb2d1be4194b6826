/*
 * Sets up one picture piece from its layout values and routes its input: in the game scene a click
 * reports a hit or a miss to GmMng.StageCtr; in the create scene, outside "Check" mode, a click
 * selects the piece through CreateMng and a drag moves it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SWorker;

public class ObjMng : MonoBehaviour, IDragHandler
{
    public GameObject border;
    public int tab;
    public int cno;
    public int size;
    public int angle;
    public int reverse;

    public Vector2 minSize;
    public Vector2 ave;

    public bool answer;


    public void Init()
    {
        this.gameObject.GetComponent<Image>().sprite = DataMng.CharaImgs[tab][cno];
        this.gameObject.GetComponent<Image>().SetNativeSize();
        Vector2 tempSize = this.gameObject.GetComponent<RectTransform>().sizeDelta;
        // size runs from 1 to 10: size 1 makes the shorter side 30, size 10 gives native size, and
        // sizes between step evenly. For example, native 60x120 gives ratio 0.5, minSize 30x60 and
        // steps of 30/9 and 60/9, so size 10 returns 60x120.
        float ratio = 30f / Mathf.Min(tempSize.x, tempSize.y);
        minSize = new Vector2(tempSize.x * ratio, tempSize.y * ratio);
        ave = new Vector2((tempSize.x - minSize.x) / 9, (tempSize.y - minSize.y) / 9);
        this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(minSize.x + ave.x * (size - 1), minSize.y + ave.y * (size - 1));
        this.gameObject.GetComponent<RectTransform>().eulerAngles = new Vector3(0, 0, angle);
        // reverse is used as the x scale, so -1 mirrors the piece.
        this.gameObject.GetComponent<RectTransform>().localScale = new Vector3(reverse, 1, 1);
    }

    protected internal void OnClickControl()
    {
        if (UiMng.mng.GameScene.activeSelf)
        {
            if (answer)
            {
                UiMng.mng.GameScene.GetComponent<GmMng>().StageCtr("answer");
            }
            else
            {
                UiMng.mng.GameScene.GetComponent<GmMng>().StageCtr(string.Empty);
            }
        }
        else if (UiMng.mng.CreateScene.activeSelf && CreateMng.mode != "Check")
        {
            // A click on the piece already selected does nothing.
            if (CreateMng.slctCharaObj != this.gameObject || CreateMng.slctCharaObj == null)
            {
                UiMng.mng.CreateScene.GetComponent<CreateMng>().ObjectSelect(this.gameObject);
            }
        }
    }

    public void OnDrag(PointerEventData e)
    {
        if (UiMng.mng.CreateScene.activeSelf && CreateMng.mode != "Check")
        {
            RectTransform rect = gameObject.GetComponent<RectTransform>();
            // The pointer delta is added to the world position, so the piece follows the drag step
            // by step.
            rect.position += new Vector3(e.delta.x, e.delta.y, 0);
        }
    }
}
