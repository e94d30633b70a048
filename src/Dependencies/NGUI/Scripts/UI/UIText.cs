/*
 * Renders a dynamic-font text widget by writing one quad per glyph straight into the widget's
 * geometry buffers, with word wrapping, pivot-based or justified alignment, shrink-to-fit scaling
 * and a trailing ellipsis. Text changes add every character to a static set, and the combined
 * string is requested from each font at three fixed raster sizes. A font texture rebuild rewrites
 * the UVs of all live labels in place. Layout runs in two passes: WrapText records break indices
 * into _newLinesIndexs, then OnFill calls BuildMesh, which emits quads along those breaks and
 * fills static per-line lists that MultiLineAlign reads right after. An optional UITextEffect
 * component replaces printing, parsing and limit checks through delegate fields that
 * UpdateEffectComponent binds, so it must run before any layout.
 */
#region Using Directives
using System;
using System.Text;
using System.Collections.Generic;

using UnityEngine;
using Assets.Views.Base.Common.Initialization;
#endregion

namespace Assets.Dependencies.NGUI.Scripts.UI
{
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	[AddComponentMenu("NGUI/UI/UI Text")]
	public class UIText : UITextAdapter
	{
		/// <summary>
		/// Automatic takes its direction from the horizontal side of the pivot in AlignLine;
		/// Justified also turns IsEllipsis off.
		/// </summary>
		public enum Alignment : int
		{
			Automatic = 0,
			
			Left = 1,
			
			Center = 2,
			
			Right = 3,
			
			Justified = 4
		}

		/// <summary>
		/// Resolved through GetFont in Awake, so labels sharing a font name end up on one Font
		/// instance; the material and all glyph lookups read it.
		/// </summary>
		[SerializeField][HideInInspector]
		public Font mFont;
		/// <summary>
		/// Requested size; FitFontSize maps it onto one of _fontSizes plus a FontScale factor.
		/// </summary>
		[HideInInspector][SerializeField]
		private int mFontSize = 16;
		[SerializeField][HideInInspector]
		private string mText = string.Empty;
		[HideInInspector][SerializeField]
		private bool mEllipsis = false;
		[HideInInspector][SerializeField]
		private UILabel.Overflow mOverflow = UILabel.Overflow.ClampContent;
		[HideInInspector][SerializeField]
		private Alignment mAlignment = Alignment.Automatic;

		// Characters added to the requested list may have -1 width, as the request happens before they are rasterized.
		// Clearing the symbols list after a request stops this from happening, but causes an endless loop. The
		// solution is to only clear/request when new characters are present.

		private static readonly HashSet<int> _symbols = new HashSet<int>();
		/// <summary>
		/// Characters that should not begin a line; WrapText consults this set and _cantEndLine
		/// only when a line overflows with no earlier space to break at.
		/// </summary>
		private static readonly HashSet<char> _cantStartLine = new HashSet<char>(new[]{
			'!', '%', ')', '.', ':', ';', '>', '?', ']', '}', '°', '·', 'ˇ', 'ˉ', '―',
			'’', '”', '„', '‟', '›', '℃', '、', '。', '〃', '〆', '〈', '《', '「', '『', '〕', '〗', '〞',  '︵', '︹', '︽', '︿', '﹃', '﹘', '﹚', '﹜',
			'！', '＂', '％', '＇', '）', '，', '．', '：', '；', '？', '］', '｀', '｜', '｝', '～', '¢', '–', '—', '•', '‥', '‧', '†', '╴', '︰', '︱', '︲', '︳', '︷', '︻', '﹁', '﹏', '﹐', '﹑', '﹒', '\uFE53', '﹔', '﹕', '﹖', '､',
			'ヽ', 'ヾ', 'ー', 'ァ', 'ィ', 'ゥ', 'ェ', 'ォ', 'ッ', 'ャ', 'ュ', 'ョ', 'ヮ', 'ヵ', 'ヶ', 'ぁ', 'ぃ', 'ぅ', 'ぇ', 'ぉ', 'っ', 'ゃ', 'ゅ', 'ょ', 'ゎ', 'ゕ', 'ゖ', 'ㇰ', 'ㇱ', 'ㇲ', 'ㇳ', 'ㇴ', 'ㇵ', 'ㇶ', 'ㇷ', 'ㇸ', 'ㇹ', 'ㇺ', 'ㇻ', 'ㇼ', 'ㇽ', 'ㇾ', 'ㇿ',
			'々', '〻', '‼', '⁇', '⁈', '⁉', '‐', '゠', '〜', '・', '‡', '」', '〉', '》', '』', '】', '〙', '〟', '｠', '»', '¨', '‖', '∶'
		});
		/// <summary>
		/// Characters that should not close a line; when the character before an overflowing one is
		/// in this set, the break moves one character earlier so it goes to the next line with its
		/// follower.
		/// </summary>
		private static readonly HashSet<char> _cantEndLine = new HashSet<char>(new[]{
			'$', '(', '[', '{', '£', '¥', '‘', '“', '々', '〇', '〉', '》', '」', '〔', '＄', '（', '［', '｛', '｠', '￥', '￦', '#', '*', '·', '〈', '《', '「', '『', '【', '〖', '〝', '﹗', '﹙', '﹛', '￡', '‵', '︴', '︶', '︸', '︺', '︼', '︾', '﹀', '﹂', '〘', '｟', '«', '．',
			'\\', '…', '‥', '〳', '〴', '〵'
		});
		
		// Helper list
		private static readonly List<int>	 _indexLines 	= new List<int>();
		/// <summary>
		/// _indexLines, this list and _linesStart are static and rebuilt by every BuildMesh: entry
		/// k holds the vertex count, printed width and character index at the end of line k, after
		/// a leading zero entry. MultiLineAlign must read them in the same OnFill, before another
		/// label builds.
		/// </summary>
		private static readonly List<float>	 _linesWidth 	= new List<float>();
		private static readonly List<int>	 _linesStart 	= new List<int>();
		
		// Request all symbols only once
		private static string _requestedSymbols = null;
		
		// Fonts that already got the current symbols string
		private static readonly HashSet<Font> _fontsRequested = new HashSet<Font>();
		
		// Request symbols more than one times
		// if size of font will changes
		private static bool	_fontChanged 	= false;
		/// <summary>
		/// Raster sizes at which every glyph is requested; FitFontSize picks the smallest one not
		/// below the label's size, so glyphs are scaled up only above the largest.
		/// </summary>
		private static readonly int[] _fontSizes 	= {20, 30, 42};
		
		/// <summary>
		/// True while RequestSymbols is inside its own request loop, so a texture rebuild it
		/// triggers only sets _fontChanged instead of starting a nested forced request.
		/// </summary>
		private static bool _reqSymCall = false;
		
		/// <summary>
		/// Both scale factors start at 1, so layout before FitFontSize or FitShrinkedSkale measures
		/// glyphs at their raster size.
		/// </summary>
		public UIText()
		{
			FontScale = 1f;
			ShrinkedScale = 1f;
		}
		
