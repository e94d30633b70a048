/*
 * Backs the support screen. Once the support model finishes initializing, it fills the ticket-type
 * and status drop-downs. After that, every ticket update, user update, filter pick or search
 * rebuilds the visible ticket list. SupportFormContext filters and sorts tickets into
 * SupportTicketListItem rows. The same row type also lists ticket types inside
 * SupportTicketsManagerContext, where clicking a type switches the manager into its compose mode,
 * which sends a ticket built from Theme, Description and the chosen type id. List refreshes are
 * dropped until the support model reports IsInited.
 */
using System;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;
using KayakoRestApi.Core.Tickets;

namespace Assets.ViewModel.Base.Forms.Faq
{
    public class SupportFormContext : FormContext
    {
        /// <summary>
        /// The values line up with the order of the four keys given to StatusFilters in OnInit,
        /// because IsNeedToDisplay casts the selected index straight to this enum.
        /// </summary>
        public enum Status
        {
            All = 0,
            Open,
            NotReaded,
            Closed
        }

        public readonly BoolProperty HaveTickets = new BoolProperty();
        public readonly DropDownContext StatusFilters = new DropDownContext();
        public readonly DropDownContext TicketTypeFilters = new DropDownContext();
        public readonly StringProperty SearchText = new StringProperty();
        public readonly ContextList<SupportTicketListItem> Items = new ContextList<SupportTicketListItem>();
        /// <summary>
        /// Set to true only at the end of OnInit, after both filter drop-downs hold their items.
        /// </summary>
        public readonly BoolProperty Inited = new BoolProperty();

        /// <summary>
        /// Maps a TicketTypeFilters index to a ticket type id, where index 0 is the "all" entry and
        /// maps to -1. With types of ids 7 and 12 it holds {0:-1, 1:7, 2:12}.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, int> _ticketTypes = new System.Collections.Generic.Dictionary<int, int>(); 

        public SupportFormContext()
        {

        }

        /// <summary>
        /// Each handler added here is removed in OnDisabled, so the two lists must stay matched; a
        /// missing -= would make DummyRefresh run once more for every later enable.
        /// </summary>
        protected override void OnEnabled()
        {
            TitleText.SetLocalizedValue("forms-supportFormContext-title");
            // OnInit is passed as the completion callback, and the filters are built there rather
            // than in this method.
            AppViewModel.KayakoSupport.InitConversion(OnInit);
            AppViewModel.KayakoSupport.OnUserUpdated.Subscribe(DummyRefresh);
            AppViewModel.KayakoSupport.OnTicketsUpdated.Subscribe(DummyRefresh);
            // Clearing the search on each enable means a reopened form does not start filtered by
            // subject.
            SearchText.Set(string.Empty);
            StatusFilters.OnItemSelected += DummyRefresh;
            TicketTypeFilters.OnItemSelected += DummyRefresh;
        }

        protected override void OnDisabled()
        {
            AppViewModel.KayakoSupport.OnUserUpdated.Unsubscribe(DummyRefresh);
            AppViewModel.KayakoSupport.OnTicketsUpdated.Unsubscribe(DummyRefresh);
            StatusFilters.OnItemSelected -= DummyRefresh;
            TicketTypeFilters.OnItemSelected -= DummyRefresh;
        }

        /// <summary>
        /// Shared handler for model events and drop-down picks; before the model is initialized
        /// there is nothing to list, so calls are dropped.
        /// </summary>
        private void DummyRefresh()
        {
            if (AppViewModel.KayakoSupport.IsInited)
            {
                SetItems();
            }
        }

