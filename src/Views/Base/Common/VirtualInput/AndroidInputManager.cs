/*
 * Bridges a native Android keyboard to a single C# listener. The first Open creates a GameObject
 * holding this component; its Awake fetches the keyboard helper from the current Unity activity
 * and configures button text, callback names, limits, style and the receiver object name. Open
 * then passes the text, buttons and input type to the helper's Open. Results come back through the
 * public methods named in those callbacks: they forward the input to the static listener and drop
 * it, or, for size changes, update KeyboardSize and notify the listener. All state is static, so
 * only one keyboard session is served at a time.
 */
using System;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Localization;
using UnityEngine;

namespace Assets.Views.Base.Common.VirtualInput
{
    public class AndroidInputManager : MonoBehaviour
    {
        /// <summary>
        /// These limits are sent to the native helper once, during InitDefault.
        /// </summary>
        public const int MaxLines = 10;
        public const int MaxLength = 140;

        public const string ManagerInstanceName = "AndroidInputListener";    
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Last keyboard height computed by OnSizeChange; it keeps its previous value when a report
        /// cannot be parsed.
        /// </summary>
        public static int KeyboardSize { get; private set; }

        /// <summary>
        /// Holds one listener at a time: each Open replaces it, and Send clears it after delivering
        /// a result.
        /// </summary>
        private static IAndroidInputListener _listener;
        private static AndroidInputManager _instance;
        /// <summary>
        /// Read only when the instance is first created, so the style passed to later Open calls
        /// has no effect.
        /// </summary>
        private static StyleType _style;

        /// <summary>
        /// Unity creates this component through AddComponent, and Awake then configures
        /// the native helper.
        /// </summary>
        private AndroidInputManager() 
        {
        }

        private void Awake()
        {
            InitDefault();
        }

        private void InitDefault()
        {
            try
            {

                var localizator = Localizer.Instance;
                var okButtonText = localizator.Localize("common-sendButton");
                // One helper is looked up here and passed to each setter, so they skip their own
                // lookups. The using blocks dispose the Java references afterwards.
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var helper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                {
                    // These strings match the public methods below (AndroidInputSendOk,
                    // AndroidInputSendScreenClick, AndroidInputSendCloseClick and OnSizeChange),
                    // so renaming a method requires changing its string here.
                    SetButtonParams(AndroidInputButton.Ok, okButtonText, "AndroidInputSendOk", helper);
                    SetScreenClickCallback("AndroidInputSendScreenClick", helper);
                    SetCloseKeyboardCallback("AndroidInputSendCloseClick", helper);

                    SetMaxLines(MaxLines, helper);
                    SetMaxLength(MaxLength, helper);
                    SetStyle(_style, helper);

                    SetOnSizeChangeCallback("OnSizeChange", helper);
                    // Registers this object's name as the receiver. Passing null makes SetReceiver
                    // fetch its own helper instead of reusing the one above.
                    SetReceiver(this.gameObject.name, null);
                }
            }

            catch (Exception e)
            {
                // Only the message is logged. Configuration stops at the first failing call, and
                // the component stays with whatever settings were already applied.
                Log.Error(e.Message);
            }

        }

        public static void Open(IAndroidInputListener listener, string text, AndroidInputButton buttons, AndroidInputType inputType, StyleType style)
        {
            // The style must be set before AddComponent, because Unity runs Awake, and therefore
            // InitDefault, during AddComponent on an active GameObject.
            if (_instance == null)
            {
                _style = style;
                _instance = new GameObject(ManagerInstanceName).AddComponent<AndroidInputManager>();
            }

            Subscribe(listener);

            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var helper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
            {
                // The enums are sent as ints, so their numeric values must match what the helper
                // expects.
                helper.Call("Open", text, (int)buttons, (int)inputType);
            }
        }

        protected static void Subscribe(IAndroidInputListener listener)
        {
            _listener = listener;
        }

        protected static void Unsubscribe()
        {
            _listener = null;
        }

