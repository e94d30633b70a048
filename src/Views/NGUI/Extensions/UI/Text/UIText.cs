/*
 * Lays out and renders a text label as an NGUI widget by building one textured quad per character
 * from a dynamic Unity font. Text passes through a fixed pipeline: its characters are registered
 * in a static set shared by all labels and rasterized into the font texture at three fixed sizes.
 * WrapText then measures the text and records line-break indices, BuildMesh writes quads line by
 * line and aligns each line, and FitRect resizes the widget to the measured print size.
 * Per-character hooks go through the IText builder, which is either the label itself or an
 * attached UITextEffect, so effects can add quads per character. Caret and selection geometry are
 * derived from the finished vertex buffer through a static list of caret points.
 */
namespace Assets.Views.NGUI.Extensions.UI.Text
{
    using System;
    using System.Text;
    using System.Collections.Generic;
    using UnityEngine;
    using Base.Common.Managing;

    /// <summary>
    /// A label that keeps its own vertex, UV and color buffers sized by Reserve and fills them in
    /// BuildMesh rather than in the lists NGUI passes to OnFill. Layout state (_newLinesIndexs,
    /// _printSize, the scales) is only valid after WrapText has run with the current text, size and
    /// overflow mode.
    /// </summary>
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    [AddComponentMenu("NGUI/UI/UI Text")]
    public class UIText : UIWidget, IUITextBuilder
    {
        #region Constants
        #region Fields:Private
        /// <summary>
        /// Every character code registered by any label, shared by all fonts. Surrogate pairs are
        /// stored packed as one int, and the static constructor seeds the set with the two codes
        /// the label itself always needs.
        /// </summary>
        private static readonly HashSet<int> _symbols               = new HashSet<int>();

        /// <summary>
        /// Used by WrapText only when a line overflows with no space or hyphen to break at: if the
        /// overflowing character is in this set, the break moves one character earlier so it does
        /// not open the new line.
        /// </summary>
        private static readonly HashSet<char> _cantStartLine        = new HashSet<char>(                        // characters that must not start a line
            new[]
            {
                '!' ,'%' ,')' ,'.' ,':' ,';' ,'>' ,'?' ,']' ,'}' ,'°' ,'·' ,'ˇ' ,'ˉ' ,'―' ,'’' ,'”' ,'„' ,'‟' ,'›' ,'℃' ,'、' ,
                '。' ,'〃' ,'〆' ,'〈' ,'《' ,'「' ,'『' ,'〕' ,'〗' ,'〞' ,'︵' ,'︹' ,'︽' ,'︿' ,'﹃' ,'﹘' ,'﹚' ,'﹜' ,'！' ,'＂' ,
                '％' ,'＇' ,'）' ,'，' ,'．' ,'：' ,'；' ,'？' ,'］' ,'｀' ,'｜' ,'｝' ,'～' ,'¢' ,'–' ,'—' ,'•' ,'‥' ,'‧' ,'†' ,
                '╴' ,'︰' ,'︱' ,'︲' ,'︳' ,'︷' ,'︻' ,'﹁' ,'﹏' ,'﹐' ,'﹑' ,'﹒' ,'\uFE53' ,'﹔' ,'﹕' ,'﹖' ,'､' ,'ヽ' ,'ヾ' ,'ー' ,'ァ' ,
                'ィ' ,'ゥ' ,'ェ' ,'ォ' ,'ッ' ,'ャ' ,'ュ' ,'ョ' ,'ヮ' ,'ヵ' ,'ヶ' ,'ぁ' ,'ぃ' ,'ぅ' ,'ぇ' ,'ぉ' ,'っ' ,'ゃ' ,'ゅ' ,
                'ょ' ,'ゎ' ,'ゕ','ゖ' ,'ㇰ' ,'ㇱ' ,'ㇲ' ,'ㇳ' ,'ㇴ' ,'ㇵ' ,'ㇶ' ,'ㇷ' ,'ㇸ' ,'ㇹ' ,'ㇺ' ,'ㇻ' ,'ㇼ' ,'ㇽ' ,'ㇾ' ,'ㇿ' ,
                '々' ,'〻' ,'‼' ,'⁇' ,'⁈' ,'⁉' ,'‐' ,'゠' ,'〜' ,'・' ,'‡' ,'」' ,'〉' ,'》' ,'』' ,'】' ,'〙' ,'〟' ,'｠' ,'»' ,'¨' ,'‖' ,'∶'
            });

        /// <summary>
        /// Used by WrapText on a forced break: if the character before the break point is in this
        /// set, the break moves back one character so it is carried onto the next line.
        /// </summary>
        private static readonly HashSet<char> _cantEndLine          = new HashSet<char>(                        // characters that must not end a line
            new[]
            {
                '$' ,'(' ,'[' ,'{' ,'£' ,'¥' ,'‘' ,'“' ,'々' ,'〇' ,'〉' ,'》' ,'」' ,'〔' ,'＄' ,'（' ,'［' ,'｛' ,'｠' ,'￥' ,'￦' ,
                '#' ,'*' ,'·' ,'〈' ,'《' ,'「' ,'『' ,'【' ,'〖' ,'〝' ,'﹗' ,'﹙' ,'﹛' ,'￡' ,'‵' ,'︴' ,'︶' ,'︸' ,'︺' ,'︼' ,'︾' ,'﹀' ,'﹂' ,
                '〘' ,'｟' ,'«' ,'．' ,'\\' ,'…' ,'‥' ,'〳' ,'〴' ,'〵'
            });
        #endregion
        #endregion

        #region Static fiels
        #region Fields:Private
        /// <summary>
        /// Cached string of all registered symbols sent to the font; it is rebuilt only when its
        /// length no longer matches _symbolsCount.
        /// </summary>
        private static string _requestedSymbols;
        /// <summary>
        /// Raised by OnFontChanged; RequestSymbols clears it before each pass and checks it after
        /// each size to detect that its own request rebuilt the font texture.
        /// </summary>
        private static bool _fontChanged;
        /// <summary>
        /// True while RequestSymbols is asking the font for characters, so OnFontChanged only sets
        /// the flag instead of starting a nested request.
        /// </summary>
        private static bool _reqSymCall;
        /// <summary>
        /// Number of UTF-16 chars the symbols expand to: a surrogate pair counts twice, so it
        /// matches the length of _requestedSymbols.
        /// </summary>
        private static int _symbolsCount;

        /// <summary>
        /// Labels registered between OnInit and OnDisable; UpdateTextsUVs walks this list after the
        /// font texture is rebuilt.
        /// </summary>
        private static readonly List<UIText> _labelsList            = new List<UIText>();
        /// <summary>
        /// Fonts keyed by name; the first Font seen for a name is kept and handed back to every
        /// later label asking for that name.
        /// </summary>
        private static readonly Dictionary<string, Font> _fonts     = new Dictionary<string, Font>();
        /// <summary>
        /// Sizes at which glyphs are rasterized, in ascending order because FitFontSize takes the
        /// first one not smaller than the requested size.
        /// </summary>
        private static readonly int[] _fontSizes                    = { 20, 30, 42 };
        /// <summary>
        /// Shared by all labels to build _requestedSymbols.
        /// </summary>
        private static readonly StringBuilder _sb                   = new StringBuilder();
        /// <summary>
        /// Caret positions for the label that most recently called GetCharacterIndexAtPosition; one
        /// point before each character plus one after the last, so a list index equals a caret
        /// index into the text.
        /// </summary>
        private static List<Vector2> _caretPoints                   = null;
        /// <summary>
        /// Scratch list for FitShrinkedSkale: widths of words at unshrunk scale, negative when the
        /// word ends with '\n'.
        /// </summary>
        private static readonly List<float> _wordSizes              = new List<float>();
        #endregion
        #endregion

        #region Nested types
        /// <summary>
        /// ShrinkContent lowers _shrinkedScale until the text fits; ClampContent keeps the size and
        /// cuts output; ResizeFreely makes the rect unbounded and sets width and height from the
        /// print size; ResizeHeight does so for height only.
        /// </summary>
        public enum Overflow
        {
            ShrinkContent,
            ClampContent,
            ResizeFreely,
            ResizeHeight
        }

