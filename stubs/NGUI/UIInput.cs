// Stands in for the NGUI kit: UIInput, EventDelegate, UILocalize, Localization, ByteReader and UITooltip.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A callback kept in a list and run by the owner when its event happens.
/// </summary>
public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback _callback;

    public EventDelegate(Callback call)
    {
        _callback = call;
    }

    public void Execute()
    {
        if (_callback != null) _callback();
    }

    /// <summary>Runs every delegate of the list, in order.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var del in list.ToArray()) del.Execute();
    }
}

/// <summary>
/// A text input field: keeps its value; onChange runs when the value changes, onSubmit on Submit.
/// </summary>
public class UIInput : MonoBehaviour
{
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    /// <summary>Raised with true when the input's keyboard is shown and false when it is hidden.</summary>
    public event Action<bool> OnShowHide;

    [SerializeField] private string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            var newValue = value ?? "";
            if (mValue == newValue) return;
            mValue = newValue;
            EventDelegate.Execute(onChange);
        }
    }

    /// <summary>Submits the current value, as the return key does.</summary>
    public void Submit()
    {
        EventDelegate.Execute(onSubmit);
    }

    /// <summary>Shows or hides the keyboard, which raises OnShowHide.</summary>
    public void ShowHide(bool shown)
    {
        if (OnShowHide != null) OnShowHide(shown);
    }
}

/// <summary>
/// The strings of the current language, by key.
/// </summary>
public static class Localization
{
    private static Dictionary<string, string> _dictionary = new Dictionary<string, string>();

    public static void Set(string languageName, Dictionary<string, string> dictionary)
    {
        _dictionary = dictionary ?? new Dictionary<string, string>();
    }

    /// <summary>The string of the key, or the key itself when it is missing.</summary>
    public static string Get(string key)
    {
        string value;
        return key != null && _dictionary.TryGetValue(key, out value) ? value : key;
    }

    public static string Format(string key, params object[] parameters)
    {
        return string.Format(Get(key), parameters);
    }
}

/// <summary>
/// Reads a "key = value" text file, one pair a line.
/// </summary>
public class ByteReader
{
    private readonly string _text;

    public ByteReader(TextAsset asset)
    {
        _text = asset != null ? asset.text : null;
    }

    /// <summary>Pairs of the lines holding '='; lines starting with "//" and blank lines are skipped.</summary>
    public Dictionary<string, string> ReadDictionary()
    {
        if (_text == null) return null;
        var dict = new Dictionary<string, string>();
        using (var reader = new StringReader(_text))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith("//")) continue;
                int split = line.IndexOf('=');
                if (split < 0) continue;
                var key = line.Substring(0, split).Trim();
                var val = line.Substring(split + 1).Trim().Replace("\\n", "\n");
                dict[key] = val;
            }
        }
        return dict;
    }
}

/// <summary>
/// Sets its object's label text from a localization key.
/// </summary>
public class UILocalize : MonoBehaviour
{
    public string key;

    /// <summary>Raised after the text was localized.</summary>
    public event Action OnLocalized;

    public void OnLocalize()
    {
        var label = GetComponent<UILabel>();
        if (label != null) label.text = Localization.Get(key);
        if (OnLocalized != null) OnLocalized();
    }
}

/// <summary>
/// The tooltip; keeps the text last shown (null when hidden).
/// </summary>
public class UITooltip : MonoBehaviour
{
    public static string text { get; private set; }

    public static void Show(string tooltipText)
    {
        text = string.IsNullOrEmpty(tooltipText) ? null : tooltipText;
    }
}
