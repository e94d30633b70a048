/*
 * Drives the hero selection form, where the player browses characters and spends a bought
 * select-character item to switch to one. Refresh reads that item's price, the owned count and the
 * current character, rebuilds the character list and shows the current character's details. Each
 * list item gets SetCharacterInfo as its click callback, so selecting one updates the shared
 * details and clears the other items' flags. OnUseItem then passes the chosen id to
 * SetRaceAndGenderCmd, unless it equals the current character outside the tutorial case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Nords.Forms.ChooseHeroForm
{
    public class ChooseCharacterFormContext : FormContext
    {
        public readonly Collection<NordsSelectAvatarItemContext> Characters = new Collection<NordsSelectAvatarItemContext>();

        public readonly BoolProperty ShowInfo = new BoolProperty();
        public readonly BoolProperty ShowUseButton = new BoolProperty();

        public readonly IntProperty RaceIndex = new IntProperty();
        public readonly IntProperty HeroIndex = new IntProperty();
        public readonly StringProperty RaceTitle = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty ItemTitle = new StringProperty();

        public readonly StringProperty Price = new StringProperty();
        public readonly StringProperty Quantity = new StringProperty();

        /// <summary>
        /// Price of the select-character item, read again on each Refresh.
        /// </summary>
        private Resources _price;

        /// <summary>
        /// Id last passed to SetCharacterInfo, either by Refresh or by an item click; OnUseItem
        /// sends this id.
        /// </summary>
        private int _selectedCharacter;
        /// <summary>
        /// Character the user has now. It is used to preselect its list item and to reject choosing
        /// the same character again.
        /// </summary>
        private int _currentCharacter;

        public ChooseCharacterFormContext()
        { }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-chooseHero-chooseYourHeroTitle"));
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Character changes are the only event subscribed here.
            Subscriber.Enable(user.Character.OnCharacterChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            var item = StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.ItemSelectCharacter);
            _price = user.Shop.GetBlackMarketItemPrice(item);
            _currentCharacter = user.Character.CharacterTypeId;

            ItemTitle.Set(item.Name);
            Price.Set(_price.GoldMoney);
            // Counts the bought select-character items; the use button shows only when at least
            // one is held.
            var quantity = user.BlackMarket.BoughtItems.Count(i => i.TypeId == BlackMarketItemId.ItemSelectCharacter);
            ShowUseButton.Set(quantity > 0);
            Quantity.Set(quantity);
            Characters.Set(GetCharacters(user));
            // Runs after Characters is set, so the deselect loop in SetCharacterInfo walks the new
            // items.
            SetCharacterInfo(_currentCharacter);
        }

        private IEnumerable<NordsSelectAvatarItemContext> GetCharacters(UserReadContext user)
        {
            foreach (var data in user.Character.CharacterData.Characters)
            {
                var character = new NordsSelectAvatarItemContext();
                // Passing SetCharacterInfo as the callback links each item's OnSelect to this
                // form's details.
                character.Set(data, SetCharacterInfo, _currentCharacter);
                yield return character;
            }
        }

        private void SetCharacterInfo(int id)
        {
            // Clears every other item's flag; the clicked item sets its own flag before calling
            // back.
            foreach (var character in Characters.Where(x => x.Id != id))
            {
                character.Selected.Set(false);
            }

            // Recorded before the lookup, so an id with no static info is still the one OnUseItem
            // sends, while the shown details keep their previous values.
            _selectedCharacter = id;

            var info = StaticData.Current.CharacterData.Characters.FirstOrDefault(c => c.Id == id);

            if (info == null)
            {
                return;
            }

            Name.Set(info.Name);
            RaceIndex.Set((int)info.CharacterRace);
            HeroIndex.Set(id);

            // Races other than the three listed leave RaceTitle at its previous value.
            switch (info.CharacterRace)
            {
                case Race.Human:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"));
                    break;
                case Race.Orc:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"));
                    break;
                case Race.Elf:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"));
                    break;
            }

            Description.Set(info.Description);
        }

        public void OnShowInfo()
        {
            ShowInfo.Set(true);
        }

        public void OnCloseInfo()
        {
            ShowInfo.Set(false);
        }

        public void OnUseItem()
        {
            bool needToSelectHeroForTutorial;

            using (var ctx = AppModel.ReadUser())
            {
                var quest = ctx.Quests.GetStateByPrototype(200105);
                // A missing quest counts as not needing the tutorial selection.
                needToSelectHeroForTutorial = quest != null && quest.StateId != QuestStateId.Completed;
            }

            // Choosing the current character is rejected with a message, unless the quest above is
            // still open; in that case the same id is sent anyway.
            if (_selectedCharacter == _currentCharacter && !needToSelectHeroForTutorial)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-chooseHero-sameCharacterSelectedAlert"), DialogResult.Ok, true, null, null, null);
                MarkAsDirty();
                
                return;
            }

            var cmd = new Model.Base.Gameplay.Character.Commands.SetRaceAndGenderCmd(_selectedCharacter);
            // BlockUi wraps the command before Execute runs it.
            cmd.BlockUi().Execute();
        }
    }
}
