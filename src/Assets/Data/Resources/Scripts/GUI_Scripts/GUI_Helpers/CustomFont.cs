/*
 * Renders a string as TextMeshPro sprite tags, one per character, so the text is drawn from a
 * sprite atlas instead of a font. Setting text stores the raw string and writes the converted
 * markup to the TextMeshProUGUI on the same object. SetTextSpecial first fills numeric
 * placeholders into the stored template.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

[RequireComponent (typeof (TextMeshProUGUI))]
public class CustomFont : MonoBehaviour {

  /// <summary>
  /// Punctuation and space map to named symbol sprites, and this map is checked before the digit
  /// and letter rules.
  /// </summary>
  private static Dictionary<char, string> SPECIAL_SYMBOL_MAP = new Dictionary<char, string> {
    { '%', "symbols/percent" },
    { '$', "symbols/dollar" },
    { ':', "symbols/colon" },
    { '.', "symbols/period" },
    { ',', "symbols/comma" },
    { ' ', "symbols/space" },
    { '!', "symbols/exclamation" },
    { '?', "symbols/question" }
  };

  private InlineGraphicManager _igManager;
  private TextMeshProUGUI _tmPro;

  [SerializeField, HideInInspector]
  private string _text;

  public string text {
    get {
      return _text ?? string.Empty;
    }
    set {
      _text = value;
      // Lets the setter work even if Awake has not run yet.
      if (_tmPro == null) Init();
      _tmPro.text = ConvertToSprites();
    }
  }

  private void Awake() {
    Init();
  }

  public void SetTextSpecial(double value) {
    string template = text;
    text = ReplaceValues(value);
    // Restores the template after rendering, so a later call can fill in a new value.
    _text = template;
  }

  private string ReplaceValues(double value) {
    // Splits a value such as 12.34 into whole part 12 and decimal part about 0.34, which prints as
    // "34" after scaling by 100.
    double decimalValue = value % 1.0;
    long wholeValue = (long) (value - decimalValue);
    decimalValue *= 100;

    string retVal = text.Replace("%NUM_COMMA%", value.ToString("N0"));

    retVal = retVal.Replace("%NUM%", value.ToString());
    retVal = retVal.Replace("%NUM_DECIMAL%", decimalValue.ToString("00"));
    retVal = retVal.Replace("%NUM_WHOLE%", wholeValue.ToString());
    return retVal;
  }

  private void Init() {
    if (_tmPro == null) _tmPro = GetComponent<TextMeshProUGUI>();
    if (_igManager == null) _igManager = GetComponent<InlineGraphicManager>()
        ?? gameObject.AddComponent<InlineGraphicManager>();
  }

  private string GetAtlasId(char c) {
    if (SPECIAL_SYMBOL_MAP.ContainsKey(c)) return SPECIAL_SYMBOL_MAP[c];
    if (char.IsDigit(c)) return "numbers/" + c;
    if (char.IsLower(c)) return "lowercase/" + c;
    if (char.IsUpper(c)) return "uppercase/" + c;
    // An unsupported character still produces a sprite tag, with an empty name.
    Debug.LogError("CustomFont: character not supported - " + c);
    return string.Empty;
  }

  private string ConvertToSprites() {
    StringBuilder sb = new StringBuilder();
    char[] chars = _text.ToCharArray();
    int tagDepth = 0;
    for (int i = 0; i < chars.Length; i++) {
      char c = chars[i];

      if (c == '\n') {
        sb.Append(c);
        continue;
      }

      // Depth rises on '<' before the check and falls on '>' after it, so both brackets and
      // everything between them are copied verbatim. For example, "a<b>c" gives sprites for a and
      // c around a literal <b>.
      if ('<' == c) tagDepth++;
      if (tagDepth == 0) {
        sb.Append("<sprite=\"");
        sb.Append(GetAtlasId(c));
        sb.Append("\">");
      } else {
        sb.Append(c);
      }
      if ('>' == c) tagDepth--;
    }
    return sb.ToString();
  }
}