        private void OnInit()
        {
            // Without ticket types the method returns early, so Inited stays false and both
            // filters stay empty.
            if (AppViewModel.KayakoSupport.TicketTypes == null)
            {
                return;
            }
            // The array has one extra slot for the leading "all" entry, so 2 types give 3 entries.
            string[] types = new string[AppViewModel.KayakoSupport.TicketTypes.Count+1];
            // Cleared first because Add throws on a key already present, which a repeated call
            // would otherwise hit.
            _ticketTypes.Clear();
            HaveTickets.Set(AppViewModel.KayakoSupport.Tickets.Count > 0);

            // The "all" entry is localized here, while type titles are shown as the model gives
            // them.
            types[0] = Localizer.Instance.Localize("forms-supportForm-filter-all");
            _ticketTypes.Add(0, -1);
            for (int i = 0; i < AppViewModel.KayakoSupport.TicketTypes.Count; i++)
            {
                types[i + 1] = AppViewModel.KayakoSupport.TicketTypes[i].Title;
                _ticketTypes.Add(i+1, AppViewModel.KayakoSupport.TicketTypes[i].Id);
            }
            
            TicketTypeFilters.Set(types, 0);

            // Status entries are passed as localization keys, in the order Status expects: All,
            // Open, NotReaded, Closed.
            StatusFilters.Set(new string[] 
            {
                "forms-supportForm-filter-all",
                "forms-supportForm-filter-open",
                "forms-supportForm-filter-notRead",
                "forms-supportForm-filter-closed",
            }, 0, true);
            
            Inited.Set(true);
        }

        private void SetItems()
        {
            // Open tickets come before closed ones, unread before read, then newest post first;
            // tickets without posts sort after those with posts.
            Items.Set(AppViewModel.KayakoSupport.Tickets.Where(t => IsNeedToDisplay(t)).OrderBy(t => t.IsClosed).ThenBy(t => t.IsRead).ThenByDescending(t => t.LastPost == null ? DateTime.MinValue : t.LastPost.DateTime));
            // HaveTickets counts every ticket, not just the filtered ones, so a filter that hides
            // all rows still leaves it true.
            HaveTickets.Set(AppViewModel.KayakoSupport.Tickets.Count > 0);
        }

        /// <summary>
        /// Does nothing until the model is initialized. Otherwise it opens the manager in its
        /// ticket-type list mode, where picking a type leads to the compose view.
        /// </summary>
        public void CreateTicket()
        {
            if (!AppViewModel.KayakoSupport.IsInited)
            {
                return;
            }
            AppViewModel.Forms.Open(FormType.SupportTicketsManagerForm, new SupportTicketsManagerContext.State
            {
                ShowTicketsList = true,
            });
        }

        /// <summary>
        /// The search term is read from SearchText during filtering, so this only reruns the list
        /// build.
        /// </summary>
        public void Search()
        {
            if (AppViewModel.KayakoSupport.IsInited)
            {
                SetItems();
            }
        }

        /// <summary>
        /// Applies the type, subject and status filters in that order, and a ticket must pass all
        /// three. Example: type index 2 with map entry {2:12}, search "log" and status Open keep an
        /// open ticket of type 12 whose subject is "Login issue".
        /// </summary>
        private bool IsNeedToDisplay(Ticket ticket)
        {
            var typeIndex = TicketTypeFilters.Index;
            if (typeIndex != 0)
            {
                // An index missing from the map, such as one picked before OnInit filled it, hides
                // every ticket.
                if (!_ticketTypes.ContainsKey(typeIndex) || ticket.TypeId != _ticketTypes[typeIndex])
                {
                    return false;
                }
            }

            // Case-insensitive substring match on the subject; an empty search term matches all
            // tickets.
            if (!string.IsNullOrEmpty(SearchText.Value) && ticket.Subject.IndexOf(SearchText.Value, StringComparison.OrdinalIgnoreCase) == -1)
            {
                return false;
            }

            var status = (Status)StatusFilters.Index;
            switch (status)
            {
                case Status.All:
                    return true;
                case Status.Closed:
                    return ticket.IsClosed;
                case Status.NotReaded:
                    return (! ticket.IsRead);
                case Status.Open:
                    return (!ticket.IsClosed);
            }

            // Reached only when the status index falls outside 0 to 3.
            throw new IndexOutOfRangeException("Invalid status filter!");
        }
    }

    /// <summary>
    /// One row type serves two uses: Set(Ticket) builds a ticket row and Set(TicketType) builds a
    /// ticket-type row. OnClick branches on StateIndex to tell them apart.
    /// </summary>
    public class SupportTicketListItem : SimpleContext, ISettableContext<Ticket>, ISettableContext<TicketType>
    {
        /// <summary>
        /// These are StateIndex values; TypeInfo is 4, so 3 is not used.
        /// </summary>
        public enum State
        {
            New = 0,
            Closed,
            Regular,
            TypeInfo = 4,
        }

        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Date = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly StringProperty Message = new StringProperty();
        public readonly IntProperty StateIndex = new IntProperty();

