using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace SourceTree
{
	/// <summary>
	/// The borderless window's own chrome: dragging and double-clicking the title bar, and the resize edges.
	/// </summary>
	public partial class MainWindow
	{
		private const int WM_SYSCOMMAND = 0x112;
		private const int SC_SIZE = 0xF000;
		private bool _titlebarPressed;

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// With ClearType on, text in the window keeps sub-pixel rendering though the window draws its own frame.
		/// </summary>
		public bool ClearTypeHack
		{
			get { return RenderOptions.GetClearTypeHint(this) == ClearTypeHint.Enabled; }
			set { RenderOptions.SetClearTypeHint(this, value ? ClearTypeHint.Enabled : ClearTypeHint.Auto); }
		}

		/// <summary>
		/// A maximized borderless window reaches past the screen by its resize border; the layout is inset by it.
		/// </summary>
		private void AdjustBorderForMaximized()
		{
			Thickness border = SystemParameters.WindowResizeBorderThickness;
			this.LayoutRoot.Margin = this.WindowState == WindowState.Maximized
				? new Thickness(border.Left + 4, border.Top + 4, border.Right + 4, border.Bottom + 4)
				: new Thickness(0);
		}

		private void TitlebarRectMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount == 2)
			{
				this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
				this.AdjustBorderForMaximized();
				return;
			}
			_titlebarPressed = true;
			if (this.WindowState != WindowState.Maximized)
				this.DragMove();
		}

		private void TitlebarRectMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_titlebarPressed = false;
		}

		private void TitlebarRectMouseMove(object sender, MouseEventArgs e)
		{
			if (!_titlebarPressed || e.LeftButton != MouseButtonState.Pressed || this.WindowState != WindowState.Maximized)
				return;
			// Dragging a maximized window restores it under the pointer and moves it on.
			Point pointer = PointToScreen(e.GetPosition(this));
			double ratio = e.GetPosition(this).X / this.ActualWidth;
			this.WindowState = WindowState.Normal;
			this.AdjustBorderForMaximized();
			this.Left = pointer.X / this.ScaleFactor - this.Width * ratio;
			this.Top = pointer.Y / this.ScaleFactor - 10;
			_titlebarPressed = false;
			this.DragMove();
		}

		private void ResizeWindow(int direction)
		{
			SendMessage(new WindowInteropHelper(this).Handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + direction), IntPtr.Zero);
		}

		private void ResizeLeft(object sender, MouseButtonEventArgs e) => ResizeWindow(1);

		private void ResizeRight(object sender, MouseButtonEventArgs e) => ResizeWindow(2);

		private void ResizeTop(object sender, MouseButtonEventArgs e) => ResizeWindow(3);

		private void ResizeBottom(object sender, MouseButtonEventArgs e) => ResizeWindow(6);

		private void ResizeLeftBottom(object sender, MouseButtonEventArgs e) => ResizeWindow(7);

		private void ResizeRightBottom(object sender, MouseButtonEventArgs e) => ResizeWindow(8);
	}
}
