/*
 * Fills the Nords avatar picker with one item per avatar in the static data, each wired to the
 * base AvatarChanged handler.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.SelectAvatar;

namespace Assets.ViewModel.Nords.Forms.SelectAvatar
{
    public class NordsSelectAvatarContext : SelectAvatarContext
    {
        public readonly Collection<Nords.Forms.ChooseHeroForm.NordsSelectAvatarItemContext> NordAvatrs = new Collection<Nords.Forms.ChooseHeroForm.NordsSelectAvatarItemContext>();

        /// <summary>
        /// Overrides the base initialisation without calling it and only marks the context as not a
        /// form.
        /// </summary>
        protected override void Initialize(UserReadContext user)
        {
            IsForm = false;
        }

        protected override void SetAvatars()
        {
            NordAvatrs.Set(GetAvatars());
        }

        /// <summary>
        /// Items are created lazily each time this iterator is enumerated, one per AvatarInfosData
        /// entry in static data order, each keyed by that entry's Index.
        /// </summary>
        IEnumerable<Nords.Forms.ChooseHeroForm.NordsSelectAvatarItemContext> GetAvatars()
        {
            for (int i = 0; i < StaticData.Current.AvatarInfosData.Count; i++)
            {
                var item = new Nords.Forms.ChooseHeroForm.NordsSelectAvatarItemContext();

                item.Set(StaticData.Current.AvatarInfosData[i].Index, false, AvatarChanged);

                yield return item;
            }
        }
    }
}
