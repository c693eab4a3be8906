/*
 * Contract for objects, keyed by uuid, that accept money updates as type and count arrays.
 */
namespace stick
{
    public interface IUpdateMoney
    {
        string uuid { get; set; }
        void updateMoney(int[] type, int[] count);
    }
}
