using Android.Content;
using Talravan.Spinkit;
using Talravan.Spinkit.Sprites;
using Xunit;

namespace BelnoLix.Tests
{
	public class SpinKitTests
	{
		[Fact]
		public void EachStyleMakesItsSpritesAndAViewColoursThem()
		{
			Style[] styles = Style.Values();
			// Adding or removing a style changes this count.
			Assert.Equal(15, styles.Length);
			Assert.Same(Style.CubeGrid, Style.ValueOf("CUBE_GRID"));
			Assert.Equal("WAVE", Style.Wave.Name());

			SpinKitView view = new SpinKitView(new ContextWrapper());
			Assert.IsType<Talravan.Spinkit.Styles.RotatingPlane>(view.IndeterminateDrawable);

			SpriteContainer grid = Assert.IsType<Talravan.Spinkit.Styles.CubeGrid>(SpriteFactory.Create(Style.CubeGrid));
			view.SetIndeterminateDrawable(grid);
			// Set after the grid is attached, so the colour must reach all 9 cells of the new
			// drawable.
			view.SetColor(unchecked((int)0xFF336699));
			Assert.Same(grid, view.IndeterminateDrawable);
			Assert.Equal(9, grid.ChildCount);
			for (int i = 0; i < grid.ChildCount; i++)
			{
				RectSprite cell = Assert.IsType<RectSprite>(grid.GetChildAt(i));
				Assert.Equal(unchecked((int)0xFF336699), cell.Color);
			}

			ShapeSprite dot = (ShapeSprite)((SpriteContainer)SpriteFactory.Create(Style.DoubleBounce)).GetChildAt(0);
			// Setting alpha 0x80 puts it in the top byte of the colour, giving 0x80FFFFFF.
			Assert.Equal(153, dot.Alpha);
			dot.Alpha = 0x80;
			Assert.Equal(unchecked((int)0x80FFFFFF), dot.UseColor);
		}
	}
}