        /// <summary>
        /// Automatic is resolved from the pivot in AlignLine; Justified also turns the ellipsis
        /// off.
        /// </summary>
        public enum Alignment
        {
            Automatic,
            Left,
            Center,
            Right,
            Justified
        }
        #endregion

        #region Variables
        #region Variables:Public:Serializable
        /// <summary>
        /// Replaced in Awake by the shared instance GetFont returns for the same font name.
        /// </summary>
        [SerializeField, HideInInspector]
        public Font mFont = null;
        #endregion

        #region Variables:Protected:Serializable
        [HideInInspector, SerializeField]
        protected bool mEllipsis =  false;

        [HideInInspector, SerializeField]
        protected Alignment mAlignment = Alignment.Automatic;

        /// <summary>
        /// Requested size; glyphs are taken from the nearest rasterized size in _fontSizes and
        /// scaled by _fontScale.
        /// </summary>
        [SerializeField, HideInInspector]
        protected int mFontSize = 16;

        /// <summary>
        /// After SetAndBuildText this is never empty: an empty or null value is replaced by a
        /// zero-width space.
        /// </summary>
        [SerializeField, HideInInspector]
        protected string mText = string.Empty;

        /// <summary>
        /// Read by GetRectSize, BuildMesh, FitRect, AlignLine and FitShrinkedSkale.
        /// </summary>
        [HideInInspector, SerializeField]                                               // Text characters trimming method.
        protected Overflow mOverflow = Overflow.ClampContent;
        #endregion

        #region Variables:Public
        /// <summary>
        /// Builder that receives all per-character hooks (Print, MeshesPerChar, PrintedChars and
        /// the limits); set to this by the constructor and switched by UpdateEffectComponent.
        /// </summary>
        public IUITextBuilder IText;
        #endregion

        #region Fields:Protected
        protected UITextEffect _textEffect;

        /// <summary>
        /// Character indices where a line ends, filled by WrapText and ending with text.Length. A
        /// space at one of these indices gets no quad, which BuildMesh, UpdateTextsUVs, AlignLine
        /// and the caret code all skip in the same way.
        /// </summary>
        protected readonly List<int> _newLinesIndexs        = new List<int>();

        /// <summary>
        /// Only grows through the printSize setter; WrapText and BuildMesh reset it by writing the
        /// field directly.
        /// </summary>
        protected Vector2 _printSize                        = Vector2.zero;

        /// <summary>
        /// The entry of _fontSizes glyph metrics are read at.
        /// </summary>
        protected int _fittedFontSize;
        /// <summary>
        /// Ratio mFontSize / _fittedFontSize that converts rasterized glyph metrics to the
        /// requested size.
        /// </summary>
        protected float _fontScale                          = 1;
        /// <summary>
        /// Extra factor from ShrinkContent, rounded to two decimals; 1 for the other overflow
        /// modes.
        /// </summary>
        protected float _shrinkedScale                      = 1;
        #endregion

        #region Fields:Private
        /// <summary>
        /// Vertex color for the current BuildMesh pass: mColor with alpha multiplied by finalAlpha,
        /// written to each quad by Print.
        /// </summary>
        private Color32 color32;
        #endregion
        #endregion

        #region Properties:Interface
        /// <summary>
        /// Plain storage for the builder interface; the label only reads Spacing and MaxLineCount
        /// itself.
        /// </summary>
        Vector2 IUITextBuilder.Spacing { get; set; }

        bool IUITextBuilder.Encoding { get; set; }

        Vector2 IUITextBuilder.EffectDistance { get; set; }

        Color32 IUITextBuilder.EffectColor { get; set; }

        UITextEffect.FontEffect IUITextBuilder.EffectStyle { get; set; }

        /// <summary>
        /// For the plain label the line count is unlimited and the setter does nothing, so the
        /// multiLine setter has effect only when an effect builder is active.
        /// </summary>
        int IUITextBuilder.MaxLineCount { get { return int.MaxValue; } set { } }
        #endregion
        #region Properties:Public
        /// <summary>
        /// Enable / disable multiline mode.
        /// </summary>
        public bool multiLine
        {
            // Reads through IText, so the answer depends on the active builder.
            get { return IText.MaxLineCount > 1; }

            set { IText.MaxLineCount = !value ? 1 : int.MaxValue; }
        }

        public float ShrinkedFontSize
        {
            // Line height in local units, e.g. fontSize 30 with a shrink scale of 0.8 gives 24.
            get { return _shrinkedScale * mFontSize; }
        }

        public float ShrinkedFontScale
        {
            // Multiplier for glyph metrics: e.g. fontSize 25 is rasterized at 30, giving
            // _fontScale 0.833; with _shrinkedScale 0.9 the result is about 0.75.
            get { return _shrinkedScale * _fontScale; }
        }

        public Alignment alignment
        {
            get { return mAlignment; }

            set
            {
                if (value == mAlignment)
                    return;

                mAlignment = value;
                MarkAsChanged();
            }
        }

        public bool IsEllipsis                                                          // Attach ellipsis 
        {
            // Justified lines are stretched to the full width, so the ellipsis is reported off
            // whatever mEllipsis holds.
            get { return mEllipsis && !(alignment == Alignment.Justified); }

            set
            {
                if (value == mEllipsis)
                    return;

                mEllipsis = value;

                // PrintedChars counts three extra quads for the dots when the ellipsis is on, so
                // the buffers have to be resized.
                Reserve();
                MarkAsChanged();
            }
        }

        public override Color color
        {
            get { return mColor; }

            set
            {
                if (mColor == value)
                    return;

                // Vertex colors are baked in BuildMesh, so this relies on base.color to mark the
                // widget changed; the builder is then told so styled text can recolor.
                base.color = value;
                IText.ChangeStylesColor(value);
            }
        }

        public override float alpha
        {
            get { return base.alpha; }

            set
            {
                // Compared against the stored color's alpha; the builder gets the full color so it
                // can re-tint its styles.
                if (mColor.a == value)
                    return;

                base.alpha = value;
                IText.ChangeStylesColor(color);
            }
        }

        public Font Font
        {
            get { return mFont; }

            set
            {
                if (value == mFont)
                    return;

                // Only marks the widget changed; the new font gets no symbol request until text is
                // set or Awake runs.
                mFont = value;
                MarkAsChanged();
            }
        }

        public string text
        {
            get { return mText; }

            // Builds no mesh here; the mesh is built when NGUI calls OnFill.
            set { SetAndBuildText(value, false); }
        }

        /// <summary>
        /// Maximum allowed font size.
        /// </summary>
        public int fontSize
        {
            get { return mFontSize; }

            set
            {
                if (value == mFontSize)
                    return;

                mFontSize = value;

                // Order matters: FitFontSize sets the scale WrapText measures with, and FitRect
                // uses the print size WrapText produces.
                FitFontSize();
                WrapText();
                FitRect();
                MarkAsChanged();
            }
        }

        public override Material material
        {
            // Null when no font is set, since the material comes from the font.
            get { return Font == null ? null : Font.material; }
        }

        public Overflow overflowMethod
        {
            get { return mOverflow; }

            set
            {
                if (value == mOverflow)
                    return;

                mOverflow = value;
                MarkAsChanged();
            }
        }

        /// <summary>
        /// Each component only grows: assigning a smaller value keeps the old one, so AddLine and
        /// AddLineFake effectively accumulate the widest line and the tallest height.
        /// </summary>
        private Vector2 printSize
        {
            get { return _printSize; }

            set
            {
                if (value.x > _printSize.x)
                    _printSize.x = value.x;

                if (value.y > _printSize.y)
                    _printSize.y = value.y;
            }
        }
        #endregion

        #region Constructors
        public UIText()
        {
            // The plain label is its own builder until UpdateEffectComponent switches it.
            IText = this;
        }

        static UIText()
        {
            _symbols.Add(46);
            _symbols.Add(65533);
            _symbolsCount = 2;

            Font.textureRebuilt += OnFontChanged;
        }
        #endregion

        #region Methods:Public
        #region Methods:Builder
        /// <summary>
        /// Builder hooks with no work for plain text; UITextEffect supplies its own versions.
        /// </summary>
        void IUITextBuilder.Parse()
        {
        }

        void IUITextBuilder.ChangeStylesColor(Color value)
        {
        }

