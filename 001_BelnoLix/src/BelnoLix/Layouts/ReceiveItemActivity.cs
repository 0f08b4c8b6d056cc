/*
 * Provides a static accessor that hands callers the Type of ReceiveItemActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	public static class ElmetroActivityManager
	{
		/// <summary>
		/// No activity instance is created; only the class's Type object is returned.
		/// </summary>
		public static Type GetTypeForReceiveItemActivity()
		{
			return typeof(ReceiveItemActivity);
		}
	}
}