		// Helper private functions
		static UIText()
		{
			// Every Font texture rebuild reaches OnFontChanged, which refreshes the UVs of all
			// registered labels.
			Font.textureRebuilt += OnFontChanged;
			// The set starts with one code, so the requested symbol string is never empty before
			// any label registers text.
			_symbols.Add(46);
		}
		
		/// <summary>
		/// Adds each character of the text to the shared set. A surrogate pair becomes one key,
		/// with the second unit in the upper 16 bits and the first in the lower 16, and consumes
		/// both positions; RequestSymbols unpacks keys in that same order.
		/// </summary>
		static void RegisterSymbols(string text)
		{
			for (int i = 0; i < text.Length; ++i)
			{
				char symbol = text[i];
				int utf32 = char.IsSurrogate(symbol) ?
					text[++i] << 16 ^ symbol :
						symbol;

				_symbols.Add(utf32);
			}
		}
		
		// Static list of labels
		private static readonly List<UIText> _labelsList = new List<UIText>();
		
		// Static dictionary of fonts
		private static readonly Dictionary<string, Font> _fonts = new Dictionary<string, Font>();
		
		// Get font by name and
		// add it to dictionary
		static Font GetFont(Font fnt)
		{
			// Unity's bool conversion treats a missing or destroyed font as false, so it is
			// returned unchanged and never cached.
			if (!(fnt))
				return fnt;
			
			Font font;
			// The first font seen under a name is cached; later labels whose font has the same
			// name receive that cached instance instead of their own.
			if (!_fonts.TryGetValue(fnt.name, out font))
			{
				font = fnt;
				_fonts.Add(fnt.name, fnt);
			}
			
			return font;
		}
		
		// Request all symbols.
		// This gives ability work multilingual
		// and get rid of linking tables like:
		//
		// { 0x30, 0x255 },
		// { 0x260, 0x268 }
		static void RequestSymbols(Font font, bool force = false, GameObject g = null)
		{
			// Reformat symbols to string
			if (_requestedSymbols == null || (_requestedSymbols.Length != _symbols.Count))
			{
				// Unity4++ * Data.ToString() -> SLOW PERFORMANCE!!!
				var chars = new StringBuilder(_symbols.Count);
				
				foreach(var utf32 in _symbols)
				{
					// Casting keeps the lower 16 bits, which is the first unit of a packed pair or
					// the whole character otherwise; the upper half is appended only when that
					// first unit is a surrogate.
					char symbol = (char)utf32;
					chars.Append(symbol);
					if (char.IsSurrogate(symbol)) {
						chars.Append((char)(utf32 >> 16));
					}
				}
				_requestedSymbols = chars.ToString();
				// A new string invalidates every font's earlier request, so each font requests it
				// again on its next call.
				_fontsRequested.Clear();
			}
			else if (!force && _fontsRequested.Contains(font)) {
				// skip symbols request
				// as last symbols array eq current
				return;
			}

			// Request all symbols for all sizes of the font
			// If size of font has changited all symbols
			// should be requested again
			var changited = false;
			// Each pass requests the string at every size in _fontSizes; a texture rebuild during
			// a pass breaks out and restarts at the first size. The counter allows four passes and
			// throws on the fifth, so endless rebuilds fail loudly instead of hanging.
			var safetyCounter = 0;
			do {
				_fontChanged = false;
				if (safetyCounter++ > _fontSizes.Length) {
					throw new InvalidOperationException("Infinite font characters request!");
				}
				_reqSymCall = true;
				foreach (var size in _fontSizes) {
					font.RequestCharactersInTexture(_requestedSymbols, size, FontStyle.Normal);
					// changited remembers that a rebuild happened in any pass, since _fontChanged
					// is reset at the start of each one.
					changited |= _fontChanged;
					if (_fontChanged)
						break;
				}
			}
			while (_fontChanged);
			_reqSymCall = false;
			// Recorded so later calls for this font return early until the symbol set grows or a
			// forced request arrives.
			_fontsRequested.Add(font);
			
			// After a rebuild or a forced call the atlas UVs may have moved, so the UVs of labels
			// on every cached font are rewritten.
			if (changited || force)
			{
				// Init uvs for all haven't
				// controlled objects
				foreach (var pair in _fonts)
				{
					UpdateTextsUVs(pair.Value);
				}
			}
		}
		
		// Called when font has changes
		static void OnFontChanged(Font font)
		{
			// A rebuild Unity starts on its own, outside RequestSymbols, forces a full re-request
			// and UV refresh; one raised inside the request loop is only flagged so the loop
			// restarts.
			if (!_reqSymCall)
				RequestSymbols(font, true);
			_fontChanged = true;
		}
		
		// Allows update the font as if it was unloaded, but
		// to do it without call destroy objects
		static void UpdateTextsUVs(Font targetFont)
		{
			// Rewrites each label's UV buffer in place in the exact quad order Print used, so j
			// must advance four entries per mesh for the same characters BuildMesh printed. Labels
			// without a UV buffer, or on another font, are skipped.
			foreach (var label in _labelsList)
			{
				if (label == null || label.Font != targetFont || label.geometry.uvs.buffer == null)
					continue;
				
				var j = 0;
				
				// Hack!!! For some reason at start label has not setup
				targetFont.RequestCharactersInTexture(label.text, label._fittedFontSize, FontStyle.Normal);
				
				// Ellipsis quads do not follow the text order, so such labels rebuild their mesh.
				if (label.IsEllipsis)
				{
					label.MarkAsChanged();
					continue;
				}
				
				for (int i = 0; i < label.text.Length; i++)
				{
					var ch = label.text[i];
					
					// A space at a wrap index was not printed at the start of its line, so it gets
					// no UVs here either.
					if (label._newLinesIndexs.Contains(i))
					{
						if (ch == ' ')
							continue;
					}

					// BuildMesh draws no quad for unprinted chars either.
					if (!label._isPrintedChar(i))
						continue;

					CharacterInfo charInfo;
					if (targetFont.GetCharacterInfo(ch, out charInfo, label._fittedFontSize, FontStyle.Normal))
					{
						// Effects may draw several quads per character; each receives the same
						// glyph UVs.
						int buffSize = label._meshesPerChar(i, false);
						for (int k = 0; k < buffSize; k++)
						{
							var xMin = 0f;
							var xMax = 0f;
							var yMax = 0f;
							var yMin = 0f;
							Vector2 pos;

							var uvs = label.geometry.uvs.buffer;
							// Glyphs stored flipped in the atlas get their UV corners permuted so
							// they still match the vertex order Print writes.
							if (charInfo.flipped)
							{
								xMin = charInfo.uv.xMin;
								xMax = charInfo.uv.xMax;
								yMax = charInfo.uv.yMax;
								yMin = charInfo.uv.yMin;
								pos.x = xMax;
								pos.y = yMin;
								uvs[j++] = pos;
								pos.x = xMin;
								pos.y = yMin;
								uvs[j++] = pos;
								pos.x = xMin;
								pos.y = yMax;
								uvs[j++] = pos;
								pos.x = xMax;
								pos.y = yMax;
								uvs[j++] = pos;
							}
							else
							{
								xMin = charInfo.uv.xMin;
								xMax = charInfo.uv.xMax;
								yMin = charInfo.uv.yMin;
								yMax = charInfo.uv.yMax;

								pos.x = xMin;
								pos.y = yMax;
								uvs[j++] = pos;
								pos.x = xMin;
								pos.y = yMin;
								uvs[j++] = pos;
								pos.x = xMax;
								pos.y = yMin;
								uvs[j++] = pos;
								pos.x = xMax;
								pos.y = yMax;
								uvs[j++] = pos;
							}
						}
					}
				}
				
				// Pushes the new UVs to the draw call without rebuilding vertices.
				label.UpdateDrawCallUVDirectly();
			}
		}

