/*
 * Popup view bound to a ContactsNoteContext; its Type override identifies it as
 * PopupType.ContactsNotePopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class ContactsNotePopup : Common.Popup<ContactsNoteContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ContactsNotePopup; }
        }
    }
}
