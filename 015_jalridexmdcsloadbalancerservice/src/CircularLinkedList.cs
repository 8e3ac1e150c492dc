namespace jalridex.mdcs.load.balancer.service
{
    /// <summary>
    /// Hands out its items in turn, starting again at the first after the last.
    /// </summary>
    internal sealed class CircularLinkedList<T>
    {
        private readonly LinkedList<T> _items;
        private LinkedListNode<T>? _current;
        private readonly object _lock = new();

        public CircularLinkedList(IEnumerable<T> items) => _items = new LinkedList<T>(items);

        public int Count => _items.Count;

        public T Next()
        {
            lock (_lock)
            {
                if (_items.Count == 0) throw new EmptyListException("The list is empty");
                _current = _current?.Next ?? _items.First;
                return _current!.Value;
            }
        }

        public List<T> ToList() => _items.ToList();
    }
}