        /// <summary>
        /// Uses the given helper if there is one; otherwise it looks up the activity's keyboard
        /// helper just for this call and disposes it afterwards. Every setter below follows the
        /// same pattern.
        /// </summary>
        public void SetButtonParams(AndroidInputButton button, string buttonString, string callbackMethodName, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var freshHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                {
                    freshHelper.Call("SetButtonParams", (int)button, buttonString, callbackMethodName);
                }
            }
            else
            {
                helper.Call("SetButtonParams", (int)button, buttonString, callbackMethodName);
            }
        }

        public void SetScreenClickCallback(string callbackMethodName, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var freshHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                {
                    freshHelper.Call("SetScreenClickCallback", callbackMethodName);
                }
            }
            else
            {
                helper.Call("SetScreenClickCallback", callbackMethodName);
            }
        }

        public void SetCloseKeyboardCallback(string callbackMethodName, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var freshHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                {
                    freshHelper.Call("SetCloseKeyboardCallback", callbackMethodName);
                }
            }
            else
            {
                helper.Call("SetCloseKeyboardCallback", callbackMethodName);
            }
        }

        public void SetReceiver(string recieverGameObjectNames, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var freshHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                {
                    freshHelper.Call("SetReceiver", recieverGameObjectNames);
                }
            }
            else
            {
                helper.Call("SetReceiver", recieverGameObjectNames);
            }
        }

        public void SetMaxLines(int maxLines, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var freshHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                {
                    freshHelper.Call("SetMaxLines", maxLines);
                }
            }
            else
            {
                helper.Call("SetMaxLines", maxLines);
            }
        }

        public void SetMaxLength(int maxLenght, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var freshHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                {
                    freshHelper.Call("SetMaxLength", maxLenght);
                }
            }
            else
            {
                helper.Call("SetMaxLength", maxLenght);
            }
        }

        public void SetStyle(StyleType style, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var freshHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                {
                    freshHelper.Call("SetStyle", (int)style);
                }
            }
            else
            {
                helper.Call("SetStyle", (int)style);
            }
        }

        public void SetOnSizeChangeCallback(string callbackName, AndroidJavaObject helper = null)
        {

            if (helper == null)
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var freshHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                {
                    freshHelper.Call("SetOnSizeChangeCallback", callbackName);
                }
            }
            else
            {
                helper.Call("SetOnSizeChangeCallback", callbackName);
            }

        }

        /// <summary>
        /// Delivers a result once: the listener is cleared after OnRecieve, so later callbacks
        /// without a new Open are dropped.
        /// </summary>
        public void Send(AndroidInputButton button, string str)
        {
            if (_listener == null)
            {
                return;
            }

            _listener.OnRecieve(button, str);

            Unsubscribe();
        }

        public void AndroidInputSendOk(string str)
        {
            Send(AndroidInputButton.Ok, str);
        }

        public void AndroidInputSendCancel(string str)
        {
            Send(AndroidInputButton.Cancel, str);
        }

        public void AndroidInputSendCopy(string str)
        {
            Send(AndroidInputButton.Copy, str);
        }

        /// <summary>
        /// A tap on the screen and closing the keyboard are both reported as Cancel.
        /// </summary>
        public void AndroidInputSendScreenClick(string str)
        {
            Send(AndroidInputButton.Cancel, str);
        }

        public void AndroidInputSendCloseClick(string str)
        {
            Send(AndroidInputButton.Cancel, str);
        }

        /// <summary>
        /// positionStr is parsed as an int and subtracted from Screen.height. Example:
        /// Screen.height 1920 and "1200" give 720. Non-numeric input is ignored, and unlike Send
        /// this keeps the listener.
        /// </summary>
        public void OnSizeChange(string positionStr)
        {
            int position;
            if (!int.TryParse(positionStr, out position))
                return;

            var size = Screen.height - position;
            KeyboardSize = size;
            if (_listener != null)
                _listener.OnKeyboardSizeChange(size);
        }
    }
}
