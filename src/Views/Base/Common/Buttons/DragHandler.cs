using Assets.Views.Base.Common.Cameras;
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	/// <summary>
	///     Handles item drag via <see cref="DragCamera" /> or <see cref="UIDragScrollView" />
	/// </summary>
	public class DragHandler : PressHandler, IDragHandler, IPressHandler
	{
		/// <summary>
		///     Optional parameter to move camera view
		/// </summary>
		public DragCamera DragCamera;

		/// <summary>
		///     Optional parameter to scroll list
		/// </summary>
		public UIDragScrollView DragScrollView;

		/// <summary>
		/// If true - then mouse events will move item via this class.
		/// In other case you should call events manually
		/// </summary>
		public bool EnableItemDrag;

		/// <summary>
		/// When item drag is on, camera or list still move only if this is true.
		/// </summary>
		public bool MoveDragCameraAlways;

		public bool DragEnabled
		{
			get { return EnableItemDrag; }
			set { EnableItemDrag = value; }
		}

		/// <summary>
		/// This event notifies listeners about assigned drag action
		/// </summary>
		public event Action<Vector2> Draged;

		protected override void OnDrag( Vector2 delta )
		{
			base.OnDrag( delta );
			if ( EnableItemDrag )
			{
				if ( Draged != null )
				{
					// Listeners receive the raw drag delta in screen pixels from NGUI.
					Draged( delta );
				}
				else
				{
					Debug.Log( "Item drag was enabled, but no event listeners...", gameObject );
				}
				if ( !MoveDragCameraAlways )
				{
					return;
				}
			}
			// Inactive or disabled handlers forward nothing to the camera or scroll view.
			if ( enabled && gameObject.activeInHierarchy )
			{
				NotifyDragged( delta );
			}
		}

		protected override void OnPress( bool isPressed )
		{
			base.OnPress( isPressed );
			if ( enabled && gameObject.activeInHierarchy )
			{
				NotifyPressed( isPressed );
			}
		}

		/// <summary>
		///     Call this method if you want to notify <see cref="DragCamera"/> or <see cref="DragScrollView"/> about press
		/// </summary>
		protected virtual void NotifyPressed( bool isPressed )
		{
			if ( DragCamera != null )
			{
				DragCamera.Press( isPressed );
			}
			if ( DragScrollView != null )
			{
				DragScrollView.OnPress( isPressed );
			}
		}

		/// <summary>
		///     Call this method if you want to notify <see cref="DragCamera"/> or <see cref="DragScrollView"/> about pend drag
		///     action
		/// </summary>
		/// <param name="delta"></param>
		protected virtual void NotifyDragged( Vector2 delta )
		{
			if ( DragCamera != null )
			{
				DragCamera.Drag( delta );
			}
			if ( DragScrollView != null )
			{
				DragScrollView.OnDrag( delta );
			}
		}
	}
}