		/// <summary>
		/// Ratio of the requested size to the raster size chosen by FitFontSize, e.g. 16 over 20
		/// gives 0.8.
		/// </summary>
		public float FontScale { get; private set; }
		/// <summary>
		/// Extra factor from FitShrinkedSkale; 1 unless overflow is ShrinkContent.
		/// </summary>
		public float ShrinkedScale { get; private set; }

		public Alignment alignment
		{
			set
			{
				if (value != mAlignment)
				{
					mAlignment = value;
					MarkAsChanged();
				}
			}
			get { return mAlignment; }
		}

		public bool IsEllipsis 
		{
			set 
			{
				if (value != mEllipsis)
				{
					mEllipsis = value;
					Reserve();
					MarkAsChanged();
				}
			}
			// Justified alignment disables the ellipsis even when mEllipsis is set. Changing the
			// flag calls Reserve because PrintedChars adds three quads for the dots.
			get { return mEllipsis && !(alignment == Alignment.Justified); }
		}
		
		public override Color color
		{
			get { return mColor; }
			set
			{
				if (mColor != value)
				{
					// Call parent
					base.color = value;
					
					// Invoke effect invalidation
					_parser();
				}
			}
		}
		
		// Get readonly property font
		public Font Font { get { return mFont; } }

		public override string text 
		{
			get { return mText; }
			set
			{
				if (mText != value)
				{
					if (string.IsNullOrEmpty(value))
					{
						mText = string.Empty;
					}
					else
					{
						mText = value;
					}
					// Null and empty both store string.Empty. The order matters: Reserve sizes
					// buffers for the new length, glyphs are registered and requested before any
					// GetCharacterInfo, the shrink scale is fitted before WrapText measures, and
					// FitRect uses the printSize WrapText left.
					_parser();
					Reserve();
					RegisterSymbols(mText);
					RequestSymbols(mFont);
					FitShrinkedSkale();
					WrapText();
					FitRect();
					MarkAsChanged();
				}
			}
		}

		public override int fontSize
		{
			set 
			{ 
				if (value != mFontSize)
				{
					mFontSize = value;
					// FitFontSize runs first because FontScale and _fittedFontSize feed every
					// width the later steps measure.
					FitFontSize();
					FitShrinkedSkale();
					WrapText();
					FitRect();
					MarkAsChanged();
				}
			}
			get { return mFontSize; }
		}

		public override Material material
		{
			get
			{
				return mFont == null ? null : mFont.material;
			}
		}
		
		public UILabel.Overflow overflowMethod
		{
			get
			{
				return mOverflow;
			}
			set
			{
				if (value != mOverflow)
				{
					mOverflow = value;
					// Only the shrink scale is refitted here.
					FitShrinkedSkale();
					MarkAsChanged();
				}
			}
		}

		private readonly List<float> _wordSizes = new List<float>();
		
		private readonly List<int> _newLinesIndexs = new List<int>();
		
		private Vector2 _printSize;
		/// <summary>
		/// The setter only grows each axis, keeping the maximum over all lines; WrapText and
		/// BuildMesh reset the backing field to zero before their passes, so repeated AddLine calls
		/// leave the widest line and the full height.
		/// </summary>
		public Vector2 printSize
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
		
		public void RemoveEffectComponent()
		{
			// Drops the reference without destroying the component; rebinding then falls back to
			// the built-in delegates.
			_textEffect = null;
			UpdateEffectComponent();
			MarkAsChanged();
		}
		
		public UITextEffect AddEffectComponent()
		{   
			// GetOrAddComponent reuses an effect already on this object; the delegates are rebound
			// before _parser is invoked through them.
			_textEffect = gameObject.GetOrAddComponent<UITextEffect>();
			_textEffect.SetUIText(this);
			UpdateEffectComponent();
			
			_parser();
			MarkAsChanged();
			return _textEffect;
		}

		protected override void Awake()
		{
			base.Awake();
			
			// The effect is looked up before UpdateEffectComponent so the delegates bind to it;
			// every later call in Awake goes through those delegates.
			_textEffect = GetComponent<UITextEffect>();
			// Labels sharing a font name are merged onto one cached Font, so UpdateTextsUVs finds
			// them all by reference.
			mFont = GetFont(mFont);		
			FitFontSize();
			UpdateEffectComponent();
			
			// Register all
			// printable characters
			RegisterSymbols(mText);
			_sizeLimiter();
			_parser();
			Reserve();
			RequestSymbols(Font);
			FitShrinkedSkale();

			// Any size change refits the shrink scale and then rewraps.
			OnSizeChanged += FitShrinkedSkale;
			OnSizeChanged += WrapText;
		}

		protected override void OnStart()
		{
			base.OnStart();
			// Wraps against the current rect, then resizes it for the resize overflow modes.
			WrapText();
			FitRect();
		}
		
		/// Init label
		protected override void OnInit()
		{
			// Call parent
			base.OnInit();
			
			// Add label to list
			_labelsList.Add(this);
		}

		/// Destroy caluse
		protected override void OnDisable()
		{
			// Remove label from list
			_labelsList.Remove(this);
			// Call disable ABOVE!
			// Becouse cached values
			// will be reseted (like draw call)
			base.OnDisable();
		}

		/// <summary>
		/// Quads go straight into the widget's geometry buffers rather than the lists passed in.
		/// BuildMesh must precede MultiLineAlign, which reads the static line lists it fills, and
		/// FitRect between them sets the size alignment uses.
		/// </summary>
		public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
		{
			// Build new mesh
			BuildMesh();
			// Correct width and height of widget
			FitRect();
			// Align multi line text
			MultiLineAlign();
		}

