/*
 * A Windows Forms demo that builds a DirectShow filter graph around a video mixer filter, renders
 * one or two user-chosen media files through it, and shows the mixed output inside a panel.
 * buttonFiles_Click replaces the graph and mixer fields, sets an initial picture-in-picture layout
 * and starts playback. The three radio handlers then rework the layout on the live mixer by
 * reading output or input sizes and setting a source rectangle, destination rectangle and alpha
 * for each stream index. Dispose stops whichever graph is current.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DirectShowLib;

using VIDEOMIXERLib;

namespace VMixerDemoNet
{
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panelPreview;
		private System.Windows.Forms.Button buttonFiles;
		private System.Windows.Forms.Button buttonGraph;
		/// <summary>
		/// Graph currently shown in the panel; replaced on each load that picks at least one file,
		/// and stopped by Dispose.
		/// </summary>
		private FilterGraph	m_objFilterGraph;
		private System.Windows.Forms.RadioButton radioPIP;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton radioBoth;
		private System.Windows.Forms.RadioButton radioCut;
		/// <summary>
		/// Mixer inside the current graph; null until the first successful creation, and the layout
		/// handlers return while it is null.
		/// </summary>
		private VIDEOMIXERLib.IVideoMixer	m_objVideoMixer;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Stop only runs on explicit disposal, when the graph's COM wrapper can still be used.
			if( disposing )
			{
				if (m_objFilterGraph != null)
				{
					((IMediaControl) m_objFilterGraph).Stop();
				}
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelPreview = new System.Windows.Forms.Panel();
			this.buttonFiles = new System.Windows.Forms.Button();
			this.buttonGraph = new System.Windows.Forms.Button();
			this.radioPIP = new System.Windows.Forms.RadioButton();
			this.radioBoth = new System.Windows.Forms.RadioButton();
			this.radioCut = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// panelPreview
			// 
			this.panelPreview.BackColor = System.Drawing.Color.LightSkyBlue;
			this.panelPreview.Location = new System.Drawing.Point(128, 8);
			this.panelPreview.Name = "panelPreview";
			this.panelPreview.Size = new System.Drawing.Size(560, 464);
			this.panelPreview.TabIndex = 0;
			// 
			// buttonFiles
			// 
			this.buttonFiles.Location = new System.Drawing.Point(8, 8);
			this.buttonFiles.Name = "buttonFiles";
			this.buttonFiles.Size = new System.Drawing.Size(112, 23);
			this.buttonFiles.TabIndex = 1;
			this.buttonFiles.Text = "Load Files";
			this.buttonFiles.Click += new System.EventHandler(this.buttonFiles_Click);
			// 
			// buttonGraph
			// 
			this.buttonGraph.Enabled = false;
			this.buttonGraph.Location = new System.Drawing.Point(8, 40);
			this.buttonGraph.Name = "buttonGraph";
			this.buttonGraph.Size = new System.Drawing.Size(112, 23);
			this.buttonGraph.TabIndex = 2;
			this.buttonGraph.Text = "Load Graph";
			this.buttonGraph.Click += new System.EventHandler(this.buttonGraph_Click);
			// 
			// radioPIP
			// 
			this.radioPIP.Checked = true;
			this.radioPIP.Location = new System.Drawing.Point(16, 136);
			this.radioPIP.Name = "radioPIP";
			this.radioPIP.Size = new System.Drawing.Size(80, 24);
			this.radioPIP.TabIndex = 3;
			this.radioPIP.TabStop = true;
			this.radioPIP.Text = "PIP";
			this.radioPIP.CheckedChanged += new System.EventHandler(this.radioPIP_CheckedChanged);
			// 
			// radioBoth
			// 
			this.radioBoth.Location = new System.Drawing.Point(16, 160);
			this.radioBoth.Name = "radioBoth";
			this.radioBoth.Size = new System.Drawing.Size(80, 24);
			this.radioBoth.TabIndex = 4;
			this.radioBoth.Text = "Both";
			this.radioBoth.CheckedChanged += new System.EventHandler(this.radioBoth_CheckedChanged);
			// 
			// radioCut
			// 
			this.radioCut.Location = new System.Drawing.Point(16, 184);
			this.radioCut.Name = "radioCut";
			this.radioCut.Size = new System.Drawing.Size(96, 24);
			this.radioCut.TabIndex = 5;
			this.radioCut.Text = "Split Vertically";
			this.radioCut.CheckedChanged += new System.EventHandler(this.radioCut_CheckedChanged);
			// 
			// label1
			// 
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label1.Location = new System.Drawing.Point(8, 112);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "View Mode";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(696, 478);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.radioCut);
			this.Controls.Add(this.radioBoth);
			this.Controls.Add(this.radioPIP);
			this.Controls.Add(this.buttonGraph);
			this.Controls.Add(this.buttonFiles);
			this.Controls.Add(this.panelPreview);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "Form1";
			this.Text = "Video Mixer Demo ";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Builds a new graph for up to two files, configures the mixer and runs it; on success the
		/// old graph is left stopped.
		/// </summary>
		private void buttonFiles_Click(object sender, System.EventArgs e)
		{
			// The old graph is kept so it can be restored if both dialogs are cancelled, or
			// stopped once the new load goes ahead.
			FilterGraph	objOldFilterGraph = m_objFilterGraph;
			m_objFilterGraph = new FilterGraph();
			IGraphBuilder		objGraphBuilder;

			objGraphBuilder = (IGraphBuilder) m_objFilterGraph;

			string strMedia1 = "";
			string strMedia2 = "";

			System.Windows.Forms.OpenFileDialog objOpenDialog = new OpenFileDialog();

			if (objOpenDialog.ShowDialog() == DialogResult.OK)
			{
				strMedia1 = objOpenDialog.FileName;
			}

			// The same dialog is shown a second time for the second stream; cancelling it still
			// continues if a first file was chosen.
			if (objOpenDialog.ShowDialog() == DialogResult.OK)
			{
				strMedia2 = objOpenDialog.FileName;
			}
			else
			{
				// Both dialogs cancelled: the old graph is restored and left playing untouched.
				if (strMedia1 == "")
				{
					objOpenDialog.Dispose();
					m_objFilterGraph = objOldFilterGraph;
					return;
				}
			}
			objOpenDialog.Dispose();

			// Stopped only here, after at least one file was chosen, so a cancelled load leaves
			// the previous playback running.
			if (objOldFilterGraph != null)
			{
				((IMediaControl) objOldFilterGraph).Stop();
			}

			try
			{
				m_objVideoMixer = new VIDEOMIXERLib.CoVideoMixerClass();
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(this, "Error create AlnoDex Video Mixer filter:\n" + ex.ToString(), "Error");
				return;
			}

			m_objVideoMixer.SetSyncSources(1);

			try
			{
				// The mixer is added before RenderFile so graph building can connect the files'
				// video into the filter already present.
				objGraphBuilder.AddFilter((IBaseFilter) m_objVideoMixer, "AlnoDex Video Mixer");
				if (strMedia1 != "")
				{
					objGraphBuilder.RenderFile(strMedia1, null);
				}
				if (strMedia2 != "")
				{
					objGraphBuilder.RenderFile(strMedia2, null);
				}
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(this, "Error render media files:\n" + ex.ToString(), "Error");
				return;
			}

			m_objVideoMixer.EnableStream(1, 1);

			uint	uiWidth = 0;
			uint	uiHeight = 0;
	
			m_objVideoMixer.GetOutputSize(ref uiWidth, ref uiHeight);

			tagRECT	rectSource = new tagRECT();
			rectSource.left = 0;
			rectSource.right = 0;
			rectSource.top = 0;
			rectSource.bottom = 0;

			tagRECT	rectDestination = new tagRECT();
			// The default PIP inset; with a 640x480 output it is left 320, right 624, top 16,
			// bottom 240, the upper-right quarter inset 16 pixels from the top and right edges.
			rectDestination.left = (int) (uiWidth / 2);
			rectDestination.right = (int) (uiWidth - 16);
			rectDestination.top = 16;
			rectDestination.bottom = (int) (uiHeight / 2);

			m_objVideoMixer.SetVideoRects(1, ref rectSource, ref rectDestination);

			// 192 against the 255 used for the opaque layouts, so the inset is drawn partly
			// see-through over stream 0.
			m_objVideoMixer.SetVideoAlpha(1, 192);
			
			IVideoWindow  objVideoWindow;
			objVideoWindow = (IVideoWindow) objGraphBuilder;

			// The video window becomes a child of the panel and is sized to fill it.
			objVideoWindow.put_Owner(this.panelPreview.Handle);
			objVideoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren | WindowStyle.ClipSiblings);
			objVideoWindow.SetWindowPosition(0, 0, panelPreview.Width, panelPreview.Height);
			
			IMediaControl  objMediaControl;
			objMediaControl = (IMediaControl) objGraphBuilder;
			
			// Started only after the mixer layout and window owner are set.
			objMediaControl.Run();		// Only start stream here
		}

		private void buttonGraph_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// None of the layout handlers tests Checked, so each also runs when its button is cleared.
		/// </summary>
		private void radioPIP_CheckedChanged(object sender, System.EventArgs e)
		{
			if (m_objVideoMixer == null)
			{
				return;
			}

			uint	uiWidth = 0;
			uint	uiHeight = 0;
	
			m_objVideoMixer.GetOutputSize(ref uiWidth, ref uiHeight);

			tagRECT	rectSource = new tagRECT();

			tagRECT	rectDestination = new tagRECT();

			// Stream 0 gets all-zero rectangles, as in the initial load, before stream 1 is placed
			// as the inset.
			m_objVideoMixer.SetVideoRects(0, ref rectSource, ref rectDestination);
			m_objVideoMixer.SetVideoAlpha(1, 255);
			
			rectDestination.left = (int) (uiWidth / 2);
			rectDestination.right = (int) (uiWidth - 16);
			rectDestination.top = 16;
			rectDestination.bottom = (int) (uiHeight / 2);

			m_objVideoMixer.SetVideoRects(1, ref rectSource, ref rectDestination);

			m_objVideoMixer.SetVideoAlpha(1, 192);
		}

		/// <summary>
		/// Side by side: with a 640x480 output, stream 0 fills x 0 to 320 and stream 1 fills x 320
		/// to 640, both full height and opaque.
		/// </summary>
		private void radioBoth_CheckedChanged(object sender, System.EventArgs e)
		{
			if (m_objVideoMixer == null)
			{
				return;
			}

			uint	uiWidth = 0;
			uint	uiHeight = 0;
	
			m_objVideoMixer.GetOutputSize(ref uiWidth, ref uiHeight);

			tagRECT	rectSource = new tagRECT();

			tagRECT	rectDestination = new tagRECT();

			rectDestination.left = 0;
			rectDestination.right = (int) (uiWidth / 2);
			rectDestination.top = 0;
			rectDestination.bottom = (int) uiHeight;

			m_objVideoMixer.SetVideoRects(0, ref rectSource, ref rectDestination);
			m_objVideoMixer.SetVideoAlpha(0, 255);
			
			rectDestination.left = (int) (uiWidth / 2);
			rectDestination.right = (int) (uiWidth);
			rectDestination.top = 0;
			rectDestination.bottom = (int) uiHeight;

			m_objVideoMixer.SetVideoRects(1, ref rectSource, ref rectDestination);

			m_objVideoMixer.SetVideoAlpha(1, 255);
		}

		/// <summary>
		/// The left half of input 0 fills the left half of the output and the right half of input 1
		/// fills the right half.
		/// </summary>
		private void radioCut_CheckedChanged(object sender, System.EventArgs e)
		{
			if (m_objVideoMixer == null)
			{
				return;
			}

			uint	uiInWidth1 = 0;
			uint	uiInHeight1 = 0;

			m_objVideoMixer.GetInputSize(0, ref uiInWidth1, ref uiInHeight1);

			uint	uiInWidth2 = 0;
			uint	uiInHeight2 = 0;

			m_objVideoMixer.GetInputSize(1, ref uiInWidth2, ref uiInHeight2);

			uint	uiWidth = 0;
			uint	uiHeight = 0;
	
			m_objVideoMixer.GetOutputSize(ref uiWidth, ref uiHeight);

			tagRECT	rectSource = new tagRECT();

			tagRECT	rectDestination = new tagRECT();

			rectSource.left = 0;
			// Integer division truncates odd widths, e.g. 721 / 2 gives 360, so the left source
			// half is 360 pixels wide.
			rectSource.right = (int) (uiInWidth1 / 2);
			rectSource.top = 0;
			rectSource.bottom = (int) uiInHeight1;

			rectDestination.left = 0;
			rectDestination.right = (int) (uiWidth / 2);
			rectDestination.top = 0;
			rectDestination.bottom = (int) uiHeight;

			m_objVideoMixer.SetVideoRects(0, ref rectSource, ref rectDestination);
			m_objVideoMixer.SetVideoAlpha(0, 255);
			
			// With a 640-wide second input the source spans x 320 to 640; each input's own size is
			// used, so inputs of different sizes still split at their own midpoints.
			rectSource.left = (int) (uiInWidth2 / 2);
			rectSource.right = (int) (uiInWidth2);
			rectSource.top = 0;
			rectSource.bottom = (int) uiInHeight2;
			
			rectDestination.left = (int) (uiWidth / 2);
			rectDestination.right = (int) (uiWidth);
			rectDestination.top = 0;
			rectDestination.bottom = (int) uiHeight;

			m_objVideoMixer.SetVideoRects(1, ref rectSource, ref rectDestination);

			m_objVideoMixer.SetVideoAlpha(1, 255);
		}
	}
}
