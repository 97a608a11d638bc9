// Stand-in for VIDEOMIXERLib, the COM interop of the AlnoDex Video Mixer DirectShow filter, which can't be had here.
// It holds only the members that VMixerDemoNet calls, and mixes the frames of its two input streams with System.Drawing.
using System.Drawing;
using System.Drawing.Imaging;

namespace VIDEOMIXERLib
{
	public struct tagRECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	public interface IVideoMixer
	{
		void SetSyncSources(int nSource);
		void EnableStream(int nStream, int nEnable);
		void GetOutputSize(ref uint uiWidth, ref uint uiHeight);
		void GetInputSize(int nStream, ref uint uiWidth, ref uint uiHeight);
		void SetVideoRects(int nStream, ref tagRECT rectSource, ref tagRECT rectDestination);
		void SetVideoAlpha(int nStream, int nAlpha);
	}

	public class CoVideoMixerClass : IVideoMixer, DirectShowLib.IBaseFilter
	{
		private Bitmap[]	m_arrFrames = new Bitmap[2];
		private bool[]	m_arrEnabled = { true, false };
		private tagRECT[]	m_arrSources = new tagRECT[2];
		private tagRECT[]	m_arrDestinations = new tagRECT[2];
		private int[]	m_arrAlpha = { 255, 255 };

		public void SetSyncSources(int nSource)
		{
		}

		public void EnableStream(int nStream, int nEnable)
		{
			m_arrEnabled[nStream] = nEnable != 0;
		}

		public void GetOutputSize(ref uint uiWidth, ref uint uiHeight)
		{
			GetInputSize(0, ref uiWidth, ref uiHeight);
		}

		public void GetInputSize(int nStream, ref uint uiWidth, ref uint uiHeight)
		{
			if (m_arrFrames[nStream] != null)
			{
				uiWidth = (uint) m_arrFrames[nStream].Width;
				uiHeight = (uint) m_arrFrames[nStream].Height;
			}
		}

		public void SetVideoRects(int nStream, ref tagRECT rectSource, ref tagRECT rectDestination)
		{
			m_arrSources[nStream] = rectSource;
			m_arrDestinations[nStream] = rectDestination;
		}

		public void SetVideoAlpha(int nStream, int nAlpha)
		{
			m_arrAlpha[nStream] = nAlpha;
		}

		public void ConnectInput(Bitmap objFrame)
		{
			m_arrFrames[System.Array.IndexOf(m_arrFrames, null)] = objFrame;
		}

		public Bitmap GetOutputFrame()
		{
			Bitmap objOutput = new Bitmap(m_arrFrames[0].Width, m_arrFrames[0].Height);
			using (Graphics objGraphics = Graphics.FromImage(objOutput))
			{
				objGraphics.Clear(Color.Black);
				for (int nStream = 0; nStream < m_arrFrames.Length; nStream++)
				{
					if (m_arrEnabled[nStream] && m_arrFrames[nStream] != null)
					{
						ColorMatrix objMatrix = new ColorMatrix();
						objMatrix.Matrix33 = m_arrAlpha[nStream] / 255f;
						Rectangle rectDestination = ToRectangle(m_arrDestinations[nStream], objOutput.Size);
						Point[] arrCorners = { rectDestination.Location, new Point(rectDestination.Right, rectDestination.Top),
							new Point(rectDestination.Left, rectDestination.Bottom) };
						// The part is cut out first: libgdiplus scales only a whole image into corners
						using (ImageAttributes objAttributes = new ImageAttributes())
						using (Bitmap objPart = m_arrFrames[nStream].Clone(ToRectangle(m_arrSources[nStream], m_arrFrames[nStream].Size),
							PixelFormat.Format32bppArgb))
						{
							objAttributes.SetColorMatrix(objMatrix);
							objGraphics.DrawImage(objPart, arrCorners, new Rectangle(Point.Empty, objPart.Size), GraphicsUnit.Pixel, objAttributes);
						}
					}
				}
			}
			return objOutput;
		}

		// An all-zero rect stands for the whole frame
		private static Rectangle ToRectangle(tagRECT rect, Size sizeFrame)
		{
			if (rect.left == 0 && rect.top == 0 && rect.right == 0 && rect.bottom == 0)
			{
				return new Rectangle(Point.Empty, sizeFrame);
			}
			return Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
		}
	}
}
