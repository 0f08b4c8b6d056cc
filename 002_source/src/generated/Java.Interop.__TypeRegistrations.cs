/*
 * Registers lookup tables that let the Android runtime turn a Java class name from the spinkit
 * library into the managed type that wraps it. RegisterPackages hands TypeManager five package
 * prefixes together with one converter per prefix, and each converter is one of the per-package
 * lookup methods below. Each lookup method builds its name table in a static field on its first
 * call and then passes that table to Lookup. Lookup asks TypeManager.LookupTypeMapping for the
 * managed type name and resolves it with Type.GetType.
 */
using System;
using System.Linq;
using Android.Runtime;

namespace Java.Interop {
	internal class __TypeRegistrations {

		/// <summary>
		/// Per-package tables stay null until the matching lookup method first runs. Each string
		/// pairs a JNI class name, before the colon, with a managed type name after it.
		/// </summary>
		private static string[] package_com_github_talravan_android_spinkit_animation_mappings;
		private static string[] package_com_github_talravan_android_spinkit_animation_interpolator_mappings;
		private static string[] package_com_github_talravan_android_spinkit_mappings;
		private static string[] package_com_github_talravan_android_spinkit_sprite_mappings;
		private static string[] package_com_github_talravan_android_spinkit_style_mappings;

		/// <summary>
		/// The two arrays are matched by position: the converter at index i serves the package at
		/// index i. Adding, removing or reordering a package means doing the same in both arrays.
		/// </summary>
		public static void RegisterPackages ()
		{
			global::Java.Interop.TypeManager.RegisterPackages (
					new string[] {
						"com/github/talravan/android/spinkit/animation",
						"com/github/talravan/android/spinkit/animation/interpolator",
						"com/github/talravan/android/spinkit",
						"com/github/talravan/android/spinkit/sprite",
						"com/github/talravan/android/spinkit/style",
					},
					new Converter<string, Type>[] {
						new Converter<string, Type> (lookup_com_github_talravan_android_spinkit_animation_package),
						new Converter<string, Type> (lookup_com_github_talravan_android_spinkit_animation_interpolator_package),
						new Converter<string, Type> (lookup_com_github_talravan_android_spinkit_package),
						new Converter<string, Type> (lookup_com_github_talravan_android_spinkit_sprite_package),
						new Converter<string, Type> (lookup_com_github_talravan_android_spinkit_style_package),
					}
			);
		}

		/// <summary>
		/// Returns null in two cases: the table has no entry for javaType, or the name is found but
		/// Type.GetType cannot resolve it. The one-argument Type.GetType returns null rather than
		/// throwing for an unknown type, and a name without an assembly part is searched only in
		/// the calling assembly and the core library.
		/// </summary>
		private static System.Type Lookup (string[] mappings, string javaType)
		{
			string t = TypeManager.LookupTypeMapping (mappings, javaType);
			if (t == null)
				return null;

			return Type.GetType (t);
		}
		/// <summary>
		/// klass is a slash-separated JNI name such as
		/// com/github/talravan/android/spinkit/animation/IntProperty. Names containing $ are Java
		/// nested classes, and their managed names put / between the outer and inner type.
		/// </summary>
		static Type lookup_com_github_talravan_android_spinkit_animation_package (string klass)
		{
			// The array is assigned once and then reused; building it again would only produce the
			// same contents.
			if (package_com_github_talravan_android_spinkit_animation_mappings == null)
				package_com_github_talravan_android_spinkit_animation_mappings = new string[] {
						"com/github/talravan/android/spinkit/animation/AnimationUtils:Talravan.Spinkit.Animations.AnimationUtils",
						"com/github/talravan/android/spinkit/animation/FloatProperty:Talravan.Spinkit.Animations.FloatProperty",
						"com/github/talravan/android/spinkit/animation/IntProperty:Talravan.Spinkit.Animations.IntProperty",
						"com/github/talravan/android/spinkit/animation/SpriteAnimatorBuilder:Talravan.Spinkit.Animations.SpriteAnimatorBuilder",
						"com/github/talravan/android/spinkit/animation/SpriteAnimatorBuilder$FloatFrameData:Talravan.Spinkit.Animations.SpriteAnimatorBuilder/FloatFrameData",
						"com/github/talravan/android/spinkit/animation/SpriteAnimatorBuilder$FrameData:Talravan.Spinkit.Animations.SpriteAnimatorBuilder/FrameData",
						"com/github/talravan/android/spinkit/animation/SpriteAnimatorBuilder$IntFrameData:Talravan.Spinkit.Animations.SpriteAnimatorBuilder/IntFrameData",
				};

			return Lookup (package_com_github_talravan_android_spinkit_animation_mappings, klass);
		}

		/// <summary>
		/// Follows the same lazy pattern as the animation lookup, covering the three classes of the
		/// interpolator subpackage.
		/// </summary>
		static Type lookup_com_github_talravan_android_spinkit_animation_interpolator_package (string klass)
		{
			if (package_com_github_talravan_android_spinkit_animation_interpolator_mappings == null)
				package_com_github_talravan_android_spinkit_animation_interpolator_mappings = new string[] {
						"com/github/talravan/android/spinkit/animation/interpolator/Ease:Talravan.Spinkit.Animations.Interpolators.Ease",
						"com/github/talravan/android/spinkit/animation/interpolator/KeyFrameInterpolator:Talravan.Spinkit.Animations.Interpolators.KeyFrameInterpolator",
						"com/github/talravan/android/spinkit/animation/interpolator/PathInterpolatorCompat:Talravan.Spinkit.Animations.Interpolators.PathInterpolatorCompat",
				};

			return Lookup (package_com_github_talravan_android_spinkit_animation_interpolator_mappings, klass);
		}

