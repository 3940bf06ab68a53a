/*
 * Resizes a macOS window to a requested size once it is created: OpenAt waits for the window's
 * Created event, then watches the scene's effective geometry and asks for the size until the frame
 * matches or the attempts run out.
 */
using CoreGraphics;
using Foundation;
using Microsoft.Extensions.Localization;
using UIKit;

namespace SylaZa.Maui;

public sealed class App : Application
{
	private IStringLocalizer<Ui.App> _text;

	public App(IStringLocalizer<Ui.App> text)
	{
		_text = text;
	}

	private static readonly Size TheOpening = new(1280, 800);
	private static readonly Size TheSmallest = new(1024, 640);
	private static void OpenAt(Window window, Size size)
	{
		EventHandler? created = null;
		created = delegate
		{
			// Unhooking first means only the first Created event does this work.
			window.Created -= created;
            if (window.Handler?.PlatformView is UIWindow platformWindow && platformWindow.WindowScene is { } scene)
            {
                var asked = 0;
                IDisposable? watch = null;
                // Initial makes the callback run at once with the current frame, so the first
                // request does not wait for a change.
                watch = scene.AddObserver(TheGeometry, NSKeyValueObservingOptions.New | NSKeyValueObservingOptions.Initial, change =>
                {
                    var frame = scene.EffectiveGeometry.SystemFrame;
                    // Stops when width and height both match, or after five unmet requests, such
                    // as when the system keeps a different size.
                    if ((double)frame.Width == size.Width && (double)frame.Height == size.Height || asked == TheAttempts)
                    {
                        watch?.Dispose();
                        return;
                    }
                    asked++;
                    // Keeps the current origin and changes only the size; failures are ignored.
                    scene.RequestGeometryUpdate(new UIWindowSceneGeometryPreferencesMac(new CGRect(frame.X, frame.Y, size.Width, size.Height)), error => { });
                });
            }
        };
		window.Created += created;
	}

	private const int TheAttempts = 5;
	private const string TheGeometry = "effectiveGeometry";
}
