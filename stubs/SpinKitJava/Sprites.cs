// Stand-in of the Java spinner library's com.github.talravan.android.spinkit.sprite package: sprites keep colour, alpha, scale and delay; containers hold their children.
using Java.Interop;
using Java.Interop.Framework;

namespace Com.Github.Talravan.Spinkit.Sprites
{
	/// <summary>
	/// Only these values are kept in this stub; the library's Sprite also takes bounds, draws
	/// itself and runs the animator that onCreateAnimation builds.
	/// </summary>
	[JavaClass("com/github/talravan/android/spinkit/sprite/Sprite")]
	public abstract class Sprite : Drawable
	{
		int alpha = 255;
		float scale = 1f;
		float scaleX = 1f;
		float scaleY = 1f;
		int rotate;
		int rotateX;
		int rotateY;
		int animationDelay;

		public abstract int getColor();

		public abstract void setColor(int color);

		public override int getAlpha() => alpha;

		public override void setAlpha(int alpha) { this.alpha = alpha; }

		public int getAnimationDelay() => animationDelay;

		public Sprite setAnimationDelay(int animationDelay)
		{
			this.animationDelay = animationDelay;
			return this;
		}

		public float getScale() => scale;

		public void setScale(float scale)
		{
			this.scale = scale;
			setScaleX(scale);
			setScaleY(scale);
		}

		public float getScaleX() => scaleX;

		public void setScaleX(float scaleX) { this.scaleX = scaleX; }

		public float getScaleY() => scaleY;

		public void setScaleY(float scaleY) { this.scaleY = scaleY; }

		public int getRotate() => rotate;

		public void setRotate(int rotate) { this.rotate = rotate; }

		public int getRotateX() => rotateX;

		public void setRotateX(int rotateX) { this.rotateX = rotateX; }

		public int getRotateY() => rotateY;

		public void setRotateY(int rotateY) { this.rotateY = rotateY; }

		public abstract ValueAnimator onCreateAnimation();
	}

	[JavaClass("com/github/talravan/android/spinkit/sprite/ShapeSprite")]
	public abstract class ShapeSprite : Sprite
	{
		int baseColor;
		int useColor;

		protected ShapeSprite()
		{
			setColor(unchecked((int)0xFFFFFFFF));
		}

		public override void setColor(int color)
		{
			baseColor = color;
			updateUseColor();
		}

		public override int getColor() => baseColor;

		public int getUseColor() => useColor;

		public override void setAlpha(int alpha)
		{
			base.setAlpha(alpha);
			updateUseColor();
		}

		void updateUseColor()
		{
			int alpha = getAlpha();
			alpha += alpha >> 7;
			int baseAlpha = (int)((uint)baseColor >> 24);
			int useAlpha = baseAlpha * alpha >> 8;
			useColor = (int)((uint)(baseColor << 8) >> 8) | (useAlpha << 24);
		}
	}

	[JavaClass("com/github/talravan/android/spinkit/sprite/CircleSprite")]
	public class CircleSprite : ShapeSprite
	{
		public override ValueAnimator onCreateAnimation() => null;
	}

	[JavaClass("com/github/talravan/android/spinkit/sprite/RectSprite")]
	public class RectSprite : ShapeSprite
	{
		public override ValueAnimator onCreateAnimation() => null;
	}

	[JavaClass("com/github/talravan/android/spinkit/sprite/RingSprite")]
	public class RingSprite : ShapeSprite
	{
		public override ValueAnimator onCreateAnimation() => null;
	}

	[JavaClass("com/github/talravan/android/spinkit/sprite/SpriteContainer")]
	public abstract class SpriteContainer : Sprite
	{
		readonly Sprite[] sprites;
		int color;

		protected SpriteContainer()
		{
			sprites = onCreateChild();
			onChildCreated(sprites);
		}

		public abstract Sprite[] onCreateChild();

		public virtual void onChildCreated(params Sprite[] sprites) { }

		public int getChildCount() => sprites == null ? 0 : sprites.Length;

		public Sprite getChildAt(int index) => sprites == null ? null : sprites[index];

		public override void setColor(int color)
		{
			this.color = color;
			for (int i = 0; i < getChildCount(); i++)
				getChildAt(i).setColor(color);
		}

		public override int getColor() => color;

		public override ValueAnimator onCreateAnimation() => null;
	}

	/// <summary>
	/// Empty here, while the library's version rotates each child around the centre as it draws, so
	/// the dots of Circle and FadingCircle sit in a ring.
	/// </summary>
	[JavaClass("com/github/talravan/android/spinkit/sprite/CircleLayoutContainer")]
	public abstract class CircleLayoutContainer : SpriteContainer
	{
	}
}
