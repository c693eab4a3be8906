/*
 * Names the effect kinds a debuff can carry.
 */
namespace stick.dao
{
    public enum DebuffType
    {
        Slow, Stun, Dot, AdditionalHarm
    }
}
