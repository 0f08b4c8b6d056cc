// Stand-in of the Java spinner library's com.github.talravan.android.spinkit.style package: each style and the child sprites it is made of.
using Com.Github.Talravan.Spinkit.Sprites;
using Java.Interop;

namespace Com.Github.Talravan.Spinkit.Styles
{
	/// <summary>
	/// No class in this file overrides onCreateAnimation, so every style keeps the null animator of
	/// its base sprite and nothing moves; the library's styles each build an animator there that
	/// plays from the starting scales and alphas set below and is offset by the delays set below.
	/// </summary>
	[JavaClass("com/github/talravan/android/spinkit/style/RotatingPlane")]
	public class RotatingPlane : RectSprite
	{
	}

	[JavaClass("com/github/talravan/android/spinkit/style/Pulse")]
	public class Pulse : CircleSprite
	{
		public Pulse() { setScale(0f); }
	}

	[JavaClass("com/github/talravan/android/spinkit/style/RotatingCircle")]
	public class RotatingCircle : CircleSprite
	{
	}

	[JavaClass("com/github/talravan/android/spinkit/style/PulseRing")]
	public class PulseRing : RingSprite
	{
		public PulseRing() { setScale(0f); }
	}

	[JavaClass("com/github/talravan/android/spinkit/style/DoubleBounce")]
	public class DoubleBounce : SpriteContainer
	{
		public override Sprite[] onCreateChild() => new Sprite[] { new Bounce(), new Bounce() };

		public override void onChildCreated(params Sprite[] sprites)
		{
			base.onChildCreated(sprites);
			sprites[1].setAnimationDelay(-1000);
		}

		[JavaClass("com/github/talravan/android/spinkit/style/DoubleBounce$Bounce")]
		class Bounce : CircleSprite
		{
			public Bounce()
			{
				setAlpha(153);
				setScale(0f);
			}
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/style/Wave")]
	public class Wave : SpriteContainer
	{
		public override Sprite[] onCreateChild()
		{
			Sprite[] items = new Sprite[5];
			for (int i = 0; i < items.Length; i++)
				items[i] = new WaveItem();
			return items;
		}

		public override void onChildCreated(params Sprite[] sprites)
		{
			base.onChildCreated(sprites);
			for (int i = 0; i < sprites.Length; i++)
				sprites[i].setAnimationDelay(-1200 + i * 100);
		}

		[JavaClass("com/github/talravan/android/spinkit/style/Wave$WaveItem")]
		class WaveItem : RectSprite
		{
			public WaveItem() { setScaleY(0.4f); }
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/style/WanderingCubes")]
	public class WanderingCubes : SpriteContainer
	{
		public override Sprite[] onCreateChild() => new Sprite[] { new Cube(), new Cube() };

		public override void onChildCreated(params Sprite[] sprites)
		{
			base.onChildCreated(sprites);
			sprites[1].setAnimationDelay(-900);
		}

		[JavaClass("com/github/talravan/android/spinkit/style/WanderingCubes$Cube")]
		class Cube : RectSprite
		{
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/style/ChasingDots")]
	public class ChasingDots : SpriteContainer
	{
		public override Sprite[] onCreateChild() => new Sprite[] { new Dot(), new Dot() };

		public override void onChildCreated(params Sprite[] sprites)
		{
			base.onChildCreated(sprites);
			sprites[1].setAnimationDelay(-1000);
		}

		[JavaClass("com/github/talravan/android/spinkit/style/ChasingDots$Dot")]
		class Dot : CircleSprite
		{
			public Dot() { setScale(0f); }
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/style/ThreeBounce")]
	public class ThreeBounce : SpriteContainer
	{
		public override Sprite[] onCreateChild() => new Sprite[] { new Bounce(), new Bounce(), new Bounce() };

		public override void onChildCreated(params Sprite[] sprites)
		{
			base.onChildCreated(sprites);
			sprites[1].setAnimationDelay(160);
			sprites[2].setAnimationDelay(320);
		}

		[JavaClass("com/github/talravan/android/spinkit/style/ThreeBounce$Bounce")]
		class Bounce : CircleSprite
		{
			public Bounce() { setScale(0f); }
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/style/Circle")]
	public class Circle : CircleLayoutContainer
	{
		public override Sprite[] onCreateChild()
		{
			Sprite[] dots = new Sprite[12];
			for (int i = 0; i < dots.Length; i++)
				dots[i] = new Dot();
			return dots;
		}

		public override void onChildCreated(params Sprite[] sprites)
		{
			base.onChildCreated(sprites);
			for (int i = 0; i < sprites.Length; i++)
				sprites[i].setAnimationDelay(1200 / 12 * i - 1200);
		}

		[JavaClass("com/github/talravan/android/spinkit/style/Circle$Dot")]
		class Dot : CircleSprite
		{
			public Dot() { setScale(0f); }
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/style/CubeGrid")]
	public class CubeGrid : SpriteContainer
	{
		static readonly int[] delays = { 200, 300, 400, 100, 200, 300, 0, 100, 200 };

		public override Sprite[] onCreateChild()
		{
			Sprite[] items = new Sprite[9];
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = new GridItem();
				items[i].setAnimationDelay(delays[i]);
			}
			return items;
		}

		[JavaClass("com/github/talravan/android/spinkit/style/CubeGrid$GridItem")]
		class GridItem : RectSprite
		{
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/style/FadingCircle")]
	public class FadingCircle : CircleLayoutContainer
	{
		public override Sprite[] onCreateChild()
		{
			Sprite[] dots = new Sprite[12];
			for (int i = 0; i < dots.Length; i++)
				dots[i] = new Dot();
			return dots;
		}

		public override void onChildCreated(params Sprite[] sprites)
		{
			base.onChildCreated(sprites);
			for (int i = 0; i < sprites.Length; i++)
				sprites[i].setAnimationDelay(1200 / 12 * i - 1200);
		}

		[JavaClass("com/github/talravan/android/spinkit/style/FadingCircle$Dot")]
		class Dot : CircleSprite
		{
			public Dot() { setAlpha(0); }
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/style/FoldingCube")]
	public class FoldingCube : SpriteContainer
	{
		public override Sprite[] onCreateChild()
		{
			Sprite[] cubes = new Sprite[4];
			for (int i = 0; i < cubes.Length; i++)
			{
				cubes[i] = new Cube();
				cubes[i].setAnimationDelay(300 * i - 1200);
			}
			return cubes;
		}

		[JavaClass("com/github/talravan/android/spinkit/style/FoldingCube$Cube")]
		class Cube : RectSprite
		{
			public Cube()
			{
				setAlpha(0);
				setRotateX(-180);
			}
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/style/MultiplePulse")]
	public class MultiplePulse : SpriteContainer
	{
		public override Sprite[] onCreateChild() => new Sprite[] { new Pulse(), new Pulse(), new Pulse() };

		public override void onChildCreated(params Sprite[] sprites)
		{
			base.onChildCreated(sprites);
			for (int i = 0; i < sprites.Length; i++)
				sprites[i].setAnimationDelay(200 * (i + 1));
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/style/MultiplePulseRing")]
	public class MultiplePulseRing : SpriteContainer
	{
		public override Sprite[] onCreateChild() => new Sprite[] { new PulseRing(), new PulseRing(), new PulseRing() };

		public override void onChildCreated(params Sprite[] sprites)
		{
			base.onChildCreated(sprites);
			for (int i = 0; i < sprites.Length; i++)
				sprites[i].setAnimationDelay(200 * (i + 1));
		}
	}
}
