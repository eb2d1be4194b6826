/*
 * Holds the scene's music and effect AudioSources, assigned in the Inspector, and exposes them to
 * other scripts through the static mng.
 */
using DarkTonic.MasterAudio;
using UnityEngine;


/// <summary>
/// サウンドマネージャー
/// </summary>
public class SoundMng : MonoBehaviour
{
    public static SoundMng mng;                                                     // クラス化

    // 他のスクリプト上からPlayする為に定義
    public AudioSource MainBgm;                                                     // メインBGM
    public AudioSource Click;                                                       // クリックサウンド
    public AudioSource Circle;                                                      // 〇サウンド
    public AudioSource Correct;                                                     // 正解サウンド
    public AudioSource InCorrect;                                                   // 不正解サウンド

    private void OnEnable()
    {
        // Set on every enable, so the most recently enabled instance is the one reached.
        mng = this;                                                                 // クラス化
    }
}
