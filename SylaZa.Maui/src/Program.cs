using ObjCRuntime;
using UIKit;

namespace SylaZa.Maui;

/// <summary>Where macOS is told what to run.</summary>
public static class Program
{
	public static void Main(string[] args)
	{
        // Null keeps the default UIApplication class; AppDelegate handles the app's lifecycle.
        UIApplication.Main(args, null, typeof(AppDelegate));
    }
}
