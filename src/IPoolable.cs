/*
 * Pooled objects keep their ObjectPool and get request and return hooks.
 */
namespace Brinetor
{
    public interface IPoolable
    {
        ObjectPool objectPool { get; set; }

        void OnRequest();

        void OnReturn();
    }
}
