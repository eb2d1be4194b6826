/*
 * Static helpers that draw a non-negative integer with one sprite renderer per digit, load an
 * image file from disk into a texture, and create the random user id stored in CmnMng.UUID.
 */
using System.IO;
using UnityEngine;


/// <summary>
/// 独自利用する関数
/// </summary>
public class Functions : MonoBehaviour
{
    /// <summary>
    /// 数値を表示
    /// </summary>
    /// <param name="score">表示したい数値</param>
    /// <param name="digit">桁数</param>
    /// <param name="renderers">レンダラー配列</param>
    /// <param name="comma">区切りのピリオド</param>
    /// <param name="sprites">表示したい数値の照合配列</param>
    public static void DispNumber(int score, int digit, SpriteRenderer[] renderers, SpriteRenderer[] comma, Sprite[] sprites)
    {
        // dig steps through 1, 10, 100, so renderers[0] gets the ones digit; higher digits than
        // digit are dropped, so 12345 with digit 3 shows 345. score must be non-negative and
        // sprites indexed 0 to 9.
        int dig = 1;

        for (int i = 0; i < digit; ++i)
        {
            int num = score / dig % 10;
            renderers[i].sprite = sprites[num];

            // Zeros at or past the number's top digit are blanked, except at position 0: 305 in
            // five positions shows two blanks, then 305, and 0 still shows one zero.
            if (i > 0 && i >= score.ToString().Length - 1 && num == 0)
            {
                renderers[i].sprite = null;
            }

            dig *= 10;
        }
    }


    /// <summary>
    /// 数値を表示(ゼロ埋め有り)
    /// </summary>
    /// <param name="score">表示したい数値</param>
    /// <param name="digit">桁数</param>
    /// <param name="renderers">レンダラー配列</param>
    /// <param name="comma">区切りのピリオド</param>
    /// <param name="sprites">表示したい数値の照合配列</param>
    public static void DispNumberZero(int score, int digit, SpriteRenderer[] renderers, SpriteRenderer[] comma, Sprite[] sprites)
    {
        int dig = 1;

        for (int i = 0; i < digit; ++i)
        {
            int num = score / dig % 10;
            renderers[i].sprite = sprites[num];

            if (i > 0 && i >= score.ToString().Length - 1 && num == 0)
            {
                // With num 0 this is sprites[0] either way, so every position shows its digit: 305
                // in five positions reads 00305.
                renderers[i].sprite = sprites[0];
            }

            dig *= 10;
        }
    }


    /// <summary>
    /// スクリーンショットを読み込む
    /// </summary>
    /// <param name="path">参照ファイル名</param>
    /// <param name="width">読み込み横幅</param>
    /// <param name="height">読み込み縦幅</param>
    public static Texture2D ReadTexture(string path, int width, int height)
    {
        byte[] textureBytes = File.ReadAllBytes(path);
        Texture2D texture = new Texture2D(width, height);
        // LoadImage resizes the texture to the image's own dimensions, so width and height only
        // set the size before loading.
        texture.LoadImage(textureBytes);
        texture.filterMode = FilterMode.Bilinear;

        return texture;
    }


    // UUID発行
    public static void makeUUID()
    {
        string Char = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        string Result = string.Empty;

        for (int i = 0; i < 10; i++)
        {
            // Random.Range with ints excludes its upper bound, so each index is from 0 to 61.
            Result += Char.Substring(UnityEngine.Random.Range(0, Char.Length), 1);
        }

        CmnMng.UUID = Result;
    }
}
