// Stand-in of Mono.Android's Java.Interop.TypeManager: maps Java class names to managed peer types through the packages that bindings register.
using System;
using System.Collections.Generic;

namespace Java.Interop
{
	public static class TypeManager
	{
		static readonly object gate = new object();
		static readonly Dictionary<string, List<Converter<string, Type>>> packages = new Dictionary<string, List<Converter<string, Type>>>();
		static readonly Dictionary<string, Type> found = new Dictionary<string, Type>();

		public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
		{
			if (packages == null || lookups == null || packages.Length != lookups.Length)
				throw new ArgumentException("packages and lookups must match");
			lock (gate)
			{
				for (int i = 0; i < packages.Length; i++)
				{
					if (!TypeManager.packages.TryGetValue(packages[i], out List<Converter<string, Type>> list))
						TypeManager.packages[packages[i]] = list = new List<Converter<string, Type>>();
					list.Add(lookups[i]);
				}
				found.Clear();
			}
		}

		public static string LookupTypeMapping(string[] mappings, string javaType)
		{
			string prefix = javaType + ":";
			foreach (string mapping in mappings)
				if (mapping.StartsWith(prefix, StringComparison.Ordinal))
					return mapping.Substring(prefix.Length);
			return null;
		}

		public static Type GetJavaToManagedType(string className)
		{
			lock (gate)
			{
				if (found.TryGetValue(className, out Type known))
					return known;
				Type type = null;
				int slash = className.LastIndexOf('/');
				if (slash > 0 && packages.TryGetValue(className.Substring(0, slash), out List<Converter<string, Type>> lookups))
					foreach (Converter<string, Type> lookup in lookups)
						if ((type = lookup(className)) != null)
							break;
				if (type == null && slash > 0)
					type = typeof(Java.Lang.Object).Assembly.GetType(ManagedName(className));
				found[className] = type;
				return type;
			}
		}

		static string ManagedName(string className)
		{
			string[] parts = className.Replace('$', '+').Split('/');
			for (int i = 0; i < parts.Length - 1; i++)
				parts[i] = char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1);
			return string.Join(".", parts);
		}
	}
}
