/*
 * Bridges the app to a native Android support helper class. Calls go out through short-lived
 * AndroidJavaClass handles, and replies come back as string messages to a persistent scene object
 * that carries this component. Init must run first: it creates that object and gives its name to
 * native code, which then calls AttachImage, OnKayakoAnswerReceived and OnKayakoConfirmPermission
 * by name. Replies are parsed from JSON and passed to AppViewModel.KayakoSupport, or, for
 * permission requests, to the callback stored by RequestPermissions.
 */
using System;
using System.IO;
using System.Reflection;
using Json;
using Assets.ViewModel.Base;
using KayakoRestApi.Core.Tickets;
using UnityEngine;


namespace Assets.Dependencies.Kayako
{
    /// <summary>
    /// Mono component route messages from kayako to AppViewModel
    /// </summary>
    public class SupportNativeManager : MonoBehaviour
    {
        /// <summary>
        /// Class have methods to comunicate with native kayako
        /// </summary>
        private const string AndroidHelperClass = "com.braredex.KayakoHelper";

        /// <summary>
        /// cahed scene object name on wich all route was back
        /// </summary>
        private const string ObjectName = "KayakoSupportManagerReceiver";

        /// <summary>
        /// JSON payload of a support push; {"ticket":42,"type":1} becomes TicketId 42 and Type 1,
        /// which OnKayakoAnswerReceived turns into a rate-status update for ticket 42.
        /// </summary>
        public class KayakoAnswer
        {
            [JsonAttribute("ticket")]
            public int TicketId;

            [JsonAttribute("type")]
            public int Type;
        }
        /// <summary>
        /// JSON payload of a permission reply read by OnKayakoConfirmPermission; only the "granted"
        /// flag is used.
        /// </summary>
        public class KayakoConfirmPermissionsData
        {
            [JsonAttribute("granted")]
            public bool Granted;
        }
    

        private static readonly Logging.ILog Log = Logging.LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
        /// <summary>
        /// Set by RequestPermissions and read by OnKayakoConfirmPermission. A newer request
        /// replaces the earlier callback, and the callback stays set after it runs, so later
        /// replies reach it too.
        /// </summary>
        private static Action<bool> _onConfirmEvent;

        private static void CallMethod(string methodName, params object[] args)
        {
            // A new Java class handle is made and disposed for every call, so no handle outlives
            // the call.
            using (var jc = new AndroidJavaClass(AndroidHelperClass))
            {
                jc.CallStatic( methodName, args );
            }
        }

        private static T CallMethod<T>(string methodName, params object[] args)
        {
            using (var jc = new AndroidJavaClass( AndroidHelperClass ))
            {
                return jc.CallStatic<T>( methodName, args );
            }
        }

        /// <summary>
        /// Stops repeated Init calls from adding a second receiver object; it is set only after
        /// SetReceiver returns.
        /// </summary>
        private static bool _isInited;


        public static void Init()
        {
            if (_isInited)
                return;

            var receiverObject = new GameObject(ObjectName);
            // The receiver must survive scene loads, because native replies can be addressed to
            // this object by name at any later time.
            DontDestroyOnLoad( receiverObject );
            receiverObject.AddComponent<SupportNativeManager>();

            // Native code learns the receiver name only here, so no callbacks can arrive before
            // Init.
            SetReceiver();
            _isInited = true;
        }

        #region Public API

        public static void ChooseImage()
        {
            CallMethod( "AttachImage" );
        }

        public static void ShowImage(TicketAttachment attachment)
        {
            try
            {
                //some dirty code to save image for native code
                var data = Convert.FromBase64String( attachment.Contents );
                // Path.Combine keeps a rooted or "../" file name as given, so the check below is
                // what keeps the write inside persistentDataPath.
                var path = Path.Combine( Application.persistentDataPath, attachment.FileName );
                if (!IsInsideFolder( Application.persistentDataPath, path ))
                    throw new InvalidOperationException( "Attachment file name points outside of the data folder" );
                File.WriteAllBytes( path, data );
                CallMethod( "ShowImage", path );
            }
            catch (Exception ex)
            {
                // Bad base64, a rejected file name and file write errors all end here; the error
                // is logged and native ShowImage is not called.
                Log.Error( "Error at loading image from kayako", ex );
            }
        }

        /// <summary>
        /// Ask native code whether kayako permissions are granted.
        /// </summary>
        public static bool HasPermissions()
        {
            return CallMethod<bool>( "HasKayakoPermissons" );
        }

        /// <summary>
        /// Ask native code for android permissions.
        /// Note! Id need to call HasPermissions before
        /// </summary>
        public static void RequestPermissions(Action<bool> onConfirm)
        {
            // The callback is stored before the native request, so a quick reply still finds it.
            _onConfirmEvent = onConfirm;
            CallMethod( "RequestKayakoPermissions" );
        }

        private static void SetReceiver()
        {
            CallMethod( "KayakoInit", ObjectName );
        }

        private static bool IsInsideFolder(string baseDir, string path)
        {
            // Both paths go through GetFullPath, which resolves "." and ".." segments before
            // comparing; an empty base falls back to the current directory.
            var root = Path.GetFullPath( string.IsNullOrEmpty( baseDir ) ? "." : baseDir );
            var separator = Path.DirectorySeparatorChar.ToString();
            // The trailing separator stops a sibling such as "/data/app2/x" from matching the root
            // "/data/app".
            if (!root.EndsWith( separator, StringComparison.Ordinal ))
                root += separator;
            var full = Path.GetFullPath( path );
            // The length test rejects the folder itself. The ordinal comparison treats a
            // difference in letter case as outside.
            return full.StartsWith( root, StringComparison.Ordinal ) && full.Length > root.Length;
        }

        #endregion

        #region Called from Android

        /// <summary>
        /// Called from native at chose image by user
        /// </summary>
        public void AttachImage(string filepath)
        {
            AppViewModel.KayakoSupport.SetAttachment( filepath );
        }

        /// <summary>
        /// Called from native when push received.
        /// </summary>
        public void OnKayakoAnswerReceived(string json)
        {
            // Empty payloads are dropped without logging, and so are payloads that fail to parse.
            if (string.IsNullOrEmpty( json ))
                return;
            Log.InfoFormat( "Received kayako answer [data={0}]", json );
            var answer = JsonMain.FromJsonStr<KayakoAnswer>( json );
            if (answer == null)
                return;

            // Type 0 marks the ticket unread, type 1 flags it for rating, and any other value is
            // only logged.
            switch (answer.Type)
            {
                case 0:
                    AppViewModel.KayakoSupport.MarkAsUnread( answer.TicketId );
                    break;
                case 1:
                    AppViewModel.KayakoSupport.UpdateRateStatus( answer.TicketId, true );
                    break;
                default:
                    Log.Error( "Unknown kayako push type" );
                    break;
            }
        }

        public void OnKayakoConfirmPermission(string json)
        {
            Log.InfoFormat( "OnKayakoConfirmPermission received[data={0}]", json ?? "<NULL>" );

            if (json == null)
            {
                Log.Error( "OnKayakoConfirmPermission error. Json data is null" );
                return;
            }

            // With no pending RequestPermissions callback, the reply is ignored before any
            // parsing.
            if (_onConfirmEvent == null)
                return;

            var dto = JsonMain.FromJsonStr<KayakoConfirmPermissionsData>( json );
            if(dto == null)
            {
                Log.Error( "OnKayakoConfirmPermission error. Can't parse data" );
                return;
            }

            _onConfirmEvent( dto.Granted );
        }
        #endregion


    }
}
