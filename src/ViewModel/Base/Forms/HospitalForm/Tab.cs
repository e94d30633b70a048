/*
 * The hospital form's tabs: BuildingInfo (0) or Hospital.
 */
namespace Assets.ViewModel.Base.Forms.HospitalForm {
    public enum Tab {
        BuildingInfo = 0,
        Hospital,
    }
}