        /// <summary>
        /// The plain label sets no extra width or height limit, so only the rect size decides.
        /// </summary>
        bool IUITextBuilder.ChekMaxWidth(float w)
        {
            return false;
        }

        bool IUITextBuilder.ChekMaxHeight(float h)
        {
            return false;
        }

        /// <summary>
        /// Plain text uses exactly one quad of four vertices per printed character.
        /// </summary>
        int IUITextBuilder.MeshesPerChar(int index, bool findCloses)
        {
            return 1;
        }

        void IUITextBuilder.SizeLimit()
        {
        }
        #endregion

        /// <summary>
        /// Determine if character need to be drawn.
        /// </summary>
        bool IUITextBuilder.IsPrintedChar(int index)
        {
            // Out-of-range indices and '\n' produce no quad.
            return index >= 0 && index < text.Length && text[index] != '\n';
        }

        int IUITextBuilder.PrintedChars()
        {
            // Three extra quads for the dots when the ellipsis is on; Reserve multiplies this by
            // four to size the vertex buffers.
            return !IsEllipsis ? mText.Length : mText.Length + 3;
        }
        #endregion

        #region Methods:Private:Static
        /// <summary>
        /// Adds every character of text to _symbols; a valid surrogate pair is packed into one int
        /// and counted twice because it adds two chars to the request string. A lone surrogate at
        /// the end, or one without a matching partner, is not registered.
        /// </summary>
        private static void RegisterSymbols(string text)
        {
            for (var i = 0; i < text.Length; ++i)
            {
                var highChar = text[i];

                if (!char.IsHighSurrogate(highChar) && !char.IsLowSurrogate(highChar))
                {
                    if (_symbols.Add(highChar))
                        ++_symbolsCount;
                }
                else
                    if (i < text.Length - 1)
                    {
                        var lowChar = text[i + 1];

                        if (char.IsSurrogatePair(highChar, lowChar))
                        {
                            i++;
                            // Low surrogate in the upper 16 bits, high in the lower 16;
                            // RequestSymbols unpacks it by casting to char and shifting right by
                            // 16.
                            var sCombo = (lowChar << 16) ^ highChar;

                            if (_symbols.Add(sCombo))
                            {
                                ++_symbolsCount;
                                ++_symbolsCount;
                            }
                        }
                    }
            }
        }

        private static Font GetFont(Font fnt)
        {
            // Unity's null check: an unassigned or destroyed font is returned as is and not
            // cached.
            if (!fnt)
                return fnt;

            Font returnValue;

            // Later fonts with a name already cached are replaced by the cached instance.
            if (!_fonts.TryGetValue(fnt.name, out returnValue))
            {
                returnValue = fnt;
                _fonts.Add(fnt.name, fnt);
            }

            return returnValue;
        }

        /// <summary>
        /// Rebuilds the request string when new symbols were registered, otherwise returns unless
        /// forced. It then asks the font for every symbol at each size in _fontSizes. If a request
        /// rebuilds the texture, glyphs requested at earlier sizes may have moved, so the pass
        /// restarts from the first size. When anything was rebuilt, or the call was forced, every
        /// label using a cached font gets its UVs rewritten.
        /// </summary>
        private static void RequestSymbols(Font font, bool force = false)
        {
            // Length differs from _symbolsCount exactly when RegisterSymbols has added symbols
            // since the last build.
            if (_requestedSymbols == null || _requestedSymbols.Length != _symbolsCount)
            {
                _sb.Length = 0;
                // Sized to the symbol count; a pair needs two chars, so the builder may still
                // grow.
                _sb.Capacity = _symbols.Count;

                foreach (var symbol in _symbols)
                {
                    var highChar = (char)symbol;

                    if (!char.IsHighSurrogate(highChar) && !char.IsLowSurrogate(highChar))
                    {
                        _sb.Append(highChar);
                        continue;
                    }

                    // Recovers the low surrogate from the upper 16 bits; values that do not form a
                    // valid pair are dropped.
                    var lowChar = (char)(symbol >> 16);

                    if (char.IsSurrogatePair(highChar, lowChar))
                    {
                        _sb.Append(highChar);
                        _sb.Append(lowChar);
                    }
                }

                _requestedSymbols = _sb.ToString();
            }
            else
                if (!force)
                    return;

            var symbolsForceUpdated = false;
            var iteration = 0;

            do
            {
                _fontChanged = false;

                // Allows at most _fontSizes.Length + 1 passes (four with three sizes) before
                // giving up with an exception.
                if (iteration++ > _fontSizes.Length)
                    throw new InvalidOperationException("Infinite font characters request!");

                // Makes OnFontChanged only set _fontChanged while our own request is running.
                _reqSymCall = true;

                foreach (var fontSize in _fontSizes)
                {
                    font.RequestCharactersInTexture(_requestedSymbols, fontSize);
                    symbolsForceUpdated |= _fontChanged;

                    // Restart from the smallest size, because the rebuild may have invalidated
                    // glyphs requested at the sizes before it.
                    if (_fontChanged)
                        break;
                }

            } while (_fontChanged);

            _reqSymCall = false;

            // Refreshes labels of every cached font, not only the one requested.
            if (symbolsForceUpdated || force)
                foreach (var kvp in _fonts)
                    UpdateTextsUVs(kvp.Value);
        }

        /// <summary>
        /// A rebuild caused outside our own request may drop our glyphs from the texture, so all
        /// symbols are requested again with force, which also refreshes UVs; the flag lets a
        /// running request loop notice the rebuild.
        /// </summary>
        private static void OnFontChanged(Font font)
        {
            if (!_reqSymCall)
                RequestSymbols(font, true);

            _fontChanged = true;
        }

        /// <summary>
        /// Rewrites only the UVs of already built quads after the texture changed, leaving vertex
        /// positions alone. It walks each label's text in the same order BuildMesh printed it,
        /// writing four UVs per mesh per character, then pushes the result to the draw call.
        /// </summary>
        private static void UpdateTextsUVs(Font targetFont)
        {
            foreach (var label in _labelsList)
            {
                if (label == null || label.Font != targetFont || label.geometry.uvs.buffer == null)
                    continue;

                var uvs = label.geometry.uvs.buffer;

                int j = 0;
                for (var index = 0; index < label.text.Length; ++index)
                {
                    var ch = label.text[index];
                    // A space at a line break got no quad in BuildMesh, so skipping it keeps j
                    // aligned with the vertex buffer.
                    if (label._newLinesIndexs.Contains(index) && ch == ' ')
                        continue;

                    CharacterInfo charInfo;

                    if (label.GetCharacterInfo(ch, out charInfo))
                    {
                        var meshesPerChar = label.IText.MeshesPerChar(index, false);

                        for (int i = 0; i < meshesPerChar; ++i)
                        {
                            Vector2 tmpUv;

                            // Corner order matches Print, so each UV lands on the vertex it was
                            // built for.
                            if (charInfo.flipped)
                            {
                                var minX = charInfo.uv.xMin;
                                var maxX = charInfo.uv.xMax;
                                var maxY = charInfo.uv.yMax;
                                var minY = charInfo.uv.yMin;

                                tmpUv.x = maxX;
                                tmpUv.y = minY;
                                uvs[j++] = tmpUv;

                                tmpUv.x = minX;
                                tmpUv.y = minY;
                                uvs[j++] = tmpUv;

                                tmpUv.x = minX;
                                tmpUv.y = maxY;
                                uvs[j++] = tmpUv;

                                tmpUv.x = maxX;
                                tmpUv.y = maxY;
                                uvs[j++] = tmpUv;
                            }
                            else
                            {
                                var minX = charInfo.uv.xMin;
                                var maxX = charInfo.uv.xMax;
                                var minY = charInfo.uv.yMin;
                                var maxY = charInfo.uv.yMax;

                                tmpUv.x = minX;
                                tmpUv.y = maxY;
                                uvs[j++] = tmpUv;

                                tmpUv.x = minX;
                                tmpUv.y = minY;
                                uvs[j++] = tmpUv;

                                tmpUv.x = maxX;
                                tmpUv.y = minY;
                                uvs[j++] = tmpUv;

                                tmpUv.x = maxX;
                                tmpUv.y = maxY;
                                uvs[j++] = tmpUv;
                            }
                        }
                    }
                }

                label.UpdateDrawCallUV();
            }
        }
        #endregion

