/*
 * Declares the Pick Group screen as an activity reachable through the
 * elmetro.PickConfirmationGroup action; it adds no members, so all its behaviour comes from
 * ElmetroScanActivityEx.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Views.InputMethods;
using Android.Graphics;
using DrameTia;


namespace BelnoLix
{
    [Activity(Label = "Pick Group"
        , MainLauncher = false
        , LaunchMode = Android.Content.PM.LaunchMode.SingleTop
        , ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation
        , ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait
        , Exported = true)]
    [IntentFilter(new string[] { "elmetro.PickConfirmationGroup" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class PickConfirmationGroupActivity : ElmetroScanActivityEx
    {

    }
}
