/*
 * Expands id ranges for alliance emblem backgrounds, colors and icons, set in the Inspector, into
 * flat id arrays. It passes itself as the emblem data provider to the CreateAllianceContext found
 * at Path. The arrays and the set of masked backgrounds are built in OnAwake, and
 * IsBackgroundHasMask answers false until then.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.Views.Base.Common.Bindings.Core;

namespace Assets.Views.NGUI.Controls
{
    /// <summary>
    /// Prepares data for generating alliance logo 
    /// </summary>
    public class AllianceLogoHelper : Binding, IAllianceEmblemDataProvider
    {
        // pairs of inclusive ranges: start, end
        public int[] Backgrounds;

        // pairs of inclusive ranges of background ids with mask for emblem
        public int[] BackgroundMasks;

        public int[] Colors;

        public int[] Icons;

        private CreateAllianceContext _context;
        private HashSet<int> _hashMask;

        public int[] BackgroundIds { get; private set; }
        public int[] ColorIds { get; private set; }
        public int[] LogoIds { get; private set; }  

        #region unity events

        protected override void OnAwake()
        {
            base.OnAwake();

            // A set lets a mask check by background id avoid scanning the expanded array.
            _hashMask = new HashSet<int>(ConvertRangesToData(BackgroundMasks));
            BackgroundIds = ConvertRangesToData(Backgrounds);
            ColorIds = ConvertRangesToData(Colors);
            LogoIds = ConvertRangesToData(Icons);
        }

        #endregion

        #region binding events

        protected override void Bind()
        {
            var context = GetContext(Path);
            _context = context.FindInnerContext(Path, this) as CreateAllianceContext;

            if(_context == null)
            {
                return;
            }

            // This object goes to the context as its IAllianceEmblemDataProvider, and nothing is
            // filled when no CreateAllianceContext is found.
            _context.FillData(this);
        }

        protected override void Unbind()
        {
            _context = null;
        }

        #endregion

        /// <summary>
        /// Two passes run over the same pairs: the first sums the range lengths to size the array,
        /// and the second writes the ids in order. Example: [1, 3, 7, 7] gives size 3 + 1 = 4 and
        /// the array [1, 2, 3, 7]. Each end is expected to be no lower than its start.
        /// </summary>
        private int[] ConvertRangesToData(int[] ranges)
        {
            //count size
            var size = 0;
            for (var j = 0; j < ranges.Length; j += 2)
            {
                var left = ranges[j];
                var i = j + 1;
                // An odd trailing value stands alone as a one-id range, so [1, 3, 9] gives [1, 2,
                // 3, 9].
                var right = i < ranges.Length ? ranges[i] : left;
                var step = right - left;
                step++;
                size += step;
            }

            var index = 0;
            var backgroundIds = new int[size];
            for (var j = 0; j < ranges.Length; j += 2)
            {
                var left = ranges[j];
                var i = j + 1;
                var right = i < ranges.Length ? ranges[i] : left;
                for (var k = left; k <= right; k++)
                {
                    backgroundIds[index] = k;
                    index++;
                }
            }

            return backgroundIds;
        }

        public bool IsBackgroundHasMask(int backgroundId)
        {
            if (_hashMask == null)
            {
                return false;
            }

            return _hashMask.Contains(backgroundId);
        }
    }
}
