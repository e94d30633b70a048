/*
 * The mail blacklist form: each Refresh rebuilds the item list from the user's blacklisted ids and
 * updates the empty flag.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.MailBlackList
{
    public class MailBlackListContext : FormContext
    {
        public readonly Collection<BlackListItemContext> BlackList = new Collection<BlackListItemContext>();

        public readonly BoolProperty IsBlackListEmpty = new BoolProperty();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-MailClient-mailBlackListTitle");
        }

        protected override void Refresh(UserReadContext user)
        {
            var blackList = user.Messages.BlackList.ToList();

            // Each item is created with MarkAsDirty as its callback, so removing an entry that
            // leaves others marks this form dirty.
            CollectionUtils.Set(BlackList, blackList, u => new BlackListItemContext(u, MarkAsDirty));

            // The flag is taken from the updated collection, not from the source list.
            IsBlackListEmpty.Set(BlackList.Count == 0);
        }
    }
}
