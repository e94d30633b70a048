/*
 * Keeps a widget's aspect ratio in step with the sprite it shows, for the base sizing logic.
 * FindTarget picks the widget, caches its UISprite and seeds OriginalRatio from the widget's
 * current size. TargetOnChange recomputes that ratio only when the sprite name has changed, then
 * calls ParentChanged. Awake can fall back to the target's parent widget as Parent.
 */
namespace Assets.Views.Base.Common.UI {
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// コントロール対象の UISprite のサイズ設定を行います.
    /// </summary>
    public class SpriteSizeController : WidgetSizeController {
        /// <summary>
        /// 自身の子要素を対象に設定するかどうかを設定または取得します.
        /// </summary>
        public bool UseChildAsTarget;

        /// <summary>
        /// 親オブジェクトを親サイズのコントローラーに設定するかどうかを設定または取得します.
        /// </summary>
        public bool UseParentObject;

        /// <summary>
        /// 画像設定変更監視対象の UISprite を保持します.
        /// </summary>
        private UISprite _receiver;

        /// <summary>
        /// 画像設定変更監視対象の UISprite に設定されていた画像を保持します.
        /// </summary>
        private string _prevSpriteName;

        /// <summary>
        /// スクリプトのインスタンスがロードされたときに呼び出されます.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            // Parent is filled only when none is assigned, the option is on, and a target with a
            // transform parent exists.
            if (Parent == null && UseParentObject && Target != null && Target.transform.parent != null) {
                Parent = Target.transform.parent.GetComponent<UIWidget>();
            }
        }

        /// <summary>
        /// コントロール対象となる UIWidget を検索して返します.
        /// </summary>
        /// <returns>コントロール対象となる UIWidget. 対象が見つからなかった場合は null.</returns>
        protected override UIWidget FindTarget() {
            UIWidget widget = this.GetTargetWidget();

            if (widget == null) {
                return null;
            }

            this._receiver = widget.GetComponent<UISprite>();
            // Float division, so a 200 by 100 widget gives 2.0 rather than an integer result.
            this.OriginalRatio = (float)widget.width / widget.height;
		
            return widget;
        }

        /// <summary>
        /// コントロール対象となる UIWidget を取得します.
        /// </summary>
        private UIWidget GetTargetWidget() {
            if (this.transform == null || this.gameObject == null) {
                return null;
            }

            if (!this.UseChildAsTarget) {
                return this.transform.GetComponent<UIWidget>();
            }

            UIWidget[] widgets =
                this.transform.GetComponentsInChildren<UIWidget>();

            // GetComponentsInChildren also returns widgets on this object, so those are skipped
            // and the first widget on another object wins.
            return widgets == null
                ? null
                : widgets.FirstOrDefault(w =>
                    w.gameObject.GetInstanceID() != this.gameObject.GetInstanceID());
        }

        /// <summary>
        /// ターゲットに設定した UIWidget のサイズが変更されたときに呼び出されます.
        /// </summary>
        protected override void TargetOnChange() {
            // On the first call the stored name is null, so any non-null sprite name triggers a
            // recompute.
            if (this._receiver != null && this._prevSpriteName != this._receiver.spriteName) {
                UISpriteData sprite = this._receiver.GetAtlasSprite();
                this._prevSpriteName = this._receiver.spriteName;
			
                if (sprite != null) {
                    // Padding counts toward the size: width 100 with padding 2 and 2 over height
                    // 50 with no padding gives 104 / 50 = 2.08.
                    this.OriginalRatio = (float)(sprite.width + sprite.paddingLeft + sprite.paddingRight) /
                        (float)(sprite.height + sprite.paddingBottom + sprite.paddingTop);
                } else {
                    this.OriginalRatio = 1.0f;
                }
            }
			
            // Runs on every change, even when the ratio was left as it was.
            this.ParentChanged();
        }
    }
}
