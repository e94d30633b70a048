/*
 * Drives the alliance-creation tab: it shows the required owner level and gold price, lets the
 * player pick an emblem background, color and logo, and sends a create command. Initialize fills
 * the level text and cost from static data, Refresh compares the player's level with the minimum,
 * and FillData must be called to build the three picker collections. Every picker callback writes
 * into the shared _emblemData and re-renders Emblem, so the preview and the command use the same
 * ids. A click first checks gold, then both names, and only then executes the command.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.ProfanityFilter;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Embassy
{
	public class CreateAllianceContext : RefreshableContext
	{
		public readonly StringProperty RequiredLevel = new StringProperty();
		public readonly LongProperty Cost = new LongProperty();
		public readonly BoolProperty IsEnoughLevel = new BoolProperty();
		public readonly BoolProperty IsDisabledColors = new BoolProperty();
		public readonly StringProperty AllianceName = new StringProperty(string.Empty);
		public readonly StringProperty AllianceAbb = new StringProperty(string.Empty);

		/// <summary>
		/// Shared emblem state that every selection handler updates and that the create command
		/// serializes through AllianceEmblemString.
		/// </summary>
		private readonly AllianceEmblemData _emblemData = new AllianceEmblemData().Set(0, 0, 0);
		public readonly AllianceEmblemContext Emblem = new AllianceEmblemContext();

		public readonly Collection<AllianceEmblemPartContext> Colors = new Collection<AllianceEmblemPartContext>();
		public readonly Collection<AllianceEmblemPartContext> Backgrounds = new Collection<AllianceEmblemPartContext>();
		public readonly Collection<AllianceEmblemPartContext> Logos = new Collection<AllianceEmblemPartContext>();

		private IAllianceEmblemDataProvider _provider;
		/// <summary>
		/// Set when the create command starts and cleared only on error, so repeated clicks cannot
		/// send a second command while one is running or after one has succeeded.
		/// </summary>
		private bool _createStarting;
		private string _allianceName;

		protected override void Initialize(UserReadContext user)
		{
			if (AppModel.IsActive && StaticData.Current == null)
			{
				throw new InvalidOperationException("Cannot init CreateAlliance tab without StaticData");
			}

			var localizer = Localizer.Instance;
			var levelKey = localizer.Localize("forms-embassy-createAlliance-level");
			RequiredLevel.Set(string.Format(levelKey, StaticData.Current.AllianceData.MinimumOwnerLevel));
			Cost.Set(StaticData.Current.AllianceData.AllianceCreationGoldMoneyPrice);
			
			// Initialize resets the emblem to ids 1,1,1 and re-renders the preview, replacing the
			// 0,0,0 from the field initializer.
			_emblemData.Set(1,1,1);
			_allianceName = string.Empty;
			Emblem.Set(_emblemData, _allianceName);
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Listening to experience changes lets the level check in Refresh follow level-ups
			// while the tab is open.
			Subscriber.Enable(user.Experience.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			IsEnoughLevel.Set(StaticData.Current.AllianceData.MinimumOwnerLevel <= user.Experience.Level);
		}

		/// <summary>
		/// Until this runs, _provider is null: colors are then never pushed onto backgrounds, and
		/// every background selection disables the colors.
		/// </summary>
		public void FillData(IAllianceEmblemDataProvider provider)
		{
			_provider = provider;
			FillCollection(_provider.BackgroundIds, Backgrounds, OnBackgroundSelect);
			FillCollection(_provider.ColorIds, Colors, OnColorSelect, true);
			FillCollection(_provider.LogoIds, Logos, OnLogoSelect);
		}

		private static void FillCollection(int[] ids, Collection<AllianceEmblemPartContext> collection, Action<int> callback, bool isColorIds = false)
		{
			if (ids == null)
			{
				return;
			}
			// Callbacks are detached from the old items before the collection is replaced, so
			// refilling does not leave stale items calling the handlers.
			foreach (var item in collection)
			{
				item.Selected -= callback;
			}
			// Color items carry the color id as their second value and -1 as their first, while
			// background and logo items carry their id first and 1 as their second value;
			// OnColorSelect matches on ColorIndex, the other handlers on PartId.
			if (isColorIds)
			{
				collection.Set(ids.Select(
					colorId =>
					{
						var item = new AllianceEmblemPartContext();
						return item.Set(-1, colorId)
							.IfSelect(callback);
					}));
			}
			else
			{
				collection.Set(ids.Select(
					id =>
					{
						var item = new AllianceEmblemPartContext();
						return item.Set(id, 1)
							.IfSelect(callback);
					}));
			}
			// An empty id array leaves nothing selected; otherwise the first item is marked as
			// selected.
			if (collection.Count > 0)
			{
				collection[0].IsSelected.Set(true);
			}
		}

		public void OnCreateAllianceClick()
		{
			if (_createStarting)
			{
				return;
			}
			// The gold price fills the first resource slot and all other slots are zero.
			var cost = new Resources(Cost, 0, 0, 0, 0, 0, 0);
			var isEnough = MiniBankHelper.CheckAndOpen(cost);
			if (isEnough)
			{
				IfEnough();
			}
		}

		private void IfEnough()
		{
			// The name and abbreviation checks run only after the gold check succeeds, and each
			// failure shows its own message and stops.
			if (!ProfanityManager.CheckAllianceName(AllianceName))
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-createAlliance-wrongWords"), DialogResult.Ok, true);
				return;
			}

			if (!ProfanityManager.CheckAllianceShortName(AllianceAbb))
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-createAlliance-wrongSymbolsInAbbreviation"), DialogResult.Ok, true);
				return;
			}
			
			var cmd = new CreateAllianceCmd(AllianceName, AllianceAbb, _emblemData.AllianceEmblemString);

			cmd.IfStarting(x => _createStarting = true)
				.IfError(x => _createStarting = false)
				.Execute();
		}

		public void OnColorSelect(int id)
		{
			_emblemData.ColorId = id;
			Emblem.Set(_emblemData, _allianceName);

			foreach (var item in Colors)
			{
				item.IsSelected.Set(item.ColorIndex.Value == id);
			}
			// Backgrounds are recolored only when a provider exists, and only those whose art has
			// a mask take the new color.
			if (_provider == null)
			{
				return;
			}
			foreach (var item in Backgrounds)
			{
				if (_provider.IsBackgroundHasMask(item.PartId))
				{
					item.ColorIndex.Set(id);
				}
			}
		}

		public void OnBackgroundSelect(int id)
		{
			_emblemData.BackgroundId = id;
			Emblem.Set(_emblemData, _allianceName);

			foreach (var item in Backgrounds)
			{
				item.IsSelected.Set(item.PartId.Value == id);
			}

			// Picking an unmasked background disables all color items and shows none as selected;
			// picking a masked one reselects the color already stored in _emblemData.
			var isHasMask = _provider != null && _provider.IsBackgroundHasMask(id);
			IsDisabledColors.Set(!isHasMask);
			foreach (var item in Colors)
			{
				item.IsDisabled.Set(!isHasMask);
				item.IsSelected.Set(isHasMask && item.ColorIndex.Value == _emblemData.ColorId);
			}
		}

		public void OnLogoSelect(int id)
		{
			_emblemData.LogoId = id;
			Emblem.Set(_emblemData, _allianceName);

			foreach (var item in Logos)
			{
				item.IsSelected.Set(item.PartId.Value == id);
			}
		}
	}
}
