/*
 * Plays a SubRip subtitle file in a small window, showing each cue's text at its start time and
 * clearing it at its end time. open_Click reads the file and splits it into cue pieces, and
 * play_Click parses the timing of the first piece. The crono timer then counts tenths of a second
 * in tickNumber and compares that count with timeIni and timeEnd, calling updateText to move cont
 * to the next piece. A second timer drives the on-screen clock on its own, and the trackbar lets
 * the user jump to a cue, which sets both the tick count and the clock. Play, pause and rewind
 * share the flag fields and these counters, and a window region hides or reveals the left control
 * strip.
 */
using System;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SubtlitlesReader.Properties;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace SubtlitlesReader
{
	internal class SubReader : System.Windows.Forms.Form
	{

		/// <summary>
		/// ReleaseCapture and SendMessage with WM_NCLBUTTONDOWN and HT_CAPTION make Windows treat a
		/// left-button drag on the form or the label as a title-bar drag, so the window moves. The
		/// region leaves out the real title bar.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd,int Msg,int wParam,int lParam);
		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();
		public const int WM_NCLBUTTONDOWN = 0xA1;
		public const int HT_CAPTION = 0x2;

		private Button sizeApp;
		/// <summary>
		/// While a flag is true, its button does nothing. All start as true, so play, pause and
		/// rewind are inert until a file is loaded. Loading and rewind clear playFlag and set
		/// pauseFlag, and play clears pauseFlag and rewFlag.
		/// </summary>
		private bool playFlag=true,iniFlag=true,pauseFlag=true,rewFlag=true,sizeAppFlag=true;
        /// <summary>
        /// Corners of the window region, in window coordinates. The constructor and hideApp use the
        /// same rectangle, from x 85 to 795 and y 25 to 145.
        /// </summary>
        private Point[] appArea=new Point[4];
        private TrackBar tracks;
        private System.Windows.Forms.Label subtitleLabel=new System.Windows.Forms.Label();
        private FontDialog fontDiag;
        private System.Windows.Forms.Timer crono=new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer clock=new System.Windows.Forms.Timer();
	    private System.Drawing.Drawing2D.GraphicsPath pathApp = new System.Drawing.Drawing2D.GraphicsPath();
		private Button rew = new Button();
		private Label clockLabel;
		private string bufferData,secondsZero,minutesZero;
        private byte[] buff;
        /// <summary>
        /// bufferAllData holds one piece per SRT cue. unitString is the current piece split into
        /// lines, and time is the parts of one timestamp.
        /// </summary>
        private string[] unitString,time,bufferAllData;   
        /// <summary>
        /// cont indexes the current piece in bufferAllData. tickNumber, timeIni and timeEnd are all
        /// counted in tenths of a second from the start of playback.
        /// </summary>
        private int cont, tickNumber, timeIni, timeEnd,clockSeconds,clockMinutes,clockHours,clockDecSec;
        /// <summary>
        /// Cues must be separated by CRLF blank lines, because the split looks for exactly this
        /// sequence.
        /// </summary>
        private string[] stringSeparators = new string[] {"\r\n\r\n"};
        public SubReader()
		{
            fontDiag = new FontDialog();
            appArea[0].X=85;appArea[0].Y=25;
            appArea[1].X=85;appArea[1].Y=145;
            appArea[2].X=795;appArea[2].Y=145;
            appArea[3].X=795;appArea[3].Y=25;
            System.Drawing.Drawing2D.GraphicsPath pathControl = new System.Drawing.Drawing2D.GraphicsPath();
            pathControl.AddPolygon(appArea);            
			this.Text="SubtitlesReader";
            // Starting with the narrow region hides the buttons and the clock left of x 85 until
            // the sizeApp hover widens it.
            this.Region=new Region(pathControl);
            crono.Tick+=new EventHandler(crono_Elapsed);
            clock.Tick+=new EventHandler(clock_Tick);
            this.Size=new System.Drawing.Size(800,150);
            this.BackgroundImage=Resources.fondo;
            this.Icon=Resources.K_Soft;
            tracks=new TrackBar();
            tracks.Location=new Point(100,100);
            tracks.Size=new Size(700,20);
            tracks.Parent=this;
            tracks.BackColor=Color.Black;
            tracks.Enabled=false;
            subtitleLabel.Location=new Point(100,0);
			subtitleLabel.Size=new Size(700,100);
			subtitleLabel.BackColor=System.Drawing.Color.Black;
			subtitleLabel.ForeColor=System.Drawing.Color.White;
            subtitleLabel.Text="Subtitles Reader v.0.5.1 Powered By BravoVia Group.";
            subtitleLabel.Font=new System.Drawing.Font("Courier New",12f,(System.Drawing.FontStyle.Underline|System.Drawing.FontStyle.Italic));
			subtitleLabel.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
			this.Controls.Add(subtitleLabel);
            clockLabel=new Label();
            clockLabel.Location=new Point(3,100);
            clockLabel.Size=new Size(77,17);
            clockLabel.Font = new System.Drawing.Font("Radioland", 10.0f);
            clockLabel.ForeColor=System.Drawing.Color.YellowGreen;
            clockLabel.BackColor=System.Drawing.Color.Black;
            clockLabel.Text="0:00:00:0";
            clockLabel.Parent=this;
            sizeApp=new Button();
            sizeApp.Size=new Size(20,130);
			sizeApp.Location=new Point(80,0);
			sizeApp.Parent=this;
			sizeApp.FlatStyle=FlatStyle.Flat;
			sizeApp.BackColor=Color.Black;
			sizeApp.Image=Resources.left;
			sizeApp.MouseHover+=new EventHandler(sizeApp_MouseHover);           
            Button close=new Button();
            close.Location=new Point(5,0);
            close.Size=new Size(15,15);
            close.Parent=this;
            close.BackColor=Color.Black;
            close.Image=Resources.close;
            close.Cursor=System.Windows.Forms.Cursors.Hand;
            close.Click+=new EventHandler(close_Click);
            
			rew.Location=new Point(5,75);
			rew.Size=new Size(20,20);
			rew.FlatStyle=FlatStyle.Flat;
			rew.Parent=this;
			rew.Image=Resources.rew;
			rew.Cursor=System.Windows.Forms.Cursors.Hand;
			rew.Click+=new EventHandler(rew_Click);
			Button play=new System.Windows.Forms.Button();
			play.Parent=this;
			play.Location=new System.Drawing.Point(30,75);
			play.Size=new System.Drawing.Size(20,20);
			play.Image=Resources.play;
			play.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			play.Cursor=System.Windows.Forms.Cursors.Hand;
			play.Click+=new EventHandler(play_Click);
			Button pause=new System.Windows.Forms.Button();
			pause.Location=new Point(55,75);
			pause.Size=new Size(20,20);
			pause.FlatStyle=FlatStyle.Flat;
			pause.Parent=this;
			pause.Image=Resources.pause;
			pause.Cursor=System.Windows.Forms.Cursors.Hand;
			pause.Click+=new EventHandler(pause_Click);
			Button fontSelect=new Button();
			fontSelect.Location=new Point(50,30);
			fontSelect.Size=new Size(30,30);
			fontSelect.Parent=this;
			fontSelect.Image=Resources.font;
			fontSelect.Cursor=Cursors.Hand;
			fontSelect.Click+=new EventHandler(font_Click);
			Button open=new System.Windows.Forms.Button();
			open.Location=new Point(5,30);
			open.Size=new Size(40,30);
			open.Cursor=System.Windows.Forms.Cursors.UpArrow;
			open.Image=Resources.folder;
			open.FlatStyle=FlatStyle.Flat;
			open.Parent=this;
			open.Click+=new EventHandler(open_Click);
			MouseMove+=new MouseEventHandler(this.onMouseMove);
			this.subtitleLabel.MouseMove+=new MouseEventHandler(subtitleLabel_MouseMove);
			tracks.Scroll+=new EventHandler(this.onScroll);
		}
		private void onScroll(System.Object sender, System.EventArgs e)
		{
			// The trackbar value is one past the piece to load, because updateText increments cont
			// before it parses. A value of 0 gives cont -1, and updateText then loads piece 0.
			cont=tracks.Value-1;
			// The last two steps, the empty piece that ends playback and the one past it, rewind.
			if(cont>=bufferAllData.Length-2)
			{
				rew_Click(this,EventArgs.Empty);
				return ;
			}
			this.updateText();
			// Setting the count one tick before the cue start makes the next crono tick step onto
			// timeIni, so the following tick shows the cue text.
			this.tickNumber=timeIni-1;
			// The clock is rebuilt from tenths of a second. For example, 624 gives 0 hours,
			// 624/600 = 1 minute, 24/10 = 2 seconds and 4 tenths, which the next clock tick shows
			// as 0:01:02:5.
			this.clockHours=tickNumber/36000;
			this.clockMinutes=(tickNumber%36000)/600;
			this.clockSeconds=((tickNumber%36000)%600)/10;
			this.clockDecSec=((tickNumber%36000)%600)%10;
		}
		private void subtitleLabel_MouseMove(System.Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
			}
        }
		private void onMouseMove(System.Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
			}
		}
		
		private void font_Click(object sender,EventArgs e)
		{
			fontDiag.ShowColor=true;
			fontDiag.Font=subtitleLabel.Font;
			fontDiag.Color=subtitleLabel.ForeColor;
			// The font and colour change only if the dialog is not cancelled. The dialog starts
			// from the label's current values.
			if(fontDiag.ShowDialog()!=DialogResult.Cancel)
			{
				subtitleLabel.Font=fontDiag.Font;
				subtitleLabel.ForeColor=fontDiag.Color;
			}
		}
		
		private void close_Click(object sender,EventArgs e)
		{
			this.Close();
		}
		
		private void sizeApp_MouseHover(object sender,EventArgs e)
		{
            // Each hover flips between the wide and the narrow region and swaps the arrow image to
            // match.
            if(sizeAppFlag)
            {
                sizeApp.Image=Resources.rigth;
                this.showApp();
                sizeAppFlag=false;
                return;
            }
            sizeApp.Image=Resources.left;
            this.hideApp();
            sizeAppFlag=true;
        }
		
		private void hideApp()
		{
			Point[] appArea=new Point[4];
			appArea[0].X=85;appArea[0].Y=25;
			appArea[1].X=85;appArea[1].Y=145;
			appArea[2].X=795;appArea[2].Y=145;
			appArea[3].X=795;appArea[3].Y=25;
			System.Drawing.Drawing2D.GraphicsPath pathControl = new System.Drawing.Drawing2D.GraphicsPath();
			pathControl.AddPolygon(appArea);
			// The using block disposes the old Region after the new one has been assigned, since
			// its expression was evaluated before the assignment.
			using(this.Region)
				this.Region=new Region(pathControl);
			pathControl.Dispose();
		}
		
		private void showApp()
		{
			Point[] appArea=new Point[4];
			// Same rectangle as hideApp, except that it starts at x 5, which brings the left
			// control strip into view.
			appArea[0].X=5;appArea[0].Y=25;
			appArea[1].X=5;appArea[1].Y=145;
			appArea[2].X=795;appArea[2].Y=145;
			appArea[3].X=795;appArea[3].Y=25;
			System.Drawing.Drawing2D.GraphicsPath pathControl = new System.Drawing.Drawing2D.GraphicsPath();
			pathControl.AddPolygon(appArea);
			using(this.Region)
				this.Region=new Region(pathControl);
			pathControl.Dispose();
		}		
		private void rew_Click(object sender,EventArgs e)
		{
			// rewFlag is cleared only by play_Click, so rewind does nothing until playback has
			// started once.
			if(rewFlag==true) return;
			this.subtitleLabel.Text="Subtitles Reader v.0.5.1 Powered By BravoVia Group.";
			this.playFlag=false;
			this.pauseFlag=true;
			this.iniFlag=true;
			cont=0;
			crono.Stop();
			clock.Stop();
			this.clockHours=this.clockMinutes=this.clockSeconds=this.clockDecSec=0;
			clockLabel.Text="0:00:00:0";
			tickNumber=0;
			iniFlag=true;
			// Resetting tracks.Value by code does not raise Scroll, so onScroll does not run here.
			tracks.Value=0;
			tracks.Enabled=false;
		}
		private void pause_Click(object sender,EventArgs e)
		{
			// Pausing keeps tickNumber and cont and clears iniFlag, so play resumes from the same
			// point instead of re-reading the first cue.
			if(pauseFlag==true) return;
			// Clearing playFlag lets play resume. pauseFlag stays false, so further pause clicks
			// only stop the timers again.
			this.playFlag=false;
			crono.Stop();
			crono.Enabled=false;
			clock.Stop();
			clock.Enabled=false;
			this.iniFlag=false;
		}
		
		private void play_Click(object sender,EventArgs e)
		{
			if(playFlag==true) return;
			this.tracks.Enabled=true;
			this.pauseFlag=false;
			// Setting playFlag makes repeated play clicks do nothing until pause, rewind or a new
			// load clears it.
			this.playFlag=true;
			this.rewFlag=false;
		    clock.Enabled=true;
            clock.Start();
            // Both timers fire every 100 ms, one tick per tenth of a second, the unit of timeIni
            // and timeEnd.
            clock.Interval=100;
			crono.Enabled=true;
			crono.Interval=100;
			crono.Start();
			// When iniFlag is true, playback starts from the first cue. When it is false, this is
			// a resume after pause, and the cue already parsed stays current.
			if(this.iniFlag==true)
            {
				unitString=this.bufferAllData[0].Split(new string[]{"\r\n"},StringSplitOptions.None);
				// For the timing line "00:01:02,500 --> 00:01:05,000", the first 10 characters
				// "00:01:02,5" split into 00, 01, 02 and 5, giving 5 + 2*10 + 1*600 = 625 tenths.
				// Digits after the first millisecond digit are dropped.
				time=unitString[1].Substring(0,10).Split(new Char[]{':',','});
				timeIni=int.Parse(time[3])+int.Parse(time[2])*10+int.Parse(time[1])*60*10+int.Parse(time[0])*3600*10;
				// The end time starts at index 17, after the 12-character start time and " --> ".
				// In the example it gives "00:01:05,0", which is 650 tenths.
				time=unitString[1].Substring(17,10).Split(new Char[]{':',','});
				timeEnd=int.Parse(time[3])+int.Parse(time[2])*10+int.Parse(time[1])*60*10+int.Parse(time[0])*3600*10;
			}
			this.subtitleLabel.Text="Playing...";
		}
		
		private void crono_Elapsed(object sender,EventArgs e)
		{
		  	// At the start tick the text lines from index 2 on are shown, each after a space, and
		  	// the trackbar moves to the current cue.
		  	if(tickNumber==timeIni)
			{
				this.subtitleLabel.Text="";
				for(int cnt=2;cnt<unitString.Length;cnt++) this.subtitleLabel.Text+=" "+unitString[cnt];
                tracks.Value=cont;
			}
			// At the end tick the label is cleared and updateText loads the next cue. The next
			// cue's start is compared only on later ticks.
			if(tickNumber==timeEnd)
			{
				this.subtitleLabel.Text="";
				this.updateText();
				// Past the last cue, updateText has rewound, and the tick count stays at 0.
				if(!crono.Enabled) return;
			}
			tickNumber++;
		}
		
		private void updateText()
		{
			cont++;
			// The last piece is the empty one left by the split, so reaching it means every cue
			// has been shown, and playback rewinds.
			if(cont==bufferAllData.Length-1)
			{
				rew_Click(this,EventArgs.Empty);
				return ;
			}
			unitString=this.bufferAllData[cont].Split(new string[]{"\r\n"},StringSplitOptions.None);
			time=unitString[1].Substring(0,10).Split(new Char[]{':',','});
			timeIni=int.Parse(time[3])+int.Parse(time[2])*10+int.Parse(time[1])*60*10+int.Parse(time[0])*3600*10;
			// If the next cue starts on the same tenth the previous one ends, that tick has
			// already passed the timeIni check in crono_Elapsed, so its text is appended here at
			// once.
			if(timeEnd==timeIni)
				for(int cnt=2;cnt<unitString.Length;cnt++) this.subtitleLabel.Text+=" "+unitString[cnt];
			time=unitString[1].Substring(17,10).Split(new Char[]{':',','});
			timeEnd=int.Parse(time[3])+int.Parse(time[2])*10+int.Parse(time[1])*60*10+int.Parse(time[0])*3600*10;			
		}
		private void clock_Tick(object sender,EventArgs e)
		{
			// Tenths carry into seconds, seconds into minutes and minutes into hours. Hours have
			// no upper limit.
			this.clockDecSec++;
			if(clockDecSec==10)
			{
				this.clockSeconds++;
				this.clockDecSec=0;
			}
			if(clockSeconds==60)
			{
				this.clockSeconds=0;
				this.clockMinutes++;
			}
			if(clockMinutes==60)
			{
				this.clockMinutes=0;
				this.clockHours++;
			}
			// Minutes and seconds get a leading zero below 10, giving the h:mm:ss:d format of the
			// initial "0:00:00:0".
			if(this.clockSeconds<10) secondsZero="0";
			  	else secondsZero="";
			if(this.clockMinutes<10) minutesZero="0";
			  	else minutesZero="";
			clockLabel.Text=this.clockHours.ToString()+":"+minutesZero+this.clockMinutes.ToString()+":"+secondsZero+this.clockSeconds.ToString()+":"+this.clockDecSec.ToString();
		}
		
		private void open_Click(object sender,EventArgs e)
		{
		  	System.IO.Stream myStream;
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
		  	openFileDialog1.InitialDirectory = "" ;
				openFileDialog1.Filter = "SubRip files (*.srt)|*.srt|All files (*.*)|*.*" ;
				openFileDialog1.FilterIndex = 1 ;
				openFileDialog1.RestoreDirectory = true ;
				try
				{
					if(openFileDialog1.ShowDialog()==DialogResult.OK)
						if((myStream=openFileDialog1.OpenFile())!=null)
						{
							// The whole file is read into one byte array and decoded with
							// Encoding.Default, the system's default code page.
							buff=new byte[myStream.Length];
							myStream.Read(buff,0,(int)myStream.Length);
							myStream.Close();
                            bufferData=System.Text.Encoding.Default.GetString(buff);
                            // SRT cues are separated by a blank line. Each piece holds an index
                            // line, a timing line, and then the text lines.
                            // The text is made to end with one blank line, so the last piece is the
                            // empty one that ends playback.
                            bufferData=bufferData.TrimEnd()+"\r\n\r\n";
                            bufferAllData=bufferData.Split(stringSeparators,StringSplitOptions.None);
							subtitleLabel.Font=new Font("Earthquake MF",21f,FontStyle.Bold);
							subtitleLabel.Text="Loading Successfully...";
			    			clock.Stop();
			    			crono.Stop();
			    			clockHours=0;
			    			clockMinutes=0;
			    			clockSeconds=0;
			    			tracks.Enabled=false;
			    			// The maximum equals the piece count, but onScroll rewinds for any
			    			// value from count minus 1 upward.
			    			tracks.Maximum=this.bufferAllData.Length;
			    			tracks.TickFrequency=1;
							tracks.SmallChange=1;

		                    // The same reset as rew_Click, but without the rewFlag check, so it
		                    // also works before the first play.
		                    this.playFlag=false;
		                    this.pauseFlag=true;
		                    this.iniFlag=true;
		                    cont=0;
		                    crono.Stop();
		                    clock.Stop();
		                    this.clockHours=this.clockMinutes=this.clockSeconds=this.clockDecSec=0;
		                    clockLabel.Text="0:00:00:0";
		                    tickNumber=0;
		                    iniFlag=true;
		                    tracks.Value=0;
						}
				}
				catch(Exception ex)
				{
					// Any exception from opening or reading the file is shown in a message box,
					// and the state before the load is kept.
					MessageBox.Show(ex.ToString());	
				}
		}
	
		/// <summary>
		/// Windows Forms dialogs such as OpenFileDialog and FontDialog need the single-threaded
		/// apartment.
		/// </summary>
		[STAThread]
		static void Main()
		{
			SubReader main=new SubReader();
			Application.EnableVisualStyles();
			Application.Run(main);
		}
	}
}
