/*
 * Names the kinds of damage a hit can deal.
 */
namespace stick.dao
{
    public enum DamageType
    {
        Node, Physical, Magic, Toxic
    }
}