        #region Methods:Public
        /// <summary>
        /// Returns the index of the last character of txt that still fits in the rect width, or
        /// txt.Length - 1 when all of it fits, and 0 for empty text or a rect narrower than one
        /// unit. Example: width 50, advances of 20 and zero spacing give 20, 40, then 60 &gt; 50 at
        /// i = 2, so the result is 1.
        /// </summary>
        public int CalculateOffsetToFit(string txt)
        {
            if (string.IsNullOrEmpty(txt))
                return 0;

            var realSize = GetRectSize();
            var w = realSize.x;

            if (w < 1)
                return 0;

            // Glyphs must be registered and rasterized before their advances can be read.
            RegisterSymbols(txt);
            RequestSymbols(Font);

            float printSize = 0f;
            var result = txt.Length - 1;

            for (int i = 0, imax = txt.Length; i < imax; ++i)
            {
                CharacterInfo currentChar;

                if (!GetCharacterInfo(txt[i], out currentChar))
                    continue;

                var currentCharSize = currentChar.advance * ShrinkedFontScale;

                // Zero-width glyphs add neither advance nor spacing.
                if (Math.Abs(0f - currentCharSize) > 1e-06)
                    printSize += currentCharSize + IText.Spacing.x;

                if (printSize > w)
                {
                    result = i - 1;
                    break;
                }
            }

            return result >= 0 ? result : 0;
        }

        /// <summary>
        /// Rebuilds _caretPoints from the current vertex buffer and returns the caret index nearest
        /// to worldPos, converting it into local space unless convert is false. Each caret point is
        /// the midpoint between the right edge of the previous quad and the left edge of the next
        /// one; a line-break character has no quad, so its point sits at the end of the previous
        /// quad. The mesh must already be built for the current text.
        /// </summary>
        public int GetCharacterIndexAtPosition(Vector3 worldPos, bool precise, bool convert = true)
        {
            if (_caretPoints == null)
                _caretPoints = new List<Vector2>();
            else
                _caretPoints.Clear();

            var verts = geometry.verts.buffer;

            // With no text or no vertices there is one caret position, 0.
            if (string.IsNullOrEmpty(text) || verts.Length == 0)
                return 0;

            var caretHeight = ShrinkedFontSize;
            float offset;
            float bestDistance;
            bool addNewLinePoint;

            {
                var pivotOffset = GetPivotOffset();
                offset = pivotOffset.y;

                bestDistance = float.MaxValue;
                addNewLinePoint = false;
            }

            var position = !convert ? worldPos : cachedTransform.InverseTransformPoint(worldPos);

            // First vertex of character 1; the loop moves it on by each printed character's mesh
            // count.
            var startMeshIndex = IText.MeshesPerChar(0, false) * 4;
            // Caret 0 is the midpoint of the first quad's left edge (vertices 0 and 1 are its
            // top-left and bottom-left).
            var bestIndex = AddCaretPoint(verts[0], verts[1], position, 0, offset, caretHeight, ref bestDistance);

            for (var i = 1; i < text.Length; ++i)
            {
                // Line-break characters have no quad: the point uses the previous quad's right
                // edge and startMeshIndex is not advanced.
                if (text[i] == '\n' || _newLinesIndexs.Contains(i) && text[i] == ' ')
                {
                    bestIndex = AddCaretPoint(
                        startMeshIndex - 1 <= 0 ? Vector3.zero : verts[startMeshIndex - 1],
                        startMeshIndex - 2 <= 0 ? Vector3.zero : verts[startMeshIndex - 2],
                        position, bestIndex, offset, caretHeight, ref bestDistance);

                    addNewLinePoint = true;
                    continue;
                }

                // After a break the pair is this quad's top-left and bottom-left corners;
                // otherwise it is this top-left with the previous quad's bottom-right.
                var vertIndex = Mathf.Clamp(addNewLinePoint ? startMeshIndex + 1 : startMeshIndex - 2, 0, verts.Length);

                bestIndex = AddCaretPoint(verts[startMeshIndex], verts[vertIndex], position, bestIndex, offset, caretHeight, ref bestDistance);

                startMeshIndex += IText.MeshesPerChar(i, false) * 4;
                addNewLinePoint = false;
            }

            Vector2 last, prevLast;

            // The final caret goes after the last quad; if the text ended with a break it goes at
            // the start of the next line instead, one line height plus spacing lower.
            if (!addNewLinePoint)
            {
                last = verts[startMeshIndex - 1];
                prevLast = verts[startMeshIndex - 2];
            }
            else
            {
                last.x = verts[0].x;
                last.y = verts[startMeshIndex - 1].y - (caretHeight + IText.Spacing.y);
                prevLast = last;
            }

            bestIndex = AddCaretPoint(last, prevLast, position, bestIndex, offset, caretHeight, ref bestDistance);

            return bestIndex;
        }

        /// <summary>
        /// Appends one caret point and returns the index of the closest point so far. Distance is
        /// measured to the raw midpoint, but the stored point has its y snapped to the bottom of
        /// its line: with offset 0, caretHeight 20 and a midpoint at y = -30, lineIndex is 1 and
        /// the stored y is -40.
        /// </summary>
        private int AddCaretPoint(Vector2 left, Vector2 right, Vector2 position,
                                  int bestIndex, float offset, float caretHeight,
                                  ref float bestDistanse)
        {
            var center = new Vector2(0.5f * (left.x + right.x), 0.5f * (left.y + right.y));
            var distance = Vector2.Distance(center, position);

            var lineIndex = Math.Abs((int) ((center.y - offset) / caretHeight));

            center.y = offset - caretHeight * ++lineIndex;

            _caretPoints.Add(center);

            if (distance < bestDistanse)
            {
                bestDistanse = distance;
                bestIndex = _caretPoints.Count - 1;
            }

            return bestIndex;
        }

        /// <summary>
        /// Fills caret with a quad at the caret and, when start differs from end, highlight with
        /// quads across the selection. Each new vertex gets the centre UV (0.5, 0.5) and the given
        /// color with its alpha multiplied by finalAlpha.
        /// </summary>
        public void PrintOverlay(int start, int end, UIGeometry caret, UIGeometry highlight, Color caretColor, Color highlightColor)
        {
            if (caret == null)
                return;

            caret.Clear();
            var startIndex = caret.verts.size;
            var uvOffset = new Vector2(0.5f, 0.5f);
            var tmpAlpha = finalAlpha;
            
            if (highlight != null && start != end)
            {
                highlight.Clear();
                var selectionStart = highlight.verts.size;
                
                PrintCaretAndSelection(start, end, caret.verts, highlight.verts);

                if (highlight.verts.size > selectionStart)
                {
                    var col = (Color32) new Color(highlightColor.r, highlightColor.g, highlightColor.b, highlightColor.a * tmpAlpha);

                    for (var i = selectionStart; i < highlight.verts.size; ++i)
                    {
                        highlight.uvs.Add(uvOffset);
                        highlight.cols.Add(col);
                    }
                }
            }
            else
                PrintCaretAndSelection(start, end, caret.verts, null);

            var caretCol = (Color32) new Color(caretColor.r, caretColor.g, caretColor.b, caretColor.a * tmpAlpha);

            for (var i = startIndex; i < caret.verts.size; ++i)
            {
                caret.uvs.Add(uvOffset);
                caret.cols.Add(caretCol);
            }
        }

