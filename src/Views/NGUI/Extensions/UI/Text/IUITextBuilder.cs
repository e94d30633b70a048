/*
 * Lays out text character by character. Settings cover the maximum line count, spacing, encoding,
 * and an effect's distance, color and style. Print places one character at a position and returns
 * a Vector2. Other members parse, recolor styles, check width and height limits, count meshes per
 * character and printed characters, and apply a size limit.
 */
using UnityEngine;


namespace Assets.Views.NGUI.Extensions.UI.Text {
    public interface IUITextBuilder {
        int   MaxLineCount  { get; set; }
        Vector2 Spacing     { get; set; }
        bool Encoding       { get; set; }
        Vector2 EffectDistance  { get; set; }
        Color32 EffectColor     { get; set; }
        UITextEffect.FontEffect EffectStyle { get; set; }
        Vector2 Print(CharacterInfo chInfo, int index, Vector2 pos, bool isEllipsisis);
        void    Parse();
        void    ChangeStylesColor(Color value);
        bool    ChekMaxWidth(float width);
        bool    ChekMaxHeight(float height);
        int     MeshesPerChar(int index, bool findCloses);
        int     PrintedChars();
        void    SizeLimit();
        bool    IsPrintedChar(int index);
    }
}
