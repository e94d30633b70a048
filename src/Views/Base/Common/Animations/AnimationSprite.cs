/*
 * Plays frame-by-frame animations from an atlas as a UI widget, drawing the same frame index of
 * several equal-length animations onto one quad. Animations are registered by name, each with a
 * group id, and a group marked random is shown or hidden as a whole when a random set is rolled.
 * OnUpdate advances one shared frame index by elapsed time, after an optional random start delay,
 * and marks the widget changed. OnFill then draws that frame from every enabled animation, setting
 * the current drawing frame that the size properties read for padding. ResetFrame re-resolves
 * animation references from the atlas and runs after most list changes.
 */
namespace Assets.Views.Base.Common.Animations
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using UnityEngine;

	using Assets.Views.Base.Common.Misc;
	using Assets.Views.Base.Common.Misc.Attributes;

	public class AnimationSprite: UIBasicSprite
	{
		#region Serializable typedefs

		/// <summary>
		/// List entry whose name ResetFrame resolves into ReferencedAnimation; CurrentlyDisabled is
		/// set by ApplyRandomSet and makes OnFill skip the entry.
		/// </summary>
		[Serializable]
		public class AnimationWithGroup
		{
			public string Name;
			public bool CurrentlyDisabled;
			public int GroupId;

			public Animation ReferencedAnimation { get; set; }
		}

		[Serializable]
		public class GroupSettings
		{
			public int Id;
			public bool Random;

			/// <summary>
			/// Copies only the Random flag, so the group keeps its own Id.
			/// </summary>
			public void CopySettings(GroupSettings other)
			{
				Random = other.Random;
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// Editing this in the inspector calls ResetFrame, which recomputes the seconds per frame
		/// from it.
		/// </summary>
		[ObservableProperty(EditedCallbackName = "ResetFrame")]
		public int FramesPerSecond = 30;
		public bool Loop = true;
		public bool AutoStart = true;
		public bool SetOriginalDimensions = true;

		[SerializeField]
		[HideInInspector]
		private AnimationAtlas _atlas;

		// Animation sets
		public List<AnimationWithGroup> AnimationsNames;

		// Groups can have random setting
		public List<GroupSettings> Groups;

		/// <summary>
		/// Upper bound in seconds for the random wait before playback; ResetPlayDelay picks a value
		/// between zero and this bound.
		/// </summary>
		public float MaxRandomStartDelay;
		public bool ApplyDelayOnEachLoop;

		/// <summary>
		/// Frame count that every registered animation must share; the first AddAnimation sets it,
		/// and it returns to 0 when the list empties.
		/// </summary>
		[SerializeField]
		private int _framesCount;

		/// <summary>
		/// Seconds per frame, 1 / FramesPerSecond; at 30 fps this is about 0.033.
		/// </summary>
		private float _frameRate;

		private bool _running;
		private int _currentFrameIndex;
		/// <summary>
		/// Non-null only inside the OnFill loop, so the padding terms in minWidth, minHeight and
		/// drawingDimensions apply only when they are read during that loop.
		/// </summary>
		private SpriteFrame _currentDrawingFrame;
		private float _lastChangedTime;
		private float _playDelay;

		#endregion

		#region Properties

		public override Material material
		{
			get { return _atlas == null ? null : _atlas.SpriteMaterial; }
		}

		public AnimationAtlas Atlas
		{
			get { return _atlas; }
			set
			{
				// Assigning the same atlas returns here, so the registered animations survive.
				if (_atlas == value)
				{
					return;
				}
				_atlas = value;
				// The list is created first so that ClearAnimations below has something to clear;
				// any change of atlas removes every registered animation.
				if (value != null && AnimationsNames == null)
				{
					AnimationsNames = new List<AnimationWithGroup>();
				}
				ClearAnimations();
			}
		}

		public bool CanPlay
		{
			get { return _atlas != null && AnimationsNames != null && AnimationsNames.Count > 0; }
		}

		public int FramesCount
		{
			get { return _framesCount; }
		}

		/// <summary>
		/// The amount of pixels per unit.
		/// </summary>
		public override float pixelSize
		{
			get
			{
				return _atlas == null ? 1f : _atlas.PixelSize;
			}
		}

		public override bool premultipliedAlpha
		{
			get
			{
				return _atlas != null && _atlas.PremultipliedAlpha;
			}
		}

		/// <summary>
		/// Minimum allowed width for this widget.
		/// </summary>
		public override int minWidth
		{
			get
			{
				// For sliced or advanced types, the minimum is the scaled left and right border
				// plus the frame padding, rounded up to an even number: a border of 5+4 at pixel
				// size 1 with padding 2+0 gives 11, returned as 12 unless the base minimum is
				// larger.
				if (type == Type.Sliced || type == Type.Advanced)
				{
					Vector4 scaledBorder = border * pixelSize;
					int min = Mathf.RoundToInt(scaledBorder.x + scaledBorder.z);
					if (CanPlay && _currentDrawingFrame != null)
					{
						min += _currentDrawingFrame.PaddingLeft + _currentDrawingFrame.PaddingRight;
					}
					return Mathf.Max(base.minWidth, (min & 1) == 1 ? min + 1 : min);
				}
				return base.minWidth;
			}
		}

		/// <summary>
		/// Minimum allowed height for this widget.
		/// </summary>
		public override int minHeight
		{
			get
			{
				// Same rule vertically, using the bottom and top border and padding.
				if (type == Type.Sliced || type == Type.Advanced)
				{
					Vector4 scaledBorder = border * pixelSize;
					int min = Mathf.RoundToInt(scaledBorder.y + scaledBorder.w);
					if (CanPlay && _currentDrawingFrame != null)
					{
						min += _currentDrawingFrame.PaddingBottom + _currentDrawingFrame.PaddingTop;
					}
					return Mathf.Max(base.minHeight, (min & 1) == 1 ? min + 1 : min);
				}
				return base.minHeight;
			}
		}

		/// <summary>
		/// Local drawing dimensions of the current frame.
		/// x = left, y = bottom, z = right, w = top.
		/// </summary>
		public override Vector4 drawingDimensions
		{
			get
			{
				Vector2 pivotOffset = this.pivotOffset;
				// Calculating pivoted quad x y coords
				var quadLeft = -pivotOffset.x * mWidth;
				var quadTop = -pivotOffset.y * mHeight;
				var quadRight = quadLeft + mWidth;
				var quadBottom = quadTop + mHeight;
				if (CanPlay && _currentDrawingFrame != null)
				{
					// Added spritesheet margin
					int marginLeft = _currentDrawingFrame.PaddingLeft;
					int marginBottom = _currentDrawingFrame.PaddingBottom;
					int marginRight = _currentDrawingFrame.PaddingRight;
					int marginTop = _currentDrawingFrame.PaddingTop;

					// The frame plus its padding forms a virtual canvas that is scaled to fill the
					// widget: a frame 60 wide with padding 10+10 gives 80, and a widget 160 wide
					// gives qsx = 2, so each side moves in by 20 and 120 units are drawn.
					var vp_width = _currentDrawingFrame.Width + marginLeft + marginRight;
					var vp_height = _currentDrawingFrame.Height + marginBottom + marginTop;

					float qsx = 1; // unit pixel per spritesheet pixel for x
					float qsy = 1; // unit pixel per spritesheet pixel for y
					if (vp_width > 0 && vp_height > 0) // We could actually use any invalid size checker here, but multiframe mode could generate width = 0, height = 0 virtual canvas
					{
						// Adding padding on the canvas for the margin if margin % 2 = 1 to get the same border (x*2 - x*2)
						if ((vp_width & 1) != 0) marginRight++;
						if ((vp_height & 1) != 0) marginTop++;
						// Quad scale
						qsx = (float)mWidth / vp_width;
						qsy = (float)mHeight / vp_height;
					}

					// Apply spritesheet margin scaled according to ratio between spritesheet size vs quad size.
					quadLeft += marginLeft * qsx;
					quadRight -= marginRight * qsx;
					quadTop += marginBottom * qsy;
					quadBottom -= marginTop * qsy;
				}

				Vector4 borderVector = _atlas != null ? (border * pixelSize) : Vector4.zero;
				float borderH = borderVector.x + borderVector.z;
				float borderV = borderVector.y + borderVector.w;

				// mDrawRegion fractions interpolate between the quad edges with the border
				// reserved; a draw region of (0,0,1,1) returns the padded quad edges unchanged.
				float dimensionVectorX = Mathf.Lerp(quadLeft, quadRight - borderH, mDrawRegion.x);
				float dimensionVectorY = Mathf.Lerp(quadTop, quadBottom - borderV, mDrawRegion.y);
				float dimensionVectorZ = Mathf.Lerp(quadLeft + borderH, quadRight, mDrawRegion.z);
				float dimensionVectorW = Mathf.Lerp(quadTop + borderV, quadBottom, mDrawRegion.w);

				return new Vector4(dimensionVectorX, dimensionVectorY, dimensionVectorZ, dimensionVectorW);
			}
		}

		#endregion

		#region Methods

		#region Animations logic

		public void AddAnimation(string aName, int groupId)
		{
			if (_atlas == null)
			{
				return;
			}

			// The overload ignores a null animation, so an unknown name adds nothing.
			AddAnimation(_atlas.GetAnimation(aName), groupId);
		}

		public void AddAnimation(Animation a, int groupId)
		{
			if (a == null || string.IsNullOrEmpty(a.Name))
			{
				return;
			}

			if (AnimationsNames == null)
			{
				AnimationsNames = new List<AnimationWithGroup>();
			}

			// If the first animation has 12 frames, adding a 10-frame one throws; adding the same
			// name twice creates two entries.
			if (AnimationsNames.Count == 0)
			{
				_framesCount = a.Frames.Count;
			}
			else if (_framesCount != a.Frames.Count)
			{
				throw new InvalidOperationException(
					string.Format("Cannot add animations with different frames count.\r\n" +
					              "Original frameRate = {0}, target animation's frameRate = {1}", _framesCount, a.Frames.Count));
			}

			AnimationsNames.Add(new AnimationWithGroup() { Name = a.Name, GroupId = groupId });
			// Sorting also calls ResetFrame, which resolves references and may resize the widget
			// to the first animation's source size.
			SortByName();

			NGUITools.SetDirty(this);
		}

		public void RemoveAnimation(string aName)
		{
			if (string.IsNullOrEmpty(aName) || _atlas == null)
			{
				return;
			}
			// Removes only the first entry with a matching name.
			var rem = AnimationsNames.FirstOrDefault(an => an.Name == aName);
			if (rem != null)
			{
				AnimationsNames.Remove(rem);
			}
			// Reset frames count if noone animation left
			if (!CanPlay)
			{
				// The atlas is known to be non-null here, so CanPlay is false only when the list
				// is empty.
				_framesCount = 0;
			}
			NGUITools.SetDirty(this);
			ResetFrame();
		}

		public void ClearAnimations()
		{
			AnimationsNames.Clear();
			_framesCount = 0;

			NGUITools.SetDirty(this);
			ResetFrame();
		}

		public void SortByName()
		{
			AnimationsNames.Sort((a1, a2) =>
			{
				// Ordinal comparison puts uppercase first, so "Walk" sorts before "idle"; entries
				// with equal names are ordered by group id.
				var result = string.CompareOrdinal(a1.Name, a2.Name);
				return result != 0 ? result : a1.GroupId.CompareTo(a2.GroupId);
			});

			ResetFrame();
		}

		// All controls for groups are here
		public void UpdateGroups()
		{
			// Clear if cannot play
			if (!CanPlay)
			{
				// With no atlas or no animations, the whole group list is dropped.
				Groups = null;
				return;
			}
			// Creating group if no exists
			if (Groups == null)
			{
				Groups = new List<GroupSettings>();
			}
			// Removing groups and settings without animations
			else
			{
				// Groups that no animation references are removed, while existing groups keep
				// their Random setting; groups that are still missing are then added with default
				// settings and sorted by Id.
				Groups.RemoveAll(g => AnimationsNames.All(a => a.GroupId != g.Id));
			}

			// If any animation for this group no exist, add it
			foreach (var a in AnimationsNames)
			{
				var oneOrDefault = Groups.Find(g => g.Id == a.GroupId);
				if (oneOrDefault == null)
				{
					oneOrDefault = new GroupSettings() { Id = a.GroupId };
					Groups.Add(oneOrDefault);
				}
			}

			Groups.Sort((g1, g2) => g1.Id.CompareTo(g2.Id));
		}

		/// <summary>
		/// Re-enables every animation, then rolls once per random group and applies that result to
		/// all of the group's animations; non-random groups stay enabled.
		/// </summary>
		public void ApplyRandomSet()
		{
			// Yes, this should be done once and updated manually or OnValidate, but _let it be_
			if (!CanPlay)
			{
				return;
			}
			if (Groups == null)
			{
				UpdateGroups();
			}
			// Cancel any previous enters
			foreach (var a in AnimationsNames)
			{
				a.CurrentlyDisabled = false;
			}

			if (Groups == null)
			{
				return;
			}

			foreach (var g in Groups)
			{
				var enabled = true;
				var animationsInGroup = AnimationsNames.Where(a => a.GroupId == g.Id);
				if (g.Random)
				{
					// Random.value * 3 truncates to 0, 1 or 2 (3 only when the value is exactly
					// 1); 0 and 2 enable the group, about a two-in-three chance.
					enabled = (int)(UnityEngine.Random.value * 3) % 2 == 0;
				}
				foreach (var animation in animationsInGroup)
				{
					animation.CurrentlyDisabled = !enabled;
				}
			}
		}

		#endregion

		#region Animation controls

		[ContextMenu("Start Animation")]
		public void StartAnimation()
		{
			// Throws rather than doing nothing; OnStart checks CanPlay before calling.
			if (_framesCount == 0 || !CanPlay)
			{
				throw new InvalidOperationException("Cannot play animation in empty AnimationSprite");
			}
			_running = true;
			ResetPlayDelay();
			ResetFrame();
		}

		[ContextMenu("Stop Animation")]
		public void StopAnimation()
		{
			_running = false;
			ResetFrame();
		}

		private void ResetPlayDelay()
		{
			// With MaxRandomStartDelay = 2, the delay falls between 0 and 2 seconds.
			_playDelay = UnityEngine.Random.value * MaxRandomStartDelay;
		}

		private void ResetFrame()
		{
			// Needs an atlas; references are looked up again on each reset, so changes in the
			// atlas take effect.
			foreach (var names in AnimationsNames)
			{
				names.ReferencedAnimation = _atlas.GetAnimation(names.Name);
			}
			_frameRate = 1f / FramesPerSecond;
			// Forced, so the index goes to 0 and mChanged is raised even if the index is already
			// 0.
			UpdateFrame(0, true);
			if (!SetOriginalDimensions || !CanPlay)
			{
				return;
			}
			// Sizes the widget to the source size of the first frame of the first listed
			// animation, which is the ordinal-first name after sorting.
			var animation = AnimationsNames[0].ReferencedAnimation;
			if (animation == null || animation.Frames.Count == 0)
			{
				return;
			}
			var sourceSize = animation.Frames[0].SourceSize;
			SetDimensions(sourceSize.Width, sourceSize.Height);
		}

		private void UpdateFrame(int index, bool force)
		{
			if (!force && index == _currentFrameIndex)
			{
				return;
			}
			// Indices outside this range fall back to 0.
			if (index < 0 || index > _framesCount)
			{
				index = 0;
			}
			_currentFrameIndex = index;
			mChanged = true;
		}

		protected override void OnStart()
		{
			base.OnStart();
			// Auto-start is skipped if the animation is already running; the random set is rolled
			// before playback begins.
			if (!_running && AutoStart && CanPlay)
			{
				ApplyRandomSet();
				StartAnimation();
			}
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			if (!CanPlay || !_running)
			{
				_lastChangedTime = 0f;
				return;
			}
			// While the delay is positive no frame time accumulates; any overshoot below zero is
			// discarded by zeroing.
			if (_playDelay > 0f)
			{
				_playDelay -= Time.deltaTime;
				return;
			}
			_playDelay = 0f;

			_lastChangedTime += Time.deltaTime;
			// At most one frame advances per update, and leftover time is dropped: at 30 fps, a
			// 0.05 s update advances once and loses 0.017 s.
			if (_lastChangedTime >= _frameRate)
			{
				var next = 0;
				// After the last frame the index wraps to 0, and a non-looping animation stops
				// only after that wrap, so it rests on frame 0.
				if (_currentFrameIndex == _framesCount - 1)
				{
					if (!Loop)
					{
						_running = false;
					}
					else if (ApplyDelayOnEachLoop)
					{
						ResetPlayDelay();
					}
					next = 0;
				}
				else
				{
					next = _currentFrameIndex + 1;
				}

				_lastChangedTime = 0f;
				UpdateFrame(next, false);
			}
		}

		#endregion

		// Fill mesh
		public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
		{
			if (!CanPlay)
			{
				return;
			}
			var texture = mainTexture;
			if (texture == null)
			{
				return;
			}

			// Each enabled animation appends its own quad with the same geometry, in list order.
			for (var i = 0; i < AnimationsNames.Count; i++)
			{
				var animationName = AnimationsNames[i];
				if (animationName.CurrentlyDisabled)
				{
					continue;
				}
				var animation = animationName.ReferencedAnimation;
				if (animation == null || animation.Frames.Count == 0)
				{
					continue;
				}
				// AddAnimation ensures each registered animation has _framesCount frames, so the
				// shared index fits every one of them.
				_currentDrawingFrame = animation.Frames[_currentFrameIndex];

				var uvcoords = new Rect(_currentDrawingFrame.X, _currentDrawingFrame.Y, _currentDrawingFrame.Width, _currentDrawingFrame.Height);
				// Turns the frame's pixel rectangle into normalised texture coordinates of the
				// atlas texture.
				uvcoords = NGUIMath.ConvertToTexCoords(uvcoords, texture.width, texture.height);

				Fill(verts, uvs, cols, uvcoords, uvcoords);
			}
			// Cleared so that the size properties ignore padding outside the fill.
			_currentDrawingFrame = null;
		}

		#endregion
	}
}
