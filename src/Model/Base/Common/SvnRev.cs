/*
 * An assembly-level attribute carrying build revision data, plus static text built from it.
 * Initialize must run before Current, Warn, String or ShortString are read. It takes the attribute
 * from the first loaded assembly that has one and formats both a multi-line report and a short
 * tag.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using UnityEngine;

namespace Assets.Model.Base.Common
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class SvnRev : Attribute
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        public static SvnRev Current { get; private set; }
        public static bool Warn { get; private set; }
        public static string String { get; private set; }
        public static string ShortString { get; private set; }

        public long Revision;
        public string RevisionTime;
        public string BuildTime;
        public string UpdateRevRange;
        public bool LocalModifications;
        public bool MixedUpdateRevFound;

        public static void Initialize()
        {
            // Search order follows GetAssemblies; if several assemblies carry the attribute, only
            // the first one found is used.
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                object[] attributes = a.GetCustomAttributes(typeof(SvnRev), false);

                if (attributes.Length <= 0)
                    continue;

                Current = (SvnRev)attributes[0];
                break;
            }

            // Warn is set when no attribute was found, or when local modifications or mixed update
            // revisions were flagged.
            Warn = Current == null || Current.LocalModifications || Current.MixedUpdateRevFound;

            if (Current == null)
            {
                String = "SVN REVISION IS NOT FOUND (use SvnRev.cs.tmpl with project pre-build event)\r\n";
                Log.Warn(String);

                // Placeholder tag used when no revision is known.
                ShortString = "??";
            }
            else
            {
                var fullText = string.Format("Code SVN rev.: {0}\r\nRev. time: {1}\r\nBuild time: {2}\r\n",
                    Current.Revision, Current.RevisionTime, Current.BuildTime
                    );
                // The short tag gets suffixes: revision 1234 with local modifications and mixed
                // revisions becomes "1234mu", and with mixed revisions only it becomes "1234u".
                var shortText = string.Format("{0}", Current.Revision);

                if (Current.LocalModifications)
                {
                    fullText += "LOCAL CODE MODIFICATIONS WERE FOUND!\r\n";
                    shortText += "m";
                }

                if (Current.MixedUpdateRevFound)
                {
                    fullText += string.Format("MIXED UPDATE REVISIONS FOUND {0}\r\n", Current.UpdateRevRange);
                    shortText += "u";
                }

                String = fullText;
                ShortString = shortText;
                Log.Info(String);
            }
        }
    }
}
