// Stand-in for the Soomla store package's namespace (not on these machines): SoldierUpgrade imports Soomla.Store and uses nothing from it, so only the namespace exists.
namespace Soomla.Store
{
    internal static class NamespacePlaceholder
    {
    }
}