        /// <summary>
        /// Places the caret quad at the larger of start and end and adds highlight quads between
        /// consecutive caret points from the smaller to the larger. It first refreshes _caretPoints
        /// through GetCharacterIndexAtPosition and ignores the index that call returns.
        /// </summary>
        private void PrintCaretAndSelection(int start, int end, BetterList<Vector3> caret, BetterList<Vector3> highlight)
        {
            var tmp = end;

            if (start > end)
            {
                end = start;
                start = tmp;
            }

            GetCharacterIndexAtPosition(Vector2.zero, false);
            var height = ShrinkedFontSize;
            var halfHeight = height * 0.5f;
            var count = _caretPoints.Count;

            // Either index past the caret list means nothing is drawn.
            if (count < 0 || start > count || end > count)
                return;

            Vector2 last = Vector2.zero;

            // Past the last caret point the caret falls back to the pivot corner, moved one line
            // height down for top pivots or up for bottom pivots.
            if (end < 0 || end >= _caretPoints.Count)
            {
                last -= GetPivotOffset();

                if (pivot == Pivot.Top || pivot == Pivot.TopLeft || pivot == Pivot.TopRight)
                    last.y -= height;
                else if (pivot == Pivot.Bottom || pivot == Pivot.BottomLeft || pivot == Pivot.BottomRight)
                    last.y += height;
            }
            else
                last = _caretPoints[end];


            // Caret points sit at line bottoms, so the caret rises one line height and is two
            // units wide.
            caret.Add(new Vector3(last.x - 1f, last.y + height));
            caret.Add(new Vector3(last.x - 1f, last.y));
            caret.Add(new Vector3(last.x + 1f, last.y));
            caret.Add(new Vector3(last.x + 1f, last.y + height));

            if (highlight != null && start >= 0)
                for (var i = start; i < end;)
                {
                    var currentVert = _caretPoints[i];
                    var nextVert = _caretPoints[++i];

                    // The next point is more than half a line lower, so the pair straddles a line
                    // break and gets no highlight quad.
                    if (currentVert.y - nextVert.y > halfHeight)
                        continue;

                    highlight.Add(new Vector3(currentVert.x, currentVert.y + height));
                    highlight.Add(new Vector3(currentVert.x, currentVert.y));
                    highlight.Add(new Vector3(nextVert.x, nextVert.y));
                    highlight.Add(new Vector3(nextVert.x, nextVert.y + height));
                }
        }

        /// <summary>
        /// Moves the caret by key: up or down one line height, or 1000 units left or right for Home
        /// and End, then returns the nearest caret. It reads _caretPoints from an earlier call, so
        /// currentIndex must index that list, and the position is already local, hence convert
        /// false.
        /// </summary>
        public int GetCharacterIndex(int currentIndex, KeyCode key)
        {
            if (string.IsNullOrEmpty(text))
                return 0;

            Vector2 position = _caretPoints[currentIndex];

            if (key == KeyCode.UpArrow)
                position.y += ShrinkedFontSize;
            else if (key == KeyCode.DownArrow)
                position.y -= ShrinkedFontSize;
            else if (key == KeyCode.Home)
                position.x -= 1000;
            else if (key == KeyCode.End)
                position.x += 1000;

            return GetCharacterIndexAtPosition(position, false, false);
        }

        /// <summary>
        /// Returns early for text equal to the current text. Otherwise the builder parses first,
        /// then buffers are resized for the new length, glyphs registered and rasterized, and lines
        /// wrapped before any mesh is built, because BuildMesh depends on the break indices.
        /// </summary>
        public void SetAndBuildText(string txt, bool build = true)
        {
            if (mText == txt)
                return;

            // Keeps at least one character, so buffers and caret points are never empty.
            mText = !string.IsNullOrEmpty(txt) ? txt : "\u200B"; // zero-width space

            IText.Parse();

            Reserve();
            RegisterSymbols(mText);
            RequestSymbols(Font);
            WrapText();

            if (build)
                BuildMesh();

            FitRect();
            MarkAsChanged();
        }

        /// <summary>
        /// With no effect the label becomes its own builder again.
        /// </summary>
        public void RemoveEffectComponent()
        {
            _textEffect = null;
            UpdateEffectComponent();
            MarkAsChanged();
        }

        /// <summary>
        /// Parse runs after the switch so the new builder sees the current text.
        /// </summary>
        public void AddEffectComponent()
        {
            _textEffect = gameObject.GetOrAddComponent<UITextEffect>();
            UpdateEffectComponent();
            IText.Parse();
            MarkAsChanged();
        }
        #endregion

        #region Methods:Protected
        /// <summary>
        /// The shared font must be chosen before FitFontSize and glyph requests; Reserve runs after
        /// Parse so the builder's PrintedChars reflects the parsed text.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _textEffect = GetComponent<UITextEffect>();
            mFont = GetFont(Font);
            FitFontSize();

            UpdateEffectComponent();
            RegisterSymbols(mText);
            IText.SizeLimit();
            IText.Parse();
            Reserve();
            RequestSymbols(Font);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Wraps once the rect size is known, then resizes the widget to the result.
            WrapText();
            FitRect();
        }

        protected override void OnInit()
        {
            base.OnInit();
            _labelsList.Add(this);
            // Every rect change rewraps, and FitRect raises that event itself when it resizes the
            // widget.
            OnSizeChanged += WrapText;
        }

        protected override void OnDisable()
        {
            _labelsList.Remove(this);
            OnSizeChanged -= WrapText;
            base.OnDisable();
        }

        /// <summary>
        /// Ignores the lists NGUI passes in; quads are written into the label's own geometry
        /// buffers.
        /// </summary>
        public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
        {
            BuildMesh();
            FitRect();
        }

        /// <summary>
        /// Computes the break indices and print size without writing vertices, measuring each glyph
        /// as BuildMesh will. A break opportunity is remembered at each space and at the character
        /// after a '-'. When a character overflows and another line fits, i is rewound so the loop
        /// resumes after the break point; if no further line fits, the final break is recorded and
        /// wrapping stops.
        /// </summary>
        public void WrapText()
        {
            FitShrinkedSkale();
            _newLinesIndexs.Clear();
            _printSize = Vector2.zero;

            // The first baseline sits 0.75 of a line height below the top.
            var cursor = new Vector2(0f, ShrinkedFontSize * 0.75f);
            var lastSpaceI = -1;
            var lastSpaceX = 0f;
            var size = GetRectSize();
            var currentChar = '\0';
            var specialSpaceRectification = false;

            for (int i = 0; i < text.Length; ++i)
            {
                var prevChar = currentChar;
                currentChar = text[i];

                if (currentChar == '\n')
                {
                    // An explicit newline is always recorded as a break; the rest of the text is
                    // wrapped only if another line fits.
                    var addNewLine = HasSpaceForNewLine(size, (_newLinesIndexs.Count));
                    cursor = AddLineFake(cursor, i);

                    if (addNewLine)
                        continue;

                    return;
                }

                if (currentChar == ' ')
                {
                    lastSpaceX = cursor.x;
                    lastSpaceI = i;
                }
                else 
                    if (prevChar == '-')
                    {
                        lastSpaceX = cursor.x;
                        lastSpaceI = i;
                        specialSpaceRectification = true;
                    }

                if(!IText.IsPrintedChar(i))
                    continue;

                CharacterInfo info;

                if (!GetCharacterInfo(currentChar, out info))
                    continue;

                var newX = info.advance * ShrinkedFontScale + cursor.x;

                if (HasSpaceForChar(newX, size))
                    cursor.x = newX;
                else
                {
                    if (HasSpaceForNewLine(size, (_newLinesIndexs.Count)))
                    {
                        if (lastSpaceI > -1)
                        {
                            // For a space, the loop's ++i continues after the space; for a hyphen
                            // break, lastSpaceI - 1 makes ++i land on the character after the
                            // hyphen so it is measured again on the new line. Example: "ab-cd"
                            // overflowing at 'd' records break 3 and resumes at 'c'.
                            i = !specialSpaceRectification ? lastSpaceI : lastSpaceI - 1;
                            cursor.x = lastSpaceX;
                            cursor = AddLineFake(cursor, lastSpaceI);
                            lastSpaceI = -1;
                            specialSpaceRectification = false;
                        }
                        else
                        {
                            // No break opportunity on this line, so the break falls at the
                            // overflowing character, moved one back if that character cannot start
                            // a line or the previous one cannot end it.
                            if (_cantStartLine.Contains(currentChar) || (i > 0 && _cantEndLine.Contains(text[i - 1])))
                                --i;
                            
                            cursor = AddLineFake(cursor, i);

                            // The decrement makes ++i re-measure the break character on the new
                            // line; below zero the loop stops and only the final break is added.
                            if (--i < 0)
                                break;
                        }
                    }
                    else
                    {
                        // Last allowed line: record where it ends, still keeping a cannot-end-line
                        // character off its end, and stop wrapping.
                        if (i > 0 && _cantEndLine.Contains(text[i - 1]))
                            --i;

                        AddLineFake(cursor, i);
                        return;
                    }
                }
            }

            // Always closes with text.Length so the last line's width reaches the print size.
            AddLineFake(cursor, text.Length);
        }

