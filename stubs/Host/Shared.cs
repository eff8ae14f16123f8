// Stand-in for the host's SDK: its shared helpers (cache, URI parsing, document types, log).
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared
{
    /// <summary>
    /// Keeps at most maxCount entries for at most maxAge, least recently used out first; a null
    /// key finds nothing.
    /// </summary>
    public class LruCache<TKey, TValue>
    {
        private readonly int? maxCount;
        private readonly TimeSpan? maxAge;
        private readonly LinkedList<(TKey Key, TValue Value, DateTime Added)> order = new();
        private readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, DateTime Added)>> entries = new();

        public LruCache(int? maxCount, TimeSpan? maxAge)
        {
            this.maxCount = maxCount;
            this.maxAge = maxAge;
        }

        /// <summary>The host's longer form; its caller passes no comparer, callback, clock or sliding age.</summary>
        public LruCache(int? maxCount, TimeSpan? maxAge, IEqualityComparer<TKey> comparer, Action<TKey, TValue> onRemoved, Func<DateTime> clock, bool slidingAge) : this(maxCount, maxAge)
        {
        }

        public TValue this[TKey key]
        {
            set
            {
                lock (order)
                {
                    if (entries.TryGetValue(key, out var old))
                        order.Remove(old);
                    entries[key] = order.AddFirst((key, value, DateTime.UtcNow));
                    while (maxCount != null && order.Count > maxCount)
                    {
                        entries.Remove(order.Last.Value.Key);
                        order.RemoveLast();
                    }
                }
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            if (key == null)
                return default;
            lock (order)
            {
                if (!entries.TryGetValue(key, out var node))
                    return default;
                order.Remove(node);
                if (maxAge != null && DateTime.UtcNow - node.Value.Added > maxAge)
                {
                    entries.Remove(key);
                    return default;
                }
                order.AddFirst(node);
                return node.Value.Value;
            }
        }
    }
}

namespace Finkit.ManicTime.Shared
{
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; }
        public TSecond Second { get; }
    }

    public class Quadruple<TFirst, TSecond, TThird, TFourth>
    {
        public Quadruple(TFirst first, TSecond second, TThird third, TFourth fourth)
        {
            First = first;
            Second = second;
            Third = third;
            Fourth = fourth;
        }

        public TFirst First { get; }
        public TSecond Second { get; }
        public TThird Third { get; }
        public TFourth Fourth { get; }
    }
}

namespace Finkit.ManicTime.Shared.Enums
{
    public static class DocumentTypes
    {
        public const string Address = "Address";
        public const string Folder = "Folder";
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        /// <summary>Runs the action, trying again up to three times while it fails with an IOException.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (System.IO.IOException) when (attempt < 4)
                {
                    System.Threading.Thread.Sleep(100 * attempt);
                }
            }
        }
    }

    public static class UriParserHelper
    {
        public static Uri TryParse(string text)
        {
            return Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri : null;
        }
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    /// <summary>Writes the parts' log lines to standard error.</summary>
    public static class ApplicationLog
    {
        public static void WriteDebug(Exception exception) => Console.Error.WriteLine("debug: " + exception.Message);

        public static void WriteError(Exception exception) => Console.Error.WriteLine("error: " + exception);

        public static void WriteInfo(string format, params object[] args) => Console.Error.WriteLine("info: " + string.Format(format, args));
    }
}
