//#######################################################################
namespace Assets.ViewModel.Base.Common.Misc
{
    //###################################################################
    public enum DateFormatModes
    {
        /// <summary>
        /// Values run from 3 to 6, so default(DateFormatModes), which is 0, matches no named
        /// member.
        /// </summary>
        Short                    = 3,
        ThreeValues              = 4,
        WithoutSeconds           = 5,
        Full                     = 6,
    }

    //###################################################################
}
