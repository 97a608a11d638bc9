// Stand-in for DirectShowLib, the .NET interop of DirectShow, Windows' media host, which can't be had here.
// It holds only the members that VMixerDemoNet calls: the graph renders a still image (BMP, PNG, JPEG, GIF)
// as a media file into the next free input of its filter, and a Windows Forms control is the video window.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DirectShowLib
{
	public enum WindowStyle
	{
		Child = 0x40000000,
		ClipSiblings = 0x04000000,
		ClipChildren = 0x02000000
	}

	public interface IBaseFilter
	{
		void ConnectInput(Bitmap objFrame);
		Bitmap GetOutputFrame();
	}

	public interface IGraphBuilder
	{
		void AddFilter(IBaseFilter objFilter, string strName);
		void RenderFile(string strFile, string strPlayList);
	}

	public interface IVideoWindow
	{
		void put_Owner(IntPtr hwndOwner);
		void put_WindowStyle(WindowStyle eStyle);
		void SetWindowPosition(int nLeft, int nTop, int nWidth, int nHeight);
	}

	public interface IMediaControl
	{
		void Run();
		void Stop();
	}

	public class FilterGraph : IGraphBuilder, IVideoWindow, IMediaControl
	{
		private IBaseFilter	m_objFilter;
		private PictureBox	m_objWindow = new PictureBox();
		private Timer	m_objTimer = new Timer();

		public void AddFilter(IBaseFilter objFilter, string strName)
		{
			m_objFilter = objFilter;
		}

		public void RenderFile(string strFile, string strPlayList)
		{
			using (Image objImage = Image.FromFile(strFile))
			{
				m_objFilter.ConnectInput(new Bitmap(objImage));
			}
		}

		public void put_Owner(IntPtr hwndOwner)
		{
			m_objWindow.Parent = Control.FromHandle(hwndOwner);
			m_objWindow.BringToFront();
		}

		/// <summary>
		/// This stub ignores the style, whereas in DirectShow put_WindowStyle sets the style of the
		/// video window.
		/// </summary>
		public void put_WindowStyle(WindowStyle eStyle)
		{
		}

		public void SetWindowPosition(int nLeft, int nTop, int nWidth, int nHeight)
		{
			m_objWindow.SetBounds(nLeft, nTop, nWidth, nHeight);
		}

		public void Run()
		{
			m_objWindow.SizeMode = PictureBoxSizeMode.StretchImage;
			m_objTimer.Interval = 40;
			m_objTimer.Tick += new EventHandler(this.ShowFrame);
			ShowFrame(this, EventArgs.Empty);
			m_objTimer.Start();
		}

		public void Stop()
		{
			m_objTimer.Stop();
		}

		private void ShowFrame(object sender, EventArgs e)
		{
			Image objOldFrame = m_objWindow.Image;
			m_objWindow.Image = m_objFilter.GetOutputFrame();
			if (objOldFrame != null)
			{
				objOldFrame.Dispose();
			}
		}
	}
}
