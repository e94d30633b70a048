using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// List item showing a worker's name and integer price.
	/// Also shows the art and level of the worker's black market offer.
	/// </summary>
	public class ConstructionWorkerItemContext : SimpleContext, ISettableContext<ConstructionWorkerItemContext.State>
	{
		public readonly StringProperty Name = new StringProperty();
		public readonly IntProperty Price = new IntProperty();
		public readonly IntProperty BackGroundId = new IntProperty();
		public readonly IntProperty IconGroundId = new IntProperty();
		public readonly StringProperty IconPath = new StringProperty();
		public readonly IntProperty MaxLevelForCurrentAccountLevel = new IntProperty();
		public readonly IntProperty Level = new IntProperty();

		public void Set(State value)
		{
			Name.Set(value.Name);
			Price.Set(value.Price);
			BackGroundId.Set(value.BackGroundId);
			IconGroundId.Set(value.IconGroundId);
			IconPath.Set(value.IconPath);
			MaxLevelForCurrentAccountLevel.Set(value.MaxLevelForCurrentAccountLevel);
			Level.Set(value.Level);
		}

		public class State
		{
			public string Name;
			public int Price;
			public WorkerInfo Worker;
			public int BackGroundId;
			public int IconGroundId;
			public string IconPath;
			public int MaxLevelForCurrentAccountLevel;
			public int Level;

			/// <summary>
			/// The worker's name, shown as Name.
			/// </summary>
			public string WorkerName { get { return Name; } set { Name = value; } }
		}
	}
}
