/*
 * Mutable key/value pair whose ToString gives "key=value"; for example, key 3 and value "x" give
 * "3=x".
 */
namespace DrameTia
{
	public class KeyValuePairWritable<K, V>
	{
		public K Key { get; set; }
		public V Value { get; set; }

		public KeyValuePairWritable()
		{
		}

		public KeyValuePairWritable(K key, V value)
		{
			Key = key;
			Value = value;
		}

		public override string ToString()
		{
			return string.Format("{0}={1}", Key, Value);
		}
	}
}
