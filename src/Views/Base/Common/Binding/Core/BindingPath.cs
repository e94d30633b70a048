/*
 * Stores a dotted binding path as a serialized string and splits it into segments on first use,
 * reading an optional leading depth marker: "#n" sets depth n and "##" sets MaxDepth. Master paths
 * can be added as a prefix, and the enumerator yields every master segment before the path's own
 * segments; once the path is parsed, ToString prints in that same order. SetPath only marks the
 * path unparsed. Validate, GetEnumerator and ToString bring on the parse, and master paths stay
 * until ClearMasterPaths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Core
{
    [Serializable]
    public class BindingPath : IBindingPath
    {
        public const int MaxDepth = int.MaxValue;

        [SerializeField]
        private string _pathString;

        private List<string> _paths;
        private bool _parsed;
        /// <summary>
        /// Depth reads this field without calling Validate, so it matches the current string only
        /// after a parse; -1 means there is no marker.
        /// </summary>
        private int _depth = -1;
        private readonly List<string> _masterPaths = new List<string>();

        [Obsolete("Do not use this ctor via code. User parametrized one")]
        public BindingPath()
        {
        }

        public BindingPath(string path)
        {
            SetPath(path);
        }

        public int Depth
        {
            get { return _depth; }
        }

        public bool IsMaxDepth
        {
            get { return _depth == MaxDepth; }
        }

        public bool HasMasters
        {
            get { return _masterPaths.Count > 0; }
        }

        public bool Empty
        {
            get
            {
                if (_parsed)
                {
                    // Once parsed, a depth-only path such as "#2" counts as non-empty even though
                    // it has no segments.
                    return _depth < 0 && (_paths == null || _paths.Count == 0);
                }
                return string.IsNullOrEmpty(_pathString);
            }
        }

        public void Validate()
        {
            if (!_parsed)
            {
                ParseString();
                _parsed = true;
            }
        }

        public IPathEnumerator GetEnumerator()
        {
            Validate();
            return new Enumerator(this);
        }

        public void SetPath(string path)
        {
            // Only the empty case resets depth and segments at once. Otherwise they keep their old
            // values until the next parse, and master paths are never cleared here.
            if (string.IsNullOrEmpty(path))
            {
                _depth = -1;
                _paths = null;
                _pathString = null;
                _parsed = false;
            }
            else
            {
                _pathString = path;
                _parsed = false;
            }
        }

        private void ParseString()
        {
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
            var rawPath = _pathString.Split('.');
            // "#2.Items.Name" gives depth 2 and segments Items, Name; "##.A" gives MaxDepth and A.
            if (_pathString[0] == '#')
            {
                var sDepth = rawPath[0];
                sDepth = sDepth.Substring(1);
                // TryParse writes 0 when it fails, so a marker such as "#ab" yields depth 0 and
                // its segment is dropped. A negative marker such as "#-1" keeps depth -1, and
                // "#-1" stays as an ordinary segment.
                if (!int.TryParse(sDepth, out _depth)
                    && sDepth.Length == 1 && sDepth[0] == '#')
                {
                    _depth = MaxDepth;
                }
                if (_depth >= 0)
                {
                    AddPaths(rawPath, 1);
                    return;
                }
            }
            AddPaths(rawPath);
        }

        private void AddPaths(string[] parts, int startIndex = 0)
        {
            for (var i = startIndex; i < parts.Length; i++)
            {
                var part = parts[i];
                // Empty parts from doubled or trailing dots, as in "A..B.", are skipped.
                if (!string.IsNullOrEmpty(part))
                {
                    _paths.Add(part);
                }
            }
        }

        /// <summary>
        /// Segments are stored in reverse and the enumerator reads the list backwards. So
        /// AddMasterPath("A.B") followed by AddMasterPath("C") enumerates C, A, B before the own
        /// segments, and each later call becomes the outermost prefix.
        /// </summary>
        public void AddMasterPath(string mPath)
        {
            if (!mPath.Contains("."))
            {
                _masterPaths.Add(mPath);
            }
            else
            {
                var simpleMPath = mPath.Split('.');
                for (var i = simpleMPath.Length - 1; i >= 0; i--)
                {
                    _masterPaths.Add(simpleMPath[i]);
                }
            }
        }

        public void ClearMasterPaths()
        {
            _masterPaths.Clear();
        }

        public override string ToString()
        {
            if (!_parsed)
            {
                return _pathString;
            }
            if (_paths == null)
            {
                return string.Empty;
            }
            var sb = new StringBuilder();
            // The depth marker is printed only when there are no masters; "#2" alone prints as
            // "#2" with no trailing dot.
            var showDepth = _depth >= 0 && !HasMasters;
            if (showDepth)
            {
                sb.Append('#');
                if (_depth == MaxDepth)
                {
                    sb.Append('#');
                }
                else
                {
                    sb.Append(_depth);
                }
            }
            var enumerator = GetEnumerator();
            if (enumerator.MoveNext())
            {
                if (showDepth)
                {
                    sb.Append(".");
                }
                sb.Append(enumerator.Current);
                while (enumerator.MoveNext())
                {
                    sb.Append(".");
                    sb.Append(enumerator.Current);
                }
            }
            return sb.ToString();
        }

        private struct Enumerator : IPathEnumerator
        {
            private readonly BindingPath _path;
            private bool _masters;
            private int _pos;

            public Enumerator(BindingPath path)
            {
                _path = path;
                _masters = path.HasMasters;
                // With masters, the position starts one past the last master, because master
                // segments are read from the end of the list down to index 0.
                _pos = path.HasMasters ? path._masterPaths.Count : -1;
            }

            public int Count
            {
                get
                {
                    var count = _path._masterPaths.Count;
                    if (_path._paths != null)
                    {
                        count += _path._paths.Count;
                    }
                    return count;
                }
            }

            public string Current
            {
                get
                {
                    var path = _masters ? _path._masterPaths : _path._paths;
                    return path != null && _pos >= 0 && _pos < path.Count ? path[_pos] : null;
                }
            }

            public int CurrentAsIndex
            {
                get
                {
                    var sIndex = Current;
                    // Only a bracketed integer yields a value: "[3]" gives 3, while "[]", "[x]"
                    // and plain names give -1.
                    if (sIndex == null || sIndex.Length < 3 || sIndex[0] != '[' || sIndex[sIndex.Length - 1] != ']')
                    {
                        return -1;
                    }
                    var val = sIndex.Substring(1, sIndex.Length - 2);
                    int res;
                    return int.TryParse(val, out res) ? res : -1;
                }
            }

            public bool CanMoveNext()
            {
                // With no own segment list, as for an empty path, nothing is enumerated, not even
                // the master segments.
                if (_path._paths == null)
                {
                    return false;
                }
                if (_masters)
                {
                    // After the last master, at index 0, CanMoveNext itself switches to the own
                    // segments at position -1, so the +1 in MoveNext lands on index 0. Current
                    // reads null if CanMoveNext is called alone at this point.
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
                var res = CanMoveNext();
                if (res)
                {
                    _pos += _masters ? -1 : 1;
                }
                return res;
            }
        }

    }
}
