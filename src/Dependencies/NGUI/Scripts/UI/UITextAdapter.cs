/*
 * Exposes label-style text settings as overridable virtual auto-properties on a widget. The color
 * getter returns the stored mColor, while the setter goes through the base widget's color setter.
 */
using UnityEngine;
using Font = UnityEngine.Font;

namespace Assets.Dependencies.NGUI.Scripts.UI {
	public class UITextAdapter : UIWidget {
		/* UILabel */
		public virtual int fontSize {
			get;
			set;
		}

		public virtual Color effectColor {
			get;
			set;
		}

		public virtual string text {
			get;
			set;
		}

		public virtual bool supportEncoding {
			get;
			set;
		}

		public virtual Vector2 effectDistance {
			get;
			set;
		}

		public virtual UILabel.Effect effectStyle {
			get;
			set;
		}

		/* UIWidget */

		public override Color color {
			get {
				return mColor;
			}
			set {
				base.color = value;
			}
		}
	}
}
