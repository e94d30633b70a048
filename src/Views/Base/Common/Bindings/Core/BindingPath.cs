/*
 * Parses a dotted path string such as "#1.Player.Name" into an optional depth and a list of
 * segments, lazily on the first Validate. The depth prefix selects which collected DataContext the
 * path resolves against, with "##" meaning the farthest. Master-path segments added by BaseBinding
 * are stored separately, and the Enumerator yields them before the path's own segments, so
 * enumeration gives one combined path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Core
{
    [Serializable]
    public class BindingPath : IBindingPath
    {
        /// <summary>
        /// Depth value stored for a "##" prefix.
        /// </summary>
        public const int MaxDepth = int.MaxValue;

        [SerializeField]
        private string _pathString;

        /// <summary>
        /// Segments after the depth prefix, with empty ones dropped; null until parsed or when the
        /// path is empty.
        /// </summary>
        private List<string> _paths;
        private bool _parsed;

        /// <summary>
        /// -1 means there is no '#' prefix.
        /// </summary>
        private int _depth = -1;

        /// <summary>
        /// Filled by AddMasterPath in reverse segment order; the enumerator reads it from the end.
        /// </summary>
        private readonly List<string> _masterPaths = new List<string>();

        [Obsolete("Do not use this ctor via code. User parametrized one")]
        [ExcludeFromCodeCoverage]
        public BindingPath()
        {
        }

        public BindingPath(string path)
        {
            SetPath(path);
        }

        public int Depth
        {
            get
            {
                return _depth;
            }
        }

        public bool IsMaxDepth
        {
            get
            {
                return _depth == MaxDepth;
            }
        }

        public bool HasMasters
        {
            get
            {
                return _masterPaths.Count > 0;
            }
        }

        public bool Empty
        {
            get
            {
                // Before parsing only the raw string counts; after parsing, a depth prefix alone
                // such as "#2" is not empty.
                return _parsed ? _depth < 0 && (_paths == null || _paths.Count == 0) : string.IsNullOrEmpty(_pathString);
            }
        }

        public void Validate()
        {
            if (_parsed)
            {
                return;
            }

            ParseString();
            _parsed = true;
        }

        public IPathEnumerator GetEnumerator()
        {
            Validate();
            return new Enumerator(this);
        }

        public void SetPath(string path)
        {
            // An empty value resets everything except the master paths.
            if (string.IsNullOrEmpty(path))
            {
                _depth = -1;
                _paths = null;
                _pathString = null;
                _parsed = false;
                return;
            }
            _pathString = path;
            // Forces a reparse on the next Validate.
            _parsed = false;
        }

        private void ParseString()
        {
            // Validate still marks the path parsed afterwards, so Empty then answers from depth
            // and segments.
            if (string.IsNullOrEmpty(_pathString))
            {
                _depth = -1;
                _paths = null;
                return;
            }

            _parsed = true;
            if (_paths == null)
            {
                _paths = new List<string>();
            }
            else
            {
                _paths.Clear();
            }
            _depth = -1;
            string[] parts = _pathString.Split('.');
            if (_pathString[0] == '#')
            {
                string part0 = parts[0];
                part0 = part0.Substring(1);
                // int.TryParse writes 0 on failure, so "#x.Name" reads as depth 0; "##" fails to
                // parse and then becomes MaxDepth.
                if (!int.TryParse(part0, out _depth) && part0.Length == 1 && part0[0] == '#')
                {
                    _depth = BindingPath.MaxDepth;
                }

                // A negative number such as "#-1.Name" keeps every part as a plain segment, the
                // marker included.
                if (_depth >= 0)
                {
                    AddPaths(parts, 1);
                    return;
                }
            }

            AddPaths(parts);
        }

        private void AddPaths(string[] parts, int startIndex = 0)
        {
            for (int i = startIndex; i < parts.Length; i++)
            {
                string p = parts[i];
                // Empty segments are skipped, e.g. "A..B" yields A and B.
                if (!string.IsNullOrEmpty(p))
                {
                    _paths.Add(p);
                }
            }
        }

        public void AddMasterPath(string mPath)
        {
            // A dotted master such as "A.B" is stored as B then A, so the backwards enumerator
            // yields A before B.
            if (mPath.Contains("."))
            {
                string[] parts = mPath.Split('.');
                for (int i = parts.Length - 1; i >= 0; i--)
                {
                    _masterPaths.Add(parts[i]);
                }
            }
            else
            {
                _masterPaths.Add(mPath);
            }
        }

        public void ClearMasterPaths()
        {
            _masterPaths.Clear();
        }

        public override string ToString()
        {
            // Unparsed paths return the raw string, which is null after SetPath with an empty
            // value.
            if (!_parsed)
            {
                return _pathString;
            }

            if (_paths == null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();

            // The depth marker is printed only when there are no masters, e.g. depth 2 with A and
            // B gives "#2.A.B", while master X gives "X.A.B".
            bool printDepth = _depth >= 0 && !HasMasters;
            if (printDepth)
            {
                sb.Append('#');
                if (_depth == BindingPath.MaxDepth)
                {
                    sb.Append('#');
                }
                else
                {
                    sb.Append(_depth);
                }
            }

            var en = GetEnumerator();
            if (!en.MoveNext())
            {
                return sb.ToString();
            }

            if (printDepth)
            {
                sb.Append(".");
            }

            sb.Append(en.Current);
            while (en.MoveNext())
            {
                sb.Append(".");
                sb.Append(en.Current);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Walks _masterPaths from the last entry down to 0, then _paths from 0 upward. Because
        /// masters on nearer objects are added first, the outermost master's segments come first.
        /// </summary>
        private struct Enumerator : IPathEnumerator
        {
            private readonly BindingPath _path;
            private bool _masters;
            private int _pos;

            public Enumerator(BindingPath path)
            {
                _path = path;
                _masters = path.HasMasters;
                // Starts one past the end for masters, since MoveNext decrements, and at -1 for
                // own segments.
                _pos = path.HasMasters ? path._masterPaths.Count : -1;
            }

            public int Count
            {
                get
                {
                    int cnt = _path._masterPaths.Count;
                    if (_path._paths != null)
                    {
                        cnt += _path._paths.Count;
                    }
                    return cnt;
                }
            }

            public string Current
            {
                get
                {
                    List<string> list = _masters ? _path._masterPaths : _path._paths;
                    // Null before the first MoveNext or past the end.
                    return list == null || _pos < 0 || _pos >= list.Count ? null : list[_pos];
                }
            }

            public int CurrentAsIndex
            {
                get
                {
                    string cur = Current;
                    // Only a bracketed integer such as "[3]" gives an index; anything else,
                    // including "[]", gives -1.
                    if (cur == null || cur.Length < 3 || cur[0] != '[' || cur[cur.Length - 1] != ']')
                    {
                        return -1;
                    }
                    string indexStr = cur.Substring(1, cur.Length - 2);
                    int index;
                    return !int.TryParse(indexStr, out index) ? -1 : index;
                }
            }

            public bool CanMoveNext()
            {
                // Without own segments nothing is yielded, masters included.
                if (_path._paths == null)
                {
                    return false;
                }

                if (_masters)
                {
                    // At the last master this switches to own segments as a side effect; MoveNext
                    // then steps _pos from -1 to 0.
                    if (_pos == 0)
                    {
                        if (_path._paths.Count <= 0)
                        {
                            return false;
                        }

                        _masters = false;
                        _pos = -1;
                    }
                    return true;  
                }
                return _pos < _path._paths.Count - 1;
            }

            public bool MoveNext()
            {
                bool next = CanMoveNext();
                if (next)
                {
                    // Masters step down, own segments step up.
                    _pos += _masters ? -1 : 1;
                }
                return next;
            }
        }
    }
}
