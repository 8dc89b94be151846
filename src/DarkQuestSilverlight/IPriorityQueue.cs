/*
 * Generic priority queue contract: Push returns an int, Update takes an int, and Pop and Peek give
 * the front item.
 */
namespace DarkQuestSilverlight
{
    public interface IPriorityQueue<T>
    {
        int Push(T item);
        T Pop();
        T Peek();
        void Update(int i);
    }
}
