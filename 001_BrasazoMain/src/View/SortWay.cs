/*
 * Two options, IsAutoSort and NotSort, for sorting behaviour.
 */
namespace Brasazo.Main.View
{
    public enum SortWay { IsAutoSort, NotSort }
}
