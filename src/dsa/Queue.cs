namespace dsa
{
    /// <summary>
    /// First-in first-out queue with the names IKing and KingRight call; it hands on to the
    /// framework's queue.
    /// </summary>
    public class Queue<T>
    {
        private System.Collections.Generic.Queue<T> _queue;

        public Queue(int capacity)
        {
            _queue = new System.Collections.Generic.Queue<T>(capacity);
        }

        public bool empty()
        {
            return _queue.Count == 0;
        }

        public T front()
        {
            return _queue.Peek();
        }

        public void enqueue(T item)
        {
            _queue.Enqueue(item);
        }

        public void dequeue()
        {
            _queue.Dequeue();
        }
    }
}
