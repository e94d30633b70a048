using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// List item showing a worker's name and integer price.
	/// </summary>
	public class ConstructionWorkerItemContext : SimpleContext, ISettableContext<ConstructionWorkerItemContext.State>
	{
		public readonly StringProperty Name = new StringProperty();
		public readonly IntProperty Price = new IntProperty();

		public void Set(State value)
		{
			Name.Set(value.Name);
			Price.Set(value.Price);
		}

		public class State
		{
			public string Name;
			public int Price;
		}
	}
}
