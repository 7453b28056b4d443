namespace RENVOTIX
{
    /// <summary>
    /// A value stored under a key and a sub-key; CDoubleKeyValueOctMarshal writes them in that
    /// order.
    /// </summary>
    public struct SDoubleKeyValue<TKey, TSubKey, TValue>
    {
        public TKey Key { get; }
        public TSubKey SubKey { get; }
        public TValue Value { get; }

        public SDoubleKeyValue(TKey key, TSubKey subKey, TValue value)
        {
            Key = key;
            SubKey = subKey;
            Value = value;
        }
    }
}
