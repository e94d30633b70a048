/*
 * Nords alliance emitters form. It sets its title and fills a Pirates list with troop items for
 * object types 53 to 56, in that order, each with a new empty troop count.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;

namespace Assets.ViewModel.Nords.Forms.Embassy
{
    public class NordsAllianceEmittersContext : AllianceEmittersContext
    {
        public readonly Collection<TroopItemContext> Pirates = new Collection<TroopItemContext>();

        public NordsAllianceEmittersContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-embassy-emitters-title");
            // Each id yields a new TroopItemContext, filled from the user and the static object
            // type with that id.
            Pirates.Set(new[] {53, 54, 55, 56}.Select(i =>
                                     {
                                         var item = new TroopItemContext();
                                         item.Set(user,
                                                  new TroopItemContext.Params
                                                      {
                                                          Sot = StaticData.GetObjectType(i),
                                                          Count = new TroopsCount()
                                                      });

                                         return item;
                                     }
                           ));
        }
    }
}
