/*
 * Query contract over messages, dialogs and adviser reports: lookups by id, enumerations, total
 * and unread counts, and flags for whether a category was requested. It declares no setter and no
 * mutating method.
 */
using System.Collections.Generic;

using Assets.Model.Base.Gameplay.Messages.Data;



namespace Assets.Model.Base.Gameplay.Messages

{

    public interface IMessagesRepository

    {

        long? LastKnownMessageId { get; }

        Message GetMessage(long id);

        IEnumerable<Message> Messages { get; }


        MessageDialog GetDialog(long usedId);

        IEnumerable<MessageDialog> Dialogs { get; }


        IEnumerable<Message> GetReports(AdviserTypeId adviserType);

        /// <summary>
        /// The params overloads accept any number of adviser types in one call.
        /// </summary>
        IEnumerable<Message> GetReports(params AdviserTypeId[] adviserTypes);


        int GetReportsCount(AdviserTypeId adviserType);

        int GetUnreadDialogsCount();

        int GetUnreadReportsCount(AdviserTypeId adviserType);

        int GetUnreadReportsCount(params AdviserTypeId[] adviserTypes);


        bool IsConversationsRequested();

        bool IsConversationRequested(long userId);

        bool IsReportsRequested(AdviserTypeId adviserTypeId);

    }

}
