/*
 * Names the effect kinds a buff can carry.
 */
namespace stick.dao
{
    public enum BuffType { 
        SpeedAdd, AttackRate, Damage, LifeSteal, DamageReduction
    }
}
