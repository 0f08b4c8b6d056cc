/*
 * Console demo of the spinner sprites. It prints the default drawable of a new SpinKitView, then
 * for every Style builds a sprite with SpriteFactory, sets it on a fresh view, colours it and
 * prints one summary line. Describe reports a plain sprite's colour, alpha and scale. For a
 * container it reports the child count, the distinct child types, colours, alphas and scales, and
 * every child's animation delay in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Talravan.Spinkit;
using Talravan.Spinkit.Sprites;

namespace Talravan.Spinkit.Example
{
	public static class Program
	{
		/// <summary>
		/// 0xFF009688 exceeds int.MaxValue, so unchecked is needed; the stored int is negative, and
		/// X8 formatting prints it back as FF009688.
		/// </summary>
		const int Teal = unchecked((int)0xFF009688);

		public static void Main()
		{
			Context context = new ContextWrapper();
			SpinKitView plain = new SpinKitView(context);
			Console.WriteLine("new SpinKitView: " + Describe((Sprite)plain.IndeterminateDrawable));
			Style[] styles = Style.Values();
			Console.WriteLine("styles: " + styles.Length + ", each shown in a SpinKitView coloured #" + Teal.ToString("X8"));
			foreach (Style style in styles)
			{
				SpinKitView view = new SpinKitView(context);
				view.SetIndeterminateDrawable(SpriteFactory.Create(Style.ValueOf(style.Name())));
				view.SetColor(Teal);
				Sprite sprite = (Sprite)view.IndeterminateDrawable;
				// The ordinal is right-aligned in two columns and the style name left-aligned in
				// nineteen.
				Console.WriteLine(string.Format("{0,2} {1,-19} {2}", style.Ordinal(), style, Describe(sprite)));
			}
		}

		static string Describe(Sprite sprite)
		{
			SpriteContainer container = sprite as SpriteContainer;
			if (container == null)
				return string.Format("{0} colour #{1:X8} alpha {2} scale {3}", sprite.GetType().Name, sprite.Color, sprite.Alpha, sprite.Scale);
			List<Sprite> children = new List<Sprite>();
			for (int i = 0; i < container.ChildCount; i++)
				children.Add(container.GetChildAt(i));
			return string.Format("{0} holds {1} x {2} colour {3} alpha {4} scale {5} delays {6}",
				sprite.GetType().Name,
				children.Count,
				string.Join("/", children.Select(c => c.GetType().Name).Distinct()),
				string.Join("/", children.Select(c => "#" + c.Color.ToString("X8")).Distinct()),
				string.Join("/", children.Select(c => c.Alpha).Distinct()),
				string.Join("/", children.Select(c => c.Scale).Distinct()),
				string.Join(",", children.Select(c => c.AnimationDelay)));
		}
	}
}