        /// <summary>
        /// Writes quads line by line, closing each line at a break index through AddLine, which
        /// aligns it. When no further line fits at a break, or a character overflows the width, the
        /// ellipsis is attached and output stops. Under ClampContent nothing is built when the
        /// widget is shorter than the font size.
        /// </summary>
        private void BuildMesh()
        {
            if (mHeight < fontSize && mOverflow == Overflow.ClampContent)
                return;

            color32 = mColor;
            color32.a = (byte)(color32.a * finalAlpha);

            var offest = GetPivotOffset();
            int startChar = 0, startVert = 0, printedLines = 0;

            _printSize = Vector2.zero;

            var cursor = new Vector2(0f, ShrinkedFontSize * 0.75f);
            var size = GetRectSize();

            for (var i = 0; i < text.Length; ++i)
            {
                var ch = text[i];

                if (_newLinesIndexs.Contains(i))
                {
                    if (HasSpaceForNewLine(size, printedLines))
                    {
                        cursor = AddLine(cursor, offest, i, ref startChar, ref startVert, ref printedLines);

                        // The space at a wrap point is dropped so the new line does not start with
                        // it.
                        if (ch == ' ')
                            continue;
                    }
                    else
                    {
                        cursor = AttachEllipsis(cursor, i);
                        break;
                    }
                }

                if (!IText.IsPrintedChar(i))
                    continue;

                CharacterInfo info;

                if (!GetCharacterInfo(ch, out info))
                    continue;

                var newX = info.advance * ShrinkedFontScale + cursor.x;

                if (HasSpaceForChar(newX, size))
                    cursor = IText.Print(info, i, cursor, false);
                else
                {
                    cursor = AttachEllipsis(cursor, i);
                    AddLine(cursor, offest, i, ref startChar, ref startVert, ref printedLines);
                    return;
                }
            }

            AddLine(cursor, offest, text.Length, ref startChar, ref startVert, ref printedLines);
        }

        /// <summary>
        /// Appends three dots when the ellipsis is on and the widget is at least as wide as the
        /// dots. It walks back over characters already printed until the dots fit, then reuses
        /// those quads for the dots through ConvertChar and prints new quads only for dots beyond
        /// them. Example: a dot advance of 6 gives 18 units of dots, so in a width of 100 pos.x
        /// must come back to 82 or less.
        /// </summary>
        private Vector2 AttachEllipsis(Vector2 pos, int charIndex)
        {
            if (!IsEllipsis)
                return pos;

            var rectSize = GetRectSize();
            var verts = geometry.verts;

            CharacterInfo ch;

            if (GetCharacterInfo('.', out ch))
            {
                var ellipsisSize = ch.advance * ShrinkedFontScale * 3;

                if (mWidth < ellipsisSize)
                    return pos;

                var offset = 0;

                while (!HasSpaceForChar(pos.x + ellipsisSize, rectSize))
                {
                    offset += 4 * IText.MeshesPerChar(--charIndex, true);
                    // Last vertex of the quad before the removed ones is its top-right corner, so
                    // its x is where the dots start.
                    var index = verts.size - offset - 1;
                    pos.x = index >= 0 ? verts[index].x : 0;
                }
                
                // Leaves a quarter-dot gap before the dots.
                pos.x += ch.advance * ShrinkedFontScale / 4;

                for (int i = 3; i > 0; --i)
                {
                    if (offset > 0)
                    {
                        var meshes = 4 * IText.MeshesPerChar(charIndex++, true);
                        // Offsets between the meshes of one character are kept when they are
                        // rewritten as a dot.
                        var tmpVert = verts[verts.size - offset + meshes - 4];

                        for (var j = 0; j < meshes; j += 4)
                        {
                            var index = verts.size - offset;
                            var relativeOffset = verts[index] - tmpVert;

                            ConvertChar(ch, index, pos, relativeOffset);
                            offset -= 4;
                        }

                        pos.x += ch.advance * ShrinkedFontScale;
                    }
                    else
                        pos = IText.Print(ch, charIndex, pos, true);
                }
            }

            return pos;
        }

        /// <summary>
        /// Writes one quad at the end of the geometry buffers (four UVs, colors and vertices),
        /// grows their sizes by four, and returns pos moved right by the scaled advance. The
        /// cursor's y grows downward, so it is subtracted from the glyph's y metrics.
        /// </summary>
        public Vector2 Print(CharacterInfo chInfo, int index, Vector2 pos, bool isEllipsisis)
        {
            CheckBufferSize();

            var uvs = geometry.uvs.buffer;
            var cols = geometry.cols.buffer;
            var verts = geometry.verts.buffer;

            var meshesOffset = geometry.uvs.size;
            var meshIndex = meshesOffset;
            var adv = chInfo.advance * ShrinkedFontScale;
            float minX, maxX, minY, maxY;
            Vector2 tempUv;

            if (chInfo.flipped)
            {
                minX = chInfo.uv.xMin;
                maxX = chInfo.uv.xMax;
                var maxY1 = chInfo.uv.yMax;
                minY = chInfo.uv.yMin;

                tempUv.x = maxX;
                tempUv.y = minY;
                uvs[meshIndex++] = tempUv;

                tempUv.x = minX;
                tempUv.y = minY;
                uvs[meshIndex++] = tempUv;

                tempUv.x = minX;
                tempUv.y = maxY1;
                uvs[meshIndex++] = tempUv;

                tempUv.x = maxX;
                tempUv.y = maxY1;
                uvs[meshIndex] = tempUv;
            }
            else
            {
                minX = chInfo.uv.xMin;
                maxX = chInfo.uv.xMax;
                minY = chInfo.uv.yMin;
                maxY = chInfo.uv.yMax;

                tempUv.x = minX;
                tempUv.y = maxY;
                uvs[meshIndex++] = tempUv;

                tempUv.x = minX;
                tempUv.y = minY;
                uvs[meshIndex++] = tempUv;

                tempUv.x = maxX;
                tempUv.y = minY;
                uvs[meshIndex++] = tempUv;

                tempUv.x = maxX;
                tempUv.y = maxY;
                uvs[meshIndex] = tempUv;
            }

            meshIndex = meshesOffset;
            cols[meshIndex++] = color32;
            cols[meshIndex++] = color32;
            cols[meshIndex++] = color32;
            cols[meshIndex] = color32;

            minX = chInfo.minX * ShrinkedFontScale + pos.x;
            maxX = chInfo.maxX * ShrinkedFontScale + pos.x;
            minY = chInfo.minY * ShrinkedFontScale - pos.y;
            maxY = chInfo.maxY * ShrinkedFontScale - pos.y;

            // A glyph narrower than one unit, such as a space, is widened by its advance, and its
            // top edge raised by the same amount, so its quad is not degenerate.
            if (maxX - minX < 1.0f)
            {
                maxX += adv;
                maxY += adv;
            }

            var tempPos = new Vector3(minX, maxY, 0.0f);
            meshIndex = meshesOffset;
            verts[meshIndex++] = tempPos;

            tempPos.x = minX;
            tempPos.y = minY;
            verts[meshIndex++] = tempPos;

            tempPos.x = maxX;
            tempPos.y = minY;
            verts[meshIndex++] = tempPos;

            tempPos.x = maxX;
            tempPos.y = maxY;
            verts[meshIndex++] = tempPos;

            // All three sizes stay equal; UpdateTextsUVs and the caret code index them together.
            geometry.uvs.size = meshIndex;
            geometry.cols.size = meshIndex;
            geometry.verts.size = meshIndex;

            pos.x += adv;
            return pos;
        }

