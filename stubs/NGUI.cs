// Stand-in for the NGUI menu library: widgets keep their values (nothing is drawn), UIEventListener
// passes an OnClick message on to its onClick handler, and Localization reads
// Resources/Localization.txt, a CSV of KEY,English,Russian.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int width = 100;
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UISprite : UIWidget
{
    public string spriteName = "";
}

public class UITexture : UIWidget
{
}

public class UIInput : MonoBehaviour
{
    public string value = "";
}

public class UIProgressBar : MonoBehaviour
{
    public float value;
    public UIWidget foregroundWidget;
}

public class UIScrollView : MonoBehaviour
{
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}

public class UICenterOnChild : MonoBehaviour
{
    public void CenterOn(Transform target)
    {
    }

    public void ResetMomentum()
    {
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
    }

    private void OnClick()
    {
        if (onClick != null)
            onClick(gameObject);
    }
}

public static class Localization
{
    private static Dictionary<string, string[]> table;
    private static string[] languages;

    public static string language { get; set; } = "English";

    /// <summary>
    /// The text of the key in the current language; the key itself when there is none.
    /// </summary>
    public static string Get(string key)
    {
        Load();
        string[] row;
        var column = Array.IndexOf(languages, language);
        if (column < 1 || !table.TryGetValue(key, out row) || column >= row.Length || row[column].Length == 0)
            return key;
        return row[column];
    }

    private static void Load()
    {
        if (table != null)
            return;
        table = new Dictionary<string, string[]>();
        languages = new string[0];
        var asset = Resources.Load<TextAsset>("Localization");
        if (asset == null)
            return;
        foreach (var line in asset.text.Split('\n'))
        {
            var row = SplitCsv(line.TrimEnd('\r'));
            if (row.Length == 0 || row[0].Length == 0)
                continue;
            if (languages.Length == 0)
                languages = row;
            else
                table[row[0]] = row;
        }
    }

    /// <summary>
    /// Fields are split at commas; a field in double quotes may hold commas and doubled quotes.
    /// </summary>
    private static string[] SplitCsv(string line)
    {
        var fields = new List<string>();
        var field = new System.Text.StringBuilder();
        var quoted = false;
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"')
            {
                field.Append('"');
                i++;
            }
            else if (c == '"')
                quoted = !quoted;
            else if (c == ',' && !quoted)
            {
                fields.Add(field.ToString());
                field.Clear();
            }
            else
                field.Append(c);
        }
        fields.Add(field.ToString());
        return fields.ToArray();
    }
}
