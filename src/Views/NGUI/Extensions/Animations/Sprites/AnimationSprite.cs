/*
 * Draws several frame animations from one atlas as stacked quads on a single NGUI sprite, all
 * stepping through one shared frame index. Animations are registered by name with a group id, and
 * the first one added fixes the frame count that every later one must match. ResetFrame looks each
 * name up again in the atlas, rewinds to frame 0 and can resize the widget to the first frame's
 * source size. OnUpdate advances the index on a timer after an optional random delay, and OnFill
 * emits one quad per enabled animation. ApplyRandomSet uses the per-group settings to decide which
 * animations are hidden for a run.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming
// ReSharper disable ConvertToAutoProperty
// ReSharper disable ConvertPropertyToExpressionBody
namespace Assets.Views.NGUI.Extensions.Animations.Sprites
{
	/// <summary>
	/// Sprite that plays frame animations taken from an AnimationAtlas.
	/// </summary>
	public class AnimationSprite : UIBasicSprite
	{
		#region Private serializable fields

		/// <summary>
		/// Serialized but hidden from the inspector; assign it through Atlas so that the registered
		/// animations are cleared.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		private AnimationAtlas _atlas;

		/// <summary>
		/// Frames count shared by all added animations.
		/// </summary>
		[SerializeField]
		private int _framesCount;

		#endregion
		#region Public properties with explicit private fields

		/// <summary>
		/// Names of the animations to use for our sprite.
		/// </summary>
		public List<AnimationWithGroup> AnimationsNames;

		/// <summary>
		/// Settings for the groups.
		/// </summary>
		public List<GroupSettings> Groups;

		/// <summary>
		/// A little bit of delay before the animation is started.
		/// </summary>
		public float MaxRandomStartDelay;

		/// <summary>
		/// Whether to apply random delay on each loop
		/// </summary>
		public bool ApplyDelayOnEachLoop;

		#endregion
		#region Null-ed fields

		/// <summary>
		/// Seconds per frame, computed by ResetFrame as 1 / FramesPerSecond; 30 fps gives about
		/// 0.0333.
		/// </summary>
		private float _frameRate;
		private bool _running;
		/// <summary>
		/// One index shared by all animations; this works because every animation has exactly
		/// _framesCount frames.
		/// </summary>
		private int _currentFrameIndex;

		/// <summary>
		/// Set only inside the OnFill loop to the frame being emitted; minWidth, minHeight and
		/// drawingDimensions add its padding only while it is set.
		/// </summary>
		private SpriteFrame _currentDrawingFrame;

		/// <summary>
		/// Seconds accumulated since the last frame step; it is zeroed on each step and while the
		/// sprite is not playing.
		/// </summary>
		private float _lastChangedTime;

		/// <summary>
		/// Remaining delay in seconds; OnUpdate holds the current frame until it reaches zero or
		/// below.
		/// </summary>
		private float _playDelay;

		#endregion

		#region Observable fields

		/// <summary>
		/// How many frames per second to show.
		/// </summary>
		[ObservableProperty(EditedCallbackName = "ResetFrame")]
		public int FramesPerSecond = 30;

		/// <summary>
		/// Whether to loop endlessly the animation.
		/// </summary>
		public bool Loop = true;

		/// <summary>
		/// Whether to play the animation automatically.
		/// </summary>
		public bool AutoStart = true;

		/// <summary>
		/// When true, ResetFrame sizes the widget to the source size of frame 0 of the first
		/// animation in sorted order.
		/// </summary>
		public bool SetOriginalDimensions = true;

		#endregion

		/// <summary>
		/// Atlas to use.
		/// </summary>
		public AnimationAtlas Atlas
		{
			get { return _atlas; }
			set
			{
				// Assigning the same atlas does nothing; any other atlas, including null, drops
				// all registered animations, because their names were looked up in the old atlas.
				if (_atlas == value)
					return;
				_atlas = value;
				if (value != null && AnimationsNames == null)
					AnimationsNames = new List<AnimationWithGroup>();
				ClearAnimations();
			}
		}

		/// <summary>
		/// Whether current animation can be played.
		/// </summary>
		public bool CanPlay { get { return _atlas != null && AnimationsNames != null && AnimationsNames.Count > 0; } }

		/// <summary>
		/// Frames count of my own animations.
		/// </summary>
		public int FramesCount
		{
			get { return _framesCount; }
		}

		public override Material material
		{
			get { return _atlas != null ? _atlas.SpriteMaterial : null; }
		}

		#region Pixel size and related settings calculations

		public override float pixelSize
		{
			get { return _atlas == null ? 1 : _atlas.PixelSize; }
		}

		public override bool premultipliedAlpha
		{
			get { return _atlas != null && _atlas.PremultipliedAlpha; }
		}

		public override int minWidth
		{
			get
			{
				if (type != Type.Sliced && type != Type.Advanced)
					return base.minWidth;

				Vector4 b = border * pixelSize;
				// Border plus the current frame's padding, rounded up to an even number: borders
				// of 3 and 4 with no frame give 7, so 8 is returned unless base.minWidth is
				// larger.
				int min = Mathf.RoundToInt(b.x + b.z);
				if (CanPlay && _currentDrawingFrame != null)
					min += _currentDrawingFrame.PaddingLeft + _currentDrawingFrame.PaddingRight;
				return Mathf.Max(base.minWidth, (min & 1) != 1 ? min : min + 1);
				// make sure the width is even if it's an odd number
			}
		}

		public override int minHeight
		{
			get
			{
				if (type != Type.Sliced && type != Type.Advanced)
					return base.minHeight;

				Vector4 b = border * pixelSize;
				int min = Mathf.RoundToInt(b.y + b.w);
				if (CanPlay && _currentDrawingFrame != null)
					min += _currentDrawingFrame.PaddingBottom + _currentDrawingFrame.PaddingTop;
				return Mathf.Max(base.minHeight, (min & 1) != 1 ? min : min + 1);
				// make sure the height is even if it's an odd number
			}
		}

		public override Vector4 drawingDimensions
		{
			get
			{
				Vector2 offset = pivotOffset;

				// Start from the full widget rect, positioned by its pivot.
				var x0 = -offset.x*mWidth;
				var y0 = -offset.y*mHeight;

				var x1 = x0 + mWidth;
				var y1 = y0 + mHeight;

				if (CanPlay && _currentDrawingFrame != null)
				{
					var l = _currentDrawingFrame.PaddingLeft;
					var b = _currentDrawingFrame.PaddingBottom;
					var r = _currentDrawingFrame.PaddingRight;
					var t = _currentDrawingFrame.PaddingTop;

					// Padding is scaled from frame pixels to widget units: a 40 px frame with 5 px
					// on each side (50 in total) on a 100-wide widget gives a ratio of 2, so each
					// edge moves in by 10.
					var d_w = _currentDrawingFrame.Width + l + r;
					var d_h = _currentDrawingFrame.Height + b + t;

					float resizeRatioW = 1, resizeRatioH = 1;
					if (d_w > 0 && d_h > 0)
					{
						// An odd padded size adds one pixel to the right or top padding: a total
						// of 51 makes r equal 6, and the ratio stays 100/51.
						if ((d_w & 1)!=0)
						{
							r++;
						}
						if ((d_h & 1)!=0)
						{
							t++;
						}

						resizeRatioW = (float)mWidth/d_w;
						resizeRatioH = (float)mHeight/d_h;
					}


					x0 += l*resizeRatioW;
					x1 -= r*resizeRatioW;

					y0 += b*resizeRatioH;
					y1 -= t*resizeRatioH;
				}

				Vector4 borderObj = _atlas == null ? Vector4.zero : border * pixelSize;
				float bw = borderObj.x + borderObj.z;
				float bh = borderObj.y + borderObj.w;

				// Each edge is then interpolated by its mDrawRegion fraction between the padded
				// edge and the opposite edge minus the border, which is zero when there is no
				// atlas.
				var fx0 = Mathf.Lerp(x0, x1 - bw, mDrawRegion.x);
				var fy0 = Mathf.Lerp(y0, y1 - bh, mDrawRegion.y);

				var fx1 = Mathf.Lerp(x0 + bw, x1, mDrawRegion.z);
				var fy1 = Mathf.Lerp(y0 + bh, y1, mDrawRegion.w);

				return new Vector4(fx0, fy0, fx1, fy1);
			}
		}

		#endregion

		public void AddAnimation(string aName, int groupId)
		{
			// The name can only be resolved through the atlas.
			if (_atlas == null) // wait until anim names would be parsed
				return;
			AddAnimation(_atlas.GetAnimation(aName), groupId);
		}

		public void AddAnimation(Animation a, int groupId)
		{
			if (a == null || string.IsNullOrEmpty(a.Name))
				return;

			if (AnimationsNames == null)
				AnimationsNames = new List<AnimationWithGroup>();

			// The first animation fixes _framesCount; adding a 12-frame animation after an 8-frame
			// one throws.
			if (AnimationsNames.Count == 0)
				_framesCount = a.Frames.Count;
			else if (_framesCount != a.Frames.Count)
				throw new InvalidOperationException(
					string.Format(
						"Cannot add animations with different frames count.\r\nOriginal frameRate = {0}, target animation's frameRate = {1}",
						_framesCount, a.Frames.Count));

			AnimationsNames.Add(new AnimationWithGroup
			{
				Name = a.Name,
				GroupId = groupId
			});

			// SortByName also calls ResetFrame, so references are looked up again and playback
			// returns to frame 0.
			SortByName();

			NGUITools.SetDirty(this);
		}

		public void RemoveAnimation(string aName)
		{
			if (string.IsNullOrEmpty(aName) || _atlas == null)
				return;

			// Only the first entry with this name is removed, whatever its group.
			var item = AnimationsNames.FirstOrDefault(an => an.Name == aName);
			if (item != null)
				AnimationsNames.Remove(item);

			// Once the list is empty the frame count resets, so the next AddAnimation can set a
			// new one.
			if (!CanPlay)
				_framesCount = 0;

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
			// Sorted by ordinal name, then by group id; OnFill emits quads in this order.
			AnimationsNames.Sort((a1, a2) =>
			{
				var compareNames = string.CompareOrdinal(a1.Name, a2.Name);
				return compareNames == 0 ? a1.GroupId.CompareTo(a2.GroupId) : compareNames;
			});
			ResetFrame();
		}

		/// <summary>
		/// Updates groups based on animations.
		/// </summary>
		public void UpdateGroups()
		{
			if (!CanPlay)
			{
				Groups = null;
				return;
			}

			// Settings for ids still in use are kept with their Random flag; groups that no
			// animation uses are removed.
			if (Groups == null)
				Groups = new List<GroupSettings>();
			else
				Groups.RemoveAll(g => AnimationsNames.All(a => a.GroupId != g.Id));

			foreach (var a in AnimationsNames)
			{
				// Each distinct GroupId gets exactly one settings entry.
				var groupSettings = Groups.Find(g => g.Id == a.GroupId);
				if (groupSettings == null)
				{
					groupSettings = new GroupSettings {Id = a.GroupId};
					Groups.Add(groupSettings);
				}
			}

			Groups.Sort((g1, g2) => g1.Id.CompareTo(g2.Id));
		}

		/// <summary>
		/// Applies groups.
		/// </summary>
		public void ApplyRandomSet()
		{
			if (!CanPlay)
				return;

			if (Groups == null)
				// lazy set groups
				UpdateGroups(); // this will provide us the List<Groups>

			// Every animation is enabled again first, so a group's earlier random result never
			// carries over.
			foreach (var a in AnimationsNames)
				a.CurrentlyDisabled = false;


			if (Groups == null)
				return;

			foreach (var g in Groups)
			{
				var value = true;
				// ReSharper disable once ConvertClosureToMethodGroup
				var animsInGroup = AnimationsNames.Where(a => a.GroupId == g.Id);
				if (g.Random)
				{
					var rand = UnityEngine.Random.value;
					// rand*3 truncates to 0, 1 or 2, or to 3 only when rand is exactly 1, and even
					// results keep the group: 0.5 gives 1 and hides it, 0.8 gives 2 and shows it,
					// so about two thirds of draws show it.
					value = (((int) (rand*3)%2) == 0);
				}

				// All animations in a group share one outcome; groups without Random stay visible.
				foreach (var anim in animsInGroup)
					anim.CurrentlyDisabled = !value;
			}
		}

		/// <summary>
		/// Starts the animation.
		/// </summary>
		[ContextMenu("Start Animation")]
		public void StartAnimation()
		{
			if (_framesCount == 0 || !CanPlay)
				throw new InvalidOperationException("Cannot play animation in empty AnimationSprite");
			_running = true;

			// A new random delay is drawn before the rewind to frame 0.
			ResetPlayDelay();
			ResetFrame();
		}

		/// <summary>
		/// Stops the animation.
		/// </summary>
		[ContextMenu("Stop Animation")]
		public void StopAnimation()
		{
			_running = false;
			ResetFrame();
		}

		void ResetPlayDelay()
		{
			// Random.value lies in [0, 1], so 0.25 with a MaxRandomStartDelay of 2 gives 0.5 s.
			_playDelay = UnityEngine.Random.value*MaxRandomStartDelay;
		}

		/// <summary>
		/// Resets the frame.
		/// </summary>
		void ResetFrame()
		{
			// ReferencedAnimation is a property, which Unity does not serialize, so it is looked
			// up again here before OnFill can draw; this needs a non-null atlas.
			foreach (var a in AnimationsNames)
				a.ReferencedAnimation = _atlas.GetAnimation(a.Name);

			// A FramesPerSecond of 0 gives positive infinity here, so OnUpdate would never step.
			_frameRate = 1.0f/FramesPerSecond;

			// Forced, so the widget is marked changed even when it already shows frame 0.
			UpdateFrame(0, true);

			if (!SetOriginalDimensions || !CanPlay)
				return;
				
			var referenceAnimation = AnimationsNames[0].ReferencedAnimation;
			if (referenceAnimation == null || referenceAnimation.Frames.Count == 0)
				return;

			var _dimensions = referenceAnimation.Frames[0].SourceSize;
			SetDimensions(_dimensions.Width, _dimensions.Height);
		}

		void UpdateFrame(int index, bool force)
		{
			// Without force, selecting the current index again does nothing.
			if (!force && index == _currentFrameIndex)
				return;

			if (index < 0 || index > _framesCount)
				index = 0; // ok, that's weird, but let it be

			_currentFrameIndex = index;

			// Marks the widget for a geometry rebuild, which is how the new frame reaches OnFill.
			mChanged = true;
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (!_running && AutoStart && CanPlay)
			{
				ApplyRandomSet();
				StartAnimation();
			}
		}


		#region MonoBehaviours

		protected override void OnUpdate()
		{
			base.OnUpdate();

			if (!CanPlay || !_running)
			{
				// Zeroing here means that a resumed run times its first frame from scratch.
				_lastChangedTime = 0;
				return;
			}

			if (_playDelay > 0)
			{
				_playDelay -= Time.deltaTime;
				return;
			}
			_playDelay = 0;

			_lastChangedTime += Time.deltaTime;

			// Time past _frameRate is dropped, so at most one frame advances per Update: at 30 fps
			// a 0.05 s update still moves only one step.
			if (_lastChangedTime >= _frameRate)
			{
				int newIndex;
				// After the last frame the index always returns to 0; a non-looping run stops
				// showing frame 0, and with ApplyDelayOnEachLoop a looping run holds frame 0 for a
				// new random delay.
				if (_currentFrameIndex == _framesCount - 1)
				{
					if (!Loop)
						_running = false;
					else if (ApplyDelayOnEachLoop)
						ResetPlayDelay();
					newIndex = 0;
				}
				else
					newIndex = _currentFrameIndex + 1;

				_lastChangedTime = 0;
				UpdateFrame(newIndex, false);
			}
		}

		/// <summary>
		/// Actually tries to show our sprite.
		/// </summary>
		/// <param name="verts"></param>
		/// <param name="uvs"></param>
		/// <param name="cols"></param>
		public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
		{
			if (!CanPlay)
				return;

			var tex = mainTexture;
			if (tex == null)
				return;

			for (int i = 0; i < AnimationsNames.Count; i++)
			{
				var a = AnimationsNames[i];

				if (a.CurrentlyDisabled)
					continue;

				var anim = a.ReferencedAnimation;

				if (anim == null || anim.Frames.Count == 0)
					continue;

				// The frame rect is in atlas pixels and is converted to UV coordinates using the
				// texture size; the same rect serves as both outer and inner UVs.
				_currentDrawingFrame = anim.Frames[_currentFrameIndex];
				Rect r = new Rect(_currentDrawingFrame.X, _currentDrawingFrame.Y, _currentDrawingFrame.Width,
					_currentDrawingFrame.Height);
				r = NGUIMath.ConvertToTexCoords(r, tex.width, tex.height);
				Fill(verts, uvs, cols, r, r);
			}
			// Cleared so that padding affects size queries only while a frame is being emitted.
			_currentDrawingFrame = null;
		}

		#endregion

		/// <summary>
		/// Name and GroupId are serialized; CurrentlyDisabled is set by ApplyRandomSet and makes
		/// OnFill skip the entry.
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
			/// Copies only Random; Id is left unchanged.
			/// </summary>
			public void CopySettings(GroupSettings other)
			{
				Random = other.Random;
			}
		}
	}
}
