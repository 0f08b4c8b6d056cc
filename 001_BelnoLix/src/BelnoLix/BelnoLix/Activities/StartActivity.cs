/*
 * Launcher activity that immediately starts LoginActivity and finishes itself, so it is not left
 * on the back stack.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace BelnoLix
{
	[Activity (Label = "BelnoLix", MainLauncher = true)]
	public class StartActivity : Activity
	{
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			StartActivity (new Intent (this, typeof(LoginActivity)));
			Finish ();
		}
	}
}
