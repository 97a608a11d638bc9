using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using VMixerDemoNet;
using Xunit;

namespace VMixerDemoNet.Tests
{
	public class Form1Tests : IDisposable
	{
		private static readonly Color RED = Color.FromArgb(255, 0, 0);
		private static readonly Color GREEN = Color.FromArgb(0, 255, 0);
		private static readonly Color BLUE = Color.FromArgb(0, 0, 255);
		private static readonly Color YELLOW = Color.FromArgb(255, 255, 0);

		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets its own folder and form,
		/// and Dispose removes them.
		/// </summary>
		private string m_strFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private string m_strMedia1;
		private string m_strMedia2;
		private Form1 m_objForm = new Form1();
		private List<string> m_listDialogs = new List<string>();

		public Form1Tests()
		{
			Directory.CreateDirectory(m_strFolder);
			// Each file has left and right halves of different colours; the second is smaller. No image ending: Mono's open
			// dialog makes thumbnails of such files on a thread that can deadlock with an Open clicked before it ends
			m_strMedia1 = MakeImage("first.img", 200, 100, RED, GREEN);
			m_strMedia2 = MakeImage("second.img", 100, 50, BLUE, YELLOW);
			m_objForm.Show();
		}

		public void Dispose()
		{
			m_objForm.Dispose();
			Directory.Delete(m_strFolder, true);
		}

		[Fact]
		public void LoadFilesShowsSecondFileAsPictureInPicture()
		{
			LoadFiles(m_strMedia1, m_strMedia2);

			AssertColor(RED, 75, 33);
			AssertColor(Color.FromArgb(0, 63, 192), 125, 33);	// the second file's left half at alpha 192 over green
			AssertColor(GREEN, 125, 75);
		}

		[Fact]
		public void LoadFilesWithCancelledDialogs()
		{
			LoadFiles(null, null);
			CheckMode("radioBoth");
			CheckMode("radioCut");
			Assert.Empty(Field<Panel>("panelPreview").Controls);

			LoadFiles(m_strMedia1, null);
			// The second dialog was cancelled, so no picture in picture covers the first file's
			// right half.
			AssertColor(GREEN, 125, 33);
		}

		[Fact]
		public void LoadFilesAgainOrClosingStopsTheFilesShown()
		{
			LoadFiles(m_strMedia1, m_strMedia2);
			PictureBox objFirstWindow = (PictureBox) Field<Panel>("panelPreview").Controls[0];
			// A cancelled Load Files leaves the files shown running; one that goes on stops them, and so does closing
			LoadFiles(null, null);
			CheckMode("radioBoth");
			AssertColor(GREEN, 75, 33);

			LoadFiles(m_strMedia1, m_strMedia2);
			Image objFrame = objFirstWindow.Image;
			AssertColor(RED, 75, 33);
			// The same Image object means the old window took no new frame.
			Assert.Same(objFrame, objFirstWindow.Image);

			PictureBox objSecondWindow = (PictureBox) Field<Panel>("panelPreview").Controls[0];
			m_objForm.Close();
			objFrame = objSecondWindow.Image;
			ShowFrames();
			Assert.Same(objFrame, objSecondWindow.Image);
		}

		[Fact]
		public void LoadFilesWithFileThatIsNoImageShowsErrorAndGoesOn()
		{
			string strText = Path.Combine(m_strFolder, "text.txt");
			File.WriteAllText(strText, "no image");

			LoadFiles(strText, null);
			Assert.Equal(new string[] { "Error" }, m_listDialogs);

			LoadFiles(m_strMedia1, m_strMedia2);
			AssertColor(RED, 75, 33);
		}

		[Theory]
		[InlineData("radioPIP", 0xFF0000, 0x003FC0)]
		[InlineData("radioBoth", 0x00FF00, 0x0000FF)]
		[InlineData("radioCut", 0xFF0000, 0xFFFF00)]
		public void ViewModeMixesBothFiles(string strRadio, int nLeftColor, int nRightColor)
		{
			LoadFiles(m_strMedia1, m_strMedia2);
			// Leave PIP, the mode that Load Files sets, then pick the mode
			CheckMode("radioBoth");
			// Setting Checked on a radio that is already checked raises no CheckedChanged, so
			// picking radioPIP straight away would change nothing.
			CheckMode(strRadio);

			AssertColor(Color.FromArgb(nLeftColor), 75, 33);
			AssertColor(Color.FromArgb(nRightColor), 125, 33);
		}