        /// <summary>
        /// Ticket type id saved by Set(TicketType) for OnClick.
        /// </summary>
        private int _type;
        private Ticket _ticket;

        public SupportTicketListItem()
        {
            
        }

        /// <summary>
        /// Closed tickets get the Closed state and no Date or Time update. Open ones show the last
        /// post's local date and time, or empty text when there is no post, and are New when unread
        /// or Regular when read.
        /// </summary>
        public void Set(Ticket ticket)
        {
            _ticket = ticket;
            if (ticket.IsClosed)
            {
                StateIndex.Set((int)State.Closed);
            }
            else
            {
                Date.Set(_ticket.LastPost == null ? string.Empty : Localizer.GetLocalDateString(_ticket.LastPost.DateTime));
                Time.Set(_ticket.LastPost == null ? string.Empty : Localizer.GetLocalTimeString(_ticket.LastPost.DateTime));
                StateIndex.Set(ticket.IsRead ? (int)State.Regular : (int)State.New);
            }

            Title.Set(_ticket.Subject);
            Message.Set(_ticket.LastPost != null ?  _ticket.LastPost.Contents : string.Empty);
        }

        public void Set(TicketType type)
        {
            StateIndex.Set((int)State.TypeInfo);
            Title.Set(type.Title);
            _type = type.Id;
        }

        /// <summary>
        /// Type rows open the manager in compose mode for that type; all other rows open the
        /// conversation for the stored ticket.
        /// </summary>
        public void OnClick()
        {
            if ((int) StateIndex == (int)State.TypeInfo)
            {
                AppViewModel.Forms.Open(FormType.SupportTicketsManagerForm, new SupportTicketsManagerContext.State
                {
                    Type = _type,
                    ShowTicketsList = false,
                });

            }
            else
            {
                AppViewModel.Forms.Open(FormType.SupportDialogForm, _ticket);
            }
        }
    }

    /// <summary>
    /// Runs in two modes chosen by State.ShowTicketsList: a list of ticket types, or a compose form
    /// whose ticket goes to State.Type.
    /// </summary>
    class SupportTicketsManagerContext : FormContext<SupportTicketsManagerContext.State>
    {
        public class State
        {
            public bool ShowTicketsList;
            public int Type;
        }

        public readonly BoolProperty ShowTicketsList = new BoolProperty();
        public readonly StringProperty Theme = new StringProperty();
        public readonly StringProperty Description = new StringProperty();

        public readonly ContextList<SupportTicketListItem> Items = new ContextList<SupportTicketListItem>(); 

        public SupportTicketsManagerContext()
        {
            
        }
        
        protected override void OnEnabled()
        {
            TitleText.SetLocalizedValue("forms-support-createTicket");
            Description.Set(string.Empty);
            Theme.Set(string.Empty);
        }

        protected override void OnStateChanged()
        {
            // A null state leaves the list and flags as they were.
            if (CurrentState == null)
            {
                return;
            }

            ShowTicketsList.Set(CurrentState.ShowTicketsList);
            if (ShowTicketsList)
            {
                // Filled with ticket types, so each row is built through
                // SupportTicketListItem.Set(TicketType).
                Items.Set(AppViewModel.KayakoSupport.TicketTypes);
            }
            else
            {
                Items.Clear();
            }
        }

        /// <summary>
        /// Sending needs compose mode and both text fields filled; otherwise a message box says the
        /// ticket can't be created.
        /// </summary>
        public void OnSend()
        {
            if (CanCreateTicket)
            {
                AppViewModel.KayakoSupport.CreateTicket(Theme, Description, CurrentState.Type);
                // RemovePrevious runs before OpenPrevious, so going back works on the history as
                // it stands after the removal.
                AppViewModel.Forms.RemovePrevious();
                AppViewModel.Forms.OpenPrevious();
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportTicketsManagerForm-cantCreateNewTicket"), Popups.DialogResult.Ok, true);
            }
        }

        /// <summary>
        /// Reads CurrentState without a null check, so a state must have been set before OnSend is
        /// called.
        /// </summary>
        private bool CanCreateTicket
        {
            get { return !CurrentState.ShowTicketsList && !string.IsNullOrEmpty(Description)  && !string.IsNullOrEmpty(Theme); }
        }
    }
}
