/*
 * Decides, per open form, which notification types may be shown, using groups and form rules set
 * in the inspector. On start, each form rule's explicit id list is extended with the ids of its
 * named groups, so later checks are one list lookup. The instance is kept across scene loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base;
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.Base.Controls.MainScene.Notification
{
    public class UINotificationRules : SingletonBehavior<UINotificationRules>
    {
        [Serializable]
        public class UINotificationsGroup
        {
            public string Name;
            public List<int> List;
        }

        [Serializable] public class FormNotificationsRule
        {
            public int FormType;
            public List<string> AllowedNotificationGroups;
            public List<int> AllowedNotificationsId;
        }

        [UnityEngine.SerializeField]
        protected UINotificationsGroup[] Groups;
        
        [UnityEngine.SerializeField] protected FormNotificationsRule[] FormRules;

        protected override void OnStarting()
        {
            UpdateFormRules();
        }

        protected override bool DestroyOnLoad
        {
            get { return false; }
        }
        
        /// <summary>
        /// With no open form every notification is allowed; otherwise the open form's type decides.
        /// </summary>
        public bool CheckIsNotificationAllowed(Assets.Model.Base.Gameplay.Misc.UiNotificationTypeId notificationType)
        {
            return AppViewModel.Forms.CurrentForm == null || CheckIsNotificationAllowed( AppViewModel.Forms.CurrentForm.Type, notificationType);
        }

        public bool CheckIsNotificationAllowed(FormType formType,
            Assets.Model.Base.Gameplay.Misc.UiNotificationTypeId notificationType)
        {
            // Missing or empty rules or groups allow everything, and so does a form with no
            // matching rule; a form with a rule allows only ids in its merged list. Example: a
            // rule for form 3 naming group "g" with ids 5 and 7, plus explicit id 9, allows 5, 7
            // and 9 and blocks 4.
            if (FormRules == null || FormRules.Length == 0 || Groups == null || Groups.Length == 0)
                return true;

            int id = (int)notificationType;

            var formRule = FormRules.FirstOrDefault(r => r.FormType == (int) formType);
            if (formRule == null) return true;

            return formRule.AllowedNotificationsId.Contains(id);
        }

        private void UpdateFormRules()
        {
            if (FormRules == null || FormRules.Length == 0 || Groups == null || Groups.Length == 0)
                return;

            foreach (var rule in FormRules)
            {
                var groupIds = GetNotificationsId(rule.AllowedNotificationGroups, Groups);
                // Group ids are appended after the explicit ids, keeping duplicates; a null
                // explicit list is replaced by the group ids.
                rule.AllowedNotificationsId = rule.AllowedNotificationsId == null ? groupIds : rule.AllowedNotificationsId.Concat(groupIds).ToList();
            }
        }

        private static List<int> GetNotificationsId(IEnumerable<string> groupsNames, UINotificationsGroup[] groupsArray)
        {
            if (groupsArray == null)
                return null;
            
            List<int> res = new List<int>();

            // A name with no matching group adds nothing; for each name only the first group with
            // that name is used.
            foreach (string groupName in groupsNames)
            {
                foreach (var notificationsGroup in groupsArray)
                {
                    if (notificationsGroup.Name == groupName)
                    {
                        res = res.Concat(notificationsGroup.List).ToList();
                        break;
                    }
                }
            }

            return res;
        }
    }
}
