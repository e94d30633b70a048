/*
 * Keeps one named UnityLogger per name, created on first request and cached, plus four global
 * level switches that each logger combines with its own IsEnabled flag. The static constructor
 * turns every level on and routes JsonMain warnings to the Error method of a logger named after
 * JsonMain.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Json;
namespace Assets.Dependencies.Logging
{
    public static class LogManager
    {
        private static readonly object Lock;
        private static readonly Dictionary<string, UnityLogger> Loggers;


        /// <summary>
        /// Lock and Loggers are assigned before GetLogger is called below, because GetLoggerImpl
        /// uses both.
        /// </summary>
        static LogManager()
        {
            Lock = new object();
            Loggers = new Dictionary<string, UnityLogger>();

            Enable();
            var jsonLogger = GetLogger( typeof(JsonMain) );
            JsonMain.WarningOccured = jsonLogger.Error;
        }


        #region Properties 

        public static bool IsDebugEnabled { get; set; }
        public static bool IsInfoEnabled { get; set; }
        public static bool IsWarnEnabled { get; set; }
        public static bool IsErrorEnabled { get; set; }

        #endregion

        #region Methods

        public static ILog GetLogger(Type type)
        {
            // The key is the short type name, so types with the same name in different namespaces
            // share one logger.
            return GetLoggerImpl( type.Name );
        }

        public static ILog GetLogger(string name)
        {
            return GetLoggerImpl( name );
        }

        private static UnityLogger GetLoggerImpl(string name)
        {
            // The lock makes lookup and insert a single step, so two threads asking for a new name
            // get the same instance.
            lock (Lock)
            {
                UnityLogger logger;
                if (!Loggers.TryGetValue( name, out logger ))
                {
                    Loggers.Add( name, logger = new UnityLogger( name ) );
                }

                return logger;
            }
        }

        public static void Enable(bool enable)
        {
            IsDebugEnabled = enable;
            IsInfoEnabled = enable;
            IsWarnEnabled = enable;
            IsErrorEnabled = enable;
        }

        public static void Enable()
        {
            Enable( true );
        }

        public static void Disable()
        {
            Enable( false );
        }

        public static void Enable(string name, bool enable)
        {
            // This goes through GetLoggerImpl, so disabling a name that nobody has requested yet
            // creates its logger now. The flag then still holds when code asks for that logger
            // later.
            GetLoggerImpl( name ).IsEnabled = enable;
        }

        public static void Enable(string name)
        {
            Enable( name, true );
        }

        public static void Disable(string name)
        {
            Enable( name, false );
        }

        public static void Enable (bool enable, params string[] names)
        {
            foreach (var name in names)
            {
                Enable( name, enable );
            }
        }
        public static void Enable (params string[] names)
        {
            foreach (var name in names)
            {
                Enable( name, true );
            }
        }
        public static void Disable(params string[] names)
        {
            foreach(var name in names)
            {
                Disable( name );
            }
        }

        #endregion


    }
}
