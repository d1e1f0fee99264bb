/*
 * Toggles a WPF window between full screen and its former look. SetFullScreen saves the style,
 * resize mode and state on entry and puts them back on exit, and BindKey hooks a key gesture to
 * that toggle.
 */
using System;
using System.Windows;
using System.Windows.Input;

public sealed class WindowController
{
	private sealed class FullScreenCommand : ICommand
	{
		private readonly WindowController controller;

		public event EventHandler CanExecuteChanged;

		public FullScreenCommand(WindowController controller)
		{
			this.controller = controller;
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Each run flips the current mode, so one key press both enters and leaves full screen.
		/// </summary>
		public void Execute(object parameter)
		{
			controller.SetFullScreen(!controller.IsFullScreen());
		}
	}

	private readonly Window window;

	private WindowStyle savedStyle;

	private ResizeMode savedResizeMode;

	private WindowState savedState;

	private bool isFullScreen;

	public WindowController(Window window)
	{
		this.window = window;
	}

	public void BindKey(Key key, ModifierKeys modifiers)
	{
		window.InputBindings.Add(new KeyBinding(new FullScreenCommand(this), key, modifiers));
	}

	public bool IsFullScreen()
	{
		return isFullScreen;
	}

	public void SetFullScreen(bool fullScreen)
	{
		// Setting the same mode twice does nothing. Without this guard, a second full-screen call
		// would overwrite the saved values with the borderless ones.
		if (fullScreen == isFullScreen)
		{
			return;
		}
		isFullScreen = fullScreen;
		if (fullScreen)
		{
			savedStyle = window.WindowStyle;
			savedResizeMode = window.ResizeMode;
			savedState = window.WindowState;
			// Going to Normal first makes the later Maximized assignment a real state change, even
			// when the window was already maximized.
			window.WindowState = WindowState.Normal;
			window.WindowStyle = WindowStyle.None;
			window.ResizeMode = ResizeMode.NoResize;
			window.WindowState = WindowState.Maximized;
			window.Topmost = true;
		}
		else
		{
			window.WindowState = savedState;
			window.ResizeMode = savedResizeMode;
			window.WindowStyle = savedStyle;
			// Topmost is not saved, so leaving full screen always sets it to false.
			window.Topmost = false;
		}
	}
}
