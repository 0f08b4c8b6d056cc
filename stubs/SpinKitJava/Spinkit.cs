// Stand-in of the Java spinner library's com.github.talravan.android.spinkit package: the Style enum, SpriteFactory and SpinKitView.
using System;
using System.Globalization;
using Com.Github.Talravan.Spinkit.Sprites;
using Com.Github.Talravan.Spinkit.Styles;
using Java.Interop;
using Java.Interop.Framework;

namespace Com.Github.Talravan.Spinkit
{
	[JavaClass("com/github/talravan/android/spinkit/Style")]
	public sealed class Style : JavaEnum
	{
		public static readonly Style ROTATING_PLANE = new Style("ROTATING_PLANE", 0);
		public static readonly Style DOUBLE_BOUNCE = new Style("DOUBLE_BOUNCE", 1);
		public static readonly Style WAVE = new Style("WAVE", 2);
		public static readonly Style WANDERING_CUBES = new Style("WANDERING_CUBES", 3);
		public static readonly Style PULSE = new Style("PULSE", 4);
		public static readonly Style CHASING_DOTS = new Style("CHASING_DOTS", 5);
		public static readonly Style THREE_BOUNCE = new Style("THREE_BOUNCE", 6);
		public static readonly Style CIRCLE = new Style("CIRCLE", 7);
		public static readonly Style CUBE_GRID = new Style("CUBE_GRID", 8);
		public static readonly Style FADING_CIRCLE = new Style("FADING_CIRCLE", 9);
		public static readonly Style FOLDING_CUBE = new Style("FOLDING_CUBE", 10);
		public static readonly Style ROTATING_CIRCLE = new Style("ROTATING_CIRCLE", 11);
		public static readonly Style MULTIPLE_PULSE = new Style("MULTIPLE_PULSE", 12);
		public static readonly Style PULSE_RING = new Style("PULSE_RING", 13);
		public static readonly Style MULTIPLE_PULSE_RING = new Style("MULTIPLE_PULSE_RING", 14);

		static readonly Style[] VALUES =
		{
			ROTATING_PLANE, DOUBLE_BOUNCE, WAVE, WANDERING_CUBES, PULSE, CHASING_DOTS, THREE_BOUNCE, CIRCLE,
			CUBE_GRID, FADING_CIRCLE, FOLDING_CUBE, ROTATING_CIRCLE, MULTIPLE_PULSE, PULSE_RING, MULTIPLE_PULSE_RING,
		};

		Style(string name, int ordinal) : base(name, ordinal) { }

		public static Style[] values() => (Style[])VALUES.Clone();

		public static Style valueOf(string name)
		{
			foreach (Style s in VALUES)
				if (s.name() == name)
					return s;
			throw new ArgumentException("No enum constant com.github.talravan.android.spinkit.Style." + name);
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/SpriteFactory")]
	public class SpriteFactory : JavaObject
	{
		public static Sprite create(Style style)
		{
			switch (style.ordinal())
			{
				case 0: return new RotatingPlane();
				case 1: return new DoubleBounce();
				case 2: return new Wave();
				case 3: return new WanderingCubes();
				case 4: return new Pulse();
				case 5: return new ChasingDots();
				case 6: return new ThreeBounce();
				case 7: return new Circle();
				case 8: return new CubeGrid();
				case 9: return new FadingCircle();
				case 10: return new FoldingCube();
				case 11: return new RotatingCircle();
				case 12: return new MultiplePulse();
				case 13: return new PulseRing();
				case 14: return new MultiplePulseRing();
				default: return null;
			}
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/SpinKitView")]
	public class SpinKitView : ProgressBar
	{
		Style style = Style.ROTATING_PLANE;
		int color = unchecked((int)0xFFFFFFFF);
		Sprite sprite;

		public SpinKitView(Context context) : this(context, null) { }

		public SpinKitView(Context context, AttributeSet attrs) : this(context, attrs, 0) { }

		public SpinKitView(Context context, AttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }

		public SpinKitView(Context context, AttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			ReadAttributes(attrs);
			init();
			setIndeterminate(true);
		}

		/// <summary>
		/// Raw attribute strings on the view itself are read here, unlike the library, which
		/// resolves them with obtainStyledAttributes and so also applies default styles, themes and
		/// color resources; only a # color literal is taken, six digits or fewer getting full
		/// alpha, so #FF0000 becomes 0xFFFF0000.
		/// </summary>
		void ReadAttributes(AttributeSet attrs)
		{
			if (attrs == null)
				return;
			for (int i = 0; i < attrs.getAttributeCount(); i++)
			{
				string name = attrs.getAttributeName(i) ?? "";
				string value = attrs.getAttributeValue(i) ?? "";
				if (name.EndsWith("SpinKit_Style"))
				{
					// A name such as ThreeBounce or three_bounce, compared without underscores or
					// case, or an ordinal such as 6, selects THREE_BOUNCE; any other value keeps
					// the default.
					string wanted = value.Replace("_", "");
					foreach (Style s in Style.values())
						if (string.Equals(s.name().Replace("_", ""), wanted, StringComparison.OrdinalIgnoreCase) || value == s.ordinal().ToString(CultureInfo.InvariantCulture))
							style = s;
				}
				else if (name.EndsWith("SpinKit_Color") && value.StartsWith("#"))
				{
					string hex = value.Substring(1);
					uint argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
					color = unchecked((int)(hex.Length <= 6 ? argb | 0xFF000000 : argb));
				}
			}
		}

		void init()
		{
			Sprite created = SpriteFactory.create(style);
			created.setColor(color);
			setIndeterminateDrawable(created);
		}

		public override void setIndeterminateDrawable(Drawable d)
		{
			if (!(d is Sprite s))
				throw new ArgumentException("this d must be instanceof Sprite");
			setIndeterminateDrawable(s);
		}

		public void setIndeterminateDrawable(Sprite d)
		{
			base.setIndeterminateDrawable(d);
			sprite = d;
			if (sprite.getColor() == 0)
				sprite.setColor(color);
			invalidate();
		}

		public override Drawable getIndeterminateDrawable() => sprite;

		public Style getStyle() => style;

		public void setColor(int color)
		{
			this.color = color;
			if (sprite != null)
				sprite.setColor(color);
			invalidate();
		}
	}
}
