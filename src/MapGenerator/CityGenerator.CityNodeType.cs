/*
 * Values are explicit, so declaration order is irrelevant; Untouched = 0 is the zero default.
 */
namespace MapGenerator {
    public enum CityNodeType {
        BuildingFinalized = 3,
        BuildingUnfinalized = 2,
        Street = 1,
        Untouched = 0
    }
}
