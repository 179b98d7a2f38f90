/*
 * Android's launcher activity, which hosts the MAUI app under the splash theme.
 */
using Android.App;

namespace EKey_1;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true)]
public class MainActivity : MauiAppCompatActivity
{
}
