// Stand-in of Android's android.util.AttributeSet: the attributes of one layout XML element.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.App;

namespace Android.Util
{
	public partial interface IAttributeSet
	{
		int AttributeCount { get; }

		string GetAttributeName(int index);

		string GetAttributeValue(int index);

		string GetAttributeValue(string namespaceUri, string name);

		bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue);

		int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue);

		float GetAttributeFloatValue(string namespaceUri, string attribute, float defaultValue);

		int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue);

		string IdAttribute { get; }

		string ClassAttribute { get; }
	}

	public partial class XmlAttributeSet : Java.Lang.Object, IAttributeSet
	{
		readonly List<XAttribute> attributes;

		public XmlAttributeSet(XElement element)
		{
			Element = element;
			attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
		}

		public XElement Element { get; private set; }

		public int AttributeCount => attributes.Count;

		public string GetAttributeName(int index) => attributes[index].Name.LocalName;

		public string GetAttributeValue(int index) => attributes[index].Value;

		public string GetAttributeValue(string namespaceUri, string name)
		{
			var a = namespaceUri == null ? attributes.FirstOrDefault(x => x.Name.LocalName == name) : Element.Attribute(XName.Get(name, namespaceUri));
			return a?.Value;
		}

		public string Android(string name) => GetAttributeValue(AndroidXml.Android.NamespaceName, name);

		/// <summary>
		/// Only the exact text "true" is true here; Android also accepts "1" and "TRUE".
		/// </summary>
		public bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue)
		{
			var v = GetAttributeValue(namespaceUri, attribute);
			return v == null ? defaultValue : v == "true";
		}

		/// <summary>
		/// Reads decimal only; Android also reads hex written with 0x or #.
		/// </summary>
		public int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue)
		{
			var v = GetAttributeValue(namespaceUri, attribute);
			return v != null && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
		}

		public float GetAttributeFloatValue(string namespaceUri, string attribute, float defaultValue)
		{
			var v = GetAttributeValue(namespaceUri, attribute);
			return v != null && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
		}

		public int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue)
		{
			var v = GetAttributeValue(namespaceUri, attribute);
			if (v == null || !v.StartsWith("@"))
				return defaultValue;
			int slash = v.IndexOf('/');
			if (slash < 0)
				return defaultValue;
			string kind = v.Substring(1, slash - 1).TrimStart('+');
			string name = v.Substring(slash + 1);
			int id = AppResources.IdOf(char.ToUpperInvariant(kind[0]) + kind.Substring(1), name);
			return id == 0 ? defaultValue : id;
		}

		public string IdAttribute => Android("id");

		public string ClassAttribute => GetAttributeValue(null, "class");
	}
}
