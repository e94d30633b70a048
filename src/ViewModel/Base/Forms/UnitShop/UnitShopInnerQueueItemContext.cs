/*
 * Row of the unit shop queue showing a unit type and a count, which comes either from a troops
 * order reference or from a direct value. Both Set overloads return the same instance so calls can
 * be chained, and opening the row shows the unit info form for its type.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.UnitInfo;

namespace Assets.ViewModel.Base.Forms.UnitShop
{
	public class UnitShopInnerQueueItemContext : SimpleContext
	{
		private UserRef<TroopsOrder> _orderRef;
	    public UserRef<TroopsOrder> OrderRef { get { return _orderRef; } }

		public  readonly LongProperty                                                     Count    = new LongProperty();
		public  readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();

		public UnitShopInnerQueueItemContext()
		{}

		public UnitShopInnerQueueItemContext Set(UserReadContext user, SceneObjectType sot, UserRef<TroopsOrder> orderRef)
		{
		    // A null type never overwrites the current one, and an equal type is not set again.
		    if (Type.Value!=sot&&sot!=null)
		        Type.Set(sot);
			var order = orderRef.Get(user);
			var _order = _orderRef.Get(user);		    
			// The stored reference and the count are replaced only when the new reference resolves
			// to an order that differs from the current one.
			if (order != null && _order != order)
			{
				_orderRef = orderRef;
				Count.Set(order.TotalCount);
			}
			return this;
		}

		/// <summary>
		/// Sets the count directly, without any order reference.
		/// </summary>
		public UnitShopInnerQueueItemContext Set(SceneObjectType sot,long count)
		{
		    if (Type.Value!=sot&&sot!=null)
		        Type.Set(sot);
		    Count.Set(count);
		    return this;
		}

		public void OnOpenCallback()
		{
			AppViewModel.Forms.Open(FormType.UnitInfoForm,new UnitInfoContext.State(Type.Value,UnitInfoContext.UnitSource.Default,null,TroopsOwnerType.Own));
		}
	}
}
