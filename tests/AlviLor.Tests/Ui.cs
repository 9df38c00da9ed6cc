using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlviLor;
using MapBmpManagerDLLWrapper;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives frmMain as a user would: its handlers, with the dialogs they open answered from a timer.
/// </summary>
internal static class Ui
{
	// Two segments (a 40 s gap after record 1), two track names, two points of interest; the
	// fixes cross midnight UTC.
	internal const string Memory = "ID 7\nTRACK first\n35.00 139.00 100 1700006380\n35.01 139.02 110 1700006390\n"
		+ "35.02 139.03 120 1700006430\nTRACK second\n35.03 139.05 130 1700006440\n35.04 139.06 140 1700006450\n"
		+ "POI 1 alpha\nPOI 3 beta\n";

	internal static string Temp(string name, string text = null)
	{
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);
		if (text != null) File.WriteAllText(path, text);
		return path;
	}

	internal static frmMain Open()
	{
		frmMain f = new frmMain();
		f.Show();
		return f;
	}

	internal static object Call(object o, string method, params object[] args)
	{
		return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
	}

	internal static T Field<T>(object o, string field)
	{
		return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	/// <summary>
	/// Clicks a toolbar handler; each modal form it opens goes to the next answer. Returns those forms.
	/// </summary>
	internal static List<Form> Click(frmMain f, string handler, params Action<Form>[] answers)
	{
		List<Form> seen = new List<Form>();
		Timer timer = new Timer { Interval = 100 };
		timer.Tick += delegate {
			foreach (Form form in new ArrayList(Application.OpenForms))
			{
				if (form.Modal && !seen.Contains(form) && seen.Count < answers.Length)
				{
					// Answered after the tick, so that the timer still ticks in a modal loop it opens.
					Action<Form> answer = answers[seen.Count];
					seen.Add(form);
					form.BeginInvoke((Action)(() => answer(form)));
				}
			}
		};
		timer.Start();
		try { Call(f, handler, null, EventArgs.Empty); }
		finally { timer.Stop(); }
		return seen;
	}

	internal static IEnumerable<Control> All(Control c)
	{
		return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
	}

	internal static void Accept(Form form)
	{
		((Button)form.AcceptButton).PerformClick();
	}

	internal static Action<Form> ChooseFile(string file, int filterIndex)
	{
		return form => {
			foreach (ComboBox c in All(form).OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)))
			{
				if (c.DropDownStyle == ComboBoxStyle.DropDownList) c.SelectedIndex = filterIndex - 1;
			}
			All(form).OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
			Accept(form);
		};
	}

	internal static string Message(Form box)
	{
		return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
	}

	internal static void PressDownload(Form dialog)
	{
		All(dialog).OfType<Button>().Single().PerformClick();
	}

	internal static Form Download(frmMain f, string memory)
	{
		Environment.SetEnvironmentVariable("TORTAVIK_LOGGER", Temp(".txt", memory));
		return Click(f, "tSBDownload_Click", PressDownload).Single();
	}

	internal static PointF Pixel(double lat, double lon)
	{
		double x = 0, y = 0;
		CMapBmpManagerDLLWrapper.Geocoord2Pixel_MapBmpMgr(lat, lon, ref x, ref y);
		return new PointF((float)x, (float)y);
	}

	internal static Bitmap Paint(frmMain f)
	{
		Bitmap bmp = new Bitmap(f.ClientSize.Width, f.ClientSize.Height);
		using (Graphics g = Graphics.FromImage(bmp))
		{
			g.Clear(Color.White);
			Call(f, "frmMain_Paint", f, new PaintEventArgs(g, new Rectangle(Point.Empty, bmp.Size)));
		}
		return bmp;
	}
}

/// <summary>
/// Runs a class's tests in the order they are written.
/// </summary>
public class DeclarationOrder : ITestCaseOrderer
{
	public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
	{
		return testCases.OrderBy(c => c.TestMethod.Method.ToRuntimeMethod().MetadataToken);
	}
}
