/*
 * Lists the chest offers tied to one technology. Set takes a technology type id and keeps a
 * UserRef to that technology for OnClick. It marks the pack available once the technology level is
 * above zero, picks a localized title for the four supported technologies, and fills Items with
 * one SpecialPackItemContext per matching Black Market item. OnClick opens the technology info
 * form for the stored technology.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Setter;
using Assets.ViewModel.Base.Forms.TechInfo;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.BlackMarket {
    public class SpecialPacksContext : SimpleContext, ISettableContext2<int> {
        private UserRef<SceneObject> _currentTech;
        public readonly ContextList<SpecialPackItemContext> Items = new ContextList<SpecialPackItemContext>();
        public readonly StringProperty Title = new StringProperty();
        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly LongProperty TechId = new LongProperty();
        public readonly StringProperty RequiredItemName = new StringProperty();

        public void Set(UserReadContext user, int typeId) {
            var technology = user.Technologies[typeId];
            _currentTech = new UserRef<SceneObject>(user, technology);

            RequiredItemName.Set(technology.Type.Name);
            // Set before GetItems so that every item state gets the same availability; for
            // example, level 0 marks the pack and all its items unavailable.
            IsAvailable.Set(technology.Level > 0);
            SetTitle(typeId);
            Items.GetSetter<SpecialPackItemContext, SpecialPackItemContext.State>(
                GetItems(user, typeId, IsAvailable)).Set(user);
            TechId.Set(typeId);
        }

        /// <summary>
        /// Filters on the chest flag, on key data being present and on a matching technology id.
        /// The null check on InventoryKeyData comes before its id is read. The sequence is lazy and
        /// is evaluated when the setter enumerates it.
        /// </summary>
        private static IEnumerable<SpecialPackItemContext.State> GetItems(UserReadContext user, int typeId, bool isAvailable) {
            foreach(BlackMarketItem item in user.BlackMarket.Items) {
                if(!item.IsInventoryChestItem || item.InventoryKeyData == null || item.InventoryKeyData.DeliverInventoryItemRequiredTechnologyId != typeId) continue;
                
                yield return new SpecialPackItemContext.State {
                    Item = item,
                    IsAvailable = isAvailable
                };
            }
        }

        /// <summary>
        /// Maps four technology ids to title keys. Any other id logs an error and leaves Title
        /// unchanged.
        /// </summary>
        private void SetTitle(int typeId) {
            var techId = (TechnologyTypeId)typeId;

            switch(techId) {
                case TechnologyTypeId.MotorizedInfantryFactory:
                    Title.SetLocalizedValue("forms-blackMarket-artefacts-typeOrks");
                    break;
                case TechnologyTypeId.ArtillerySystemsCenter:
                    Title.SetLocalizedValue("forms-blackMarket-artefacts-typeElves");
                    break;
                case TechnologyTypeId.Barracks:
                    Title.SetLocalizedValue("forms-blackMarket-artefacts-typeNords");
                    break;
                case TechnologyTypeId.AerospaceComplex:
                    Title.SetLocalizedValue("forms-blackMarket-artefacts-typeDragons");
                    break;
                default:
                    Debug.LogError(string.Format("TypeId = {0}", typeId));
                    break;
            }
        }

        /// <summary>
        /// Opens the info form for the technology stored by the most recent Set.
        /// </summary>
        public void OnClick() {
            AppViewModel.Forms.Open(FormType.TechInfoForm,
                    new TechInfoContext.State(_currentTech));
        }
    }
}
