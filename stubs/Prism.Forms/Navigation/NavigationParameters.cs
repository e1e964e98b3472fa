// Stand-in for Prism's NavigationParameters (Prism.Navigation): named values handed from one page to the next.
using System.Collections;
using System.Collections.Generic;

namespace Prism.Navigation
{
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Add(string key, object value) => _values.Add(key, value);

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        // The value under the key, or default(T) when the key is missing or holds no T.
        public T GetValue<T>(string key) => _values.TryGetValue(key, out var value) && value is T t ? t : default;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
