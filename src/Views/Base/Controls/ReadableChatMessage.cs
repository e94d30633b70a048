/*
 * Finds the chat item context on the same object's data context in Start and forwards MarkAsRead
 * calls to it. A missing component is logged as an error once, and later calls then do nothing.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Views.Base.Common.Binding.Core;
using Assets.ViewModel.Base.Forms.Chat;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class ReadableChatMessage: MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
        private NguiItemDataContext _itemContext;
        private ChatFormItemContext _context;

        public void Start()
        {
            _itemContext = GetComponent<NguiItemDataContext>();
            if (!_itemContext)
            {
                Log.Error("NguiItemDataContext isn't found");
                return;
            }

            _context = _itemContext.Context as ChatFormItemContext;

            if (_context == null)
            {
                Log.Error("ChatFormItemContext isn't found");
            }
        }

        /// <summary>
        /// Does nothing before Start has run or when the context lookup failed, since _context
        /// stays null in both cases.
        /// </summary>
        public void MarkAsRead()
        {
            if (_context == null)
            {
                return;
            }

            _context.MarkAsRead();
        }
    }
}
