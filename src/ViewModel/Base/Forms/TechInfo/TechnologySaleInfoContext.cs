/*
 * Fills the sale details for a scene object's next level: price, construction time, required user
 * level and the experience it grants. All of them come from the level info of the object type's
 * saleable info.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.TechInfo
{
	public class TechnologySaleInfoContext : SimpleContext
	{
		public readonly ResourcesContext Price = new ResourcesContext();

		public readonly StringProperty ConstructionSeconds = new StringProperty();

		public readonly Property<int?> RequiredUserLevel = new Property<int?>();

		public readonly Property<int> Experience = new Property<int>();

		public TechnologySaleInfoContext()
		{
		}

		public void Set(SceneObject sceneObject)
		{
			SaleableTypeInfo saleableInfo = sceneObject.Type.SaleableInfo;
			int nextLevel = sceneObject.NextLevel;
			// A next level below zero or above the number of level infos makes Set return early,
			// so every property keeps its previous value.
			if (nextLevel < 0 || nextLevel > saleableInfo.LevelInfos.Length)
			{
				return;
			}
			SaleableLevelInfo levelInfo = saleableInfo.GetLevelInfo<SaleableLevelInfo>(nextLevel);
			// Seconds are shown through TimeSpan formatting, so 3725 seconds appear as "01:02:05".
			this.ConstructionSeconds.Set(TimeSpan.FromSeconds((double)levelInfo.ConstructionSeconds).ToString());
			this.RequiredUserLevel.Set(levelInfo.RequiredUserLevel);
			this.Price.Set(levelInfo.Price, string.Empty, sceneObject.Buyable.MissingResources, 0);
			// Experience is only filled while the app model is active, inside a user read scope
			// that is disposed right after. Otherwise it keeps its previous value.
			if (AppModel.IsActive)
			{
				using (UserReadContext userReadContext = AppModel.ReadUser())
				{
					this.Experience.Set(userReadContext.Experience.GetPoints(sceneObject, true));
				}
			}
		}
	}
}