        /// <summary>
        /// Resizes the widget from the print size for the resizing modes: ResizeFreely sets both
        /// width and height, ResizeHeight only height, no lower than minHeight. Odd results are
        /// rounded up to even, e.g. 37 becomes 38, and width never drops below 2. A size change is
        /// raised only when something changed, and that rewraps through OnSizeChanged.
        /// </summary>
        public void FitRect()
        {
            int height = mHeight;
            int width = mWidth;

            switch (mOverflow)
            {
                case Overflow.ResizeFreely:
                {
                    var tSize = printSize;
                    var w = Mathf.RoundToInt(tSize.x);

                    var h = Mathf.RoundToInt(printSize.y);

                    if ((w & 1) == 1)
                        ++w;

                    if ((h & 1) == 1)
                        ++h;

                    mWidth = w;
                    mHeight = h;
                    break;
                }
                case Overflow.ResizeHeight:
                {
                    var h = Mathf.Max(minHeight, Mathf.RoundToInt(printSize.y));

                    if ((h & 1) == 1)
                        ++h;

                    mHeight = h;
                    break;
                }
            }

            if (mWidth < 2)
                mWidth = 2;

            if (width != mWidth || height != mHeight)
                RaiseSizeChange();
        }
        #endregion

        #region Methods:Private
        /// <summary>
        /// Moves a line's vertices [startVert, endVert) by the pivot offset plus an alignment
        /// shift. Right shifts by the free width and Center by half of it: mWidth 200 with 150
        /// printed gives 50 or 25. Justified replaces the x offset per character instead, spreading
        /// the characters so the last right edge meets the rect's right side.
        /// </summary>
        private void AlignLine(float printedWidth, int startVert, int endVert, int startChar, int endChar, Vector3 offset)
        {
            if (geometry.verts.size == 0)
                return;

            var aligning = mAlignment;
            var shrinkage = 0f;
            var verts = geometry.verts.buffer;

            if (mAlignment == Alignment.Automatic)
            {
                // Automatic takes the alignment from the pivot's column; a pivot outside the
                // listed ones leaves Automatic, which gives no shift.
                if (mPivot == Pivot.Left || mPivot == Pivot.BottomLeft || mPivot == Pivot.TopLeft)
                    aligning = Alignment.Left;
                else if (mPivot == Pivot.Right || mPivot == Pivot.BottomRight || mPivot == Pivot.TopRight)
                    aligning = Alignment.Right;
                else if (mPivot == Pivot.Center || mPivot == Pivot.Bottom || mPivot == Pivot.Top)
                    aligning = Alignment.Center;
            }

            switch (aligning)
            {
                case Alignment.Right:
                    shrinkage = mWidth - printedWidth;
                    break;

                case Alignment.Center:
                    shrinkage = (mWidth - printedWidth) * 0.5f;
                    break;

                case Alignment.Justified:
                {
                    // An unbounded rect has no width to justify against, so the line only gets the
                    // pivot offset.
                    if (mOverflow == Overflow.ResizeFreely)
                        break;

                    shrinkage = mWidth - printedWidth;
                    var chars = -1;

                    if (endChar > text.Length)
                        endChar = text.Length;

                    // Starting at -1 counts the gaps between printed characters rather than the
                    // characters.
                    for (var i = startChar; i < endChar; ++i)
                        chars += !IText.IsPrintedChar(i) ? 0 : 1;

                    if (chars < 1)
                        break;

                    // Each gap grows by segment. Example: mWidth 200, last right edge 170 and
                    // three gaps give 10, so shifts run -100, -90, -80, -70 and the last edge ends
                    // at 100, the right side of a rect centred on x = 0.
                    var segment = (mWidth - (verts[endVert - 1].x)) / chars;
                    var halfWidth = mWidth >> 1;
                    var pos = 0;

                    for (; startVert < endVert; ++startChar)
                    {
                        // A wrap space has no quad, so it takes no segment.
                        if (_newLinesIndexs.Contains(startChar) && text[startChar] == ' ')
                            continue;

                        var meshes = IText.MeshesPerChar(startChar, false);

                        if (meshes < 1)
                            continue;

                        offset.x = -halfWidth + segment * pos++;

                        for (var i = 0; i < meshes; ++i)
                        {
                            verts[startVert++] += offset;
                            verts[startVert++] += offset;
                            verts[startVert++] += offset;
                            verts[startVert++] += offset;
                        }
                    }

                    return;
                }
            }

            if (shrinkage > 0f)
                offset.x += shrinkage;

            for (var i = startVert; i < endVert; i++)
                verts[i] += offset;
        }

