/*
 * Contract for a queue with a settable Capacity whose items can also be read, replaced, inserted
 * and removed by position.
 */
namespace RenlaDor.ShellCore
{
    public interface ICircularBuffer<T>
    {
        int Count { get; }
        int Capacity { get; set; }
        T Enqueue(T item);
        T Dequeue();
        void Clear();
        T this[int index] { get; set; }

        int IndexOf(T item);
        void Insert(int index, T item);
        void RemoveAt(int index);
    }
}
