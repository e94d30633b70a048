/*
 * Singleton that decides which UI notification types may appear over the currently open form. On
 * start, each form rule's allowed id list is extended with the ids of the groups it names. A check
 * finds the first rule whose FormType equals the form and tests whether the notification id is in
 * its list. With no open form, no rules, no groups or no matching rule, every type is allowed.
 */
using Assets.ViewModel.Base;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Notification {
    public class UINotificationRules : SingletonBehavior<UINotificationRules> {
        protected override bool DestroyOnLoad { get { return false; } }

        [SerializeField]
        protected UINotificationsGroup[] Groups;
        [SerializeField]
        protected FormNotificationsRule[] FormRules;

        protected override void OnStarting()
        {
            UpdateFormRules();
        }

        public bool CheckIsNotificationAllowed(UiNotificationTypeId notificationType)
        {
            return AppViewModel.Forms.CurrentForm == null ||
                   CheckIsNotificationAllowed(AppViewModel.Forms.CurrentForm.Type, notificationType);
        }
        /// <summary>
        /// Form and notification enums are compared as ints. Example: a rule for form 3 whose
        /// merged list is {1, 5} allows type 5 on form 3 but blocks type 2. A form with no rule
        /// allows all types.
        /// </summary>
        public bool CheckIsNotificationAllowed(FormType formType, UiNotificationTypeId notificationType) {
            if ((FormRules == null) || (FormRules.Length == 0) || (Groups == null) ||
                (Groups.Length == 0)) {
                return true;
            }

            var notificationId = (int)notificationType;
            var formTypeId = (int) formType;
            var formRule = FormRules.FirstOrDefault(r => r.FormType == formTypeId);
            if(formRule == null)
            {
                return true;
            }

            return formRule.AllowedNotificationsId.Contains(notificationId);
        }

        private void UpdateFormRules() {
            if ((FormRules == null) || (FormRules.Length == 0) || (Groups == null) ||
                (Groups.Length == 0)) {
                return;
            }
            foreach (var formRule in FormRules) {
                // The groups' ids are added to any AllowedNotificationsId set in the inspector.
                var groupIds = GetNotificationsId(formRule.AllowedNotificationGroups, Groups);
                formRule.AllowedNotificationsId = formRule.AllowedNotificationsId == null ? groupIds : formRule.AllowedNotificationsId.Concat(groupIds).ToList();
            }
        }

        /// <summary>
        /// For each requested name, adds the ids of the first group with that Name. Names without a
        /// group add nothing, and repeated names or shared ids produce duplicates. Example: names
        /// ["a", "b"] with a = {1, 2} and b = {2} give [1, 2, 2].
        /// </summary>
        private static List<int> GetNotificationsId(IEnumerable<string> groupsNames, UINotificationsGroup[] groupsArray) {
            if (groupsArray == null) {
                return null;
            }
            var notificationsID = new List<int>();
            foreach (var groupName in groupsNames) {
                foreach (var group in groupsArray) {
                    if (group.Name == groupName) {
                        notificationsID = notificationsID.Concat(group.List).ToList();
                        break;
                    }
                }
            }
            return notificationsID;
        }

        [System.Serializable]
        public class UINotificationsGroup {
            public string Name;
            public List<int> List;
        }

        [System.Serializable]
        public class FormNotificationsRule {
            public int FormType;
            public List<string> AllowedNotificationGroups;
            public List<int> AllowedNotificationsId;
        }
    }
}
