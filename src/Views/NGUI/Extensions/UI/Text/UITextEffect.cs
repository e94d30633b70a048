/*
 * Turns a UIText's string into per-character styles and then into glyph quads. Parse walks the
 * text once and fills _styls so that each character index maps either to a Style or to null when
 * nothing is drawn for it. When encoding is on, Parse also reads bracket tags for bold, italic,
 * colour, outline, shadow and superscript. Print is then called with a character and its index,
 * looks that style up, appends one quad per drawn copy to the target's geometry buffers and
 * returns the advanced pen position. MeshesPerChar and PrintedChars count quads from the same
 * styles, and setters that change the style layout re-run Parse and Reserve before marking the
 * target changed. Tag stacks live in static lists shared by every instance and are emptied at the
 * end of an encoded Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.UI.Text {
  [AddComponentMenu("NGUI/UI/UI Text Effec")]
  [ExecuteInEditMode]
  [DisallowMultipleComponent]
  public partial class UITextEffect : MonoBehaviour, IUITextBuilder {
    // Parameters for Color, Outline, Shadow
    private static string[] _parameters;

    // Current style information, optimizes garbage 
    private static Style _style;

    [SerializeField,HideInInspector()]
    private FontStyle mFontStyle;

    /// <summary>
    /// When false, Parse reads brackets as plain characters and only leaves newlines undrawn.
    /// </summary>
    [SerializeField, HideInInspector()]
    private bool mEncoding;

    /// <summary>
    /// Zero means no limit, because the MaxLineCount getter turns it into int.MaxValue.
    /// </summary>
    [HideInInspector()]
    [SerializeField]
    private int mMaxLineCount;

    [SerializeField, HideInInspector()]
    private int mMaxCharCount;

    [SerializeField, HideInInspector()]
    private FontEffect mEffectStyle;

    [HideInInspector()]
    [SerializeField]
    private bool mApplyGradient;

    /// <summary>
    /// Default outline and shadow colour for every style whose tags do not push their own.
    /// </summary>
    [SerializeField,HideInInspector()]
    private Color32 mEffectColor = Color.black;

    [SerializeField,HideInInspector()]
    private Vector2 mEffectDistance = Vector2.one;

    [HideInInspector()]
    [SerializeField]
    private Vector2 mSpacing;

    [SerializeField, HideInInspector()]
    private Color32 mGradientTop = Color.white;

    [SerializeField,HideInInspector()]
    private Color32 mGradientBottom = Color.white;

    /// <summary>
    /// Either flag makes SizeLimit switch the target to free resizing and makes ChekMaxWidth or
    /// ChekMaxHeight report overflow.
    /// </summary>
    [HideInInspector()]
    [SerializeField]
    private bool mResctrictHorizontalSize;

    [HideInInspector()]
    [SerializeField]
    private bool mResctrictVerticalSize;

    /// <summary>
    /// When set, its local size replaces mMaxWidth and mMaxHeight, and its size changes rewrap the
    /// target while this component is enabled.
    /// </summary>
    [SerializeField]
    [HideInInspector()]
    private UIWidget mMaxSizeWidget;

    [SerializeField,HideInInspector()]
    private int mMaxWidth = 100;

    [SerializeField,HideInInspector()]
    private int mMaxHeight = 100;

#region nested types
    /// <summary>
    /// Many _styls entries point at the same instance, so changing one field, as ChangeStylesColor
    /// does, changes every character that shares it.
    /// </summary>
    private class Style {
      public Effects Effect;
      public Color32 Color;
      public Color32 OutlineColor;
      public Vector2 OutlineOffset;

      public Color32 ShadowColor;
      public Vector2 ShadowOffset;
    }

    /// <summary>
    /// Bits start at 1&lt;&lt;1, so bit 0 is unused; Init marks the style set by a [c] tag and is
    /// never drawn itself.
    /// </summary>
    [Flags]
    private enum Effects {
      None = 0,
      Bold = 1<<1,
      Italic = 1<<2,
      Outline = 1<<3,
      Shadow = 1<<4,
      Color = 1<<5,
      Init = 1<<6, // Reset Effects
      Sup = 1<<7
    }

    public enum FontEffect {
      None,
      Shadow,
      Outline
    }
#endregion
    #region stored
    [SerializeField, HideInInspector()]
    private UIText _target;
    #endregion
    /// <summary>
    /// One entry per character of the target text, rebuilt by Parse; null means the character emits
    /// no quads and does not advance the pen.
    /// </summary>
    private Style[] _styls = new Style[1];

    /// <summary>
    /// Holds the effect flags that were active before a [c] tag, so that [/c] can restore them.
    /// </summary>
    private Effects _cachedEffect;
    private static readonly List<Color32> _colors = new List<Color32>();
    private static readonly List<Color32> _outlineColors = new List<Color32>();
    private static readonly List<Color32> _shadowColors = new List<Color32>();
    private static readonly List<Vector2> _outlineOffsets = new List<Vector2>();
    private static readonly List<Vector2> _shadowOffsets = new List<Vector2>();
    /// <summary>
    /// Its Effect stays None because Parse writes it before any flags are added, so [c] falls back
    /// to the target colour and the default outline and shadow settings with no effects.
    /// </summary>
    private readonly Style _initStyle = new Style();

#region monobehaviour
    /// <summary>
    /// The (bool) casts use Unity's destroyed-object test. WrapText is subscribed only when a size
    /// restriction is on.
    /// </summary>
    private void OnEnable() {
      if ((bool)this.mMaxSizeWidget && (bool)_target) {
        if (mResctrictHorizontalSize || mResctrictVerticalSize) {
          this.mMaxSizeWidget.OnSizeChanged += _target.WrapText;
        }
      }
    }
    
    /// <summary>
    /// Unsubscribes without checking the restriction flags; removing a handler that was never added
    /// leaves the event unchanged.
    /// </summary>
    private void OnDisable() {
      if ((bool)this.mMaxSizeWidget && (bool)_target) {
        this.mMaxSizeWidget.OnSizeChanged -= _target.WrapText;
      }
    }

    private void OnDestroy() {
      if ((bool)_target) {
        _target.RemoveEffectComponent();
      }
    }
#endregion
#region built
    private static void RemoveLast(List<Color32> list) {
      if (list.Count > 0) {
        list.RemoveAt(list.Count-1);
      }
    }

    private static void RemoveLast(List<Vector2> list) {
      if (list.Count > 0) {
        list.RemoveAt(list.Count-1);
      }
    }

    /// <summary>
    /// Empties the tag stacks so the next Parse starts with only the default colours and offsets.
    /// </summary>
    private static void ClearArays() {
      _colors.Clear();
      _outlineColors.Clear();
      _shadowColors.Clear();
      _outlineOffsets.Clear();
      _shadowOffsets.Clear();
    }

    #region properties
    /// <summary>
    /// Spacing.x is added to every advance in Print, so only a redraw is needed here.
    /// </summary>
    public Vector2 Spacing {
      get {return mSpacing;}
      set {
        if (mSpacing != value) {
          this.mSpacing = value;
          _target.MarkAsChanged();
        }
      }
    }

    /// <summary>
    /// Returns int.MaxValue for a stored zero, so callers can compare against it without a special
    /// case.
    /// </summary>
    public int MaxLineCount {
      get {return mMaxLineCount != 0 ? mMaxLineCount : int.MaxValue;}
      set {
        if (mMaxLineCount != value) {
          this.mMaxLineCount = value;
          _target.MarkAsChanged();
        }
      }
    }

    /// <summary>
    /// Changing the effect changes the quad count per character, so styles are rebuilt and buffers
    /// re-reserved before the redraw.
    /// </summary>
    public FontEffect EffectStyle {
      get {return mEffectStyle;}
      set {
        if (mEffectStyle != value) {
          this.mEffectStyle = value;
          this.Parse();
          _target.Reserve();
          _target.MarkAsChanged();
        }
      }
    }

    public bool ApplyGradient {
      get { return mApplyGradient;}
      set {
        if (mApplyGradient != value) {
          this.mApplyGradient = value;
          _target.MarkAsChanged();
        }
      }
    }

    public Color32 GradientTop {
      get {return this.mGradientTop;}
      set {
        // Color32 values are compared channel by channel.
        if (value.r == mGradientTop.r && value.g == mGradientTop.g && value.b == mGradientTop.b && value.a == mGradientTop.a) {
          return;
        }

        this.mGradientTop = value;
        _target.MarkAsChanged();
      }
    }

    public Color32 GradientBottom {
      get {return this.mGradientBottom;}
      set {
        if (value.r == mGradientBottom.r && value.g == mGradientBottom.g && value.b == mGradientBottom.b && value.a == mGradientBottom.a) {
          return;
        }
        this.mGradientBottom = value;
        _target.MarkAsChanged();
      }
    }

    public bool Encoding {
      get {return mEncoding;}
      set {
        if (mEncoding != value) {
          this.mEncoding = value;
          this.Parse();
          _target.Reserve();
          _target.MarkAsChanged();
        }
      }
    }

    /// <summary>
    /// The colour is copied into new styles by Parse, but the quad count stays the same, so no
    /// Reserve follows.
    /// </summary>
    public Color32 EffectColor {
      get {return mEffectColor;}
      set {
        if (value.r == mEffectColor.r && value.g == mEffectColor.g && value.b == mEffectColor.b && value.a == mEffectColor.a) {
          return;
        }

        this.mEffectColor = value;
        this.Parse();
        _target.MarkAsChanged();
      }
    }

    public Vector2 EffectDistance {
      get {return mEffectDistance;}
      set {
        if (mEffectDistance != value) {
          this.mEffectDistance = value;
          this.Parse();
          _target.MarkAsChanged();
        }
      }
    }

    public FontStyle FontStyle {
      get {return mFontStyle;}
      set {
        if (mFontStyle != value) {
          this.mFontStyle = value;
          this.Parse();
          _target.Reserve();
          _target.MarkAsChanged();
        }
      }
    }

    #region size restrick
    /// <summary>
    /// Always false while the horizontal restriction is off. With a widget of local width 120.7 the
    /// limit is 120, so a width of 120.5 counts as too wide.
    /// </summary>
    public bool ChekMaxWidth(float width) {
      if (!mResctrictHorizontalSize) {
        return false;
      }
      return width > MaxWidth;
    }

    public bool ChekMaxHeight(float height) {
      if (!mResctrictVerticalSize) {
        return false;
      }
      return height > MaxHeight;
    }
    #endregion
    #endregion
    #region effect mesh construction
    /// <summary>
    /// With findCloses, a null entry walks back to the nearest earlier drawn character. For styles
    /// [S, null, null] and index 2, the call recurses to 1 and then 0 and returns S's count. An
    /// index past either end, or no earlier style, gives 0.
    /// </summary>
    public int MeshesPerChar(int index, bool findCloses) {
      if (findCloses && index > -1 && index < _styls.Length && _styls[index] == null) {
        return MeshesPerChar(--index, true);
      }
      if (index < 0 || index >= _styls.Length || _styls[index] == null) {
        return 0;
      }
      return MeshesPerChar(_styls[index].Effect);
    }

    /// <summary>
    /// Adds up quads for every drawn character plus a fixed 15 when the target shows an ellipsis.
    /// </summary>
    public int PrintedChars() {
      var res = 0;

      foreach (var st in _styls) {
        if (st == null) {
          continue;
        }
        res += MeshesPerChar(st.Effect);
      }
      if (_target.IsEllipsis) {
        res += 15;
      }
      return res;
    }

    public void SizeLimit() {
      if (this.mResctrictHorizontalSize || this.mResctrictVerticalSize) {
        _target.overflowMethod = UIText.Overflow.ResizeFreely;
      }
    }

    /// <summary>
    /// The widget size is truncated to an int, not rounded.
    /// </summary>
    private int MaxWidth {
      get {
        return mMaxSizeWidget == null ? mMaxWidth : (int)mMaxSizeWidget.localSize.x;
      }
    }

    private int MaxHeight {
      get {
        return mMaxSizeWidget == null ? mMaxHeight : (int)mMaxSizeWidget.localSize.y;
      }
    }

    /// <summary>
    /// Assumes index lies within the last parsed text; an index outside it throws.
    /// </summary>
    public bool IsPrintedChar(int index) {
      return _styls[index] != null;
    }

    public void SetUIText(UIText uiText) {
      this._target = uiText;
    }
      
    // Print all modificated kind of font
    public Vector2 Print(CharacterInfo ch, int index, Vector2 pos, bool isEllipsis) {
      // Ellipsis glyphs have no parsed entry, so they borrow the last drawn character's style, or
      // a new Style with all-zero colours when nothing is drawn.
      if (_styls[index] == null) {
        if (isEllipsis) {
          _style = FindOrCreateStyle();
        } else {
          return pos;
        }
      } else {
        _style = _styls[index];
      }

      // Holds the italic slant, in glyph units before scaling.
      float shift = 0;
      Color32 cTop, cBottom;
      // The gradient tints the style colour: a white top over a red style gives a red top, and a
      // grey bottom gives a darker red bottom.
      if (this.mApplyGradient) {
        cTop = (Color32)((Color)this.mGradientTop * _style.Color);
        cBottom = (Color32)((Color)this.mGradientBottom * _style.Color);
      } else {
        cTop = cBottom = _style.Color;
      }

      var outlineColor = _style.OutlineColor;
      var shadowColor = _style.ShadowColor;

      // The target's final alpha fades every copy alike; an alpha of 200 with a final alpha of 0.5
      // becomes 100.
      var alpha = _target.finalAlpha;

      cTop.a = (byte)(cTop.a*alpha);
      cBottom.a = (byte)(cBottom.a*alpha);
      outlineColor.a = (byte)(outlineColor.a*alpha);
      shadowColor.a = (byte)(shadowColor.a*alpha);

      float scale = 1f;
      // The unshifted baseline is saved so superscript moves only this character; it is restored
      // before returning.
      float supPos = pos.y;

      // Lowering pos.y raises the glyph, because the inner Print subtracts pos.y from the glyph's
      // y; superscript rises by a quarter of the font size and is drawn at half scale.
      if ((_style.Effect & Effects.Sup) == Effects.Sup) {
        pos.y -= _target.ShrinkedFontSize * 0.25f;
        scale = 0.5f;
      }

      if ((_style.Effect & Effects.Italic) == Effects.Italic) {
        // The font size cancels out, so the slant is a tenth of the glyph height: a glyph 20 high
        // gets a shift of 2 before the inner Print scales it. Top corners move right by it and
        // bottom corners left.
        shift = _target.ShrinkedFontSize * 0.1f * (ch.maxY - ch.minY) / _target.ShrinkedFontSize;
      }

      // Printing mesh as diferent Effects
      if ((_style.Effect & Effects.Outline) == Effects.Outline) {
        // Raise offset by 25% when bold Effects
        Vector2 offset = (_style.Effect & Effects.Bold) != Effects.Bold ? _style.OutlineOffset : _style.OutlineOffset * 1.25f;
        // Outline draws four coloured copies at each diagonal of the offset. These are drawn
        // first, so the main glyph quads added afterwards sit after them in the buffer.
        Print(ch, offset, shift, pos, scale, outlineColor, outlineColor);
        Print(ch, new Vector2(offset.x, -offset.y), shift, pos, scale, outlineColor, outlineColor);
        Print(ch, new Vector2(-offset.x, offset.y), shift, pos, scale, outlineColor, outlineColor);
        Print(ch, -offset, shift, pos, scale, outlineColor, outlineColor);
      } else if ((_style.Effect & Effects.Shadow) == Effects.Shadow) {
        // Raise offset by 25% when bold Effects
        var shadowOffset = (_style.Effect & Effects.Bold) != Effects.Bold ? _style.ShadowOffset : _style.ShadowOffset * 1.25f;
        // The one shadow copy sits at (x, -y), so a positive distance puts it to the right and
        // below the glyph.
        Print(ch, new Vector2(shadowOffset.x, -shadowOffset.y), shift, pos, scale, shadowColor, shadowColor);
      }

      if ((_style.Effect & Effects.Bold) == Effects.Bold) {
        // Bold smears the glyph with four copies, a quarter unit left, right, up and down before
        // font scaling. This is why MeshesPerChar counts 4 for bold and 1 otherwise.
        var dOffset = new Vector2(0.25f, 0); // 25%
        Print(ch, new Vector2(dOffset.x, dOffset.y), shift, pos, scale, cTop, cBottom);
        Print(ch, new Vector2(-dOffset.x, dOffset.y), shift, pos, scale, cTop, cBottom);
        Print(ch, new Vector2(dOffset.y, dOffset.x), shift, pos, scale, cTop, cBottom);
        Print(ch, new Vector2(dOffset.y, -dOffset.x), shift, pos, scale, cTop, cBottom);
      } else {
        Print(ch, new Vector2(), shift, pos, scale, cTop, cBottom);
      }

      // The pen advances by the scaled glyph advance plus spacing: advance 10, font scale 1,
      // superscript 0.5 and spacing 2 move it by 7.
      pos.x += (ch.advance * _target.ShrinkedFontScale * scale + this.Spacing.x);
      pos.y = supPos;

      return pos;
    }
    #endregion
    #region parsing bb code
    /// <summary>
    /// Builds _styls from the current text and settings. The default flags come from EffectStyle
    /// and FontStyle; bracket tags, when encoding is on, then add or remove flags as the text goes
    /// on. Each change of flags produces a new Style that is shared by the characters that follow
    /// it.
    /// </summary>
    public void Parse() {
      var effect = Effects.None;
      
      // Default effects
      _initStyle.Effect = effect;
      _initStyle.Color = _target.color;

      _initStyle.OutlineColor = mEffectColor;
      _initStyle.OutlineOffset = mEffectDistance;
      _initStyle.ShadowColor = mEffectColor;
      _initStyle.ShadowOffset = mEffectDistance;

      if (mEffectStyle == FontEffect.Outline) {
        effect |= Effects.Outline;
      } else if (mEffectStyle == FontEffect.Shadow) {
        effect |= Effects.Shadow;
      }

      if (mFontStyle == FontStyle.Bold) {
        effect |= Effects.Bold;
      } else if (mFontStyle == FontStyle.Italic) {
        effect |= Effects.Italic;
      } else if (mFontStyle == FontStyle.BoldAndItalic) {
        effect |= Effects.Bold;
        effect |= Effects.Italic;
      }

      var length = _target.text.Length;

      // Clearing before the resize leaves every entry null, so characters that are skipped, such
      // as tag brackets or those past the limit, stay undrawn.
      Array.Clear(_styls, 0, _styls.Length);
      Array.Resize(ref _styls, length);

      // Cache default style
      _style = GetStyle(effect);

      // carry char counter to possible limit
      var sCount = 0;
      // Without encoding, newlines count toward MaxCharCount but get no style; everything from the
      // limit onward stays null.
      if (!mEncoding) {
        for (var i = 0; i < length; i++) {
          if (sCount++ == MaxCharCount) {
            return;
          }
          _styls[i] = _target.text[i] != '\n' ? _style : null;
        }
        return;
      }

      // Encoded path: a backslash before '[' makes the bracket a literal, and a recognised tag
      // from '[' to ']' is hidden while it changes the current style.
      for (var i = 0; i < length; i++) {
        // Limmit chars
        if (sCount == MaxCharCount) {
          break;
        }

        var c = _target.text[i];
        if (c == '[') {
          // Checking if its BBCode or char of string
          var isChar = i > 0 && _target.text[i-1] == '\\';
          // The bracket itself is drawn and the escaping backslash before it is hidden.
          if (isChar) {
            sCount++;
            _styls[i] = _style;
            _styls[i-1] = null;
            continue;
          }

          // For "[b]x" at i 0, bCode is "b", end is 2, entries 0 and 1 are nulled, and i jumps to
          // 2 so the loop resumes at 'x' with the bold style; ']' stays null from the clear.
          var bCode = SliceToChar(_target.text, ']', i+1);
          // An unclosed bracket, "[]" or an unknown tag is drawn as an ordinary '[' character.
          if (!string.IsNullOrEmpty(bCode) && DecodeBBCode(bCode, ref effect)) {
            _style = GetStyle(effect);
            // Limmiting Length of change list effect
            var end = i+bCode.Length+1;
            SetRange(_styls, null, i, end);
            i = end;
          } else {
            sCount++;
            _styls[i] = _style;
          }
          continue;
        }
        sCount++;
        _styls[i] = _style;
      }
      // free arays 
      ClearArays();
    }
      
    // Printing
    private void Print(CharacterInfo chInfo, Vector2 offset, float shift, Vector2 pos, float supScale, Color32 colorTop, Color32 colorBottom) {
      // Appends one quad: four UVs, colours and vertices in the order top-left, bottom-left,
      // bottom-right, top-right, starting at the current geometry size. Colours follow that order,
      // so the top colour sits on the top corners and the bottom colour on the bottom ones.
      _target.CheckBufferSize();

      float topLeftX, bottomRightX, bottomLeftY, topRightY;
      Vector2 addingUV;

      var uvs = _target.geometry.uvs.buffer;
      var cols = _target.geometry.cols.buffer;
      var verts = _target.geometry.verts.buffer;

      var iBuf = _target.geometry.uvs.size;
      var start = iBuf;

      // Flipped atlas glyphs store their UV rectangle rotated, so the corners are read in a
      // different order to keep the image upright.
      if (chInfo.flipped) {
        topLeftX = chInfo.uv.xMin;
        bottomRightX = chInfo.uv.xMax;
        bottomLeftY = chInfo.uv.yMax;
        topRightY = chInfo.uv.yMin;

        addingUV.x = bottomRightX;
        addingUV.y = topRightY;
        // uv.
        uvs[iBuf++] = addingUV;
        addingUV.x = topLeftX;
        uvs[iBuf++] = addingUV;

        addingUV.y = bottomLeftY;
        uvs[iBuf++] = addingUV;

        addingUV.x = bottomRightX;
        uvs[iBuf] = addingUV;
      } else {
        topLeftX = chInfo.uv.xMin;
        bottomRightX = chInfo.uv.xMax;
        bottomLeftY = chInfo.uv.yMin;
        topRightY = chInfo.uv.yMax;

        addingUV.x = topLeftX;
        addingUV.y = topRightY;
        uvs[iBuf++] = addingUV;

        addingUV.y = bottomLeftY;
        uvs[iBuf++] = addingUV;

        addingUV.x = bottomRightX;
        uvs[iBuf++] = addingUV;

        addingUV.y = topRightY;
        uvs[iBuf] = addingUV;
      }
      iBuf = start;

      cols[iBuf++] = colorTop;
      cols[iBuf++] = colorBottom;
      cols[iBuf++] = colorBottom;
      cols[iBuf] = colorTop;

      // Offsets and shift are in glyph units and are scaled here; superscript scales only the
      // glyph box, not the offsets.
      shift *= _target.ShrinkedFontScale;
      offset *= _target.ShrinkedFontScale;
      var fs = _target.ShrinkedFontScale*supScale;

      topLeftX = fs * chInfo.minX;
      bottomRightX = fs * chInfo.maxX;
      bottomLeftY = fs * chInfo.minY;
      topRightY = fs * chInfo.maxY;

      topLeftX += pos.x;
      bottomRightX += pos.x;
      // pos.y is a downward distance, so it is subtracted from both y edges.
      topRightY -= pos.y;
      bottomLeftY -= pos.y;

      topLeftX += offset.x;
      bottomRightX += offset.x;
      topRightY += offset.y;
      bottomLeftY += offset.y;

      // A glyph narrower than one unit after scaling, such as one with no ink, is widened to its
      // advance, and its top edge is raised by the same amount.
      if (bottomRightX - topLeftX < 1f) {
        var ao = chInfo.advance * _target.ShrinkedFontScale;
        bottomRightX += ao;
        topRightY += ao;
      }

      Vector3 addingVert = new Vector3(topLeftX + shift, topRightY, 0f);
      iBuf = start;
      verts[iBuf++] = addingVert;

      addingVert.x = topLeftX - shift;
      addingVert.y = bottomLeftY;
      verts[iBuf++] = addingVert;

      addingVert.x = bottomRightX - shift;
      addingVert.y = bottomLeftY;
      verts[iBuf++] = addingVert;

      addingVert.x = bottomRightX + shift;
      addingVert.y = topRightY;
      verts[iBuf++] = addingVert;

      // The vertex loop leaves iBuf at start plus 4, so all three buffers grow by exactly one
      // quad.
      _target.geometry.uvs.size = iBuf;
      _target.geometry.cols.size = iBuf;
      _target.geometry.verts.size = iBuf;
    }

    #region parsing
    /// <summary>
    /// Applies one tag to the running flags and tag stacks; false means the text is not a known tag
    /// and stays visible. Tag names ignore spaces, and parameters follow '#', as in o#RRGGBB#x#y
    /// for an outline.
    /// </summary>
    private bool DecodeBBCode(string bbcode, ref Effects effect) {
      var corrected = bbcode.Replace(" ", string.Empty);

      if (corrected.Contains("#")) {
        _parameters = bbcode.Split('#');
        corrected = _parameters[0];
      } else if (_parameters != null) {
        // Clearing stale parameters makes GetParameter return null, so a later tag without '#'
        // cannot reuse them: DecodeColor rejects null, and so does Single.TryParse.
        Array.Clear(_parameters, 0, _parameters.Length);
      }

      Color32 colorc;
      // A bare hex colour such as [FF0000] pushes a colour; [-] pops it.
      if (DecodeColor(corrected, out colorc)) {
        _colors.Add(colorc);
        effect |= Effects.Color;
        return true;
      }

      switch (corrected) {
        case "b":
          effect |= Effects.Bold;
          break;
        case "i":
          effect |= Effects.Italic;
          break;
        // Any missing or unreadable parameter rejects the tag before anything is pushed, so the
        // stacks stay unchanged. Outline and shadow exclude each other, matching Print, which
        // draws at most one of them.
        case "o":
          Color32 oColorc;
          Vector2 oOffset;
          if (!DecodeColor(GetParameter(1), out oColorc)) {
            return false;
          }
          if (!Single.TryParse(GetParameter(2), out oOffset.x)) {
            return false;
          }
          if (!Single.TryParse(GetParameter(3), out oOffset.y)) {
            return false;
          }
          _outlineColors.Add(oColorc);
          _outlineOffsets.Add(oOffset);
          effect |= Effects.Outline;
          effect &= ~Effects.Shadow;
          break;
        case "s":
          Color32 sColorc;
          Vector2 sOffset;
          if (!DecodeColor(GetParameter(1), out sColorc)) {
            return false;
          }
          if (!Single.TryParse(GetParameter(2), out sOffset.x)) {
            return false;
          }
          if (!Single.TryParse(GetParameter(3), out sOffset.y)) {
            return false;
          }
          _shadowColors.Add(sColorc);
          _shadowOffsets.Add(sOffset);
          effect |= Effects.Shadow;
          effect &= ~Effects.Outline;
          break;
        // [c] saves the current flags and replaces them with the Init marker, so GetStyle returns
        // the plain init style until another tag adds flags.
        case "c":
          _cachedEffect = effect;
          effect = Effects.Init;
          break;
        case "sup":
          effect |= Effects.Sup;
          break;
        case "/b":
          effect &= ~Effects.Bold;
          break;
        case "/i":
          effect &= ~Effects.Italic;
          break;
        case "/o":
          RemoveLast(_outlineColors);
          RemoveLast(_outlineOffsets);
          effect &= ~Effects.Outline;
          break;
        case "/s":
          effect &= ~Effects.Shadow;
          break;
        case "-":
          RemoveLast(_colors);
          effect &= ~Effects.Color;
          break;
        // Restores the flags saved by the last [c]; a second [c] before [/c] overwrites that saved
        // value.
        case "/c":
          effect = _cachedEffect;
          effect &= ~Effects.Init;
          break;
        case "/sup":
          effect &= ~Effects.Sup;
          break;
        default:
          return false;
      }
      return true;
    }

    /// <summary>
    /// Zero means no limit. The limit counts drawn characters, and without encoding newlines as
    /// well.
    /// </summary>
    public int MaxCharCount {
      get {return mMaxCharCount != 0 ? mMaxCharCount : int.MaxValue;}
      set {
        if (mMaxCharCount != value) {
          this.mMaxCharCount = value;
          this.Parse();
          _target.Reserve();
          _target.MarkAsChanged();
        }
      }
    }

    /// <summary>
    /// Builds a new Style from the top of each tag stack, falling back to the target colour and the
    /// serialized effect colour and distance when a stack is empty.
    /// </summary>
    private Style GetStyle(Effects effect) {
      if (effect == Effects.Init) {
        return _initStyle;
      }
      var style = new Style {
        Effect = effect,
        Color = _colors.Count > 0 ? _colors.Last() : (Color32)_target.color,
        OutlineColor = _outlineColors.Count > 0 ? _outlineColors.Last() : mEffectColor,
        OutlineOffset = _outlineOffsets.Count > 0 ? _outlineOffsets.Last() : mEffectDistance,
        ShadowColor = _shadowColors.Count > 0 ? _shadowColors.Last() : mEffectColor,
        ShadowOffset = _shadowOffsets.Count > 0 ? _shadowOffsets.Last() : mEffectDistance
      };

      return style;
    }

    /// <summary>
    /// Styles set by a colour tag keep their colour; all others, including shared ones, take the
    /// new colour. Entries that share a Style are simply updated more than once.
    /// </summary>
    public void ChangeStylesColor(Color color) {
      var c = (Color32)color;
      foreach (var s in _styls) {
        if (s == null || (s.Effect & Effects.Color) == Effects.Color) {
            continue;
          }
        s.Color = c;
      }
    }

    /// <summary>
    /// Outline adds 4 quads, shadow 1, and the glyph itself 4 when bold or 1 otherwise; outline
    /// with bold gives 8.
    /// </summary>
    private int MeshesPerChar(Effects effect) {
      // Char matches
      var res = 0;
      if ((effect & Effects.Outline) == Effects.Outline) {
        res +=4;
      }
      if ((effect & Effects.Shadow) == Effects.Shadow) {
        res +=1;
      }
      if ((effect & Effects.Bold) == Effects.Bold) {
        res += 4;
      } else {
        res += 1;
      }
      return res;
    }

    private Style FindOrCreateStyle() {
      for(var i = _styls.Length-1; i > -1; i--) {
        if (_styls[i] != null) {
          return _styls[i];
        }
      }
      return new Style();
    }

    /// <summary>
    /// Fills indices from start up to but not including end.
    /// </summary>
    private void SetRange(Style[] list, Style value, int start, int end) {
      for (var i = start; i < end; i++) {
        list[i] = value;
      }
    }

    private string GetParameter(int index) {
      return _parameters != null && _parameters.Length > index ? _parameters[index] : null;
    }

    /// <summary>
    /// Reads a hex colour, RRGGBB or RRGGBBAA; anything else (null included) is not a colour.
    /// </summary>
    private static bool DecodeColor(string text, out Color32 color) {
      uint value;
      color = new Color32(255, 255, 255, 255);
      if (text == null || (text.Length != 6 && text.Length != 8) ||
          !uint.TryParse(text, System.Globalization.NumberStyles.AllowHexSpecifier, null, out value)) {
        return false;
      }
      // Six digits are given a full alpha: FF8000 becomes FF8000FF, which is r 255, g 128, b 0, a
      // 255.
      if (text.Length == 6) {
        value = (value << 8) | 0xFF;
      }
      color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
      return true;
    }

    /// <summary>
    /// Returns the text from start up to the next ch, not including it: "[b]x" from 1 gives "b". It
    /// returns null when ch does not occur, and an empty string when ch is at start.
    /// </summary>
    private string SliceToChar(string text, char ch, int start) {
      var endIndex = text.IndexOf(ch, start);
      endIndex -= start;
      return endIndex >= 0 ? text.Substring(start, endIndex) : null;
    }
    #endregion
    #endregion
#endregion
}
}
