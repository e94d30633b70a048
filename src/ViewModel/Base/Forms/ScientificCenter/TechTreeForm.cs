/*
 * Builds the view model for the technology tree: a grid of rows, each with three technology slots.
 * TechTreeContext lays the rows out once from the static tree data in InitializeTree. On every
 * Refresh it updates the black-crystal counter and pushes the user's current technology state into
 * each slot. Each TechTreeElementContext binds one tree cell to its object type and to the user's
 * scene object, and derives its level or drawing progress, its availability and a build timer.
 * QuestsUtils.QuestTechTypeId is read while the tree is laid out, to mark and scroll to the
 * quest's technology, and is cleared afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Shop;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.ScientificCenter
{
	/// <summary>
	/// Holds the tree rows and the labels for the all-researched bonus and black crystals;
	/// InfoState records which of the two info panels, if any, is open.
	/// </summary>
	public class TechTreeContext : RefreshableContext
	{
		private const int TechUpgradeCrystal1To5TypeId = 100;
		private const int TechUpgradeCrystal6To10TypeId = 101;

		public readonly Collection<TechTreeRowContext> TechTreeRows = new Collection<TechTreeRowContext>();
		public readonly BoolProperty IsScrollTop = new BoolProperty();
		public readonly IntProperty ScrollIndex = new IntProperty();
		public readonly IntProperty InfoState = new IntProperty();
		public readonly BoolProperty BonusActiveted = new BoolProperty();
		public readonly BoolProperty LostArtsBonusAvailable = new BoolProperty();
		public readonly StringProperty BlackCrystalsCount = new StringProperty();
		public readonly BoolProperty ShowBlackCrystals = new BoolProperty();
		public readonly StringProperty TechlologiesBonus = new StringProperty();
		public readonly StringProperty TechlologiesBonusInfo = new StringProperty();
        

		public enum InfoStates
		{
			ShowNothing,
			ShowBonusInfo,
			ShowBlackCrystalsInfo
		}

		/// <summary>
		/// Every enabling starts with both info panels closed.
		/// </summary>
		protected override void OnEnabled()
		{
			InfoState.Set((int) InfoStates.ShowNothing);
		}

		protected override void Initialize(UserReadContext user)
		{
			InitializeTree(user);
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Technologies.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			// The count is cast to int, so the label shows a whole number.
			BlackCrystalsCount.Set(string.Format("{0}: {1}", Localizer.Instance.Localize("forms-blackMarket-protoCrystalsTabName"), (int) user.Resources.Raw.BlackCrystals));

			RefreshAllTechnologies(user);
		}

		protected virtual void InitializeTree(UserReadContext user)
		{
			// Without static data the tree stays empty and the bonus labels stay unset.
			if (StaticData.Current == null)
				return;

			List<TechTreeRowContext> rows = new List<TechTreeRowContext>();

			bool showBlackCrystalsTechLabel = false;

			// Each tree element has a 1-based X (slot in the row) and Y (row). A TypeId of -1 is
			// skipped in the black-crystal check, and the slot's own Refresh treats it as holding
			// no data.
			foreach (TreeElement treeElement in StaticData.Current.TechnologyTreeData)
			{
				InitTreeItem(user, treeElement, rows);

				// Once one available black-crystal technology is found, later elements are no
				// longer checked.
				if (!showBlackCrystalsTechLabel && treeElement.TypeId != -1)
				{
					var skill = user.Technologies[treeElement.TypeId];
					showBlackCrystalsTechLabel = CheckIfIsAvailableBlackCrystalsTechnology(skill);
				}

				// ScrollIndex is the quest technology's row plus one; for example, an element at Y
				// = 3 gives 4.
				if (QuestsUtils.QuestTechTypeId != null && treeElement.TypeId == QuestsUtils.QuestTechTypeId && QuestsUtils.QuestTechTypeId != null)
					ScrollIndex.Set(treeElement.Y + 1);
			}

			ShowBlackCrystals.Set(showBlackCrystalsTechLabel);
			TechTreeRows.Set(rows);
            
			// The bonus labels are filled only when the static data defines a mining bonus
			// percent.
			LostArtsBonusAvailable.Set(StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent != null);

			if (StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent != null)
			{
				BonusActiveted.Set(user.ConstructionData.FreeTechnologiesResearched);
                
				// The configured value is multiplied by 100 and shown as a percentage. The short
				// label is filled only while the bonus is active, and the info text switches
				// between explaining the bonus and confirming it.
				var bonus = StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent.GetAny() * 100;
				TechlologiesBonus.Set(BonusActiveted ? string.Format("+{0}%", bonus) : string.Empty);
				TechlologiesBonusInfo.Set(!BonusActiveted ? Localizer.Instance.Localize("controls-technologiesTree-allresearchedTechnologiesBonusInfo", bonus) : Localizer.Instance.Localize("controls-technologiesTree-allresearchedTechnologiesBonusActivated", bonus));
			}
            
			// Cleared only after the loop, because each slot's Set reads it to flag the wizard
			// target; clearing it earlier would leave no slot marked.
			QuestsUtils.QuestTechTypeId = null;
		}

		/// <summary>
		/// True only for a technology that passes CheckIfIsAvailable and whose drawing costs black
		/// crystals per part. A null technology, or one with no drawing, gives false.
		/// </summary>
		protected virtual bool CheckIfIsAvailableBlackCrystalsTechnology(SceneObject technology)
		{
			if (technology == null || !CheckIfIsAvailable(technology))
				return false;

			SceneObjectType type = StaticData.GetDrawingForTechnology(technology.TypeId);

			return type != null && type.DrawingInfo.PricePerPart.BlackCrystals > 0;
		}

		/// <summary>
		/// A technology is available when nothing is missing, or when every missing requirement is
		/// a crystal upgrade pack item or a drawing. An empty MissingObjects list also passes,
		/// since All over no items is true.
		/// </summary>
		public static bool CheckIfIsAvailable(SceneObject technology)
		{
			return technology.Buyable == null || technology.Buyable.MissingObjects == null || technology.Buyable.MissingObjects.All(CheckIfIsUpgradeOrDrawingRequirment);
		}

		/// <summary>
		/// A black-market pack item qualifies only if it has one of the two crystal upgrade type
		/// ids. Any other requirement qualifies when static data maps it, as a drawing, to some
		/// technology.
		/// </summary>
		public static bool CheckIfIsUpgradeOrDrawingRequirment(Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.RequiredObject ro)
		{
			if (ro.RequiredType == Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.RequiredType.BlackMarketPackItem)
				return ro.TypeId == TechUpgradeCrystal1To5TypeId || ro.TypeId == TechUpgradeCrystal6To10TypeId;
            
			return StaticData.GetTechnologyForDrawing(ro.TypeId) != null;
		}

		protected virtual void InitTreeItem(UserReadContext user, TreeElement treeElement, List<TechTreeRowContext> rows)
		{
			// X and Y are 1-based, so X = 2, Y = 4 lands in slot Second of the fourth row.
			int techIndex = treeElement.X - 1;
			int rowIndex = treeElement.Y - 1;

			// Rows are created on demand up to the element's row, so gaps in Y leave rows whose
			// slots never get a Type. A Y below 1 makes rows[rowIndex] throw.
			while (rows.Count <= rowIndex)
				rows.Add(GetNewThreeRowContext());

			// The indexer returns null for an X outside 1 to 3, so such elements are dropped.
			TechTreeElementContext context = rows[rowIndex][techIndex];
			if (context != null)
				context.Set(treeElement);
		}

		/// <summary>
		/// Virtual so a subclass can supply its own row type.
		/// </summary>
		protected virtual TechTreeRowContext GetNewThreeRowContext()
		{
			return new TechTreeRowContext();
		}

		private void RefreshAllTechnologies(UserReadContext user)
		{
			// Visits every slot, including empty ones, which RefreshTechnology skips.
			foreach (var row in TechTreeRows)
				foreach (var element in row)
					RefreshTechnology(user, element);
		}

		private TechTreeElementContext FindTechTreeElementContext(int typeId)
		{
			foreach (var row in TechTreeRows)
				foreach (var element in row)
					if (element.Type != null && element.Type.Id == typeId)
						return element;
			return null;
		}

		/// <summary>
		/// Slots without a Type, or whose technology the user doesn't have, are left unchanged;
		/// otherwise the slot found by the technology's type id gets SetValues.
		/// </summary>
		private void RefreshTechnology(UserReadContext user, TechTreeElementContext context)
		{
			if (context.Type == null)
				return;

			SceneObject so = user.Technologies[context.Type.Id];
			if (so == null)
				return;

			TechTreeElementContext element = FindTechTreeElementContext(so.TypeId);
			if (element != null)
				element.SetValues(user);
		}

		public void OpenBonusInfo()
		{
			// Works as a toggle: when closed it opens the bonus panel, and when any panel is open,
			// even the black-crystals one, it closes.
			InfoStates state = InfoState.Value == (int) InfoStates.ShowNothing ? InfoStates.ShowBonusInfo : InfoStates.ShowNothing;
			InfoState.Set((int) state);
		}

		public void OpenBlackCrystalsInfo()
		{
			// The same toggle as OpenBonusInfo, but it opens the black-crystals panel.
			InfoStates state = InfoState.Value == (int) InfoStates.ShowNothing ? InfoStates.ShowBlackCrystalsInfo : InfoStates.ShowNothing;
			InfoState.Set((int) state);
		}

	}

	/// <summary>
	/// A fixed row of three slots. Enumeration yields all three in order, filled or not, and the
	/// int indexer maps 0 to 2 onto the Position values.
	/// </summary>
	public class TechTreeRowContext : SimpleContext, System.Collections.IEnumerable
	{
		public readonly TechTreeElementContext First;
		public readonly TechTreeElementContext Second;
		public readonly TechTreeElementContext Third;

		public TechTreeRowContext() :
			this(
				new TechTreeElementContext(Position.First),
				new TechTreeElementContext(Position.Second),
				new TechTreeElementContext(Position.Third)
			)
		{
		}

		public TechTreeRowContext(TechTreeElementContext first, TechTreeElementContext second, TechTreeElementContext third)
		{
			First = first;
			Second = second;
			Third = third;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public TechTreeElementContext this[int index]
		{
			get
			{
				switch ((Position) index)
				{
					case Position.First: return First;
					case Position.Second: return Second;
					case Position.Third: return Third;
					// Any other index yields null, which InitTreeItem relies on to ignore an
					// out-of-range X.
					default: return null;
				}
			}
		}

		public System.Collections.Generic.IEnumerator<TechTreeElementContext> GetEnumerator()
		{
			yield return First;
			yield return Second;
			yield return Third;
		}

		public enum Position
		{
			First,
			Second,
			Third
		}
	}

	/// <summary>
	/// One cell of the tree. Set binds it to a static tree element, Refresh finds the matching user
	/// object, and SetValues derives the labels and flags from that object.
	/// </summary>
	public class TechTreeElementContext : ThreeElementContext
	{
		SceneObjectType _type;
		private int _drawingsCount;
		private int _drawingsCollected;
		private bool _showDrawingsCount;

		public readonly TechTreeRowContext.Position Position;
		public readonly IntProperty TechId = new IntProperty();
		public readonly BoolProperty IsBlackCrystalElement = new BoolProperty();
		public readonly BoolProperty IsWizardTarget = new BoolProperty();
		public readonly Property<Vector2> Coords = new Property<Vector2>();
		public readonly Property<Vector2> ShiftedCoords = new Property<Vector2>();

		
		protected UserRef<SceneObject> SoRef;

		public TechTreeElementContext(TechTreeRowContext.Position position)
		{
			Position = position;
		}

		public SceneObjectType Type
		{
			get { return _type; }
			// Null and the current reference are ignored, so a slot's type can be replaced but
			// never cleared, and TechId and Name change only with it.
			set
			{
				if (ReferenceEquals(_type, value))
					return;

				if (value == null)
					return;

				_type = value;

				TechId.Set(_type.Id);
				Name.Set(_type.Name);
			}
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (Type != null)
				Subscriber.Enable(user.Technologies.OnChanged, (sc) => sc.TypeId == Type.Id);

			// The normalized tick is needed only while building, so RefreshOnNormalized can update
			// the timer; SetLevelParams resubscribes when this state changes.
			if (IsInProgress)
				Subscriber.EnableOnNormalized(user);
		}

		public TechTreeElementContext Set(TreeElement dataElement)
		{
			DataElement = dataElement;
			Type = StaticData.GetObjectType(DataElement.TypeId);
			// Uses the quest technology id, which InitializeTree clears only after every slot has
			// been set.
			IsWizardTarget.Set(QuestsUtils.QuestTechTypeId != null && DataElement.TypeId == QuestsUtils.QuestTechTypeId && QuestsUtils.QuestTechTypeId != null);
			MarkAsDirty();
			return this;
		}

		protected override void Refresh(UserReadContext user)
		{
			if (DataElement == null)
				return;

			RefreshRoutes();

			// A slot counts as holding data only when its type is known and its TypeId isn't -1.
			IsDataExists.Set(Type != null && DataElement.TypeId != -1);

			if (IsDataExists)
			{
				// A technology the user already owns is used first; otherwise the object
				// user.Buying returns for that type is used.
				SceneObject so = user.Technologies[DataElement.TypeId] ?? user.Buying.GetBuyingObject(StaticData.GetObjectType(DataElement.TypeId));

				if (so != null)
				{
					SoRef.Set(user, so);
					SetValues(user);
				}
			}
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			SceneObject so = SoRef.Get(user);
			if (so != null && so.ConstructionInfo.LeftTime != null)
				SetTime(so.ConstructionInfo.LeftTime.Value);
		}

		public virtual void SetValues(UserReadContext user)
		{
			SceneObject so = SoRef.Get(user);

			if (so == null)
				return;

			// Drawing values are set first, because the Level text below picks its format from
			// _showDrawingsCount.
			SetDrawingsParams(user, so);
			
			SetLevelParams(so);

			// For example, level 0 with 2 of 5 drawing parts collected shows the drawings text
			// with 2 and 5, while level 3 of max 5 shows the level text.
			Level.Set(!_showDrawingsCount ? Localizer.Instance.Localize("forms-techInfo-level", so.Level, so.MaxLevel) : Localizer.Instance.Localize("forms-techInfo-drawingsCount", _drawingsCollected, _drawingsCount));
		}

		protected void SetLevelParams(SceneObject so)
		{
			IsDeveloped.Set(so.Level > 0);

			SetTextColor(so.Level, so.MaxLevel);

			bool old = IsInProgress;
			
			IsInProgress.Set(so.ConstructionInfo.IsInProgress);

			ShowTime.Set(IsInProgress);

			// By operator precedence this reads as (nothing missing and level 0) or in progress,
			// so a developed technology that isn't being built is not available.
			IsAvailable.Set(so.Buyable.MissingObjects == null && so.Level == 0 || IsInProgress);

			// A change in building state triggers a resubscribe, so Subscribe adds or drops the
			// normalized tick.
			if (old != IsInProgress)
				MarkAsDirtyAndResubscribe();
		}

		protected void SetDrawingsParams(UserReadContext user, SceneObject so)
		{
			SceneObject drawingsLibrary = user.Drawings.GetDrawingForTechnology(so.TypeId);
			SceneObjectType drawing = StaticData.GetDrawingForTechnology(so.TypeId);

			// With no drawing, both counts are 0.
			_drawingsCount = drawing != null ? drawing.DrawingInfo.PartsCount : 0;
			_drawingsCollected = drawing != null && drawingsLibrary != null ? drawingsLibrary.DrawingInfo.PartsCollected : 0;
			// Drawing progress replaces the level only for an undeveloped technology with drawing
			// parts, and only when the user has no library entry for it or has collected at least
			// one part. An entry with 0 parts collected shows the level instead.
			_showDrawingsCount = so.Level == 0 && _drawingsCount > 0 && (drawingsLibrary == null || drawingsLibrary.DrawingInfo.PartsCollected > 0);
            
			IsBlackCrystalElement.Set(drawing != null && drawing.DrawingInfo.PricePerPart.BlackCrystals > 0);
		}

		public void OnOpenCallback()
		{
			// Opens tech info only for a slot whose TechId isn't -1, and marks that it was opened
			// from the tree.
			if (TechId != -1)
				AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(Type) {FromTechTree = true});
		}
	}
}
