/*
 * Captures a form's location, size and window state, and later applies them to a form, clamping
 * location and size.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Mimerex
{
	public class FormConfiguration
	{
		public Point Location;
		public Size Size;
		public FormWindowState WindowState;

		public FormConfiguration()
		{

		}

		public FormConfiguration(Form form)
		{
			Location = form.Location;
			Size = form.Size;
			WindowState = form.WindowState;
		}

		public void SetupForm(Form form)
		{
			// Negative coordinates become 0, so a saved (-8, 40) is restored as (0, 40).
			form.Location = new Point(Math.Max(Location.X, 0), Math.Max(Location.Y, 0));
			// Each dimension is raised to the form's minimum only when that minimum is positive; a
			// zero minimum leaves the saved value as it is.
			form.Size = new Size((form.MinimumSize.Width > 0) ? Math.Max(Size.Width, form.MinimumSize.Width) : Size.Width, (form.MinimumSize.Height > 0) ? Math.Max(Size.Height, form.MinimumSize.Height) : Size.Height);
			form.WindowState = WindowState;
		}
	}
}
