/*
 * The features that FeatureMap maps to buttons; ToFeatureBlock writes one byte for each member, in
 * declared order.
 */
namespace Saitek.Devices.FeatureMapping {
    public enum Id {
        Profile,
        MouseLock,
        ScrollForwards,
        DpiCycling
    }
}
