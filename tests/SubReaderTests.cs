using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace SubtlitlesReader.Tests
{
	/// <summary>
	/// Drives SubReader as Main makes it: its own constructor, its own buttons, and its modal
	/// dialogs answered through their controls. The two timers are stepped by hand.
	/// </summary>
	[TestFixture]
	public class SubReaderTests
	{
		const string Banner="Subtitles Reader v.0.5.1 Powered By BravoVia Group.";
		// Four cues and the empty piece after the last blank line. The second starts on the tick
		// the first ends; the fourth runs from 625 to 637 tenths of a second.
		const string Cues="1\r\n00:00:01,000 --> 00:00:02,000\r\nHello\r\n\r\n"
			+"2\r\n00:00:02,000 --> 00:00:03,500\r\nJoined\r\n\r\n"
			+"3\r\n00:00:04,000 --> 00:00:05,000\r\nThird\r\nline\r\n\r\n"
			+"4\r\n00:01:02,500 --> 00:01:03,700\r\nLast\r\n\r\n";
		Form form;
		string srt;

		[SetUp]
		public void Start()
		{
			form=(Form)Activator.CreateInstance(Type.GetType("SubtlitlesReader.SubReader, SubtitlesReader"));
			form.Show();
			srt=Path.Combine(Path.GetTempPath(),"cues.srt");
			File.WriteAllText(srt,Cues);
		}

		[TearDown]
		public void Stop()
		{
			// A test that fails while playing leaves the timers running; they must not tick into the next.
			((Timer)Field("crono")).Stop();
			((Timer)Field("clock")).Stop();
			form.Dispose();
			File.Delete(srt);
		}

		object Field(string name)
		{
			return form.GetType().GetField(name,BindingFlags.NonPublic|BindingFlags.Instance).GetValue(form);
		}
		void SetField(string name,object value)
		{
			form.GetType().GetField(name,BindingFlags.NonPublic|BindingFlags.Instance).SetValue(form,value);
		}
		static void Raise(Control control,string method,EventArgs e)
		{
			control.GetType().GetMethod(method,BindingFlags.NonPublic|BindingFlags.Instance).Invoke(control,new object[]{e});
		}
		void Call(string handler)
		{
			form.GetType().GetMethod(handler,BindingFlags.NonPublic|BindingFlags.Instance).Invoke(form,new object[]{form,EventArgs.Empty});
		}
		string Text { get { return ((Label)Field("subtitleLabel")).Text; } }
		string Clock { get { return ((Label)Field("clockLabel")).Text; } }
		TrackBar Slider { get { return (TrackBar)Field("tracks"); } }
		Button At(int x,int y)
		{
			return form.Controls.OfType<Button>().Single(b => b.Location==new Point(x,y));
		}
		static T Find<T>(Control parent,Func<T,bool> match) where T:Control
		{
			foreach(Control c in parent.Controls)
			{
				if(c is T && match((T)c)) return (T)c;
				T inner=Find(c,match);
				if(inner!=null) return inner;
			}
			return null;
		}
		// Answers the next modal dialog that the button opens, from a timer, as a user would.
		static void Answer(Button button,Action<Form> answer)
		{
			Timer timer=new Timer{Interval=100};
			timer.Tick+=delegate
			{
				Form dialog=Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
				if(dialog==null) return;
				timer.Stop();
				answer(dialog);
			};
			timer.Start();
			button.PerformClick();
			timer.Dispose();
		}
		void Open()
		{
			Answer(At(5,30),dialog =>
			{
				Find<ComboBox>(dialog,c => c.DropDownStyle==ComboBoxStyle.DropDown).Text=srt;
				Find<Button>(dialog,b => b.Text=="Open").PerformClick();
			});
		}
		void Play() { At(30,75).PerformClick(); }
		// One tenth of a second: the cue timer, then the clock while its timer runs (the end of the
		// last cue stops it).
		void Run(int ticks)
		{
			for(int i=0;i<ticks;i++)
			{
				Call("crono_Elapsed");
				if(((Timer)Field("clock")).Enabled) Call("clock_Tick");
			}
		}

		[Test]
		public void StartShowsBannerClockAndDisabledSlider()
		{
			Assert.AreEqual(new Size(800,150),form.Size);
			Assert.AreEqual(Banner,Text);
			Assert.AreEqual("0:00:00:0",Clock);
			Assert.IsFalse(Slider.Enabled);
		}

		[Test]
		public void OpenReadsTheChosenFileIntoCues()
		{
			Open();
			Assert.AreEqual("Loading Successfully...",Text);
			Assert.AreEqual(5,Slider.Maximum);
			Assert.AreEqual(5,((string[])Field("bufferAllData")).Length);
		}

		[Test]
		public void CancelledOpenLoadsNothingAndPlayStaysInert()
		{
			Answer(At(5,30),dialog => Find<Button>(dialog,b => b.Text=="Cancel").PerformClick());
			Play();
			Assert.AreEqual(Banner,Text);
			Assert.IsFalse(Slider.Enabled);
		}

		[Test]
		public void PlayShowsEachCueInTimeJoinsTheNextAndRewindsAfterTheLast()
		{
			Open();
			Play();
			Assert.AreEqual("Playing...",Text);
			Assert.IsTrue(Slider.Enabled);
			Run(11);
			Assert.AreEqual(" Hello",Text);
			Assert.AreEqual("0:00:01:1",Clock);
			Run(10);
			Assert.AreEqual(" Joined",Text);
			Run(15);
			Assert.AreEqual("",Text);
			Run(5);
			Assert.AreEqual(" Third line",Text);
			Assert.AreEqual(2,Slider.Value);
			Run(626-41);
			Assert.AreEqual(" Last",Text);
			// 00:01:02,500 is 625 tenths; the end time is read from index 17 of the timing line.
			Assert.AreEqual(625,Field("timeIni"));
			Assert.AreEqual(637,Field("timeEnd"));
			Run(12);
			Assert.AreEqual(Banner,Text);
			Assert.AreEqual("0:00:00:0",Clock);
			Assert.IsFalse(Slider.Enabled);
			// Played again, the first cue comes at 1 s by the clock, as after the rewind button.
			Play();
			Run(10);
			Assert.AreEqual("Playing...",Text);
		}

		[Test]
		public void PauseStopsTheTimersAndPlayGoesOnWithTheSameCue()
		{
			Open();
			Play();
			Run(41);
			At(55,75).PerformClick();
			Assert.IsFalse(((Timer)Field("crono")).Enabled);
			Assert.IsFalse(((Timer)Field("clock")).Enabled);
			Play();
			Assert.AreEqual(2,Field("cont"));
			Run(10);
			Assert.AreEqual("",Text);
			Assert.AreEqual(625,Field("timeIni"));
		}

		[Test]
		public void RewindResetsAndTheClockStartsAgainFromZero()
		{
			Open();
			Play();
			Run(13);
			At(5,75).PerformClick();
			Assert.AreEqual(Banner,Text);
			Assert.AreEqual("0:00:00:0",Clock);
			Assert.AreEqual(0,Slider.Value);
			Assert.IsFalse(Slider.Enabled);
			Play();
			Run(10);
			Assert.AreEqual("0:00:01:0",Clock);
			Assert.AreEqual("Playing...",Text);
			Call("crono_Elapsed");
			Assert.AreEqual(" Hello",Text);
		}

		[Test]
		public void SeekJumpsToTheCueAndRebuildsTheClockAndTheEndRewinds()
		{
			Open();
			Play();
			Slider.Value=3;
			Raise(Slider,"OnScroll",EventArgs.Empty);
			Run(1);
			Assert.AreEqual("0:01:02:5",Clock);
			Run(1);
			Assert.AreEqual(" Last",Text);
			// The step before the end, the empty piece, rewinds too, and play starts from the first cue.
			Slider.Value=Slider.Maximum-1;
			Raise(Slider,"OnScroll",EventArgs.Empty);
			Assert.AreEqual(Banner,Text);
			Play();
			Run(11);
			Assert.AreEqual(" Hello",Text);
			Slider.Value=Slider.Maximum;
			Raise(Slider,"OnScroll",EventArgs.Empty);
			Assert.AreEqual(Banner,Text);
			Assert.IsFalse(Slider.Enabled);
		}

		[Test]
		public void ClockCarriesAndPads()
		{
			SetField("clockMinutes",1);
			SetField("clockSeconds",5);
			SetField("clockDecSec",2);
			Call("clock_Tick");
			Assert.AreEqual("0:01:05:3",Clock);
			SetField("clockMinutes",59);
			SetField("clockSeconds",59);
			SetField("clockDecSec",9);
			Call("clock_Tick");
			Assert.AreEqual("1:00:00:0",Clock);
		}

		[Test]
		public void FontDialogAppliesFontAndColour()
		{
			Answer(At(50,30),dialog =>
			{
				Find<CheckBox>(dialog,c => c.Text=="Strikethrough").Checked=true;
				Find<ComboBox>(dialog,c => c.GetType().Name=="ColorComboBox").SelectedIndex=2;
				Find<Button>(dialog,b => b.Text=="OK").PerformClick();
			});
			Label text=(Label)Field("subtitleLabel");
			Assert.IsTrue(text.Font.Strikeout);
			Assert.AreNotEqual(Color.White,text.ForeColor);
			Assert.AreEqual(((FontDialog)Field("fontDiag")).Color,text.ForeColor);
		}

		[Test]
		public void HoverOnTheArrowShowsThenHidesThePanel()
		{
			Button arrow=(Button)Field("sizeApp");
			using(Graphics g=form.CreateGraphics())
			{
				Assert.AreEqual(85,form.Region.GetBounds(g).X);
				Raise(arrow,"OnMouseHover",EventArgs.Empty);
				Assert.AreEqual(5,form.Region.GetBounds(g).X);
				Raise(arrow,"OnMouseHover",EventArgs.Empty);
				Assert.AreEqual(85,form.Region.GetBounds(g).X);
			}
		}

		[Test]
		public void DragWithTheLeftButtonGoesThroughUser32AndTheProgramGoesOn()
		{
			foreach(MouseButtons button in new[]{MouseButtons.Left,MouseButtons.None})
			{
				MouseEventArgs move=new MouseEventArgs(button,0,10,10,0);
				Raise(form,"OnMouseMove",move);
				Raise((Label)Field("subtitleLabel"),"OnMouseMove",move);
			}
			Assert.IsFalse(form.IsDisposed);
		}

		[Test]
		public void CloseButtonClosesTheWindow()
		{
			At(5,0).PerformClick();
			Assert.IsTrue(form.IsDisposed);
		}
	}
}
