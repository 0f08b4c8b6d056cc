// Stand-in of Xamarin.Android's Android.Runtime helpers that are not about JNI: [GeneratedEnum], [Preserve] and the resource id updater.
using System;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed partial class GeneratedEnumAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed partial class PreserveAttribute : Attribute
	{
		public bool AllMembers;

		public bool Conditional;
	}

	public static partial class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}
}
