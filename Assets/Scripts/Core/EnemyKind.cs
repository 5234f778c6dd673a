/*
 * Six enemy kinds; spawned enemy objects are named after these values.
 */
namespace VeilWardens.Core
{
    public enum EnemyKind
    {
        Gloamling,
        Cinderhound,
        Hollowshell,
        MarrowKing,
        WeepingChoir,
        Veilbearer,
    }
}