		/// <summary>
		/// Fills _newLinesIndexs with the character indices where lines break, without writing
		/// geometry. Example: text "ab cd", width 40, every advance 10: a, b and the space reach
		/// 30, c reaches 40 and fits, d would reach 50, so i rewinds to the space at 2, 2 is
		/// recorded and c starts the next line. BuildMesh skips a space at a break. Unless vertical
		/// space runs out, the last entry is text.Length.
		/// </summary>
		private void WrapText()
		{
			_newLinesIndexs.Clear();
			
			_printSize = Vector3.zero;
			// The first baseline sits three quarters of a scaled line below the top.
			var pos = new Vector2(0f, fontSize * ShrinkedScale * .75f);
			
			var breakPoint = -1;
			// Костыль
			var breakPosition = 0f;

			var availableSize = GetRectSize();
			
			// Iterate by all symbols of text
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				
				// If symbol new line or space mark they as to
				// break this is word
				if (ch == '\n') 
				{
					// An explicit newline always breaks at its own index; the newline itself is
					// never printed.
					pos = AddLineFake(pos, i);
					breakPoint = -1;
					continue;
				}
				else if (ch == ' ')
				{
					breakPosition = pos.x;
					breakPoint = i;
				}
				
				if (!_isPrintedChar(i))
					continue;
				
				CharacterInfo charInfo;
				if (mFont.GetCharacterInfo(ch, out charInfo, _fittedFontSize, FontStyle.Normal))
				{
					// Correct symbol size and check width
					var charWidth = charInfo.advance * FontScale * ShrinkedScale + pos.x;
					
					// If has space for symbol simple move to next step
					// no changes required
					if (HasSpaceForChar(charWidth, availableSize))
					{
						pos.x = charWidth;
						continue;
					}
					else if (HasSpaceForNewLine(availableSize, _newLinesIndexs.Count))
					{
						// Try to do break of word if it is exists
						// and repeat char iteration
						if (breakPoint > -1)
						{
							// Rewinding to the space makes the loop resume with the character
							// after it.
							i = breakPoint;
							breakPoint = -1;
							pos.x = breakPosition;
							pos = AddLineFake(pos, i);
							continue;
						}
						else
						{
							// If symbol start a new line or 
							// end the line, break the line before it
							// but break only if current line no empty
							if (_cantStartLine.Contains(ch) || (i > 0 && _cantEndLine.Contains(text[i - 1])))
								--i;

							// Nothing fits on a fresh line, so wrapping stops instead of retrying the same glyph
							if (pos.x == 0f || (_newLinesIndexs.Count > 0 && _newLinesIndexs[_newLinesIndexs.Count - 1] == i))
								break;

							// The break is recorded at i, then i is decremented so the loop's
							// increment revisits the same character as the first of the new line.
							pos = AddLineFake(pos, i);

							// Enter at last iteration found start line
							if (--i < 0) break;
							continue;
						}
					}
					else
					{
						// Try to break next symbol but not this
						if (i > 0 && _cantEndLine.Contains(text[i - 1]))
							--i;
						
						// With no vertical room the break is recorded and wrapping ends, so
						// text.Length is not appended and BuildMesh stops at this index.
						AddLineFake(pos, i);

						// If width of text if not found
						// some logical thinks method shuld be break
						return;
					}
				}
			}

			// Closes the last line at the end of the text.
			AddLineFake(pos, text.Length);
		}

		/// <summary>
		/// Emits quads along the breaks from WrapText and records per-line data for MultiLineAlign.
		/// A ClampContent label shorter than one font size draws nothing.
		/// </summary>
		void BuildMesh()
		{
			if (mHeight < fontSize && mOverflow == UILabel.Overflow.ClampContent)
				return;
			
			// The alpha is scaled by finalAlpha, e.g. 200 with finalAlpha 0.5 gives 100.
			color32 = mColor;
			color32.a = (byte)(color32.a * finalAlpha);
		
			// The leading zero entries mark the start of the first line.
			_indexLines.Clear();
			_indexLines.Add(0);
			
			_linesWidth.Clear();
			_linesWidth.Add(0f);
			
			_linesStart.Clear();
			_linesStart.Add(0);//line start at first index
			
			_printSize = Vector3.zero;
			
			var pos = new Vector2(0f, fontSize * ShrinkedScale * .75f);
			var availableSize = GetRectSize();
						
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				// At a wrap index a new line starts if two more lines still fit; otherwise the
				// text ends here, with dots appended when the ellipsis is on.
				if (_newLinesIndexs.Contains(i)) {
					if (HasSpaceForNewLine(availableSize, _indexLines.Count)) {
						pos = AddLine(pos, i);
						
						// Does not print space
						// at start line
						if (ch == ' ')
							continue;
					}
					else
					{
						if (IsEllipsis)
							pos = AttachEllipsis (pos, i);
						break;
					}
				}
				
				if (!_isPrintedChar(i))
					continue;
				
				CharacterInfo charInfo;
				if (mFont.GetCharacterInfo(ch, out charInfo, _fittedFontSize, FontStyle.Normal))
				{
					var setWidth = charInfo.advance * FontScale * ShrinkedScale + pos.x;
					
					if (HasSpaceForChar(setWidth, availableSize)) {
						// _printer is Print or the effect's printer and returns the pen moved past
						// the glyph.
						pos = _printer(charInfo, i, pos, false);
					}  else {
						// A glyph that does not fit the width ends the mesh after the optional
						// dots, and the line is still recorded so alignment covers it.
						if (IsEllipsis)
							pos = AttachEllipsis (pos, i);
						
						// Call print change recordings
						AddLine(pos, i);
						return;
					}
				}
			}