        /// <summary>
        /// For ShrinkContent only, finds the largest font size not above fontSize or mHeight whose
        /// scale lets every word fit the width and lets greedy line packing fit within mHeight /
        /// size lines. It first measures words at unshrunk scale, then tries sizes one unit smaller
        /// at a time; the scale is that size / fontSize rounded to two decimals. Example: fontSize
        /// 30, mHeight 50: size 30 allows one line; if two are needed it tries 29, 28 and so on
        /// until 25 (scale 0.83) allows two.
        /// </summary>
        private void FitShrinkedSkale()
        {
            if (overflowMethod != Overflow.ShrinkContent)
            {
                _shrinkedScale = 1f;
                return;
            }

            _wordSizes.Clear();

            var x = 0f;

            for (int i = mText.Length - 1, j = 0; j <= i; ++j)
            {
                var symbol = mText[j];
                var isNewLine = symbol == '\n';

                if (!IText.IsPrintedChar(j) && !isNewLine)
                {
                    // An unprintable last character still flushes the width gathered so far.
                    if (j == i)
                        _wordSizes.Add(x);

                    continue;
                }

                CharacterInfo chInfo;

                GetCharacterInfo(symbol, out chInfo);
                x += chInfo.advance * _fontScale;

                // A word ends at a space, hyphen, newline or the last character, and also at an
                // Eastern character once the run is wider than the rect, so text without spaces
                // still splits.
                if (isNewLine || symbol == ' ' || symbol == '-' || j == i || (IsEastern(symbol) && x > mWidth))
                {
                    _wordSizes.Add(!isNewLine ? x : -x);
                    x = 0f;
                    continue;
                }
            }

            bool found = false;
            float bestSize = fontSize <= mHeight ? fontSize : mHeight;

            // Raised by one because the loop lowers it before the first try.
            ++bestSize;
            float currentY;

            while (!found)
            {
                found = true;
                --bestSize;

                var lines = 1;
                var costed = 0f;
                _shrinkedScale = (float)Math.Round(bestSize / fontSize, 2);
                var maxLines = (int)(mHeight / bestSize);

                // Nothing fits even at the smallest size; a zero scale is kept and glyphs
                // collapse.
                if (Mathf.Approximately(_shrinkedScale, 0f) || _shrinkedScale < 0f)
                {
                    _shrinkedScale = 0f;
                    return;
                }

                for (int i = 0; i < _wordSizes.Count; ++i)
                {
                    var currentX = (double)_wordSizes[i];
                    var isNewLine = currentX < 0d;
                    currentY = (float)Math.Abs(currentX) * _shrinkedScale;

                    // A single word wider than the rect cannot be wrapped, so this size fails.
                    if (currentY > mWidth)
                    {
                        found = false;
                        break;
                    }

                    costed += currentY;

                    // Overflow starts a new line holding the current word; a newline word closes
                    // the line so the next starts at zero.
                    if (costed > mWidth || isNewLine)
                    {
                        costed = !isNewLine ? currentY : 0f;

                        if (++lines > maxLines)
                        {
                            found = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Characters above this code are treated as Eastern when splitting words in
        /// FitShrinkedSkale.
        /// </summary>
        private static bool IsEastern(char ch)
        {
            return ch > 12287;
        }

        public bool GetCharacterInfo(char chr, out CharacterInfo charInfo)
        {
            if (mFont.GetCharacterInfo(chr, out charInfo, _fittedFontSize))
                return true;

            if (chr == '\n' || chr == '\r')
                return false;

            mFont.GetCharacterInfo('\uFFFD', out charInfo, _fittedFontSize);
            return true;
        }

        /// <summary>
        /// Reserve sizes the buffers exactly, so a quad that would not fit grows all three buffers
        /// and logs an error.
        /// </summary>
        public void CheckBufferSize()
        {
            if (geometry.uvs.size + 4 <= geometry.uvs.buffer.Length)
                return;

            geometry.uvs.AllocateMore();
            geometry.cols.AllocateMore();
            geometry.verts.AllocateMore();

            Debug.LogError("Something wrong. Buffer size out of range. Please Send that message to Sam Sample", gameObject);
        }

        /// <summary>
        /// Records a break at index and sets the print size from this line's width and the line
        /// count: with a line height of 24 and spacing 2, three lines give 78. The cursor moves to
        /// the start of the next line.
        /// </summary>
        private Vector2 AddLineFake(Vector2 pos, int index)
        {
            _newLinesIndexs.Add(index);

            printSize = new Vector2(pos.x, _newLinesIndexs.Count * (ShrinkedFontSize + IText.Spacing.y));

            pos.y += ShrinkedFontSize + IText.Spacing.y;
            pos.x = 0;

            return pos;
        }

        /// <summary>
        /// Takes the first rasterized size not smaller than mFontSize: 16 uses 20 at scale 0.8.
        /// Above the largest size it uses 42 and scales up, e.g. 50 gives 1.19.
        /// </summary>
        private void FitFontSize()
        {
            _fittedFontSize = _fontSizes[_fontSizes.Length - 1];
            _fontScale = (float)mFontSize / _fittedFontSize;

            foreach (var fontSize in _fontSizes)
            {
                if (fontSize < mFontSize)
                    continue;

                _fittedFontSize = fontSize;
                _fontScale = (float)mFontSize / fontSize;
                return;
            }
        }

        /// <summary>
        /// Anchors fix the rect, so a resizing mode conflicting with them is switched before NGUI
        /// applies them: ResizeFreely becomes ShrinkContent when fully anchored or ClampContent
        /// when anchored left and right, and ResizeHeight becomes ShrinkContent when anchored top
        /// and bottom.
        /// </summary>
        protected override void OnAnchor()
        {
            if (mOverflow == Overflow.ResizeFreely)
            {
                if (isFullyAnchored)
                    mOverflow = Overflow.ShrinkContent;
                else
                    if (leftAnchor.target != null && rightAnchor.target != null)
                        mOverflow = Overflow.ClampContent;
            }
            else
                if (mOverflow == Overflow.ResizeHeight)
                    if (topAnchor.target != null && bottomAnchor.target != null)
                        mOverflow = Overflow.ShrinkContent;

            base.OnAnchor();
        }

        /// <summary>
        /// Unbounded sides use float.MaxValue, so width and height checks against them always pass.
        /// </summary>
        private Vector2 GetRectSize()
        {
            var res = new Vector2(mWidth, mHeight);

            if (mOverflow == Overflow.ResizeFreely)
            {
                res.x = float.MaxValue;
                res.y = float.MaxValue;
            }
            else
                if (mOverflow == Overflow.ResizeHeight)
                    res.y = float.MaxValue;

            return res;
        }

        /// <summary>
        /// Rewrites the quad at index for charInfo at pos plus ofset without changing buffer sizes
        /// or colors; AttachEllipsis uses it to turn printed quads into dots.
        /// </summary>
        private void ConvertChar(CharacterInfo charInfo, int index, Vector2 pos, Vector2 ofset)
        {
            var uvs = geometry.uvs.buffer;
            var verts = geometry.verts.buffer;
            Vector2 tempUv;

            float minX, maxX, minY, maxY;
            if (charInfo.flipped)
            {
                minX = charInfo.uv.xMin;
                maxX = charInfo.uv.xMax;
                var maxY1 = charInfo.uv.yMax;
                minY = charInfo.uv.yMin;

                tempUv.x = maxX;
                tempUv.y = minY;
                uvs[index] = tempUv;

                tempUv.x = minX;
                tempUv.y = minY;
                uvs[index + 1] = tempUv;

                tempUv.x = minX;
                tempUv.y = maxY1;
                uvs[index + 2] = tempUv;

                tempUv.x = maxX;
                tempUv.y = maxY1;
                uvs[index + 3] = tempUv;
            }
            else
            {
                minX = charInfo.uv.xMin;
                maxX = charInfo.uv.xMax;
                minY = charInfo.uv.yMin;
                var maxY1 = charInfo.uv.yMax;

                tempUv.x = minX;
                tempUv.y = maxY1;
                uvs[index] = tempUv;

                tempUv.x = minX;
                tempUv.y = minY;
                uvs[index + 1] = tempUv;

                tempUv.x = maxX;
                tempUv.y = minY;
                uvs[index + 2] = tempUv;

                tempUv.x = maxX;
                tempUv.y = maxY1;
                uvs[index + 3] = tempUv;
            }
            minX = charInfo.minX * ShrinkedFontScale + pos.x + ofset.x;
            maxX = charInfo.maxX * ShrinkedFontScale + pos.x + ofset.x;
            minY = charInfo.minY * ShrinkedFontScale - pos.y + ofset.y;
            maxY = charInfo.maxY * ShrinkedFontScale - pos.y + ofset.y;

            verts[index].x = minX;
            verts[index].y = maxY;
            verts[index + 1].x = minX;
            verts[index + 1].y = minY;
            verts[index + 2].x = maxX;
            verts[index + 2].y = minY;
            verts[index + 3].x = maxX;
            verts[index + 3].y = maxY;
        }

        private bool HasSpaceForChar(float printWidth, Vector2 rectSize)
        {
            // The builder can veto a width before the rect check.
            if (IText.ChekMaxWidth(printWidth))
                return false;

            return printWidth <= rectSize.x;
        }

        private bool HasSpaceForNewLine(Vector2 rectSize, int lines)
        {
            // Needs room for two more lines beyond the current print height: with a print height
            // of 48, a line of 24 and no spacing, the rect must be at least 96 tall.
            var printHeight = printSize.y + (ShrinkedFontSize + IText.Spacing.y) * 2f;

            if (IText.ChekMaxHeight(printHeight))
                return false;

            return lines + 1 < IText.MaxLineCount && printHeight <= rectSize.y;
        }

        /// <summary>
        /// Closes a line in BuildMesh: aligns the vertices printed since startVert, then moves
        /// startVert and startChar to the next line and the cursor to its start. The print height
        /// is lines * line height plus one spacing, e.g. three lines of 24 with spacing 2 give 74.
        /// </summary>
        private Vector2 AddLine(Vector2 pos, Vector2 offest, int endChar,
                                ref int startChar, ref int startVert, ref int linesCount)
        {
            printSize = new Vector2(pos.x, (++linesCount) * (ShrinkedFontSize) + IText.Spacing.y);
            AlignLine(pos.x, startVert, geometry.verts.size, startChar, endChar, offest);

            startVert = geometry.verts.size;
            startChar = endChar;
            pos.y += ShrinkedFontSize + IText.Spacing.y;
            pos.x = 0;

            return pos;
        }

        /// <summary>
        /// Gives the offset that places the text block for the pivot: x runs from 0 to -mWidth, and
        /// y works out to printSize.y for a bottom pivot, 0 for a top pivot and printSize.y / 2 for
        /// a centre one, rounded to whole units.
        /// </summary>
        private Vector2 GetPivotOffset()
        {
            var ofset = pivotOffset;
            var pos = Vector3.zero;

            pos.x = Mathf.Lerp(0, -mWidth, ofset.x);
            pos.y = Mathf.Lerp(mHeight, 0, ofset.y) + Mathf.Lerp(printSize.y - mHeight, 0, ofset.y);

            pos.x = Mathf.Round(pos.x);
            pos.y = Mathf.Round(pos.y);

            return pos;
        }

        /// <summary>
        /// Sizes the three buffers to exactly four vertices per printed character, clearing their
        /// sizes so the next build starts at index 0.
        /// </summary>
        public void Reserve()
        {
            var verts = IText.PrintedChars() * 4;

            if (geometry.cols.buffer != null && geometry.uvs.buffer != null && geometry.verts.buffer != null)
            {
                geometry.cols.Clear();
                geometry.uvs.Clear();
                geometry.verts.Clear();
                Array.Resize(ref geometry.cols.buffer, verts);
                Array.Resize(ref geometry.uvs.buffer, verts);
                Array.Resize(ref geometry.verts.buffer, verts);
            }
            else
            {
                geometry.cols.buffer = new Color32[verts];
                geometry.uvs.buffer = new Vector2[verts];
                geometry.verts.buffer = new Vector3[verts];
            }
        }

        /// <summary>
        /// An attached effect becomes the builder and gets a reference back to this label; without
        /// one the label builds itself.
        /// </summary>
        public void UpdateEffectComponent()
        {
            if (_textEffect != null)
            {
                IText = _textEffect;
                _textEffect.SetUIText(this);
            }
            else
                IText = this;
        }
        #endregion
    }
}
