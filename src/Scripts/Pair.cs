/*
 * Generic pair holding two public values, set by the constructor and changeable afterwards.
 */
namespace QuariLor
{
    class SFPair<T1, T2>
    {
        public T1 First= default(T1);
        public T2 Second = default(T2);

        public SFPair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }
}