			// Call print change recordings
			AddLine(pos, text.Length);
		}
		
		/// <summary>
		/// Places three dots after the printed text, first stepping back over trailing glyphs until
		/// the dots fit. Stepped-over quads are not deleted but overwritten with dots from the end
		/// of the buffer; dots beyond the reclaimed quads are appended with _printer.
		/// </summary>
		Vector2 AttachEllipsis(Vector2 pos, int charIndex)
		{
			var availableSize = GetRectSize();
			
			var verts = geometry.verts;
			CharacterInfo charInfo;
			
			if (mFont.GetCharacterInfo('.', out charInfo, _fittedFontSize, FontStyle.Normal))
			{
				var dotWidth = charInfo.advance * FontScale * ShrinkedScale * 3f;
				// Too narrow for three dots: nothing is added.
				if (mWidth < dotWidth)
					return pos;
				
				int offset = 0;

				// Each step back adds the character's quads to offset and moves the pen to x of
				// the vertex just before them, the right edge of the last kept glyph, or 0 when
				// none is left.
				while (!HasSpaceForChar(pos.x + dotWidth, availableSize))
				{
					var buffSize = 4 * _meshesPerChar(--charIndex, true);
					offset += buffSize;

					var id = verts.size - offset - 1;
					pos.x = id < 0 ? 0f : verts[id].x;
				}

				// A quarter of a dot's advance separates the text from the dots.
				pos.x += charInfo.advance * FontScale * ShrinkedScale / 4;
				
				for (int i = 3; i > 0; --i)
				{
					// Conver chars
					if ( offset > 0 )
					{
						var aboveOps = 4 * _meshesPerChar(charIndex++, true);

						// Each reused quad keeps its displacement from the character's last quad,
						// so multi-quad effect glyphs keep their layout as a dot.
						Vector3 shild = verts[verts.size - offset + aboveOps - 4];

						for (int j = 0; j < aboveOps; j += 4)
						{
							int id = verts.size - offset;
							Vector3 ofsetInChar = verts[id] - shild;
							ConvertChar(charInfo, id, pos, ofsetInChar);
							offset -= 4;
						}
						pos.x += charInfo.advance * FontScale * ShrinkedScale;
					}
					else
					{
						// Once no reclaimed quads remain, dots are appended as new quads.
						pos = _printer( charInfo, charIndex, pos, true );
					}
				}
			}
			
			return pos;
		}
		
		/// <summary>
		/// Appends one quad at the buffers' current size: four UVs, four copies of color32 and four
		/// vertices ordered top-left, bottom-left, bottom-right, top-right. pos.y grows downward
		/// per line, so it is subtracted from the glyph's y. Returns pos moved by the scaled
		/// advance.
		/// </summary>
		Vector2 Print(CharacterInfo charInfo, int index, Vector2 pos, bool isEllipsisis)
		{
			// Makes room for the four entries written below.
			CheckBufferSize ();
			
			// Extend mesh list if needed
			float xMin, xMax, yMin, yMax;
			Vector2 newUV;
			
			var uvBuff = geometry.uvs.buffer;
			var colBuff = geometry.cols.buffer;
			var verBuff = geometry.verts.buffer;
			var lastBufferSize = geometry.uvs.size;
			
			// Control
			var j = lastBufferSize;
			
			// Create UVs
			// Becouse font has been flip by Y dynamicly sometimes, 
			// uvs must be correct calculated to match flip
			if (charInfo.flipped)
			{
				xMin = charInfo.uv.xMin;
				xMax = charInfo.uv.xMax;
				yMax = charInfo.uv.yMax;
				yMin = charInfo.uv.yMin;
				newUV.x = xMax;
				newUV.y = yMin;
				uvBuff[j++] = newUV;
				newUV.x = xMin;
				newUV.y = yMin;
				uvBuff[j++] = newUV;
				newUV.x = xMin;
				newUV.y = yMax;
				uvBuff[j++] = newUV;
				newUV.x = xMax;
				newUV.y = yMax;
				uvBuff[j] = newUV;
			}
			else
			{
				xMin = charInfo.uv.xMin;
				xMax = charInfo.uv.xMax;
				yMin = charInfo.uv.yMin;
				yMax = charInfo.uv.yMax;

				newUV.x = xMin;
				newUV.y = yMax;
				uvBuff[j++] = newUV;
				newUV.x = xMin;
				newUV.y = yMin;
				uvBuff[j++] = newUV;
				newUV.x = xMax;
				newUV.y = yMin;
				uvBuff[j++] = newUV;
				newUV.x = xMax;
				newUV.y = yMax;
				uvBuff[j] = newUV;
			}

			// Recording positions of mesh
			j = lastBufferSize;
			// Create colors
			colBuff[j++] = color32;
			colBuff[j++] = color32;
			colBuff[j++] = color32;
			colBuff[j] = color32;

			// Create positions
			xMin = charInfo.minX * FontScale * ShrinkedScale + pos.x;
			xMax = charInfo.maxX * FontScale * ShrinkedScale + pos.x;
			yMin = charInfo.minY * FontScale * ShrinkedScale - pos.y;
			yMax = charInfo.maxY * FontScale * ShrinkedScale - pos.y;
		
			var newVert = new Vector3(xMin, yMax, 0f);
			j = lastBufferSize;
			verBuff[j++] = newVert;
			newVert.x = xMin;
			newVert.y = yMin;
			verBuff[j++] = newVert;
			newVert.x = xMax;
			newVert.y = yMin;
			verBuff[j++] = newVert;
			newVert.x = xMax;
			newVert.y = yMax;
			verBuff[j++] = newVert;
			
			// Actualize last garanteed size
			// in optimal way
			geometry.uvs.size = j;
			geometry.cols.size = j;
			geometry.verts.size = j;
			
			// Move position of next char
			pos.x += charInfo.advance * FontScale * ShrinkedScale;
			
			return pos;
		}
		
		// Correct label width and height
		void FitRect()
		{
			// Only the resize modes change the rect, from printSize, and odd results are bumped to
			// even, e.g. a print height of 37.4 rounds to 37 and becomes 38.
			var oldHeight = mHeight;
			var oldWidth = mWidth;
			
			switch (mOverflow)
			{
				case UILabel.Overflow.ResizeFreely:
				{
					int newWidth = Mathf.RoundToInt(printSize.x);
					int newHeight = Mathf.RoundToInt(printSize.y);

					// adjust size to be div 2 for perfect centering
					if ((newWidth & 1) == 1)
						++newWidth;
					if ((newHeight & 1) == 1)
						++newHeight;

					// Adjust the size
					mWidth = newWidth;
					mHeight = newHeight;
					
					break;
				}
				case UILabel.Overflow.ResizeHeight:
				{
					// ResizeHeight never goes below minHeight.
					var h = Mathf.Max(minHeight, Mathf.RoundToInt(printSize.y));
					
					if ((h & 1) == 1)
						++h;
					
					// Adjust the height
					mHeight = h;
					break;
				}
				default:
				{
					// Does nothing!
					break;
				}
			}
			
			// Width never drops below 2 in any mode.
			if (mWidth < 2)
				mWidth = 2;
			
			// RaiseSizeChange is raised only when a dimension actually changed.
			if (oldWidth != mWidth || oldHeight != mHeight)
				RaiseSizeChange();
		}

		/// <summary>
		/// Shifts each recorded line for the pivot and alignment. The y shift works out to (1 -
		/// pivot y) × printSize.y: 0 for a top pivot, half the printed height for a centred one,
		/// all of it for a bottom pivot; x moves left by pivot x times the width.
		/// </summary>
		private void MultiLineAlign()
		{
			// Align by line
			Vector2 po = pivotOffset;
			Vector3 offset = Vector3.zero;
			
			offset.x = Mathf.Lerp (0f, -mWidth, po.x);
			offset.y = Mathf.Lerp (mHeight, 0f, po.y) + Mathf.Lerp (printSize.y - mHeight, 0, po.y);
				
			offset.x = Mathf.Round (offset.x);
			offset.y = Mathf.Round (offset.y);
			
			var startVert = 0;
			// Aligment only start enter index
			var currentCharIndex = 0;
			
			var linesCount = _indexLines.Count;

			// Line i spans the vertices from the previous _indexLines entry to entry i and the
			// characters from the previous _linesStart entry to entry i; the leading zero entry
			// fails the check below.
			for (int i = 0; i < linesCount; i++)
			{
				var lineEnd = _indexLines[i];
				var lastCharIndex = _linesStart[i];

				if (lineEnd < 1)
					continue;
				
				AlignLine (_linesWidth[i], startVert, lineEnd, currentCharIndex, lastCharIndex, offset);
				startVert = lineEnd;
				currentCharIndex = lastCharIndex;
			}
		}

		/// <summary>
		/// Moves the vertices of one line by offset plus the free space its alignment leaves.
		/// Example: width 200, printed width 120: Right adds 80, Center 40, Left nothing.
		/// </summary>
		private void AlignLine(float printedWidth, int startVert, int endVert, int startChar, int endChar, Vector3 offset)
		{
			if (geometry.verts.size == 0)
				return;
			
			var align = mAlignment;
			var freeSpace = 0f;
			var verts = geometry.verts.buffer;
			
			// Automatic follows the horizontal side of the pivot.
			if (mAlignment == Alignment.Automatic) 
			{
				if (mPivot == Pivot.Left || 
				    mPivot == Pivot.BottomLeft||
				    mPivot == Pivot.TopLeft)
					align = Alignment.Left;
				else if (mPivot == Pivot.Right ||
				         mPivot == Pivot.BottomRight ||
				         mPivot == Pivot.TopRight)
					align = Alignment.Right;
				else if (mPivot == Pivot.Center ||
				         mPivot == Pivot.Bottom ||
				         mPivot == Pivot.Top)
					align = Alignment.Center;
			}
			
			switch (align)
			{
				case Alignment.Right:
				{
					freeSpace = mWidth - printedWidth;
					break;
				}
				case Alignment.Center:
				{
					freeSpace = (mWidth - printedWidth) * 0.5f;
					break;
				}
				case Alignment.Justified:
				{
					// Under ResizeFreely there is no fixed width to fill, so justification does
					// nothing.
					if (mOverflow == UILabel.Overflow.ResizeFreely)
						break;
					
					freeSpace = mWidth - printedWidth;
					
					// iterationNum counts gaps: printed characters in the line minus one, not
					// counting a leading wrap space.
					var iterationNum = -1;
					if (endChar > text.Length) endChar = text.Length;
					for (int i = startChar; i < endChar; i++)
					{
						iterationNum += _isPrintedChar(i) && !(_newLinesIndexs.Contains(i) && text[i] == ' ') ? 1 : 0;
					}
					
					if (iterationNum < 1) break;
					
					// Example: width 100, last vertex at x 80, four printed characters: space is
					// 20 / 3, so character k moves by k × 6.67 less half the width, and the last
					// one gains the full 20 relative to the first.
					var space = (mWidth - verts [ endVert - 1 ].x) / iterationNum;
				
					var halfMaxWidth = mWidth >> 1;
					
					var addSpace = 0;
					// This loop moves every vertex of the line itself, leaving startVert at
					// endVert so the shared loop at the end adds nothing more.
					while (startVert < endVert)
					{
						// skip any \n or space char at start of line
						if (_newLinesIndexs.Contains(startChar) && text[startChar] == ' ') 
						{
							++startChar;
							continue;
						}
						
						var buffSize = _meshesPerChar(startChar++, false);
						
						// Characters reported with no quads only advance startChar.
						if (buffSize < 1)
							continue;
						
						// Min align offset
						offset.x = -halfMaxWidth + space * addSpace++ ;
						
						for (int i = 0; i < buffSize; ++i)
						{
							verts [ startVert++ ] += offset;
							verts [ startVert++ ] += offset;
							verts [ startVert++ ] += offset;
							verts [ startVert++ ] += offset;
						}
					}
					
					break;
				}   
				default:
				{
					// Does nothing!
					break;
				}
			}
			
			if (freeSpace > 0 )
				offset.x += freeSpace;
			
			for (int i = startVert; i < endVert; i++)
				verts [ i ] += offset;
		}
		
		/// <summary>
		/// Any UTF-16 unit above U+2FFF counts, and FitShrinkedSkale lets such runs split inside a
		/// word.
		/// </summary>
		private static bool IsEastern (Char ch)
		{
			return ch > 0x2FFF;
		}

		// Allows resizing widget according purposed
		// size without move rect
		private void FitShrinkedSkale()
		{
			if (overflowMethod != UILabel.Overflow.ShrinkContent)
			{
				ShrinkedScale = 1.0f;
				return;
			}
			
			_wordSizes.Clear();
			
			var wordWidth = 0f;
			
			// Control exit iteration by z
			for (int i = mText.Length - 1, z = 0; z <= i; ++z)
			{
				char ch = mText[z];
				
				var isNewLine = ch == '\n';
				
				if (!_isPrintedChar(z) && !isNewLine)
					continue;
				
				CharacterInfo charInfo;
				mFont.GetCharacterInfo(ch, out charInfo, _fittedFontSize, FontStyle.Normal);
				// Widths include FontScale but not ShrinkedScale, which is applied per attempt
				// below; a trailing space counts in its word.
				wordWidth += charInfo.advance * FontScale;
				
				if (isNewLine || ch == ' ' || z == i || (IsEastern(ch) && wordWidth > mWidth))
				{
					// Words ended by a newline are stored negative, to force a line break when
					// packed.
					_wordSizes.Add(isNewLine ? -wordWidth : wordWidth);
					wordWidth = 0f;
				}
			}
			
			// First value is height
			// Read to documentation about ClampContent
			var success = false;
			// Example: fontSize 20, height 30: 20 gives scale 1.0 and allows one line; if the text
			// needs two, attempts drop through 19, 18 and so on until 15 gives scale 0.75 and
			// allows two lines.
			float shrinkHeight = fontSize > mHeight ? mHeight : fontSize;
			shrinkHeight++;
			
			while (!success)
			{
				success = true;
				shrinkHeight--;
				
				int lines = 1;
				// Second value is width
				var shrinkWidth = 0f;
				
				ShrinkedScale = (float)Math.Round(shrinkHeight / fontSize, 2);
				
				int maxLines = (int)(mHeight / shrinkHeight);
				
				// Reaching zero leaves ShrinkedScale at 0 and gives up.
				if (Mathf.Approximately(ShrinkedScale, 0f) || ShrinkedScale < 0f)
				{
					ShrinkedScale = 0f;
					// Widget to smale!
					return;
				}
				
				for (int i = 0; i < _wordSizes.Count; i++)
				{
					var ws = _wordSizes[i];
					
					// Is new line?
					var isNewLine = ws < 0;
					
					var w = Math.Abs(ws) * ShrinkedScale;
					
					// Exit fast at incorrect scaling (optimize)
					if (w > mWidth)
					{
						success = false;
						break;
					}
					
					shrinkWidth += w;
					
					// A line overflowing the width starts a new line holding the current word; a
					// negative entry starts an empty one.
					if (shrinkWidth > mWidth || isNewLine)
					{
						shrinkWidth = isNewLine ? 0f : w;
						if (++lines > maxLines)
						{
							success = false;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reserve sizes the buffers for every quad, so this growth path should not be reached; it
		/// grows all three buffers together and logs an error.
		/// </summary>
		public void CheckBufferSize()
		{
			if (geometry.uvs.size + 4 > geometry.uvs.buffer.Length)
			{
				// Wery improbable
				// Reallocate arrays (+2 elements)
				geometry.uvs.AllocateMore();
				geometry.cols.AllocateMore();
				geometry.verts.AllocateMore();
				
				Debug.LogError("Something wrong. Buffer size out of range. Please Send that message to Ivan Sidorov", gameObject);
			}
		}

		/// <summary>
		/// Records a wrap index and advances the pen without touching geometry. The height is lines
		/// × scaled font size plus one spacing, e.g. two lines at 20 with scale 1 and no spacing
		/// give 40.
		/// </summary>
		private Vector2 AddLineFake(Vector2 pos, int index)
		{
			_newLinesIndexs.Add(index);
			
			printSize = new Vector2(pos.x, _newLinesIndexs.Count * fontSize * ShrinkedScale + _spacingY());
			
			pos.y += fontSize * ShrinkedScale + _spacingY();
			pos.x = 0f;

			return pos;
		}

		/// <summary>
		/// Picks the smallest raster size not below mFontSize, falling back to the largest.
		/// Examples: 16 gives 20 and FontScale 0.8; 30 gives 30 and 1; 50 gives 42 and about 1.19.
		/// </summary>
		void FitFontSize()
		{
			// Find best persent fit
			_fittedFontSize = _fontSizes[_fontSizes.Length - 1]; 
			FontScale = mFontSize / (float)_fittedFontSize;
			
			foreach (var fontSize in _fontSizes)
			{
				if (fontSize >= mFontSize)
				{
					_fittedFontSize = fontSize;
					FontScale = mFontSize / (float)fontSize;
					break;
				}
			}
		}
		
		// Help function
		protected override void OnAnchor()
		{
			// Anchoring overrides free resizing: fully anchored becomes ShrinkContent, left and
			// right anchored becomes ClampContent, and ResizeHeight with top and bottom anchored
			// becomes ShrinkContent. This runs before base.OnAnchor.
			if (mOverflow == UILabel.Overflow.ResizeFreely)
			{
				if (isFullyAnchored) 
				{
					mOverflow = UILabel.Overflow.ShrinkContent;
				}
				else if (leftAnchor.target != null && rightAnchor.target != null) 
				{
					mOverflow = UILabel.Overflow.ClampContent;
				}
			}
			else if (mOverflow == UILabel.Overflow.ResizeHeight)
			{
				if (topAnchor.target != null && bottomAnchor.target != null) 
				{
					mOverflow = UILabel.Overflow.ShrinkContent;
				}
			}
			
			base.OnAnchor();
		}

		/// <summary>
		/// Axes the overflow mode lets grow report float.MaxValue, so width and height checks never
		/// fail on them.
		/// </summary>
		private Vector2 GetRectSize()
		{
			var availableSize = new Vector2(mWidth, mHeight);
			
			if (mOverflow == UILabel.Overflow.ResizeFreely)
			{
				availableSize.x = float.MaxValue;
				availableSize.y = float.MaxValue;
			}
			else if (mOverflow == UILabel.Overflow.ResizeHeight)
			{
				availableSize.y = float.MaxValue;
			}
			
			return availableSize;
		}
		
		/// <summary>
		/// Overwrites the existing quad starting at index with the glyph, placed at pos plus ofset;
		/// colours are left as they were.
		/// </summary>
		private void ConvertChar(CharacterInfo charInfo, int index, Vector2 pos, Vector2 ofset)
		{
			float xMin, xMax, yMin, yMax;
			Vector2 newUV;

			var uvBuff = geometry.uvs.buffer;
			var verBuff = geometry.verts.buffer;
			
			// Create UVs
			// Becouse font has been flip by Y dynamicly sometimes, 
			// uvs must be correct calculated to match flip
			if (charInfo.flipped)
			{
				xMin = charInfo.uv.xMin;
				xMax = charInfo.uv.xMax;
				yMax = charInfo.uv.yMax;
				yMin = charInfo.uv.yMin;
				newUV.x = xMax;
				newUV.y = yMin;
				uvBuff [ index ] = newUV;
				newUV.x = xMin;
				newUV.y = yMin;
				uvBuff [ index + 1 ] = newUV;
				newUV.x = xMin;
				newUV.y = yMax;
				uvBuff [ index + 2 ] = newUV;
				newUV.x = xMax;
				newUV.y = yMax;
				uvBuff [ index + 3 ] = newUV;
			}
			else
			{
				xMin = charInfo.uv.xMin;
				xMax = charInfo.uv.xMax;
				yMin = charInfo.uv.yMin;
				yMax = charInfo.uv.yMax;

				newUV.x = xMin;
				newUV.y = yMax;
				uvBuff [ index ] = newUV;
				newUV.x = xMin;
				newUV.y = yMin;
				uvBuff [ index + 1 ] = newUV;
				newUV.x = xMax;
				newUV.y = yMin;
				uvBuff [ index + 2 ] = newUV;
				newUV.x = xMax;
				newUV.y = yMax;
				uvBuff [ index + 3 ] = newUV;
			}
			
			// Create positions
			xMin = charInfo.minX * FontScale * ShrinkedScale + pos.x + ofset.x;
			xMax = charInfo.maxX * FontScale * ShrinkedScale + pos.x + ofset.x;
			yMin = charInfo.minY * FontScale * ShrinkedScale - pos.y + ofset.y;
			yMax = charInfo.maxY * FontScale * ShrinkedScale - pos.y + ofset.y;
			
			verBuff [ index ].x = xMin;
			verBuff [ index ].y = yMax;
			verBuff [ index + 1 ].x = xMin;
			verBuff [ index + 1 ].y = yMin;
			verBuff [ index + 2 ].x = xMax;
			verBuff [ index + 2 ].y = yMin;
			verBuff [ index + 3 ].x = xMax;
			verBuff [ index + 3 ].y = yMax;
		}
		
		/// <summary>
		/// The effect's width limit is checked first; without an effect it never refuses.
		/// </summary>
		private bool HasSpaceForChar(float printWidth, Vector2 rectSize)
		{
			if (_chekMaxWidth(printWidth))
				return false;
			
			return printWidth <= rectSize.x;
		}
		
		/// <summary>
		/// Requires room for the height printed so far plus two scaled line heights with spacing,
		/// and the effect's line limit above lines. Example: fontSize 20, scale 1, no spacing,
		/// printSize.y 20: 60 must fit the rect height.
		/// </summary>
		private bool HasSpaceForNewLine(Vector2 rectSize, int lines)
		{
			// Calculate height of widget text
			var lineHeight = 2 * (fontSize * ShrinkedScale + _spacingY()) + printSize.y;
			
			if (_chekMaxHeight(lineHeight))
				return false;
			
			var testLine = _linesLimiter (lines);
			
			return testLine && lineHeight <= rectSize.y;
		}
		
		/// <summary>
		/// Closes a line in BuildMesh: stores the vertex count so far, the pen x as the line width
		/// and the character index where the next line starts, then moves the pen down one line.
		/// The height uses the line count before this entry is added.
		/// </summary>
		private Vector2 AddLine(Vector2 pos, int index)
		{
			// Call print change recordings
			printSize = new Vector2(pos.x, _indexLines.Count * fontSize * ShrinkedScale + _spacingY());
			
			_indexLines.Add(geometry.verts.size);
			_linesWidth.Add(pos.x);
			_linesStart.Add(index);
			
			pos.y += fontSize * ShrinkedScale + _spacingY();
			pos.x = 0f;
			
			return pos;
		}
		
		/// <summary>
		/// Binds every layout delegate to the effect when one is attached, else to built-in
		/// defaults: one quad per character, no width, height or line limits, zero spacing, no
		/// encoding support and effect setters that do nothing. Must run before any delegate is
		/// called, as in Awake.
		/// </summary>
		public void UpdateEffectComponent()
		{
			if (_textEffect != null)
			{
				_textEffect.SetUIText(this);
				
				_printer		 	= _textEffect.Print;
				_parser 			= _textEffect.Parse;
				// The effect's MaxLineCount is read at each call, not captured now.
				_linesLimiter 	 	= m => m < _textEffect.MaxLineCount;
				_meshesPerChar	  	= _textEffect.MeshesPerChar;
				_chekMaxWidth	 	= _textEffect.ChekMaxWidth;
				_chekMaxHeight	 	= _textEffect.ChekMaxHeight;
				_printedChars	 	= _textEffect.PrintedChars;
				_sizeLimiter 		= _textEffect.SizeLimit;
				_spacingY		 	= () => _textEffect.Spacing.y;
				_isPrintedChar	 	= _textEffect.IsPrintedChar;
				_effectColor	 	= m => _textEffect.EffectColor = m;
				_supportEncoding 	= () => _textEffect.Encoding;
				_effectDistance	 	= m => _textEffect.EffectDistance = m;
				_effectStyle	 	= m => _textEffect.EffectStyle = UILabel.ConvertEffect(m);
			}
			else
			{
				_printer		 	= Print;
				_parser 			= ReturnVoid;
				_linesLimiter		= ReturnTrue;
				_meshesPerChar	 	= MeshesPerChar;
				_chekMaxWidth	 	= ReturnFalse;
				_chekMaxHeight	 	= ReturnFalse;
				_printedChars	 	= PrintedChars;
				_sizeLimiter	 	= ReturnVoid;
				_spacingY		 	= ReturnZero;
				_isPrintedChar	 	= CheckIsPrintedChar;
				_effectColor	 	= ReturnColor32;
				_supportEncoding 	= ReturnFalse;
				_effectDistance	 	= ReturnVector2;
				_effectStyle	 	= ReturnStyle;
			}
		}
		
		// Control symbol printing
		private bool CheckIsPrintedChar(int index)
		{
			// Indices outside the text, as AttachEllipsis may pass, and newlines draw nothing.
			if (index < 0 || index >= text.Length || text[index] == '\n')
				return false;
			
			return true;
		}
		
		private int PrintedChars()
		{
			// Three extra slots for the ellipsis dots.
			return IsEllipsis ? mText.Length + 3 : mText.Length;
		}
		
		// Call it if text lenth changed
		public void Reserve()
		{
			// Four entries per printed character; e.g. "Hello" with the ellipsis on needs 8 × 4 =
			// 32. Existing lists are cleared before their arrays are resized to exactly that
			// length.
			var chars = _printedChars() * 4;
			
			if (geometry.cols.buffer != null && 
			    geometry.uvs.buffer != null && 
			    geometry.verts.buffer != null)
			{
				geometry.cols.Clear();
				geometry.uvs.Clear();
				geometry.verts.Clear();
				
				Array.Resize(ref geometry.cols.buffer, chars);
				Array.Resize(ref geometry.uvs.buffer, chars);
				Array.Resize(ref geometry.verts.buffer, chars);
			}
			else
			{
				geometry.cols.buffer = new Color32[chars];
				geometry.uvs.buffer = new Vector2[chars];
				geometry.verts.buffer = new Vector3[chars];
			}
		}
		
		// Empty caluse!
		private int MeshesPerChar(int a, bool b) { return 1; }
		/// <summary>
		/// Defaults bound by UpdateEffectComponent when no effect is attached.
		/// </summary>
		private float ReturnZero() { return 0; }
		private void ReturnStyle(UILabel.Effect effect) {}
		private void ReturnVector2(Vector2 vector2) {}
		private void ReturnColor32(Color32 col) {}
		private bool ReturnFalse() { return false; }
		private bool ReturnFalse(float value) { return false; }
		private bool ReturnTrue(int i) { return true; }
		private void ReturnVoid() {}

		// Redirect effect calls
		public override Color effectColor
		{
			// Effect setters forward to the bound delegates, which ignore the value when no effect
			// is attached.
			set { _effectColor(value); }
		}
		
		public override bool supportEncoding
		{
			get { return _supportEncoding(); }
		}
		
		public override Vector2 effectDistance
		{
			set { _effectDistance(value); }
		}
		
		public override UILabel.Effect effectStyle
		{
			set { _effectStyle(value); }
		}

		// Members of UIText
		private int _fittedFontSize;
		/// <summary>
		/// Null when no effect is attached; UpdateEffectComponent reads it to pick the delegate
		/// set.
		/// </summary>
		private UITextEffect _textEffect;
		/// <summary>
		/// Colour with finalAlpha applied, set in BuildMesh and written by Print into every vertex
		/// of a quad.
		/// </summary>
		private Color32 color32;
		/// <summary>
		/// Arguments are the glyph, the character index, the pen position and whether it is an
		/// ellipsis dot; returns the advanced pen.
		/// </summary>
		private Func<CharacterInfo, int, Vector2, bool, Vector2> _printer;
		private Action _parser;
		private Func<int, bool> _linesLimiter;
		private Func<float, bool> _chekMaxWidth;
		private Func<float, bool> _chekMaxHeight;
		private Func<int, bool, int> _meshesPerChar;
		private Func<int> _printedChars;
		private Action _sizeLimiter;
		private Func<float> _spacingY;
		private Func<int, bool> _isPrintedChar;
		private Action<Color32> _effectColor;
		private Func<bool> _supportEncoding;
		private Action<Vector2> _effectDistance;
		private Action<UILabel.Effect> _effectStyle;
	}
}
