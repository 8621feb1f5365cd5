// Stand-in for the Basic4ppc runtime types that b4p (src/rp5_weather/b4p.cs) uses:
// only the members it calls, compiled into rp5weather.exe beside it.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Dbasic
{
	public class Other
	{
		public Other(b4p owner)
		{
		}

		// A count past the end of s stops at its end.
		public string SubString(string s, int start, int count)
		{
			return s.Substring(start, Math.Min(count, s.Length - start));
		}

		// The date's ticks.
		public double DateTimeParse(string s, string format)
		{
			return DateTime.ParseExact(s, format, b4p.cul).Ticks;
		}
	}
}

namespace Dbasic.EnhancedControls
{
	public class CEnhancedForm : Form
	{
	}

	public interface IEnhancedControl
	{
		void AddRunTimeEvent(string eventName, string subName);
	}

	// Each control or object of the program, by its name.
	public class CHtControls : Hashtable
	{
	}

	public class CEnhancedObject
	{
		private b4p owner;
		// Each object of the program to its name.
		public Hashtable htShemotAzamim = new Hashtable();

		public CEnhancedObject(b4p owner)
		{
			this.owner = owner;
		}

		// Runs the sub subName when control raises eventName, with b4p.sender set to the control's name.
		public void AddRunTimeEvent(object control, string name, string eventName, string subName)
		{
			control.GetType().GetEvent(eventName).AddEventHandler(control, new EventHandler(delegate
			{
				owner.sender = name;
				((b4p.del0)owner.htSubs[subName])();
			}));
		}
	}
}

namespace Dbasic.Database
{
	public class CCompareNumbers
	{
	}
}

namespace Dbasic.IO
{
	public interface IStream
	{
		void Close();
	}

	public class CStreamReader : StreamReader, IStream
	{
		public CStreamReader(string path, Encoding encoding) : base(path, encoding)
		{
		}
	}
}