		private string MakeImage(string strName, int nWidth, int nHeight, Color colorLeft, Color colorRight)
		{
			string strPath = Path.Combine(m_strFolder, strName);
			using (Bitmap objImage = new Bitmap(nWidth, nHeight))
			{
				using (Graphics objGraphics = Graphics.FromImage(objImage))
				{
					objGraphics.Clear(colorLeft);
					using (Brush objBrush = new SolidBrush(colorRight))
					{
						// The right half takes the odd pixel: a width of 201 gives 100 on the left
						// and 101 on the right.
						objGraphics.FillRectangle(objBrush, nWidth / 2, 0, nWidth - nWidth / 2, nHeight);
					}
				}
				objImage.Save(strPath, ImageFormat.Png);
			}
			return strPath;
		}

		private T Field<T>(string strName)
		{
			return (T) typeof(Form1).GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_objForm);
		}

		// Clicks Load Files and answers its dialogs as a user would: a file, reached by its folder, or null to cancel;
		// other dialogs are closed and their titles kept
		private void LoadFiles(string strMedia1, string strMedia2)
		{
			// Each file given takes two answers, its folder and then its path; a null takes one
			// answer, which cancels that dialog.
			Queue<string> queueAnswers = new Queue<string>();
			foreach (string strMedia in new string[] { strMedia1, strMedia2 })
			{
				if (strMedia != null)
				{
					queueAnswers.Enqueue(Path.GetDirectoryName(strMedia));
				}
				queueAnswers.Enqueue(strMedia);
			}
			// PerformClick blocks in the dialog's modal loop, and that loop still runs this timer;
			// answering stops once the click returns.
			Timer objTimer = new Timer();
			objTimer.Interval = 100;
			objTimer.Tick += delegate
			{
				// The last open form is the newest dialog. Only one is answered per tick, so the
				// next dialog can open before it is answered.
				for (int nForm = Application.OpenForms.Count - 1; nForm >= 0; nForm--)
				{
					Form objDialog = Application.OpenForms[nForm];
					if (objDialog != m_objForm && objDialog.Visible)
					{
						Answer(objDialog, queueAnswers);
						return;
					}
				}
			};
			objTimer.Start();
			Field<Button>("buttonFiles").PerformClick();
			objTimer.Dispose();
		}

		private void Answer(Form objDialog, Queue<string> queueAnswers)
		{
			ComboBox objFileName = FindFileName(objDialog);
			if (objFileName == null)
			{
				m_listDialogs.Add(objDialog.Text);
				objDialog.Close();
				return;
			}
			// A file dialog beyond the answers given makes Dequeue throw.
			string strAnswer = queueAnswers.Dequeue();
			if (strAnswer == null)
			{
				((Button) objDialog.CancelButton).PerformClick();
				return;
			}
			objFileName.Text = strAnswer;
			((Button) objDialog.AcceptButton).PerformClick();
		}

		private static ComboBox FindFileName(Control objParent)
		{
			foreach (Control objControl in objParent.Controls)
			{
				ComboBox objComboBox = objControl as ComboBox;
				// A DropDownList combo box is passed over; the first editable one found, depth
				// first, is taken as the file name box.
				if (objComboBox != null && objComboBox.DropDownStyle == ComboBoxStyle.DropDown)
				{
					return objComboBox;
				}
				objComboBox = FindFileName(objControl);
				if (objComboBox != null)
				{
					return objComboBox;
				}
			}
			return null;
		}

		private void CheckMode(string strRadio)
		{
			Field<RadioButton>(strRadio).Checked = true;
		}

		// Reads the colour of the picture in the preview panel, once the video window has shown the mixer's next frame
		private void AssertColor(Color colorExpected, int nX, int nY)
		{
			ShowFrames();
			// Controls[0] is the video window added last, because the stub's put_Owner brings it
			// to front. Each channel may be off by up to 3 from rounding in the blend.
			Color colorActual = ((Bitmap) ((PictureBox) Field<Panel>("panelPreview").Controls[0]).Image).GetPixel(nX, nY);
			Assert.True(Math.Abs(colorActual.R - colorExpected.R) < 4 && Math.Abs(colorActual.G - colorExpected.G) < 4
				&& Math.Abs(colorActual.B - colorExpected.B) < 4, colorExpected + " expected, " + colorActual + " seen");
		}

		private static void ShowFrames()
		{
			// With the stub's 40 ms frame timer, 200 ms of pumping lets about five frames show.
			DateTime timeEnd = DateTime.Now.AddMilliseconds(200);
			while (DateTime.Now < timeEnd)
			{
				Application.DoEvents();
			}
		}
	}
}