		/// <summary>
		/// Covers only classes directly in the root spinkit package, including SpinKitView,
		/// SpriteFactory and the Style enum; classes in subpackages live in the other tables.
		/// </summary>
		static Type lookup_com_github_talravan_android_spinkit_package (string klass)
		{
			if (package_com_github_talravan_android_spinkit_mappings == null)
				package_com_github_talravan_android_spinkit_mappings = new string[] {
						"com/github/talravan/android/spinkit/SpinKitView:Talravan.Spinkit.SpinKitView",
						"com/github/talravan/android/spinkit/SpriteFactory:Talravan.Spinkit.SpriteFactory",
						"com/github/talravan/android/spinkit/Style:Talravan.Spinkit.Style",
				};

			return Lookup (package_com_github_talravan_android_spinkit_mappings, klass);
		}

		/// <summary>
		/// Sprite$10 and Sprite$11 are Java nested classes of Sprite, mapped to the managed nested
		/// types _10 and _11.
		/// </summary>
		static Type lookup_com_github_talravan_android_spinkit_sprite_package (string klass)
		{
			if (package_com_github_talravan_android_spinkit_sprite_mappings == null)
				package_com_github_talravan_android_spinkit_sprite_mappings = new string[] {
						"com/github/talravan/android/spinkit/sprite/CircleLayoutContainer:Talravan.Spinkit.Sprites.CircleLayoutContainer",
						"com/github/talravan/android/spinkit/sprite/CircleSprite:Talravan.Spinkit.Sprites.CircleSprite",
						"com/github/talravan/android/spinkit/sprite/RectSprite:Talravan.Spinkit.Sprites.RectSprite",
						"com/github/talravan/android/spinkit/sprite/RingSprite:Talravan.Spinkit.Sprites.RingSprite",
						"com/github/talravan/android/spinkit/sprite/ShapeSprite:Talravan.Spinkit.Sprites.ShapeSprite",
						"com/github/talravan/android/spinkit/sprite/Sprite:Talravan.Spinkit.Sprites.Sprite",
						"com/github/talravan/android/spinkit/sprite/Sprite$10:Talravan.Spinkit.Sprites.Sprite/_10",
						"com/github/talravan/android/spinkit/sprite/Sprite$11:Talravan.Spinkit.Sprites.Sprite/_11",
						"com/github/talravan/android/spinkit/sprite/SpriteContainer:Talravan.Spinkit.Sprites.SpriteContainer",
				};

			return Lookup (package_com_github_talravan_android_spinkit_sprite_mappings, klass);
		}

		/// <summary>
		/// Holds one entry per class in the style package, fifteen in all, each mapped into the
		/// Talravan.Spinkit.Styles namespace.
		/// </summary>
		static Type lookup_com_github_talravan_android_spinkit_style_package (string klass)
		{
			if (package_com_github_talravan_android_spinkit_style_mappings == null)
				package_com_github_talravan_android_spinkit_style_mappings = new string[] {
						"com/github/talravan/android/spinkit/style/ChasingDots:Talravan.Spinkit.Styles.ChasingDots",
						"com/github/talravan/android/spinkit/style/Circle:Talravan.Spinkit.Styles.Circle",
						"com/github/talravan/android/spinkit/style/CubeGrid:Talravan.Spinkit.Styles.CubeGrid",
						"com/github/talravan/android/spinkit/style/DoubleBounce:Talravan.Spinkit.Styles.DoubleBounce",
						"com/github/talravan/android/spinkit/style/FadingCircle:Talravan.Spinkit.Styles.FadingCircle",
						"com/github/talravan/android/spinkit/style/FoldingCube:Talravan.Spinkit.Styles.FoldingCube",
						"com/github/talravan/android/spinkit/style/MultiplePulse:Talravan.Spinkit.Styles.MultiplePulse",
						"com/github/talravan/android/spinkit/style/MultiplePulseRing:Talravan.Spinkit.Styles.MultiplePulseRing",
						"com/github/talravan/android/spinkit/style/Pulse:Talravan.Spinkit.Styles.Pulse",
						"com/github/talravan/android/spinkit/style/PulseRing:Talravan.Spinkit.Styles.PulseRing",
						"com/github/talravan/android/spinkit/style/RotatingCircle:Talravan.Spinkit.Styles.RotatingCircle",
						"com/github/talravan/android/spinkit/style/RotatingPlane:Talravan.Spinkit.Styles.RotatingPlane",
						"com/github/talravan/android/spinkit/style/ThreeBounce:Talravan.Spinkit.Styles.ThreeBounce",
						"com/github/talravan/android/spinkit/style/WanderingCubes:Talravan.Spinkit.Styles.WanderingCubes",
						"com/github/talravan/android/spinkit/style/Wave:Talravan.Spinkit.Styles.Wave",
				};

			return Lookup (package_com_github_talravan_android_spinkit_style_mappings, klass);
		}
	}
}
