/*
 * Fetches a weather forecast and publishes it to the registry. On start it resets an "Updated"
 * registry value, reads a point id from id.txt next to the executable, downloads that point's XML
 * forecast, cuts four time steps out of it with plain string searches, and writes one registry
 * page per step holding icon paths and Russian display text. __main_app_start calls load, update,
 * parse and save in that fixed order: update leaves the raw text in var__main_temp, parse reads
 * and shortens that same string into the var__main_weather grid, and save reads only the grid.
 * Each sub catches its own exceptions, so a failure in one still lets the later ones run.
 * htControls maps names to objects and CEnhancedObject.htShemotAzamim maps objects back to names,
 * and CloseProgram uses both for teardown.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Reflection;
using System.Globalization;
using System.Collections;
using System.Windows.Forms;
using Dbasic.Database;
using Dbasic.EnhancedControls;
using Dbasic.IO;
using Registry;

namespace Dbasic
{
	public class b4p
	{
		/// <summary>
		/// Built for en-US with user overrides turned off, so every double.Parse and ToString call
		/// below that passes cul uses '.' as the decimal separator whatever the device settings
		/// are.
		/// </summary>
		public static CultureInfo cul = new CultureInfo("en-US",false);
		//Program enhancedControls
		public const double fixX = 1;
		public const double fixY = 1;
		public static double scaleX = 1;
		public static double scaleY = 1;
		public static bool autoScale = false;
		//Program communication
		public CEnhancedForm mainForm;
		public CEnhancedForm shownForm;
		public CEnhancedObject CEnhancedObject;
		public Color transColor = Color.Violet;
		public SolidBrush foreBrush = new SolidBrush(Color.Violet);
		public CaseInsensitiveComparer caseNotCompare;
		public Comparer caseCompare;
		public CCompareNumbers numbersCompare;
		/// <summary>
		/// Maps each sub name to a parameterless del0 delegate. initialize fills it.
		/// </summary>
		public Hashtable htSubs = new Hashtable();
		public delegate string del0 ();
		public delegate string del1 (string a);
		public delegate string del2 (string a, string b);
		public delegate string del3 (string a, string b, string c);
		public bool quitFlag=false;
		public CHtControls htControls = new CHtControls();	
		public ASCIIEncoding ae = new ASCIIEncoding();
		private Other Other;
		/// <summary>
		/// Holds a sub's locals while its catch block re-enters it. __main_update stores {url, id}
		/// and __main_parse stores {i, start, dateEnd, end, dateStart}, and each reads them back by
		/// those same indexes.
		/// </summary>
		private string [] localVars;
		public string dateFormat = "MM/dd/yyyy";
		public string timeFormat = "HH:mm";
		public string sender = "";
		public Hashtable htStreams = new Hashtable();
		
		
		/// <summary>
		/// Treats "" and "0" as equal in either order, so an unset value matches zero. Every other
		/// pair uses ordinary string equality.
		/// </summary>
		public bool CompareEqual(string lSide, string rSide)
		{
			if ((lSide == "" && rSide == "0") || (lSide == "0" && rSide == ""))
				return true;
			else
				return (lSide == rSide);
		}

		/// <summary>
		/// Only an empty left side matches a right side of "0". In __main_save,
		/// LCompareEqual(falls,"0") is therefore true for "" or "0", while LCompareEqual(falls,"1")
		/// needs exactly "1".
		/// </summary>
		public bool LCompareEqual(string lSide, string rSide)
		{
			if (lSide == "" && rSide == "0")
				return true;
			else
				return (lSide == rSide);
		}
		public bool RCompareEqual(string lSide, string rSide)
		{
			if (lSide == "0" && rSide == "")
				return true;
			else
				return (lSide == rSide);
		}		
		/// <summary>
		/// Returns true when the program should stop. That happens at once if quitFlag is already
		/// set, or after the user answers No. It returns false when the user chooses to continue.
		/// </summary>
		public bool ShowError(Exception ex, string subName)
		{
			Cursor.Current = Cursors.Default;
			if (quitFlag)
				return true;
			// Enabled timers are switched off while the modal box is open, so no tick fires behind
			// it. Only the timers that were running are remembered, and only those are re-enabled
			// on Yes.
			ArrayList stoppedTimers = new ArrayList();
			object control;
			foreach (DictionaryEntry de in htControls)
			{
				control = de.Value;
				if (control is System.Windows.Forms.Timer && ((System.Windows.Forms.Timer)control).Enabled)
				{
					((System.Windows.Forms.Timer)control).Enabled=false;
					stoppedTimers.Add(control);
				}
			}
			if (MessageBox.Show("An error occurred on sub " + subName + ".\r\n\r\n" + ex.Message + "\r\nContinue?", "Basic4ppc", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1) == DialogResult.No)
			{
				// Setting quitFlag first makes any further ShowError call return true at once, so
				// a second dialog cannot appear while the main form closes.
				quitFlag=true;
				if (mainForm != null)
				{
					mainForm.Close();
				}
				return true;
			}
			
			foreach (System.Windows.Forms.Timer timer in stoppedTimers)
				timer.Enabled=true;
			return false;
		}
		/// <summary>
		/// Controls that implement IEnhancedControl register the event themselves. Any other object
		/// is handed to CEnhancedObject together with its name.
		/// </summary>
		private void AddRuntimeEvent(string name, string eventName, string subName)
		{
			if (htControls[name] is IEnhancedControl)
				((IEnhancedControl)htControls[name]).AddRunTimeEvent(eventName, subName);
			else
				CEnhancedObject.AddRunTimeEvent(htControls[name], name, eventName, subName);
		}		
		
		/// <summary>
		/// Tears everything down in order: streams are closed and cleared, then each control is
		/// handled. Forms other than mainForm are closed and timers are stopped, and then every
		/// disposable control is disposed.
		/// </summary>
		public void CloseProgram()
		{
			quitFlag=true;
			shownForm = null;
			if (CEnhancedObject.htShemotAzamim != null)
				CEnhancedObject.htShemotAzamim.Clear();
			foreach (DictionaryEntry de in htStreams)
			{
				((IStream)de.Value).Close();
			}
			htStreams.Clear();
			object control;
			foreach (DictionaryEntry de in htControls)
			{
				control = de.Value;
				if (control is CEnhancedForm && control != mainForm)
					((CEnhancedForm)control).Close();
				else if (control is System.Windows.Forms.Timer)
					((System.Windows.Forms.Timer)control).Enabled = false;
				// An exception from one Dispose is swallowed, so the loop still reaches the
				// remaining controls and htControls is still cleared.
				try
				{
					if (control != null && control is IDisposable)
						((IDisposable)control).Dispose();
				}
				catch
				{}
			}
			htControls.Clear();
			System.GC.Collect();
			Cursor.Current = System.Windows.Forms.Cursors.Default;
		}
		public b4p(string[] args)
		{
			try
			{
				CEnhancedObject = new CEnhancedObject(this);
				Other = new Other(this);
				tdRunning = System.Threading.Thread.CurrentThread;
				// CodeBase is a URI-style string, so the directory keeps a scheme prefix.
				// "file:\\" is removed as 6 characters and "file:" as 5 characters.
				b4pdir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
				// cPPC stays "true" unless the path had the "file:\\" prefix and the platform is
				// not WinCE.
				cPPC = "true";
				if (b4pdir.StartsWith("file:\\"))
				{
					b4pdir = b4pdir.Remove(0, 6);
					if (System.Environment.OSVersion.Platform != System.PlatformID.WinCE)
						cPPC = "false";
				}
				else if (b4pdir.StartsWith("file:"))
					b4pdir = b4pdir.Remove(0, 5);
				var__main_args = args;
				// initialize must run before __main_app_start so htSubs is filled. _globals must
				// run before it so var__main_weather exists when parse writes into it.
				initialize();
				_globals();
				__main_app_start();
				// The message loop starts only when shownForm is set. Otherwise the constructor
				// returns once __main_app_start finishes, and Main ends.
				if (shownForm!=null)
					System.Windows.Forms.Application.Run(shownForm);
			}
			catch (Exception globalError)
			{
				System.Windows.Forms.MessageBox.Show("Error loading program.\n" + globalError.Message, "Basic4ppc", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button1);
			}
		}
		static void Main(string[] args) 
		{
			new b4p(args);
		}
		public string b4pdir;
		public static string cPPC;
		public Thread tdRunning;
		private Random rnd = new Random();
		public System.Exception lastError = null;
		private string [] var__main_args; 
		private HTTP.WebRequest __main_request;
		private HTTP.WebResponse __main_response;
		private Registry.Registry __main_registry;
		private string[,] var__main_weather;
		private string var__main_temp = "";
		private int err__main_parse=0;
		private int err__main_update=0;
		/// <summary>
		/// Allocates the forecast grid: 4 rows, one per time step, by 13 columns. Columns 0 and 1
		/// (point name and point date-time) are filled in row 0 only, and columns 2 to 12 hold each
		/// step's datetime, HHii, cloud cover, precipitation, pressure, temperature, humidity, wind
		/// direction, wind velocity, falls and drops.
		/// </summary>
		private string _globals()
		{
			var__main_weather = new string[4,13];
			return "";
		}

		private string __main_app_start()
		{
			try
			{
				__main_load();
				__main_update();
				__main_parse();
				__main_save();
				return "";
			}
			catch (Exception ex)
			{
				ShowError(ex, "__main_app_start");
				return "";
			}
		}

		private string __main_load()
		{
			try
			{
				// Before a named object is replaced, its old reverse entry is removed from
				// htShemotAzamim. The new object is then stored under the same name and mapped
				// back to it, so both tables keep one entry per name.
				if (htControls["__main_registry"]!=null)
					CEnhancedObject.htShemotAzamim.Remove(htControls["__main_registry"]);
				__main_registry = new Registry.Registry();
				htControls["__main_registry"] = __main_registry;
				CEnhancedObject.htShemotAzamim[__main_registry] = "__main_registry";
				__main_registry.RootKey(0x80000002);
				// Updated is reset to 0 here. __main_save later sets it to each row index as that
				// row is written, so after a full run it reads 3.
				__main_registry.SetDWordValue("Software\\Microsoft\\CHome\\rp5weather","Updated",0);
				return "";
			}
			catch (Exception ex)
			{
				ShowError(ex, "__main_load");
				return "";
			}
		}

		private string __main_update()
		{
			{
				string url = "";
				string id = "";
				int errorStep=0;
				try
				{
					// Taken only when the catch block re-enters this sub: the saved locals are
					// restored, and with errorStep 1 the flag is cleared and the sub returns "". A
					// failure after step 1 therefore ends the sub quietly, with the exception left
					// in lastError.
					if (err__main_update>0)
					{
						id = localVars[1];
						url = localVars[0];
						if (err__main_update==1)
						{
							err__main_update=0;
							return "";
						}
					}
					errorStep=1;
					Cursor.Current = bool.Parse("true".ToLower(cul))?Cursors.WaitCursor:Cursors.Default;
					// The reader is registered in htStreams under "_main_c1" so CloseProgram can
					// close it. Only the first line of id.txt is used.
					htStreams.Add("_main_c1",new CStreamReader(Path.Combine(b4pdir,"id.txt"),Encoding.UTF8));
					id = ((StreamReader)htStreams["_main_c1"]).ReadLine();
					// A file with no lines makes ReadLine return null, and "@eof@" is placed in
					// the URL instead of an id.
					url = String.Concat("http://rp5.ru/xml/",(id==null?"@eof@":id),"/ru");
					if (htStreams.Contains("_main_c1"))
					{
						((IStream)htStreams["_main_c1"]).Close();
						htStreams.Remove("_main_c1");
						System.GC.Collect();
					}
					if (htControls["__main_request"]!=null)
						CEnhancedObject.htShemotAzamim.Remove(htControls["__main_request"]);
					__main_request = new HTTP.WebRequest(url);
					htControls["__main_request"] = __main_request;
					CEnhancedObject.htShemotAzamim[__main_request] = "__main_request";
					__main_request.TimeOut = 30000;
					__main_request.UserAgent = "weather";
					if (htControls["__main_response"]!=null)
						CEnhancedObject.htShemotAzamim.Remove(htControls["__main_response"]);
					__main_response = new HTTP.WebResponse(1251);
					htControls["__main_response"] = __main_response;
					CEnhancedObject.htShemotAzamim[__main_response] = "__main_response";
					// The request result is handed to the response object, the body is read as one
					// string into var__main_temp for __main_parse, and the response is then
					// closed.
					__main_response.Value = __main_request.GetResponse();
					var__main_temp = __main_response.GetString();
					__main_response.Close();
					Cursor.Current = bool.Parse("false".ToLower(cul))?Cursors.WaitCursor:Cursors.Default;
					return "";
				}
				catch (Exception ex)
				{
					// Errors raised after errorStep becomes 1 are stored in lastError and the
					// locals are saved. The sub then calls itself, and the re-entry branch above
					// returns "" without a dialog.
					if (errorStep>0)
					{
						lastError=ex;
						err__main_update = errorStep;
						localVars = new string[]{url, id};
						return __main_update();
					}
					else
					{
						ShowError(ex, "__main_update");
						return "";
					}
				}
			}
		}

		private string __main_parse()
		{
			{
				string i = "";
				string start = "";
				string dateEnd = "";
				string end = "";
				string dateStart = "";
				int errorStep=0;
				double lastRow;
				double rowCounter;
				try
				{
					if (err__main_parse>0)
					{
						dateStart = localVars[4];
						end = localVars[3];
						dateEnd = localVars[2];
						start = localVars[1];
						i = localVars[0];
						if (err__main_parse==1)
						{
							err__main_parse=0;
							return "";
						}
					}
					errorStep=1;
					// Positions are kept as strings and parsed back with cul. Each value is cut
					// from just past the opening tag: with "<point_name>" (12 characters) at 100
					// and "</point_name>" at 120, the substring starts at 112 with length 120 -
					// 100 - 12 = 8.
					start = var__main_temp.IndexOf("<point_name>",0).ToString(cul);
					end = var__main_temp.IndexOf("</point_name>",(int)(double.Parse(start==""?"0":start,cul))).ToString(cul);
					var__main_weather[0,0] = Other.SubString(var__main_temp, (int)(double.Parse(start==""?"0":start,cul) + 12), (int)(double.Parse(end==""?"0":end,cul) - double.Parse(start==""?"0":start, cul) - 12));
					dateStart = var__main_temp.IndexOf("<point_date_time>",(int)(double.Parse(end==""?"0":end,cul))).ToString(cul);
					dateEnd = var__main_temp.IndexOf("</point_date_time>",(int)(double.Parse(dateStart==""?"0":dateStart,cul))).ToString(cul);
					var__main_weather[0,1] = Other.SubString(var__main_temp, (int)(double.Parse(dateStart==""?"0":dateStart,cul) + 17), (int)(double.Parse(dateEnd==""?"0":dateEnd,cul) - double.Parse(dateStart==""?"0":dateStart, cul) - 17));
					// The text is shortened so it starts at the first "<time_step>". Each later
					// search with start index 0 then finds the tags of the current step first.
					var__main_temp = Other.SubString(var__main_temp, var__main_temp.IndexOf("<time_step>",0), var__main_temp.Length - var__main_temp.IndexOf("<time_step>",0) + 1);
					i = "0";
					lastRow = 3;
					rowCounter = double.Parse(i,cul);
					// rowCounter runs from 0 to lastRow inclusive, so exactly four steps are read
					// into rows 0 to 3. i carries the same number as a string and selects the grid
					// row.
					while (rowCounter<=lastRow)
					{
						start = var__main_temp.IndexOf("<datetime>",0).ToString(cul);
						end = var__main_temp.IndexOf("</datetime>",(int)(double.Parse(start==""?"0":start,cul))).ToString(cul);
						// Each added offset equals the opening tag's length: "<datetime>" and
						// "<pressure>" are 10, "<HHii>" is 6, "<cloud_cover>" is 13, and "<falls>"
						// and "<drops>" are 7.
						var__main_weather[(int)double.Parse(i==""?"0":i,cul),2] = Other.SubString(var__main_temp, (int)(double.Parse(start==""?"0":start,cul) + 10), (int)(double.Parse(end==""?"0":end,cul) - double.Parse(start==""?"0":start, cul) - 10));
						start = var__main_temp.IndexOf("<HHii>",0).ToString(cul);
						end = var__main_temp.IndexOf("</HHii>",(int)(double.Parse(start==""?"0":start,cul))).ToString(cul);
						var__main_weather[(int)double.Parse(i==""?"0":i,cul),3] = Other.SubString(var__main_temp, (int)(double.Parse(start==""?"0":start,cul) + 6), (int)(double.Parse(end==""?"0":end,cul) - double.Parse(start==""?"0":start, cul) - 6));
						start = var__main_temp.IndexOf("<cloud_cover>",0).ToString(cul);
						end = var__main_temp.IndexOf("</cloud_cover>",(int)(double.Parse(start==""?"0":start,cul))).ToString(cul);
						var__main_weather[(int)double.Parse(i==""?"0":i,cul),4] = Other.SubString(var__main_temp, (int)(double.Parse(start==""?"0":start,cul) + 13), (int)(double.Parse(end==""?"0":end,cul) - double.Parse(start==""?"0":start, cul) - 13));
						start = var__main_temp.IndexOf("<precipitation>",0).ToString(cul);
						end = var__main_temp.IndexOf("</precipitation>",(int)(double.Parse(start==""?"0":start,cul))).ToString(cul);
						var__main_weather[(int)double.Parse(i==""?"0":i,cul),5] = Other.SubString(var__main_temp, (int)(double.Parse(start==""?"0":start,cul) + 15), (int)(double.Parse(end==""?"0":end,cul) - double.Parse(start==""?"0":start, cul) - 15));
						start = var__main_temp.IndexOf("<pressure>",0).ToString(cul);
						end = var__main_temp.IndexOf("</pressure>",(int)(double.Parse(start==""?"0":start,cul))).ToString(cul);
						var__main_weather[(int)double.Parse(i==""?"0":i,cul),6] = Other.SubString(var__main_temp, (int)(double.Parse(start==""?"0":start,cul) + 10), (int)(double.Parse(end==""?"0":end,cul) - double.Parse(start==""?"0":start, cul) - 10));
						start = var__main_temp.IndexOf("<temperature>",0).ToString(cul);
						end = var__main_temp.IndexOf("</temperature>",(int)(double.Parse(start==""?"0":start,cul))).ToString(cul);
						var__main_weather[(int)double.Parse(i==""?"0":i,cul),7] = Other.SubString(var__main_temp, (int)(double.Parse(start==""?"0":start,cul) + 13), (int)(double.Parse(end==""?"0":end,cul) - double.Parse(start==""?"0":start, cul) - 13));
						start = var__main_temp.IndexOf("<humidity>",0).ToString(cul);
						end = var__main_temp.IndexOf("</humidity>",(int)(double.Parse(start==""?"0":start,cul))).ToString(cul);
						var__main_weather[(int)double.Parse(i==""?"0":i,cul),8] = Other.SubString(var__main_temp, (int)(double.Parse(start==""?"0":start,cul) + 10), (int)(double.Parse(end==""?"0":end,cul) - double.Parse(start==""?"0":start, cul) - 10));
						start = var__main_temp.IndexOf("<wind_direction>",0).ToString(cul);
						end = var__main_temp.IndexOf("</wind_direction>",(int)(double.Parse(start==""?"0":start,cul))).ToString(cul);
						var__main_weather[(int)double.Parse(i==""?"0":i,cul),9] = Other.SubString(var__main_temp, (int)(double.Parse(start==""?"0":start,cul) + 16), (int)(double.Parse(end==""?"0":end,cul) - double.Parse(start==""?"0":start, cul) - 16));
						start = var__main_temp.IndexOf("<wind_velocity>",0).ToString(cul);
						end = var__main_temp.IndexOf("</wind_velocity>",(int)(double.Parse(start==""?"0":start,cul))).ToString(cul);
						var__main_weather[(int)double.Parse(i==""?"0":i,cul),10] = Other.SubString(var__main_temp, (int)(double.Parse(start==""?"0":start,cul) + 15), (int)(double.Parse(end==""?"0":end,cul) - double.Parse(start==""?"0":start, cul) - 15));
						start = var__main_temp.IndexOf("<falls>",0).ToString(cul);
						end = var__main_temp.IndexOf("</falls>",(int)(double.Parse(start==""?"0":start,cul))).ToString(cul);
						var__main_weather[(int)double.Parse(i==""?"0":i,cul),11] = Other.SubString(var__main_temp, (int)(double.Parse(start==""?"0":start,cul) + 7), (int)(double.Parse(end==""?"0":end,cul) - double.Parse(start==""?"0":start, cul) - 7));
						start = var__main_temp.IndexOf("<drops>",0).ToString(cul);
						end = var__main_temp.IndexOf("</drops>",(int)(double.Parse(start==""?"0":start,cul))).ToString(cul);
						var__main_weather[(int)double.Parse(i==""?"0":i,cul),12] = Other.SubString(var__main_temp, (int)(double.Parse(start==""?"0":start,cul) + 7), (int)(double.Parse(end==""?"0":end,cul) - double.Parse(start==""?"0":start, cul) - 7));
						// The text is cut again at the closing marker searched from index 5, so
						// that step is dropped before the next pass.
						var__main_temp = Other.SubString(var__main_temp, var__main_temp.IndexOf("</timestep>",5), var__main_temp.Length - var__main_temp.IndexOf("</timestep>",5) + 1);
						rowCounter = rowCounter + 1;
						i = rowCounter.ToString(cul);
					}
					return "";
				}
				catch (Exception ex)
				{
					if (errorStep>0)
					{
						lastError=ex;
						err__main_parse = errorStep;
						// The order must match the indexes read back in the re-entry branch: i at
						// 0, start at 1, dateEnd at 2, end at 3 and dateStart at 4.
						localVars = new string[]{i, start, dateEnd, end, dateStart};
						return __main_parse();
					}
					else
					{
						ShowError(ex, "__main_parse");
						return "";
					}
				}
			}
		}

		private string __main_save()
		{
			{
				string i = "";
				string suffix = "";
				string cloudIcon = "";
				string fallsIcon = "";
				string sign = "";
				string dayPart = "";
				string dayName = "";
				string dayOfMonth = "";
				string monthName = "";
				string fallsText = "";
				string cloudText = "";
				double lastRow;
				double rowCounter;
				try
				{
					i = "0";
					lastRow = 3;
					rowCounter = double.Parse(i,cul);
					while (rowCounter<=lastRow)
					{
						// Row 0 is written to the Page1 key and row 3 to the Page4 key.
						int row = (int)double.Parse(i==""?"0":i,cul);
						string page = "Software\\Microsoft\\CHome\\rp5weather\\Page" + (row + 1).ToString(cul);
						string hour = var__main_weather[row,3]==null?"":var__main_weather[row,3];
						// The first two characters of HHii are taken as the hour: "08" gives night
						// suffix "n", and "14" gives day suffix "d". The same test picks dayPart
						// further down.
						if (double.Parse(Other.SubString(hour, 0, 2),cul) < 10)
						{
							suffix = "n";
						}
						else
						{
							suffix = "d";
						}
						string cloud = var__main_weather[row,4];
						// A missing or empty cloud value counts as 0, so it gets icon 1 and the
						// text for a clear sky.
						double cloudValue = cloud==null?0:double.Parse(cloud==""?"0":cloud,cul);
						// Cloud cover is split into quarter bands: 60 falls in the 50 to 75 band
						// and gives icon "3", so with suffix "d" the path ends in "3d.png".
						if (cloudValue<25)
						{
							cloudIcon = "1";
						}
						else if (cloudValue>=25 && cloudValue<50)
						{
							cloudIcon = "2";
						}
						else if (cloudValue>=50 && cloudValue<75)
						{
							cloudIcon = "3";
						}
						else if (cloudValue>=75)
						{
							cloudIcon = "4";
						}
						__main_registry.SetStringValue(page,"img1","\\Program Files\\Selrovel\\rp5weather\\img\\" + cloudIcon + suffix + ".png");
						string falls = var__main_weather[row,11]==null?"":var__main_weather[row,11];
						string drops = var__main_weather[row,12];
						double dropsValue;
						// falls codes 0 to 3 pick the family: clear, "d", "ds" or "s". drops then
						// picks level 1 for up to 2, level 2 for 3 to 5, and level 3 above 5. A
						// value such as 2.5, or a falls code outside 0 to 3, matches nothing, and
						// fallsIcon keeps the previous row's value.
						if (LCompareEqual(falls,"0"))
						{
							fallsIcon = "clear";
						}
						else if (LCompareEqual(falls,"1"))
						{
							dropsValue = drops==null?0:double.Parse(drops==""?"0":drops,cul);
							if (dropsValue<=2)
							{
								fallsIcon = "d1";
							}
							else if (dropsValue>=3 && dropsValue<=5)
							{
								fallsIcon = "d2";
							}
							else if (dropsValue>5)
							{
								fallsIcon = "d3";
							}
						}
						else if (LCompareEqual(falls,"2"))
						{
							dropsValue = drops==null?0:double.Parse(drops==""?"0":drops,cul);
							if (dropsValue<=2)
							{
								fallsIcon = "ds1";
							}
							else if (dropsValue>=3 && dropsValue<=5)
							{
								fallsIcon = "ds2";
							}
							else if (dropsValue>5)
							{
								fallsIcon = "ds3";
							}
						}
						else if (LCompareEqual(falls,"3"))
						{
							dropsValue = drops==null?0:double.Parse(drops==""?"0":drops,cul);
							if (dropsValue<=2)
							{
								fallsIcon = "s1";
							}
							else if (dropsValue>=3 && dropsValue<=5)
							{
								fallsIcon = "s2";
							}
							else if (dropsValue>5)
							{
								fallsIcon = "s3";
							}
						}
						__main_registry.SetStringValue(page,"img2","\\Program Files\\Selrovel\\rp5weather\\img\\" + fallsIcon + ".png");
						string temperature = var__main_weather[row,7]==null?"":var__main_weather[row,7];
						// Only values without a minus get a "+": "5" is written as "+5 °C" and
						// "-3" as "-3 °C".
						if (temperature.IndexOf("-",0) == -1)
						{
							sign = "+";
						}
						else
						{
							sign = "";
						}
						__main_registry.SetStringValue(page,"temperature",sign + temperature + " °C");
						if (double.Parse(Other.SubString(hour, 0, 2),cul) < 10)
						{
							dayPart = "Ночь, ";
						}
						else
						{
							dayPart = "День, ";
						}
						// Lowercasing and then turning "m" into "M" yields "yyyy-M-dd", which is
						// the pattern the date part is parsed with. The same step turns "dddd"
						// into "dddd".
						dateFormat = "yyyy-m-dd".ToLower(cul).Replace("m", "M");
						string date = var__main_weather[row,2]==null?"":var__main_weather[row,2];
						// The date part ends at the first space. DateTimeParse's result is used as
						// ticks to build the DateTime, whose English weekday name under cul
						// selects the Russian abbreviation.
						double dayTicks = Other.DateTimeParse(Other.SubString(date, 0, date.IndexOf(" ",0)),dateFormat);
						dateFormat = "dddd".ToLower(cul).Replace("m", "M");
						switch (new System.DateTime((long)dayTicks).ToString(dateFormat,cul))
						{
							case "Monday":
								dayName = "пн ";
								break;
							case "Tuesday":
								dayName = "вт ";
								break;
							case "Wednesday":
								dayName = "ср ";
								break;
							case "Thursday":
								dayName = "чт ";
								break;
							case "Friday":
								dayName = "пт ";
								break;
							case "Saturday":
								dayName = "сб ";
								break;
							case "Sunday":
								dayName = "вс ";
								break;
						}
						// The two characters just before the first space are the day of month.
						dayOfMonth = Other.SubString(date, date.IndexOf(" ",0) - 2, 2);
						// Characters 5 and 6 of "YYYY-M-DD" are the month digit and a dash, and
						// the dash is removed, so "3-" becomes "3". With a two-digit month they
						// give "10" to "12" directly.
						switch (Other.SubString(date, 5, 2).Replace("-", ""))
						{
							case "1":
								monthName = " января";
								break;
							case "2":
								monthName = " февраля";
								break;
							case "3":
								monthName = " марта";
								break;
							case "4":
								monthName = " апреля";
								break;
							case "5":
								monthName = " мая";
								break;
							case "6":
								monthName = " июня";
								break;
							case "7":
								monthName = " июля";
								break;
							case "8":
								monthName = " августа";
								break;
							case "9":
								monthName = " сентября";
								break;
							case "10":
								monthName = " октября";
								break;
							case "11":
								monthName = " ноября";
								break;
							case "12":
								monthName = " декабря";
								break;
						}
						__main_registry.SetStringValue(page,"datetime",dayPart + dayName + dayOfMonth + monthName);
						// "" and "0" share the no-precipitation text. Any other unmatched code
						// leaves fallsText from the previous row.
						switch (falls)
						{
							case "":
							case "0":
								fallsText = "Без осадков";
								break;
							case "1":
								fallsText = "Дождь";
								break;
							case "2":
								fallsText = "Дождь со снегом";
								break;
							case "3":
								fallsText = "Снег";
								break;
						}
						__main_registry.SetStringValue(page,"falls",fallsText);
						// Cloud cover is split into six bands of text: 60 falls in the 50 to 70
						// band. A negative value matches no branch, and cloudText keeps its
						// earlier value.
						if (cloudValue>=0 && cloudValue<10)
						{
							cloudText = "Ясно";
						}
						else if (cloudValue>=10 && cloudValue<30)
						{
							cloudText = "Небольшая облачность";
						}
						else if (cloudValue>=30 && cloudValue<50)
						{
							cloudText = "Переменная облачность";
						}
						else if (cloudValue>=50 && cloudValue<70)
						{
							cloudText = "Облачно с прояснениями";
						}
						else if (cloudValue>=70 && cloudValue<90)
						{
							cloudText = "Значительная облачность";
						}
						else if (cloudValue>=90)
						{
							cloudText = "Пасмурная погода";
						}
						__main_registry.SetStringValue(page,"cloud_cover",cloudText);
						// Wind is written as velocity followed by direction, with a missing cell
						// written as an empty string.
						__main_registry.SetStringValue(page,"wind","Ветер " + (var__main_weather[row,10]==null?"":var__main_weather[row,10]) + " м/с " + (var__main_weather[row,9]==null?"":var__main_weather[row,9]));
						// Writes the same constant label on every pass.
						__main_registry.SetStringValue("Software\\Microsoft\\CHome\\rp5weather\\CondensedPage","PluginLabel","rp5weather");
						// Set after each page is written, so Updated holds the index of the last
						// page fully stored.
						__main_registry.SetDWordValue("Software\\Microsoft\\CHome\\rp5weather","Updated",row);
						rowCounter = rowCounter + 1;
						i = rowCounter.ToString(cul);
					}
					return "";
				}
				catch (Exception ex)
				{
					ShowError(ex, "__main_save");
					return "";
				}
			}
		}

		/// <summary>
		/// Registers each sub by name. Hashtable.Add throws on a duplicate key, so this runs once
		/// per b4p instance, as the constructor does.
		/// </summary>
		private void initialize()
		{
			htSubs.Add("__main_save",new del0(__main_save));
			htSubs.Add("__main_load",new del0(__main_load));
			htSubs.Add("__main_update",new del0(__main_update));
			htSubs.Add("__main_app_start",new del0(__main_app_start));
			htSubs.Add("__main_parse",new del0(__main_parse));
		}
	}
}
