/*
 * Gives a UIText extra per-character styling: bold, italic, outline, shadow, colour, gradient and
 * superscript, driven by component settings and, when Encoding is on, by bracket tags in the text.
 * Parse walks the target's text and stores one Style per character in _styls; a null entry means
 * that character is not drawn. Print is called per character and appends quads to the target's
 * geometry through AddChar. MeshesPerChar and PrintedChars report how many quads those styles
 * produce. The tag stacks, _parameters and _style are static, so all instances share them.
 * SetUIText must run before any setter or Parse, because they dereference _target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Dependencies.NGUI.Scripts.UI {
	/// <summary>
	/// Custom components for UIText that extends possible text style formatting
	/// Works only with supported fonts. Meshes with the same texture and materials are batched together 
	/// In theory with close to none performance impact
	/// </summary>
	[AddComponentMenu("NGUI/UI/UI Text Effec")]
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	public partial class UITextEffect : MonoBehaviour {
		/// <summary>
		/// Style flags built from the font style, the effect style and the bb tags of the text
		/// </summary>
		[Flags]
		private enum Effects {
			None = 0,
			/// <summary>
			/// Flags start at bit 1, so bit 0 is never used.
			/// </summary>
			Bold = 1 << 1,
			Italic = 1 << 2,
			Outline = 1 << 3,
			Shadow = 1 << 4,
			Color = 1 << 5,
			/// <summary>
			/// GetStyle returns the shared _initStyle only when the effect equals Init exactly,
			/// which the [c] tag sets.
			/// </summary>
			Init = 1 << 6,
			/// <summary>
			/// Print raises a superscript character by a quarter of the font size and draws it at
			/// half scale.
			/// </summary>
			Sup = 1 << 7,
		}

		/// <summary>
		/// Component-wide effect; Parse maps it to the Outline or Shadow flag before any tag is
		/// read.
		/// </summary>
		public enum FontEffect {
			None,
			Shadow,
			Outline
		}

		/// <summary>
		/// Parse assigns one Style instance to every character between two tags, so changing one
		/// entry changes the whole run.
		/// </summary>
		private class Style {
			public Effects Effect;
			public Color32 Color;

			public Color32 OutlineColor;
			public Vector2 OutlineOffset;

			public Color32 ShadowColor;
			public Vector2 ShadowOffset;
		}


		#region Private data
		/* Stores parameters of bb tag "#" separated */
		private static string[] _parameters;
		/* Temporary values */
		private static Style _style;

		/// <summary>
		/// Default outline and shadow colour when no [o] or [s] tag supplies one; mEffectDistance
		/// plays the same role for offsets.
		/// </summary>
		[HideInInspector,
		SerializeField]
		private Color32 mEffectColor = Color.black;
		[SerializeField,
		HideInInspector]
		private FontStyle mFontStyle = FontStyle.Normal;
		[SerializeField,
		HideInInspector]
		private Vector2 mEffectDistance = Vector2.one;
		[SerializeField,
		HideInInspector]
		private bool mEncoding = false;
		[SerializeField,
		HideInInspector]
		private Color32 mGradientTop = Color.white;
		[SerializeField,
		HideInInspector]
		private Color32 mGradientBottom = Color.white;
		/// <summary>
		/// Zero means unlimited: MaxLineCount then returns int.MaxValue.
		/// </summary>
		[SerializeField,
		HideInInspector]
		private int mMaxLineCount = 0;
		/// <summary>
		/// Zero means unlimited; otherwise Parse stops styling characters once this many have been
		/// counted.
		/// </summary>
		[HideInInspector,
		SerializeField]
		private int mMaxCharCount = 0;
		[HideInInspector,
		SerializeField]
		private FontEffect mEffectStyle = FontEffect.None;
		[SerializeField,
		HideInInspector]
		private bool mApplyGradient = false;
		[SerializeField,
		HideInInspector]
		private Vector2 mSpacing = Vector2.zero;

		/// <summary>
		/// Read by ChekMaxWidth, ChekMaxHeight and SizeLimit; when false, the matching check always
		/// returns false.
		/// </summary>
		[HideInInspector,
		SerializeField]
		private bool mResctrictHorizontalSize;
		[HideInInspector,
		SerializeField]
		private bool mResctrictVerticalSize;
		[HideInInspector,
		SerializeField]
		private int mMaxWidth = 100;
		[SerializeField,
		HideInInspector]
		private int mMaxHeight = 100;
		/// <summary>
		/// When set, its local size, truncated to int, replaces mMaxWidth and mMaxHeight.
		/// </summary>
		[HideInInspector,
		SerializeField]
		private UIWidget mMaxSizeWidget;

		/* Styles for each character */
		private Style[] _styls = new Style[1];
		/* Target component that uses text */
		[HideInInspector,
		SerializeField]
		private UIText _target;
		/* Used to cache current effect for [/c] tag */
		private Effects _cachedEffect = 0;
		/* Run-time solid collections of effect parameters */
		private static readonly List<Color32> _colors = new List<Color32>();
		/// <summary>
		/// Together with _colors these lists act as stacks: an opening tag pushes, a closing tag
		/// pops through RemoveLast, and GetStyle reads the top entry.
		/// </summary>
		private static readonly List<Color32> _outlineColors = new List<Color32>();
		private static readonly List<Color32> _shadowColors = new List<Color32>();
		private static readonly List<Vector2> _outlineOffsets = new List<Vector2>();
		private static readonly List<Vector2> _shadowOffsets = new List<Vector2>();

		/// <summary>
		/// An empty list is left alone, so a closing tag with no matching opener does not throw.
		/// </summary>
		private static void RemoveLast(List<Color32> list) {
			if (list.Count > 0) { list.RemoveAt(list.Count - 1); }
		}

		private static void RemoveLast(List<Vector2> list) {
			if (list.Count > 0) { list.RemoveAt(list.Count - 1); }
		}
		/* Default style*/
		private readonly Style _initStyle = new Style();
		#endregion

		/// <summary>
		/// Runs at the end of an encoded Parse, so tags left open do not carry into the next parse.
		/// </summary>
		private static void ClearArays() {
			_colors.Clear();
			_outlineColors.Clear();
			_shadowColors.Clear();
			_outlineOffsets.Clear();
			_shadowOffsets.Clear();
		}

		#region Public properties
		/// <summary>
		/// Spacing.x is added after each character's advance in Print. Setting it only marks the
		/// target changed, because the number of quads does not change.
		/// </summary>
		public Vector2 Spacing {
			get { return mSpacing; }
			set {
				if (mSpacing != value) {
					mSpacing = value;
					_target.MarkAsChanged();
				}
			}
		}

		/// <summary>
		/// The setter compares against the raw field, so assigning 0 when 0 is stored does nothing.
		/// </summary>
		public int MaxLineCount {
			get { return mMaxLineCount == 0 ? int.MaxValue : mMaxLineCount; }
			set {
				if (mMaxLineCount != value) {
					mMaxLineCount = value;
					_target.MarkAsChanged();
				}
			}
		}

		public FontEffect EffectStyle {
			get {
				return mEffectStyle;
			}
			// Outline adds four quads per character and shadow adds one, so the styles are rebuilt
			// and Reserve runs before the target is marked changed.
			set {
				if (mEffectStyle != value) {
					mEffectStyle = value;
					Parse();
					_target.Reserve();
					_target.MarkAsChanged();
				}
			}
		}

		public bool ApplyGradient {
			get {
				return mApplyGradient;
			}
			// The gradient only changes vertex colours, so no re-parse is needed.
			set {
				if (mApplyGradient != value) {
					mApplyGradient = value;
					_target.MarkAsChanged();
				}
			}
		}

		/* Setter/getter */

		public Color32 GradientTop {
			get {
				return mGradientTop;
			}
			set {
				// Color32 values are compared channel by channel.
				if (value.r != mGradientTop.r || value.g != mGradientTop.g || value.b != mGradientTop.b || value.a != mGradientTop.a) {
					mGradientTop = value;
					_target.MarkAsChanged();
				}
			}
		}

		public Color32 GradientBottom {
			get {
				return mGradientBottom;
			}
			set {
				if (value.r != mGradientBottom.r || value.g != mGradientBottom.g || value.b != mGradientBottom.b || value.a != mGradientBottom.a) {
					mGradientBottom = value;
					_target.MarkAsChanged();
				}
			}
		}

		/* Setter/getter */

		public bool Encoding {
			get {
				return mEncoding;
			}
			// Toggling this changes which characters are drawn (tags get hidden), so the styles
			// are rebuilt and Reserve runs.
			set {
				if (mEncoding != value) {
					mEncoding = value;
					Parse();
					_target.Reserve();
					_target.MarkAsChanged();
				}
			}
		}

		public Color32 EffectColor {
			get {
				return mEffectColor;
			}
			// Parse copies mEffectColor into the default styles; Reserve is skipped because the
			// quad count stays the same.
			set {
				if (value.r != mEffectColor.r || value.g != mEffectColor.g || value.b != mEffectColor.b || value.a != mEffectColor.a) {
					mEffectColor = value;
					Parse();
					_target.MarkAsChanged();
				}
			}
		}

		public Vector2 EffectDistance {
			get {
				return mEffectDistance;
			}
			set {
				if (mEffectDistance != value) {
					mEffectDistance = value;
					Parse();
					_target.MarkAsChanged();
				}
			}
		}

		public FontStyle FontStyle {
			get {
				return mFontStyle;
			}
			// Bold turns one quad per character into four, so Reserve follows Parse.
			set {
				if (mFontStyle != value) {
					mFontStyle = value;
					Parse();
					_target.Reserve();
					_target.MarkAsChanged();
				}
			}
		}
		#endregion

		/// <summary>
		/// Example: with the restriction on and MaxWidth 100, a width of 100.5 returns true and 100
		/// returns false.
		/// </summary>
		public bool ChekMaxWidth(float width) {
			if (!mResctrictHorizontalSize) { return false; }
			return width > MaxWidth;
		}

		public bool ChekMaxHeight(float height) {
			if (!mResctrictVerticalSize) { return false; }
			return height > MaxHeight;
		}

		// It becomes ridiculously complex if counts symbols that ends on previous line for multiline text
		public int MeshesPerChar(int index, bool findCloses) {
			if (findCloses && index > -1 && index < _styls.Length && _styls[index] == null) {
				return MeshesPerChar(--index, true);
			} else if (index < 0 || index >= _styls.Length || _styls[index] == null) {
				return 0;
			} else {
				return MeshesPerChar(_styls[index].Effect);
			}
		}

		/// <summary>
		/// Sums quads over the drawn characters and adds a fixed 15 when the target shows an
		/// ellipsis. Example: two bold characters and one plain one give 4 + 4 + 1 = 9.
		/// </summary>
		public int PrintedChars() {
			var charCount = 0;
			foreach (var style in _styls) {
				if (style == null) { continue; }
				charCount += MeshesPerChar(style.Effect);
			}

			if (_target.IsEllipsis) { charCount += 15; }
			return charCount;
		}

		/// <summary>
		/// Either restriction switches the target to ResizeFreely overflow; otherwise the overflow
		/// is left unchanged.
		/// </summary>
		public void SizeLimit() {
			if (mResctrictHorizontalSize || mResctrictVerticalSize) {
				_target.overflowMethod = UILabel.Overflow.ResizeFreely;
			}
		}

		private int MaxWidth {
			get {
				return mMaxSizeWidget == null ? mMaxWidth : (int) mMaxSizeWidget.localSize.x;
			}
		}

		private int MaxHeight {
			get {
				return mMaxSizeWidget == null ? mMaxHeight : (int) mMaxSizeWidget.localSize.y;
			}
		}

		/// <summary>
		/// No bounds check: index must be below the length of the text last parsed.
		/// </summary>
		public bool IsPrintedChar(int index) {
			return _styls[index] != null;
		}

		/* Run-time */
		/* Reference to target text component to use it's parameters for printing */

		public void SetUIText(UIText uiText) {
			_target = uiText;
		}

		/* Print processed character. Called for each character processed by main UIText component.*/

		public Vector2 Print(CharacterInfo ch, int index, Vector2 pos, bool isEllipsis) {

			// A hidden character returns pos unchanged, so it neither draws nor advances. The
			// exception is ellipsis characters, which borrow the last drawn style.
			if (_styls[index] == null) {
				if (!isEllipsis) { return pos; }
				_style = FindOrCreateStyle();
			} else {
				_style = _styls[index];
			}

			float offX = 0;
			Color32 top, bottom;
			// The gradient ends are multiplied by the style colour channel by channel; a white top
			// over a red style stays red.
			if (mApplyGradient) {
				top = (Color) GradientTop * (Color) _style.Color;
				bottom = (Color) GradientBottom * (Color) _style.Color;
			} else {
				top = bottom = _style.Color;
			}
			Color32 outline = _style.OutlineColor;
			Color32 shadow = _style.ShadowColor;

			// Every colour's alpha is scaled by the target's final alpha; for example, 200 at
			// alpha 0.5 becomes 100.
			float realAlpha = _target.finalAlpha;
			top.a = (byte) (top.a * realAlpha);
			bottom.a = (byte) (bottom.a * realAlpha);
			outline.a = (byte) (outline.a * realAlpha);
			shadow.a = (byte) (shadow.a * realAlpha);

			float scale = 1f;
			var baseY = pos.y;
			// baseY restores y before returning, so only this character is raised and the next one
			// starts on the baseline.
			if ((_style.Effect & Effects.Sup) == Effects.Sup) {
				pos.y -= _target.fontSize * 0.25f;
				scale = 0.5f;
			}
			if ((_style.Effect & Effects.Italic) == Effects.Italic) {
				// fontSize cancels out, so the slant is 0.1 of the glyph height: a glyph 20 units
				// tall gives offX 2. AddChar shifts the top corners right and the bottom corners
				// left by this amount.
				offX = _target.fontSize * 0.1f * ( ch.maxY - ch.minY ) / _target.fontSize;
			}

			// Outline wins over shadow when both flags are set. Its four diagonal copies, enlarged
			// by 1.25 for bold, are added before the glyph quads.
			if ((_style.Effect & Effects.Outline) == Effects.Outline) {
				Vector2 adjustOffset = (_style.Effect & Effects.Bold) == Effects.Bold ? _style.OutlineOffset * 1.25f: _style.OutlineOffset;
				AddChar(ch, adjustOffset, offX, pos, scale, outline, outline);
				AddChar(ch, new Vector2(adjustOffset.x, -adjustOffset.y), offX, pos, scale, outline, outline);
				AddChar(ch, new Vector2(-adjustOffset.x, adjustOffset.y), offX, pos, scale, outline, outline );
				AddChar(ch, new Vector2(-adjustOffset.x, -adjustOffset.y), offX, pos, scale, outline, outline );
			} else if ((_style.Effect & Effects.Shadow) == Effects.Shadow){
				Vector2 adjustOffset = (_style.Effect & Effects.Bold) == Effects.Bold ? _style.ShadowOffset * 1.25f: _style.ShadowOffset;
				AddChar(ch, new Vector2(adjustOffset.x, -adjustOffset.y), offX, pos, scale, shadow, shadow );
			}
			// Bold is faked by four copies of the glyph, nudged 0.25 units left, right, up and
			// down before scaling.
			if ((_style.Effect & Effects.Bold) == Effects.Bold) {
				Vector2 boldOffset = new Vector2(.25f, 0);
				AddChar(ch, new Vector2(boldOffset.x, boldOffset.y), offX, pos, scale, top, bottom );
				AddChar(ch, new Vector2(-boldOffset.x, boldOffset.y), offX, pos, scale, top, bottom );
				AddChar(ch, new Vector2(boldOffset.y, boldOffset.x), offX, pos, scale, top, bottom );
				AddChar(ch, new Vector2(boldOffset.y, -boldOffset.x), offX, pos, scale, top, bottom );
			} else {
				AddChar(ch, new Vector2(), offX, pos, scale, top, bottom );
			}

			// Example: advance 10 with both target scales at 1, superscript scale 0.5 and
			// Spacing.x 2 moves pos.x by 7.
			pos.x += ch.advance * _target.FontScale * _target.ShrinkedScale * scale + Spacing.x;
			pos.y = baseY;
			return pos;
		}

		/* Main parse function. Called when text has changed */

		public void Parse() {
			// Rebuilds _styls so it has one entry per character of the target text.
			var effect = Effects.None;

			// _initStyle is refreshed from the current target colour and effect settings with no
			// flags, so [c] falls back to plain text.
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
			var len = _target.text.Length;

			/* Reset and initialize all temporary collections */

			Array.Clear(_styls, 0, _styls.Length);
			// Cleared before resizing, so every slot, including those Array.Resize copies over,
			// starts null; Parse sets a slot only for characters it draws.
			Array.Resize(ref _styls, len);

			_style = GetStyle(effect);

			var allowedChars = 0;

			// Plain mode: every character gets the base style except '\n'. Newlines still count
			// toward the limit: with MaxCharCount 3, indices 0 to 2 are styled and the loop
			// returns at index 3.
			if (!mEncoding) {
				for (var i = 0; i < len; i++) {
					if (allowedChars++ == MaxCharCount) {
						return;
					}
					_styls[i] = _target.text[i] == '\n' ? null : _style;
				}
				return;
			}
			for (var i = 0; i < len; i++) {
				// In encoded mode only drawn characters count toward MaxCharCount; tag characters
				// do not.
				if (allowedChars == MaxCharCount) {
					break;
				}
				if (_target.text[i] == '[') {
					// An escaped "\[" hides the backslash and draws the bracket; the rest of that
					// tag is then read as plain text.
					var isEscape = i > 0 && _target.text[i - 1] == '\\';
					if (isEscape) {
						allowedChars++;
						_styls[i] = _style;
						_styls[i - 1] = null;
					} else {
						// If there is no closing ']', SliceToChar returns null and the '[' is
						// drawn as an ordinary character.
						var bbcode = SliceToChar(_target.text, ']', i + 1);
						if (!string.IsNullOrEmpty(bbcode) && DecodeBBCode(bbcode, ref effect)) {
							_style = GetStyle(effect);
							// bbLength is the index of ']'. For "[b]x" at i 0: the tag is "b" and
							// bbLength is 2, so slots 0 to 1 are nulled and ']' stays null from
							// the clear. The loop's increment then moves to index 3, where 'x'
							// gets the bold style.
							var bbLength = i + bbcode.Length + 1;
							SetRange(_styls, null, i, bbLength);
							i = bbLength;
						} else {
							// Regular bracket symbol
							allowedChars++;
							_styls[i] = _style;
						}
					}
				} else {
					allowedChars++;
					_styls[i] = _style;
				}
			}
			// Reached also when the character limit breaks the loop.
			ClearArays();
		}

		/* Draw character with offset */
		private void AddChar(CharacterInfo ch, Vector2 offset, float shift, Vector2 pos, float supScale, Color32 colorTop, Color32 colorBottom) {
			// Appends one quad (four UVs, colours and vertices) at the geometry's current size.
			// The buffer arrays are fetched only after CheckBufferSize.
			_target.CheckBufferSize();

			float minXf, maxXf, minYf, maxYf;

			var uvBuffer = _target.geometry.uvs.buffer;
			var colBuffer = _target.geometry.cols.buffer;
			var vertsBuffer = _target.geometry.verts.buffer;

			var startIndex = _target.geometry.uvs.size;

			var index = startIndex;

			Vector2 v;

			/* Texture mapping */
			if (ch.flipped) {
				minXf = ch.uv.xMin;
				maxXf = ch.uv.xMax;
				maxYf = ch.uv.yMax;
				minYf = ch.uv.yMin;

				v.x = maxXf;
				v.y = minYf;
				uvBuffer[index++] = v;

				v.x = minXf;
				v.y = minYf;
				uvBuffer[index++] = v;

				v.x = minXf;
				v.y = maxYf;
				uvBuffer[index++] = v;

				v.x = maxXf;
				v.y = maxYf;
				uvBuffer[index] = v;
				
			} else {
				minXf = ch.uv.xMin;
				maxXf = ch.uv.xMax;
				minYf = ch.uv.yMin;
				maxYf = ch.uv.yMax;

				v.x = minXf;
				v.y = maxYf;
				uvBuffer[index++] = v;

				v.x = minXf;
				v.y = minYf;
				uvBuffer[index++] = v;

				v.x = maxXf;
				v.y = minYf;
				uvBuffer[index++] = v;

				v.x = maxXf;
				v.y = maxYf;
				uvBuffer[index] = v;
			}
			// Reset so colours and vertices fill the same four slots as the UVs. Slots 0 and 3 are
			// the top corners, so colorTop and colorBottom form a vertical gradient.
			index = startIndex;

			/* Colors */
			colBuffer[index++] = colorTop;
			colBuffer[index++] = colorBottom;
			colBuffer[index++] = colorBottom;
			colBuffer[index] = colorTop;

			// Shift and offset take the same font and shrink scale as the glyph metrics, but not
			// the superscript scale.
			shift *= _target.FontScale * _target.ShrinkedScale;
			offset *= _target.FontScale * _target.ShrinkedScale;

			/* Quad vertexes positions */

			var snapSclae = _target.FontScale * _target.ShrinkedScale * supScale;

			minXf = snapSclae * ch.minX + pos.x + offset.x;
			maxXf = snapSclae * ch.maxX + pos.x + offset.x;
			// pos.y is subtracted, so lowering pos.y raises the quad; this is how superscript goes
			// up.
			minYf = snapSclae * ch.minY - pos.y + offset.y;
			maxYf = snapSclae * ch.maxY - pos.y + offset.y;

			var p = new Vector3(minXf + shift, maxYf, 0f);
			index = startIndex;
			vertsBuffer[index++] = p;

			p.x = minXf - shift;
			p.y = minYf;
			vertsBuffer[index++] = p;

			p.x = maxXf - shift;
			p.y = minYf;
			vertsBuffer[index++] = p;

			p.x = maxXf + shift;
			p.y = maxYf;
			vertsBuffer[index] = p;

			// index +1, because we loop over each element and index was initialised with startIndex
			_target.geometry.uvs.size = index+1;
			_target.geometry.cols.size = index+1;
			_target.geometry.verts.size = index+1;
		}

		/* Decode bb tag to the style parameters */

		private bool DecodeBBCode(string bbcode, ref Effects effect) {
			// Spaces are removed only to read the tag name; the parameters are split from the
			// unmodified text. Returning false leaves the tag drawn as literal text.
			var t = bbcode.Replace(" ", string.Empty);
			if (t.Contains("#")) {
				_parameters = bbcode.Split('#');
				t = _parameters[0];
			} else if (_parameters != null) {
				// With no '#', the old parameters are nulled in place, so GetParameter yields null
				// and any tag that needs parameters is rejected.
				Array.Clear(_parameters, 0, _parameters.Length);
			}
			Color32 clr;

			// A tag that decodes as a colour is handled before the named tags and pushes a colour.
			if (DecodeColor(t, out clr)) {
				_colors.Add(clr);
				effect |= Effects.Color;
				return true;
			}

			switch (t) {
				case "b":
					effect |= Effects.Bold;
					return true;
				case "i":
					effect |= Effects.Italic;
					return true;
				// Outline form: [o#colour#x#y]. Nothing is pushed unless all three parameters
				// parse, and shadow is cleared because Print draws only one of the two.
				case "o":
					Color32 oClr ;
					Vector2 oVector = new Vector2();
					if (!DecodeColor(GetParameter(1), out oClr)) { return false; }
					if (!float.TryParse(GetParameter(2), out oVector.x)) { return false; }
					if (!float.TryParse(GetParameter(3), out oVector.y)) { return false; }

					_outlineColors.Add(oClr);
					_outlineOffsets.Add(oVector);
					effect |= Effects.Outline;
					effect &= ~Effects.Shadow;
					return true;
				case "s":
					Color32 sClr ;
					Vector2 sVector = new Vector2();
					if (!DecodeColor(GetParameter(1), out sClr)) { return false; }
					if (!float.TryParse(GetParameter(2), out sVector.x)) { return false; }
					if (!float.TryParse(GetParameter(3), out sVector.y)) { return false; }

					_shadowColors.Add(sClr);
					_shadowOffsets.Add(sVector);
					effect |= Effects.Shadow;
					effect &= ~Effects.Outline;
					return true;
				// Only one level is saved: a second [c] overwrites _cachedEffect before the first
				// [/c] restores it.
				case "c":
					_cachedEffect = effect;
					effect = Effects.Init;
					return true;
				case "sup":
					effect |= Effects.Sup;
					return true;
				case "/b":
					effect &= ~Effects.Bold;
					return true;
				case "/i":
					effect &= ~Effects.Italic;
					return true;
				case "/o":
					RemoveLast(_outlineColors);
					RemoveLast(_outlineOffsets);
					effect &= ~Effects.Outline;
					return true;
				case "/s":
					effect &= ~Effects.Shadow;
					return true;
				// Pops the latest colour, so GetStyle falls back to the previous one, or to the
				// target's colour when the stack is empty.
				case "-":
					RemoveLast(_colors);
					effect &= ~Effects.Color;
					return true;
				case "/c":
					effect = _cachedEffect;
					effect &= ~Effects.Init;
					return true;
				case "/sup":
					effect &= ~Effects.Sup;
					return true;
				default:
					return false;
			}
		}

		public int MaxCharCount {
			// Zero means unlimited. The setter re-parses and reserves because the number of drawn
			// characters can change.
			get { return mMaxCharCount == 0 ? int.MaxValue : mMaxCharCount; }
			set {
				if (mMaxCharCount != value) {
					mMaxCharCount = value;
					Parse();
					_target.Reserve();
					_target.MarkAsChanged();
				}
			}
		}

		/* Create new style with passed effects */

		private Style GetStyle(Effects effect) {
			// Builds a new Style from the top of each stack, falling back to the target colour,
			// mEffectColor and mEffectDistance. After "[c][b]" the effect is Init|Bold, which is
			// not exactly Init, so a new style is built.
			if (effect == Effects.Init) {
				return _initStyle;
			}
			var style = new Style {
				Effect = effect,
				Color = _colors.Count > 0 ? _colors.Last() : (Color32) _target.color,
				OutlineColor = _outlineColors.Count > 0 ? _outlineColors.Last() : mEffectColor,
				OutlineOffset = _outlineOffsets.Count > 0 ? _outlineOffsets.Last() : mEffectDistance,
				ShadowColor = _shadowColors.Count > 0 ? _shadowColors.Last() : mEffectColor,
				ShadowOffset = _shadowOffsets.Count > 0 ? _shadowOffsets.Last() : mEffectDistance
			};
			return style;
		}

		/// <summary>
		/// Example: Outline|Bold gives 4 + 4 = 8 quads; a plain character gives 1.
		/// </summary>
		private int MeshesPerChar(Effects effect) {
			var meshes = 0;
			if ((effect & Effects.Outline) == Effects.Outline) {
				meshes += 4;
			}
			if ((effect & Effects.Shadow) == Effects.Shadow) {
				meshes += 1;
			}
			if ((effect & Effects.Bold) == Effects.Bold) {
				meshes += 4;
			} else {
				meshes += 1;
			}
			return meshes;
		}

		/// <summary>
		/// Gives ellipsis characters the style of the last drawn character, or a default Style when
		/// none is drawn.
		/// </summary>
		private Style FindOrCreateStyle() {
			for (int i = _styls.Length - 1; i > -1; i--) {
				if (_styls[i] != null) { return _styls[i]; }
			}
			return new Style();
		}

		private void SetRange(Style[] list, Style value, int start, int end) {
			// end is exclusive.
			for (int i = start; i < end; i++) {
				list[i] = value;
			}
		}

		private void OnDestroy() {
			if (_target != null) {
				_target.RemoveEffectComponent();
			}
		}

		private string GetParameter(int index) {
			// Index 0 holds the tag name, so real parameters start at 1; a missing index returns
			// null.
			return _parameters != null && _parameters.Length > index ? _parameters[index] : null;
		}

		private string SliceToChar(string text, char ch, int start) {
			// Returns the text from start up to, but not including, ch, or null if ch is absent.
			// For "[b]x" with start 1 it returns "b"; for "[]" it returns an empty string, which
			// Parse treats as a plain bracket.
			var index = text.IndexOf(ch, start);
			index -= start;
			return index < 0 ? null : text.Substring(start, index);
		}
	}
}
