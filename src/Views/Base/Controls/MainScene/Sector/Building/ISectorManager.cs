/*
 * Read-only sector settings: the drag camera, building detail templates, sector size, slots offset
 * and whether animation is on.
 */
using System.Collections.ObjectModel;
using Assets.Views.Base.Common.Cameras;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Sector.Building
{
	public interface ISectorManager
	{
		DragCamera DragCamera { get; }

		ReadOnlyCollection<GameObject> BuildingDetailsTemplates { get; }

		Vector2 SectorSize { get; }

		Vector2 SlotsOffset { get; }

		bool AnimationEnabled { get; }
	}
}
